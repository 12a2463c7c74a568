/*
 * Flattens one declaration record into a single object: sheet and year, owner and contact data,
 * property and land details, amounts, exemption data, transfer data and due dates or instalments.
 * There is no logic or validation, so every amount and total is stored exactly as the caller
 * assigns it. Most codes are non-nullable ints that read as 0 when unset, most dates are plain
 * strings, and the amounts are non-nullable decimals.
 */
using System.Web;

namespace PlataformaOnline.Models
{
    public class PredioUnico
    {
        /// <summary>
        /// These keys match the first two members of HojaResu in both name and type, so the two
        /// records can be matched on them.
        /// </summary>
        public int HORE_P_inCODHOJ { get; set; }
        public string ANIO_P_chCODANO { get; set; }
        public int CODIGOPERSONA { get; set; }
        public string NOMBREPERSONA { get; set; }
        public string DIRECCIONPERSONA { get; set; }
        public string HORE_chFECREC { get; set; }
        /// <summary>
        /// Kept as a string, so leading zeros or mixed characters survive unchanged.
        /// </summary>
        public string HORE_chNUMDEC { get; set; }
        public int MODE_P_inCODMOT { get; set; }
        public string MODE_chDESMOT { get; set; }
        /// <summary>
        /// These sheet amounts are independent properties; the class does not derive HORE_deBASNET
        /// or the others from the fields around them.
        /// </summary>
        public decimal HORE_deBASBRU { get; set; }
        public decimal HORE_deVALINC { get; set; }
        public decimal HORE_deVALDEC { get; set; }
        public decimal HORE_deBASNET { get; set; }
        public decimal HORE_deIMPANU { get; set; }
        public decimal HORE_deIMPTRI { get; set; }
        public string HORE_chTASAPL { get; set; }
        /// <summary>
        /// Two separate int codes; nothing here enforces any relation between them.
        /// </summary>
        public int PRUN_P_inCODPRE { get; set; }
        public int PRED_P_inCODPRE { get; set; }
        public string PRED_chTIPPRE { get; set; }
        public string DIRECCIONDELPREDIO { get; set; }
        public int COPR_P_inCODCON { get; set; }
        public string COPR_chDESCON { get; set; }
        /// <summary>
        /// A decimal with no range check, so any value the source supplies is kept as given.
        /// </summary>
        public decimal PRUN_dePORCON { get; set; }

        public int ESPR_P_inCODEST { get; set; }
        public string ESPR_chDESEST { get; set; }
        public string PRUN_chUBIPAR { get; set; }

        public int USOS_P_inCODUSO { get; set; }
        public string USOS_chDESUSO { get; set; }
        public int USES_P_inCODUSO { get; set; }
        public string USES_chDESUSO { get; set; }

        public int TIPR_P_inCODTIP { get; set; }
        public string TIPR_chDESTIP { get; set; }
        public int TIAF_P_inCODAFE { get; set; }
        public string TIAF_chDESAFE { get; set; }

        public int TIVR_P_inCODTVR { get; set; }
        public string TIVR_chDESTVR { get; set; }
        public int USVR_P_inCODUVR { get; set; }
        public string USVR_chDESUVR { get; set; }

        public int TADQ_P_inCODTAD { get; set; }
        public string TADQ_chDESTAD { get; set; }
        /// <summary>
        /// Acquisition date is a string with no format checks.
        /// </summary>
        public string PRUN_chFECADQ { get; set; }
        public decimal PRUN_deHTCPRO { get; set; }
        public decimal PRUN_deHTCOTR { get; set; }
        public decimal PRUN_deHTTOTA { get; set; }
        public decimal PRUN_deARETER { get; set; }
        public decimal PRUN_deARECOM { get; set; }
        public decimal PRUN_deARETCO { get; set; }
        public decimal PRUN_deVALARA { get; set; }

