/*
 * Declares one query that returns a list of Cuenta records for six filter arguments, including
 * ano_ini and ano_fin.
 */
using PlataformaOnline.Models;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace PlataformaOnline.Interfaces
{
    public interface ICuentaRepository
    {
        List<Cuenta> ObtenerCuenta(int cod_per, string fec_pro, int est_cta,int ano_ini,int ano_fin,string cod_tri);
    }
}
