/*
 * Flat record that pairs an entry's code, text, office, term and amount with a single requisite's
 * code, text and amount, each with its own int flag; TupaOficina carries just an office name.
 */
using System.Web;

namespace PlataformaOnline.Models
{
    public class Tupa
    {
        public int CODIGO_TUPA { get; set; }
        public string DESCRIPCION_TUPA { get; set; }
        public string OFICINA { get; set; }
        public int? PLAZO { get; set; }
        public decimal? MONTO_TUPA { get; set; }
        public int FLAG_TUPA { get; set; }
        public int? CODIGO_REQUISITO { get; set; }
        public string DESCRIPCION_REQUISITO { get; set; }
        public decimal? MONTO_REQUISITO { get; set; }
        public int FLAG_REQUISITO { get; set; }
    }

    /// <summary>
    /// Holds only one string, useful when a caller needs just the office name.
    /// </summary>
    public class TupaOficina
    {
        public string Oficina { get; set; }
    }
}
