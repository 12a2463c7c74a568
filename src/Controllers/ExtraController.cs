/*
 * Sends a fixed test email through MailHelper and then returns a view. Both actions build the same
 * message, with the same sender, recipient, subject and body, and call Send before rendering.
 * EnviarComprobante also reads the posted datos field.
 */
using System;
using System.Net.Http;
using System.Web;
using System.Web.Mvc;
using PlataformaOnline.Helpers;
using PlataformaOnline.Models;

namespace PlataformaOnline.Controllers
{
    public class ExtraController : Controller
    {
        public ActionResult Index()
        {
            MailHelper mail;
            // Create the message that you wish to send.
            mail = new MailHelper()
            {
                Sender = "contacto@correo.example",
                Recipient = "contacto@correo.example",
                RecipientCC = null,
                Subject = "Correo de Prueba",
                Body = "Bienvenido"
            };
            // Send the email
            mail.Send();
            // The view is returned only after Send completes. An exception from Send ends the
            // request without rendering it.
            return View();
        }
        public ActionResult EnviarComprobante()
        {
            // Request.Form returns null when the datos field is not posted.
            String comprobante = Request.Form["datos"];
            MailHelper mail;
            // Create the message that you wish to send.
            mail = new MailHelper()
            {
                Sender = "contacto@correo.example",
                Recipient = "contacto@correo.example",
                RecipientCC = null,
                Subject = "Correo de Prueba",
                Body = "Bienvenido"
            };
            // Send the email
            mail.Send();
            return View();
        }
    }
    
}
