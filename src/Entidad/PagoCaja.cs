/*
 * Plain property bag for one cash payment, filled by the caller and read by CajaRepository.Pagar,
 * which sends its fields as parameters of the payment stored procedure.
 */
using System;

namespace Entidad
{
    public class PagoCaja
    {
        public string ACCION { get; set; }
        public int CONTRI_N_CONSIS { get; set; }
        public int CAJUSU_N_CODIGO { get; set; }
        /// <summary>
        /// The only nullable code here, so a payment may carry no CAAPCI_N_CODIGO; the null is
        /// passed to AddParameter as it is.
        /// </summary>
        public int? CAAPCI_N_CODIGO { get; set; }
        public int PAGTIP_N_CODIGO { get; set; }
        public int ENTBAN_N_CODIGO { get; set; }
        public int PAGTAR_N_CODIGO { get; set; }
        public string PAGO_T_ESTADO { get; set; }
        public string PAGO_T_NUMDOC { get; set; }
        /// <summary>
        /// Held as double but sent to the procedure as a SqlDbType.Decimal parameter.
        /// </summary>
        public double PAGO_D_MONTOT { get; set; }
        public int CUEEST_N_CODIGO { get; set; }
        public int CUMOES_N_CODIGO { get; set; }
        public string FECHA_PROYECCION { get; set; }
        public int EMPAGE_N_CODIGO { get; set; }
        public string PAGO_T_HOSTNA { get; set; }
        public string PAGO_T_IPHOST { get; set; }
        public string PAGO_T_MACHOS { get; set; }
        public string PAGO_T_OBSERV { get; set; }
    }
}
