/*
 * Queries the GESWEB database for procedure entries. ConsultarTupa filters by the _tupa and _area
 * strings, ConsultarTupaDetalle returns rows for one code with the requirement columns filled, and
 * Oficinas lists area names with no parameters. Each method binds its inputs, maps every row by
 * column name, calls DB.CloseConnection and returns a list, which is empty when no rows come back.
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
   public class TupaRepository : ITupaRepository
    {
        protected DatabaseRepository DB = new DatabaseRepository();
        /// <summary>
        /// Returns one Tupa per row, and the requirement fields keep their defaults because this
        /// result is not read for them.
        /// </summary>
        public  List<Tupa> ConsultarTupa(string _tupa, string _area)
        {
            List<Tupa> _lista = new List<Tupa>();
            string sql = "PROC_WEB_CONSULTA_TUPA";
            SqlCommand cmd = DB.GetCommand(sql, CommandType.StoredProcedure, "GESWEB");
            using SqlConnection conexion = cmd.Connection;
            DB.AddParameter(cmd, "@TUPA", _tupa, SqlDbType.VarChar, "");
            DB.AddParameter(cmd, "@AREA", _area, SqlDbType.VarChar, "");
            SqlDataReader dr = cmd.ExecuteReader();
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    // PLAZO and MONTO_TUPA use as-casts, so a NULL, or a value of another type,
                    // goes through the object overloads of Convert and becomes 0. CODIGO_TUPA and
                    // FLAG_TUPA throw on NULL.
                    Tupa _t = new Tupa()
                    {
                        CODIGO_TUPA = Convert.ToInt32(dr["CODIGO_TUPA"]),
                        DESCRIPCION_TUPA = Convert.ToString(dr["DESCRIPCION_TUPA"]),
                        OFICINA = Convert.ToString(dr["OFICINA"]),
                        PLAZO = Convert.ToInt32(dr["PLAZO"] as int?),
                        MONTO_TUPA = Convert.ToDecimal(dr["MONTO_TUPA"] as decimal?),
                        FLAG_TUPA = Convert.ToInt32(dr["FLAG_TUPA"])


                    };
                    _lista.Add(_t);
                }
            }
            DB.CloseConnection();
            return _lista;
        }
        /// <summary>
        /// Nothing groups rows here. Each returned row becomes its own Tupa carrying both procedure
        /// and requirement columns, so rows that share a CODIGO_TUPA stay separate items.
        /// </summary>
        public List<Tupa> ConsultarTupaDetalle(int Codigo)
        {
            List<Tupa> _lista = new List<Tupa>();
            string sql = "PROC_WEB_CONSULTA_TUPA_DETALLE";
            SqlCommand cmd = DB.GetCommand(sql, CommandType.StoredProcedure, "GESWEB");
            using SqlConnection conexion = cmd.Connection;
            DB.AddParameter(cmd, "@CODIGO", Codigo, SqlDbType.VarChar, "");
            SqlDataReader dr = cmd.ExecuteReader();
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    // MONTO_REQUISITO follows the same as-cast rule, so NULL gives 0, while
                    // CODIGO_REQUISITO and FLAG_REQUISITO throw on NULL.
                    Tupa _t = new Tupa()
                    {
                        CODIGO_TUPA = Convert.ToInt32(dr["CODIGO_TUPA"]),
                        DESCRIPCION_TUPA = Convert.ToString(dr["DESCRIPCION_TUPA"]),
                        OFICINA = Convert.ToString(dr["OFICINA"]),
                        PLAZO = Convert.ToInt32(dr["PLAZO"] as int?),
                        MONTO_TUPA = Convert.ToDecimal(dr["MONTO_TUPA"] as decimal?),
                        FLAG_TUPA = Convert.ToInt32(dr["FLAG_TUPA"]),
                        CODIGO_REQUISITO = Convert.ToInt32(dr["CODIGO_REQUISITO"]),
                        DESCRIPCION_REQUISITO = Convert.ToString(dr["DESCRIPCION_REQUISITO"]),
                        MONTO_REQUISITO = Convert.ToDecimal(dr["MONTO_REQUISITO"] as decimal?),
                        FLAG_REQUISITO = Convert.ToInt32(dr["FLAG_REQUISITO"])


                    };
                    _lista.Add(_t);
                }
            }
            DB.CloseConnection();
            return _lista;
        }

        /// <summary>
        /// Returns one TupaOficina per row of PROC_WEB_CONSULTA_AREA, each holding only the Oficina
        /// text. A NULL becomes an empty string, and duplicates are kept as returned.
        /// </summary>
        public List<TupaOficina> Oficinas()
        {
            List<TupaOficina> _lista = new List<TupaOficina>();
            string sql = "PROC_WEB_CONSULTA_AREA";
            SqlCommand cmd = DB.GetCommand(sql, CommandType.StoredProcedure, "GESWEB");
            using SqlConnection conexion = cmd.Connection;
            SqlDataReader dr = cmd.ExecuteReader();
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    TupaOficina _t = new TupaOficina()
                    {
                        Oficina = Convert.ToString(dr["Oficina"]),

                    };
                    _lista.Add(_t);
                }
            }
            DB.CloseConnection();
            return _lista;
        }

    }
}
