/*
 * Plain property bags: Order pairs tokenId and purchaseNumber with a Double amount and currency
 * text, Sponsored holds five text fields, and Recurrence declares no members.
 */
using System;

namespace PlataformaOnline.ModelsVisa
{
    public class Order
    {
        public String tokenId { get; set; }
        public String purchaseNumber { get; set; }
        public Double amount { get; set; }
        public String currency { get; set; }
    }

    public class Sponsored
    {
        public String merchantId { get; set; }
        public String name { get; set; }
        public String mcci { get; set; }
        public String address { get; set; }
        public String phoneNumber { get; set; }
    }

    public class Recurrence
    {
    }
}
