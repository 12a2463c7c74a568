/*
 * Card holder identity made of a document type and a document number, both strings.
 */
using System;
using System.Web;

namespace PlataformaOnline.ModelsVisa
{
    public class CardHolder
    {
        public String documentType { get; set; }
        public String documentNumber { get; set; }
    }
}
