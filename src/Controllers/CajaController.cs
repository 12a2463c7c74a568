/*
 * Runs the online cashier for a logged-in taxpayer: it lists pending account debts and fee items,
 * keeps a basket in Session["Cesta"], prepares the card payment button, then authorizes the card
 * and records the payment. The JSON actions build their lists through GenerarCuenta,
 * GenerarCuentaArb and GenerarTasa. Agregar re-prices each new item through the same helpers
 * before adding it, and Eliminar removes items by code. Caja calls GenerarBoton, which fetches a
 * security token and a session key and stores the token, merchant id, order JSON, operation flag
 * and a basket snapshot in session. Pagar must come later, because it reads those keys back, posts
 * the authorization, records the basket through RegistrarPagos and then clears the basket keys.
 */
using System.Web.Mvc;
using PlataformaOnline.Helpers;
using PlataformaOnline.Models;
using System.Collections.Generic;
using PlataformaOnline.Repositories;
using Entidad;
using System.Data;
using Newtonsoft.Json;
using System;
using PlataformaOnline.ModelsVisa;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Net;
using System.Web.Configuration;
using System.Linq;


namespace PlataformaOnline.Controllers
{
    /// <summary>
    /// Controller for the web cashier; every action depends on session keys such as Usuario,
    /// Coactivo, Email, Antiguedad and TIPO_DOC being set before it is called.
    /// </summary>
    public class CajaController:Controller
    {

        /// <summary>
        /// Helper used for session validation, the client IPv4 address sent to the gateway and the
        /// purchase number of each checkout.
        /// </summary>
        private Global _global = new Global();
        /// <summary>
        /// Gateway settings read throughout: endpoint host, merchant ids, API user and password,
        /// channel, button styling, currency and the cashier user code under which web payments are
        /// recorded.
        /// </summary>
        private ConfiguracionVisa configuracionVisa = new ConfiguracionVisa();
        /// <summary>
        /// Endpoint address of the gateway call being made; GenerarBoton and Pagar each overwrite
        /// it before posting.
        /// </summary>
        public string url;
        /// <summary>
        /// Amount for the current button, copied from GenerarBoton's argument and reused in the
        /// session-token request and in the stored order.
        /// </summary>
        public double amountPay;
        /// <summary>
        /// Base64 of "user:password" built in GenerarBoton for the Basic authentication header of
        /// the security call.
        /// </summary>
        public string credentials;
        /// <summary>
        /// Purchase number produced for the current checkout; it ends up inside the order JSON that
        /// Pagar reads back.
        /// </summary>
        public string purchasenumber;

        public CajaController()
        {
            // Runs on each construction, so the session check happens before any action of this
            // controller.
            _global.ValidarSesion();
        }

        public ActionResult Index()
        {
            // Setting that turns the early-payment option on; only the value "1" enables the
            // per-user check below.
            string ProntoPago = WebConfigurationManager.AppSettings["ProntoPago"].ToString();
            string pronto = "0";
            CajaRepository clsCaja = new CajaRepository();
            if (ProntoPago == "1")
            {
                // The null test comes first so int.Parse never sees a missing user; the repository
                // check must return exactly 1 for the user to qualify.
                if (Session["Usuario"] != null && clsCaja.CumpleRequisitoProntoPago(int.Parse(Session["Usuario"].ToString())) == 1)
                {
                    pronto = "1";
                }
            }
            // The view receives the string "0" or "1", never a boolean.
            ViewBag.ProntoPago = pronto;
            return View();
        }

        [HttpPost]
        public ActionResult GetPredial()
        {
            var AnioIni = Request.Form["anioIni"];
            var AnioFin = Request.Form["anioFin"]; 
            var Tributos = Request.Form["tributos"];
            string Amnistia = WebConfigurationManager.AppSettings["Amnistia"].ToString();
            // ProntoPago is passed as "0" and no account codes are given, so every pending account
            // for the tribute group and year range is returned; when the taxpayer is flagged
            // coactive the list is null and is serialized as JSON null.
            var obj = GenerarCuenta(AnioIni, AnioFin, Tributos, Amnistia, "0");
            return Json(obj, JsonRequestBehavior.DenyGet);
        }

        [HttpPost]
        public ActionResult GetArbitrios()
        {
            var AnioIni = Request.Form["anioIni"];
            var AnioFin = Request.Form["anioFin"];
            var Tributos = Request.Form["tributos"];
            string Amnistia = WebConfigurationManager.AppSettings["Amnistia"].ToString();
            // Unlike GetPredial, rows are grouped by year, period and property, so each returned
            // row carries a comma-joined list of account codes.
            var obj = GenerarCuentaArb(AnioIni, AnioFin, Tributos, Amnistia, "0");
            return Json(obj, JsonRequestBehavior.DenyGet);
        }

        [HttpPost]
        public ActionResult GetArbitriosProntoPago()
        {
            // Early payment covers only the current year, so both ends of the range are pinned to
            // it.
            var AnioIni = DateTime.Now.Year.ToString();
            var AnioFin = DateTime.Now.Year.ToString();
            var Tributos = Request.Form["tributos"];
            // Amnesty is forced off here, and ProntoPago "1" below makes GenerarCuentaArb collapse
            // the year into a single row.
            string Amnistia = "0";
            var obj = GenerarCuentaArb(AnioIni, AnioFin, Tributos, Amnistia, "1");
            return Json(obj, JsonRequestBehavior.DenyGet);
        }

        [HttpPost]
        public ActionResult GetTasa()
        {
            var Tasa = Request.Form["Tasa"];
            // Filters fee items by the posted description; GenerarTasa trims it and ignores it
            // when blank.
            var obj = GenerarTasa(Tasa);
            return Json(obj, JsonRequestBehavior.DenyGet);
        }

        public ActionResult Caja()
        {
            List<Cesta> Cesta = new List<Cesta>();
            if (Session["Cesta"] != null)
            {
                Cesta = (List<Cesta>)Session["Cesta"];
            }
            // The basket total is the sum of the server-priced Deuda values set in Agregar; an
            // empty basket gives 0 and no button is prepared.
            var montoPago = Convert.ToDouble(Cesta.Sum(s => s.Deuda));
            string Accion = "";
            if (Cesta.Count > 0)
            {
                // Agregar only lets one Accion into a basket, so the first item decides the
                // merchant id GenerarBoton uses for the whole basket.
                Accion = Cesta.FirstOrDefault().Accion;
                GenerarBoton(montoPago, Accion);
            }
            ViewBag.Datos = Cesta;
            return View();
        }

