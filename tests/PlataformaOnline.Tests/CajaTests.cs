/*
 * Checks the cash-box endpoints from a logged-in taxpayer's session. It covers the predial and
 * arbitrios debt lists with their discounts, the early-payment offer, fee search, adding and
 * removing basket items, and a taxpayer who gets no debts. Each test logs in through Sitio.Con,
 * posts form fields, and reads JSON answers as arrays of rows whose amounts are checked against
 * each other. Expected counts and amounts rest on the seeded database and on the current year
 * taken from Sitio.Anio.
 */
using System.Text.Json;

namespace PlataformaOnline.Tests;

public class CajaTests
{
    /// <summary>
    /// Taken once from Sitio so the year windows below move with the calendar.
    /// </summary>
    static readonly int Anio = Sitio.Anio;

    [Fact]
    public void Debts_AreTheUnpaidAccountsWithTheAmnestyDiscount()
    {
        var sitio = Sitio.Con("rquispe", "clave123");
        var predial = sitio.Json("/Caja/GetPredial", ("tributos", "1")).EnumerateArray().ToList();
        Assert.NotEmpty(predial);
        Assert.All(predial, c =>
        {
            Assert.Equal(1, c.GetProperty("TRIMUN_N_CODIGO").GetInt32());
            // Only the current year and the two before it are expected as unpaid predial.
            Assert.InRange(c.GetProperty("ANOFIS_N_CODIGO").GetInt32(), Anio - 2, Anio);
            // Amnistia = 1: interest and readjustment are waived.
            Assert.Equal(c.GetProperty("CUENTA_INTERES").GetDecimal(), c.GetProperty("TOTAL_DESCUENTO").GetDecimal());
            // Every row must keep total minus discount equal to the amount to pay.
            Assert.Equal(c.GetProperty("CUENTA_TOTAL").GetDecimal() - c.GetProperty("TOTAL_DESCUENTO").GetDecimal(), c.GetProperty("TOTAL_PAGAR").GetDecimal());
        });
        // At least one row must actually carry a discount, so the equalities above are not met
        // only by zeros.
        Assert.Contains(predial, c => c.GetProperty("TOTAL_DESCUENTO").GetDecimal() > 0);

        var arbitrios = sitio.Json("/Caja/GetArbitrios", ("tributos", "2")).EnumerateArray().ToList();
        Assert.Equal(8, arbitrios.Count); // two unpaid years x four periods, three tributes each
        // Each arbitrio row groups three account codes, comma-separated, into one payable line.
        Assert.All(arbitrios, a => Assert.Equal(3, a.GetProperty("CUENTA_T_CODIGO").GetString().Split(',').Length));
        var primero = arbitrios.First(a => a.GetProperty("ANOFIS_N_CODIGO").GetInt32() == Anio - 1);
        // Worked example: 31 + 21 + 26 = 78.00 of principal, and 78.00 + 1.56 + 3.90 = 83.46.
        Assert.Equal(83.46m, primero.GetProperty("CUENTA_TOTAL").GetDecimal()); // 31 + 21 + 26, readjustment 1.56, interest 3.90
        // With interest and readjustment waived, 83.46 - 5.46 leaves exactly the 78.00 principal.
        Assert.Equal(78.00m, primero.GetProperty("TOTAL_PAGAR").GetDecimal());
    }

    [Fact]
    public void EarlyPayment_IsOfferedOnlyToTheQualifyingTaxpayer()
    {
        // The early-payment block must be absent from this taxpayer's page and present on the next
        // one.
        Assert.DoesNotContain("id=\"prontopago\"", Sitio.Con("rquispe", "clave123").Get("/Caja/Index").Cuerpo);

        var andina = Sitio.Con("andina", "andina2026");
        Assert.Contains("id=\"prontopago\"", andina.Get("/Caja/Index").Cuerpo);
        // A single row is offered, for the current year only.
        var pronto = Assert.Single(andina.Json("/Caja/GetArbitriosProntoPago", ("tributos", "2")).EnumerateArray());
        Assert.Equal(Anio, pronto.GetProperty("ANOFIS_N_CODIGO").GetInt32());
        // Twelve codes is four periods times three tributes.
        Assert.Equal(12, pronto.GetProperty("CUENTA_T_CODIGO").GetString().Split(',').Length);
        // Ten percent of a year of the three tributes: 4 × 148 × 0.10 = 59.20.
        Assert.Equal(4 * (62 + 41 + 45) * 0.10m, pronto.GetProperty("TOTAL_DESCUENTO").GetDecimal());
    }

