/*
 * Checks the taxpayer's payment reports. Only online payments are listed, a receipt shows its
 * lines and total, and receipts that are unknown or belong to someone else answer 404.
 */
using System.Net;

namespace PlataformaOnline.Tests;

public class ReportesTests
{
    [Fact]
    public void Index_ListsOnlyTheOnlinePayments()
    {
        var r = Sitio.Con("rquispe", "clave123").Get("/Reportes/Index").Texto;
        // Payment 1 is an online payment of this taxpayer.
        Assert.Contains("Recibo?idPago=1\"", r);
        Assert.DoesNotContain("Recibo?idPago=2\"", r); // paid at a counter cashier
        Assert.DoesNotContain("Serenazgo", r);
    }

    [Fact]
    public void Recibo_ShowsThePaymentsLinesAndTotal()
    {
        var r = Sitio.Con("rquispe", "clave123").Get("/Reportes/Recibo?idPago=1").Texto;
        Assert.Contains("<h1>Recibo N° 0000001</h1>", r);
        // Payment 1 holds four lines totaling 593.50.
        Assert.Equal(4, Sitio.Contar(r, "linea"));
        Assert.Contains("<th class=\"total\">593.50</th>", r);
    }

    [Fact]
    public void Recibo_OfAnUnknownPaymentOrAnotherTaxpayers_IsNotFound()
    {
        Assert.Equal(HttpStatusCode.NotFound, Sitio.Con("rquispe", "clave123").Get("/Reportes/Recibo?idPago=999999").Estado);
        // The same receipt is hidden from another taxpayer's session.
        Assert.Equal(HttpStatusCode.NotFound, Sitio.Con("andina", "andina2026").Get("/Reportes/Recibo?idPago=1").Estado);
    }
}
