/*
 * Partial MainWindow code that works out an item's available warehouse stock, reacts to settings
 * controls, runs the export-tab actions, styles Excel cells and manages the tray icon. Stock is
 * read for one warehouse symbol or summed over a list, with reservations optionally subtracted.
 * Most UI handlers only call UI_ZapiszUstawienia, and they skip it while UI_Ladowanie is set, so
 * controls being filled from code do not write half-loaded state back. The tray icon and its menu
 * restore the window through WczytajZasobnik, and minimizing hides the window so the tray icon
 * becomes the way back.
 */
using ApiNexoDodatki;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using Microsoft.Win32;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Navigation;
using System.Xml;
using WinForms = System.Windows.Forms;
using Formatting = System.Xml.Formatting;

namespace Nexo_Import_Towarow_XLS
{
    public partial class MainWindow : Window
    {
        // ─── TRAY ───────────────────────────────────
        #region Tray

        // ─── STANY MAGAZYNOW ────────────────────────
        private decimal WczytajStanMag(Asortyment tw, string mag)
        {
            // The total starts at zero, so a blank symbol or a warehouse the item has no stock row
            // for gives 0.
            decimal stanMagazynuDostepny = 0;
            if (!string.IsNullOrWhiteSpace(mag))
            {
                // The symbol is matched with string ==, which is an exact, case-sensitive
                // comparison, and only the first matching row is used.
                var stan = tw.StanyMagazynowe.Where(x => x.Magazyn.Symbol == mag).FirstOrDefault();
                if (stan != null)
                {
                    if (uiSettings.TwStany_PomniejszajORezerwacje)
                    {
                        // With the option on, both kinds of reservation are subtracted. For
                        // example, available 10 with reservations 4 and 3 adds 3, while available
                        // 5 with reservations 4 and 3 gives -2, which is skipped, so the result is
                        // 0 and never negative.
                        var stanMagaz = stan.IloscDostepna - stan.IloscZarezerwowanaIlosciowo - stan.IloscZarezerwowanaDostawowo;
                        if (stanMagaz >= 0) stanMagazynuDostepny += stanMagaz;
                    }
                    else stanMagazynuDostepny += stan.IloscDostepna;
                }
            }
            return stanMagazynuDostepny;
        }
        /// <summary>
        /// The list overload applies the same rule to each symbol and sums the results, with the
        /// clamp applied per warehouse. For example, A nets 3 and B nets -2, so the total is 3, not
        /// 1. An empty list gives 0, and a symbol listed twice is counted twice.
        /// </summary>
        private decimal WczytajStanMag(Asortyment tw, List<string> wybraneMagazyny)
        {
            decimal stanMagazynuDostepny = 0;
            foreach (string mag in wybraneMagazyny)
            {
                var stan = tw.StanyMagazynowe.Where(x => x.Magazyn.Symbol == mag).FirstOrDefault();
                if (stan != null)
                {
                    if (uiSettings.TwStany_PomniejszajORezerwacje)
                    {
                        var stanMagaz = stan.IloscDostepna - stan.IloscZarezerwowanaIlosciowo - stan.IloscZarezerwowanaDostawowo;
                        if (stanMagaz >= 0) stanMagazynuDostepny += stanMagaz;
                    }
                    else stanMagazynuDostepny += stan.IloscDostepna;
                }
            }
            return stanMagazynuDostepny;
        }


        // ─── UI ─────────────────────────────────────

        #region Walidacje pól tekstowych
        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // Any non-digit in the typed text sets Handled, which cancels that input. This rejects
            // minus signs, separators and spaces, so the box accepts only non-negative whole
            // numbers.
            Regex regex = new Regex("[^0-9]+"); //Akceptowalne znaki
            e.Handled = regex.IsMatch(e.Text);
        }
        private void numericUpDownAutoImport_TextChanged(object sender, TextChangedEventArgs e)
        {
            // While settings are being loaded into the controls, saving is skipped so the
            // half-filled form is not written back.
            if (!UI_Ladowanie)
            {
                // The value is saved only when it parses as an int. An empty box or a number
                // beyond the int range leaves the stored value unchanged.
                if (int.TryParse(numericUpDownAutoImport.Text, out _))
                    UI_ZapiszUstawienia();
            }
        }
        #endregion Walidacje pól tekstowych

        #region Obsługa Combo w tab Towary
        /// <summary>
        /// This handler is shared by checkboxes whose only effect is to persist the settings.
        /// </summary>
        private void checkBox_Checked(object sender, RoutedEventArgs e)
        {
            if (!UI_Ladowanie) UI_ZapiszUstawienia();
        }

