/*
 * Sends one plain-text e-mail over SMTP using a stored settings object, optionally with a file
 * attached, and reports problems through LogManager.Zaloguj. The forceSend flag sets the
 * behaviour. When it is false, disabled settings, missing fields and send failures are logged or
 * skipped and then swallowed. When it is true, the mail is sent even if the settings are disabled,
 * and any failure is rethrown to the caller.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Klasa odpowiedzialna za wysyłanie wiadomości e-mail z logami i błędami.
    /// </summary>
    public class EmailSender
    {
        /// <summary>
        /// Wysyła e-mail z podanymi danymi.
        /// </summary>
        /// <param name="settings">Ustawienia SMTP.</param>
        /// <param name="subject">Tytuł wiadomości.</param>
        /// <param name="body">Treść wiadomości.</param>
        public async Task SendEmailAsync(SmtpSettings settings, string subject, string body, bool forceSend = false, string? sciezkaZalacznika = null)
        {
            // A null settings object returns silently even when forceSend is true; disabled
            // settings are skipped only when the send is not forced.
            if (settings == null || (!settings.IsEnabled && !forceSend))
            {
                return;
            }

            // Wstępna walidacja pól
            if (string.IsNullOrEmpty(settings.Host) || string.IsNullOrEmpty(settings.SenderEmail) || string.IsNullOrEmpty(settings.RecipientEmail))
            {
                // This is a non-critical log entry, so it never makes the logger send another
                // e-mail.
                LogManager.Zaloguj("BŁĄD E-MAIL: Host, Nadawca lub Odbiorca nie jest skonfigurowany.");
                if (forceSend)
                {
                    throw new InvalidOperationException("Konfiguracja SMTP jest niekompletna. Uzupełnij pola Host, Nadawca i Odbiorca.");
                }
                return;
            }

            try
            {
                using (var smtpClient = new SmtpClient(settings.Host, settings.Port))
                {
                    smtpClient.EnableSsl = settings.EnableSsl;
                    
                    // Credentials are set only when a user name is present; otherwise the client
                    // keeps its default credential settings.
                    if (!string.IsNullOrEmpty(settings.Username))
                    {
                        smtpClient.UseDefaultCredentials = false;
                        smtpClient.Credentials = new NetworkCredential(settings.Username, settings.Password);
                    }

                    using (var mail = new MailMessage())
                    {
                        mail.From = new MailAddress(settings.SenderEmail);
                        mail.Subject = subject;
                        mail.Body = body;
                        mail.IsBodyHtml = false;

                        mail.To.Add(settings.RecipientEmail);

                        // An empty or nonexistent attachment path is ignored and the mail goes out
                        // without an attachment.
                        if (!string.IsNullOrEmpty(sciezkaZalacznika) && File.Exists(sciezkaZalacznika))
                        {
                            mail.Attachments.Add(new Attachment(sciezkaZalacznika));
                        }

                        // ConfigureAwait(false) keeps the continuation from resuming on the
                        // caller's synchronization context.
                        await smtpClient.SendMailAsync(mail).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Zaloguj("KRYTYCZNY BŁĄD E-MAIL: Nie można wysłać wiadomości: " + ex.Message, false, ex);
                // Address parsing, attachment and send errors all end up here; only a forced send
                // passes them on.
                if (forceSend)
                {
                    throw;
                }
            }
        }
    }
}
