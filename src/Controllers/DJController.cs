/*
 * Serves the signed-in user's hoja de resumen. Index reads the user code from Session, loads that
 * user's summary sheets and the predios of the first sheet into ViewBag. HR builds that same
 * sheet's report with the rdlc file and returns it as a file, but only for an id that matches the
 * user's first sheet.
 */
using Newtonsoft.Json.Linq;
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
    public class DJController : Controller
    {
        Global _global = new Global();
        public DJController()
        {
            // Runs on every request before any action here, because MVC builds a new controller
            // for each request.
            _global.ValidarSesion();
        }
        #region Rentas-Registro
        /// <summary>
        /// Hojas de resumen y predios hipotéticos
        /// </summary>
        /// <returns></returns>
        public ActionResult Index()
        {
            var _djRepo = new DJRepository();
            int iUsuario = Convert.ToInt32(Session["Usuario"]);

            ViewBag.DJ = _djRepo.ObtenerHojaResu(iUsuario);
            // Only the first sheet's predios are loaded. With no sheets, the view gets an empty
            // list instead of failing on index 0.
            List<PredioUnico> _predios = ViewBag.DJ.Count > 0 ? _djRepo.ObtenerPUHR(ViewBag.DJ[0].HORE_P_inCODHOJ) : new List<PredioUnico>();
            ViewBag.HR = _predios;          
            return View();
        }
        /// <summary>
        /// Acción para visualizar la hoja de resumen
        /// </summary>
        /// <returns></returns>
        public ActionResult HR(int id = 0)
        {
            var _djRepo = new DJRepository();
            int iUsuario = Convert.ToInt32(Session["Usuario"]);
            // With no sheets, the null-conditional yields null, which never equals an int, so even
            // the default id 0 redirects. If the first sheet's code is 42, only id 42 gets the
            // report.
            if (_djRepo.ObtenerHojaResu(iUsuario).FirstOrDefault()?.HORE_P_inCODHOJ == id)
            {
                List<PredioUnico> _predios = _djRepo.ObtenerPUHR(id);
                byte[] _bytes = null;
                string _tipo = "";
                // The predios are handed to the report as the data set named DSetHr, and the
                // rendered bytes and their content type come back through the out parameters for
                // File.
                _global.GenerarPdf("DSetHr", _predios, Server.MapPath("~/Reports/rptHR.rdlc"), out _bytes, out _tipo);

                return File(_bytes, _tipo);
            }
            else
            {
                return RedirectToAction("Index", "DJ");
            }
        }
        #endregion
    }
}
