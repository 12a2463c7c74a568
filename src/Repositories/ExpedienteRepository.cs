/*
 * Fetches rows for a file number from the GESADM database through USP_SEL_HOJA_RUTA_API and maps
 * each row into an Expediente. The single method binds the caller's number, year and type plus two
 * fixed values, reads every row, calls DB.CloseConnection and returns the list, which is empty
 * when no rows come back.
 */
using PlataformaOnline.Interfaces;
using PlataformaOnline.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace PlataformaOnline.Repositories
{
    public class ExpedienteRepository : IExpedienteRepository
    {
        protected DatabaseRepository DB = new DatabaseRepository();

        public List<Expediente> ConsultarExpediente(string _expediente, string _año, int _tipo)
        {
            List<Expediente> _lista = new List<Expediente>();
            string sql = "USP_SEL_HOJA_RUTA_API";
            SqlCommand cmd = DB.GetCommand(sql, CommandType.StoredProcedure, "GESADM");
            using SqlConnection conexion = cmd.Connection;

            DB.AddParameter(cmd, "@EXPEDIENTE", _expediente, SqlDbType.VarChar, "");
            DB.AddParameter(cmd, "@Anio", _año, SqlDbType.Int, "");
            // @Tipo is always "E" and @TABLA is always 1, so only @EXPEDIENTE, @Anio and @TipoDoc
            // vary with the arguments.
            DB.AddParameter(cmd, "@Tipo", "E", SqlDbType.VarChar, "");
            DB.AddParameter(cmd, "@TipoDoc", _tipo, SqlDbType.VarChar, "");
            DB.AddParameter(cmd, "@TABLA", 1, SqlDbType.Int, "");
            SqlDataReader dr = cmd.ExecuteReader();

            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    // TIPO_DOCUMENTO is read under the name "tipo_documento", and the
                    // SqlDataReader name lookup falls back to a case-insensitive match. The
                    // as-casts turn a NULL, or a value of another type, into DateTime.MinValue or
                    // 0 instead of throwing, so a NULL FEC_DERIVACION arrives as
                    // DateTime.MinValue. ID_DOCUMENTO and ID_CORRELATIVO still throw on NULL, and
                    // the string columns turn NULL into "".
                    Expediente obj = new Expediente()
                    {
                        ID_DOCUMENTO = Convert.ToInt32(dr["ID_DOCUMENTO"]),
                        ID_CORRELATIVO = Convert.ToInt32(dr["ID_CORRELATIVO"]),
                        TIPO_DOCUMENTO = Convert.ToString(dr["tipo_documento"]),
                        ID_NRO_DOCUMENTO = Convert.ToString(dr["ID_NRO_DOCUMENTO"]),
                        REMITENTE = Convert.ToString(dr["REMITENTE"]),
                        FEC_RECEPCION = (dr["FEC_RECEPCION"] as DateTime?).GetValueOrDefault(),
                        ASUNTO = Convert.ToString(dr["ASUNTO"]),
                        EXPEDIENTE = Convert.ToString(dr["EXPEDIENTE"]),
                        ID_DESDE = (dr["ID_DESDE"] as int?).GetValueOrDefault(),
                        DESDE = Convert.ToString(dr["DESDE"]),
                        ID_HACIA = Convert.ToString(dr["ID_HACIA"]),
                        HACIA = Convert.ToString(dr["HACIA"]),
                        TIPO = Convert.ToString(dr["TIPO"]),
                        ID_ESTADO = Convert.ToString(dr["ID_ESTADO"]),
                        ESTADO = Convert.ToString(dr["ESTADO"]),
                        FEC_DERIVACION = (dr["FEC_DERIVACION"] as DateTime?).GetValueOrDefault(),
                        FEC_RECIBIDO = (dr["FEC_RECIBIDO"] as DateTime?).GetValueOrDefault(),
                        AVANCES = (dr["AVANCES"] as int?).GetValueOrDefault(),
                    };

                    _lista.Add(obj);
                }
            }
            DB.CloseConnection();
            return _lista;
        }
    }
}
