/*
 * Builds a command line that reruns the current executable with server, database, login, password,
 * NIP, key and export-profile arguments, shows it live in txtPolecenie, and saves it as a .lnk
 * shortcut or a .bat file. The constructor fills the fields from startup connection data and saved
 * settings, then sets _isWindowInitialized so that from then on every control's change handler
 * calls UpdateCommand. UpdateCommand is the only producer of the command text, and the copy,
 * shortcut and batch handlers all read txtPolecenie instead of rebuilding it. Each value is quoted
 * by Cytuj, and for the batch file the finished line is escaped again by DlaPlikuBat.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Nexo_Import_Towarow_XLS
{
    // Okno obsługuje budowanie skrótu z dowolnymi parametrami, automatyczne kodowanie haseł (Base64) i generowanie wsadu .bat z dynamiczną nazwą
    public partial class KreatorSkrotuWindow : Window
    {
        /// <summary>
        /// The caller's collection is bound directly as the combo's items, so profiles added to or
        /// removed from it elsewhere show up here.
        /// </summary>
        private readonly ObservableCollection<ProfilUstawien> _profileEksportu;
        /// <summary>
        /// Stays false until the defaults are loaded, so handlers fired while InitializeComponent
        /// and WypelnijDomyslnePolaczenie set control values skip UpdateCommand.
        /// </summary>
        private bool _isWindowInitialized;

        // Konstruktor okna generatora
        public KreatorSkrotuWindow(ObservableCollection<ProfilUstawien> profileEksportu)
        {
            InitializeComponent();
            _profileEksportu = profileEksportu;

            comboProfilEksportu.ItemsSource = _profileEksportu;
            WypelnijDomyslnePolaczenie();
            AktualizujWidocznoscSqlAuth();

            // The first profile is selected before the flag is set, so its SelectionChanged does
            // not rebuild, and the explicit UpdateCommand call below produces the first command.
            if (comboProfilEksportu.Items.Count > 0)
            {
                comboProfilEksportu.SelectedIndex = 0;
            }

            _isWindowInitialized = true;

            // Natychmiastowe generowanie polecenia
            UpdateCommand();
        }

        //Ustawianie po otwarciu
        private void WypelnijDomyslnePolaczenie()
        {
            try
            {
                txtSerwer.Text = DanePolaczeniaZeStartu.Serwer;
                txtBaza.Text = DanePolaczeniaZeStartu.Baza;
                txtLoginNexo.Text = DanePolaczeniaZeStartu.LoginNexo;

                passNexo.Password = DanePolaczeniaZeStartu.HasloNexo;

                // Setting this fires checkAutentykacja_Changed, which updates SQL field visibility
                // even though the flag is still false.
                checkAutentykacja.IsChecked = DanePolaczeniaZeStartu.Autentykacja;
                txtSqlUser.Text = DanePolaczeniaZeStartu.BazaUser;
                passSql.Password = DanePolaczeniaZeStartu.BazaPassword;

                txtNip.Text = Nexo_Import_Towarow_XLS.Properties.Settings.Default.nip;
                txtKlucz.Text = Nexo_Import_Towarow_XLS.Properties.Settings.Default.klucz;
            }
            catch (Exception ex)
            {
                // A failure only shows a message; fields set before the failing line keep their
                // values and the window still opens.
                System.Windows.MessageBox.Show($"Błąd podczas ładowania domyślnych ustawień: {ex.Message}", "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shows the SQL user and password fields only when SQL authentication is chosen, that is
        /// when the checkbox is not checked; a checked box means -autentykacja is emitted instead.
        /// </summary>
        private void AktualizujWidocznoscSqlAuth()
        {
            // Blokada przydatna podczas InitializeComponent
            if (lblSqlUser == null || txtSqlUser == null || lblSqlPass == null || passSql == null)
            {
                return;
            }

            // An indeterminate (null) checkbox counts as SQL mode, which agrees with
            // UpdateCommand, where `?? false` also treats null as not Windows authentication.
            bool trybAutentykacjiSql = checkAutentykacja.IsChecked != true;
            Visibility widocznoscKontrolek = trybAutentykacjiSql
                ? Visibility.Visible
                : Visibility.Collapsed;

            lblSqlUser.Visibility = widocznoscKontrolek;
            txtSqlUser.Visibility = widocznoscKontrolek;
            lblSqlPass.Visibility = widocznoscKontrolek;
            passSql.Visibility = widocznoscKontrolek;
        }

        // Metody zdarzeniowe wszystkich kontrolek odświeżają podgląd w czasie rzeczywistym
        private void checkAutentykacja_Changed(object sender, System.Windows.RoutedEventArgs e)
        {
            // Visibility is updated before the flag check so the fields hide or show correctly
            // even during construction.
            AktualizujWidocznoscSqlAuth();

            if (!_isWindowInitialized)
            {
                return;
            }

            UpdateCommand();
        }

        private void Kontrolka_CheckBox_Changed(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!_isWindowInitialized) return;
            UpdateCommand();
        }

        private void Kontrolka_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (!_isWindowInitialized) return;
            UpdateCommand();
        }

        private void Kontrolka_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (!_isWindowInitialized) return;
            UpdateCommand();
        }

        private void Kontrolka_PasswordChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!_isWindowInitialized) return;
            UpdateCommand();
        }

        // Kodowanie Base64 haseł do poleceń uruchamianych ze skrótu
        private string ZakodujBase64(string plainText)
        {
            // A null or empty password yields an empty string, so the argument is written as "" on
            // the command line.
            if (string.IsNullOrEmpty(plainText)) return string.Empty;
            try
            {
                // UTF-8 bytes keep non-ASCII characters such as Polish letters intact; for example
                // "abc" encodes to "YWJj".
                var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(plainTextBytes);
            }
            catch
            {
                return "BŁĄD SZYFROWANIA";
            }
        }

        // Ujmuje wartość w cudzysłów wg reguł wiersza poleceń Windows: cudzysłów w wartości
        // poprzedza \, a ukośniki przed nim i na końcu wartości są podwajane
        private static string Cytuj(string wartosc)
        {
            // First pass: each quote, together with the backslashes before it, becomes doubled
            // backslashes, an escaping backslash and the quote, so a\"b turns into a\\\"b and is
            // parsed back as a\"b. A null value is treated as empty.
            string cytowana = Regex.Replace(wartosc ?? "", @"(\\*)""", @"$1$1\""");
            // Second pass doubles trailing backslashes so they do not escape the closing quote:
            // C:\dir\ becomes "C:\dir\\", which is parsed back as C:\dir\.
            return "\"" + Regex.Replace(cytowana, @"(\\+)\z", "$1$1") + "\"";
        }

        // Linia pliku .bat: % jest podwajany, a znaki specjalne cmd poza cudzysłowem poprzedza ^,
        // bo cudzysłów z wartości (\") cmd liczy jak każdy inny
        private static string DlaPlikuBat(string polecenie)
        {
            StringBuilder sb = new StringBuilder();
            // Quoted regions are tracked by flipping on every quote, escaped or not, because cmd
            // counts them the same way.
            bool wCudzyslowie = false;
            foreach (char znak in polecenie)
            {
                // The quote itself is copied unchanged and only flips the state. Example: a&b
                // "x&y" 50% becomes a^&b "x&y" 50%%, where the ampersand inside quotes is left as
                // is but the percent is doubled everywhere.
                if (znak == '"')
                    wCudzyslowie = !wCudzyslowie;
                else if (znak == '%')
                    sb.Append('%');
                else if (!wCudzyslowie && "&|<>^()".IndexOf(znak) >= 0)
                    sb.Append('^');
                sb.Append(znak);
            }
            return sb.ToString();
        }

        // Wlasciwa metoda odświeżająca polecenie
        private void UpdateCommand()
        {
            // Repeats the handlers' guard so a direct call made before the constructor finishes
            // does nothing.
            if (!_isWindowInitialized) return;

            // With no profile the box holds this prompt instead of a command, and the copy,
            // shortcut and batch handlers use whatever text is here.
            if (comboProfilEksportu.SelectedItem == null)
            {
                txtPolecenie.Text = "Wybierz Profil Eksportu, aby wygenerować polecenie.";
                return;
            }

            string serwer = txtSerwer.Text;
            string baza = txtBaza.Text;
            string loginNexo = txtLoginNexo.Text;
            string hasloNexo = passNexo.Password;
            bool autoryzacjaWindows = checkAutentykacja.IsChecked ?? false;
            string sqlUser = txtSqlUser.Text;
            string sqlPass = passSql.Password;
            string nip = txtNip.Text;
            string klucz = txtKlucz.Text;

            var wybranyProfil = comboProfilEksportu.SelectedItem as ProfilUstawien;
            string nazwaProfilu = wybranyProfil?.NazwaProfilu;

            // Zawsze dostarczany parametr akcji, domyślnie "export"
            string akcja = "export";
            bool szyfrujHasla = checkSzyfrujHasla.IsChecked ?? false;

            // Dynamiczne budowanie sugerowanej nazwy pliku na podstawie nazwy profilu
            if (nazwaProfilu != null && txtNazwaPliku != null)
            {
                // Invalid file-name characters and spaces both become underscores; for example the
                // profile "Sklep A/B" gives "Sklep_A_B" and the suggestion
                // "EksportStanow_nexo_Sklep_A_B".
                string bezpiecznyProfil = string.Join("_", nazwaProfilu.Split(Path.GetInvalidFileNameChars())).Replace(" ", "_");
                // Only a name that is empty or still carries one of the automatic prefixes is
                // replaced, so a name typed by the user survives later profile or field changes.
                if (string.IsNullOrEmpty(txtNazwaPliku.Text) ||
                    txtNazwaPliku.Text.StartsWith("EksportStanow_nexo_") ||
                    txtNazwaPliku.Text.StartsWith("Eksport_"))
                {
                    txtNazwaPliku.Text = $"EksportStanow_nexo_{bezpiecznyProfil}";
                }
            }

            // Dynamiczne wykrywanie ścieżki wystartowanego pliku
            string sciezkaDoPliku = Process.GetCurrentProcess().MainModule.FileName;

            StringBuilder sb = new StringBuilder();
            // The executable path is wrapped in plain quotes, not passed through Cytuj;
            // btnUtworzSkrot_Click cuts off exactly this prefix, so the two must stay identical.
            sb.Append($"\"{sciezkaDoPliku}\" ");
            sb.Append($"-serwer {Cytuj(serwer)} ");
            sb.Append($"-baza {Cytuj(baza)} ");
            sb.Append($"-login {Cytuj(loginNexo)} ");

            // -enc is written before -haslo and also governs -sqlpass, so both passwords are
            // either encoded or both are plain.
            if (szyfrujHasla)
            {
                sb.Append($"-enc ");
                string haslo = ZakodujBase64(hasloNexo);

                sb.Append($"-haslo {Cytuj(haslo)} ");
            }
            else
            {
                sb.Append($"-haslo {Cytuj(hasloNexo)} ");
            }

            // Windows authentication replaces the SQL user and password pair with the single
            // -autentykacja flag.
            if (autoryzacjaWindows)
            {
                sb.Append($"-autentykacja ");
            }
            else
            {
                sb.Append($"-sqluser {Cytuj(sqlUser)} ");
                if (szyfrujHasla)
                {
                    string sqlPassZakodowane = ZakodujBase64(sqlPass);
                    sb.Append($"-sqlpass {Cytuj(sqlPassZakodowane)} ");
                }
                else
                {
                    sb.Append($"-sqlpass {Cytuj(sqlPass)} ");
                }
            }

            sb.Append($"-nip {Cytuj(nip)} ");
            sb.Append($"-klucz {Cytuj(klucz)} ");
            sb.Append($"-profil {Cytuj(nazwaProfilu)} ");
            // The last argument has no trailing space, unlike all the others.
            sb.Append($"-akcja {Cytuj(akcja)}");

            if (txtPolecenie != null)
            {
                txtPolecenie.Text = sb.ToString();
            }
        }

        // Kopiowanie do schowka
        private void btnKopiuj_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Clipboard.SetText(txtPolecenie.Text);
            string komunikat = "Polecenie skopiowano do schowka.";
            // Because && binds tighter than ||, the warning appears when a Nexo password is set,
            // or when an SQL password is set and SQL authentication is in use; an indeterminate
            // encoding checkbox gives no warning.
            if (checkSzyfrujHasla.IsChecked == false && (!string.IsNullOrEmpty(passNexo.Password) || !string.IsNullOrEmpty(passSql.Password) && checkAutentykacja.IsChecked == false))
            {
                komunikat += "\n\nOSTRZEŻENIE: Hasła zostały skopiowane jako czysty tekst!";
            }
            System.Windows.MessageBox.Show(komunikat, "Skopiowano", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        // Pliku skrótu .lnk z dynamiczną nazwą
        private void btnUtworzSkrot_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Dynamiczne pobieranie ścieżki aplikacji
                string sciezkaDoAplikacji = Process.GetCurrentProcess().MainModule.FileName;

                // Pobranie nazwy pliku z pola tekstowego, z czyszczeniem niedopuszczalnych znaków
                string sugerowanaNazwaPliku = string.IsNullOrWhiteSpace(txtNazwaPliku.Text) ? "Eksport" : txtNazwaPliku.Text;
                // Invalid file-name characters become underscores, but spaces are kept here,
                // unlike in the suggestion built by UpdateCommand.
                string bezpiecznaNazwaPliku = string.Join("_", sugerowanaNazwaPliku.Split(Path.GetInvalidFileNameChars()));

                // Okno wyboru miejsca zapisu
                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.Filter = "Skrót (*.lnk)|*.lnk";
                saveFileDialog.FileName = bezpiecznaNazwaPliku + ".lnk";
                saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

                if (saveFileDialog.ShowDialog() != true) return;

                string sciezkaDoLnk = saveFileDialog.FileName;

                // Tworzenie skrótu przy użyciu starszego ProgID bez wymogu dodatkowych referencji
                Type shellType = Type.GetTypeFromProgID("WScript.Shell");
                // If the ProgID is not registered, the handler reports it and returns before any
                // file is written.
                if (shellType == null)
                {
                    System.Windows.MessageBox.Show("Nie można utworzyć skrótu: brak dostępu do WScript.Shell w systemie.", "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Late-bound COM calls through dynamic; CreateShortcut only builds the object in
                // memory, and the .lnk file is written by Save.
                dynamic shell = Activator.CreateInstance(shellType);
                dynamic scr = shell.CreateShortcut(sciezkaDoLnk);

                // Opis skrótu na podstawie nazwy profilu
                var wybranyProfil = comboProfilEksportu.SelectedItem as ProfilUstawien;
                string nazwaProfilu = wybranyProfil?.NazwaProfilu ?? "Eksporter stanów";

                scr.Description = "Skrót wsadowy do eksportera stanów: " + nazwaProfilu;
                scr.TargetPath = sciezkaDoAplikacji;
                // ",0" selects the first icon resource of the executable.
                scr.IconLocation = sciezkaDoAplikacji + ",0";

                string polecenie = txtPolecenie.Text;
                string startTag = "\"" + sciezkaDoAplikacji + "\" ";
                // The executable already goes into TargetPath, so only the text after the quoted
                // path and its space is kept; Substring throws when the text is shorter than that
                // prefix, and the catch below reports it.
                string argumenty = polecenie.Substring(startTag.Length);

                scr.Arguments = argumenty;
                scr.Save();

                string komunikat = "Skrót został pomyślnie utworzony.\n\nZapisano w: " + sciezkaDoLnk;
                if (checkSzyfrujHasla.IsChecked == false && (!string.IsNullOrEmpty(passNexo.Password) || !string.IsNullOrEmpty(passSql.Password) && checkAutentykacja.IsChecked == false))
                {
                    komunikat += "\n\nOSTRZEŻENIE: Hasła w skrócie są zapisane jako czysty tekst!";
                }
                System.Windows.MessageBox.Show(komunikat, "Utworzono skrót", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Nie udało się utworzyć skrótu: " + ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // Pliku wsadowej .bat z dynamiczną nazwą
        private void btnUtworzBat_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Przygotowanie sugerowanej nazwy pliku
                string sugerowanaNazwaPliku = string.IsNullOrWhiteSpace(txtNazwaPliku.Text) ? "Eksport" : txtNazwaPliku.Text;
                string bezpiecznaNazwaPliku = string.Join("_", sugerowanaNazwaPliku.Split(Path.GetInvalidFileNameChars()));

                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.Filter = "Plik wsadowy (*.bat)|*.bat";
                saveFileDialog.FileName = bezpiecznaNazwaPliku + ".bat";
                saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

                if (saveFileDialog.ShowDialog() != true) return;

                string sciezkaDoBat = saveFileDialog.FileName;
                string polecenie = txtPolecenie.Text;

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("@echo off");
                // Switches the console code page to UTF-8 so cmd reads the file's non-ASCII
                // characters the same way they were written.
                sb.AppendLine("chcp 65001 >nul");
                sb.AppendLine("echo Uruchamiam proces Eksportu...");
                // The command is escaped for cmd only here; the shortcut and the clipboard receive
                // the unescaped text.
                sb.AppendLine(DlaPlikuBat(polecenie));
                sb.AppendLine("echo.");
                sb.AppendLine("echo Operacja zakonczona.");

                // UTF-8 is written without a byte-order mark, since cmd would read the mark as
                // part of the first line.
                File.WriteAllText(sciezkaDoBat, sb.ToString(), new System.Text.UTF8Encoding(false));

                string komunikat = "Plik wsadowy .bat został pomyślnie utworzony.\n\nZapisano w: " + sciezkaDoBat +
                    "\n\nTen plik jest zalecany do użycia w Harmonogramie Zadań Windows (Task Scheduler), ponieważ poprawnie przekazuje wszystkie argumenty.";
                // Same warning condition as in btnKopiuj_Click.
                if (checkSzyfrujHasla.IsChecked == false && (!string.IsNullOrEmpty(passNexo.Password) || !string.IsNullOrEmpty(passSql.Password) && checkAutentykacja.IsChecked == false))
                {
                    komunikat += "\n\nOSTRZEŻENIE: Hasła w pliku .bat są zapisane jako czysty tekst!";
                }

                System.Windows.MessageBox.Show(komunikat, "Utworzono plik wsadowy", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Nie udało się utworzyć pliku .bat: " + ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