        [HttpPost]
        public ActionResult Agregar()
        {
            var datos = Request.Form["datos"];
            List<Cesta> Cesta = new List<Cesta>();
            List<Cesta> Original = new List<Cesta>();
            List<Cesta> Comparar = new List<Cesta>();
            string Amnistia = WebConfigurationManager.AppSettings["Amnistia"].ToString();
            string ProntoPago = WebConfigurationManager.AppSettings["ProntoPago"].ToString();
            // A JSON body of "null" deserializes to null and is replaced by an empty list, which
            // then adds nothing.
            Cesta = JsonConvert.DeserializeObject<List<Cesta>>(datos) ?? new List<Cesta>();

            if (Session["Cesta"] != null)
            {
                Original = (List<Cesta>)Session["Cesta"];
            }
            if (Original != null)
            {
                var AccionDiferente = Original.Select(s => s.Accion).ToList();
                // Counts incoming items whose Accion is not already in the basket; for example, a
                // basket of "Cuenta" items plus an incoming "Arbitrio" item gives 1 and is
                // refused, while an empty basket accepts any mix.
                var totalDiferente = Cesta.Where(w => !AccionDiferente.Contains(w.Accion)).Count();
                if (totalDiferente > 0 && Original.Count > 0)
                {
                    return Content("<script>alert('No es posible agregar un tipo de cuenta diferente a los que ya fueron seleccionados.')</script>");
                }
            }

            if (Original != null)
            {
                var cuentasEnCesta = Original.Select(s=> s.CodigoCuenta).ToList();
                // Items whose CodigoCuenta string is already in the basket are dropped silently:
                // with "101,102" in the basket and a request of "101,102" and "103", only "103"
                // goes on to be priced and added.
                Comparar = Cesta.Where(w => !cuentasEnCesta.Contains(w.CodigoCuenta)).ToList();
            } else
            {
                Comparar = Cesta;
            }

            // Each new item is priced again from server data, and the Deuda, Concepto and Periodo
            // sent by the client are overwritten.
            foreach (Cesta g in Comparar)
            {
                if (g.Accion == "Cuenta")
                {
                    // CodigoCuenta may be a comma-separated list, and GenerarCuenta narrows its
                    // result to those account ids; an empty result means the debt is no longer
                    // pending.
                    var o = GenerarCuenta(null, null, null, Amnistia, "0", g.CodigoCuenta);
                    if (!o.Any()) return Content("<script>alert('Una de las deudas o tasas seleccionadas ya no está pendiente; actualice la página.')</script>");
                    // The payment type, benefit and concept live in session for the whole basket,
                    // and Pagar and RegistrarPagos read them later; 0 selects the account path in
                    // RegistrarPagos.
                    Session["TipoPago"] = 0;
                    Session["Beneficio"] = "";
                    Session["Concepto"] = "PAGO DE " + o.FirstOrDefault().TRIMUN_T_NOMTRI.ToUpper();
                    g.Deuda = o.FirstOrDefault().TOTAL_PAGAR;
                    g.Concepto = o.FirstOrDefault().TRIMUN_T_NOMTRI;
                    g.Cantidad = 1;
                    // Period label is "year-period" taken from the first matching row.
                    g.Periodo = o.FirstOrDefault().ANOFIS_N_CODIGO.ToString() + "-" + o.FirstOrDefault().CUENTA_T_PERIOD;
                }
                else if (g.Accion == "Arbitrio")
                {
                    // Arbitrio items carry the joined codes from a GenerarCuentaArb group, so all
                    // matching rows are summed into one basket line.
                    var o = GenerarCuenta(null, null, null, Amnistia, "0", g.CodigoCuenta);
                    if (!o.Any()) return Content("<script>alert('Una de las deudas o tasas seleccionadas ya no está pendiente; actualice la página.')</script>");
                    Session["TipoPago"] = 0;
                    Session["Beneficio"] = "";
                    Session["Concepto"] = "PAGO DE ARBITRIOS";
                    g.Deuda = o.Sum(s => s.TOTAL_PAGAR);
                    g.Concepto = "Arbitrios";
                    g.Cantidad = 1;
                    g.Periodo = o.FirstOrDefault().ANOFIS_N_CODIGO.ToString() + "-" + o.FirstOrDefault().CUENTA_T_PERIOD;
                }
                else if (g.Accion == "ProntoPago")
                {
                    // Amnesty "0" and ProntoPago "1" make the repository price the accounts under
                    // early payment, matching what GetArbitriosProntoPago showed.
                    var o = GenerarCuenta(null, null, null, "0", "1", g.CodigoCuenta);
                    if (!o.Any()) return Content("<script>alert('Una de las deudas o tasas seleccionadas ya no está pendiente; actualice la página.')</script>");
                    Session["TipoPago"] = 0;
                    // Pagar checks this value to call RegistrarPagos with the early-payment
                    // pricing flags.
                    Session["Beneficio"] = "ProntoPago";
                    Session["Concepto"] = "PRONTO PAGO - ARBITRIOS";
                    g.Deuda = o.Sum(s => s.TOTAL_PAGAR);
                    g.Concepto = "Arbitrios";
                    g.Cantidad = 1;
                    // Early payment spans the whole year, so the period is only the year.
                    g.Periodo = o.FirstOrDefault().ANOFIS_N_CODIGO.ToString();
                }
                else
                {
                    // Any other Accion is treated as a fee item, whose CodigoCuenta must parse as
                    // an integer fee code; a non-numeric code throws here.
                    var o = GenerarTasa(null, int.Parse(g.CodigoCuenta));
                    if (!o.Any()) return Content("<script>alert('Una de las deudas o tasas seleccionadas ya no está pendiente; actualice la página.')</script>");
                    // 1 selects the fee path in RegistrarPagos and the fee receipt view in Pagar.
                    Session["TipoPago"] = 1;
                    Session["Beneficio"] = "";
                    Session["Concepto"] = "PAGO DE TASAS";
                    // A fee with no stored value is priced at 0.
                    g.Deuda = o.FirstOrDefault().TASA_D_VALTAS ?? 0.00m;
                    g.Concepto = o.FirstOrDefault().TASA_T_DESTAS;
                    g.Cantidad = 1;
                    g.Periodo = o.FirstOrDefault().ANOFIS_N_CODIGO.ToString();
                }
            }
            // Items are added only after every new item has been priced, so an early return leaves
            // the stored basket as it was.
            Original.AddRange(Comparar);
            Session["Cesta"] = Original;
            return Content("<script>alert('Agregado correctamente')</script>");
        }

