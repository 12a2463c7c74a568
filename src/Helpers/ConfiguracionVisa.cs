/*
 * Every new instance reads each gateway setting again in its field initializers, in declaration
 * order; the values stay the strings written in the config, except CodigoUsuario, which is parsed
 * to an integer.
 */
using System;
using System.Web.Configuration;

namespace PlataformaOnline.Helpers
{
    /// <summary>
    /// Datos de la pasarela VisaNet, leídos de appSettings del Web.config.
    /// </summary>
    public class ConfiguracionVisa
    {
        public string user = Leer("user");
        public string password = Leer("password");
        public string endpointurl = Leer("endpointurl");
        public string urltransaction = Leer("urltransaction");
        public string merchantId = Leer("merchantId");
        public string merchantId2 = Leer("merchantId2");
        public string channel = Leer("channel");
        public string currency = Leer("currency");
        public string buttonSize = Leer("buttonSize");
        public string buttonColor = Leer("buttonColor");
        public string merchantLogo = Leer("merchantLogo");
        public string merchantName = Leer("merchantName");
        public string formButtonColor = Leer("formButtonColor");
        public string recurrence = Leer("recurrence");
        public string expirationminutes = Leer("expirationminutes");
        public string timeouturl = Leer("timeouturl");
        public string showamount = Leer("showamount");
        public string operacion = Leer("operacion");
        /// <summary>
        /// Convert.ToInt32 gives 0 when the key is absent (null) but throws FormatException for
        /// non-numeric text, which makes creating the whole object fail.
        /// </summary>
        public int CodigoUsuario = Convert.ToInt32(Leer("CodigoUsuario"));

        private static string Leer(string clave)
        {
            // A missing key returns null, so the matching string field is null rather than empty.
            return WebConfigurationManager.AppSettings[clave];
        }
    }
}
