/*
 * Checks the sworn-declaration pages and the summary-sheet PDF for a logged-in taxpayer. Only the
 * taxpayer's newest sheet is listed and printable, and an older sheet or a missing one sends the
 * browser back to /DJ. One test reassigns a sheet in the database and restores it in a finally
 * block, so the seed stays the same for later tests.
 */
using System.Net;
using System.Text;

namespace PlataformaOnline.Tests;

public class DJTests
{
    [Fact]
    public void Index_ShowsTheNewestSheetsProperties()
    {
        var r = Sitio.Con("rquispe", "clave123").Get("/DJ/Index");
        Assert.Equal(HttpStatusCode.OK, r.Estado);
        // The newest sheet holds two properties.
        Assert.Equal(2, Sitio.Contar(r.Cuerpo, "predio"));
        Assert.Contains("Jr. Ayacucho 88 - Cochera", r.Texto);
        // The index links to the newest sheet's summary, number 3002.
        Assert.Contains("href=\"/DJ/HR/3002\"", r.Cuerpo);
    }

    /// <summary>
    /// Both routes must serve the same PDF for the newest sheet.
    /// </summary>
    [Theory]
    [InlineData("/DJ/HR/3002")]
    [InlineData("/Tramite/HR/3002")]
    public void SummarySheet_OfTheNewestSheet_IsAPdfHoldingItsProperties(string ruta)
    {
        var r = Sitio.Con("rquispe", "clave123").Get(ruta);
        Assert.Equal("application/pdf", r.Tipo);
        // Latin1 maps each byte to one character, so the PDF text can be searched without decoding
        // errors.
        string texto = Encoding.Latin1.GetString(r.Bytes);
        Assert.Contains("DIRECCIONDELPREDIO: Av. Los Próceres 123", texto);
        Assert.Contains("DIRECCIONDELPREDIO: Jr. Ayacucho 88 - Cochera", texto);
    }

    [Fact]
    public void SummarySheet_OfAnOlderSheet_GoesBackToIndex()
    {
        // Sheet 3001 is older than 3002, so it is not served.
        var r = Sitio.Con("rquispe", "clave123").Get("/DJ/HR/3001");
        Assert.Equal(HttpStatusCode.Redirect, r.Estado);
        Assert.Equal("/DJ", r.Destino);
    }

    [Fact]
    public void ATaxpayerWithoutSheets_SeesNone_AndGetsNoSummarySheet()
    {
        var sitio = Sitio.Con("jhuaman", "coactivo1");
        // Moving sheet 3004 to another person leaves this taxpayer with no sheets; the finally
        // block moves it back.
        Sitio.Sql("gesmun", "update hoja_resumen set pers_p_incodper = 1001 where hore_p_incodhoj = 3004");
        try
        {
            var r = sitio.Get("/DJ/Index");
            Assert.Equal(HttpStatusCode.OK, r.Estado);
            Assert.Contains("No tiene declaraciones juradas registradas.", r.Texto);
            Assert.Equal("/DJ", sitio.Get("/DJ/HR/3004").Destino);
            Assert.Equal("/DJ", sitio.Get("/Tramite/HR/3004").Destino);
        }
        finally { Sitio.Sql("gesmun", "update hoja_resumen set pers_p_incodper = 1003 where hore_p_incodhoj = 3004"); }
    }
}
