// Stand-in for Microsoft.Reporting.WebForms (the ReportViewer's LocalReport), which NuGet does not serve.
// It holds only the members that PlataformaOnline.Helpers.Global.GenerarPdf calls. Render("PDF") writes a
// plain PDF: the report's title (its first literal text box), then one line per data row with the fields
// that the .rdlc declares for that DataSet. It is not a report renderer: no layout, no expressions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.Reporting.WebForms
{
    public class ReportDataSource
    {
        public ReportDataSource(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public object Value { get; set; }
    }

    public class ReportDataSourceCollection : Collection<ReportDataSource>
    {
    }

    public class Warning
    {
    }

    public class LocalReport
    {
        private const int LineasPorPagina = 64;
        private const int CaracteresPorLinea = 110;

        public string ReportPath { get; set; }

        public ReportDataSourceCollection DataSources { get; } = new ReportDataSourceCollection();

        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding,
            out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            // Only PDF is rendered here and deviceInfo is ignored, while the ReportViewer's
            // LocalReport also renders Excel, Word and Image and reads page settings from
            // deviceInfo.
            if (!string.Equals(format, "PDF", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("Formato no soportado: " + format);
            }
            XDocument rdlc = XDocument.Load(ReportPath);
            var lineas = new List<string>();
            string titulo = rdlc.Descendants().Where(e => e.Name.LocalName == "Textbox")
                .SelectMany(t => t.Descendants().Where(e => e.Name.LocalName == "Value"))
                .Select(v => v.Value).FirstOrDefault(v => !v.StartsWith("="));
            lineas.Add(titulo ?? Path.GetFileNameWithoutExtension(ReportPath));
            lineas.Add("");
            foreach (ReportDataSource origen in DataSources)
            {
                var dataSet = rdlc.Descendants().FirstOrDefault(e => e.Name.LocalName == "DataSet" && (string)e.Attribute("Name") == origen.Name);
                if (dataSet == null)
                {
                    throw new InvalidOperationException("El reporte no declara el DataSet " + origen.Name);
                }
                var campos = dataSet.Descendants().Where(e => e.Name.LocalName == "DataField").Select(e => e.Value).ToList();
                foreach (object fila in (origen.Value as IEnumerable) ?? new object[0])
                {
                    string linea = "";
                    foreach (string campo in campos)
                    {
                        string valor = campo + ": " + Convert.ToString(fila.GetType().GetProperty(campo)?.GetValue(fila), CultureInfo.InvariantCulture);
                        if (linea.Length == 0)
                        {
                            linea = valor;
                        }
                        else if (linea.Length + 2 + valor.Length > CaracteresPorLinea)
                        {
                            lineas.Add(linea);
                            linea = "  " + valor;
                        }
                        else
                        {
                            linea += "  " + valor;
                        }
                    }
                    lineas.Add(linea);
                }
            }
            mimeType = "application/pdf";
            encoding = null;
            fileNameExtension = "pdf";
            streams = new string[0];
            // Warnings always come back empty here, whereas the ReportViewer fills this array with
            // the rendering warnings it collects.
            warnings = new Warning[0];
            return EscribirPdf(lineas);
        }

        private static byte[] EscribirPdf(List<string> lineas)
        {
            var paginas = new List<List<string>>();
            for (int i = 0; i < lineas.Count; i += LineasPorPagina)
            {
                paginas.Add(lineas.GetRange(i, Math.Min(LineasPorPagina, lineas.Count - i)));
            }
            var objetos = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", paginas.Select((p, i) => (4 + 2 * i) + " 0 R")) + "] /Count " + paginas.Count + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>"
            };
            foreach (var pagina in paginas)
            {
                var contenido = new StringBuilder("BT /F1 8 Tf 10 TL 30 810 Td\n");
                foreach (string linea in pagina)
                {
                    contenido.Append('(').Append(linea.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '\n");
                }
                contenido.Append("ET");
                objetos.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (objetos.Count + 2) + " 0 R >>");
                objetos.Add("<< /Length " + contenido.Length + " >>\nstream\n" + contenido + "\nendstream");
            }
            var pdf = new StringBuilder("%PDF-1.4\n");
            var posiciones = new List<int>();
            for (int i = 0; i < objetos.Count; i++)
            {
                posiciones.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objetos[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objetos.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int posicion in posiciones)
            {
                pdf.Append(posicion.ToString("D10")).Append(" 00000 n \n");
            }
            pdf.Append("trailer\n<< /Size ").Append(objetos.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return pdf.ToString().Select(c => c < 256 ? (byte)c : (byte)'?').ToArray();
        }
    }
}
