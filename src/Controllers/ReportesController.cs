/*
 * Lists a user's cash receipts and shows the detail of one receipt. Both are keyed by the user id
 * stored in Session["Usuario"]. Index loads receipts from ReporteRepository and keeps only those
 * whose USUARI_T_CODUSU is "CAJAONLINE". Recibo loads payment rows from CajaRepository and keeps
 * only those belonging to the session user. Any exception caught in either action, including a
 * missing session value, returns a 404 response.
 */
using PlataformaOnline.Helpers;
using PlataformaOnline.Models;
using PlataformaOnline.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace PlataformaOnline.Controllers
{
    public class ReportesController : Controller
    {
        Global _global= new Global();

        public ReportesController()
        {
            _global.ValidarSesion();
        }
        // GET: Reportes
        public ActionResult Index()
        {
            try
            {
                ReporteRepository _repo = new ReporteRepository();
                // If Usuario is absent from the session, ToString throws, and the catch turns that
                // into a 404.
                int idUsuario=int.Parse(Session["Usuario"].ToString());
                // The Where is deferred, so the filter runs when the view enumerates
                // ReporteRecibos, outside this try block.
                ViewBag.ReporteRecibos = _repo.ListarReciboCaja(idUsuario).Where(w => w.USUARI_T_CODUSU == "CAJAONLINE");
                return View();

            }
            catch (Exception e)
            {
                return HttpNotFound();
            }
        }
        public ActionResult Recibo(int idPago)
        {
            try
            {
                int idUsuario = int.Parse(Session["Usuario"].ToString());
                CajaRepository _repo = new CajaRepository();
                // Filtering on CONTRI_N_CONSIS limits the receipt to the logged-in taxpayer.
                // ToList materializes the rows, so the lookups below run inside the try.
                List<CuentaPagada> datosDetalle = _repo.ReporteCaja(idPago).Where(w => w.CONTRI_N_CONSIS == idUsuario).ToList();
                ViewBag.CodigoContribuyente = idUsuario;
                ViewBag.DatosDetalle = datosDetalle;
                // The discount is summed over every detail row, and is 0 when the list is empty.
                ViewBag.Descuento = datosDetalle.Sum(s => s.CUEDET_D_DESCUE);
                // The movement number, card, operation number, name and date are all read from the
                // first matching row.
                ViewBag.NumMovimiento = datosDetalle.FirstOrDefault().PAGO_T_NUMCOM;
                ViewBag.Tarjeta = datosDetalle.FirstOrDefault().PAGO_T_NUMDOC;
                ViewBag.NumOperacion = datosDetalle.FirstOrDefault().PAGO_N_NUMOPE.ToString();
                ViewBag.Contribuyente = datosDetalle.FirstOrDefault().CONTRI_T_NOMCOM;
                ViewBag.Fecha = datosDetalle.FirstOrDefault().PAGO_T_FECPAG;
                ViewBag.CodigoPago = idPago;
                return View();
            }
            catch (Exception e)
            {
                return HttpNotFound();
            }
        }

    }
}
