/*
 * Reads two result sets from the GESMUN database through stored procedures and turns each row into
 * a typed object. ObtenerHojaResu looks up rows by a person code and yields HojaResu items, and
 * ObtenerPUHR looks up rows by an HORE_P_inCODHOJ value and yields PredioUnico items, so a caller
 * can pass a HojaResu's HORE_P_inCODHOJ on to ObtenerPUHR. Both methods follow the same path:
 * build the command on the shared DB field, bind one Int parameter, read every row, map columns by
 * name, call DB.CloseConnection and return the list. Neither call depends on the other having run
 * first.
 */
using PlataformaOnline.Interfaces;
using PlataformaOnline.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace PlataformaOnline.Repositories
{
    public class DJRepository : IDJRepository
    {
        /// <summary>
        /// Created once per repository instance, and both methods build their commands on it and
        /// call its CloseConnection, so concurrent calls on one instance share this object.
        /// </summary>
        protected DatabaseRepository DB = new DatabaseRepository();

        /// <summary>
        /// Returns one HojaResu per row that ST_OBTENER_DJ yields for cod_per, in reader order. An
        /// empty result gives an empty list, never null.
        /// </summary>
        public List<HojaResu> ObtenerHojaResu(int cod_per)
        {
            List<HojaResu> Lista = new List<HojaResu>();
            string sql = "ST_OBTENER_DJ";
            // Each call builds its command on the shared DatabaseRepository for the "GESMUN"
            // database. The connection is released when the method ends, also when it throws.
            SqlCommand cmd = DB.GetCommand(sql, CommandType.StoredProcedure, "GESMUN");
            using SqlConnection conexion = cmd.Connection;
            // cod_per is bound as @icod_per with SqlDbType.Int, and any int value, including 0 or
            // a negative one, is sent unchanged.
            DB.AddParameter(cmd, "@icod_per", cod_per, SqlDbType.Int, "");
            SqlDataReader dr = cmd.ExecuteReader();

            // Without rows the loop is skipped, and the method goes straight to closing and
            // returns the empty list.
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    // Columns are looked up by name, so the result set must contain each one or
                    // the indexer throws IndexOutOfRangeException. Convert.ToInt32 and
                    // Convert.ToDecimal throw InvalidCastException on a database NULL, which ends
                    // the whole call and loses the rows already read, while Convert.ToString turns
                    // NULL into an empty string. For example, a row with PERS_chNOMCOM NULL and
                    // HORE_deIMPTRI 0 maps to "" and 0m, but HORE_deIMPTRI NULL throws.
                    // HORE_chFECREC stays a string, with no date parsing applied.
                    HojaResu obj = new HojaResu()
                    {
                        HORE_P_inCODHOJ = Convert.ToInt32(dr["HORE_P_inCODHOJ"]),
                        ANIO_P_chCODANO = Convert.ToString(dr["ANIO_P_chCODANO"]),
                        PERS_P_inCODPER = Convert.ToInt32(dr["PERS_P_inCODPER"]),
                        PERS_chNOMCOM = Convert.ToString(dr["PERS_chNOMCOM"]),

                        HORE_chFECREC = Convert.ToString(dr["HORE_chFECREC"]),
                        MODE_chDESMOT = Convert.ToString(dr["MODE_chDESMOT"]),
                        HORE_deBASNET = Convert.ToDecimal(dr["HORE_deBASNET"]),

                        HORE_deIMPANU = Convert.ToDecimal(dr["HORE_deIMPANU"]),
                        HORE_deIMPTRI = Convert.ToDecimal(dr["HORE_deIMPTRI"])
                    };



                    Lista.Add(obj);
                }
            }

            // Reached only when every row converted. If a conversion throws, this call is skipped
            // and only the using on conexion releases the connection.
            DB.CloseConnection();

            return Lista;
        }

        /// <summary>
        /// Returns one PredioUnico per row that s_s_M_PRED_UNIC_PUXHR yields for cod_hojaresu, and
        /// an empty list when there are none. The HORE_ columns, CODIGOPERSONA and the contact
        /// columns are read from every row, so each item carries its own copy rather than sharing
        /// one header.
        /// </summary>
        public List<PredioUnico> ObtenerPUHR(int cod_hojaresu)
        {
            List<PredioUnico> Lista = new List<PredioUnico>();
            string sql = "s_s_M_PRED_UNIC_PUXHR";
            SqlCommand cmd = DB.GetCommand(sql, CommandType.StoredProcedure, "GESMUN");
            using SqlConnection conexion = cmd.Connection;
            // cod_hojaresu is bound as @iHORE_P_inCODHOJ with SqlDbType.Int, the same name as the
            // HORE_P_inCODHOJ column mapped below.
            DB.AddParameter(cmd, "@iHORE_P_inCODHOJ", cod_hojaresu, SqlDbType.Int, "");
            SqlDataReader dr = cmd.ExecuteReader();

            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    // The mapping rules match ObtenerHojaResu: every named column must exist, and
                    // an int or decimal column that is NULL, for example PRUN_deAREOCU or
                    // TITR_inCODTITR, throws and ends the call, while string columns map NULL to
                    // an empty string. FECVEN01 to FECVEN04, PRUN_chFECADQ, PRUN_chFECBAJ and
                    // CUOTA1 to CUOTA4 are read with Convert.ToString, so their text is kept
                    // exactly as the procedure returns it, with no parsing.
                    PredioUnico obj = new PredioUnico()
                    {
                        HORE_P_inCODHOJ = Convert.ToInt32(dr["HORE_P_inCODHOJ"]),
                        ANIO_P_chCODANO = Convert.ToString(dr["ANIO_P_chCODANO"]),
                        CODIGOPERSONA = Convert.ToInt32(dr["CODIGOPERSONA"]),
                        NOMBREPERSONA = Convert.ToString(dr["NOMBREPERSONA"]),
                        DIRECCIONPERSONA = Convert.ToString(dr["DIRECCIONPERSONA"]),

                        HORE_chFECREC = Convert.ToString(dr["HORE_chFECREC"]),
                        HORE_chNUMDEC = Convert.ToString(dr["HORE_chNUMDEC"]),
                        MODE_P_inCODMOT = Convert.ToInt32(dr["MODE_P_inCODMOT"]),

                        MODE_chDESMOT = Convert.ToString(dr["MODE_chDESMOT"]),
                        HORE_deBASBRU = Convert.ToDecimal(dr["HORE_deBASBRU"]),
                        HORE_deVALINC = Convert.ToDecimal(dr["HORE_deVALINC"]),

                        HORE_deVALDEC = Convert.ToDecimal(dr["HORE_deVALDEC"]),
                        HORE_deBASNET = Convert.ToDecimal(dr["HORE_deBASNET"]),
                        HORE_deIMPANU = Convert.ToDecimal(dr["HORE_deIMPANU"]),

                        HORE_deIMPTRI = Convert.ToDecimal(dr["HORE_deIMPTRI"]),
                        HORE_chTASAPL = Convert.ToString(dr["HORE_chTASAPL"]),
                        PRUN_P_inCODPRE = Convert.ToInt32(dr["PRUN_P_inCODPRE"]),

                        PRED_P_inCODPRE = Convert.ToInt32(dr["PRED_P_inCODPRE"]),
                        PRED_chTIPPRE = Convert.ToString(dr["PRED_chTIPPRE"]),
                        DIRECCIONDELPREDIO = Convert.ToString(dr["DIRECCIONDELPREDIO"]),

                        COPR_P_inCODCON = Convert.ToInt32(dr["COPR_P_inCODCON"]),
                        COPR_chDESCON = Convert.ToString(dr["COPR_chDESCON"]),
                        PRUN_dePORCON = Convert.ToDecimal(dr["PRUN_dePORCON"]),

                        ESPR_P_inCODEST = Convert.ToInt32(dr["ESPR_P_inCODEST"]),
                        ESPR_chDESEST = Convert.ToString(dr["ESPR_chDESEST"]),
                        PRUN_chUBIPAR = Convert.ToString(dr["PRUN_chUBIPAR"]),

                        USOS_P_inCODUSO = Convert.ToInt32(dr["USOS_P_inCODUSO"]),
                        USOS_chDESUSO = Convert.ToString(dr["USOS_chDESUSO"]),
                        USES_P_inCODUSO = Convert.ToInt32(dr["USES_P_inCODUSO"]),

                        USES_chDESUSO = Convert.ToString(dr["USES_chDESUSO"]),
                        TIPR_P_inCODTIP = Convert.ToInt32(dr["TIPR_P_inCODTIP"]),
                        TIPR_chDESTIP = Convert.ToString(dr["TIPR_chDESTIP"]),

                        TIAF_P_inCODAFE = Convert.ToInt32(dr["TIAF_P_inCODAFE"]),
                        TIAF_chDESAFE = Convert.ToString(dr["TIAF_chDESAFE"]),
                        PRUN_chFECADQ = Convert.ToString(dr["PRUN_chFECADQ"]),

                        PRUN_deHTCPRO = Convert.ToDecimal(dr["PRUN_deHTCPRO"]),
                        PRUN_deHTCOTR = Convert.ToDecimal(dr["PRUN_deHTCOTR"]),
                        PRUN_deHTTOTA = Convert.ToDecimal(dr["PRUN_deHTTOTA"]),

                        PRUN_deARETER = Convert.ToDecimal(dr["PRUN_deARETER"]),
                        PRUN_deARECOM = Convert.ToDecimal(dr["PRUN_deARECOM"]),
                        PRUN_deARETCO = Convert.ToDecimal(dr["PRUN_deARETCO"]),

                        PRUN_deVALARA = Convert.ToDecimal(dr["PRUN_deVALARA"]),
                        PRUN_deTOTTER = Convert.ToDecimal(dr["PRUN_deTOTTER"]),
                        PRUN_deTOTCON = Convert.ToDecimal(dr["PRUN_deTOTCON"]),

                        PRUN_deTOTINS = Convert.ToDecimal(dr["PRUN_deTOTINS"]),
                        PRUN_deTOTNET = Convert.ToDecimal(dr["PRUN_deTOTNET"]),
                        PRUN_deTOTINC = Convert.ToDecimal(dr["PRUN_deTOTINC"]),

                        PRUN_deTOTDCT = Convert.ToDecimal(dr["PRUN_deTOTDCT"]),
                        PRUN_deTOTAVA = Convert.ToDecimal(dr["PRUN_deTOTAVA"]),
                        PRUN_deEXOPAR = Convert.ToDecimal(dr["PRUN_deEXOPAR"]),

                        PRUN_deEXOTOT = Convert.ToDecimal(dr["PRUN_deEXOTOT"]),
                        PRUN_deBASIMP = Convert.ToDecimal(dr["PRUN_deBASIMP"]),
                        PRUN_chLEGEXO = Convert.ToString(dr["PRUN_chLEGEXO"]),

                        PRUN_chEXPEXO = Convert.ToString(dr["PRUN_chEXPEXO"]),
                        PRUN_chRESEXO = Convert.ToString(dr["PRUN_chRESEXO"]),
                        PRUN_chINIEXO = Convert.ToString(dr["PRUN_chINIEXO"]),

                        PRUN_chFINEXO = Convert.ToString(dr["PRUN_chFINEXO"]),
                        PRUN_inNUMPIS = Convert.ToInt32(dr["PRUN_inNUMPIS"]),
                        PRUN_chESTPRU = Convert.ToString(dr["PRUN_chESTPRU"]),

                        PRUN_chFECTRA = Convert.ToString(dr["PRUN_chFECTRA"]),
                        PRUN_chANIOPRD = Convert.ToString(dr["PRUN_chANIOPRD"]),
                        PRUN_chFECARB = Convert.ToString(dr["PRUN_chFECARB"]),

                        FECVEN01 = Convert.ToString(dr["FECVEN01"]),
                        FECVEN02 = Convert.ToString(dr["FECVEN02"]),
                        FECVEN03 = Convert.ToString(dr["FECVEN03"]),
                        FECVEN04 = Convert.ToString(dr["FECVEN04"]),

                        GNGASADMIN = Convert.ToDecimal(dr["GNGASADMIN"]),
                        PRUN_deARECOMdec = Convert.ToDecimal(dr["PRUN_deARECOMdec"]),
                        PRUN_deARETERdec = Convert.ToDecimal(dr["PRUN_deARETERdec"]),

                        PRUN_deARECOMpor = Convert.ToDecimal(dr["PRUN_deARECOMpor"]),
                        PRUN_deARETERpor = Convert.ToDecimal(dr["PRUN_deARETERpor"]),
                        PRUN_chFECBAJ = Convert.ToString(dr["PRUN_chFECBAJ"]),

                        PRUN_chDOCDEC = Convert.ToString(dr["PRUN_chDOCDEC"]),
                        PRUN_deAREOCU = Convert.ToDecimal(dr["PRUN_deAREOCU"]),
                        MODE_P_inCODMOT_PU = Convert.ToInt32(dr["MODE_P_inCODMOT_PU"]),

                        MOTIVOPU = Convert.ToString(dr["MOTIVOPU"]),
                        TITR_inCODTITR = Convert.ToInt32(dr["TITR_inCODTITR"]),
                        TIDO_chDESTID = Convert.ToString(dr["TIDO_chDESTID"]),

                        REDO_chNUMRED = Convert.ToString(dr["REDO_chNUMRED"]),
                        CUOTA1 = Convert.ToString(dr["CUOTA1"]),
                        CUOTA2 = Convert.ToString(dr["CUOTA2"]),

                        CUOTA3 = Convert.ToString(dr["CUOTA3"]),
                        CUOTA4 = Convert.ToString(dr["CUOTA4"]),
                        TIPOPERSONA = Convert.ToString(dr["TIPOPERSONA"]),

                        NOMCONYUGE = Convert.ToString(dr["NOMCONYUGE"]),
                        DOCCONYUGE = Convert.ToString(dr["DOCCONYUGE"]),
                        TELFIJO = Convert.ToString(dr["TELFIJO"]),

                        TELMOVIL = Convert.ToString(dr["TELMOVIL"]),
                        EMAIL = Convert.ToString(dr["EMAIL"]),
                        NOMREPRLEGAL = Convert.ToString(dr["NOMREPRLEGAL"]),

                        DOCREPRLEGAL = Convert.ToString(dr["DOCREPRLEGAL"]),
                        ESTCIVIL = Convert.ToString(dr["ESTCIVIL"]),
                        DISTRITO = Convert.ToString(dr["DISTRITO"])

                    };

                    Lista.Add(obj);
                }
            }

            // As in ObtenerHojaResu, this call is skipped when a conversion throws, and the using
            // on conexion then releases the connection.
            DB.CloseConnection();

            return Lista;
        }
    }
}
