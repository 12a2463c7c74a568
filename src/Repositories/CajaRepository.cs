/*
 * Runs the cash-desk stored procedures on the GESMUN connection. Pagar records a payment with its
 * detail table and returns the procedure's scalar result, and CumpleRequisitoProntoPago returns a
 * scalar for a contributor and the current year. ConsultarCodigoApertura and ReporteCaja turn
 * result rows into Caja and CuentaPagada lists. Every method follows the same order on the shared
 * DB helper: GetCommand opens a connection, AddParameter fills parameters, the command runs, and
 * CloseConnection closes it. The using declaration on each command's connection disposes it when
 * the method exits, including when the query throws before CloseConnection is reached.
 */
using Entidad;
using PlataformaOnline.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace PlataformaOnline.Repositories
{
    public class CajaRepository
    {
        /// <summary>
        /// Each repository instance gets its own helper; the helper's single conn field holds the
        /// connection opened by the latest GetCommand, and CloseConnection acts on that field.
        /// </summary>
        protected DatabaseRepository DB = new DatabaseRepository();

        public int Pagar(PagoCaja _Tasa, DataTable _c)
        {
            string proc = "PROC_TRAN_REALIZAR_PAGO_WEB";
            SqlCommand command = DB.GetCommand(proc, System.Data.CommandType.StoredProcedure, "GESMUN");
            using SqlConnection conexion = command.Connection;
            // Replaces the timeout GetCommand copied from the connection's ConnectionTimeout,
            // giving the payment procedure 300 seconds.
            command.CommandTimeout = 300;
            command.Parameters.Clear();

            DB.AddParameter(command, "@ACCION", _Tasa.ACCION, System.Data.SqlDbType.Int);
            DB.AddParameter(command, "@CONTRI_N_CONSIS", _Tasa.CONTRI_N_CONSIS, System.Data.SqlDbType.Int);
            DB.AddParameter(command, "@CAJUSU_N_CODIGO", _Tasa.CAJUSU_N_CODIGO, System.Data.SqlDbType.Int);
            DB.AddParameter(command, "@CAAPCI_N_CODIGO", _Tasa.CAAPCI_N_CODIGO, System.Data.SqlDbType.Int);
            DB.AddParameter(command, "@PAGTIP_N_CODIGO", _Tasa.PAGTIP_N_CODIGO, System.Data.SqlDbType.Int);
            DB.AddParameter(command, "@ENTBAN_N_CODIGO", _Tasa.ENTBAN_N_CODIGO, System.Data.SqlDbType.Int);
            DB.AddParameter(command, "@PAGTAR_N_CODIGO", _Tasa.PAGTAR_N_CODIGO, System.Data.SqlDbType.Int);
            DB.AddParameter(command, "@PAGO_T_ESTADO", _Tasa.PAGO_T_ESTADO, System.Data.SqlDbType.VarChar);
            DB.AddParameter(command, "@PAGO_T_NUMDOC", _Tasa.PAGO_T_NUMDOC, System.Data.SqlDbType.VarChar);
            DB.AddParameter(command, "@PAGO_D_MONTOT", _Tasa.PAGO_D_MONTOT, System.Data.SqlDbType.Decimal);
            DB.AddParameter(command, "@EMPAGE_N_CODIGO", _Tasa.EMPAGE_N_CODIGO, System.Data.SqlDbType.Int);
            DB.AddParameter(command, "@PAGO_T_HOSTNA", _Tasa.PAGO_T_HOSTNA, System.Data.SqlDbType.VarChar);
            DB.AddParameter(command, "@PAGO_T_IPHOST", _Tasa.PAGO_T_IPHOST, System.Data.SqlDbType.VarChar);
            DB.AddParameter(command, "@PAGO_T_MACHOS", _Tasa.PAGO_T_MACHOS, System.Data.SqlDbType.VarChar);
            DB.AddParameter(command, "@PAGO_T_OBSERV", _Tasa.PAGO_T_OBSERV, System.Data.SqlDbType.VarChar);
            // The DataTable goes as a table-valued parameter; because "" is passed, AddParameter
            // leaves TypeName unset, so the table's columns must line up with the procedure's
            // table parameter.
            DB.AddParameter(command, "@CUENTA_DETALLE", _c, System.Data.SqlDbType.Structured, "");
            DB.AddParameter(command, "@FECHA_PROYECCION", _Tasa.FECHA_PROYECCION, System.Data.SqlDbType.VarChar);

            // ExecuteScalar returns the first column of the first row; when the procedure returns
            // no row it yields null and Convert.ToInt32 turns that into 0, while a DBNull value
            // throws InvalidCastException.
            int Respuesta = Convert.ToInt32(command.ExecuteScalar());
            // Closes the connection through the helper's field; the using declaration then
            // disposes that same connection object, since GetCommand bound the command to it.
            DB.CloseConnection();
            return Respuesta;
        }

        public List<Caja> ConsultarCodigoApertura(int Usuario, DateTime Fecha)
        {
            List<Caja> Lista = new List<Caja>();
            string proc = "PROC_TG_CAJA_APERTURA_CIERRE_LISTAR_X_CAJAUSUARIO";
            SqlCommand command = DB.GetCommand(proc, System.Data.CommandType.StoredProcedure, "GESMUN");
            using SqlConnection conexion = command.Connection;
            DB.AddParameter(command, "@CAJUSU_N_CODIGO", Usuario, System.Data.SqlDbType.Int);
            // The same date is sent as both bounds, so the query covers that one day;
            // SqlDbType.Date drops the time part of Fecha.
            DB.AddParameter(command, "@DESDE", Fecha, System.Data.SqlDbType.Date);
            DB.AddParameter(command, "@HASTA", Fecha, System.Data.SqlDbType.Date);
            SqlDataReader dr = command.ExecuteReader();
            // With no rows the loop is skipped and an empty list is returned, never null.
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    // Convert.ToString turns a NULL column into an empty string, while
                    // Convert.ToInt32 throws on NULL, so both code columns need a value in every
                    // row.
                    Caja Dato = new Caja
                    {
                        CAAPCI_N_CODIGO = Convert.ToInt32(dr["CAAPCI_N_CODIGO"]),
                        CAJUSU_N_CODIGO = Convert.ToInt32(dr["CAJUSU_N_CODIGO"]),
                        CAAPCI_F_ACTIVO = Convert.ToString(dr["CAAPCI_F_ACTIVO"]),
                        CAAPCI_T_FECAPE = Convert.ToString(dr["CAAPCI_T_FECAPE"])
                    };
                    Lista.Add(Dato);
                }
            }
            DB.CloseConnection();
            return Lista;
        }

        public int CumpleRequisitoProntoPago(int Usuario)
        {
            string proc = "PROC_EXEC_VALIDAR_PAGO_BENEFICIO";

            SqlCommand command = DB.GetCommand(proc, System.Data.CommandType.StoredProcedure, "GESMUN");
            using SqlConnection conexion = command.Connection;
            command.CommandTimeout = 300;
            command.Parameters.Clear();
            // The Usuario argument is sent as the contributor key @CONTRI_N_CONSIS.
            DB.AddParameter(command, "@CONTRI_N_CONSIS", Usuario, System.Data.SqlDbType.Int);
            // The fiscal year comes from the web server's local clock at call time, not from the
            // caller.
            DB.AddParameter(command, "@ANOFIS_N_CODIGO", DateTime.Now.Year, System.Data.SqlDbType.Int);

            // As in Pagar, a missing result row gives 0.
            int Respuesta = Convert.ToInt32(command.ExecuteScalar());
            DB.CloseConnection();
            return Respuesta;
        }

        public List<CuentaPagada> ReporteCaja(int CodigoPago)
        {
            List<CuentaPagada> Lista = new List<CuentaPagada>();
            string proc = "PROC_RPT_PAGO_CAJA";
            SqlCommand command = DB.GetCommand(proc, System.Data.CommandType.StoredProcedure, "GESMUN");
            using SqlConnection conexion = command.Connection;
            DB.AddParameter(command, "@PAGO_N_CODIGO", CodigoPago, System.Data.SqlDbType.Int);
            // Rows come back for the one payment code passed in, and each row becomes one
            // CuentaPagada.
            SqlDataReader dr = command.ExecuteReader();
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    // Every numeric column goes through Convert.ToInt32 or Convert.ToDecimal, so a
                    // NULL in any of them throws and stops the whole report; NULL text columns
                    // become empty strings.
                    CuentaPagada Dato = new CuentaPagada
                    {
                        CONTRI_N_CONSIS = Convert.ToInt32(dr["CONTRI_N_CONSIS"]),
                        CONTRI_T_NOMCOM = Convert.ToString(dr["CONTRI_T_NOMCOM"]),
                        DIRECC_T_DIRCON = Convert.ToString(dr["DIRECC_T_DIRCON"]),
                        PREDIO_N_CODIGO = Convert.ToInt32(dr["PREDIO_N_CODIGO"]),
                        DIRECC_T_DIRPRE = Convert.ToString(dr["DIRECC_T_DIRPRE"]),
                        TRIMUN_T_NOMTRI = Convert.ToString(dr["TRIMUN_T_NOMTRI"]),
                        ANOFIS_N_CODIGO = Convert.ToInt32(dr["ANOFIS_N_CODIGO"]),
                        CUENTA_T_PERIOD = Convert.ToString(dr["CUENTA_T_PERIOD"]),
                        PAGO_T_NUMCOM = Convert.ToString(dr["PAGO_T_NUMCOM"]),
                        CUEDET_D_INSOLU = Convert.ToDecimal(dr["CUEDET_D_INSOLU"]),
                        CUEDET_D_EMISIO = Convert.ToDecimal(dr["CUEDET_D_EMISIO"]),
                        CUEDET_D_REAJUS = Convert.ToDecimal(dr["CUEDET_D_REAJUS"]),
                        CUEDET_D_INTACU = Convert.ToDecimal(dr["CUEDET_D_INTACU"]),
                        CUEDET_D_INTERE = Convert.ToDecimal(dr["CUEDET_D_INTERE"]),
                        CUEDET_D_OTROS = Convert.ToDecimal(dr["CUEDET_D_OTROS"]),
                        CUEDET_D_DESCUE = Convert.ToDecimal(dr["CUEDET_D_DESCUE"]),
                        CUEDET_D_TOTAL = Convert.ToDecimal(dr["CUEDET_D_TOTAL"]),
                        USUARI_N_CODIGO = Convert.ToInt32(dr["USUARI_N_CODIGO"]),
                        USUARI_T_CODUSU = Convert.ToString(dr["USUARI_T_CODUSU"]),
                        CUEDET_T_FECPAG = Convert.ToString(dr["CUEDET_T_FECPAG"]),
                        CUEDET_T_HORPAG = Convert.ToString(dr["CUEDET_T_HORPAG"]),
                        PREHIS_N_CODIGO = Convert.ToInt32(dr["PREHIS_N_CODIGO"]),
                        TRIMUN_T_NOMGRU = Convert.ToString(dr["TRIMUN_T_NOMGRU"]),
                        TRIMUN_T_ABRGRU = Convert.ToString(dr["TRIMUN_T_ABRGRU"]),
                        PAGO_N_NUMOPE = Convert.ToInt32(dr["PAGO_N_NUMOPE"]),
                        TASA_T_DESTAS = Convert.ToString(dr["TASA_T_DESTAS"]),
                        ccodser = Convert.ToInt32(dr["ccodser"]),
                        CUEDET_D_PREUNI = Convert.ToDecimal(dr["CUEDET_D_PREUNI"]),
                        CUEDET_N_CANTSA = Convert.ToInt32(dr["CUEDET_N_CANTSA"]),
                        PAGO_T_OBSERV = Convert.ToString(dr["PAGO_T_OBSERV"]),
                        PAGO_T_FECPAG = Convert.ToString(dr["PAGO_T_FECPAG"]),
                        PAGO_T_HORPAG = Convert.ToString(dr["PAGO_T_HORPAG"]),
                        PAGO_T_NUMDOC = Convert.ToString(dr["PAGO_T_NUMDOC"])
                    };
                    Lista.Add(Dato);
                }
            }
            DB.CloseConnection();
            return Lista;
        }
    }
}
