using PlataformaOnline.Models;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace PlataformaOnline.Interfaces
{
    /// <summary>
    /// Data access for procedures and the offices that filter them.
    /// </summary>
    public interface ITupaRepository
    {
        List<Tupa> ConsultarTupa(string m, string o);
        List<Tupa> ConsultarTupaDetalle(int m);

        List<TupaOficina> Oficinas();
    }
}
