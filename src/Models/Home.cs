/*
 * Carries the data for one current-account row of a property in a single flat object: person,
 * origin, property, year, tax, dates, and two groups of amounts. There is no logic, and every
 * total is stored exactly as the caller assigns it.
 */
using System.Web;

namespace PlataformaOnline.Models
{
    public class Home
    {
        // PARA MANTENIMIENTO CTA CORRIENTE PREDIOS
        public int CTAC_P_inCODCTA { get; set; }
        public int PERS_P_inCODPER { get; set; }
        public string PERS_chNOMCOM { get; set; }
        public string PERS_DIRFIS { get; set; }
        public string ORIG_CODORG { get; set; }
        public string ORIG_DESORG { get; set; }
        public string ORIG_DESORGAUX { get; set; }
        public string DETALLE { get; set; }
        public string QUIEBRE { get; set; }
        public string TITULOQ { get; set; }

        /// <summary>
        /// The only nullable code in the class; all the other ints read as 0 when they are not set.
        /// </summary>
        public int? PRED_P_inCODPRE { get; set; }
        /// <summary>
        /// An int here, while the ANIO_P_chCODANO of the same name in HojaResu and PredioUnico is a
        /// string, so copying between them needs a conversion.
        /// </summary>
        public int ANIO_P_chCODANO { get; set; }
        public string CTAC_chPERCTA { get; set; }
        public int TRIB_P_inCODTRI { get; set; }
        public string TRIB_chDESTRI { get; set; }
        public string TRIB_chABRTRI { get; set; }
        public string TRIB_chAGRTRI { get; set; }
        public string TRIB_chNOMAGR { get; set; }

        /// <summary>
        /// These dates are strings that are never parsed or validated here.
        /// </summary>
        public string CTAC_chFECEMI { get; set; }
        public string CTAC_chFECVEN { get; set; }
        public string CTAC_chFECPAG { get; set; }
        public string PERIODO { get; set; }

        // INSOLUTO

        public decimal CTAC_deMONINS { get; set; }
        public decimal CTAC_deMONEMI { get; set; }
        public decimal CTAC_MONINS { get; set; }
        public decimal CTAC_MONEMI { get; set; }
        public decimal CTAC_MONREA { get; set; }
        public decimal CTAC_MONIAC { get; set; }
        public decimal CTAC_MONINT { get; set; }
        public decimal CTAC_MONOTR { get; set; }
        public decimal CTAC_MONDSC { get; set; }
        /// <summary>
        /// Assigned by the caller; it is not computed from the amounts above.
        /// </summary>
        public decimal CTAC_MONTOT { get; set; }

        // DESDOBLE

        public decimal CTAD_deMONINS { get; set; }
        public decimal CTAD_deMONEMI { get; set; }
        public decimal CTAD_deMONREA { get; set; }
        public decimal CTAD_deMONIAC { get; set; }
        public decimal CTAD_deMONINT { get; set; }
        public decimal CTAD_deMONOTR { get; set; }
        public decimal CTAD_deMONDSC { get; set; }
        public string CTAD_chFECPAG { get; set; }
        /// <summary>
        /// Kept as a string even though its neighbours are numeric.
        /// </summary>
        public string CTAD_CANREG { get; set; }

        public string CTAC_chESTCTA { get; set; }
        public int COSE_P_inCODSEC { get; set; }
        public string CTAC_chDOCREF { get; set; }
    }
}
