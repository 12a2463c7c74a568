/*
 * Declares one query that returns the HojaResu records for an integer cod_per.
 */
using PlataformaOnline.Models;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace PlataformaOnline.Interfaces
{
    public interface IDJRepository
    {
        List<HojaResu> ObtenerHojaResu(int cod_per);
    }
}
