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
        Assert.Equal(2, Sitio.Contar(r.Cuerpo, "predio"));
        Assert.Contains("Jr. Ayacucho 88 - Cochera", r.Texto);
        Assert.Contains("href=\"/DJ/HR/3002\"", r.Cuerpo);
    }

    [Theory]
    [InlineData("/DJ/HR/3002")]
    [InlineData("/Tramite/HR/3002")]
    public void SummarySheet_OfTheNewestSheet_IsAPdfHoldingItsProperties(string ruta)
    {
        var r = Sitio.Con("rquispe", "clave123").Get(ruta);
        Assert.Equal("application/pdf", r.Tipo);
        string texto = Encoding.Latin1.GetString(r.Bytes);
        Assert.Contains("DIRECCIONDELPREDIO: Av. Los Próceres 123", texto);
        Assert.Contains("DIRECCIONDELPREDIO: Jr. Ayacucho 88 - Cochera", texto);
    }

    [Fact]
    public void SummarySheet_OfAnOlderSheet_GoesBackToIndex()
    {
        var r = Sitio.Con("rquispe", "clave123").Get("/DJ/HR/3001");
        Assert.Equal(HttpStatusCode.Redirect, r.Estado);
        Assert.Equal("/DJ", r.Destino);
    }
}
