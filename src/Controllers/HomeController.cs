/*
 * Handles sign-in and sign-out with session state. The POST Login checks credentials through
 * LoginRepository and, on a match, copies the user's row into Session keys that other controllers
 * read, chiefly Session["Usuario"]. Home and the GET Login branch on whether that key is set.
 * Logout empties the session so that those checks send the user back to Login.
 */
using PlataformaOnline.Models;
using PlataformaOnline.Repositories;
using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.Mvc;
namespace PlataformaOnline.Controllers
{
    public class HomeController : Controller
    {
        #region Index
        /// <summary>
        /// Pindicar el index
        /// </summary>
        /// <returns></returns>
        public ActionResult Index()
        {

            return View();
        }
        #endregion

        #region HOME
        public ActionResult Home()
        {
            // Without a user code in session, the visitor is sent to Login instead of the page.
            if (Session["Usuario"] == null)
            {
                return RedirectToAction("Login", "Home");
            }
            return View();
        }
        #endregion

        #region Login
        /// <summary>
        /// Retorna la página de Login
        /// </summary> 
        /// <returns></returns>
        [HttpGet]
        public ActionResult Login()
        {
            if (Session["Usuario"] == null)
            {
                return View();
            }
            else
            {
                // A user who is already signed in skips the form.
                return RedirectToAction("Index", "Home");
            }
        }

        /// <summary>
        /// Procesar la autentitacion del usuario 
        /// </summary>
        /// <param name="Login"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult Login(Login Login)
        {
            try
            {
                if (ModelState.IsValid)
                {
                    LoginRepository _login = new LoginRepository();
                    // The password is upper-cased before the check, so any casing the user types
                    // is sent as the same value. The using block disposes the reader once the rows
                    // are copied.
                    using (SqlDataReader _reader = _login.IsValid(Login.USUARIO, Login.PASSWORD.ToUpper()))
                    {
                        if (_reader.HasRows)
                        {
                            // If several rows come back, each one overwrites the same keys, so the
                            // last row's values stay in session.
                            while (_reader.Read())
                            {
                                
                                Session["Usuario"] = _reader["Codigo"].ToString().ToUpper();
                                Session["NombresC"] = _reader["Nombre"].ToString().ToUpper();
                                Session["Coactivo"] = _reader["CONTRI_T_COACTIVO"].ToString().ToUpper();
                                Session["Antiguedad"] = 1;
                                Session["Email"] = _reader["Codigo"].ToString()+"@gmail.com";
                                Session["TIPO_DOC"] = _reader["TIPO_DOC"].ToString().ToUpper();
                               
                            }
                            // Session timeout is counted in minutes, so an idle session ends after
                            // ten.
                            Session.Timeout = 10;

                            return RedirectToAction("Index", "Rentas");
                        }
                        else
                        {
                            ModelState.AddModelError("", "La información de inicio de sesión es incorrecta.");
                        }
                    }

                }
            }
            catch (Exception)
            {
                // Any exception, such as a database failure, becomes a generic model error, and
                // the form is shown again with the posted values.
                ModelState.AddModelError("", "No se pudo validar el inicio de sesión; inténtelo más tarde.");
            }
            //se muestra el form
            return View(Login);
        }
        #endregion
        #region Logout
        /// <summary>
        /// Acción que cierra la sesión del usuario
        /// </summary>
        /// <returns></returns>
        public ActionResult Logout()
        {
            // Abandon ends the session once the request finishes. Clear removes the keys at once,
            // so the rest of this request already sees no user.
            Session.Abandon();
            Session.Clear();
            return RedirectToAction("Login");
        }
        #endregion
    }
}
