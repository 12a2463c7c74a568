/*
 * Collects the settings and values a payment page needs in one object: session and user tokens,
 * merchant and button appearance, purchase number and amount, card holder names, URLs and
 * credential fields. Nearly everything is a string, so callers must format amounts, minutes and
 * flags as text themselves.
 */
using System;
using System.Web;

namespace PlataformaOnline.ModelsVisa
{
    public class GeneralVisa
    {
        public String sessionToken { get; set; }
        public String channel { get; set; }
        public String merchantId { get; set; }
        public String buttonSize { get; set; }
        public String buttonColor { get; set; }
        public String merchantLogo { get; set; }
        public String merchantName { get; set; }
        public String formButtonColor { get; set; }
        public String purchasenumber { get; set; }
        public String amount { get; set; }
        public String recurrence { get; set; }
        public String expirationminutes { get; set; }
        public String timeouturl { get; set; }
        public String cardholdername { get; set; }
        public String cardholderlastname { get; set; }
        public String cardholderemail { get; set; }
        public String showamount { get; set; }
        public String usertoken { get; set; }
        public String operacion { get; set; }
        public String endpointurl { get; set; }
        public String url { get; set; }
        /// <summary>
        /// The amount is held twice, as the string amount and as this Double, and nothing in the
        /// class keeps the two in agreement.
        /// </summary>
        public Double amountPay { get; set; }
        public String user { get; set; }
        public String password { get; set; }
        public String credentials { get; set; }
    }
}
