/*
 * Dialog for editing the SMTP settings kept by SmtpSettingsManager. The constructor loads them
 * into the controls. Zapisz reads the controls back into a new SmtpSettings and saves it. Test
 * sends a message built from the current field values without saving them. Both buttons go through
 * OdczytajUstawienia, so a port that is not a number stops either one with an error message box.
 * Setting DialogResult on a successful save closes a window opened with ShowDialog.
 */
using System;
using System.Windows;

namespace Nexo_Import_Towarow_XLS
{
    public partial class UstawieniaWysylkiWindow : Window
    {
        /// <summary>
        /// One manager serves both the load in the constructor and the save on Zapisz, so the
        /// window reads and writes the same store.
        /// </summary>
        private readonly SmtpSettingsManager _menedzerUstawien;

        public UstawieniaWysylkiWindow(SmtpSettingsManager menedzerUstawien)
        {
            InitializeComponent();
            _menedzerUstawien = menedzerUstawien;

            // Load is called only once, and later edits live only in the controls until they are
            // saved.
            SmtpSettings ustawienia = _menedzerUstawien.Load();
            checkBoxWlaczone.IsChecked = ustawienia.IsEnabled;
            textBoxHost.Text = ustawienia.Host;
            // The port is shown as plain text, so a non-numeric edit is caught only when
            // OdczytajUstawienia parses it.
            textBoxPort.Text = ustawienia.Port.ToString();
            checkBoxSsl.IsChecked = ustawienia.EnableSsl;
            textBoxNadawca.Text = ustawienia.SenderEmail;
            textBoxUzytkownik.Text = ustawienia.Username;
            passwordBoxHaslo.Password = ustawienia.Password;
            textBoxOdbiorca.Text = ustawienia.RecipientEmail;
            checkBoxPodsumowania.IsChecked = ustawienia.WysylajPodsumowania;
            checkBoxBledy.IsChecked = ustawienia.WysylajBledy;
        }

        /// <summary>
        /// Ustawienia z pól okna; port, który nie jest liczbą, kończy się wyjątkiem z komunikatem.
        /// </summary>
        private SmtpSettings OdczytajUstawienia()
        {
            // The port is parsed before any other field is read, so for example "abc" throws
            // FormatException and no SmtpSettings is built.
            if (!int.TryParse(textBoxPort.Text, out int port))
                throw new FormatException("Port serwera SMTP musi być liczbą.");
            // A box whose IsChecked is null counts as false in the object built here.
            return new SmtpSettings
            {
                IsEnabled = checkBoxWlaczone.IsChecked ?? false,
                Host = textBoxHost.Text,
                Port = port,
                EnableSsl = checkBoxSsl.IsChecked ?? false,
                SenderEmail = textBoxNadawca.Text,
                Username = textBoxUzytkownik.Text,
                Password = passwordBoxHaslo.Password,
                RecipientEmail = textBoxOdbiorca.Text,
                WysylajPodsumowania = checkBoxPodsumowania.IsChecked ?? false,
                WysylajBledy = checkBoxBledy.IsChecked ?? false
            };
        }

        private void BtnZapisz_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If Save throws, DialogResult is not set and the window stays open with the error
                // shown.
                _menedzerUstawien.Save(OdczytajUstawienia());
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Błąd zapisu ustawień", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Wysyła wiadomość testową z tego, co jest w polach, także gdy wysyłka jest wyłączona.
        /// </summary>
        private async void BtnTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // forceSend: true lets the test message go out even while IsEnabled is unchecked.
                await new EmailSender().SendEmailAsync(OdczytajUstawienia(), "Test - Eksporter stanów do Subiekta nexo PRO",
                    "Wiadomość testowa z eksportera stanów do Subiekta nexo PRO.", forceSend: true);
                MessageBox.Show("Wiadomość testowa została wysłana.", "Wysłano", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Exceptions from OdczytajUstawienia also land here, so a bad port shows up as a
                // failed test send.
                MessageBox.Show("Nie udało się wysłać wiadomości testowej:\n\n" + ex.Message, "Błąd wysyłki", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
