/*
 * Lists receipt rows for one contributor code from the GESMUN database through
 * PROC_CONSULTAR_RECIBO_CAJA_CONTRIBUYENTE_WEB. Each row is mapped by column name into a
 * ReciboCaja, and DB.CloseConnection is called before the list is returned.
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
    public class ReporteRepository
    {
        protected DatabaseRepository DB = new DatabaseRepository();

        /// <summary>
        /// Returns an empty list, never null, when the procedure yields no rows for
        /// CodigoContribuyente.
        /// </summary>
        public List<ReciboCaja> ListarReciboCaja(int CodigoContribuyente)
        {
            List<ReciboCaja> _lista = new List<ReciboCaja>();
            string sql = "PROC_CONSULTAR_RECIBO_CAJA_CONTRIBUYENTE_WEB";
            SqlCommand cmd = DB.GetCommand(sql, CommandType.StoredProcedure, "GESMUN");
            using SqlConnection conexion = cmd.Connection;
            DB.AddParameter(cmd, "@CONTRI_N_CONSIS", CodigoContribuyente, SqlDbType.Int, "");
            SqlDataReader dr = cmd.ExecuteReader();
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    // CONTRI_N_CONSIS is read back as a string even though it was bound as an int.
                    // ESTUPA goes through Convert.ToBoolean, which accepts a bit or numeric value,
                    // where nonzero means true, or the text "True" or "False". Like the int and
                    // decimal columns, a NULL there throws InvalidCastException and ends the call.
                    ReciboCaja _recibo = new ReciboCaja()
                    {
                        PAGO_N_CODIGO = Convert.ToInt32(dr["PAGO_N_CODIGO"]),
                        PAGO_N_NUMOPE = Convert.ToInt32(dr["PAGO_N_NUMOPE"]),
                        PAGO_N_NUMCOM = Convert.ToInt32(dr["PAGO_N_NUMCOM"]),
                        CONTRI_N_CONSIS = Convert.ToString(dr["CONTRI_N_CONSIS"]),
                        CONTRIBUYENTE = Convert.ToString(dr["CONTRIBUYENTE"]),
                        PAGO_T_FECPAG = Convert.ToString(dr["PAGO_T_FECPAG"]),
                        PAGO_T_HORPAG = Convert.ToString(dr["PAGO_T_HORPAG"]),
                        ESTADO = Convert.ToString(dr["ESTADO"]),
                        PAGO_D_MONTOT = Convert.ToDecimal(dr["PAGO_D_MONTOT"]),
                        ESTUPA = Convert.ToBoolean(dr["ESTUPA"]),
                        USUARI_T_CODUSU = Convert.ToString(dr["USUARI_T_CODUSU"]),
                        CAJA_T_DESCAJ = Convert.ToString(dr["CAJA_T_DESCAJ"]),
                        CONCEPTO = Convert.ToString(dr["CONCEPTO"]),
                        PAGTIP_T_DESTIP = Convert.ToString(dr["PAGTIP_T_DESTIP"])
                    };
                    _lista.Add(_recibo);
                }
            }
            DB.CloseConnection();
            return _lista;
        }
    }
}
