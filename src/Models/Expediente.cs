/*
 * Holds one document-tracking record as a flat set of properties: document identity, sender,
 * subject, origin and destination, state, and the dates it moves through. There is no logic;
 * callers fill and read the fields.
 */
using System;
using System.Web;

namespace PlataformaOnline.Models
{
    public class Expediente
    {
        public int ID_DOCUMENTO { get; set; }
        public int ID_CORRELATIVO { get; set; }
        public string TIPO_DOCUMENTO { get; set; }
        public string ID_NRO_DOCUMENTO { get; set; }
        public string NRO_DOCUMENTO { get; set; }
        /// <summary>
        /// The dates are nullable DateTime values, so a stage that has not happened yet can be null
        /// instead of a placeholder date.
        /// </summary>
        public DateTime? FEC_ENVIO { get; set; }
        public int ID_REMITENTE { get; set; }
        public string REMITENTE { get; set; }
        public DateTime? FEC_RECEPCION { get; set; }
        public string ASUNTO { get; set; }
        public string EXPEDIENTE { get; set; }
        public int? ID_DESDE { get; set; }
        public string DESDE { get; set; }
        /// <summary>
        /// ID_HACIA and ID_ESTADO are strings while ID_DESDE is a nullable int, so the two endpoint
        /// IDs cannot be compared without converting one of them.
        /// </summary>
        public string ID_HACIA { get; set; }
        public string HACIA { get; set; }
        public string TIPO { get; set; }
        public string ID_ESTADO { get; set; }
        public string ESTADO { get; set; }
        public DateTime? FEC_DERIVACION { get; set; }
        public DateTime? FEC_RECIBIDO { get; set; }
        public DateTime? FEC_ARCHIVO { get; set; }
        public string DOCUMENTO_ADJUNTADO { get; set; }
        public int? ID_TRABAJADOR { get; set; }
        public string ID_ESTADO_ASIGNACION { get; set; }
        public string TRABAJADOR { get; set; }
        public string OBSERVACIONES_AL_ENVIAR { get; set; }
        public string OBSERVACIONES_AL_ARCHIVAR { get; set; }
        public string UBICACION_ARCHIVO { get; set; }
        /// <summary>
        /// Nullable int; null means no value was given and is distinct from 0.
        /// </summary>
        public int? AVANCES { get; set; }
    }
}
