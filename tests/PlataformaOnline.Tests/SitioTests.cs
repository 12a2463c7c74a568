/*
 * Checks the landing page, login and logout, and that taxpayer pages require a session. A session
 * counts as started only when a later request to /Rentas/Index is not redirected to /Home/Login.
 */
using System.Net;

namespace PlataformaOnline.Tests;

public class SitioTests
{
    [Fact]
    public void Landing_RendersThroughTheLayout()
    {
        var r = new Sitio().Get("/");
        Assert.Equal(HttpStatusCode.OK, r.Estado);
        // The layout's nav must wrap the landing content.
        Assert.Contains("<nav>", r.Cuerpo);
        Assert.Contains("<h1>Plataforma Online</h1>", r.Cuerpo);
        Assert.Contains("href=\"/Home/Login\"", r.Cuerpo);
    }

    [Fact]
    public void Login_WithEmptyFields_ShowsBothRequiredErrors_AndStartsNoSession()
    {
        var sitio = new Sitio();
        var r = sitio.Post("/Home/Login", ("USUARIO", ""), ("PASSWORD", ""));
        Assert.Equal(HttpStatusCode.OK, r.Estado);
        // Each validation message must be tied to its own field by data-valmsg-for.
        Assert.Matches("field-validation-error[^>]*data-valmsg-for=\"USUARIO\"[^>]*>[^<]*required", r.Texto);
        Assert.Matches("field-validation-error[^>]*data-valmsg-for=\"PASSWORD\"[^>]*>[^<]*required", r.Texto);
        // A failed login must not set a session cookie, so the protected page still redirects.
        Assert.Equal("/Home/Login", sitio.Get("/Rentas/Index").Destino);
    }

    [Fact]
    public void Login_WithSampleUser_LandsOnRentasWithTheTaxpayersName()
    {
        var sitio = Sitio.Con("rquispe", "clave123");
        // The landing page after login shows the taxpayer's full name.
        var r = sitio.Get("/Rentas");
        Assert.Equal(HttpStatusCode.OK, r.Estado);
        Assert.Contains("QUISPE MAMANI, ROSA ELENA", r.Texto);
    }

    [Fact]
    public void Login_WithWrongPassword_ShowsTheError_AndStartsNoSession()
    {
        var sitio = new Sitio();
        var r = sitio.Post("/Home/Login", ("USUARIO", "rquispe"), ("PASSWORD", "otra"));
        Assert.Equal(HttpStatusCode.OK, r.Estado);
        Assert.Contains("La información de inicio de sesión es incorrecta.", r.Texto);
        Assert.Equal("/Home/Login", sitio.Get("/Rentas/Index").Destino);
    }

    [Fact]
    public void Logout_EndsTheSession()
    {
        var sitio = Sitio.Con("rquispe", "clave123");
        Assert.Equal(HttpStatusCode.OK, sitio.Get("/Rentas/Index").Estado);
        // Logout itself redirects to login.
        Assert.Equal("/Home/Login", sitio.Get("/Home/Logout").Destino);
        // The old cookie no longer opens the protected page.
        Assert.Equal("/Home/Login", sitio.Get("/Rentas/Index").Destino);
    }

    [Theory]
    [InlineData("/Contenido/Index")]
    [InlineData("/Home/Home")]
    [InlineData("/Cuenta/Index")]
    [InlineData("/DJ/Index")]
    [InlineData("/Caja/Index")]
    [InlineData("/Reportes/Index")]
    [InlineData("/Pagos/Index")]
    public void PagesOfTheTaxpayer_SendAVisitorWithoutSessionToLogin(string pagina)
    {
        // A fresh Sitio carries no cookies, so every listed page must redirect.
        var r = new Sitio().Get(pagina);
        Assert.Equal(HttpStatusCode.Redirect, r.Estado);
        Assert.Equal("/Home/Login", r.Destino);
    }
}
