/*
 * Serves the rentas index view; the constructor calls ValidarSesion on its Global helper before
 * the action runs.
 */
using PlataformaOnline.Helpers;
using System;
using System.Web;
using System.Web.Mvc;

namespace PlataformaOnline.Controllers
{
    public class RentasController : Controller
    {
        Global _global= new Global();

        public RentasController()
        {
            _global.ValidarSesion();
        }
        // GET: Rentas
        public ActionResult Index()
        {
            return View();
        }
    }
}
