/*
 * Serves the content page view; each new controller instance first calls ValidarSesion on its own
 * Global helper, before any action runs.
 */
using PlataformaOnline.Helpers;
using PlataformaOnline.Models;
using PlataformaOnline.Repositories;
using System;
using System.Web.Mvc;


namespace PlataformaOnline.Controllers
{
    public class ContenidoController : Controller
    {
        Global _global = new Global();

        public ContenidoController()
        {
            _global.ValidarSesion();
        }

        public ActionResult Index()
        {
            return View();
        }
    }
}
