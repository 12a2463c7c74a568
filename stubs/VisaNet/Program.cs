// VisaNet stand-in for PlataformaOnline. It is not the payment gateway and moves no money: it answers the
// calls that CajaController and PagosController make (security token, session token, authorization) over HTTPS
// on localhost:8443, and serves a checkout script on http://localhost:8444 that asks for a card number and posts
// the page's form with a transaction token. As a billing stand-in it DENIES every authorization unless a test
// has called POST http://localhost:8444/control/aprobacion with body "true" (and "false" sets it back); no
// start option or setting turns approval on.
// Usage: VisaNet <Web.config of the site> <certificate.pem> <key.pem>
using System.Collections.Concurrent;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;
using System.Xml.Linq;

var ajustes = XDocument.Load(args[0]).Descendants("appSettings").Elements("add")
    .ToDictionary(e => (string)e.Attribute("key"), e => (string)e.Attribute("value"));
string credencial = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(ajustes["user"] + ":" + ajustes["password"]));
var certificado = X509Certificate2.CreateFromPemFile(args[1], args[2]);

var accesos = new ConcurrentDictionary<string, bool>();
var sesiones = new ConcurrentDictionary<string, (string comercio, decimal monto)>();
var transacciones = new ConcurrentDictionary<string, (string sesion, string tarjeta)>();
bool aprobar = false;
var json = new System.Text.Json.JsonSerializerOptions();

var builder = WebApplication.CreateBuilder();
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(k =>
{
    k.ListenLocalhost(8443, l => l.UseHttps(certificado));
    k.ListenLocalhost(8444);
});
var app = builder.Build();

string Nuevo() => Guid.NewGuid().ToString("N");
bool Autorizado(HttpRequest r) => accesos.ContainsKey(r.Headers.Authorization.ToString());
IResult Denegar(string motivo) => Results.Json(new { data = new { ACTION_DESCRIPTION = motivo } }, json, statusCode: 400);

app.MapGet("/api.security/v1/security", (HttpRequest r) =>
{
    if (r.Headers.Authorization.ToString() != credencial) return Results.Unauthorized();
    string token = Nuevo();
    accesos[token] = true;
    return Results.Text(token);
});

app.MapPost("/api.ecommerce/v2/ecommerce/token/session/{comercio}", async (string comercio, HttpRequest r) =>
{
    if (!Autorizado(r)) return Results.Unauthorized();
    var cuerpo = JsonNode.Parse(await new StreamReader(r.Body).ReadToEndAsync());
    string sesion = Nuevo();
    sesiones[sesion] = (comercio, (decimal)cuerpo["amount"]);
    return Results.Json(new { sessionKey = sesion, expirationTime = DateTimeOffset.UtcNow.AddMinutes(20).ToUnixTimeMilliseconds() }, json);
});

app.MapPost("/api.authorization/v3/authorization/ecommerce/{comercio}", async (string comercio, HttpRequest r) =>
{
    if (!Autorizado(r)) return Results.Unauthorized();
    var orden = JsonNode.Parse(await new StreamReader(r.Body).ReadToEndAsync())["order"];
    decimal monto = (decimal)orden["amount"];
    if (!transacciones.TryGetValue((string)orden["tokenId"] ?? "", out var transaccion)) return Denegar("Token de transacción no válido");
    var sesion = sesiones[transaccion.sesion];
    if (sesion.comercio != comercio) return Denegar("El token no pertenece a este comercio");
    if (sesion.monto != monto) return Denegar("El importe no coincide con el de la sesión");
    if (!aprobar) return Denegar("Operación denegada por el emisor de la tarjeta");
    string tarjeta = transaccion.tarjeta;
    string marca = tarjeta.StartsWith("4") ? "visa" : tarjeta.StartsWith("5") ? "mastercard"
        : tarjeta.StartsWith("36") ? "dinersclub" : tarjeta.StartsWith("3") ? "amex" : "visa";
    return Results.Json(new
    {
        order = new { purchaseNumber = (string)orden["purchaseNumber"], amount = monto, currency = (string)orden["currency"] },
        dataMap = new
        {
            BRAND = marca,
            CARD = tarjeta[..Math.Min(6, tarjeta.Length)] + "******" + tarjeta[Math.Max(0, tarjeta.Length - 4)..],
            ACTION_DESCRIPTION = "Aprobado y completado con éxito",
            TRANSACTION_DATE = DateTime.Now.ToString("yyMMddHHmmss")
        }
    }, json);
});

app.MapPost("/token", (HttpRequest r) =>
{
    r.HttpContext.Response.Headers.AccessControlAllowOrigin = "*";
    string sesion = r.Form["sessionKey"];
    string tarjeta = new string(r.Form["card"].ToString().Where(char.IsDigit).ToArray());
    // This stub takes any 13 or more digits as a card and asks for no expiry date or security
    // code. The gateway's real checkout asks for both.
    if (!sesiones.TryGetValue(sesion ?? "", out var datos) || datos.comercio != r.Form["merchantId"] || tarjeta.Length < 13)
        return Results.BadRequest("Sesión o tarjeta no válida");
    string token = Nuevo();
    transacciones[token] = (sesion, tarjeta);
    return Results.Json(new { transactionToken = token }, json);
});

app.MapPost("/control/aprobacion", async (HttpRequest r) =>
{
    aprobar = (await new StreamReader(r.Body).ReadToEndAsync()).Trim() == "true";
    return Results.Ok();
});

app.MapGet("/checkout.js", () => Results.Text("""
    (function () {
        var s = document.currentScript, d = s.dataset, form = s.parentNode, origen = new URL(s.src).origin;
        var tarjeta = document.createElement('input');
        tarjeta.name = 'card'; tarjeta.placeholder = 'Número de tarjeta'; tarjeta.autocomplete = 'off';
        var boton = document.createElement('button');
        boton.type = 'submit'; boton.textContent = 'Pagar S/ ' + d.amount;
        var mensaje = document.createElement('span');
        form.appendChild(tarjeta); form.appendChild(boton); form.appendChild(mensaje);
        form.addEventListener('submit', function (e) {
            if (form.transactionToken) { return; }
            e.preventDefault();
            var datos = new URLSearchParams({ sessionKey: d.sessiontoken, merchantId: d.merchantid, purchaseNumber: d.purchasenumber, card: tarjeta.value });
            fetch(origen + '/token', { method: 'POST', body: datos }).then(function (r) {
                if (!r.ok) { mensaje.textContent = ' Tarjeta no válida'; return; }
                return r.json().then(function (t) {
                    var campo = document.createElement('input');
                    campo.type = 'hidden'; campo.name = 'transactionToken'; campo.value = t.transactionToken;
                    form.appendChild(campo);
                    tarjeta.disabled = true;
                    form.submit();
                });
            });
        });
    })();
    """, "application/javascript"));

app.Run();
