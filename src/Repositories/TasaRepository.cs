/*
 * Lists fee rows from the GESMUN database through PROC_TG_TASA_LISTAR. Three fields of a Tasa
 * serve as filter values, and each result row is mapped back into a new Tasa.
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
    public class TasaRepository
    {
        protected DatabaseRepository DB = new DatabaseRepository();
        /// <summary>
        /// _e must not be null, because its fields are read directly to fill the parameters.
        /// </summary>
        public List<Tasa> Listar(Tasa _e)
        {
            List<Tasa> _lista = new List<Tasa>();
            string sql = "PROC_TG_TASA_LISTAR";
            SqlCommand cmd = DB.GetCommand(sql, CommandType.StoredProcedure, "GESMUN");
            using SqlConnection conexion = cmd.Connection;
            // Removes any parameters already on the command, so only the three added below are
            // sent.
            cmd.Parameters.Clear();
            DB.AddParameter(cmd, "@ANOFIS_N_CODIGO", _e.ANOFIS_N_CODIGO, SqlDbType.Int, "");
            DB.AddParameter(cmd, "@TASA_N_CODIGO", _e.TASA_N_CODIGO, SqlDbType.Int, "");
            DB.AddParameter(cmd, "@TASA_T_DESTAS", _e.TASA_T_DESTAS, SqlDbType.VarChar, "");
            SqlDataReader dr = cmd.ExecuteReader();

            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    // The as-casts give 0 for a NULL or for a value not stored as an int, so a
                    // non-int TASA_F_ACTIVO column always maps to 0. TASA_D_VALTAS is the only
                    // numeric column here that throws on NULL.
                    Tasa t = new Tasa()
                    {
                        TASA_N_CODIGO = (dr["TASA_N_CODIGO"] as int?).GetValueOrDefault(),
                        ANOFIS_N_CODIGO = (dr["ANOFIS_N_CODIGO"] as int?).GetValueOrDefault(),
                        PROCES_N_CODIGO = (dr["PROCES_N_CODIGO"] as int?).GetValueOrDefault(),
                        CLAPRE_N_CODIGO = (dr["CLAPRE_N_CODIGO"] as int?).GetValueOrDefault(),
                        TASA_T_DESTAS = Convert.ToString(dr["TASA_T_DESTAS"]),
                        TASA_D_VALTAS = Convert.ToDecimal(dr["TASA_D_VALTAS"]),
                        TASA_F_ACTIVO = (dr["TASA_F_ACTIVO"] as int?).GetValueOrDefault()
                    };

                    _lista.Add(t);
                }
            }
            DB.CloseConnection();
            return _lista;
        }
    }
}
