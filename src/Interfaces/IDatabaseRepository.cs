/*
 * Declares SQL Server access helpers. Connections and commands are requested by a DB name string,
 * closing and ending are separate calls, and parameters carry an explicit SqlDbType.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace PlataformaOnline.Interfaces
{
    public interface IDatabaseRepository
    {
        SqlConnection GetConnection(string DB);

        void CloseConnection();
        void EndConnection();

        SqlCommand GetCommand(string commandText, CommandType commandType, string DB);

        void AddParameter(SqlCommand command, string parameterName, object parameterValue, SqlDbType parameterSqlType, string TypeName = "");

        string Encripta(String strSource);
    }
}