        [HttpPost]
        public ActionResult Eliminar()
        {
            var datos = Request.Form["datos"];
            List<Cesta> Cesta = new List<Cesta>();
            List<Cesta> Original = new List<Cesta>();
            Cesta = JsonConvert.DeserializeObject<List<Cesta>>(datos) ?? new List<Cesta>();
            // Removal matches the exact CodigoCuenta string, so "11,12" does not remove an item
            // stored as "11".
            var cuentasPorEliminar = Cesta.Select(s => s.CodigoCuenta).ToList();

            if (Session["Cesta"] != null)
            {
                Original = (List<Cesta>)Session["Cesta"];
                // Builds a new list and stores it back, so the snapshot in Session["_cesta"] is
                // not changed by a removal.
                Original = Original.Where(w => !cuentasPorEliminar.Contains(w.CodigoCuenta)).ToList();
                Session["Cesta"] = Original;
                return Content("<script>alert('Registros eliminados correctamente'); location.reload();</script>");
            }
            // Reached only when no basket exists in session.
            return Content("<script>alert('No se pudo eliminar los registros')</script>");
        }

        [HttpPost]
        public ActionResult Pagar()
        {
            // Becomes true once the gateway approves the card, so later exceptions show the
            // cashier error view instead of a 404.
            bool autorizado = false;
            try
            {
                if (HttpContext.Request.HttpMethod != "POST")
                {
                    return HttpNotFound();
                }
                string Amnistia = WebConfigurationManager.AppSettings["Amnistia"].ToString();
                // Raw access token saved by GenerarBoton; it is sent unchanged as the
                // Authorization header.
                var Jwt = (string)Session["sesionPay"];
                // Merchant id chosen by GenerarBoton from the basket's Accion; the authorization
                // URL ends with it.
                var _merchantIdtemp = (string)Session["merchantIdTemp"];
                var TransactionToken = Request.Form["transactionToken"];
                var channel = configuracionVisa.channel;
                // Order JSON stored by GenerarBoton; if the session lost it, deserialization fails
                // and, since nothing is authorized yet, the catch returns 404.
                var _order = (string)Session["_order"];
                var operacion = (string)Session["_operacion"];
                var order = JsonConvert.DeserializeObject<Order>(_order);
                var objOrder = new Order();

                // The order combines the token the gateway form posted with the purchase number,
                // amount and currency stored at button time, so the amount comes from session and
                // not from the form.
                objOrder.tokenId = TransactionToken;
                objOrder.purchaseNumber = order.purchaseNumber;
                objOrder.amount = order.amount;
                objOrder.currency = order.currency;

                var objSponsored = new Sponsored();
                objSponsored.merchantId = "555555555";
                objSponsored.name = "VisaNet Peru";
                objSponsored.mcci = "5211";
                objSponsored.address = "Lima Peru";
                objSponsored.phoneNumber = "00000000";

                // countable is true only when the stored operation setting is the string "true";
                // capture is requested as manual.
                var RequestJson = JsonConvert.SerializeObject(new AuthorizationRequest
                {
                    channel = channel,
                    captureType = "manual",
                    countable = operacion == "true",
                    order = objOrder
                });

                url = "https://" + configuracionVisa.endpointurl + "/api.authorization/v3/authorization/ecommerce/" + _merchantIdtemp;
                HttpClient clientWS = new System.Net.Http.HttpClient();
                clientWS.DefaultRequestHeaders.Add("Authorization", Jwt);

                StringContent content = new StringContent(RequestJson, Encoding.UTF8, "application/json");
                // The call blocks on .Result, so the request thread waits for the gateway reply.
                HttpResponseMessage respuestaAutorizacion = clientWS.PostAsync(url, content).Result;
                var jsonString = respuestaAutorizacion.Content.ReadAsStringAsync().Result;

                dynamic dataPago = JsonConvert.DeserializeObject(jsonString);
                // Approval needs both a success status and a dataMap object in the body; anything
                // else falls through to the error-data check below.
                if (respuestaAutorizacion.IsSuccessStatusCode && dataPago.dataMap != null)
                {
                    autorizado = true;
                    string BRAND = dataPago.dataMap.BRAND.ToString();
                    string CARD = dataPago.dataMap.CARD.ToString();
                    ViewBag.CARD = CARD;
                    ViewBag.purchaseNumber = dataPago.order.purchaseNumber.ToString();
                    ViewBag.ACTION_DESCRIPTION = dataPago.dataMap.ACTION_DESCRIPTION.ToString();
                    ViewBag.tarjetahabiente = Session["Usuario"].ToString() + "-" + Session["NombresC"].ToString();
                    string tempTdt = dataPago.dataMap.TRANSACTION_DATE.ToString();
                    // Rearranges the gateway's 12-character value by position: characters 4–5, 2–3
                    // and 0–1 joined by slashes, then 6–7, 8–9 and 10–11 joined by colons; a
                    // shorter value throws after approval and leads to PagoErrorCaja.
                    ViewBag.TRANSACTION_DATE = tempTdt.Substring(4, 2) + "/" + tempTdt.Substring(2, 2) + "/" + tempTdt.Substring(0, 2) + " " + tempTdt.Substring(6, 2) + ":" + tempTdt.Substring(8, 2) + ":" + tempTdt.Substring(10, 2);
                    ViewBag.amount = Convert.ToDecimal(dataPago.order.amount.ToString());
                    ViewBag.currency = dataPago.order.currency.ToString();
                    // Without a payment type in session nothing is recorded and control falls
                    // through to the error-data check.
                    if (Session["TipoPago"] != null)
                    {
                        int pagocod = 0;
                        int TipoPago = int.Parse(Session["TipoPago"].ToString());
                        // Early-payment baskets are recorded with amnesty off and the
                        // early-payment flag on, the same flags Agregar used to price them.
                        if (Session["Beneficio"].ToString() == "ProntoPago")
                        {
                            pagocod = RegistrarPagos(TipoPago, BRAND, CARD, "0", "1");
                        } else
                        {
                            pagocod = RegistrarPagos(TipoPago, BRAND, CARD, Amnistia, "0");
                        }
                        // A positive code means the payment and its detail rows were stored; 0
                        // comes back when there is no open cash register or when recording threw.
                        if (pagocod > 0)
                        {
                            CajaRepository repositoryCa = new CajaRepository();

                            // Receipt rows for the stored payment; the movement number is read
                            // from the first row, so an empty result throws and ends in
                            // PagoErrorCaja.
                            var datos = repositoryCa.ReporteCaja(pagocod);
                            ViewBag.DatosDetalle = datos;
                            ViewBag.Descuento = datos.Sum(s => s.CUEDET_D_DESCUE);
                            ViewBag.NumMovimiento = datos.FirstOrDefault().PAGO_T_NUMCOM;
                            ViewBag.CodigoPago = pagocod;
                            ViewBag.TipoPago = Session["TipoPago"].ToString();
                            ViewBag.DescripcionProducto = Session["Concepto"].ToString();
                            // Clears the basket, its snapshot and the basket-wide payment keys so
                            // the next purchase starts from an empty basket.
                            Session["Cesta"] = null;
                            Session["_cesta"] = null;
                            Session["TipoPago"] = null;
                            Session["Beneficio"] = null;
                            Session["Concepto"] = null;
                            Session["merchantIdTemp"] = null;
                            // TipoPago was read back as a string, so "1" picks the fee receipt and
                            // everything else the account receipt.
                            if (ViewBag.TipoPago == "1")
                            {
                                return View("PagoExitosoTasa");
                            }
                            return View("PagoExitoso");
                        }
                        // The card was approved but the payment could not be recorded.
                        return View("PagoErrorCaja");
                    }
                }
                // Declined or failed calls usually bring a data object whose ACTION_DESCRIPTION is
                // shown in the default Pagar view.
                if (dataPago["data"] != null)
                {
                    ViewBag.ACTION_DESCRIPTION = dataPago["data"]["ACTION_DESCRIPTION"].ToString();
                    return View();
                }
                return HttpNotFound();
            }
            catch (Exception ex)
            {
                // After approval the exception message is shown; before approval every failure is
                // answered with 404.
                if (autorizado)
                {
                    ViewBag.Error = ex.Message;
                    return View("PagoErrorCaja");
                }
                return HttpNotFound();
            }
        }

