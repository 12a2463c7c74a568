using System.Text;
using System.Text.RegularExpressions;

namespace PlataformaOnline.Tests;

public class CuentaTests
{
    static readonly int Anio = Sitio.Anio;

    [Fact]
    public void Statement_ListsTheAccountsThatTheFiltersSelect()
    {
        var sitio = Sitio.Con("rquispe", "clave123");
        // Pending arbitrios of the last two years: 3 tributes x 4 periods x 2 years, one group.
        var r = sitio.Post("/Cuenta/GetData", ("anioIni", (Anio - 1).ToString()), ("anioFin", Anio.ToString()), ("tributos", "2"), ("estado", "1"));
        Assert.Equal(24, Sitio.Contar(r.Cuerpo, "cuenta"));
        Assert.Contains("<h3>ARBITRIOS MUNICIPALES</h3>", r.Texto);
        Assert.DoesNotContain("IMPUESTO PREDIAL", r.Texto);
        Assert.DoesNotContain("PAGADO", r.Texto);
        Assert.DoesNotContain("<td>" + (Anio - 2) + "</td>", r.Texto);

        // Paid predial from four to two years ago: only the two oldest years were paid.
        r = sitio.Post("/Cuenta/GetData", ("anioIni", (Anio - 4).ToString()), ("anioFin", (Anio - 2).ToString()), ("tributos", "1"), ("estado", "2"));
        Assert.Equal(8, Sitio.Contar(r.Cuerpo, "cuenta"));
        Assert.Contains("<h3>IMPUESTO PREDIAL</h3>", r.Texto);
        Assert.DoesNotContain("PENDIENTE", r.Texto);

        // Years left empty: from 1990 to this year, all five years of predial.
        r = sitio.Post("/Cuenta/GetData", ("anioIni", ""), ("anioFin", ""), ("tributos", "1"), ("estado", "0"));
        Assert.Equal(20, Sitio.Contar(r.Cuerpo, "cuenta"));
        Assert.Contains("<h3>IMPUESTO PREDIAL</h3>", r.Texto);
        // The amounts of an account as it holds them: predial of two years ago, first period.
        Assert.Matches(@"<td>130\.00</td>\s*<td>8\.50</td>\s*<td>15\.60</td>\s*<td>154\.10</td>", r.Cuerpo);
    }

    [Fact]
    public void StatementPdf_HoldsTheAccountsOfTheLastQuery()
    {
        var sitio = Sitio.Con("rquispe", "clave123");
        var r = sitio.Post("/Cuenta/GetData", ("anioIni", (Anio - 1).ToString()), ("anioFin", Anio.ToString()), ("tributos", "2"), ("estado", "1"));
        var codigos = Regex.Matches(r.Cuerpo, "<tr class=\"cuenta\">\\s*<td>(\\d+)</td>").Select(m => m.Groups[1].Value).ToList();
        Assert.Equal(24, codigos.Count);

        var pdf = sitio.Get("/Cuenta/PDF");
        Assert.Equal("application/pdf", pdf.Tipo);
        string texto = Encoding.Latin1.GetString(pdf.Bytes);
        Assert.StartsWith("%PDF", texto);
        Assert.Contains("ESTADO DE CUENTA CORRIENTE", texto);
        Assert.Equal(24, Regex.Matches(texto, "CUENTA_N_CODIGO: ").Count);
        Assert.All(codigos, c => Assert.Matches("CUENTA_N_CODIGO: " + c + "\\D", texto));
        Assert.DoesNotContain("Impuesto Predial", texto);
    }
}
