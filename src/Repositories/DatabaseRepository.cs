/*
 * Wraps ADO.NET access for the repositories. GetCommand opens a connection named in web.config and
 * returns a command bound to it, AddParameter adds typed parameters, and CloseConnection closes
 * it, so callers use that order. The conn field holds one connection at a time.
 */
using PlataformaOnline.Interfaces;
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace PlataformaOnline.Repositories
{
    public class DatabaseRepository : IDatabaseRepository
    {
        protected SqlConnection conn;

        public SqlConnection GetConnection(string DB)
        {
            try
            {
                // Only a SqlException is caught here, and the connection is disposed before the
                // exception is rethrown.
                string str_connection = System.Web.Configuration.WebConfigurationManager.ConnectionStrings[DB].ToString();
                conn = new SqlConnection(str_connection);
                conn.Open();
            }
            catch (SqlException)
            {
                if (conn != null)
                {
                    conn.Dispose();
                }
                throw;

            }
            return conn;
        }

        public void CloseConnection()
        {
            if (conn != null && conn.State == System.Data.ConnectionState.Open)
            {
                conn.Close();
                // With the field nulled, later CloseConnection or EndConnection calls do nothing
                // until GetCommand opens another connection.
                conn = null;
            }

        }

        public void EndConnection()
        {
            if (conn != null && conn.State == System.Data.ConnectionState.Open)
            {
                conn.Dispose();
            }
        }

        public SqlCommand GetCommand(string commandText, System.Data.CommandType commandType, string DB)
        {
            SqlConnection conn = GetConnection(DB);
            SqlCommand command = conn.CreateCommand();
            command.CommandTimeout = conn.ConnectionTimeout;
            command.CommandType = commandType;
            command.CommandText = commandText;
            return command;
        }
        public void AddParameter(SqlCommand command, string parameterName,  object parameterValue, SqlDbType parameterSqlType, string TypeName="")
        {
            // A missing prefix is added, e.g. "ACCION" becomes "@ACCION"; TypeName is set only
            // when non-blank.
            if (!parameterName.StartsWith("@"))
            {
                parameterName = "@" + parameterName;
            }
            command.Parameters.Add(parameterName, parameterSqlType);
            command.Parameters[parameterName].Value = parameterValue;
            if (!string.IsNullOrWhiteSpace(TypeName))
            {
                command.Parameters[parameterName].TypeName = TypeName;
            }
        }

        /// <summary>
        /// Hashes the text's UTF-16 bytes with MD5 and returns the 16-byte digest as 24 Base64
        /// characters.
        /// </summary>
        public string Encripta(string strSource)
        {
            byte[] tmpSource;
            byte[] tmpHash;

            //Create a byte array from source data.
            tmpSource = Encoding.Unicode.GetBytes(strSource);

            //Compute hash value of our source data.
            tmpHash = new MD5CryptoServiceProvider().ComputeHash(tmpSource);

            //and return the hash value as base64 string
            return Convert.ToBase64String(tmpHash);
        }
    }
}
