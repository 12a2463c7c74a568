/*
 * Opens the mail-sending page and then checks the SMTP server's log for the sent message. Only
 * bytes appended after the request are read, and the log is polled because the message may arrive
 * after the page answers.
 */
namespace PlataformaOnline.Tests;

public class ExtraTests
{
    [Fact]
    public void Index_SendsTheMailThroughTheSmtpServer()
    {
        string registro = Path.Combine(Sitio.Raiz(), ".run", "smtp.log");
        // The log's length before the request marks where the new output begins.
        long antes = new FileInfo(registro).Length;
        var r = new Sitio().Get("/Extra/Index");
        Assert.Contains("<h1>Correo enviado</h1>", r.Texto);

        string nuevo = "";
        // Polls up to 50 times at 100 ms, about five seconds, until the end marker shows up.
        for (int i = 0; i < 50 && !nuevo.Contains("END MESSAGE"); i++)
        {
            Thread.Sleep(100);
            // ReadWrite sharing lets the file be opened while the server still has it open for
            // writing.
            using var f = new FileStream(registro, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            f.Seek(antes, SeekOrigin.Begin);
            nuevo = new StreamReader(f).ReadToEnd();
        }
        Assert.Contains("From: contacto@correo.example", nuevo);
        Assert.Contains("To: contacto@correo.example", nuevo);
        Assert.Contains("Subject: Correo de Prueba", nuevo);
        // The body is checked in the form the server writes it to its log.
        Assert.Contains("b'Bienvenido'", nuevo);
    }
}
