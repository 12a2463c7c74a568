/*
 * Drives card payments end to end: it fills a basket, gets a token from the checkout service,
 * posts it to the site, and then checks the receipt and the database. Approval is switched on only
 * inside PagarAprobado, so any other call is denied. Some tests break the database on purpose,
 * renaming a function or moving the cash-box date, and undo it in a finally block.
 */
using System.Net;
using System.Text.Json;

namespace PlataformaOnline.Tests;

public class PagoTests
{
    /// <summary>The newest unpaid predial account of the sample taxpayer, in a fresh basket; returns the basket page.</summary>
    static string CestaConPredial(Sitio sitio, out string codigo)
    {
        // Last takes the newest unpaid predial row, which must not have been paid by an earlier
        // test.
        var cuenta = sitio.Json("/Caja/GetPredial", ("tributos", "1")).EnumerateArray().Last();
        codigo = cuenta.GetProperty("CUENTA_T_CODIGO").GetString();
        string datos = JsonSerializer.Serialize(new[] { new { CodigoCuenta = codigo, Accion = "Cuenta" } });
        Assert.Contains("Agregado correctamente", sitio.Post("/Caja/Agregar", ("datos", datos)).Cuerpo);
        return sitio.Get("/Caja/Caja").Cuerpo;
    }

    /// <summary>
    /// An account counts as pending while GetPredial still lists its code.
    /// </summary>
    static bool Pendiente(Sitio sitio, string codigo) =>
        sitio.Json("/Caja/GetPredial", ("tributos", "1")).EnumerateArray().Any(c => c.GetProperty("CUENTA_T_CODIGO").GetString() == codigo);

    [Fact]
    public void PayingAccounts_WithApproval_ShowsTheReceipt_AndSettlesThem()
    {
        var sitio = Sitio.Con("rquispe", "clave123");
        string pagina = CestaConPredial(sitio, out string codigo);
        var r = sitio.PagarAprobado(pagina, "/Caja/Pagar");

        Assert.Contains("<h1>Pago realizado</h1>", r.Texto);
        // The receipt shows the masked form of the card that PagarEnCheckout sends.
        Assert.Contains("411111******1111", r.Texto);
        // One receipt line for the one account in the basket.
        Assert.Equal(1, Sitio.Contar(r.Cuerpo, "linea"));
        Assert.Contains("<td>Impuesto Predial</td>", r.Texto);
        Assert.False(Pendiente(sitio, codigo));
        Assert.Contains("Su cesta está vacía.", sitio.Get("/Caja/Caja").Texto);
        // The newest payment row for this taxpayer and cash user is looked up so its receipt link
        // can be found in the reports list.
        string numero = Sitio.Sql("gesmun", "select max(pago_n_codigo) from pago where contri_n_consis = 1001 and cajusu_n_codigo = 99");
        Assert.Contains("Recibo?idPago=" + numero + "\"", sitio.Get("/Reportes/Index").Cuerpo);
    }

    [Fact]
    public void PayingAfterTheBasketChanged_RecordsOnlyWhatThePaymentPageCharged()
    {
        var sitio = Sitio.Con("rquispe", "clave123");
        // The payment page is captured before the basket changes.
        string pagina = CestaConPredial(sitio, out string codigo);
        // Row 0 is the oldest unpaid predial, unlike the last row already in the basket.
        string otra = sitio.Json("/Caja/GetPredial", ("tributos", "1"))[0].GetProperty("CUENTA_T_CODIGO").GetString();
        sitio.Post("/Caja/Agregar", ("datos", JsonSerializer.Serialize(new[] { new { CodigoCuenta = otra, Accion = "Cuenta" } })));
        var r = sitio.PagarAprobado(pagina, "/Caja/Pagar");

        // Only what the captured page charged is recorded, even though the basket now holds two
        // accounts.
        Assert.Equal(1, Sitio.Contar(r.Cuerpo, "linea"));
        Assert.False(Pendiente(sitio, codigo));
        Assert.True(Pendiente(sitio, otra));
    }

