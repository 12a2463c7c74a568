using PlataformaOnline.Interfaces;
using PlataformaOnline.Models;
using System.Data;
using System.Data.SqlClient;


namespace PlataformaOnline.Repositories
{
    public class LoginRepository : ILoginRepository
    {
        protected DatabaseRepository DB = new DatabaseRepository();
        /// <summary>
        /// The caller owns the returned reader and the connection behind it: releasing the reader
        /// closes the connection.
        /// </summary>
        public SqlDataReader IsValid(string _username, string _password)
        {
            string sql = "PROC_WEB_CONSULTA_USUARIO_CLAVE";
            SqlCommand cmd = DB.GetCommand(sql, CommandType.StoredProcedure, "GESMUN");
            DB.AddParameter(cmd, "@USUARIO", _username, SqlDbType.VarChar, "");
            DB.AddParameter(cmd, "@CLAVE", _password, SqlDbType.VarChar, "");
            return cmd.ExecuteReader(CommandBehavior.CloseConnection);
        }
    }
}
