/*
 * Plain data holder for one summary-sheet row: codes, a person, a reason text and three decimal
 * amounts, with the year kept as a string and no logic.
 */
using System.Web;

namespace PlataformaOnline.Models
{
    // GESTION DE HOJA RESUMEN
    public class HojaResu
    {
        public int HORE_P_inCODHOJ { get; set; }
        public string ANIO_P_chCODANO { get; set; }
        public int PERS_P_inCODPER { get; set; }
        public string PERS_chNOMCOM { get; set; }
        public string HORE_chFECREC { get; set; }
        public string MODE_chDESMOT { get; set; }
        public decimal HORE_deBASNET { get; set; }
        public decimal HORE_deIMPANU { get; set; }
        public decimal HORE_deIMPTRI { get; set; }
    }
}
