/*
 * Serves the Tupa search and detail pages. Index passes the text and office filters to a new
 * TupaRepository and also loads the office list. Ver loads the detail rows for one code. Results
 * reach the views only through ViewBag.Tupa and ViewBag.Oficina.
 */
using PlataformaOnline.Helpers;
using PlataformaOnline.Interfaces;
using PlataformaOnline.Models;
using PlataformaOnline.Repositories;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace PlataformaOnline.Controllers
{
    public class TupaController : Controller
    {
        Global _global = new Global();

        public TupaController()
        {
        }
        public ActionResult Index(string id, string oficina)
        {
            
            TupaRepository tupaRepository = new TupaRepository();

           
            ViewBag.Tupa = new List<Tupa>();

            // A blank or missing text or office filter becomes an empty string, so the repository
            // always receives non-null filters.
            string tupa = string.IsNullOrWhiteSpace(id) ? "" : id;
            string ofi = string.IsNullOrWhiteSpace(oficina) ? "" : oficina;

            List<Tupa> tup = tupaRepository.ConsultarTupa(tupa, ofi);
            ViewBag.Tupa = tup;
            List<TupaOficina> of = tupaRepository.Oficinas();
            ViewBag.Oficina = of;
          
            return View();
        }

        public ActionResult Ver(int? CODIGO_TUPA)
        {
            // ViewBag.Tupa starts as an empty list, so the view still gets a list when CODIGO_TUPA
            // is null and the repository is never called.
            ViewBag.Tupa = new List<Tupa>();

            if (CODIGO_TUPA != null)
            {
                TupaRepository tupaRepository = new TupaRepository();
                List<Tupa> det = tupaRepository.ConsultarTupaDetalle((int)CODIGO_TUPA);
                ViewBag.Tupa = det;
            }
            return View();
        }

    }
}