        /// <summary>
        /// Prepares the checkout button for the given amount: it obtains an access token, exchanges
        /// it for a session key, fills ViewBag for the Caja view and stores in session what Pagar
        /// and RegistrarPagos need.
        /// </summary>
        private void GenerarBoton(double monto = 0.00, string accion = "Cuenta")
        {
            HttpClient client = new HttpClient();
            string jsonString;
            string merchantId;
            // Only "Cuenta" baskets use the first merchant id; Arbitrio, ProntoPago and fee
            // baskets use merchantId2.
            if (accion == "Cuenta")
            {
                merchantId = configuracionVisa.merchantId;
            } else
            {
                merchantId = configuracionVisa.merchantId2;
            }
            Session["merchantIdTemp"] = merchantId;
            credentials = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(configuracionVisa.user + ":" + configuracionVisa.password));
            amountPay = monto;
            // These ServicePointManager settings are process-wide, so they also apply to every
            // other outgoing connection in the application.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            ServicePointManager.DefaultConnectionLimit = 9999;
            url = "https://" + configuracionVisa.endpointurl + "/api.security/v1/security";
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", credentials);
            // The body of the security call is the access token itself and is used as-is, not
            // parsed as JSON.
            jsonString = client.GetAsync(url).Result.Content.ReadAsStringAsync().Result;

