/*
 * SMTP configuration stored as XML in smtp_settings.xml under the application data folder.
 * SmtpSettings holds the fields. Its Password property is not serialised; it encrypts into and
 * decrypts from EncryptedPassword with Windows DPAPI in current-user scope, so only the same
 * Windows user can read the password back. Load returns defaults when the file is missing or
 * unreadable, and Save replaces the file, logging and rethrowing on failure.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Klasa reprezentująca ustawienia SMTP, zapisywana w pliku.
    /// Atrybut XmlType jednoznacznie identyfikuje typ XML.
    /// </summary>
    [XmlType("SmtpSettings")]
    public class SmtpSettings
    {
        /// <summary>
        /// A fresh object is disabled, on port 587 with SSL on, so it sends nothing unless the send
        /// is forced.
        /// </summary>
        public bool IsEnabled { get; set; } = false;
        public string? Host { get; set; }
        public int Port { get; set; } = 587;
        public string? SenderEmail { get; set; }
        public string? Username { get; set; }
        public string? RecipientEmail { get; set; }

        /// <summary>
        /// Pole do przechowywania zaszyfrowanego hasła.
        /// </summary>
        public string? EncryptedPassword { get; set; }

        /// <summary>
        /// Właściwość do obsługi hasła jako tekstu, z mechanizmem odszyfrowania przy odczycie.
        /// </summary>
        [XmlIgnore]
        public string? Password
        {
            get
            {
                try
                {
                    // An empty stored value reads back as an empty string, not null.
                    if (string.IsNullOrEmpty(EncryptedPassword))
                    {
                        return "";
                    }
                    // The getter and setter must use the same entropy bytes, or decryption fails.
                    byte[] entropy = Encoding.UTF8.GetBytes("NexoImporterSalt");
                    // Bad Base64, or data protected under a different user account, lands in the
                    // catch and reads as an empty password.
                    byte[] decryptedBytes = ProtectedData.Unprotect(Convert.FromBase64String(EncryptedPassword), entropy, DataProtectionScope.CurrentUser);
                    return Encoding.UTF8.GetString(decryptedBytes);
                }
                catch
                {
                    // Błąd dekodowania - hasło nie jest dostępne
                    return "";
                }
            }
            set
            {
                try
                {
                    // Null or empty clears the stored ciphertext, and XmlSerializer then omits the
                    // element from the file.
                    if (string.IsNullOrEmpty(value))
                    {
                        EncryptedPassword = null;
                        return;
                    }
                    byte[] entropy = Encoding.UTF8.GetBytes("NexoImporterSalt");
                    byte[] encryptedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), entropy, DataProtectionScope.CurrentUser);
                    EncryptedPassword = Convert.ToBase64String(encryptedBytes);
                }
                catch
                {
                    // If encryption fails, the stored password is cleared rather than left as the
                    // old value.
                    EncryptedPassword = null;
                }
            }
        }
        public bool EnableSsl { get; set; } = true;
        public bool WysylajPodsumowania { get; set; } = true;
        public bool WysylajBledy { get; set; } = true;
    }

    /// <summary>
    /// Klasa zarządzająca ładowaniem i zapisywaniem ustawień SMTP.
    /// </summary>
    public class SmtpSettingsManager
    {
        private readonly string _settingsFilePath;

        public SmtpSettingsManager()
        {
            // Używamy centralnej ścieżki danych
            string appDir = UstawieniaGlobalne.SciezkaDoDanych;
            // Creating the data folder here lets Save write without checking for it.
            Directory.CreateDirectory(appDir);
            _settingsFilePath = Path.Combine(appDir, "smtp_settings.xml");
        }

        /// <summary>
        /// Bezpieczne ładowanie ustawień SMTP.
        /// </summary>
        public SmtpSettings Load()
        {
            // A missing file gives default settings without any log entry.
            if (!File.Exists(_settingsFilePath))
            {
                return new SmtpSettings();
            }

            try
            {
                var serializer = new XmlSerializer(typeof(SmtpSettings));
                using var fs = new FileStream(_settingsFilePath, FileMode.Open, FileAccess.Read);
                // Malformed XML makes Deserialize throw InvalidOperationException; the catch turns
                // that into a log entry and defaults.
                return (SmtpSettings)serializer.Deserialize(fs)!;
            }
            catch (Exception ex)
            {
                // This entry is non-critical, so a bad settings file never triggers the critical
                // logging path, which would call Load again.
                LogManager.Zaloguj("BŁĄD: Nie można wczytać ustawień SMTP: " + ex.Message, false, ex);
                return new SmtpSettings();
            }
        }

        /// <summary>
        /// Bezpieczne zapisywanie ustawień SMTP.
        /// </summary>
        public void Save(SmtpSettings settings)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(SmtpSettings));
                // FileMode.Create replaces any existing file.
                using var fs = new FileStream(_settingsFilePath, FileMode.Create, FileAccess.Write);
                serializer.Serialize(fs, settings);
            }
            catch (Exception ex)
            {
                LogManager.Zaloguj("BŁĄD: Nie można zapisać ustawień SMTP: " + ex.Message, false, ex);
                // Unlike Load, Save rethrows, with the original exception as InnerException, so
                // the caller learns the save failed.
                throw new Exception("Błąd zapisu ustawień SMTP: " + ex.Message, ex);
            }
        }
    }
}
