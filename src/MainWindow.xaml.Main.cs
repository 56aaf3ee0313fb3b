/*
 * Keeps named settings profiles in profile.xml under the app data folder, and sets up the main
 * window: it opens the Sfera connection, wires the background worker and timer, colours the
 * version label and creates the tray icon. Profiles are read once into an observable collection
 * bound to the list box. Saving clones the current UI settings into a new profile, replaces any
 * profile with the same name and rewrites the whole file. Loading clones a profile back into
 * uiSettings and refreshes the controls while UI_Ladowanie is raised, and needs a valid "All In"
 * license. When a batch profile name is set, dialogs are replaced by log entries and thrown
 * exceptions, because no user is there to answer them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using ApiNexoDodatki;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using OfficeOpenXml;
using Microsoft.Web.WebView2.Core;

namespace Nexo_Import_Towarow_XLS;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
public partial class MainWindow : Window
{
    /// <summary>
    /// Set by InicjalizujMenadzerProfili, so that method must run before any profile is read or
    /// saved.
    /// </summary>
    private string sciezkaDoProfili;

    /// <summary>
    /// A non-empty value switches on batch mode. It is assigned near the end of the constructor, so
    /// IsBatchMode is false for every earlier constructor step.
    /// </summary>
    private string _batchProfileName;
    private string _batchAction;
    private bool _batchWystapilBlad = false;

    public bool IsBatchMode => !string.IsNullOrEmpty(_batchProfileName);

    private InsERT.Moria.Sfera.Uchwyt sfera; //zawiera dane na temat otwartej Sfery.

    private bool demo;
    public bool bladSubiekta = false;

    //Id-ki towarów do wyeksportowania:
    private List<int> idsTw = new List<int>();

    /// <summary>
    /// Starts true, so change handlers do not copy the controls into settings before a profile has
    /// been applied. The finally block of btnZaladujProfil_Click sets it back to false.
    /// </summary>
    private bool UI_Ladowanie = true;
    private UstawieniaUI uiSettings = new UstawieniaUI();

    /// <summary>
    /// WczytajProfileZDysku and SprobujWczytacStareProfile replace this instance rather than
    /// filling it, so any binding must be made after they run.
    /// </summary>
    private ObservableCollection<ProfilUstawien> ListaProfili = new ObservableCollection<ProfilUstawien>();
    private PolaczenieFTP polaczenieFTP = new PolaczenieFTP();
    private bool WylaczFull = false;

    private System.Windows.Forms.NotifyIcon _notifyIcon;
    public bool _isExiting = false;
    private bool czyJestNowszaWersja = false;

    private string nip = "demo";

    public List<Magazyn> magazyny = new List<Magazyn>();
    public List<CechaAsortymentu> cechy = new List<CechaAsortymentu>();
    public List<GrupaAsortymentu> grupy = new List<GrupaAsortymentu>();
    public List<Cennik> cenniki = new List<Cennik>();
    public List<WybranyMagazyn> wybraneMagazyny = new List<WybranyMagazyn>();


    /// <summary>
    /// Win32 ShowWindow command that restores a minimized window.
    /// </summary>
    const int SW_RESTORE = 9;
    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);


    private int globalWiersz = 1;
    private int kolumnaRow = 1;

    private ExcelPackage excel;
    private ExcelPackage excelKomplety;

    private PlikXml plikXml;
    private InsERT.Moria.Asortymenty.IAsortymenty asorManager;

    private BackgroundWorker backgroundWorker1 = new BackgroundWorker();

    private void InicjalizujMenadzerProfili()
    {
        try
        {
            // Does nothing if the folder already exists, and makes sure profile.xml can be written
            // later.
            Directory.CreateDirectory(UstawieniaGlobalne.SciezkaDoDanych);
            sciezkaDoProfili = Path.Combine(UstawieniaGlobalne.SciezkaDoDanych, "profile.xml");

            // Loading comes before the ItemsSource binding because it swaps the collection
            // instance. Binding first would leave the list box showing the empty initial
            // collection.
            WczytajProfileZDysku();

            listBoxProfile.ItemsSource = ListaProfili;
            listBoxProfile.DisplayMemberPath = nameof(ProfilUstawien.NazwaProfilu);
        }
        catch (Exception ex)
        {
            if (IsBatchMode) LogManager.Zaloguj($"BŁĄD KRYTYCZNY (InicjalizujMenadzerProfili): {ex.Message}", true, ex);
            else MessageBox.Show($"Błąd inicjalizacji menedżera profili: {ex.Message}", "Błąd krytyczny", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void WczytajProfileZDysku()
    {
        // With no file, the empty collection from the field initializer stays in place.
        if (!File.Exists(sciezkaDoProfili)) return;
        try
        {
            var serializer = new XmlSerializer(typeof(List<ProfilUstawien>));
            using (var fs = new FileStream(sciezkaDoProfili, FileMode.Open, FileAccess.Read))
            {
                var profile = (List<ProfilUstawien>)serializer.Deserialize(fs);
                ListaProfili = new ObservableCollection<ProfilUstawien>(profile);
            }
        }
        catch (Exception ex)
        {
            // A failed read may mean the file holds the older LegacyProfilEksportu format. If that
            // format converts, the file is rewritten at once in the current format and the first
            // error is not reported.
            if (SprobujWczytacStareProfile())
            {
                ZapiszProfileNaDysku();
                return;
            }

            if (IsBatchMode) LogManager.Zaloguj($"BŁĄD (WczytajProfileZDysku): {ex.Message}", true, ex);
            else MessageBox.Show("Błąd odczytu profili: " + ex.Message, "Błąd profili", MessageBoxButton.OK, MessageBoxImage.Error);
            // Falls back to an empty list, so a half-read state is never kept.
            ListaProfili = new ObservableCollection<ProfilUstawien>();
        }
    }

    /// <summary>
    /// Returns true only if the whole file parses as the old list. Any exception returns false and
    /// leaves ListaProfili unchanged.
    /// </summary>
    private bool SprobujWczytacStareProfile()
    {
        try
        {
            var serializer = new XmlSerializer(typeof(List<LegacyProfilEksportu>));
            List<LegacyProfilEksportu> legacyProfile;

            using (var fs = new FileStream(sciezkaDoProfili, FileMode.Open, FileAccess.Read))
                legacyProfile = (List<LegacyProfilEksportu>)serializer.Deserialize(fs);

            var nowaLista = new ObservableCollection<ProfilUstawien>();
            foreach (var lp in legacyProfile)
            {
                // A legacy entry with null settings becomes a default UstawieniaUI, so every
                // converted profile gets a full settings object.
                var nowyProfil = KlonujUstawienia<ProfilUstawien>(lp.Ustawienia ?? new UstawieniaUI());
                nowyProfil.NazwaProfilu = lp.NazwaProfilu;
                nowaLista.Add(nowyProfil);
            }

            // Assigned only after every entry has converted, so a failure partway through leaves
            // the current list untouched.
            ListaProfili = nowaLista;
            return true;
        }
        catch
        {
            return false;
        }
    }

    private void ZapiszProfileNaDysku()
    {
        try
        {
            var serializer = new XmlSerializer(typeof(List<ProfilUstawien>));
            // ToList is needed because the serializer was built for List<ProfilUstawien>, not for
            // ObservableCollection. FileMode.Create truncates the file, so the full list is
            // rewritten on each save.
            using (var fs = new FileStream(sciezkaDoProfili, FileMode.Create, FileAccess.Write))
                serializer.Serialize(fs, ListaProfili.ToList());
        }
        catch (Exception ex)
        {
            MessageBox.Show("Błąd zapisu profili: " + ex.Message, "Błąd profili", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Copies settings between UstawieniaUI and its subclass ProfilUstawien. It serializes with the
    /// source's runtime type and reads the result back as T. Both serializers use the same
    /// UstawieniaXmlRoot, so the root element matches whichever type is on each side. The result is
    /// a separate object, so later edits do not reach the source. When cloning to ProfilUstawien,
    /// NazwaProfilu is not set by this method, so callers assign it afterwards.
    /// </summary>
    private T KlonujUstawienia<T>(UstawieniaUI zrodlo) where T : UstawieniaUI, new()
    {
        var serializer = new XmlSerializer(zrodlo.GetType(), UstawieniaXmlRoot);
        using (var ms = new MemoryStream())
        {
            serializer.Serialize(ms, zrodlo);
            // Rewinds the stream so the second serializer reads from the start and not from the
            // end of what was written.
            ms.Position = 0;
            var targetSerializer = new XmlSerializer(typeof(T), UstawieniaXmlRoot);
            return (T)targetSerializer.Deserialize(ms);
        }
    }

    private void btnZapiszProfil_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(txtNazwaProfilu.Text))
        {
            MessageBox.Show("Podaj nazwę dla profilu.", "Brak nazwy", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Copies the controls into uiSettings first, so the saved profile matches what is on
        // screen.
        UI_ZapiszUstawienia();

        ProfilUstawien nowyProfil = null;
        try
        {
            nowyProfil = KlonujUstawienia<ProfilUstawien>(uiSettings);
        }
        catch (Exception ex)
        {
            MessageBox.Show("Wystąpił błąd podczas klonowania ustawień: " + ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        if (nowyProfil != null)
        {
            nowyProfil.NazwaProfilu = txtNazwaProfilu.Text;
            // The name match ignores case, so saving "Sklep" replaces an existing "sklep". The new
            // profile is then added at the end of the list, not at the old position.
            var istniejacy = ListaProfili.FirstOrDefault(p => p.NazwaProfilu.Equals(nowyProfil.NazwaProfilu, StringComparison.OrdinalIgnoreCase));
            if (istniejacy != null) ListaProfili.Remove(istniejacy);

            ListaProfili.Add(nowyProfil);
            ZapiszProfileNaDysku();
            MessageBox.Show("Profil został zapisany.", "Zapisano", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    private void listBoxProfile_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // Passes null sender and args, which the load handler does not read.
        if (listBoxProfile.SelectedItem != null) btnZaladujProfil_Click(null, null);
    }

    private void btnZaladujProfil_Click(object sender, RoutedEventArgs e)
    {
        bool isBatch = !string.IsNullOrEmpty(_batchProfileName); 

        bool czyLicencjaOK = false;
        try
        {
            // Batch mode forces a fresh license download and suppresses dialogs. Interactive mode
            // uses the default fetch and shows messages.
            czyLicencjaOK = SprawdzLicencjeAllIn(wymusPobranie: isBatch, pokazMessageBox: !isBatch);
        }
        catch (Exception ex)
        {
            string errorMessage = $"Krytyczny błąd podczas weryfikacji licencji 'All In': {ex.Message}";
            if (isBatch)
            {
                LogManager.Zaloguj(errorMessage);
                // Rethrows in batch mode so the caller, such as LoadProfileByName, stops instead
                // of running with unloaded settings.
                throw;
            }
            else
            {
                MessageBox.Show(errorMessage, "Błąd licencji", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }
        if (!czyLicencjaOK)
        {
            if (isBatch) 
            {
                LogManager.Zaloguj("BŁĄD KRYTYCZNY: Ładowanie profili (i tryb wsadowy) wymaga aktywnej licencji 'All In'.");
                throw new Exception("BŁĄD KRYTYCZNY: Ładowanie profili (i tryb wsadowy) wymaga aktywnej licencji 'All In'.");
            }
            return;
        }

        var wybranyProfil = listBoxProfile.SelectedItem as ProfilUstawien;
        if (wybranyProfil == null)
        {
            string noProfileMessage = "Nie wybrano profilu do wczytania.";
            if (isBatch) 
            {
                 LogManager.Zaloguj($"BŁĄD KRYTYCZNY (btnZaladujProfil_Click): {noProfileMessage}");
                 throw new Exception(noProfileMessage);
            }
            else
            {
                MessageBox.Show("Wybierz profil z listy, który chcesz wczytać.", "Brak zaznaczenia", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }

        try
        {
            // As in UI_WczytajUstawienia, UI_Ladowanie is set while the controls are filled, so
            // their change handlers do not copy the old screen over the loaded profile.
            UI_Ladowanie = true;
            // Works on a clone, so editing the screen does not change the profile stored in
            // ListaProfili until it is saved again.
            uiSettings = KlonujUstawienia<UstawieniaUI>(wybranyProfil);
            AktualizujUIZUstawien();
            txtNazwaProfilu.Text = wybranyProfil.NazwaProfilu;
        }
        catch (Exception ex)
        {
            string loadProfileError = $"Błąd podczas ładowania profilu: {ex.Message}";
            if (isBatch) 
            {
                LogManager.Zaloguj($"BŁĄD KRYTYCZNY (btnZaladujProfil_Click): {loadProfileError}\nStackTrace: {ex.StackTrace}");
                throw; 
            }
            else
            {
                MessageBox.Show(loadProfileError, "Błąd ładowania", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        finally
        {
            // Then the timer is armed or stopped from the restored checkbox, which also saves
            // the loaded settings to ui.xml.
            UI_Ladowanie = false;
            if (checkBoxTimer.IsChecked.GetValueOrDefault())
                checkBoxTimer_Checked(null, null);
            else
                checkBoxTimer_Unchecked(null, null);
        }
    }

    private void btnUsunProfil_Click(object sender, RoutedEventArgs e)
    {
        var wybranyProfil = listBoxProfile.SelectedItem as ProfilUstawien;
        if (wybranyProfil == null)
        {
            MessageBox.Show("Wybierz profil z listy, który chcesz usunąć.", "Brak zaznaczenia", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        if (MessageBox.Show($"Czy na pewno chcesz usunąć profil '{wybranyProfil.NazwaProfilu}'?", "Potwierdzenie", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
        {
            ListaProfili.Remove(wybranyProfil);
            ZapiszProfileNaDysku();
        }
    }

    /// <summary>
    /// Used in batch mode. It selects the matching profile, ignoring case, and goes through the
    /// normal load handler, so the license check and the UI refresh run exactly as for a user
    /// click. An unknown name throws.
    /// </summary>
    private void LoadProfileByName(string profileName)
    {
        var profileToLoad = ListaProfili.FirstOrDefault(p => p.NazwaProfilu.Equals(profileName, StringComparison.OrdinalIgnoreCase));
        if (profileToLoad == null)
        {
            throw new Exception($"Nie można odnaleźć profilu importu o nazwie: '{profileName}'.");
        }
        listBoxProfile.SelectedItem = profileToLoad;
        btnZaladujProfil_Click(null, null);//wrecz klikamy w 'zaladuj' zeby zrobic pelne(!) zaladowanie w UI i w settings
    }

    private void btnKreatorSkrotu_Click(object sender, RoutedEventArgs e)
    {
        // Uses the default arguments, so the user sees a message when the license is missing.
        if (!SprawdzLicencjeAllIn()) return;

        var kreator = new KreatorSkrotuWindow(ListaProfili) { Owner = this };
        kreator.ShowDialog();
    }

    public bool SprawdzLicencjeAllIn(bool wymusPobranie = false, bool pokazMessageBox = true)
    {
        try
        {
            var licencja = UstawieniaGlobalne.ApiZenrilor.PobierzLicencjeAllInNexo(nip, wymusPobranie);
            // A license counts only if it exists, has a key, is not blocked and its WaznaDo is not
            // earlier than the DataDzis reported with it. For example, WaznaDo equal to DataDzis
            // still passes.
            if (licencja != null && licencja.Klucz != null && licencja.WaznaDo >= licencja.DataDzis && !licencja.Zablokowana)
            {
                return true;
            }
        }
        catch (Exception ex)
        {
            if (pokazMessageBox)
                MessageBox.Show($"Błąd podczas sprawdzania licencji 'All In': {ex.Message}", "Błąd licencji", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        if (pokazMessageBox)
            MessageBox.Show("Ta funkcja jest dostępna tylko dla posiadaczy aktywnej licencji 'All Inclusive'.", "Brak licencji 'All Inclusive'", MessageBoxButton.OK, MessageBoxImage.Warning);
        return false;
    }

    private void menuLogi_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            string logPath = LogManager.SciezkaDoLogow;
            // Creates the folder first, so Explorer always opens an existing path.
            Directory.CreateDirectory(logPath);
            Process.Start("explorer.exe", logPath);
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Nie można otworzyć folderu logów: {ex.Message}", "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void menuUstawieniaWysylki_Click(object sender, RoutedEventArgs e)
    {
        var okno = new UstawieniaWysylkiWindow(new SmtpSettingsManager()) { Owner = this };
        okno.ShowDialog();
    }

    /// <summary>
    /// The Sfera connection is opened first, and asorManager is taken from it. If opening fails, a
    /// new exception carrying only the message is thrown, so the window is never constructed.
    /// </summary>
    public MainWindow(bool demo, string nip, string nazwaPodmiotu = "", string wersjaNexo = "", string batchProfileName = null, string batchAction = null)
    {
        InitializeComponent();

        labelWersja.Text = "Wersja: " + UstawieniaGlobalne.Wersja;

        try
        {
            sfera = UruchomSfere(
                DanePolaczeniaZeStartu.Serwer,
                DanePolaczeniaZeStartu.Baza,
                DanePolaczeniaZeStartu.LoginNexo,
                DanePolaczeniaZeStartu.HasloNexo,
                DanePolaczeniaZeStartu.Autentykacja,
                DanePolaczeniaZeStartu.BazaUser,
                DanePolaczeniaZeStartu.BazaPassword);
        }
        catch (Exception ex)
        {
            throw new Exception("Błąd podczas uruchamiania Sfery Subiekta nexo PRO:\n\n" + ex.Message);
        }

        asorManager = sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IAsortymenty>();

        this.demo = demo;
        this.nip = nip;

        // Handlers are wired once here, and progress reporting and cancellation are enabled so the
        // worker can report progress and be stopped.
        backgroundWorker1.DoWork              += backgroundWorker1_DoWork;
        backgroundWorker1.RunWorkerCompleted  += backgroundWorker1_RunWorkerCompleted;
        backgroundWorker1.ProgressChanged     += backgroundWorker1_ProgressChanged;
        backgroundWorker1.WorkerReportsProgress = true;
        backgroundWorker1.WorkerSupportsCancellation = true;
        timer1.Elapsed += timer1_Tick;

        // Version strings are compared part by part, so "1.2.10" is older than "1.3.1". A parse
        // error is swallowed and leaves the label in its default colour.
        if (UstawieniaGlobalne.InfoOWersji != null && UstawieniaGlobalne.InfoOWersji[0] != null)
        {
            try
            {
                Version jestWersja = Version.Parse(UstawieniaGlobalne.Wersja);
                Version serwerWersja = Version.Parse(UstawieniaGlobalne.InfoOWersji[0]);
                if (serwerWersja == jestWersja)
                {
                    labelWersja.Foreground = System.Windows.Media.Brushes.DarkGreen;
                }
                else if (jestWersja < serwerWersja)
                {
                    labelWersja.Foreground = System.Windows.Media.Brushes.DarkRed;
                    labelWersja.Text += " (jest już " + UstawieniaGlobalne.InfoOWersji[0] + ")";
                    czyJestNowszaWersja = true;
                }
            }
            catch { }
        }

        try
        {
            // Errors while building the title are ignored, so the window still opens with its
            // default title.
            Title += " (" + nazwaPodmiotu + ", wersja: " + wersjaNexo + ")";
        }
        catch (Exception){ }

        UtworzNotifyIcon();
        StateChanged += MainWindow_StateChanged;

        // Stored after the tray icon and WyslijLog setup steps, so IsBatchMode becomes true only
        // from this point.
        _batchProfileName = batchProfileName;
        _batchAction      = batchAction;

        WyslijLog();
    }

    /// <summary>
    /// Each Elapsed event adds one to SekundUplynelo. With Minut_Ustawiono = 5, the export is
    /// queued when the counter reaches 300 and the counter goes back to 0, so the label then shows
    /// 00g:05m:00s. At 299 it shows 00g:00m:01s.
    /// </summary>
    private void timer1_Tick(object sender, System.Timers.ElapsedEventArgs e)
    {
        SekundUplynelo++;
        try
        {
            if (SekundUplynelo >= Minut_Ustawiono * 60)
            {
                // The export and the label update go through Dispatcher.BeginInvoke because they
                // touch window controls. BeginInvoke queues them without waiting, so the tick
                // returns at once.
                Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    buttonEksportuj_Click(null, null);
                }));
                SekundUplynelo = 0;
            }
            var timeSpan = TimeSpan.FromSeconds(Minut_Ustawiono * 60 - SekundUplynelo);
            string formated = string.Format("{0:D2}g:{1:D2}m:{2:D2}s",
                                timeSpan.Hours,
                                timeSpan.Minutes,
                                timeSpan.Seconds);
            Dispatcher.BeginInvoke(new System.Action(() =>
            {
                labelPozostaloCzasu.Content = formated;
            }));

        }
        catch (Exception) { }
    }
}
