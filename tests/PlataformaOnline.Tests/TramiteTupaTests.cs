/*
 * Checks the public case-file lookup and the procedures catalogue, none of which needs a login.
 * Case files are found by document type, year and number, and an unmatched lookup still renders
 * the page with an empty header. The catalogue filters by office name and by text in the
 * procedure.
 */
using System.Net;

namespace PlataformaOnline.Tests;

public class TramiteTupaTests
{
    [Fact]
    public void KnownCaseFile_ShowsItsSenderAndSteps()
    {
        // Case file 125 of type 1 for the current year comes from the seed.
        var r = new Sitio().Post("/Tramite/GetData", ("tipodoc", "1"), ("anio", Sitio.Anio.ToString()), ("expediente", "125"));
        Assert.Contains("Quispe Mamani, Rosa Elena", r.Texto);
        Assert.Contains("Solicitud de prescripción de deuda tributaria", r.Texto);
        // The case file has three steps.
        Assert.Equal(3, Sitio.Contar(r.Cuerpo, "paso"));
        Assert.Contains("<td>10/02/" + Sitio.Anio + " 10:00</td>", r.Texto); // derived
        Assert.Contains("<td>11/02/" + Sitio.Anio + " 08:45</td>", r.Texto); // received
        // Only one step is still pending.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(r.Cuerpo, "<td>Pendiente</td>"));
    }

    [Fact]
    public void UnknownCaseFile_ShowsTheEmptyHeader()
    {
        // The same number under type 2 matches nothing.
        var r = new Sitio().Post("/Tramite/GetData", ("tipodoc", "2"), ("anio", Sitio.Anio.ToString()), ("expediente", "125"));
        Assert.Equal(HttpStatusCode.OK, r.Estado);
        // The header row is still drawn, with an empty sender cell.
        Assert.Contains("<th>Remitente</th><td></td>", r.Cuerpo);
        Assert.Contains("No se encontró el trámite.", r.Texto);
        Assert.Equal(0, Sitio.Contar(r.Cuerpo, "paso"));
    }

    [Fact]
    public void Catalogue_FiltersByOfficeAndText()
    {
        var sitio = new Sitio();
        var todos = sitio.Get("/Tupa/Index");
        // With no filter, all five procedures are listed, and the office list offers each office
        // as an option.
        Assert.Equal(5, Sitio.Contar(todos.Cuerpo, "tupa"));
        Assert.Contains("<option value=\"GERENCIA DE RENTAS\"", todos.Texto);

        // In the query string, + stands for a space.
        var oficina = sitio.Get("/Tupa/Index?oficina=GERENCIA+DE+RENTAS").Texto;
        Assert.Equal(2, Sitio.Contar(oficina, "tupa"));
        Assert.DoesNotContain("<td>GERENCIA DE DESARROLLO URBANO</td>", oficina);

        // With the office set to a single space, only the text filter narrows the list, here to
        // two procedures.
        var texto = sitio.Get("/Tupa/Index?id=licencia&oficina=+").Texto;
        Assert.Equal(2, Sitio.Contar(texto, "tupa"));
    }

    [Fact]
    public void Ver_ListsTheProceduresRequirements()
    {
        // Procedure 3 lists three requirements.
        var r = new Sitio().Get("/Tupa/Ver?CODIGO_TUPA=3").Texto;
        Assert.Contains("<h1>Licencia de edificación - Modalidad A</h1>", r);
        Assert.Equal(3, Sitio.Contar(r, "requisito"));
        Assert.Contains("Copia literal de dominio", r);
    }
}
