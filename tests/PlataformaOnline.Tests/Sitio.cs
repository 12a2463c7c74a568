/*
 * Acts as the shared test client for the running site. Each Sitio keeps its own cookies, which
 * hold the session, and never follows redirects, so tests can read Location directly. It also
 * reaches the checkout service with separate clients to get tokens and switch approval, runs SQL
 * through psql against the shared database, and finds the repository root. All tests share one
 * site, one database and one approval switch, so the assembly attribute turns off parallel test
 * runs.
 */
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PlataformaOnline.Tests;

/// <summary>A browser's view of the started site (http://127.0.0.1:8080): one cookie container, no automatic redirects.</summary>
public class Sitio
{
    public const string Base = "http://127.0.0.1:8080";
    public const string Checkout = "http://localhost:8444";
    /// <summary>
    /// Read once at type load, so a run that crosses New Year's keeps the old year.
    /// </summary>
    public static readonly int Anio = DateTime.Today.Year;

    /// <summary>
    /// Redirects are not followed, so the Location header stays visible in Destino.
    /// </summary>
    readonly HttpClient http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = false });

    public record Respuesta(HttpStatusCode Estado, string Cuerpo, string Destino, string Tipo, byte[] Bytes)
    {
        /// <summary>
        /// Decoded so assertions can use accented text and quotes instead of HTML entities.
        /// </summary>
        public string Texto => WebUtility.HtmlDecode(Cuerpo);
    }

    public Respuesta Get(string ruta) => Leer(http.GetAsync(Base + ruta).Result);

    public Respuesta Post(string ruta, params (string, string)[] campos) =>
        Leer(http.PostAsync(Base + ruta, new FormUrlEncodedContent(campos.Select(c => new KeyValuePair<string, string>(c.Item1, c.Item2)))).Result);

    /// <summary>
    /// The body is read once as bytes and then kept both as UTF-8 text and raw bytes, so PDFs can
    /// be checked too; Destino and Tipo are null when their headers are absent.
    /// </summary>
    static Respuesta Leer(HttpResponseMessage r)
    {
        byte[] bytes = r.Content.ReadAsByteArrayAsync().Result;
        return new Respuesta(r.StatusCode, Encoding.UTF8.GetString(bytes), r.Headers.Location?.OriginalString, r.Content.Headers.ContentType?.MediaType, bytes);
    }

    /// <summary>
    /// A successful login must redirect to /Rentas, otherwise the calling test fails here.
    /// </summary>
    public static Sitio Con(string usuario, string clave)
    {
        var sitio = new Sitio();
        var r = sitio.Post("/Home/Login", ("USUARIO", usuario), ("PASSWORD", clave));
        Assert.Equal("/Rentas", r.Destino);
        return sitio;
    }

    /// <summary>
    /// Always posts; an empty or non-JSON body makes the parse throw.
    /// </summary>
    public JsonElement Json(string ruta, params (string, string)[] campos) => JsonDocument.Parse(Post(ruta, campos).Cuerpo).RootElement;

    /// <summary>
    /// Counts exact class attributes only, so class="item other" would not be counted.
    /// </summary>
    public static int Contar(string html, string clase) => Regex.Matches(html, "class=\"" + clase + "\"").Count;

    /// <summary>Does what the gateway's checkout script does on the page: asks for a transaction token with a card
    /// number, then posts the form to its action.</summary>
    public Respuesta PagarEnCheckout(string pagina, string accion)
    {
        // Returns an empty string when the attribute is missing, because a failed match's group
        // value is empty.
        string Dato(string nombre) => Regex.Match(pagina, "data-" + nombre + "=\"([^\"]*)\"").Groups[1].Value;
        // Uses a new client without the site's cookies, as the browser's script would talk to the
        // gateway.
        var token = new HttpClient().PostAsync(Checkout + "/token", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["sessionKey"] = Dato("sessiontoken"), ["merchantId"] = Dato("merchantid"), ["purchaseNumber"] = Dato("purchasenumber"),
            ["card"] = "4111111111111111"
        })).Result.Content.ReadAsStringAsync().Result;
        // The token is then posted with this Sitio's session cookie.
        return Post(accion, ("transactionToken", JsonDocument.Parse(token).RootElement.GetProperty("transactionToken").GetString()));
    }

    /// <summary>Pays through the checkout with the VisaNet stand-in set to approve, and sets it back to deny.</summary>
    public Respuesta PagarAprobado(string pagina, string accion)
    {
        // The finally block switches approval off again even when the payment throws.
        Aprobacion(true);
        try { return PagarEnCheckout(pagina, accion); }
        finally { Aprobacion(false); }
    }

    /// <summary>A test's own call that makes the VisaNet stand-in approve (or deny again).</summary>
    public static void Aprobacion(bool aprobar) =>
        new HttpClient().PostAsync(Checkout + "/control/aprobacion", new StringContent(aprobar ? "true" : "false")).Result.EnsureSuccessStatusCode();

    /// <summary>
    /// -tA prints bare, unaligned values with no headers, so the result is the plain value and ""
    /// when no row comes back; a nonzero exit fails the test.
    /// </summary>
    public static string Sql(string baseDatos, string sql)
    {
        var psi = new ProcessStartInfo("psql", new[] { "-h", "127.0.0.1", "-U", "plataforma", "-d", baseDatos, "-tAc", sql }) { RedirectStandardOutput = true };
        psi.Environment["PGPASSWORD"] = "plataforma";
        using var p = Process.Start(psi);
        string salida = p.StandardOutput.ReadToEnd().Trim();
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
        return salida;
    }

    /// <summary>
    /// Walks up from the test binaries until a directory contains scripts/start.
    /// </summary>
    public static string Raiz()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "scripts", "start"))) dir = dir.Parent;
        return dir.FullName;
    }
}
