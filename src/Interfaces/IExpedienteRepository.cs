/*
 * Declares one query that returns the Expediente records matching a string number, a year string
 * and an integer type.
 */
using PlataformaOnline.Models;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace PlataformaOnline.Interfaces
{
    public interface IExpedienteRepository
    {
        List<Expediente> ConsultarExpediente(string _expediente, string _año, int _tipo);
    }
}
