/*
 * Antifraud payload made of a client IP string and a nested merchant-data object.
 */
using System;
using System.Web;

namespace PlataformaOnline.ModelsVisa
{
    public class Antifraud
    {
        public String clientIp { get; set; }
        public MerchantDefineData merchantDefineData { get; set; }
    }
}
