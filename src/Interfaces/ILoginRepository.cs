/*
 * Declares a credential check that returns a SqlDataReader rather than a bool.
 */
using System.Data.SqlClient;

namespace PlataformaOnline.Interfaces
{
    public interface ILoginRepository
    {
        SqlDataReader IsValid(string _username, string _password);

    }
}
