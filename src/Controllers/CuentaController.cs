/*
 * Builds an account statement from posted filters and caches it in session so it can be exported
 * as a PDF. GetData turns the tributos, estado and year fields into filter values, falling back to
 * defaults when a field is missing or unmatched. It then asks CuentaRepository for the rows,
 * stores them with a timestamp in Session["Datos"] and Session["HoraF"], and filters and groups
 * them for the Cuentas partial view. PDF reads the same Session["Datos"] list, so it relies on
 * GetData having run earlier in the session.
 */
using PlataformaOnline.Helpers;
using PlataformaOnline.Models;
using PlataformaOnline.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;

namespace PlataformaOnline.Controllers
{
    public class CuentaController : Controller
    {
        Global _global = new Global();

        public CuentaController()
        {
            _global.ValidarSesion();
        }

        public ActionResult Index()
        {
            return View();
        }

        public ActionResult Resumen()
        {
            return View();
        }

        [HttpPost]
        public ActionResult GetData()
        {
            CuentaRepository _repo = new CuentaRepository();
            int usuario = Convert.ToInt32(Session["Usuario"]);

            String Fecha = DateTime.Today.ToString("yyyyMMdd");
            // By default the filter covers codes 1 through 11. A tributos value of "1" to "5"
            // narrows it to a subset, and any other value keeps the full list.
            String itribus = "1,2,3,4,5,6,7,8,9,10,11";
            // -1 means no status filter: the Where clauses below skip the status test when estado
            // is -1.
            int estado = -1;
            // The default range runs from 1990 to the current year. For example, in 2024 with no
            // year fields posted, the range is 1990–2024.
            int AnioIni = 1990;
            int AnioFin = DateTime.Today.Year;

            // Parámetros XD
            #region parámetros

            if (Request.Form["tributos"] == "1")
            {
                itribus = "1";
            }
            else if (Request.Form["tributos"] == "2")
            {
                itribus = "2,3,4,5,6,7";
            }
            else if (Request.Form["tributos"] == "3")
            {
                itribus = "8";
            }
            else if (Request.Form["tributos"] == "4")
            {
                itribus = "9";
            }
            else if (Request.Form["tributos"] == "5")
            {
                itribus = "10";
            }

            if (Request.Form["estado"] == "1")
            {
                estado = 1; //Pendiente
            }
            else if (Request.Form["estado"] == "2")
            {
                estado = 2; //Pagado
            }

            // A blank or non-positive year keeps the default. A non-numeric value makes
            // Convert.ToInt32 throw.
            if (!String.IsNullOrWhiteSpace(Request.Form["anioIni"]) && Convert.ToInt32(Request.Form["anioIni"]) > 0)
            {
                AnioIni = Convert.ToInt32(Request.Form["anioIni"]);
            }
            if (!String.IsNullOrWhiteSpace(Request.Form["anioFin"]) && Convert.ToInt32(Request.Form["anioFin"]) > 0)
            {
                AnioFin = Convert.ToInt32(Request.Form["anioFin"]);
            }
            #endregion
            Session["Datos"] = _repo.ObtenerCuenta(usuario, Fecha, estado, AnioIni, AnioFin, itribus);
            Session["HoraF"] = DateTime.Now.ToString();
            //VIEWBAG

            List<int> iTributos = itribus.Split(',').Select(int.Parse).ToList();
            // Rows with a null TRIMUN_N_CODIGO become -1, which never appears in iTributos, so
            // they are dropped. For example, tributos "2" gives iTributos {2,3,4,5,6,7}.
            ViewBag.Cuentas = ((List<Cuenta>)Session["Datos"]).Where(a => (estado == -1 || a.CUESIT_N_CODIGO == estado) && iTributos.Contains(a.TRIMUN_N_CODIGO ?? -1) && (a.ANOFIS_N_CODIGO >= AnioIni) && (a.ANOFIS_N_CODIGO <= AnioFin));

            // Rows are sorted by year, then period, before grouping by CUEORI_T_TITULO. GroupBy
            // keeps that order inside each group, and the final Select passes the groups through
            // unchanged.
            ViewBag.GroupCuenta = ((List<Cuenta>)Session["Datos"]).Where(a => (estado == -1 || a.CUESIT_N_CODIGO == estado) && iTributos.Contains(a.TRIMUN_N_CODIGO ?? -1) && (a.ANOFIS_N_CODIGO >= AnioIni) && (a.ANOFIS_N_CODIGO <= AnioFin))
                       .OrderBy(a => a.ANOFIS_N_CODIGO).ThenBy(a => a.CUENTA_T_PERIOD).GroupBy(a => a.CUEORI_T_TITULO).Select(grupo => grupo);

            ViewBag.FechaHora = Session["HoraF"];

            return PartialView("Cuentas");
        }

        public ActionResult PDF()
        {
            // Reuses the list cached by the last GetData call in this session, so the PDF matches
            // that query.
            List<Cuenta> datos = (List<Cuenta>)Session["Datos"];

            var doc = new byte[] { };
            String docTipo = "";

            // GenerarPdf must assign both out parameters, so the empty initial values above are
            // always replaced.
            _global.GenerarPdf("DSetCta", datos, Server.MapPath("~/Reports/rptCtaCte.rdlc"), out doc, out docTipo);

            return File(doc, docTipo);
        }
    }
}
