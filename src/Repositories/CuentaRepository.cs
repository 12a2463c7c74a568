/*
 * Reads a contributor's account rows from two different GESMUN stored procedures and maps each row
 * to a Cuenta. ObtenerCuenta filters by account state, fiscal-year range and a code, and turns
 * NULLs in several columns into -1 or 0.00. ObtenerCuentaCaja runs the cash-desk listing with
 * fixed option codes plus amnesty and prompt-payment flags. It reads a different column set,
 * including discount and total-to-pay amounts, with plain Convert calls. Both keep the helper's
 * open, parameterize, read, CloseConnection order, and a using declaration disposes the connection
 * if reading throws.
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
    public class CuentaRepository : ICuentaRepository
    {
        /// <summary>
        /// A helper per instance: GetCommand stores the opened connection in the helper's field,
        /// and CloseConnection later closes that same connection.
        /// </summary>
        protected DatabaseRepository DB = new DatabaseRepository();

        /// <summary>
        /// cod_per is sent as the contributor key; fec_pro and cod_tri go to the procedure as
        /// VarChar text without parsing, and ano_ini to ano_fin bound the fiscal years.
        /// </summary>
        public List<Cuenta> ObtenerCuenta(int cod_per, string fec_pro, int est_cta, int ano_ini, int ano_fin, string cod_tri)
        {
            List<Cuenta> Lista = new List<Cuenta>();
            string proc = "PROC_TG_CUENTA_LISTAR_X_CONTRIBUYENTE";
            SqlCommand command = DB.GetCommand(proc, System.Data.CommandType.StoredProcedure, "GESMUN");
            using SqlConnection conexion = command.Connection;
            DB.AddParameter(command, "@CONTRI_N_CONSIS", cod_per, System.Data.SqlDbType.Int);
            DB.AddParameter(command, "@CUENTA_T_FECCON", fec_pro, System.Data.SqlDbType.VarChar);
            DB.AddParameter(command, "@CUEEST_N_CODIGO", est_cta, System.Data.SqlDbType.Int);
            DB.AddParameter(command, "@ANOFIS_N_INICIA", ano_ini, System.Data.SqlDbType.Int);
            DB.AddParameter(command, "@ANOFIS_N_FINAL", ano_fin, System.Data.SqlDbType.Int);
            DB.AddParameter(command, "@TRIMUN_N_CODIGO", cod_tri, System.Data.SqlDbType.VarChar);
            SqlDataReader dr = command.ExecuteReader();
            // No rows gives an empty list.
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    // Each row must supply every column read below by name; reading a column name
                    // the result set lacks makes the reader's indexer throw
                    // IndexOutOfRangeException.
                    Cuenta Dato = new Cuenta();
                    Dato.CUENTA_N_CODIGO = Convert.ToInt32(dr["CUENTA_N_CODIGO"]);
                    Dato.CONTRI_N_CONSIS = Convert.ToInt32(dr["CONTRI_N_CONSIS"]);
                    Dato.CONTRI_T_NOMCOM = Convert.ToString(dr["CONTRI_T_NOMCOM"]);
                    Dato.DIRECC_T_DESDIR = Convert.ToString(dr["DIRECC_T_DESDIR"]);
                    Dato.CUEORI_N_CODIGO = Convert.ToInt32(dr["CUEORI_N_CODIGO"]);
                    Dato.CUEORI_T_DESORI = Convert.ToString(dr["CUEORI_T_DESORI"]);
                    Dato.CUEORI_T_DESGEN = Convert.ToString(dr["CUEORI_T_DESGEN"]);
                    Dato.DETALLE = Convert.ToString(dr["DETALLE"]);
                    Dato.CUEORI_T_DESESP = Convert.ToString(dr["CUEORI_T_DESESP"]);
                    Dato.CUEORI_T_TITULO = Convert.ToString(dr["CUEORI_T_TITULO"]);
                    Dato.CUEORI_T_TIPORI = Convert.ToString(dr["CUEORI_T_TIPORI"]);
                    // NULL is swapped for -1 before conversion, so callers see -1 wherever this
                    // code, the property code or the receipt number is NULL, instead of an
                    // exception; e.g. a NULL PREDIO_N_CODIGO gives -1.
                    Dato.PREHIS_N_CODIGO = Convert.ToInt32(dr.IsDBNull(dr.GetOrdinal("PREHIS_N_CODIGO")) ? -1 : dr["PREHIS_N_CODIGO"]);
                    Dato.PREDIO_N_CODIGO = Convert.ToInt32(dr.IsDBNull(dr.GetOrdinal("PREDIO_N_CODIGO")) ? -1 : dr["PREDIO_N_CODIGO"]);
                    // Text columns use Convert.ToString, which returns an empty string for NULL.
                    Dato.PREPAR_T_DESPAR = Convert.ToString(dr["PREPAR_T_DESPAR"]);
                    Dato.PREDIO_N_RECIBO = Convert.ToInt32(dr.IsDBNull(dr.GetOrdinal("PREDIO_N_RECIBO")) ? -1 : dr["PREDIO_N_RECIBO"]);
                    Dato.DIRPRE = Convert.ToString(dr["DIRPRE"]);
                    // These numeric columns have no NULL guard, so a NULL there throws
                    // InvalidCastException.
                    Dato.ANOFIS_N_CODIGO = Convert.ToInt32(dr["ANOFIS_N_CODIGO"]);
                    Dato.CUENTA_T_PERIOD = Convert.ToString(dr["CUENTA_T_PERIOD"]);
                    Dato.TRIMUN_N_CODIGO = Convert.ToInt32(dr["TRIMUN_N_CODIGO"]);
                    Dato.TRIMUN_T_NOMTRI = Convert.ToString(dr["TRIMUN_T_NOMTRI"]);
                    Dato.TRIMUN_T_ABRTRI = Convert.ToString(dr["TRIMUN_T_ABRTRI"]);
                    Dato.TRIMUN_T_ABRGRU = Convert.ToString(dr["TRIMUN_T_ABRGRU"]);
                    Dato.TRIMUN_T_NOMGRU = Convert.ToString(dr["TRIMUN_T_NOMGRU"]);
                    Dato.CUENTA_T_FECEMI = Convert.ToString(dr["CUENTA_T_FECEMI"]);
                    Dato.CUENTA_T_FECVEN = Convert.ToString(dr["CUENTA_T_FECVEN"]);
                    Dato.CUENTA_T_FECPAG = Convert.ToString(dr["CUENTA_T_FECPAG"]);
                    Dato.CUENTA_T_FECACT = Convert.ToString(dr["CUENTA_T_FECACT"]);
                    Dato.PERIODO = Convert.ToString(dr["PERIODO"]);
                    // The as-cast yields null both for NULL and for any boxed type other than
                    // decimal, and ?? turns that into 0.00; a value is only read when the column
                    // arrives as a .NET decimal (SQL decimal, numeric or money), e.g. a NULL and a
                    // float column both end as 0.00.
                    Dato.CUENTA_D_INSNET = dr["CUENTA_D_INSNET"] as decimal? ?? 0.00M;
                    Dato.CUENTA_D_EMINET = dr["CUENTA_D_EMINET"] as decimal? ?? 0.00M;
                    Dato.CUENTA_D_INSOLU = dr["CUENTA_D_INSOLU"] as decimal? ?? 0.00M;
                    Dato.CUENTA_D_EMISIO = dr["CUENTA_D_EMISIO"] as decimal? ?? 0.00M;
                    Dato.CUENTA_D_REAJUS = dr["CUENTA_D_REAJUS"] as decimal? ?? 0.00M;
                    Dato.CUENTA_D_ACUMUL = dr["CUENTA_D_ACUMUL"] as decimal? ?? 0.00M;
                    Dato.CUENTA_D_INTERE = dr["CUENTA_D_INTERE"] as decimal? ?? 0.00M;
                    Dato.CUENTA_D_OTROS = dr["CUENTA_D_OTROS"] as decimal? ?? 0.00M;
                    Dato.CUENTA_D_DESCUE = dr["CUENTA_D_DESCUE"] as decimal? ?? 0.00M;
                    Dato.CUENTA_D_TOTAL = dr["CUENTA_D_TOTAL"] as decimal? ?? 0.00M;
                    Dato.CUEDET_D_INSOLU = dr["CUEDET_D_INSOLU"] as decimal? ?? 0.00M;
                    Dato.CUEDET_D_EMISIO = dr["CUEDET_D_EMISIO"] as decimal? ?? 0.00M;
                    Dato.CUEDET_D_REAJUS = dr["CUEDET_D_REAJUS"] as decimal? ?? 0.00M;
                    Dato.CUEDET_D_INTACU = dr["CUEDET_D_INTACU"] as decimal? ?? 0.00M;
                    Dato.CUEDET_D_INTERE = dr["CUEDET_D_INTERE"] as decimal? ?? 0.00M;
                    Dato.CUEDET_D_OTROS = dr["CUEDET_D_OTROS"] as decimal? ?? 0.00M;
                    Dato.CUEDET_D_DESCUE = dr["CUEDET_D_DESCUE"] as decimal? ?? 0.00M;
                    Dato.CUEDET_T_FECPAG = Convert.ToString(dr["CUEDET_T_FECPAG"]);
                    // Same pattern for an int: only a column delivered as Int32 is read, and NULL,
                    // bigint or smallint all become 0.
                    Dato.NUM_OPERAC = dr["NUM_OPERAC"] as int? ?? 0;
                    // The state, reason and situation codes are required: Convert.ToInt32 throws
                    // on NULL.
                    Dato.CUEEST_N_CODIGO = Convert.ToInt32(dr["CUEEST_N_CODIGO"]);
                    Dato.CUMOES_N_CODIGO = Convert.ToInt32(dr["CUMOES_N_CODIGO"]);
                    Dato.CUEEST_T_DESCUE = Convert.ToString(dr["CUEEST_T_DESCUE"]);
                    Dato.CUMOES_T_DESMOT = Convert.ToString(dr["CUMOES_T_DESMOT"]);
                    Dato.CUESIT_N_CODIGO = Convert.ToInt32(dr["CUESIT_N_CODIGO"]);
                    Dato.CUESIT_T_DESSIT = Convert.ToString(dr["CUESIT_T_DESSIT"]);
                    Dato.AMNIST_D_INSOLU = dr["AMNIST_D_INSOLU"] as decimal? ?? 0.00M;
                    Dato.AMNIST_D_EMISIO = dr["AMNIST_D_EMISIO"] as decimal? ?? 0.00M;
                    Dato.AMNIST_D_INTERE = dr["AMNIST_D_INTERE"] as decimal? ?? 0.00M;
                    Dato.AMNIST_D_REAJUS = dr["AMNIST_D_REAJUS"] as decimal? ?? 0.00M;
                    Dato.AMNIST_D_ACUMUL = dr["AMNIST_D_ACUMUL"] as decimal? ?? 0.00M;
                    Dato.AMNIST_D_OTROS = dr["AMNIST_D_OTROS"] as decimal? ?? 0.00M;
                    // Unlike the as-casts above, this checks IsDBNull and then converts, so any
                    // numeric column type is still read and only NULL becomes 0.00.
                    Dato.AMNIST_D_TOTAL = dr.IsDBNull(dr.GetOrdinal("AMNIST_D_TOTAL")) ? 0.00M : Convert.ToDecimal(dr["AMNIST_D_TOTAL"]);
                    Lista.Add(Dato);
                }
            }
            DB.CloseConnection();
            return Lista;
        }
        public List<Cuenta> ObtenerCuentaCaja(int cod_per, string fec_pro, int ano_ini, int ano_fin, string amnistia = "0", string prontopago = "0")
        {
            List<Cuenta> Lista = new List<Cuenta>();
            string proc = "PROC_TG_CUENTA_LISTAR_CUENTA_CORRIENTE_CAJA";
            SqlCommand command = DB.GetCommand(proc, System.Data.CommandType.StoredProcedure, "GESMUN");
            using SqlConnection conexion = command.Connection;
            // This option code is the same on every call; the method gives callers no way to
            // change it.
            DB.AddParameter(command, "@OPCION", "CJ", System.Data.SqlDbType.Char);
            DB.AddParameter(command, "@CONTRI_N_CONSIS", cod_per, System.Data.SqlDbType.Int);
            // Here @DESDE and @HASTA carry the year range as integers.
            DB.AddParameter(command, "@DESDE", ano_ini, System.Data.SqlDbType.Int);
            DB.AddParameter(command, "@HASTA", ano_fin, System.Data.SqlDbType.Int);
            DB.AddParameter(command, "@CUENTA_T_FECCON", fec_pro, System.Data.SqlDbType.VarChar);
            DB.AddParameter(command, "@APLICA_AMNISTIA", amnistia, System.Data.SqlDbType.Char);
            DB.AddParameter(command, "@PRONTOPAGO", prontopago, System.Data.SqlDbType.Char);
            // @PAGOACUENTA is always '0'; the char is boxed and sent as a Char parameter.
            DB.AddParameter(command, "@PAGOACUENTA", '0', System.Data.SqlDbType.Char);
            SqlDataReader dr = command.ExecuteReader();
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    // This procedure returns a different column set from ObtenerCuenta's, starting
                    // with M, so the two mappings cannot be swapped.
                    Cuenta Dato = new Cuenta();
                    Dato.M = Convert.ToString(dr["M"]);
                    Dato.CUENTA_N_CODIGO = Convert.ToInt32(dr["CUENTA_N_CODIGO"]);
                    Dato.CONTRI_N_CONSIS = Convert.ToInt32(dr["CONTRI_N_CONSIS"]);
                    Dato.CONTRI_T_NOMCOM = Convert.ToString(dr["CONTRI_T_NOMCOM"]);
                    Dato.DIRECC_T_DESDIR = Convert.ToString(dr["DIRECC_T_DESDIR"]);
                    Dato.CUEORI_T_DESORI = Convert.ToString(dr["CUEORI_T_DESORI"]);
                    Dato.CUEORI_T_DESGEN = Convert.ToString(dr["CUEORI_T_DESGEN"]);
                    Dato.DETALLE = Convert.ToString(dr["DETALLE"]);
                    Dato.CUEORI_T_DESESP = Convert.ToString(dr["CUEORI_T_DESESP"]);
                    Dato.CUEORI_T_TIPORI = Convert.ToString(dr["CUEORI_T_TIPORI"]);
                    // No NULL guard here: unlike ObtenerCuenta, a NULL PREDIO_N_CODIGO throws.
                    Dato.PREDIO_N_CODIGO = Convert.ToInt32(dr["PREDIO_N_CODIGO"]);
                    Dato.DIRPRE = Convert.ToString(dr["DIRPRE"]);
                    Dato.ANOFIS_N_CODIGO = Convert.ToInt32(dr["ANOFIS_N_CODIGO"]);
                    Dato.CUENTA_T_PERIOD = Convert.ToString(dr["CUENTA_T_PERIOD"]);
                    Dato.TRIMUN_N_CODIGO = Convert.ToInt32(dr["TRIMUN_N_CODIGO"]);
                    Dato.TRIMUN_T_NOMTRI = Convert.ToString(dr["TRIMUN_T_NOMTRI"]);
                    Dato.TRIMUN_T_ABRTRI = Convert.ToString(dr["TRIMUN_T_ABRTRI"]);
                    Dato.TRIMUN_T_ABRGRU = Convert.ToString(dr["TRIMUN_T_ABRGRU"]);
                    Dato.TRIMUN_T_NOMGRU = Convert.ToString(dr["TRIMUN_T_NOMGRU"]);
                    Dato.CUENTA_T_FECEMI = Convert.ToString(dr["CUENTA_T_FECEMI"]);
                    Dato.CUENTA_T_FECVEN = Convert.ToString(dr["CUENTA_T_FECVEN"]);
                    Dato.PERIODO = Convert.ToString(dr["PERIODO"]);
                    // All money columns go through Convert.ToDecimal, which accepts any numeric
                    // SQL type but throws on NULL, so the procedure has to return a value such as
                    // 0 for every amount.
                    Dato.CUENTA_D_INSOLU = Convert.ToDecimal(dr["CUENTA_D_INSOLU"]);
                    Dato.CUENTA_D_EMISIO = Convert.ToDecimal(dr["CUENTA_D_EMISIO"]);
                    Dato.CUENTA_D_INTERE = Convert.ToDecimal(dr["CUENTA_D_INTERE"]);
                    Dato.CUENTA_D_REAJUS = Convert.ToDecimal(dr["CUENTA_D_REAJUS"]);
                    Dato.CUENTA_D_ACUMUL = Convert.ToDecimal(dr["CUENTA_D_ACUMUL"]);
                    Dato.CUENTA_D_OTROS = Convert.ToDecimal(dr["CUENTA_D_OTROS"]);
                    Dato.CUENTA_TOTAL = Convert.ToDecimal(dr["CUENTA_TOTAL"]);
                    Dato.CUENTA_D_DESINS = Convert.ToDecimal(dr["CUENTA_D_DESINS"]);
                    Dato.CUENTA_D_DESEMI = Convert.ToDecimal(dr["CUENTA_D_DESEMI"]);
                    Dato.CUENTA_D_DESINT = Convert.ToDecimal(dr["CUENTA_D_DESINT"]);
                    Dato.CUENTA_D_DESREA = Convert.ToDecimal(dr["CUENTA_D_DESREA"]);
                    Dato.CUENTA_D_DESACU = Convert.ToDecimal(dr["CUENTA_D_DESACU"]);
                    Dato.CUENTA_D_DESOTR = Convert.ToDecimal(dr["CUENTA_D_DESOTR"]);
                    // TOTAL_DESCUENTO and TOTAL_PAGAR are taken as returned; nothing here
                    // recomputes them from the component amounts.
                    Dato.TOTAL_DESCUENTO = Convert.ToDecimal(dr["TOTAL_DESCUENTO"]);
                    Dato.TOTAL_PAGAR = Convert.ToDecimal(dr["TOTAL_PAGAR"]);
                    Dato.DESMAS_N_CODIGO = Convert.ToInt32(dr["DESMAS_N_CODIGO"]);
                    Dato.CONTRI_T_COACTIVO = Convert.ToString(dr["CONTRI_T_COACTIVO"]);
                    Dato.CUEEST_N_CODIGO = Convert.ToInt32(dr["CUEEST_N_CODIGO"]);
                    Dato.CUEEST_T_DESCUE = Convert.ToString(dr["CUEEST_T_DESCUE"]);
                    Dato.CUESIT_T_DESSIT = Convert.ToString(dr["CUESIT_T_DESSIT"]);
                    Dato.CUESIT_N_CODIGO = Convert.ToInt32(dr["CUESIT_N_CODIGO"]);
                    Lista.Add(Dato);
                }
            }
            // Closes through the helper; the using declaration then disposes the same connection.
            DB.CloseConnection();
            return Lista;
        }
    }
}
