/*
 * Looks up expedientes from posted search fields and renders the first match into the Expediente
 * partial view. It also serves the hoja de resumen report the same way as the DJ controller's HR
 * action. GetData takes its filters from Request.Form, fills blanks with defaults and passes them
 * to ExpedienteRepository. HR checks the requested id against the user's first summary sheet
 * before building the report.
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
    public class TramiteController : Controller
    {
        Global _global = new Global();
        
        public TramiteController()
        {

        }
        #region Rentas-Expediente
        public ActionResult Index()
        {

            return View();
        }
        [HttpPost]
        public ActionResult GetData()
        {
            var _expedientes = new ExpedienteRepository();
            // Blank or missing fields fall back to defaults: type "1", the current year and an
            // empty expediente number. tipodoc is later parsed with int.Parse, so a non-numeric
            // value throws.
            var tipodoc = Request.Form["tipodoc"] == null || Request.Form["tipodoc"] == "" ? "1" : Request.Form["tipodoc"];
            var anio = Request.Form["anio"] == null || Request.Form["anio"] == "" ? DateTime.Now.Year.ToString() : Request.Form["anio"];
            var expediente = Request.Form["expediente"] == null || Request.Form["expediente"] == "" ? "" : Request.Form["expediente"];

            List<Expediente> _lexpediente = _expedientes.ConsultarExpediente(expediente, anio, int.Parse(tipodoc));

            // The whole list goes to the view, while the fields set below describe only the first
            // expediente.
            ViewBag.Expedientes = _lexpediente;

            if (_lexpediente.Count == 0 || _lexpediente == null)
            {
                // With no results, every field is set to an empty string so the partial view
                // renders blank values.
                ViewBag.Remitente = "";
                ViewBag.Expediente = "";
                ViewBag.Tipo = "";
                ViewBag.FechaRecepcion = "";
                ViewBag.Asunto = "";
            }
            else
            {
                ViewBag.Remitente = _lexpediente.FirstOrDefault().REMITENTE;
                ViewBag.Expediente = _lexpediente.FirstOrDefault().EXPEDIENTE;
                ViewBag.Tipo = _lexpediente.FirstOrDefault().TIPO_DOCUMENTO;
                // A missing reception date becomes an empty string; otherwise it is written as
                // day/month/four-digit year.
                ViewBag.FechaRecepcion = _lexpediente.FirstOrDefault().FEC_RECEPCION.HasValue ? _lexpediente.FirstOrDefault().FEC_RECEPCION.GetValueOrDefault().ToString("dd/MM/yyyy") : "";
                ViewBag.Asunto = _lexpediente.FirstOrDefault().ASUNTO;
            }

            return PartialView("Expediente");
        }
        #endregion
        #region Rentas-Registro
        /// <summary>
        /// Acción para visualizar la hoja de resumen
        /// </summary>
        /// <returns></returns>
        public ActionResult HR(int id = 0)
        {
            var _djRepo = new DJRepository();
            int iUsuario = Convert.ToInt32(Session["Usuario"]);
            // This is the same check as the DJ HR action. A mismatch redirects to the DJ index,
            // not to this controller's Index.
            if (_djRepo.ObtenerHojaResu(iUsuario).FirstOrDefault()?.HORE_P_inCODHOJ == id)
            {
                List<PredioUnico> _predios = _djRepo.ObtenerPUHR(id);
                byte[] _bytes = null;
                string _tipo = "";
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
