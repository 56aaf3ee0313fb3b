/*
 * Drives the start-up screen that collects SQL Server connection settings, an operator and a
 * license key, then opens MainWindow; given a dictionary of command-line arguments, it does the
 * same start without showing this window. On the interactive path, Window_Loaded restores saved
 * settings, fills the database list through testButton_Click and checks the license, and the
 * selection handlers then read the chosen database's version and operators with queries built on
 * PobierzDanePolaczeniaSQL. Saved connection profiles live in eight parallel, semicolon-joined
 * settings strings that must stay index-aligned. Adaptation to the database version runs on a
 * BackgroundWorker and needs administrator rights, otherwise ElevateApp is called. The field demo,
 * set by SprawdzLicencje, decides whether MainWindow starts in demo mode.
 */
using Microsoft.Data.SqlClient;
using Microsoft.Web.WebView2.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Interaction logic for StartWindow.xaml
    /// </summary>
    public partial class StartWindow : Window
    {
        /// <summary>
        /// Set just before MainWindow is created from this window; from then on
        /// dostosujButton_Click_ver2 refuses to adapt until the program is started again.
        /// </summary>
        private bool uruchomBylKlikniety = false;

        private static bool przekierowywac = false;
        /// <summary>
        /// Set by the argument-dictionary constructor, and true only after HandleBatchStartup has
        /// created and shown MainWindow.
        /// </summary>
        public bool UruchomionoWsadowo { get; private set; } = false;
        public MainWindow mainWindow;
        /// <summary>
        /// uruchomButton_Click replaces this with a new LoadingWindow before each start attempt and
        /// closes it once the attempt ends.
        /// </summary>
        private LoadingWindow loadW = new LoadingWindow();
        /// <summary>
        /// Starts true and becomes false only in SprawdzLicencje, for a license whose key matches,
        /// has not expired and is not blocked. uruchomButton_Click passes it to MainWindow and asks
        /// for confirmation while it is true.
        /// </summary>
        private bool demo = true;

        /// <summary>
        /// The eight lists below form one table stored column by column: position i in every list
        /// belongs to profile i shown in profileListBox. dodajButton_Click and usunButton_Click
        /// change all of them at the same index and write each back joined with ';', which keeps
        /// the lists the same length.
        /// </summary>
        private List<string> serwery = new List<string>(Nexo_Import_Towarow_XLS.Properties.Settings.Default.serwery.Split(';'));
        private List<string> sqlusery = new List<string>(Nexo_Import_Towarow_XLS.Properties.Settings.Default.sqlusery.Split(';'));
        private List<string> sqlpassy = new List<string>(Nexo_Import_Towarow_XLS.Properties.Settings.Default.sqlpassy.Split(';'));
        private List<string> podmioty = new List<string>(Nexo_Import_Towarow_XLS.Properties.Settings.Default.podmioty.Split(';'));
        /// <summary>
        /// Holds "T" for Windows authentication and "N" for a SQL login per profile;
        /// profileListBox_SelectionChanged treats anything other than "T" as unchecked.
        /// </summary>
        private List<string> autentykacje = new List<string>(Nexo_Import_Towarow_XLS.Properties.Settings.Default.autentykacje.Split(';'));
        private List<string> nipy = new List<string>(Nexo_Import_Towarow_XLS.Properties.Settings.Default.nipy.Split(';'));
        private List<string> klucze = new List<string>(Nexo_Import_Towarow_XLS.Properties.Settings.Default.klucze.Split(';'));
        private List<string> loginy = new List<string>(Nexo_Import_Towarow_XLS.Properties.Settings.Default.loginy.Split(';'));
        /// <summary>
        /// Operators of the selected database, rebuilt by each login-loading method and bound to
        /// operatorzyComboBox, which shows Nazwa and uses Login as the selected value.
        /// </summary>
        private List<NexoUzytkownik> userzy = new List<NexoUzytkownik>();

        /// <summary>
        /// Runs Dostosowywacz2.Dostosuj away from the UI thread; BackgroundWorker raises
        /// RunWorkerCompleted back on the thread that called RunWorkerAsync, so the completion
        /// handler can touch controls.
        /// </summary>
        private BackgroundWorker bgDostosowywania = new BackgroundWorker();
        private BackgroundWorker bgUruchamiania = new BackgroundWorker();

        /// <summary>
        /// Copied from textBoxNip when adaptation starts, so the worker thread can send the NIP
        /// with an error log without reading the text box.
        /// </summary>
        string nipLicencji = "";


        /// <summary>
        /// Interactive constructor. When dostosuj is true, Window_Loaded tries the adaptation
        /// immediately if the process has administrator rights.
        /// </summary>
        public StartWindow(bool dostosuj = false)
        {
            InitializeComponent();
            _dostosuj = dostosuj;
            // Subscribed in code, so every selection change in the database list refreshes the
            // version label and reloads the operator list.
            podmiotyComboBox.SelectionChanged += OnPodmiotyComboBoxChanged;
            labelWersja.Text = "Wersja eksportera: " + UstawieniaGlobalne.Wersja;
            // Not awaited: the method runs until its first await and returns, and the version
            // label is recoloured later, when the server answers.
            PobierzInfoWersji();
            bgDostosowywania.WorkerReportsProgress = true;
            bgDostosowywania.DoWork += BgDostosowywania_DoWork;
            bgDostosowywania.RunWorkerCompleted += BgDostosowywania_RunWorkerCompleted;

            // Also returns at its first await; WebView2 setup finishes asynchronously after the
            // window has been built.
            InitializeWebView2Manually();
        }

        /// <summary>
        /// Batch constructor. It does not call InitializeComponent, so the controls of this window
        /// are not created; its only job is to start MainWindow from the arguments.
        /// </summary>
        public StartWindow(Dictionary<string, string> args)
        {
            _batchArgs = args;
            try
            {
                // HandleBatchStartup either shows MainWindow and returns true or throws; a throw
                // lands in the catch below, which records the error and shuts the application
                // down.
                if (this.HandleBatchStartup())
                {
                    this.UruchomionoWsadowo = true; // Ustawiamy flagę na sukces
                }
                else
                {
                    this.UruchomionoWsadowo = false; // Sygnał do zamknięcia StartWindow
                }
            }
            catch (Exception ex)
            {
                // Obsługa krytycznych błędów startu wsadowego
                this.UruchomionoWsadowo = false; // Sygnał do zamknięcia StartWindow
                // File.WriteAllText replaces any earlier file with the same name in the data
                // folder, so only the latest startup error is kept there; the error is then also
                // passed to LogManager.
                File.WriteAllText(Path.Combine(UstawieniaGlobalne.SciezkaDoDanych, "batch_startup_error.log"),
                                  $"Błąd krytyczny startu wsadowego: {ex.Message}\n{ex.StackTrace}");
                LogManager.Zaloguj("Błąd krytyczny startu wsadowego", true, ex); // Użycie LogManager
                // Shutdown ends the WPF application; the return stops the constructor from running
                // any further.
                Application.Current.Shutdown();
                return;
            }
        }

        /// <summary>
        /// Obsługuje ręczną inicjalizację WebView2 z dedykowanym folderem danych.
        /// Wywoływana z konstruktora StartWindow (już na głównym wątku UI).
        /// </summary>
        private async void InitializeWebView2Manually()
        {
            // Both awaits are inside this try because an async void method has no caller that
            // could observe an exception.
            try
            {
                // Przygotuj ścieżkę i folder danych
                string webView2FolderName = UstawieniaGlobalne.IsAdministrator()
                    ? "WebView2_Admin"
                    : "WebView2_Main";

                string userDataPath = Path.Combine(UstawieniaGlobalne.SciezkaDoDanych, webView2FolderName);
                // CreateDirectory does nothing when the folder already exists, so later starts
                // reuse the same data folder.
                Directory.CreateDirectory(userDataPath); // Utwórz folder, jeśli nie istnieje

                // Ręcznie utwórz środowisko WebView2
                var environment = await CoreWebView2Environment.CreateAsync(
                    browserExecutableFolder: null,  // Użyje dostarczonego runtime'u
                    userDataFolder: userDataPath
                );

                // Zainicjuj kontrolkę WebView2 za pomocą utworzonego środowiska
                // Dalsza konfiguracja odbywa się w WebView_CoreWebView2InitializationCompleted.
                await webView.EnsureCoreWebView2Async(environment);
            }
            catch (Exception ex)
            {
                // Obsługa błędów podczas ręcznej inicjalizacji
                LogManager.Zaloguj("Błąd ręcznej inicjalizacji WebView2: " + ex.Message, isCritical: true, ex);
                // A failure while creating or attaching the environment replaces the browser area
                // with a text placeholder, and the rest of the window stays usable.
                ShowWebViewPlaceholder("Błąd inicjalizacji (Create/Ensure): " + ex.Message);
            }
        }

        /// <summary>
        /// Pokazuje element zastępczy i ukrywa WebView2.
        /// </summary>
        private void ShowWebViewPlaceholder(string message)
        {
            // Zapewnij wykonanie na głównym wątku UI.
            Dispatcher.BeginInvoke(new Action(() => {
                // The work is queued with BeginInvoke, so callers on any thread return at once and
                // the visibility change happens later on the UI thread. Errors are logged here and
                // not thrown, because no caller waits for the result.
                try
                {
                    // --- Zarządzanie widocznością kontrolek ---
                    // 1. Ukryj WebView2 (jeśli jego kontrolka istnieje)
                    if (webView != null)
                    {
                        webView.Visibility = Visibility.Collapsed;
                    }

                    // 2. Pokaż kontener zastępczy (jeśli istnieje)
                    if (webViewPlaceholder != null)
                    {
                        webViewPlaceholder.Visibility = Visibility.Visible;
                    }

                    // 3. Ustaw tekst komunikatu (jeśli etykieta tekstowa istnieje)
                    if (webViewPlaceholderText != null)
                    {
                        webViewPlaceholderText.Text = message;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Zaloguj("Błąd podczas pokazywania elementu zastępczego WebView2: " + ex.Message, isCritical: true, ex);
                }
            }));
        }

        /// <summary>
        /// Asks the version server for the newest published version of this add-on on a thread-pool
        /// thread; the await resumes on the UI thread, so the label is changed directly afterwards.
        /// Any failure, including a null answer, is swallowed and the label keeps its default look.
        /// </summary>
        private async void PobierzInfoWersji()
        {
            try
            {
                UstawieniaGlobalne.InfoOWersji = await Task.Run(() => UstawieniaGlobalne.ApiZenrilor.PobierzInfoWersji(UstawieniaGlobalne.Pobierz_DaneDodatku().Symbol));
                // InfoOWersji[0] holds the newest version string; without it nothing is compared.
                if (UstawieniaGlobalne.InfoOWersji[0] != null)
                {
                    try
                    {
                        // Both versions are compared part by part, so "1.2.10" is older than
                        // "1.3.0".
                        Version w1 = Version.Parse(UstawieniaGlobalne.Wersja);
                        // Version.Parse throws on text that is not dotted numbers, and the empty
                        // catch below then leaves the label as it was.
                        Version w2 = Version.Parse(UstawieniaGlobalne.InfoOWersji[0]);
                        labelWersja.ToolTip = new ToolTip();
                        // Example: local 1.4.0 and server 1.4.0 give green text; local 1.3.9
                        // against server 1.4.0 gives red text with "!" appended. A local version
                        // newer than the server's leaves the colour unchanged, with an empty
                        // tooltip.
                        if (w2 == w1)
                        {
                            labelWersja.Foreground = System.Windows.Media.Brushes.DarkGreen;
                            (labelWersja.ToolTip as ToolTip).Content = "Masz aktualna wersję eksportera";
                        }
                        else if (w1 < w2)
                        {
                            labelWersja.Foreground = System.Windows.Media.Brushes.DarkRed;
                            labelWersja.Text = labelWersja.Text + "!";
                            (labelWersja.ToolTip as ToolTip).Content = "Dostępna jest nowsza wersja eksportera - " + UstawieniaGlobalne.InfoOWersji[0];
                        }
                    }
                    catch
                    { }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The order matters. Profiles are listed, saved settings go into the controls, and the
        /// database list is filled by a connection test only once an adaptation has been recorded.
        /// The requested adaptation runs next, and the license is checked last, so demo reflects
        /// the NIP and key just restored.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ladujNipy();
            try
            {
                // An exception while restoring settings or testing the connection is shown, but
                // the adaptation and license steps below still run.
                serwerTextBox.Text = Nexo_Import_Towarow_XLS.Properties.Settings.Default.serwer;
                autentykacjaCheckBox.IsChecked = Nexo_Import_Towarow_XLS.Properties.Settings.Default.autentykacja;
                userTextBox.Text = Nexo_Import_Towarow_XLS.Properties.Settings.Default.sqluser;
                hasloTextBox.Password = Nexo_Import_Towarow_XLS.Properties.Settings.Default.sqlpass;
                podmiotyComboBox.Text = Nexo_Import_Towarow_XLS.Properties.Settings.Default.podmiot;
                // The saved login is matched against either the login or the display name, because
                // profiles store the operator by its displayed text.
                NexoUzytkownik zUzytkownik = userzy.Where(u => u.Login == Nexo_Import_Towarow_XLS.Properties.Settings.Default.login || u.Nazwa == Nexo_Import_Towarow_XLS.Properties.Settings.Default.login).FirstOrDefault();
                if (zUzytkownik != null)
                    operatorzyComboBox.SelectedItem = zUzytkownik;
                labelWersjaDostosowana.Content = Nexo_Import_Towarow_XLS.Properties.Settings.Default.dostosowano_DoWersji;
                textBoxNip.Text = Nexo_Import_Towarow_XLS.Properties.Settings.Default.nip;
                textBoxKlucz.Text = Nexo_Import_Towarow_XLS.Properties.Settings.Default.klucz;
                // Testing the connection here fills the database list and, through it, the version
                // label and operators that uruchomButton_Click later relies on.
                if (Nexo_Import_Towarow_XLS.Properties.Settings.Default.dostosowano)
                    testButton_Click(null, null);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            if (_dostosuj)
            {
                // The test runs first so that the database list and its version are filled before
                // dostosujButton_Click_ver2 reads them; the null sender there skips saving the UI.
                if (UstawieniaGlobalne.IsAdministrator())
                {
                    testButton_Click(null, null);
                    MessageBox.Show("Program został uruchomiony z uprawnieniami administratora. Teraz nastąpi próba dostosowywania.", "Możesz dostosować", MessageBoxButton.OK, MessageBoxImage.Information);
                    dostosujButton_Click_ver2(null, null);
                }
                else
                    MessageBox.Show("Program NIE został uruchomiony z uprawnieniami administratora. Poproś administratora systemu o dostęp na czas dostosowywania.", "Brak uprawnień administratora", MessageBoxButton.OK, MessageBoxImage.Warning);

            }

            // A null sender passes false as wymusPobranieZSerwera to SprawdzLicencje; only a real
            // click on the license button passes true.
            buttonSprawdzLicencje_Click(null, null);
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
        }

        private void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            if (webView == null || webView.CoreWebView2 == null) return;
            // Successful loads need nothing; only failed navigations are inspected.
            if (e.IsSuccess == false)
            {
                switch (e.WebErrorStatus)
                {
                    // Te statusy są ignorowane:
                    case CoreWebView2WebErrorStatus.ErrorHttpInvalidServerResponse:
                    case CoreWebView2WebErrorStatus.Disconnected:
                        break;
                    // Błędy połączenia lub braku serwera:
                    case CoreWebView2WebErrorStatus.Timeout: // Przekroczono czas oczekiwania
                    case CoreWebView2WebErrorStatus.ConnectionAborted:
                    case CoreWebView2WebErrorStatus.ConnectionReset:
                    case CoreWebView2WebErrorStatus.CannotConnect:
                    // These are all connection-level failures, so a fixed local HTML message
                    // replaces the browser's own error page.
                    case CoreWebView2WebErrorStatus.HostNameNotResolved: // Nie znaleziono DNS
                        {
                            // Jeśli wykryliśmy błąd połączenia, zastępujemy zawartość stroną błędu:
                            try
                            {
                                string errorContent = "<html><body style='font-family: Arial; text-align: center; margin-top: 50px;'>Brak połączenia z serwerem promocji.<br/>Sprawdź swoje połączenie internetowe.</body></html>";
                                // A failure to show the replacement page is ignored, and the
                                // failed page stays.
                                webView.CoreWebView2.NavigateToString(errorContent);
                            }
                            catch { /* Zignoruj */ }
                            break; // Wychodzimy z bloku switch, błąd połączenia został obsłużony.
                        }
                    default:
                        // Dla innych kodów błędów nie wyświetlamy strony zastępczej.
                        return; // Wychodzimy z metody, nie robiąc nic.
                }
            }
        }

        private void CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            // Setting Handled stops WebView2 from opening its own popup window. Only absolute http
            // or https addresses are passed on to the system; any other request is dropped without
            // a message.
            e.Handled = true; // Oznaczamy, że to my obsłużyliśmy zdarzenie
            try
            {
                if (Uri.TryCreate(e.Uri, UriKind.Absolute, out Uri adres) &&
                    (adres.Scheme == Uri.UriSchemeHttp || adres.Scheme == Uri.UriSchemeHttps))
                {
                    // UseShellExecute lets the operating system open the address with the default
                    // browser.
                    Process.Start(new ProcessStartInfo(adres.AbsoluteUri) { UseShellExecute = true });
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Nie można otworzyć linku: " + ex.Message);
            }
        }

        /// <summary>
        /// Rebuilds the profile list from nipy, so each profile appears under its NIP, and list
        /// index i matches index i in every parallel list.
        /// </summary>
        private void ladujNipy()
        {
            profileListBox.Items.Clear();
            for (int i = 0; i < nipy.Count; i++)
                profileListBox.Items.Add(nipy[i]);
        }

        /// <summary>
        /// Builds the connection from the current control values only. No database is set, so every
        /// query names its database explicitly. With Windows authentication the user and password
        /// are left out, for example a checked box gives Integrated Security=True with no UserID.
        /// </summary>
        private SqlConnectionStringBuilder PobierzDanePolaczeniaSQL()
        {
            SqlConnectionStringBuilder parametrySql = new SqlConnectionStringBuilder();
            parametrySql.DataSource = serwerTextBox.Text;
            parametrySql.IntegratedSecurity = (bool)autentykacjaCheckBox.IsChecked;
            if (!parametrySql.IntegratedSecurity)
            {
                parametrySql.UserID = userTextBox.Text;
                parametrySql.Password = hasloTextBox.Password;
            }
            // The connection is not encrypted, and the server certificate is not validated.
            parametrySql.TrustServerCertificate = true;
            parametrySql.Encrypt = false;
            return parametrySql;
        }

        private void testButton_Click(object sender, RoutedEventArgs e)
        {
            using (SqlConnection con = new SqlConnection(PobierzDanePolaczeniaSQL().ConnectionString))
            {
                try
                {
                    // Opening the connection proves the settings work; any failure here or later
                    // in the block marks the status as not connected and shows the error text.
                    con.Open();
                    statusLabel.Content = "Status: Połączony";
                    statusLabel.Foreground = new SolidColorBrush(Colors.DarkGreen);
                    podmiotyComboBox.Items.Clear();
                    DataTable tablicaInformacyjna = con.GetSchema();
                    // GetSchema("Databases") returns one row per database on the server, with the
                    // name in the database_name column.
                    using (DataTable dataTable = con.GetSchema("Databases"))
                    {
                        foreach (DataRow row in dataTable.Rows)
                        {
                            string nazwaBazyDanych = row.Field<string>("database_name");
                            // The listed system databases are skipped, and only names with the
                            // prefix tested below are offered for selection.
                            if (!nazwaBazyDanych.Equals("master") && !nazwaBazyDanych.Equals("tempdb") &&
                                (!nazwaBazyDanych.Equals("model")) && !nazwaBazyDanych.Equals("msdb") &&
                                (!nazwaBazyDanych.Equals("InsERT_Launcher")))
                            {
                                if (nazwaBazyDanych.StartsWith("Nexo_"))
                                    podmiotyComboBox.Items.Add(nazwaBazyDanych);
                            }
                        }
                    }
                    // The database saved in settings is preferred. Setting SelectedIndex also
                    // raises OnPodmiotyComboBoxChanged, which reads the version and operators as
                    // well.
                    if (podmiotyComboBox.Items.Contains(Nexo_Import_Towarow_XLS.Properties.Settings.Default.podmiot))
                    {
                        podmiotyComboBox.SelectedIndex = podmiotyComboBox.Items.IndexOf(Nexo_Import_Towarow_XLS.Properties.Settings.Default.podmiot);
                        try
                        {
                            labelWersjaWybranegoPodmiotu.Content = WersjaPodmiotu(podmiotyComboBox.Text);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Błąd podczas pobierania wersji podmiotu nexo: " + ex.Message);
                        }
                        zaladujLoginyPodmiotu(podmiotyComboBox.Text);
                    }
                    else if (podmiotyComboBox.Items.Count > 0 && podmiotyComboBox.Text == "")
                    {
                        podmiotyComboBox.SelectedIndex = 0;
                        zaladujLoginyPodmiotu(podmiotyComboBox.Text);
                    }
                }
                catch (Exception ex)
                {
                    statusLabel.Content = "Status: Niepołączony";
                    statusLabel.Foreground = new SolidColorBrush(Colors.DarkRed);
                    MessageBox.Show(ex.Message, "Nie można połączyć", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                try
                {
                    if (con.State == ConnectionState.Open)
                        con.Close();
                    con.Dispose();
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Loads the operators of one database into operatorzyComboBox. It does nothing for an
        /// empty name, and it swallows SQL errors, leaving the list as it was before the failing
        /// step.
        /// </summary>
        private void zaladujLoginyPodmiotu(string podmiot)
        {
            if (podmiot != "")
            {
                using (SqlConnection con = new SqlConnection(PobierzDanePolaczeniaSQL().ConnectionString))
                {
                    try
                    {
                        con.Open();
                        // The database name goes into a bracketed identifier with ']' doubled, so
                        // a]b becomes [a]]b] and cannot end the bracket early. Only operators with
                        // Ukryty=0 and IsInRecycleBin=0 are listed, sorted by display name.
                        using (SqlCommand cmd = new SqlCommand("select Login, Nazwa from [" + podmiot.Replace("]", "]]") + "].[ModelDanychContainer].[Uzytkownicy] WHERE Ukryty=0 AND IsInRecycleBin=0 ORDER BY Nazwa", con))
                        using (SqlDataAdapter sqlAdapter = new SqlDataAdapter(cmd))
                        using (DataTable dataTable = new DataTable())
                        {
                            sqlAdapter.Fill(dataTable);
                            // The combo box is unbound, userzy is rebuilt as a new list, and the
                            // combo box is bound again, so it shows only the new operators.
                            operatorzyComboBox.ItemsSource = null;
                            userzy = new List<NexoUzytkownik>();
                            for (int i = 0; i < dataTable.Rows.Count; i++)
                                userzy.Add(new NexoUzytkownik(dataTable.Rows[i]["Login"].ToString(), dataTable.Rows[i]["Nazwa"].ToString()));
                            operatorzyComboBox.ItemsSource = userzy;
                            operatorzyComboBox.DisplayMemberPath = "Nazwa";
                            operatorzyComboBox.SelectedValuePath = "Login";
                            // The first operator is selected by default, and the saved login
                            // replaces it when that login exists in this database.
                            if (operatorzyComboBox.Items.Count > 0)
                                operatorzyComboBox.SelectedIndex = 0;
                            NexoUzytkownik zUzytkownik = userzy.Where(u => u.Login == Nexo_Import_Towarow_XLS.Properties.Settings.Default.login).FirstOrDefault();
                            if (zUzytkownik != null)
                                operatorzyComboBox.SelectedItem = zUzytkownik;
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Closed in finally, so the connection ends even after an error that was
                        // swallowed.
                        if (con.State == ConnectionState.Open)
                            con.Close();
                    }
                }
            }
        }

        /// <summary>
        /// AddedItems holds the newly selected database name. When a selection is cleared it is
        /// empty, the name stays "" and zaladujLoginyPodmiotu returns without querying.
        /// </summary>
        private void OnPodmiotyComboBoxChanged(object sender, SelectionChangedEventArgs e)
        {
            string podmiot = "";
            if (e.AddedItems.Count > 0)
            {
                // Items are the database name strings added by testButton_Click.
                podmiot = e.AddedItems[0] as string;
                try
                {
                    // WersjaPodmiotu swallows its own SQL errors and returns a placeholder, so
                    // this catch only sees failures outside its query, such as building the
                    // connection.
                    labelWersjaWybranegoPodmiotu.Content = WersjaPodmiotu(podmiot);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Błąd podczas pobierania wersji podmiotu nexo: " + ex.Message);
                }
            }
            zaladujLoginyPodmiotu(podmiot);
        }

        /// <summary>
        /// Starting is allowed only after an adaptation has been recorded in settings. The license
        /// is checked again, the user confirms when the database version differs from the adapted
        /// one, versions below 58 are refused, and an operator must be selected; then MainWindow
        /// opens as a modal dialog while this window is hidden.
        /// </summary>
        private void uruchomButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a recorded adaptation, only the instructions in the else branch are
                // shown and nothing is started.
                if (Nexo_Import_Towarow_XLS.Properties.Settings.Default.dostosowano)
                {

                    // Checked again with a null sender, so demo matches the NIP and key currently
                    // entered before MainWindow receives it.
                    buttonSprawdzLicencje_Click(null, null);

                    MessageBoxResult result = MessageBoxResult.Yes;
                    if (Nexo_Import_Towarow_XLS.Properties.Settings.Default.dostosowano_DoWersji != null &&
                        Nexo_Import_Towarow_XLS.Properties.Settings.Default.dostosowano_DoWersji != "" &&
                        labelWersjaWybranegoPodmiotu.Content.ToString().Contains(Nexo_Import_Towarow_XLS.Properties.Settings.Default.dostosowano_DoWersji) == false)
                    {
                        result = MessageBox.Show($"Wersja wybranego podmiotu różni się od wersji, do której dostosowany jest Eksporter.\n\nAby dostosować program do wybranej wersji użyj przycisku \"Dostosuj do wersji podmiotu\".\n\nCzy na pewno chcesz kontynuować uruchamianie?", "Uwaga", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                    }
                    if (result == MessageBoxResult.Yes)
                    {
                        // WersjaNexoNowszaNiz reads labelWersjaWybranegoPodmiotu and returns true
                        // when the label cannot be parsed.
                        if (WersjaNexoNowszaNiz(58.0M) == false)
                        {
                            throw new Exception("Moduł przeznaczony jest do współpracy z nexo w wersji od 58. Należy zaktualizować nexo lub pobrać starszą wersję modułu.");
                        }
                        // An empty selected login stops here without a message and without
                        // starting anything.
                        if (operatorzyComboBox.SelectedValue.ToString() != "")
                        {
                            // With a valid license the start goes ahead directly; in demo mode the
                            // user must confirm, and declining only closes the loading window.
                            if ((!demo) || (demo && MessageBox.Show($"Brak ważnej licencji. Program zostanie uruchomiony w wersji demo. Czy chcesz kontynuować?", "Czy uruchomić demo?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes))
                            {
                                // A new LoadingWindow is made for each attempt, because the
                                // previous one was closed at the end of the last attempt.
                                loadW = new LoadingWindow();
                                loadW.KomunikatLabel.Content = "Uruchamianie Subiekta nexo PRO.";
                                loadW.ProgressBar.Visibility = Visibility.Hidden;
                                loadW.Show();
                                try
                                {
                                    // Ustawiamy dane startowe
                                    DanePolaczeniaZeStartu.Ustaw(serwerTextBox.Text, podmiotyComboBox.Text, operatorzyComboBox.SelectedValue.ToString(), hasloOpTextBox.Password,
                                        autentykacjaCheckBox.IsChecked.Value, userTextBox.Text, hasloTextBox.Password);
                                    // The connection data are handed over through
                                    // DanePolaczeniaZeStartu before MainWindow is built, and the
                                    // UI settings are saved so the next start restores them.
                                    ZapiszUstawieniaUI();
                                    // Set before MainWindow is created, so adaptation is refused
                                    // from now on, even if creating MainWindow fails.
                                    uruchomBylKlikniety = true;
                                    MainWindow mw = new MainWindow(demo, textBoxNip.Text, podmiotyComboBox.Text, labelWersjaWybranegoPodmiotu.Content.ToString(), null, null);
                                    // Hidden, not closed: Window_Closing ends the whole process,
                                    // so closing would end MainWindow too. ShowDialog blocks here
                                    // until MainWindow closes.
                                    Hide();
                                    loadW.Hide();
                                    mw.ShowDialog();
                                }
                                catch (Exception ex)
                                {
                                    loadW.Hide();
                                    MessageBox.Show(ex.Message, "Błąd uruchomienia nexo pro", MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                            }
                            // Closes the loading window on every path through the operator branch:
                            // after the dialog returns, after a start error, or when demo is
                            // declined.
                            loadW.Close();
                        }
                    }
                }
                else
                {
                    MessageBox.Show("To Twoje pierwsze uruchomienie, więc musisz dostosować eksporter do wersji nexo. Zrobisz to następujaco:\n\n1. Ustaw parametry połączenia z serwerem bazy danych (takie same, jak przy uruchamianiu nexo).\n2. Naciśnij przycisk \"Testuj połączenie\", by sprawdzić poprawność parametrów.\n3. Wybierz podmiot, do którego eksporter ma się podłączyć.\n4. Naciśnij przycisk \"Dostosuj do wersji podmiotu\", aby dostosować program do Twojej wersji nexo.\n\nPo tej operacji będziesz mógł już korzystać z programu.", "Dostosuj program do nexo", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd podczas uruchamiania:\n\n" + ex.Message, "Błąd uruchamiania", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Saves the connection fields, selected database, operator login, NIP and key, and ignores
        /// any failure. Database and login come from SelectedValue, so with nothing selected they
        /// are saved as null.
        /// </summary>
        private void ZapiszUstawieniaUI()
        {
            try
            {
                Nexo_Import_Towarow_XLS.Properties.Settings.Default.serwer = serwerTextBox.Text;
                Nexo_Import_Towarow_XLS.Properties.Settings.Default.autentykacja = (bool)autentykacjaCheckBox.IsChecked;
                Nexo_Import_Towarow_XLS.Properties.Settings.Default.sqluser = userTextBox.Text;
                Nexo_Import_Towarow_XLS.Properties.Settings.Default.sqlpass = hasloTextBox.Password;
                // For the database combo, SelectedValue is the selected name string itself, since
                // its items are plain strings.
                Nexo_Import_Towarow_XLS.Properties.Settings.Default.podmiot = podmiotyComboBox.SelectedValue?.ToString();
                Nexo_Import_Towarow_XLS.Properties.Settings.Default.login = operatorzyComboBox.SelectedValue?.ToString();
                Nexo_Import_Towarow_XLS.Properties.Settings.Default.nip = textBoxNip.Text;
                Nexo_Import_Towarow_XLS.Properties.Settings.Default.klucz = textBoxKlucz.Text;
                Nexo_Import_Towarow_XLS.Properties.Settings.Default.Save();
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Ends the application without saving the UI settings.
        /// </summary>
        private void anulujButton_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Copies profile i from every parallel list into the controls, then checks the license
        /// again. Example: selecting the second NIP loads serwery[1], sqlusery[1], podmioty[1] and
        /// so on.
        /// </summary>
        private void profileListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (profileListBox.SelectedIndex > -1)
            {
                // SelectedIndex indexes all eight lists, which relies on them having the same
                // length as nipy.
                serwerTextBox.Text = serwery[profileListBox.SelectedIndex];
                autentykacjaCheckBox.IsChecked = autentykacje[profileListBox.SelectedIndex] == "T" ? true : false;
                userTextBox.Text = sqlusery[profileListBox.SelectedIndex];
                hasloTextBox.Password = sqlpassy[profileListBox.SelectedIndex];
                podmiotyComboBox.Text = podmioty[profileListBox.SelectedIndex];
                operatorzyComboBox.Text = loginy[profileListBox.SelectedIndex];
                textBoxNip.Text = nipy[profileListBox.SelectedIndex];
                textBoxKlucz.Text = klucze[profileListBox.SelectedIndex];
                buttonSprawdzLicencje_Click(null, null);
            }
        }

        /// <summary>
        /// Appends the current fields as a new profile at the end of every list, which keeps all
        /// lists the same length, then saves the settings and rebuilds the profile list. The
        /// operator is stored by its displayed text, not by its login.
        /// </summary>
        private void dodajButton_Click(object sender, RoutedEventArgs e)
        {
            serwery.Add(serwerTextBox.Text);
            Nexo_Import_Towarow_XLS.Properties.Settings.Default.serwery = String.Join(";", serwery.ToArray());
            sqlusery.Add(userTextBox.Text);
            Nexo_Import_Towarow_XLS.Properties.Settings.Default.sqlusery = String.Join(";", sqlusery.ToArray());
            sqlpassy.Add(hasloTextBox.Password);
            Nexo_Import_Towarow_XLS.Properties.Settings.Default.sqlpassy = String.Join(";", sqlpassy.ToArray());
            podmioty.Add(podmiotyComboBox.Text);
            Nexo_Import_Towarow_XLS.Properties.Settings.Default.podmioty = String.Join(";", podmioty.ToArray());
            loginy.Add(operatorzyComboBox.Text);
            Nexo_Import_Towarow_XLS.Properties.Settings.Default.loginy = String.Join(";", loginy.ToArray());
            nipy.Add(textBoxNip.Text);
            Nexo_Import_Towarow_XLS.Properties.Settings.Default.nipy = String.Join(";", nipy.ToArray());
            klucze.Add(textBoxKlucz.Text);
            Nexo_Import_Towarow_XLS.Properties.Settings.Default.klucze = String.Join(";", klucze.ToArray());
            // The authentication choice is stored as "T" or "N" text, like the other profile
            // columns.
            if ((bool)autentykacjaCheckBox.IsChecked)
                autentykacje.Add("T");
            else
                autentykacje.Add("N");
            Nexo_Import_Towarow_XLS.Properties.Settings.Default.autentykacje = String.Join(";", autentykacje.ToArray());
            Nexo_Import_Towarow_XLS.Properties.Settings.Default.Save();
            ladujNipy();
        }

        /// <summary>
        /// Removes the selected profile from every list at the same index. Each RemoveAt reads
        /// SelectedIndex again, but the list box is rebuilt only at the end by ladujNipy, so the
        /// index is the same for all eight removals.
        /// </summary>
        private void usunButton_Click(object sender, RoutedEventArgs e)
        {
            if (profileListBox.SelectedIndex > -1)
            {
                if (MessageBox.Show("Czy na pewno chcesz usunąć profil " + profileListBox.SelectedItem?.ToString() + "?", "Czy usunąć?", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                {
                    serwery.RemoveAt(profileListBox.SelectedIndex);
                    Nexo_Import_Towarow_XLS.Properties.Settings.Default.serwery = String.Join(";", serwery.ToArray());
                    sqlusery.RemoveAt(profileListBox.SelectedIndex);
                    Nexo_Import_Towarow_XLS.Properties.Settings.Default.sqlusery = String.Join(";", sqlusery.ToArray());
                    sqlpassy.RemoveAt(profileListBox.SelectedIndex);
                    Nexo_Import_Towarow_XLS.Properties.Settings.Default.sqlpassy = String.Join(";", sqlpassy.ToArray());
                    podmioty.RemoveAt(profileListBox.SelectedIndex);
                    Nexo_Import_Towarow_XLS.Properties.Settings.Default.podmioty = String.Join(";", podmioty.ToArray());
                    loginy.RemoveAt(profileListBox.SelectedIndex);
                    Nexo_Import_Towarow_XLS.Properties.Settings.Default.loginy = String.Join(";", loginy.ToArray());
                    nipy.RemoveAt(profileListBox.SelectedIndex);
                    Nexo_Import_Towarow_XLS.Properties.Settings.Default.nipy = String.Join(";", nipy.ToArray());
                    klucze.RemoveAt(profileListBox.SelectedIndex);
                    Nexo_Import_Towarow_XLS.Properties.Settings.Default.klucze = String.Join(";", klucze.ToArray());
                    autentykacje.RemoveAt(profileListBox.SelectedIndex);
                    Nexo_Import_Towarow_XLS.Properties.Settings.Default.autentykacje = String.Join(";", autentykacje.ToArray());
                    Nexo_Import_Towarow_XLS.Properties.Settings.Default.Save();
                    ladujNipy();
                }
            }
        }

        /// <summary>
        /// Windows authentication needs no SQL user or password, so those fields are disabled while
        /// the box is checked.
        /// </summary>
        private void autentykacjaCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            userTextBox.IsEnabled = false;
            hasloTextBox.IsEnabled = false;
        }

        private void autentykacjaCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            userTextBox.IsEnabled = true;
            hasloTextBox.IsEnabled = true;
        }

        /// <summary>
        /// A null sender comes from Window_Loaded on an administrator start with the adapt flag.
        /// With administrator rights, the adaptation starts in the background. Without them, the
        /// adaptation is recorded as done for the selected version, the settings are saved, and
        /// ElevateApp is called.
        /// </summary>
        private void dostosujButton_Click_ver2(object sender, RoutedEventArgs routedEventArgs)
        {
            if (sender != null)  // To znaczy, że wywołane zostało ręcznie przyciskiem, a nie w Autostarcie
                ZapiszUstawieniaUI();
            // Once MainWindow has been started in this process, adaptation is refused.
            if (uruchomBylKlikniety)
            {
                MessageBox.Show($"Nastąpiła próba uruchomienia nexo, więc przed próbą dostosowania, należy uruchomić program ponownie.", "Uruchom ponownie", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            try
            {
                if (UstawieniaGlobalne.IsAdministrator())
                {
                    // Inputs stay disabled until BgDostosowywania_RunWorkerCompleted enables them
                    // again.
                    UI_ZmienStan(false);
                    // The worker reads this copy, because it must not touch the text box from its
                    // thread.
                    nipLicencji = textBoxNip.Text;

                    Dostosowywacz2.PorzadanaWersja = WersjaPodmiotu(podmiotyComboBox.Text);
                    // The handler is removed before it is added, so repeated adaptations in one
                    // session report progress once.
                    Dostosowywacz2.OnPostepPrac -= Dostosowywanie_OnPostepPrac;
                    Dostosowywacz2.OnPostepPrac += Dostosowywanie_OnPostepPrac;

                    DanePolaczeniaZeStartu.Ustaw(serwerTextBox.Text, podmiotyComboBox.Text, operatorzyComboBox.SelectedValue?.ToString(),
                        hasloOpTextBox.Password, autentykacjaCheckBox.IsChecked.Value, userTextBox.Text, hasloTextBox.Password);
                    // The worker reads the values stored in DanePolaczeniaZeStartu above, not the
                    // controls.
                    bgDostosowywania.RunWorkerAsync();
                }
                else
                {
                    MessageBox.Show("Do uruchomienia tej funkcji potrzebne są uprawnienia administratora systemu Windows.\n\nProgram uruchomi się teraz ponownie z żądaniem uprawnień administratora");
                    try
                    {
                        // The adaptation is marked done and the selected version is stored before
                        // ElevateApp is called; at a later start, a set dostosowano makes
                        // Window_Loaded test the connection automatically.
                        Nexo_Import_Towarow_XLS.Properties.Settings.Default.dostosowano = true;
                        try
                        {
                            Nexo_Import_Towarow_XLS.Properties.Settings.Default.dostosowano_DoWersji = WersjaPodmiotu(podmiotyComboBox.Text);
                            labelWersjaDostosowana.Content = Nexo_Import_Towarow_XLS.Properties.Settings.Default.dostosowano_DoWersji;
                        }
                        catch (Exception)
                        {
                        }
                        Nexo_Import_Towarow_XLS.Properties.Settings.Default.Save();
                    }
                    catch
                    {
                    }
                    UstawieniaGlobalne.ElevateApp();
                }
            }
            catch (Exception ex)
            {
                // A failure while starting the adaptation marks it as not done, still stores the
                // selected version, and shows the error.
                try
                {
                    Nexo_Import_Towarow_XLS.Properties.Settings.Default.dostosowano = false;
                    try
                    {
                        Nexo_Import_Towarow_XLS.Properties.Settings.Default.dostosowano_DoWersji = WersjaPodmiotu(podmiotyComboBox.Text);
                        labelWersjaDostosowana.Content = Nexo_Import_Towarow_XLS.Properties.Settings.Default.dostosowano_DoWersji;
                    }
                    catch (Exception)
                    {
                    }
                    Nexo_Import_Towarow_XLS.Properties.Settings.Default.Save();
                }
                catch
                {
                }
                MessageBox.Show(ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// This runs on a worker thread and reads only DanePolaczeniaZeStartu, which was filled on
        /// the UI thread before RunWorkerAsync. Completed reports only through the static error
        /// strings, so an exception that stopped the adaptation is written to BladDostosowywania.
        /// </summary>
        private void BgDostosowywania_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Dostosuj receives the current process name and the connection values. A
                // non-empty BladDostosowywania afterwards triggers one log send with the add-on
                // symbol, the NIP copied at start and the add-on version.
                Dostosowywacz2.Dostosuj(Process.GetCurrentProcess().ProcessName, DanePolaczeniaZeStartu.Baza, DanePolaczeniaZeStartu.Serwer,
                    DanePolaczeniaZeStartu.BazaUser, DanePolaczeniaZeStartu.BazaPassword, DanePolaczeniaZeStartu.Autentykacja);
                if (Dostosowywacz2.BladDostosowywania != "")
                {
                    UstawieniaGlobalne.ApiZenrilor.WyslijLog(UstawieniaGlobalne.Pobierz_DaneDodatku().Symbol, nipLicencji,
                        UstawieniaGlobalne.Pobierz_DaneDodatku().Wersja, "", "dostosowywacz", Dostosowywacz2.BladDostosowywania);
                }
            }
            catch (Exception ex)
            {
                // A failed log send keeps the adaptation error it was sending.
                if (Dostosowywacz2.BladDostosowywania == "")
                    Dostosowywacz2.BladDostosowywania = ex.Message;
            }
        }

        /// <summary>
        /// Runs on the UI thread once the worker ends. It records the adaptation as done for the
        /// current database version whatever the outcome, then reports download errors first, then
        /// adaptation errors, and otherwise success. Controls are enabled again, and the version
        /// and operators are read again.
        /// </summary>
        private void BgDostosowywania_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Set to true even when errors were reported; the messages below are the only sign
                // of a failed adaptation.
                Nexo_Import_Towarow_XLS.Properties.Settings.Default.dostosowano = true;
                try
                {
                    Nexo_Import_Towarow_XLS.Properties.Settings.Default.dostosowano_DoWersji = WersjaPodmiotu(podmiotyComboBox.Text);
                    labelWersjaDostosowana.Content = Nexo_Import_Towarow_XLS.Properties.Settings.Default.dostosowano_DoWersji;
                }
                catch (Exception)
                {
                }
                Nexo_Import_Towarow_XLS.Properties.Settings.Default.Save();
            }
            catch
            {
            }
            try
            {
                // Download errors take precedence: they become an exception whose message the
                // catch below shows.
                if (Dostosowywacz2.BledyPobierania != "")
                    throw new Exception($"Nie udało pobrać niektórych pakietów podmiotu nexo: {Dostosowywacz2.BledyPobierania}\n\nSprawdź, czy program posiada dostęp do tej ścieżki i nie jest używany przez inny proces.");
                // The success message appears only when both error strings are empty.
                if (Dostosowywacz2.BladDostosowywania == "" && Dostosowywacz2.BledyPobierania == "")
                    MessageBox.Show("Wygląda na to, że dostosowano poprawnie", "Dostosowano", MessageBoxButton.OK, MessageBoxImage.Information);
                else
                    MessageBox.Show($"Wystąpił błąd podczas dostosowywania: {Dostosowywacz2.BladDostosowywania}", "Błąd dostosowywania", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Wystąpił błąd podczas dostosowywania: {ex.Message}", "Błąd dostosowywania", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // Controls are enabled again before the database is queried, so a slow or failing
            // query does not keep the window locked.
            UI_ZmienStan(true);
            try
            {
                labelWersjaWybranegoPodmiotu.Content = WersjaPodmiotu(podmiotyComboBox.Text);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd podczas pobierania wersji podmiotu nexo: " + ex.Message);
            }
            // Operators are reloaded because WersjaPodmiotu, called just above, unbinds the
            // operator list.
            ZaladujLoginyPodmiotu(podmiotyComboBox.Text);
        }

        private string WersjaPodmiotu(string podmiot)
        {
            string wersja = "(nie wybrano)";
            if (podmiot != "")
            {
                using (SqlConnection con = new SqlConnection(PobierzDanePolaczeniaSQL().ConnectionString))
                {
                    try
                    {
                        con.Open();
                        // The database name is escaped in the same way as in the operator query,
                        // with ']' doubled inside the brackets.
                        using (SqlCommand cmd = new SqlCommand("select VersionMajor, VersionMinor, VersionBuild, VersionRevision  from [" + podmiot.Replace("]", "]]") + "].[InsLauncher].[InstalledProducts]", con))
                        using (SqlDataAdapter sqlAdapter = new SqlDataAdapter(cmd))
                        using (DataTable dataTable = new DataTable())
                        {
                            sqlAdapter.Fill(dataTable);
                            // As a side effect, the operator list is unbound each time a version
                            // is read, so callers such as OnPodmiotyComboBoxChanged reload
                            // operators right afterwards.
                            operatorzyComboBox.ItemsSource = null;
                            for (int i = 0; i < dataTable.Rows.Count; i++)
                                wersja = dataTable.Rows[i]["VersionMajor"].ToString() + "." + dataTable.Rows[i]["VersionMinor"].ToString() + "." + dataTable.Rows[i]["VersionBuild"].ToString() + "." + dataTable.Rows[i]["VersionRevision"].ToString();
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        // Closed in finally, so the connection ends even after a swallowed error.
                        if (con.State == ConnectionState.Open)
                            con.Close();
                    }
                }
            }
            return wersja;
        }

        /// <summary>
        /// Same query and selection rules as zaladujLoginyPodmiotu; the worker completion handler
        /// and podmiotyComboBox_SelectionChanged call this one.
        /// </summary>
        private void ZaladujLoginyPodmiotu(string podmiot)
        {
            if (podmiot != "")
            {
                using (SqlConnection con = new SqlConnection(PobierzDanePolaczeniaSQL().ConnectionString))
                {
                    try
                    {
                        con.Open();
                        using (SqlCommand cmd = new SqlCommand("select Login, Nazwa from [" + podmiot.Replace("]", "]]") + "].[ModelDanychContainer].[Uzytkownicy] WHERE Ukryty=0 AND IsInRecycleBin=0 ORDER BY Nazwa", con))
                        using (SqlDataAdapter sqlAdapter = new SqlDataAdapter(cmd))
                        using (DataTable dataTable = new DataTable())
                        {
                            sqlAdapter.Fill(dataTable);
                            operatorzyComboBox.ItemsSource = null;
                            userzy = new List<NexoUzytkownik>();
                            for (int i = 0; i < dataTable.Rows.Count; i++)
                                userzy.Add(new NexoUzytkownik(dataTable.Rows[i]["Login"].ToString(), dataTable.Rows[i]["Nazwa"].ToString()));
                            operatorzyComboBox.ItemsSource = userzy;
                            operatorzyComboBox.DisplayMemberPath = "Nazwa";
                            operatorzyComboBox.SelectedValuePath = "Login";
                            if (operatorzyComboBox.Items.Count > 0)
                                operatorzyComboBox.SelectedIndex = 0;
                            NexoUzytkownik zUzytkownik = userzy.Where(u => u.Login == Nexo_Import_Towarow_XLS.Properties.Settings.Default.login).FirstOrDefault();
                            if (zUzytkownik != null)
                                operatorzyComboBox.SelectedItem = zUzytkownik;
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        if (con.State == ConnectionState.Open)
                            con.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Passing false disables every input that could change the connection, license or
        /// selection while the adaptation runs; passing true enables all of them.
        /// </summary>
        private void UI_ZmienStan(bool stan)
        {
            uruchomButton.IsEnabled = stan;
            anulujButton.IsEnabled = stan;
            testButton.IsEnabled = stan;
            hasloOpTextBox.IsEnabled = stan;
            hasloTextBox.IsEnabled = stan;

            textBoxKlucz.IsEnabled = stan;
            textBoxNip.IsEnabled = stan;
            serwerTextBox.IsEnabled = stan;
            userTextBox.IsEnabled = stan;
            dodajButton.IsEnabled = stan;
            usunButton.IsEnabled = stan;
            autentykacjaCheckBox.IsEnabled = stan;
            buttonSprawdzLicencje.IsEnabled = stan;

            dostosujButton.IsEnabled = stan;
            podmiotyComboBox.IsEnabled = stan;
            operatorzyComboBox.IsEnabled = stan;
        }

        /// <summary>
        /// Subscribed to Dostosowywacz2.OnPostepPrac, so it can be raised away from the UI thread;
        /// the percentage is computed here and the progress bar is set through the dispatcher.
        /// Example: idx 3 of suma 12 gives 3*100/12 = 25.
        /// </summary>
        private void Dostosowywanie_OnPostepPrac(int idx, int suma, string opis = null)
        {
            // A suma of zero is skipped, so nothing is divided by zero.
            if (suma > 0)
            {
                // Any result above 100, which means idx is larger than suma, is dropped.
                if (idx * 100 / suma <= 100)
                {
                    // Background priority queues the bar update behind input and rendering work.
                    Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                    {
                        progressBar.Value = idx * 100 / suma;
                    }));
                }
            }
        }

        /// <summary>
        /// Weryfikuje licencję i ustawia tryb Demo/Pełny.
        /// </summary>
        private void buttonSprawdzLicencje_Click(object sender, RoutedEventArgs e)
        {
            // The labels are reset to a pending state. For a real key they are coloured red first,
            // and SprawdzLicencje turns the main pair green only for an active license. The key
            // "demo", in any letter case, skips the server and leaves demo as set by the last
            // check.
            labelStatusLicencji.Content = "Sprawdzanie licencji...";
            labelStatusLicencjiDo.Content = "";
            labelStatusLicencjiAllIn.Content = "Brak";
            labelStatusLicencjiDoAllIn.Content = "---";
            if (textBoxKlucz.Text.ToLower() != "demo")
            {
                labelStatusLicencji.Foreground = System.Windows.Media.Brushes.DarkRed;
                labelStatusLicencjiDo.Foreground = System.Windows.Media.Brushes.DarkRed;
                labelStatusLicencjiAllIn.Foreground = System.Windows.Media.Brushes.DarkRed;
                labelStatusLicencjiDoAllIn.Foreground = System.Windows.Media.Brushes.DarkRed;
                // Automatic calls pass a null sender and therefore false; only the button itself
                // passes true as wymusPobranieZSerwera.
                if (sender == null)
                    SprawdzLicencje(false);
                else
                    SprawdzLicencje(true);
            }
            else
            {
                labelStatusLicencji.Content = "DEMO";
                labelStatusLicencjiDo.Content = "";
                labelStatusLicencji.Foreground = System.Windows.Media.Brushes.DarkGreen;
                labelStatusLicencjiDo.Foreground = System.Windows.Media.Brushes.DarkGreen;
                labelStatusLicencjiAllIn.Foreground = System.Windows.Media.Brushes.DarkGreen;
                labelStatusLicencjiDoAllIn.Foreground = System.Windows.Media.Brushes.DarkGreen;
            }
            try
            {
                // The NIP and key are saved on every check, whatever the result.
                Nexo_Import_Towarow_XLS.Properties.Settings.Default.nip = textBoxNip.Text;
                Nexo_Import_Towarow_XLS.Properties.Settings.Default.klucz = textBoxKlucz.Text;
                Nexo_Import_Towarow_XLS.Properties.Settings.Default.Save();
            }
            catch { }
        }


        /// <summary>
        /// Weryfikuje NIP i klucz licencji oraz ewentualne zablokowanie na serwerze.
        /// </summary>
        private void SprawdzLicencje(bool wymusPobranieZSerwera)
        {
            // Every path except an active, unblocked, matching license leaves demo true, including
            // the exception path.
            demo = true;
            try
            {
                // Spaces are removed, so "AB12 CD34" is checked as "AB12CD34"; the same text is
                // stored in PodanyKlucz.
                string klucz = textBoxKlucz.Text.Replace(" ", "");

                // Zapisz klucz w UstawieniachGlobalnych
                UstawieniaGlobalne.PodanyKlucz = klucz;

                // Weryfikacja licencji
                var licencja = UstawieniaGlobalne.ApiZenrilor.PobierzLicencjeNexo(textBoxNip.Text, UstawieniaGlobalne.Pobierz_DaneDodatku().Symbol, klucz, wymusPobranieZSerwera);
                var formatDaty = "dd-MM-yyyy";

                // The decision order is: no key returned means no such license; a returned key
                // equal to the entered one goes on to the expiry test and then the block test; a
                // different key with a date still valid means a wrong key; anything else is a
                // license error.
                if (licencja.Klucz != null && licencja.Klucz != "")
                {
                    if (licencja.Klucz == klucz)
                    {
                        // The expiry day itself still counts as valid, because the test is >=.
                        if (licencja.WaznaDo >= licencja.DataDzis)
                        {
                            if (licencja.Zablokowana == false)
                            {
                                // Licencja ACTIVE
                                labelStatusLicencji.Content = "Aktywna";
                                // Unlimited licenses show "dożywotnio" instead of an end date.
                                if (licencja.CzyBezterminowa)
                                    labelStatusLicencjiDo.Content = "dożywotnio";
                                else
                                    labelStatusLicencjiDo.Content = "do " + licencja.WaznaDo.ToString(formatDaty);
                                // Only this branch turns demo off.
                                demo = false;
                                labelStatusLicencji.Foreground = System.Windows.Media.Brushes.DarkGreen;
                                labelStatusLicencjiDo.Foreground = System.Windows.Media.Brushes.DarkGreen;

                                
                                // All-In is checked only with an active basic license. Its
                                // failures are ignored and leave the All-In labels at "Brak" and
                                // "---" in red.
                                ApiNexoDodatki.Licencja licencjaAllIn = null;
                                try
                                {
                                     licencjaAllIn = UstawieniaGlobalne.ApiZenrilor.PobierzLicencjeAllInNexo(textBoxNip.Text, wymusPobranieZSerwera);
                                }
                                catch (Exception) { }
                                if (licencjaAllIn!=null && string.IsNullOrWhiteSpace(licencjaAllIn.Klucz) == false)
                                { 
                                    // Active means not expired and not blocked; an expired license
                                    // is reported before a blocked one.
                                    if(licencjaAllIn.WaznaDo >= licencjaAllIn.DataDzis && licencjaAllIn.Zablokowana==false)
                                    {
                                        labelStatusLicencjiAllIn.Content = "Aktywna";
                                        labelStatusLicencjiDoAllIn.Content = "do " + licencjaAllIn.WaznaDo.ToString(formatDaty);
                                        labelStatusLicencjiAllIn.Foreground = System.Windows.Media.Brushes.DarkGreen;
                                        labelStatusLicencjiDoAllIn.Foreground = System.Windows.Media.Brushes.DarkGreen;
                                    }
                                    else if(licencjaAllIn.WaznaDo < licencjaAllIn.DataDzis)
                                    {
                                        labelStatusLicencjiAllIn.Content = "Wygasła";
                                        labelStatusLicencjiDoAllIn.Content = licencjaAllIn.WaznaDo.ToString(formatDaty);
                                    }
                                    else if (licencjaAllIn.Zablokowana)
                                    {
                                        // When a reason is given, the label gets a colon and the
                                        // reason goes into the second label.
                                        labelStatusLicencjiAllIn.Content = licencjaAllIn.ZablokowanaPowod != "" ? "Zablokowana:" : "Zablokowana";
                                        labelStatusLicencjiDoAllIn.Content = licencjaAllIn.ZablokowanaPowod;
                                    }
                                }
                            }
                            else
                            {
                                // Licencja zablokowana na serwerze
                                labelStatusLicencji.Content = licencja.ZablokowanaPowod != "" ? "Zablokowana:" : "Zablokowana";
                                labelStatusLicencjiDo.Content = licencja.ZablokowanaPowod; // <-- Powód z API
                                demo = true;
                                labelStatusLicencjiDo.ToolTip = licencja.ZablokowanaPowod;
                            }
                        }
                        else
                        {
                            // Licencja EXPIRED
                            labelStatusLicencji.Content = "Wygasła";
                            labelStatusLicencjiDo.Content = licencja.WaznaDo.ToString(formatDaty);
                        }
                    }
                    else if (licencja.Klucz != klucz && licencja.WaznaDo >= licencja.DataDzis)
                    {
                        // Błędny klucz dla NIP
                        labelStatusLicencji.Content = "Błędny klucz";
                        labelStatusLicencjiDo.Content = "";
                    }
                    else
                    {
                        // Coś poszło inaczej (np. zwrócono licencję nienależącą do NIP)
                        labelStatusLicencji.Content = "Błąd licencji";
                        labelStatusLicencjiDo.Content = "";
                    }
                }
                else
                {
                    // Brak licencji
                    labelStatusLicencji.Content = "Brak takiej licencji";
                    labelStatusLicencjiDo.Content = "";
                    MessageBox.Show("Nie odnaleziono takiej licencji.\n\nJeżeli zakupiłeś klucz, to być może wpisujesz klucz z innego dodatku.Czyli np. klucz z importera towarów wpisywany w programie do importu dokumentu, albo klucz zakupiony dla dodatku pod Subiekta GT, a uruchamiany na dodatku dla wersji nexo.", "Brak takiej licencji", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            }
            catch (Exception ex)
            {
                // Any exception from the license API or from reading its answer lands here, shows
                // two messages, and leaves demo true.
                labelStatusLicencji.Content = "Błąd pobrania licencji";
                labelStatusLicencjiDo.Content = "";
                MessageBox.Show("Program nie mógł połączyć się z serwerem licencji.\n\nSprawdź połączenie z internetem.\n\nNiektóre firewalle lub antywirusy mogą blokować połączenie z serwerem licencji. Czasem przez zaawansowane konfiguracje sieci (np. proxy) również nie udaje się ustanowić połączenia. Należy wtedy skontaktować się z administratorem sieci lokalnej lub dostawcą internetu.", "Brak połączenia", MessageBoxButton.OK, MessageBoxImage.Warning);
                MessageBox.Show("Szczegóły błędu podczas pobierania licencji:\n\n" + ex.Message, "Szczegóły błędu", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Opens a clicked hyperlink with the default program through the shell; setting Handled
        /// stops WPF from navigating itself.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
                e.Handled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Closing the start window ends the whole process at once with exit code 0, including any
        /// window it started; uruchomButton_Click therefore only hides it.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Environment.Exit(0);
        }

        /// <summary>
        /// Enter in the NIP box checks the license again with a null sender, so the server query is
        /// not forced.
        /// </summary>
        private void textBoxNip_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                buttonSprawdzLicencje_Click(null, null);
            }
        }

        /// <summary>
        /// Reloads operators for the combo box's current Text.
        /// </summary>
        private void podmiotyComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ZaladujLoginyPodmiotu(podmiotyComboBox.Text);
        }

        /// <summary>
        /// Sprawdza wersję podmiotu. Jeśli nie uda się to ustalić zwraca TRUE.
        /// </summary>
        /// <param name="wersjaMinimalna"></param>
        /// <returns></returns>
        private bool WersjaNexoNowszaNiz(decimal wersjaMinimalna)
        {
            try
            {
                if (WyciagnijWersjeNexoZeStringa(labelWersjaWybranegoPodmiotu.Content.ToString()) >= wersjaMinimalna)
                    return true;
                return false;
            }
            catch (Exception) { return true; }
        }

        private decimal WyciagnijWersjeNexoZeStringa(string wersja)
        {
            // Without a dot, IndexOf returns -1 and Substring throws, which WersjaNexoNowszaNiz
            // turns into true.
            int w1 = int.Parse(wersja.Substring(0, wersja.IndexOf(".")));
            int w2 = int.Parse(wersja.Substring(wersja.IndexOf("."), 2).Replace(".", ""));
            return w1 + decimal.Divide(w2, 10);
        }

        /// <summary>
        /// Odkodowuje hasło zakodowane w Base64.
        /// UWAGA: tryb '-enc' NIE ZAPEWNIA KRYPTOGRAFICZNEGO BEZPIECZEŃSTWA.
        /// </summary>
        private string OdkodujBase64(string base64EncodedData)
        {
            // Null or empty input gives an empty string, so a missing -haslo or an empty -sqlpass
            // decodes to "".
            if (string.IsNullOrEmpty(base64EncodedData)) return string.Empty;

            try
            {
                // The decoded bytes are read as UTF-8. A malformed Base64 string becomes an
                // exception with a readable message, which HandleBatchStartup wraps again.
                byte[] dataBytes = Convert.FromBase64String(base64EncodedData);
                return System.Text.Encoding.UTF8.GetString(dataBytes);
            }
            catch (FormatException)
            {
                throw new Exception("Hasło przekazane z flagą -enc nie jest poprawnym formatem Base64.");
            }
        }

        /// <summary>
        /// Command-line switches mapped to their values; switches used as flags are only tested
        /// with ContainsKey.
        /// </summary>
        private readonly Dictionary<string, string> _batchArgs;

        private static string BladUruchamianiaNexo = "";
        /// <summary>
        /// Set by the interactive constructor; tells Window_Loaded to try the adaptation.
        /// </summary>
        private readonly bool _dostosuj;

        /// <summary>
        /// Odczytuje parametry wywołania wsadowego i, jeśli poprawne, uruchamia MainWindow.
        /// </summary>
        private bool HandleBatchStartup()
        {
            // The profile name, or "domyslny" when -profil is missing, only names the log file; in
            // that case the profile passed to MainWindow stays null.
            string profilName = _batchArgs.GetValueOrDefault("-profil", "domyslny");
            // Natychmiastowa inicjalizacja logowania do pliku
            LogManager.InicjalizujLogowanieDoPliku($"Batch_{profilName}");
            LogManager.Zaloguj("--- HandleBatchStartup: Rozpoczęto tryb WSADOWY ---");

            try
            {
                // 1. Odczyt i walidacja parametrów
                string serwer = _batchArgs.GetValueOrDefault("-serwer", null);
                string baza = _batchArgs.GetValueOrDefault("-baza", null);
                string login = _batchArgs.GetValueOrDefault("-login", null);
                string haslo = _batchArgs.GetValueOrDefault("-haslo", null);
                // Parametry opcjonalne
                bool autentykacja = _batchArgs.ContainsKey("-autentykacja"); // Flaga bez wartości
                string sqlUser = _batchArgs.GetValueOrDefault("-sqluser", "sa"); // Domyślnie 'sa' przy braku autentykacji Windows
                string sqlPass = _batchArgs.GetValueOrDefault("-sqlpass", ""); // Domyślnie puste

                // -enc marks both -haslo and -sqlpass as Base64 text to be decoded below.
                bool czySaZakodowane = _batchArgs.ContainsKey("-enc");

                // -serwer, -baza and -login are required; -akcja is checked after the NIP and key
                // are read. Example: "-serwer S -baza B -login L -akcja X" passes, and without
                // -autentykacja the SQL login "sa" with an empty password is used.
                if (string.IsNullOrEmpty(serwer) || string.IsNullOrEmpty(baza) || string.IsNullOrEmpty(login))
                {
                    throw new Exception("Brak wymaganych parametrów wsadowych: -serwer, -baza, -login.");
                }
                // A missing -nip or -klucz defaults to "demo".
                string nip = _batchArgs.GetValueOrDefault("-nip", "demo");
                string klucz = _batchArgs.GetValueOrDefault("-klucz", "demo");

                string profil = _batchArgs.GetValueOrDefault("-profil", null);
                string akcja = _batchArgs.GetValueOrDefault("-akcja", null);

                if (string.IsNullOrEmpty(akcja))
                {
                    throw new Exception("Brak wymaganego parametru wsadowego: -akcja.");
                }

                LogManager.Zaloguj($"HandleBatchStartup: Parametry: Serwer={serwer}, Baza={baza}, Login={login}, Akcja={akcja}, Profil={profil ?? "(brak)"}");


                // Odkodowanie haseł w trybie batch, jeśli podano flagę -enc
                if (czySaZakodowane)
                {
                    try
                    {
                        // Decoding happens after the parameters are logged, so the log line above
                        // never holds the passwords.
                        haslo = OdkodujBase64(haslo);
                        sqlPass = OdkodujBase64(sqlPass);
                        LogManager.Zaloguj("HandleBatchStartup: Hasła pomyślnie zdeszyfrowane (Base64).");
                    }
                    catch (Exception decEx)
                    {
                        throw new Exception($"Błąd podczas deszyfrowania haseł (Base64): {decEx.Message}");
                    }
                }

                // 2. Weryfikacja Licencji (Integracja)
                bool czyDemo = true;
                // In batch mode the key is always checked with a forced server query; a failure
                // writes a warning file, replacing any earlier one, and keeps demo mode.
                if (klucz.ToLower() != "demo")
                {
                    try
                    {
                        // PodanyKlucz is stored before the license query, as in SprawdzLicencje.
                        UstawieniaGlobalne.PodanyKlucz = klucz;
                        var licencja = UstawieniaGlobalne.ApiZenrilor.PobierzLicencjeNexo(nip, UstawieniaGlobalne.Pobierz_DaneDodatku().Symbol, klucz, true);
                        if (licencja.Klucz == klucz && licencja.WaznaDo >= licencja.DataDzis && !licencja.Zablokowana)
                        {
                            czyDemo = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Niepowodzenie weryfikacji - tryb DEMO
                        czyDemo = true;
                        File.WriteAllText(Path.Combine(UstawieniaGlobalne.SciezkaDoDanych, "batch_license_warning.log"),
                                          $"Nie udało się zweryfikować licencji w trybie wsadowym. Program uruchomi się w trybie DEMO.\nBłąd: {ex.Message}");
                    }
                }


                if (czyDemo)
                {
                    LogManager.Zaloguj("HandleBatchStartup: Nie udało się zweryfikować licencji. Uruchamianie w trybie DEMO.", isCritical: true);
                }
                else
                {
                    LogManager.Zaloguj("HandleBatchStartup: Licencja zweryfikowana pomyślnie.");
                }

                LogManager.Zaloguj("HandleBatchStartup: Weryfikacja licencji 'All In'...");
                bool masAllIn = false;
                if (!czyDemo) // Sprawdzamy All In tylko jeśli mamy ważną podstawową licencję
                {
                    try
                    {
                        // Pobieramy licencję All In
                        var licencjaAllIn = UstawieniaGlobalne.ApiZenrilor.PobierzLicencjeAllInNexo(nip, false);

                        // All-In counts only with a non-null key, a validity date not before
                        // today, and no block.
                        if (!(licencjaAllIn is null) && licencjaAllIn.Klucz != null &&
                            licencjaAllIn.WaznaDo >= licencjaAllIn.DataDzis &&
                            licencjaAllIn.Zablokowana == false)
                        {
                            masAllIn = true;
                            LogManager.Zaloguj("HandleBatchStartup: Potwierdzono aktywną licencję 'All In'.");
                        }
                    }
                    catch (Exception ex)
                    {
                        // Błąd podczas sprawdzania All In - traktujemy jako brak uprawnień
                        LogManager.Zaloguj($"HandleBatchStartup: Błąd podczas sprawdzania licencji 'All In': {ex.Message}");
                    }
                }

                // --- Blokada trybu wsadowego i profili bez All In ---
                if (!masAllIn)
                {
                    // Without an active All-In license the batch start stops, so a demo key or a
                    // failed license check always ends here; the exception reaches the
                    // constructor's catch, which shuts the application down.
                    LogManager.Zaloguj("BŁĄD KRYTYCZNY: Tryb wsadowy (Batch) oraz obsługa profili wymagają aktywnej licencji 'All In'. Operacja przerwana.");
                    LogManager.ZakonczLogowanieDoPliku();
                    throw new Exception("Tryb wsadowy (Batch) oraz obsługa profili wymagają aktywnej licencji 'All In'.");
                }

                // 3. Sprawdzenie wersji podmiotu
                string wersjaPodmiotu = "(nie pobrano)";

                // Builds the same kind of connection as PobierzDanePolaczeniaSQL, but from the
                // arguments instead of the controls.
                SqlConnectionStringBuilder parametrySql = new SqlConnectionStringBuilder
                {
                    DataSource = serwer,
                };
                // The -autentykacja flag selects Windows authentication; otherwise the SQL user
                // and the decoded password are used.
                if (autentykacja)
                {
                    parametrySql.IntegratedSecurity = true;
                }
                else
                {
                    parametrySql.UserID = sqlUser;
                    parametrySql.Password = sqlPass;
                }
                parametrySql.TrustServerCertificate = true;
                parametrySql.Encrypt = false;

                using (SqlConnection conn = new SqlConnection(parametrySql.ConnectionString))
                {
                    try
                    {
                        conn.Open();

                        using (SqlCommand cmd = new SqlCommand(
                            "select VersionMajor, VersionMinor, VersionBuild, VersionRevision " +
                            "from [" + baza.Replace("]", "]]") + "].[InsLauncher].[InstalledProducts]", conn))
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.Read())
                            {
                                wersjaPodmiotu = $"{reader["VersionMajor"]}.{reader["VersionMinor"]}.{reader["VersionBuild"]}.{reader["VersionRevision"]}";
                            }
                        }
                    }
                    catch (Exception exx)
                    {
                        // Błąd nie przerywa startu; wersja pozostaje "(nie pobrano)".
                        File.WriteAllText(Path.Combine(UstawieniaGlobalne.SciezkaDoDanych, "batch_version_warning.log"),
                                          $"Nie udało się pobrać wersji nexo z bazy '{baza}'.\nBłąd: {exx.Message}");
                    }
                }

                // 4. Ustawienie Danych do Przekazania
                DanePolaczeniaZeStartu.Ustaw(serwer, baza, login, haslo, autentykacja, sqlUser, sqlPass);
                // The connection data are set before MainWindow is built, in the same order as in
                // uruchomButton_Click.
                LogManager.Zaloguj($"HandleBatchStartup: Uruchamianie MainWindow...");
                // 5. Uruchomienie MainWindow jako głównego okna
                MainWindow mainWindow = new MainWindow(czyDemo, nip, baza, wersjaPodmiotu, profil, akcja);
                // MainWindow becomes Application.Current.MainWindow and is shown without a dialog,
                // since this window is never displayed in batch mode.
                Application.Current.MainWindow = mainWindow;
                mainWindow.Show();

                // Zwracamy TRUE, aby wskazać, że sukces
                return true;
            }
            catch (Exception ex)
            {
                // Any error is wrapped with a prefix, and the original is kept as the inner
                // exception for the constructor's log.
                throw new Exception($"BŁĄD KRYTYCZNY (HandleBatchStartup): {ex.Message}", ex);
            }
        }

        /// <summary>
        /// OBSŁUGA ZDARZENIA: Wykonuje się po zakończeniu inicjalizacji CoreWebView2.
        /// Sprawdza czy inicjalizacja przebiegła pomyślnie, obsługuje błędy i nawiguje.
        /// </summary>
        private void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // --- Obsługa Udanej Inicjalizacji ---
            if (e.IsSuccess)
            {
                // The handlers are attached before Source is set, so the result of the first
                // navigation is already handled.
                try
                {
                    // Subskrybuj zdarzenia nawigacji i nowych okien
                    webView.CoreWebView2.NavigationCompleted += CoreWebView2_NavigationCompleted;
                    webView.CoreWebView2.NewWindowRequested += CoreWebView2_NewWindowRequested;

                    // Nawiguj do docelowej strony
                    webView.Source = new Uri(UstawieniaGlobalne.PromoLink);

                }
                catch (Exception ex)
                {
                    // Obsługa potencjalnych błędów podczas nawigacji lub subskrypcji zdarzeń
                    LogManager.Zaloguj("Błąd konfiguracji CoreWebView2 po udanej inicjalizacji: " + ex.Message, isCritical: true, ex);
                    ShowWebViewPlaceholder("Błąd konfiguracji WebView2: " + ex.Message);
                }
            }
            // --- Obsługa Nieudanej Inicjalizacji ---
            else
            {
                // Pobierz komunikat o błędzie, jeśli dostępny
                string errorMessage = e.InitializationException?.Message ?? "Nieznany błąd inicjalizacji.";

                // Zaloguj błąd z pełnym wyjątkiem
                LogManager.Zaloguj("Błąd inicjalizacji WebView2 (CoreWebView2InitializationCompleted): " + errorMessage, isCritical: true, e.InitializationException);

                // Pokaż domyślny placeholder z informacją o błędzie
                ShowWebViewPlaceholder("Błąd inicjalizacji WebView2: " + errorMessage);
            }
        }
    }
}
