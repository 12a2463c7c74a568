/*
 * Holds one cash receipt row and derives two display strings from it: a zero-padded receipt number
 * and a reformatted payment date. Both derived properties are read-only and recomputed on every
 * read from the stored fields.
 */
using System.Web;

namespace PlataformaOnline.Models
{
    // GESTION DE RECIBO DE CAJA
    public class ReciboCaja
    {
        public int PAGO_N_CODIGO { get; set; }
        public int PAGO_N_NUMOPE { get; set; }
        public int PAGO_N_NUMCOM { get; set; }
        /// <summary>
        /// Pads the number on the left with zeros to at least 7 characters, so 123 becomes
        /// "0000123"; a number with 7 or more digits comes back unchanged.
        /// </summary>
        public string PAGO_T_NUMCOM { get { return PAGO_N_NUMCOM.ToString().PadLeft(7, '0'); } }
        public string CONTRI_N_CONSIS { get; set; }
        public string CONTRIBUYENTE { get; set; }
        public string PAGO_T_FECPAG { get; set; }
        /// <summary>
        /// Expects PAGO_T_FECPAG as at least 8 characters in YYYYMMDD order and rebuilds it as
        /// DD/MM/YYYY. A null value throws NullReferenceException, and a string shorter than 8
        /// characters throws ArgumentOutOfRangeException from Substring.
        /// </summary>
        public string PAGO_T_FECHA { get { return PAGO_T_FECPAG.Substring(6, 2) + "/" + PAGO_T_FECPAG.Substring(4, 2) + "/" + PAGO_T_FECPAG.Substring(0, 4); } }
        public string PAGO_T_HORPAG { get; set; }
        public string ESTADO { get; set; }
        public decimal PAGO_D_MONTOT { get; set; }
        public bool ESTUPA { get; set; }
        public string USUARI_T_CODUSU { get; set; }
        public string CAJA_T_DESCAJ { get; set; }
        public string CONCEPTO { get; set; }
        public string PAGTIP_T_DESTIP { get; set; }
    }

}