            try
            {
                var accessToken = jsonString;
                // Pagar reuses this same token for the authorization call.
                Session["sesionPay"] = accessToken;
                var objMerchantDefineData = new MerchantDefineData();
                // Email, Usuario, Antiguedad and TIPO_DOC must be in session; a missing key throws
                // an exception that is not a WebException, so it leaves this method and fails the
                // Caja action.
                objMerchantDefineData.MDD4 = Session["Email"].ToString();
                objMerchantDefineData.MDD21 = '0';
                objMerchantDefineData.MDD32 = Session["Usuario"].ToString();
                objMerchantDefineData.MDD75 = "Registrado";
                objMerchantDefineData.MDD77 = int.Parse(Session["Antiguedad"].ToString());
                objMerchantDefineData.MDD33 = Session["TIPO_DOC"].ToString();

                var objAntifraud = new Antifraud();
                // The address is also kept in session under IP4Address.
                string localIP = _global.GetIP4Address();
                Session["IP4Address"] = localIP;
                objAntifraud.clientIp = localIP;
                objAntifraud.merchantDefineData = objMerchantDefineData;

                // Session-token request for the amount shown on the button; recurrenceMaxAmount
                // stays 0.
                var RequestJson = JsonConvert.SerializeObject(new SesionTokenRequest
                {
                    channel = configuracionVisa.channel,
                    amount = amountPay,
                    recurrenceMaxAmount = 0,
                    antifraud = objAntifraud
                });
                url = "https://" + configuracionVisa.endpointurl + "/api.ecommerce/v2/ecommerce/token/session/" + merchantId;
                HttpClient clientWSPost = new System.Net.Http.HttpClient();
                clientWSPost.DefaultRequestHeaders.Add("Authorization", accessToken);

                StringContent content = new StringContent(RequestJson, Encoding.UTF8, "application/json");
                jsonString = clientWSPost.PostAsync(url, content).Result.Content.ReadAsStringAsync().Result;
                try
                {
                    // The session key goes to the view for the gateway's checkout script together
                    // with the merchant id, channel and styling settings.
                    var ObjSesionTokenResponse = JsonConvert.DeserializeObject<SesionTokenResponse>(jsonString);

                    ViewBag.UrlTransaction = configuracionVisa.urltransaction;
                    ViewBag.sessionToken = ObjSesionTokenResponse.sessionKey;
                    ViewBag.merchantId = merchantId;
                    ViewBag.channel = configuracionVisa.channel;
                    ViewBag.buttonSize = configuracionVisa.buttonSize;
                    ViewBag.buttonColor = configuracionVisa.buttonColor;
                    ViewBag.merchantLogo = configuracionVisa.merchantLogo;
                    ViewBag.merchantName = configuracionVisa.merchantName;
                    ViewBag.formButtonColor = configuracionVisa.formButtonColor;
                    // A new purchase number is drawn on every Caja render, so reloading the page
                    // starts a new order.
                    purchasenumber = _global.NumeroCompra();
                    ViewBag.purchasenumber = purchasenumber;
                    ViewBag.amount = amountPay.ToString();
                    ViewBag.recurrence = configuracionVisa.recurrence;
                    ViewBag.expirationminutes = configuracionVisa.expirationminutes;
                    ViewBag.timeouturl = configuracionVisa.timeouturl;

                    ViewBag.cardholdername = "Prueba";
                    ViewBag.cardholderlastname = "Demo";
                    ViewBag.cardholderemail = "accept@cybersource.com";
                    ViewBag.showamount = configuracionVisa.showamount;
                    ViewBag.usertoken = "";
                    ViewBag.operacion = configuracionVisa.operacion;
                    // Order saved with the same amount and purchase number sent to the view, which
                    // is what Pagar later asks the gateway to authorize.
                    var objOrder = JsonConvert.SerializeObject(new Order
                    {
                        purchaseNumber = purchasenumber,
                        amount = amountPay,
                        currency = configuracionVisa.currency
                    });
                    Session["_order"] = objOrder;
                    // A separate list, so Agregar and Eliminar no longer change which items
                    // RegistrarPagos records for this checkout; Session["Cesta"] must be non-null
                    // here, which holds because Caja only calls this with a non-empty basket.
                    Session["_cesta"] = ((List<Cesta>)Session["Cesta"]).ToList();
                    Session["_operacion"] = configuracionVisa.operacion;
                    Session["_merchantId"] = merchantId;
                }catch(System.Net.WebException ex)
                {
                    var t = ex.Message.ToString();
                }
            }
            catch (System.Net.WebException ex)
            {
                // A WebException from the token exchange is swallowed as well, so the view renders
                // without a session token.
                var accessToken = ex.Message.ToString();
            }
        }

        /// <summary>
        /// Returns the taxpayer's pending accounts as one row per account, optionally narrowed to
        /// given account ids, or null when the taxpayer is coactive; Tributos "1" maps to tribute
        /// 1, "2" to 2–7, "3" to 8, "4" to 9, "5" to 10, and any other value, including null, keeps
        /// 1–11.
        /// </summary>
        protected List<CuentaCaja> GenerarCuenta(string AnioIni, string AnioFin, string Tributos, string Amnistia, string ProntoPago, string CodigoCuenta = null)
        {
            CuentaRepository repositoryCuenta = new CuentaRepository();
            // The taxpayer comes from session, never from the request.
            int CodigoContribuyente = Convert.ToInt32(Session["Usuario"]);
            string FechaConsulta = DateTime.Today.ToString("yyyyMMdd");
            int estado = 1;
            // Default range is 1990 to the current year; a posted year replaces a bound only when
            // it is positive, and a non-numeric year throws FormatException.
            int AnioInicio = 1990;
            int AnioFinal = DateTime.Today.Year;
            string tributosArma = "1,2,3,4,5,6,7,8,9,10,11";
            if (Tributos == "1")
            {
                tributosArma = "1";
            }
            else if (Tributos == "2")
            {
                tributosArma = "2,3,4,5,6,7";
            }
            else if (Tributos == "3")
            {
                tributosArma = "8";
            }
            else if (Tributos == "4")
            {
                tributosArma = "9";
            }
            else if (Tributos == "5")
            {
                tributosArma = "10";
            }

            if (!string.IsNullOrWhiteSpace(AnioIni) && Convert.ToInt32(AnioIni) > 0)
            {
                AnioInicio = Convert.ToInt32(AnioIni);
            }
            if (!string.IsNullOrWhiteSpace(AnioFin) && Convert.ToInt32(AnioFin) > 0)
            {
                AnioFinal = Convert.ToInt32(AnioFin);
            }

            List<int> iTributos = tributosArma.Split(',').Select(int.Parse).ToList(); // Los tributos que se verifican (esto se puede modificar o sacarlos por el frontend)
            List<string> iCodigo = null;
            if (CodigoCuenta != null)
            {
                // Account ids arrive comma-separated, as produced by GenerarCuentaArb's grouping.
                iCodigo = CodigoCuenta.Split(',').ToList();
            }
            // Keeps rows with state code 1 whose tribute is in the chosen set; a null tribute
            // becomes 0 and is excluded.
            var listcuentas = repositoryCuenta.ObtenerCuentaCaja(CodigoContribuyente, FechaConsulta, AnioInicio, AnioFinal, Amnistia, ProntoPago).Where(a => a.CUEEST_N_CODIGO == estado && iTributos.Contains(a.TRIMUN_N_CODIGO ?? 0)).ToList();
            if (CodigoCuenta != null)
            {
                // Ids are compared as strings, so "11" matches account 11 but " 11" with a space
                // does not.
                listcuentas = listcuentas.Where(a=> iCodigo.Contains(a.CUENTA_N_CODIGO.ToString())).ToList();
            }
            List<CuentaCaja> data = listcuentas.ConvertAll(x => new CuentaCaja()
            {
                CUENTA_T_CODIGO = x.CUENTA_N_CODIGO.ToString(),
                TRIMUN_T_NOMTRI = x.TRIMUN_T_NOMTRI,
                ANOFIS_N_CODIGO = x.ANOFIS_N_CODIGO,
                CUENTA_T_PERIOD = x.CUENTA_T_PERIOD,
                TRIMUN_N_CODIGO = x.TRIMUN_N_CODIGO,
                PREDIO_N_CODIGO = x.PREDIO_N_CODIGO,
                CUENTA_D_INSOLU = x.CUENTA_D_INSOLU,
                CUENTA_D_EMISIO = x.CUENTA_D_EMISIO,
                CUENTA_INTERES = x.CUENTA_INTERES,
                CUENTA_TOTAL = x.CUENTA_TOTAL,
                TOTAL_PAGAR = x.TOTAL_PAGAR,
                TOTAL_DESCUENTO = x.TOTAL_DESCUENTO
            });

            // Session["Coactivo"] must be set; for "SI" callers receive null instead of a list.
            if (Session["Coactivo"].ToString() == "SI")
            {
                data = null;
            }
            return data;
        }

