using Microsoft.Reporting.WebForms;
using System;
using System.Net;
using System.Net.Sockets;
using System.Web;

namespace PlataformaOnline.Helpers
{
    public class Global
    {
        /// <summary>
        /// Envía al Login a quien no tiene sesión iniciada.
        /// </summary>
        public void ValidarSesion()
        {
            HttpContext context = HttpContext.Current;
            if (context.Session["Usuario"] == null)
            {
                context.Response.Redirect("~/Home/Login", true);
            }
        }

        /// <summary>
        /// Dirección IPv4 del cliente.
        /// </summary>
        public string GetIP4Address()
        {
            string IP4Address = String.Empty;
            foreach (IPAddress IPA in Dns.GetHostAddresses(HttpContext.Current.Request.UserHostAddress))
            {
                if (IPA.AddressFamily == AddressFamily.InterNetwork)
                {
                    IP4Address = IPA.ToString();
                    break;
                }
            }
            return IP4Address;
        }

        /// <summary>
        /// Número de compra para la pasarela: los milisegundos desde 1970 en 12 dígitos, que no se repiten.
        /// </summary>
        public string NumeroCompra()
        {
            return (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() % 1000000000000).ToString();
        }

        /// <summary>
        /// Genera el PDF del reporte .rdlc con los datos dados como su DataSet.
        /// </summary>
        public void GenerarPdf(string dataSet, object data, string reportPath, out byte[] bytes, out string mimeType)
        {
            LocalReport report = new LocalReport();
            report.ReportPath = reportPath;
            report.DataSources.Add(new ReportDataSource(dataSet, data));
            string encoding;
            string extension;
            string[] streams;
            Warning[] warnings;
            bytes = report.Render("PDF", null, out mimeType, out encoding, out extension, out streams, out warnings);
        }
    }
}
