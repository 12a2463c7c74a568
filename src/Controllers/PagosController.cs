/*
 * Runs a two-step card payment flow against a remote payment gateway. Index calls GenerarBoton,
 * which fetches an access token with Basic credentials, uses it to request a session key for a
 * fixed amount, and passes that key plus configuration values to the view through ViewBag. The
 * access token, the serialized order and the operation flag are kept in Session. Respuesta, posted
 * later with a transaction token, reads them back to send an authorization request, so it depends
 * on Index having run earlier in the same session.
 */
using Newtonsoft.Json;
using PlataformaOnline.Helpers;
using PlataformaOnline.ModelsVisa;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Mvc;

namespace PlataformaOnline.Controllers
{
    public class PagosController : Controller
    {
        /// <summary>
        /// Holds the endpoint of the most recent gateway call; each step overwrites it before
        /// sending.
        /// </summary>
        public string url;
        /// <summary>
        /// Set once in GenerarBoton and used for both the session request and the stored order, so
        /// the amount authorized later matches the amount the session was opened for.
        /// </summary>
        public double amountPay;
        public string credentials;
        public string purchasenumber;

        private Global _global = new Global();
        private ConfiguracionVisa configuracionVisa = new ConfiguracionVisa();

        public PagosController()
        {
            // Runs on every construction, so once for each request this controller handles, before
            // any action.
            _global.ValidarSesion();
        }
        public ActionResult Index()
        {
            GenerarBoton();
            return View();
        }

        private void GenerarBoton()
        {
            HttpClient client = new HttpClient();
            // The Basic credential is the Base64 of the ASCII bytes of user, a colon, then
            // password.
            credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(configuracionVisa.user + ":" + configuracionVisa.password));
            amountPay = 99.45;

            // These settings are process-wide and apply to later outgoing connections made
            // anywhere in the application, not only to this controller's calls.
            System.Net.ServicePointManager.Expect100Continue = true;
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            System.Net.ServicePointManager.DefaultConnectionLimit = 9999;
            this.url = "https://" + configuracionVisa.endpointurl + "/api.security/v1/security";
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", credentials);
            // Result blocks the request thread until the response arrives; the raw response body,
            // not parsed JSON, is used as the access token.
            var response = client.GetAsync(url).Result;
            var security = response.Content.ReadAsStringAsync().Result;

            try
            {
                var sesion = security;

                // Stored so Respuesta can send the same token in its authorization call.
                Session["sesionPay"] = sesion;

                MerchantDefineData merchantDefineDataGeneric = new MerchantDefineData();
                merchantDefineDataGeneric.MDD4 = "accept@cybersource.com";
                merchantDefineDataGeneric.MDD21 = '1';
                merchantDefineDataGeneric.MDD32 = "2234";
                merchantDefineDataGeneric.MDD75 = "Registrado";
                merchantDefineDataGeneric.MDD77 = 234;
                Antifraud antifraud = new Antifraud();
                // The client IP goes both into the anti-fraud block and into Session.
                var ipaddress = _global.GetIP4Address();
                Session["IP4Address"] = ipaddress;
                antifraud.clientIp = ipaddress;
                antifraud.merchantDefineData = merchantDefineDataGeneric;
                var body = new SesionTokenRequest
                {
                    channel = configuracionVisa.channel,
                    amount = amountPay,
                    recurrenceMaxAmount = 0,
                    antifraud = antifraud
                };

                var jsonSesion = JsonConvert.SerializeObject(body);
                this.url = "https://" + configuracionVisa.endpointurl + "/api.ecommerce/v2/ecommerce/token/session/" + configuracionVisa.merchantId;

                HttpClient client2 = new HttpClient();
                // The token is sent as the Authorization header value exactly as received, with no
                // scheme prefix, unlike the Basic header on the first call.
                client2.DefaultRequestHeaders.Add("Authorization", sesion);
                var content = new StringContent(jsonSesion, Encoding.UTF8, "application/json");

                response = client2.PostAsync(this.url, content).Result;
                security = response.Content.ReadAsStringAsync().Result;

                try
                {
                    // The sessionKey from this response is what the view needs to render the
                    // payment button.
                    var jsonData = JsonConvert.DeserializeObject<SesionTokenResponse>(security);

                    ViewBag.sessionToken = jsonData.sessionKey;
                    ViewBag.merchantId = configuracionVisa.merchantId;
                    ViewBag.channel = configuracionVisa.channel;
                    ViewBag.buttonSize = configuracionVisa.buttonSize;
                    ViewBag.buttonColor = configuracionVisa.buttonColor;
                    ViewBag.merchantLogo = configuracionVisa.merchantLogo;
                    ViewBag.merchantName = configuracionVisa.merchantName;
                    ViewBag.formButtonColor = configuracionVisa.formButtonColor;
                    // Generated once and used both in ViewBag and in the stored order, so the
                    // callback authorizes the same purchase number the form showed.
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

                    var orderData = new Order
                    {
                        purchaseNumber = purchasenumber,
                        amount = amountPay,
                        currency = configuracionVisa.currency
                    };
                    var jsonOrder = JsonConvert.SerializeObject(orderData);

                    // Respuesta rebuilds the order from this JSON; if it is absent, Respuesta
                    // returns 404.
                    Session["_order"] = jsonOrder;
                    Session["_operacion"] = configuracionVisa.operacion;
                    Session["_merchantId"] = configuracionVisa.merchantId;
                }
                catch (System.Net.WebException webError)
                {
                    string errorText = webError.Message.ToString();
                }
            }
            catch (System.Net.WebException webError)
            {
                security = webError.Message.ToString();
            }
        }