        /// <summary>
        /// Same tribute mapping and year defaults as GenerarCuenta, but it filters on
        /// CUESIT_N_CODIGO and returns grouped arbitrio rows instead of single accounts.
        /// </summary>
        protected List<CuentaCaja> GenerarCuentaArb(string AnioIni, string AnioFin, string Tributos, string Amnistia, string ProntoPago)
        {
            CuentaRepository repositoryCuenta = new CuentaRepository();
            int CodigoContribuyente = Convert.ToInt32(Session["Usuario"]);
            string FechaConsulta = DateTime.Today.ToString("yyyyMMdd");
            int estado = 1;
            int AnioInicio = 1990;
            int AnioFinal = DateTime.Today.Year;
            string tributosArma = "1,2,3,4,5,6,7,8,9,10,11";
            if (Tributos == "1")
            {
                tributosArma = "1";
            }
            else if (Tributos == "2")
            {
                tributosArma = "2,3,4,5,6,7";
            }
            else if (Tributos == "3")
            {
                tributosArma = "8";
            }
            else if (Tributos == "4")
            {
                tributosArma = "9";
            }
            else if (Tributos == "5")
            {
                tributosArma = "10";
            }

            if (!string.IsNullOrWhiteSpace(AnioIni) && Convert.ToInt32(AnioIni) > 0)
            {
                AnioInicio = Convert.ToInt32(AnioIni);
            }
            if (!string.IsNullOrWhiteSpace(AnioFin) && Convert.ToInt32(AnioFin) > 0)
            {
                AnioFinal = Convert.ToInt32(AnioFin);
            }

            List<int> iTributos = tributosArma.Split(',').Select(int.Parse).ToList(); // Los tributos que se verifican (esto se puede modificar o sacarlos por el frontend)
            List<CuentaCaja> data = new List<CuentaCaja>();
            if (ProntoPago == "0")
            {
                // One row per year, period and property, with the account ids joined by commas and
                // all amounts summed: accounts 11 (total 20) and 12 (total 30) sharing year,
                // period and property become code "11,12" with TOTAL_PAGAR 50.
                data = repositoryCuenta.ObtenerCuentaCaja(CodigoContribuyente, FechaConsulta, AnioInicio, AnioFinal, Amnistia, ProntoPago).Where(a => a.CUESIT_N_CODIGO == estado && iTributos.Contains(a.TRIMUN_N_CODIGO ?? 0))
                  .GroupBy(a => new { a.ANOFIS_N_CODIGO, a.CUENTA_T_PERIOD, a.PREDIO_N_CODIGO })
                  .Select(grupo => new CuentaCaja
                  {
                      CUENTA_T_CODIGO = string.Join(",", grupo.Select(s => s.CUENTA_N_CODIGO.ToString())),
                      TRIMUN_T_NOMTRI = "Arbitrios",
                      ANOFIS_N_CODIGO = grupo.Key.ANOFIS_N_CODIGO,
                      CUENTA_T_PERIOD = grupo.Key.CUENTA_T_PERIOD,
                      TRIMUN_N_CODIGO = null,
                      PREDIO_N_CODIGO = grupo.Key.PREDIO_N_CODIGO,
                      CUENTA_D_INSOLU = grupo.Sum(g => g.CUENTA_D_INSOLU),
                      CUENTA_D_EMISIO = grupo.Sum(g => g.CUENTA_D_EMISIO),
                      CUENTA_INTERES = grupo.Sum(g => g.CUENTA_INTERES),
                      CUENTA_TOTAL = grupo.Sum(g => g.CUENTA_TOTAL),
                      TOTAL_PAGAR = grupo.Sum(g => g.TOTAL_PAGAR),
                      TOTAL_DESCUENTO = grupo.Sum(g => g.TOTAL_DESCUENTO)
                  }).ToList();
            } else
            {
                // Early-payment mode keeps only current-year rows and groups by year alone, so all
                // periods and properties collapse into one row, whose period and property stay
                // unset.
                data = repositoryCuenta.ObtenerCuentaCaja(CodigoContribuyente, FechaConsulta, AnioInicio, AnioFinal, Amnistia, ProntoPago).Where(a => a.CUESIT_N_CODIGO == estado && iTributos.Contains(a.TRIMUN_N_CODIGO ?? 0) && a.ANOFIS_N_CODIGO == DateTime.Now.Year)
                  .GroupBy(a => new { a.ANOFIS_N_CODIGO })
                  .Select(grupo => new CuentaCaja
                  {
                      CUENTA_T_CODIGO = string.Join(",", grupo.Select(s => s.CUENTA_N_CODIGO.ToString())),
                      TRIMUN_T_NOMTRI = "Arbitrios",
                      ANOFIS_N_CODIGO = grupo.Key.ANOFIS_N_CODIGO,
                      TRIMUN_N_CODIGO = null,
                      CUENTA_D_INSOLU = grupo.Sum(g => g.CUENTA_D_INSOLU),
                      CUENTA_D_EMISIO = grupo.Sum(g => g.CUENTA_D_EMISIO),
                      CUENTA_INTERES = grupo.Sum(g => g.CUENTA_INTERES),
                      CUENTA_TOTAL = grupo.Sum(g => g.CUENTA_TOTAL),
                      TOTAL_PAGAR = grupo.Sum(g => g.TOTAL_PAGAR),
                      TOTAL_DESCUENTO = grupo.Sum(g => g.TOTAL_DESCUENTO)
                  }).ToList();
            }

            if (Session["Coactivo"].ToString() == "SI")
            {
                data = null;
            }
            return data;
        }

