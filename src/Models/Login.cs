/*
 * Login form model: the two annotated credential fields are required, the second is rendered as a
 * password input, and the display names set the labels used for them.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace PlataformaOnline.Models
{
    public class Login
    {
        [Required]
        [Display(Name = "Usuario")]
        public string USUARIO { get; set; }

        [Required]
        [DataType(DataType.Password)]
        [Display(Name = "Contraseña")]
        public string PASSWORD { get; set; }

        /// <summary>
        /// These three Int32 fields have no validation attributes, so model validation ignores them
        /// and they read as 0 when they are not posted.
        /// </summary>
        public Int32 NOMBRE { get; set; }
        public Int32 DOCUMENTO { get; set; }
        public Int32 EMAIL { get; set; }

    }
}
