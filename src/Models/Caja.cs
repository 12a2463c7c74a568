/*
 * Plain property bag with one nullable int code, one non-nullable int code and two string fields.
 */
using System;
using System.Web;

namespace PlataformaOnline.Models
{
    public class Caja
    {
        public int? CAAPCI_N_CODIGO { get; set; } ///** Int
        public int CAJUSU_N_CODIGO { get; set; } //**Int

        public string CAAPCI_F_ACTIVO { get; set; }

        public string CAAPCI_T_FECAPE { get; set; }    //** string
    }
}
