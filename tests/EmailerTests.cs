/*
 * Sends one HTML message through EmailSender and reads back what it produced. The SmtpClient
 * writes to a new temporary pickup folder instead of a server. The test checks the To and Subject
 * headers, the HTML content type and body, and that neither a Cc header nor a multipart body
 * appears when no copies or attachment are given.
 */
using System.IO;
using System.Linq;
using System.Net.Mail;
using Emailer;
using Xunit;

namespace Tests
{
    public class EmailerTests
    {
        [Fact]
        public void IEmailSenderSendsWithoutCopiesOrAttachment()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            // With SpecifiedPickupDirectory, each sent message becomes one file in dir, so the
            // test needs no network and reads exactly what would go out.
            var smtp = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = dir };
            IEmailSender sender = new EmailSender(smtp, "notificaciones@correo.example");

            sender.SendEmailAsync("sistemas@empresa.example", "Reporte", "<p>Hola</p>");

            // Mono's pickup file holds the headers and the body; it leaves out Bcc in any case.
            string mail = File.ReadAllText(Directory.GetFiles(dir).Single());
            Assert.Contains("To: sistemas@empresa.example\r\n", mail);
            Assert.Contains("Subject: Reporte\r\n", mail);
            Assert.Contains("Content-Type: text/html", mail);
            Assert.Contains("<p>Hola</p>", mail);
            Assert.DoesNotContain("Cc:", mail);
            Assert.DoesNotContain("multipart", mail);
        }
    }
}
