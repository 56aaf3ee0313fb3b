/*
 * Uses a local aiosmtpd server that stores mail in a Maildir. It checks that EmailSender drops a
 * message while sending is disabled unless forceSend is set, and that the forced message carries
 * its subject, its body and the log attachment.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Nexo_Import_Towarow_XLS.Testy
{
    public class EmailSenderTesty
    {
        [Fact]
        public async Task SendEmailAsync_WylaczonaWysylkaPrzechodziTylkoZForceSend()
        {
            string folderTestu = Directory.CreateTempSubdirectory("smtp").FullName;
            string folderPoczty = Path.Combine(folderTestu, "poczta");
            string zalacznik = Path.Combine(folderTestu, "Batch_sklep.log");
            File.WriteAllText(zalacznik, "2024-01-31 23:59:59.000 | Eksport zakonczony");
            try
            {
                // The Mailbox handler writes each accepted message as a file under poczta/new,
                // which is read after the server is disposed.
                using (var serwer = new SerwerPythona(port => $"-m aiosmtpd -n -l 127.0.0.1:{port} -c aiosmtpd.handlers.Mailbox {folderPoczty}"))
                {
                    var ustawienia = new SmtpSettings { IsEnabled = false, Host = "127.0.0.1", Port = serwer.Port, EnableSsl = false, SenderEmail = "eksporter@sklep.example", RecipientEmail = "szef@sklep.example" };

                    // Here IsEnabled and forceSend are both false, so this message must not
                    // arrive, and Assert.Single below fails if it did.
                    await new EmailSender().SendEmailAsync(ustawienia, "[OK] Automat", "Nie powinno dojsc.", false, zalacznik);
                    await new EmailSender().SendEmailAsync(ustawienia, "[OK] Raport eksportu", "Wyeksportowano pozycji: 5.", forceSend: true, sciezkaZalacznika: zalacznik);
                }

                string wiadomosc = File.ReadAllText(Assert.Single(Directory.GetFiles(Path.Combine(folderPoczty, "new"))));
                Assert.Contains("Subject: [OK] Raport eksportu", wiadomosc);
                Assert.Contains("Wyeksportowano pozycji: 5.", wiadomosc);
                Assert.Contains("Batch_sklep.log", wiadomosc);
                // The 44-byte log encodes to 60 base64 characters, which fit one line, so the
                // whole encoding must appear unbroken in the message.
                Assert.Contains(Convert.ToBase64String(File.ReadAllBytes(zalacznik)), wiadomosc);
            }
            finally
            {
                // The recursive delete removes the log and the mail folder even when an assertion
                // failed.
                Directory.Delete(folderTestu, true);
            }
        }
    }
}