        /// <summary>
        /// Builds a filter object from a trimmed non-blank description and an optional fee code and
        /// returns the repository's list for it; with neither set, the filter is empty.
        /// </summary>
        protected List<Tasa> GenerarTasa(string Tasa, int? CodigoTasa = null)
        {
            TasaRepository repositoryTasa = new TasaRepository();
            Tasa objTasa = new Tasa();
            if (!string.IsNullOrWhiteSpace(Tasa)) { objTasa.TASA_T_DESTAS = Tasa.Trim(); }
            if (CodigoTasa.HasValue) { objTasa.TASA_N_CODIGO = CodigoTasa; }
            var data = repositoryTasa.Listar(objTasa);
            return data;
        }

        /// <summary>
        /// Records the snapshot basket as one payment with detail rows and returns the payment
        /// code, or 0 when no register is open or any step throws.
        /// </summary>
        protected int RegistrarPagos(int TipoPago, string TipoTarjeta, string NumTarjeta, string Amnistia, string ProntoPago)
        {
            int estado = 0;
            try
            {
                // Snapshot taken by GenerarBoton, not the live basket.
                List<Cesta> cestaCaja = (List<Cesta>)Session["_cesta"];
                var cuentasPorPagar = new List<int>();
                PagoCaja obj = new PagoCaja();
                CajaRepository repositoryCa = new CajaRepository();
                double Monto = 0;
                int CodigoContribuyente = Convert.ToInt32(Session["Usuario"]);
                // Columns are added without a type, so DataTable stores each assigned value as a
                // string; fee rows leave the discount columns that only account rows fill as
                // DBNull.
                DataTable dt = new DataTable();
                dt.Columns.Add("CUENTA_N_CODIGO");
                dt.Columns.Add("TASA_N_CODIGO");
                dt.Columns.Add("CUESIT_N_CODIGO");
                dt.Columns.Add("CUEDET_D_INSOLU");
                dt.Columns.Add("CUEDET_D_EMISIO");
                dt.Columns.Add("CUEDET_D_REAJUS");
                dt.Columns.Add("CUEDET_D_INTACU");
                dt.Columns.Add("CUEDET_D_INTERE");
                dt.Columns.Add("CUEDET_D_OTROS");
                dt.Columns.Add("CUEDET_D_DESCUE");
                dt.Columns.Add("CUEDET_D_TOTAL");
                dt.Columns.Add("CUEDET_D_PREUNI");
                dt.Columns.Add("CUEDET_N_CANTSA");
                dt.Columns.Add("CUEDET_T_OBSCTA");
                dt.Columns.Add("CUENTA_D_DESINS");
                dt.Columns.Add("CUENTA_D_DESEMI");
                dt.Columns.Add("CUENTA_D_DESINT");
                dt.Columns.Add("CUENTA_D_DESREA");
                dt.Columns.Add("CUENTA_D_DESACU");
                dt.Columns.Add("CUENTA_D_DESOTR");
                dt.Columns.Add("DESMAS_N_CODIGO");
                dt.Columns.Add("CUEEST_N_CODIGO");
                dt.Columns.Add("CUMOES_N_CODIGO");
                dt.Columns.Add("CUEDET_T_HORPAG");

                // 0 is the account path (Cuenta, Arbitrio, ProntoPago); any other value is the fee
                // path.
                if (TipoPago == 0)
                {
                    CuentaRepository repositoryCuenta = new CuentaRepository();
                    string FechaConsulta = DateTime.Today.ToString("yyyyMMdd");
                    int AnioInicio = 1990;
                    int AnioFinal = DateTime.Today.Year;
                    // All tributes 1–11 are allowed here, so the basket's ids alone decide which
                    // accounts are paid.
                    var iTributos = "1,2,3,4,5,6,7,8,9,10,11".Split(',').Select(int.Parse).ToList(); // Los tributos que se verifican (esto se puede modificar o sacarlos por el frontend)

                    foreach (var c in cestaCaja)
                    {
                        // Expands joined codes: items "11,12" and "13" give [11, 12, 13]; a
                        // non-numeric code throws and the method returns 0.
                        cuentasPorPagar.AddRange(c.CodigoCuenta.Split(',').Select(int.Parse).ToList());
                    }
                    // The payment total is the sum of basket Deuda values priced in Agregar, not
                    // of the rows reloaded below.
                    Monto = Convert.ToDouble(cestaCaja.Sum(s => s.Deuda));
                    obj.ACCION = "1";
                    // Reloads accounts with the same amnesty and early-payment flags used when the
                    // basket was priced, so detail amounts follow the same pricing; no state
                    // filter is applied here.
                    var ListCuenta = repositoryCuenta.ObtenerCuentaCaja(CodigoContribuyente, FechaConsulta, AnioInicio, AnioFinal, Amnistia, ProntoPago).Where(a => cuentasPorPagar.Contains(a.CUENTA_N_CODIGO ?? 0) && iTributos.Contains(a.TRIMUN_N_CODIGO ?? 0)).ToList();
                    if (ListCuenta.Count > 0)
                    {
                        foreach (Cuenta y in ListCuenta)
                        {
                            DataRow drDetalle = dt.NewRow();
                            drDetalle["CUENTA_N_CODIGO"] = y.CUENTA_N_CODIGO;
                            drDetalle["TASA_N_CODIGO"] = 0;
                            drDetalle["CUESIT_N_CODIGO"] = y.CUESIT_N_CODIGO;
                            drDetalle["CUEDET_D_INSOLU"] = y.CUENTA_D_INSOLU;
                            drDetalle["CUEDET_D_EMISIO"] = y.CUENTA_D_EMISIO;
                            drDetalle["CUEDET_D_REAJUS"] = y.CUENTA_D_REAJUS;
                            drDetalle["CUEDET_D_INTACU"] = y.CUENTA_D_ACUMUL;
                            drDetalle["CUEDET_D_INTERE"] = y.CUENTA_D_INTERE;
                            drDetalle["CUEDET_D_OTROS"] = y.CUENTA_D_OTROS;
                            drDetalle["CUEDET_D_DESCUE"] = y.TOTAL_DESCUENTO;
                            drDetalle["CUEDET_D_TOTAL"] = y.TOTAL_PAGAR;
                            drDetalle["CUEDET_D_PREUNI"] = 0.00m;
                            drDetalle["CUEDET_N_CANTSA"] = 0;
                            drDetalle["CUEDET_T_OBSCTA"] = "A";
                            drDetalle["CUENTA_D_DESINS"] = y.CUENTA_D_DESINS;
                            drDetalle["CUENTA_D_DESEMI"] = y.CUENTA_D_DESEMI;
                            drDetalle["CUENTA_D_DESINT"] = y.CUENTA_D_DESINT;
                            drDetalle["CUENTA_D_DESREA"] = y.CUENTA_D_DESREA;
                            drDetalle["CUENTA_D_DESACU"] = y.CUENTA_D_DESACU;
                            drDetalle["CUENTA_D_DESOTR"] = y.CUENTA_D_DESOTR;
                            drDetalle["DESMAS_N_CODIGO"] = y.DESMAS_N_CODIGO;
                            drDetalle["CUEEST_N_CODIGO"] = 2;
                            drDetalle["CUMOES_N_CODIGO"] = 3;

                            // Payment time as a short time string, as for fee rows.
                            drDetalle["CUEDET_T_HORPAG"] = DateTime.Now.ToShortTimeString();

                            dt.Rows.Add(drDetalle);
                        }
                    }
                } else
                {
                    TasaRepository repositoryTasa = new TasaRepository();
                    // Fee items hold a single integer code each.
                    cuentasPorPagar.AddRange(cestaCaja.Select(o=> Convert.ToInt32(o.CodigoCuenta)).ToList());
                    Tasa objTasa = new Tasa();
                    Monto = Convert.ToDouble(cestaCaja.Sum(o => o.Deuda));
                    obj.ACCION = "2";
                    // Lists every fee with an empty filter and keeps those whose code is in the
                    // basket.
                    var ListTasa = repositoryTasa.Listar(objTasa).Where(a => cuentasPorPagar.Contains(a.TASA_N_CODIGO ?? 0)).ToList();
                    if (ListTasa.Count > 0)
                    {
                        foreach (Tasa y in ListTasa)
                        {
                            DataRow drDetalle = dt.NewRow();
                            drDetalle["CUENTA_N_CODIGO"] = 0;
                            drDetalle["TASA_N_CODIGO"] = y.TASA_N_CODIGO;
                            drDetalle["CUESIT_N_CODIGO"] = 1;
                            // The fee value fills the unpaid, total and unit-price columns with
                            // quantity 1; other amounts are 0.
                            drDetalle["CUEDET_D_INSOLU"] = y.TASA_D_VALTAS;
                            drDetalle["CUEDET_D_EMISIO"] = 0.00;
                            drDetalle["CUEDET_D_REAJUS"] = 0.00;
                            drDetalle["CUEDET_D_INTACU"] = 0.00;
                            drDetalle["CUEDET_D_INTERE"] = 0.00;
                            drDetalle["CUEDET_D_OTROS"] = 0.00;
                            drDetalle["CUEDET_D_DESCUE"] = 0.00;
                            drDetalle["CUEDET_D_TOTAL"] = y.TASA_D_VALTAS;
                            drDetalle["CUEDET_D_PREUNI"] = y.TASA_D_VALTAS;
                            drDetalle["CUEDET_N_CANTSA"] = 1;
                            drDetalle["CUEDET_T_OBSCTA"] = "A";
                            drDetalle["CUEDET_T_HORPAG"] = DateTime.Now.ToShortTimeString();
                            dt.Rows.Add(drDetalle);
                        }
                    }
                }
                // Payments need a cash register opened today by the configured cashier user;
                // without one nothing is stored and Pagar shows the error view.
                var codigoCaja = repositoryCa.ConsultarCodigoApertura(configuracionVisa.CodigoUsuario, DateTime.Now.Date).FirstOrDefault();
                if (codigoCaja == null)
                {
                    return 0;
                }

                obj.CONTRI_N_CONSIS = CodigoContribuyente;
                obj.CAJUSU_N_CODIGO = configuracionVisa.CodigoUsuario;
                obj.CAAPCI_N_CODIGO = codigoCaja.CAAPCI_N_CODIGO ?? 0;
                obj.PAGTIP_N_CODIGO = 3;
                obj.ENTBAN_N_CODIGO = 0;
                // Maps the brand text from the gateway to a card code; unknown brands get 0, the
                // same code as "visa".
                if (TipoTarjeta == "visa")
                {
                    obj.PAGTAR_N_CODIGO = 0;
                } else if (TipoTarjeta == "mastercard")
                {
                    obj.PAGTAR_N_CODIGO = 1;
                } else if (TipoTarjeta == "dinersclub")
                {
                    obj.PAGTAR_N_CODIGO = 2;
                }
                else if (TipoTarjeta == "amex")
                {
                    obj.PAGTAR_N_CODIGO = 3;
                }
                else
                {
                    obj.PAGTAR_N_CODIGO = 0;
                }
                obj.PAGO_T_ESTADO = "A";
                obj.PAGO_T_NUMDOC = NumTarjeta;
                obj.PAGO_D_MONTOT = Monto;
                obj.EMPAGE_N_CODIGO = 1;
                obj.PAGO_T_HOSTNA = "pc01.example";
                obj.PAGO_T_IPHOST = "169.254.150.29";
                obj.PAGO_T_MACHOS = "CF5056359FD";
                // The observation text marks web payments and says when the early-payment benefit
                // applied.
                if (ProntoPago == "1")
                {
                    obj.PAGO_T_OBSERV = "Pago realizado por la web - Pronto Pago";
                }
                else
                {
                    obj.PAGO_T_OBSERV = "Pago realizado por la web";
                }
                obj.FECHA_PROYECCION = DateTime.Now.ToShortTimeString();
                // The repository stores the header and the detail table and returns the payment
                // code used for the receipt.
                estado = repositoryCa.Pagar(obj, dt);
            }
            catch (Exception ex)
            {
                estado = 0;
                // The message lands in ViewBag.Error, which the PagoErrorCaja view can show after
                // Pagar sees 0.
                ViewBag.Error = ex.Message;
            }
            return estado;
        }
    }
}
