/*
 * Declares the Tupa queries that TupaController uses: a search filtered by text and area, the
 * detail rows for a code, and the office list.
 */
using PlataformaOnline.Models;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace PlataformaOnline.Interfaces
{
    public interface ITupaRepository
    {
        List<Tupa> ConsultarTupa(string _tupa, string _area);
        List<Tupa> ConsultarTupaDetalle(int Codigo);

        List<TupaOficina> Oficinas();
    }
}
