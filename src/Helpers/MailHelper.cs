/*
 * Sends one message built from the five properties in a single Send call, which needs Sender and
 * Recipient set beforehand.
 */
using System.Net.Mail;

namespace PlataformaOnline.Helpers
{
    /// <summary>
    /// Envía un correo con el servidor SMTP de system.net/mailSettings del Web.config.
    /// </summary>
    public class MailHelper
    {
        public string Sender { get; set; }
        public string Recipient { get; set; }
        public string RecipientCC { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        public void Send()
        {
            using (MailMessage message = new MailMessage(Sender, Recipient, Subject, Body))
            {
                // A blank or whitespace CC is skipped; any other text goes to
                // MailAddressCollection.Add, which also accepts a comma-separated list.
                if (!string.IsNullOrWhiteSpace(RecipientCC))
                {
                    message.CC.Add(RecipientCC);
                }
                using (SmtpClient client = new SmtpClient())
                {
                    client.Send(message);
                }
            }
        }
    }
}