        private void radioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (!UI_Ladowanie)
            {
                // Each combo is enabled only while its own radio button is chosen, and a null
                // IsChecked counts as unchecked.
                comboBoxGrupyTw.IsEnabled = radioButtonExpGrupa.IsChecked ?? false;
                comboBoxCechyTw.IsEnabled = radioButtonExpCecha.IsChecked ?? false;

                UI_ZapiszUstawienia();
            }
        }

        private void comboBoxGrupyTw_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!UI_Ladowanie) UI_ZapiszUstawienia();
        }

        private void checkBoxTwCena1_Checked(object sender, RoutedEventArgs e)
        {
            if (!UI_Ladowanie)
            {
                // IsChecked.Value expects a two-state checkbox, because a null state would throw
                // here.
                comboBoxTwCena1.IsEnabled = checkBoxTwCena1.IsChecked.Value;
                UI_ZapiszUstawienia();
            }
        }
        private void checkBoxTwCena2_Checked(object sender, RoutedEventArgs e)
        {
            if (!UI_Ladowanie)
            {
                comboBoxTwCena2.IsEnabled = checkBoxTwCena2.IsChecked.Value;
                UI_ZapiszUstawienia();
            }
        }
        private void checkBoxTwStany_Checked(object sender, RoutedEventArgs e)
        {
            if (!UI_Ladowanie)
            {
                // The warehouse picker and the available/unavailable-only option are both enabled
                // or disabled together with the stock checkbox.
                comboBoxTwMagazyny.IsEnabled = checkBoxTwStany.IsChecked.Value;
                checkBoxMagazynyTylkoInfoDostepnyNiedostepny.IsEnabled = checkBoxTwStany.IsChecked.Value;
                UI_ZapiszUstawienia();
            }
        }
        #endregion Obsługa Combo w tab Towary

        #region Eksport plików
        private void checkBoxEksportujNaDysk_Checked(object sender, RoutedEventArgs e)
        {
            if (!UI_Ladowanie)
            {
                // The new enabled state is passed on before the settings are saved.
                ZmienStanDysk(checkBoxEksportujNaDysk.IsChecked.Value);
                UI_ZapiszUstawienia();
            }
        }
        private void checkBoxEksportujNaFTP_Checked(object sender, RoutedEventArgs e)
        {
            if (!UI_Ladowanie)
            {
                ZmienStanFTP(checkBoxEksportujNaFTP.IsChecked.Value);
                UI_ZapiszUstawienia();
            }
        }

        /// <summary>
        /// This handler only fills the text box and calls no save itself.
        /// </summary>
        private void buttonWybierzFolder_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new WinForms.FolderBrowserDialog())
                if (dialog.ShowDialog() == WinForms.DialogResult.OK)
                {
                    textBoxFolderDysk.Text = dialog.SelectedPath;
                }
        }

        private void buttonFTP_Polacz_Click(object sender, RoutedEventArgs e)
        {
            // The settings are saved first, because the connection is built from uiSettings on the
            // next line.
            UI_ZapiszUstawienia();
            // The polaczenieFTP field is replaced on every click, and the last constructor
            // argument is passed as an empty string.
            polaczenieFTP = new PolaczenieFTP(uiSettings.EksportFTP_Serwer, uiSettings.EksportFTP_Uzytkownik, uiSettings.EksportFTP_Haslo, uiSettings.EksportFTP_SSL, "");
            try
            {
                // A false result and a thrown exception get separate error dialogs, so the user
                // can tell wrong credentials apart from a failure during the check.
                if (polaczenieFTP.SprawdzPolaczenie()) MessageBox.Show("Połączeno pomyślnie z serwerem FTP", "Ustanowiono połączenie", MessageBoxButton.OK, MessageBoxImage.Information);
                else MessageBox.Show("Nie udało się połaczyć z serwerem FTP. Sprawdź poprawność danych.", "Połączenie nieudane", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Wystąpił błąd podczas połączenia z serwerem FTP:\n\n{ex.Message}", "Błąd podczas łączenia z serwerem FTP", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // UseShellExecute is set so the URI opens in its default handler, because on .NET
                // Core Process.Start does not go through the shell by default.
                ProcessStartInfo ps = new ProcessStartInfo(e.Uri.AbsoluteUri)
                {
                    UseShellExecute = true,
                };

                Process.Start(ps);

                // The event is marked handled only after the start succeeds. On failure the
                // exception message is shown instead.
                e.Handled = true;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        private void labelWyslijSugestie_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The suggestion window receives the nip value, the add-on data and an empty string.
            var window = new ZglosSugestieWindow(nip,
                UstawieniaGlobalne.Pobierz_DaneDodatku(), "");
            window.ShowDialog();
        }
        private void labelZglosBlad_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // A bug report is refused while a newer version is known to exist, and the user is
            // told to update first.
            if (czyJestNowszaWersja) MessageBox.Show("Przed zgłoszeniem błędu zaktualizuj program do najnowszej wersji", "Zaktualizuj program", MessageBoxButton.OK, MessageBoxImage.Warning);
            else
            {
                try
                {
                    var window = new ZglosBladWindow(nip,
                        UstawieniaGlobalne.Pobierz_DaneDodatku(), "");
                    window.ShowDialog();
                }
                catch (Exception ex) { MessageBox.Show(ex.Message); }
            }
        }
        private void Pobierz_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // This uses the same shell-launch pattern with a fixed link from
                // UstawieniaGlobalne instead of the clicked URI.
                ProcessStartInfo ps = new ProcessStartInfo(UstawieniaGlobalne.LinkPobierz)
                {
                    UseShellExecute = true,
                };

                Process.Start(ps);

                e.Handled = true;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
        private void Kup_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // This repeats the shell-launch pattern for the purchase link.
                ProcessStartInfo ps = new ProcessStartInfo(UstawieniaGlobalne.LinkKup)
                {
                    UseShellExecute = true,
                };

                Process.Start(ps);

                e.Handled = true;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
        #endregion Eksport plików

        #region Formaty plików

        private void checkBoxDyskFormatPliku_Unchecked(object sender, RoutedEventArgs e)
        {
            // At least one file format must stay selected; unchecking the last one re-checks
            // Excel. Setting IsChecked here raises the Checked event, not Unchecked, so this
            // handler is not re-entered. While settings or a profile fill the controls (UI_Ladowanie)
            // the boxes may pass through "none ticked", so they are left alone.
            if (!UI_Ladowanie && checkBoxDyskFormatExcel.IsChecked == false && checkBoxDyskFormatCsv.IsChecked == false && checkBoxDyskFormatXml.IsChecked == false)
            {
                MessageBox.Show("Wszystkie formaty nie mogą być odznaczone.", "Należy zaznaczyć chociaż jeden format", MessageBoxButton.OK, MessageBoxImage.Warning);
                checkBoxDyskFormatExcel.IsChecked = true;
            }
        }
        private void checkBoxFtpFormatPliku_Unchecked(object sender, RoutedEventArgs e)
        {
            // The FTP format boxes follow the same rule as the disk ones, so unchecking all three
            // re-checks Excel.
            if (!UI_Ladowanie && checkBoxFtpFormatExcel.IsChecked == false && checkBoxFtpFormatCsv.IsChecked == false && checkBoxFtpFormatXml.IsChecked == false)
            {
                MessageBox.Show("Wszystkie formaty nie mogą być odznaczone.", "Należy zaznaczyć chociaż jeden format", MessageBoxButton.OK, MessageBoxImage.Warning);
                checkBoxFtpFormatExcel.IsChecked = true;
            }
        }

        #endregion

        /// <summary>
        /// WylaczFull is set before the closing handler is called directly. That handler receives
        /// null for both sender and args, so it must not rely on them.
        /// </summary>
        public void WylaczApke() { WylaczFull = true; MainWindow_Closing(null, null); }
        /// <summary>
        /// This only shows the window, unlike WczytajZasobnik, which also restores a minimized
        /// state and forces focus.
        /// </summary>
        public void PokazApke() { Show(); }

        private void dgvMagazyny_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // A warehouse grid edit triggers a save unless settings are being loaded.
            if (!UI_Ladowanie) UI_ZapiszUstawienia();
        }

        private void checkBoxMagazyny_CheckedChanged(object sender, RoutedEventArgs e)
        {
            if (!UI_Ladowanie) UI_ZapiszUstawienia();
        }
        private void UtworzNotifyIcon()
        {
            // If the icon cannot be extracted, the exception is swallowed and the tray icon stays
            // without an image.
            _notifyIcon = new WinForms.NotifyIcon();
            try
            {
                _notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Environment.ProcessPath);  // wbudowana ikona aplikacji
            }
            catch { }
            _notifyIcon.Text = "Eksporter stanów z Subiekta nexo PRO";
            _notifyIcon.Visible = true;

            // Dwuklik lub jednoklik lewym – przywróć okno
            _notifyIcon.DoubleClick += (s, args) => WczytajZasobnik();
            // A left single click restores the window, and the right button is left to the context
            // menu assigned below.
            _notifyIcon.MouseClick += (s, args) =>
            {
                if (args.Button == WinForms.MouseButtons.Left)
                    WczytajZasobnik();
            };

            // Prawy przycisk – menu
            var menu = new WinForms.ContextMenuStrip();
            // The Show menu item uses the same restore path as clicking the icon.
            menu.Items.Add("Pokaż", null, (s, args) => WczytajZasobnik());
            // Exit sets _isExiting and then calls Close. WylaczApke uses WylaczFull and calls the
            // closing handler instead.
            menu.Items.Add("Zakończ", null, (s, args) =>
            {
                _isExiting = true;   // ← flaga mówi: "to naprawdę koniec"
                this.Close();
            });
            _notifyIcon.ContextMenuStrip = menu;
        }
        #endregion

        #region Zdarzenia i metody pomocnicze
        private void ZastosujStylNaglowka(ExcelRange cell, string naglowek, UstawieniaKolumny? ustawienia)
        {
            // Explicit header text wins, then the header from the settings, then an empty string.
            // For example, naglowek "  " falls back to ustawienia.Naglowek.
            cell.Value = !string.IsNullOrWhiteSpace(naglowek) ? naglowek : (ustawienia?.Naglowek ?? "");
            // Without column settings, only the value is written and no styling is applied.
            if (ustawienia == null)
            {
                return;
            }

            // Bold is only ever set to true, never cleared, so a reused cell keeps any earlier
            // bold.
            if (ustawienia.PogrubienieNaglowka)
            {
                cell.Style.Font.Bold = true;
            }

            if (!string.IsNullOrEmpty(ustawienia.KolorCzcionkiNaglowka))
            {
                try
                {
                    // FromHtml accepts forms such as "#RRGGBB" or known colour names. An
                    // unparsable string throws and is ignored, leaving the default font colour.
                    cell.Style.Font.Color.SetColor(ColorTranslator.FromHtml(ustawienia.KolorCzcionkiNaglowka));
                }
                catch
                {
                    // Ignoruj nieprawidłowe kolory
                }
            }
        }

        /// <summary>
        /// Stosuje styl do komórki z danymi na podstawie ustawień kolumny
        /// </summary>
        private void ZastosujStylDanych(ExcelRange cell, object? wartosc, UstawieniaKolumny? ustawienia)
        {
            // The value is written even when there are no settings, so a null value clears the
            // cell.
            cell.Value = wartosc;
            if (ustawienia == null)
            {
                return;
            }

            // Data cells get only the font colour, and the bold option applies to headers alone.
            if (!string.IsNullOrEmpty(ustawienia.KolorCzcionkiDanych))
            {
                try
                {
                    cell.Style.Font.Color.SetColor(ColorTranslator.FromHtml(ustawienia.KolorCzcionkiDanych));
                }
                catch
                {
                    // Ignoruj nieprawidłowe kolory
                }
            }
        }

        #endregion Zdarzenia i metody pomocnicze

        private void WczytajZasobnik()
        {
            // Show comes before setting the state to Normal, so a window hidden in the tray comes
            // back as well as a minimized one.
            Show();
            WindowState = WindowState.Normal;
            var hwnd = new WindowInteropHelper(this).EnsureHandle();
            // SW_RESTORE brings the window back from minimized or hidden, and Activate alone may
            // not do that.
            ShowWindow(hwnd, SW_RESTORE);
            Activate();
            // Switching Topmost on and then off lifts the window above others without leaving it
            // pinned on top.
            Topmost = true;
            Topmost = false;  // hack żeby wymusić fokus
            // The Win32 foreground request follows the WPF Activate call to push the window to the
            // front.
            SetForegroundWindow(hwnd);
            Focus();
        }

        private void MainWindow_StateChanged(object sender, EventArgs e)
        {
            // Minimalizacja okna (przycisk Anuluj lub ogólnie)
            if (WindowState == WindowState.Minimized)
            {
                // Hide also removes the taskbar button, so from here only the tray icon restores
                // the window. _notifyIcon must already have been created by UtworzNotifyIcon
                // before the first minimize, or the balloon call fails.
                Hide();
                // Opcjonalnie pokaż balloon tip
                _notifyIcon.ShowBalloonTip(3000, "Aplikacja działa w tle",
                    "Program został zminimalizowany do paska zadań. Kliknij tę ikonę, aby go przywrócić.",
                    WinForms.ToolTipIcon.Info);
            }
        }
    }
}