        [HttpPost]
        public ActionResult Respuesta()
        {
            if (HttpContext.Request.HttpMethod == "POST")
            {
                // If the session has expired, or no payment page was opened, these values are null
                // and there is no order to authorize.
                var sesion = (string)Session["sesionPay"];
                // The payment form posts transactionToken back to this action, and it becomes the
                // order's tokenId.
                string transaction = Request.Form["transactionToken"];
                var channel = configuracionVisa.channel;
                var orderjson = (string)Session["_order"];
                var operacionEnviada = (string)Session["_operacion"];
                if (orderjson == null)
                {
                    return HttpNotFound();
                }

                var orderData = JsonConvert.DeserializeObject<Order>(orderjson);

                // Copies the stored order and adds the token, leaving purchase number, amount and
                // currency as saved by GenerarBoton.
                Order orderent = new Order()
                {
                    tokenId = transaction,
                    purchaseNumber = orderData.purchaseNumber,
                    amount = orderData.amount,
                    currency = orderData.currency
                };

                Sponsored sponsored = new Sponsored()
                {
                    merchantId = "555555555",
                    name = "VisaNet Peru",
                    mcci = "5211",
                    address = "Lima Peru",
                    phoneNumber = "99490070"
                };

                // countable is true only when the stored operation value is exactly the string
                // "true"; null or any other text, including "True", gives false. captureType is
                // fixed to manual.
                var autoriza = new AuthorizationRequest()
                {
                    channel = channel,
                    captureType = "manual",
                    countable = operacionEnviada == "true",
                    order = orderent
                };

                var jsonvalores = JsonConvert.SerializeObject(autoriza);
                this.url = "https://" + configuracionVisa.endpointurl + "/api.authorization/v3/authorization/ecommerce/" + configuracionVisa.merchantId;
                HttpClient client2 = new HttpClient();
                // Reuses the access token saved in Session by GenerarBoton, under the same header
                // rule as the session-key call.
                client2.DefaultRequestHeaders.Add("Authorization", sesion);
                var content = new StringContent(jsonvalores, Encoding.UTF8, "application/json");
                var response = client2.PostAsync(this.url, content).Result;
                var security = response.Content.ReadAsStringAsync().Result;
                var preData = JsonConvert.DeserializeObject(security);

                // The gateway's raw response text is returned as a JSON string, whatever status
                // the gateway gave.
                return Json(security);
            }
            else
            {
                return HttpNotFound();
            }
        }


    }
}