        /// <summary>
        /// Stored totals; none of them is recomputed from the area or value fields above.
        /// </summary>
        public decimal PRUN_deTOTTER { get; set; }
        public decimal PRUN_deTOTCON { get; set; }
        public decimal PRUN_deTOTINS { get; set; }
        public decimal PRUN_deTOTNET { get; set; }
        public decimal PRUN_deTOTINC { get; set; }
        public decimal PRUN_deTOTDCT { get; set; }
        public decimal PRUN_deTOTAVA { get; set; }
        public decimal PRUN_deEXOPAR { get; set; }
        public decimal PRUN_deEXOTOT { get; set; }

        public decimal PRUN_deBASIMP { get; set; }

        public string PRUN_chLEGEXO { get; set; }
        public string PRUN_chEXPEXO { get; set; }
        public string PRUN_chRESEXO { get; set; }
        public string PRUN_chINIEXO { get; set; }
        public string PRUN_chFINEXO { get; set; }
        /// <summary>
        /// Unlike most counts in this class, this one is an int rather than a decimal.
        /// </summary>
        public int PRUN_inNUMPIS { get; set; }

        public string PRUN_chESTPRU { get; set; }
        public int TITR_P_inCODTITR { get; set; }
        public string TITR_chDESTITR { get; set; }
        public string PRUN_chFECTRA { get; set; }
        public string CODIGONOTARIO { get; set; }
        public string NOMBRENOTARIO { get; set; }
        public string PRUN_chANIOPRD { get; set; }
        public string PRUN_chFECARB { get; set; }
        public int RUTA_P_inCODRUT { get; set; }
        public string RUTA_chNOMRUT { get; set; }
        public string RUTA_chDESRUT { get; set; }
        /// <summary>
        /// The four due dates and the CUOTA1–CUOTA4 fields below are all strings and are not
        /// checked against each other.
        /// </summary>
        public string FECVEN01 { get; set; }
        public string FECVEN02 { get; set; }
        public string FECVEN03 { get; set; }
        public string FECVEN04 { get; set; }

        /// <summary>
        /// A single decimal amount with no relation to the other totals in this class.
        /// </summary>
        public decimal GNGASADMIN { get; set; }
        /// <summary>
        /// Four extra area-related decimals held next to PRUN_deARECOM and PRUN_deARETER; nothing
        /// keeps them in step with those fields.
        /// </summary>
        public decimal PRUN_deARECOMdec { get; set; }
        public decimal PRUN_deARETERdec { get; set; }
        public decimal PRUN_deARECOMpor { get; set; }
        public decimal PRUN_deARETERpor { get; set; }
        public string PRUN_chFECBAJ { get; set; }
        public string PRUN_chDOCDEC { get; set; }

        public decimal PRUN_deAREOCU { get; set; }
        /// <summary>
        /// A second reason code kept beside MODE_P_inCODMOT; both are independent.
        /// </summary>
        public int MODE_P_inCODMOT_PU { get; set; }
        public string MOTIVOPU { get; set; }
        /// <summary>
        /// Stored next to TITR_P_inCODTITR and separate from it; the class does not keep the two
        /// equal.
        /// </summary>
        public int TITR_inCODTITR { get; set; }
        public string TIPODOCSUS { get; set; }
        public string TIDO_chDESTID { get; set; }
        public string REDO_chNUMRED { get; set; }
        public string CUOTA1 { get; set; }
        public string CUOTA2 { get; set; }
        public string CUOTA3 { get; set; }
        public string CUOTA4 { get; set; }

        /// <summary>
        /// Owner contact and personal fields are all free-text strings with no validation.
        /// </summary>
        public string TIPOPERSONA { get; set; }
        public string NOMCONYUGE { get; set; }
        public string DOCCONYUGE { get; set; }
        public string TELFIJO { get; set; }
        public string TELMOVIL { get; set; }
        public string EMAIL { get; set; }
        public string NOMREPRLEGAL { get; set; }
        public string DOCREPRLEGAL { get; set; }
        public string ESTCIVIL { get; set; }
        public string DISTRITO { get; set; }
    }
}