    [Fact]
    public void AFailureAfterTheCardWasAuthorized_SaysSo()
    {
        var sitio = Sitio.Con("rquispe", "clave123");
        string pagina = CestaConPredial(sitio, out string codigo);
        // Renaming the receipt function makes the step after authorization fail; the finally block
        // restores its name even if the payment throws.
        Sitio.Sql("gesmun", "alter function proc_rpt_pago_caja(integer) rename to proc_rpt_pago_caja_fuera");
        Sitio.Respuesta r;
        try { r = sitio.PagarAprobado(pagina, "/Caja/Pagar"); }
        finally { Sitio.Sql("gesmun", "alter function proc_rpt_pago_caja_fuera(integer) rename to proc_rpt_pago_caja"); }

        Assert.Equal(HttpStatusCode.OK, r.Estado);
        // The page still answers 200 and tells the taxpayer the card was charged.
        Assert.Contains("Su pago con tarjeta fue autorizado, pero ocurrió un error", r.Texto);
    }

    [Fact]
    public void PayingAFee_WithApproval_ShowsTheFeeReceipt()
    {
        var sitio = Sitio.Con("andina", "andina2026");
        // Adds fee 203 directly by code, without searching for it first.
        sitio.Post("/Caja/Agregar", ("datos", "[{\"CodigoCuenta\":\"203\",\"Accion\":\"Tasa\"}]"));
        string pagina = sitio.Get("/Caja/Caja").Cuerpo;
        var r = sitio.PagarAprobado(pagina, "/Caja/Pagar");

        Assert.Contains("<h1>Pago de tasas realizado</h1>", r.Texto);
        Assert.Contains("<td>Duplicado de Recibo de Pago</td>", r.Texto);
        // The fee receipt total is the fee's 5.00.
        Assert.Contains("<th class=\"total\">5.00</th>", r.Texto);
    }

    [Fact]
    public void PayingWithoutApproval_ShowsTheDenial_AndChangesNothing()
    {
        var sitio = Sitio.Con("rquispe", "clave123");
        string pagina = CestaConPredial(sitio, out string codigo);
        // The payment count is taken before paying, to prove afterwards that nothing was inserted.
        string pagos = Sitio.Sql("gesmun", "select count(*) from pago");
        // Without PagarAprobado the checkout service answers with a denial.
        var r = sitio.PagarEnCheckout(pagina, "/Caja/Pagar");

        Assert.Contains("<h1>Pago denegado</h1>", r.Texto);
        Assert.Contains("Operación denegada por el emisor de la tarjeta", r.Texto);
        Assert.True(Pendiente(sitio, codigo));
        Assert.Equal(pagos, Sitio.Sql("gesmun", "select count(*) from pago"));
        // The denied account is still in the basket.
        Assert.Equal(1, Sitio.Contar(sitio.Get("/Caja/Caja").Cuerpo, "item"));
    }

    [Fact]
    public void PayingWithNoCashBoxOpenToday_ShowsPagoErrorCaja()
    {
        var sitio = Sitio.Con("rquispe", "clave123");
        string pagina = CestaConPredial(sitio, out string codigo);
        // Moving this cash box's opening to yesterday leaves no box open today; the finally block
        // sets it back to today.
        Sitio.Sql("gesmun", "update caja_apertura set caapci_t_fecape = current_date - 1 where cajusu_n_codigo = 99");
        Sitio.Respuesta r;
        try { r = sitio.PagarAprobado(pagina, "/Caja/Pagar"); }
        finally { Sitio.Sql("gesmun", "update caja_apertura set caapci_t_fecape = current_date where cajusu_n_codigo = 99"); }

        Assert.Contains("<h1>Pago no registrado</h1>", r.Texto);
        Assert.True(Pendiente(sitio, codigo));
    }

    [Fact]
    public void PaymentButtonPage_ReturnsTheGatewaysAnswer()
    {
        var sitio = Sitio.Con("rquispe", "clave123");
        var pagina = sitio.Get("/Pagos/Index");
        // The amount is read from the button page's data attribute.
        Assert.Contains("data-amount=\"99.45\"", pagina.Cuerpo);
        var r = sitio.PagarEnCheckout(pagina.Cuerpo, "/Pagos/Respuesta");
        // The body is a JSON string that itself holds JSON, so it is decoded twice.
        string respuesta = JsonSerializer.Deserialize<string>(r.Cuerpo);
        Assert.Equal("Operación denegada por el emisor de la tarjeta",
            JsonDocument.Parse(respuesta).RootElement.GetProperty("data").GetProperty("ACTION_DESCRIPTION").GetString());
    }
}
