/*
 * Rate record whose key is marked with the Key attribute; every field, value and active flag
 * included, is nullable, so null stands for missing data.
 */
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace PlataformaOnline.Models
{
    public class Tasa
    {
        [Key]
        public int? TASA_N_CODIGO { get; set; }
        public int? ANOFIS_N_CODIGO { get; set; }
        public int? PROCES_N_CODIGO { get; set; }
        public int? CLAPRE_N_CODIGO { get; set; }
        public string TASA_T_DESTAS { get; set; }
        public decimal? TASA_D_VALTAS { get; set; }
        public int? TASA_F_ACTIVO { get; set; }
    }
}