    [Fact]
    public void Fees_AreFoundByPartOfTheirDescription()
    {
        var sitio = Sitio.Con("rquispe", "clave123");
        var tasa = Assert.Single(sitio.Json("/Caja/GetTasa", ("Tasa", "NUMERACIÓN")).EnumerateArray());
        Assert.Equal(202, tasa.GetProperty("TASA_N_CODIGO").GetInt32());
        Assert.Equal(32.00m, tasa.GetProperty("TASA_D_VALTAS").GetDecimal());
        // A match on an inactive fee must give an empty array, not an error.
        Assert.Empty(sitio.Json("/Caja/GetTasa", ("Tasa", "posesión")).EnumerateArray()); // inactive
        // An empty description matches every listed fee, four in the seed.
        Assert.Equal(4, sitio.Json("/Caja/GetTasa", ("Tasa", "")).GetArrayLength());
    }

    [Fact]
    public void Basket_TakesAccounts_RefusesAnotherKind_AndRemovesThem()
    {
        var sitio = Sitio.Con("rquispe", "clave123");
        // The first arbitrio row is used, and its comma-joined codes are sent as one basket entry.
        var arbitrio = sitio.Json("/Caja/GetArbitrios", ("tributos", "2"))[0];
        string codigos = arbitrio.GetProperty("CUENTA_T_CODIGO").GetString();
        string datos = JsonSerializer.Serialize(new[] { new { CodigoCuenta = codigos, Accion = "Arbitrio" } });

        Assert.Contains("Agregado correctamente", sitio.Post("/Caja/Agregar", ("datos", datos)).Cuerpo);
        // With arbitrios already in the basket, adding a fee must be refused.
        Assert.Contains("No es posible agregar un tipo de cuenta diferente",
            sitio.Post("/Caja/Agregar", ("datos", "[{\"CodigoCuenta\":\"201\",\"Accion\":\"Tasa\"}]")).Cuerpo);
        Assert.Contains("ya no está pendiente", // account 1, the predial of 2022, was paid
            sitio.Post("/Caja/Agregar", ("datos", "[{\"CodigoCuenta\":\"1\",\"Accion\":\"Arbitrio\"}]")).Cuerpo);

        var caja = sitio.Get("/Caja/Caja").Texto;
        Assert.Equal(1, Sitio.Contar(caja, "item"));
        // Formatted with N2 in the invariant culture so the expected total reads like the page,
        // for example 78.00.
        Assert.Contains("<th class=\"total\">" + arbitrio.GetProperty("TOTAL_PAGAR").GetDecimal().ToString("N2", System.Globalization.CultureInfo.InvariantCulture) + "</th>", caja);
        // The basket page must carry the session token that the checkout script needs.
        Assert.Contains("data-sessiontoken=\"", caja);

        // The same payload that added the codes removes them.
        Assert.Contains("Registros eliminados correctamente", sitio.Post("/Caja/Eliminar", ("datos", datos)).Cuerpo);
        Assert.Contains("Su cesta está vacía.", sitio.Get("/Caja/Caja").Texto);
    }

    [Fact]
    public void CoactiveTaxpayer_GetsNoDebts()
    {
        var sitio = Sitio.Con("jhuaman", "coactivo1");
        // Post is used instead of Json because the body is empty and could not be parsed.
        Assert.Equal("", sitio.Post("/Caja/GetPredial", ("tributos", "1")).Cuerpo);
        Assert.Equal("", sitio.Post("/Caja/GetArbitrios", ("tributos", "2")).Cuerpo);
    }
}
