/*
 * Builds the main window's whole control tree in code, keeps every control that other code needs
 * in an internal field, and attaches handlers defined elsewhere in the class. InitializeComponent
 * builds the window section by section. It groups controls into horizontal rows with
 * UtworzWierszUkladu and into vertical StackPanels inside GroupBoxes, then docks the menu at the
 * top, the progress and log area at the bottom, and a scrollable main panel in the remaining
 * space. Column checkboxes and their settings buttons come from two factory methods that share one
 * handler each, so those handlers must tell columns apart by sender or Tag. Every field stays null
 * until InitializeComponent has run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;


namespace Nexo_Import_Towarow_XLS
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// This field points at the window itself; InitializeComponent assigns it to this.
        /// </summary>
        internal MainWindow mainWindow;
        internal MenuItem menuKreator;
        internal MenuItem menuPokazLogi;
        internal MenuItem menuUstawieniaWysylki;
        internal TextBlock labelWersja;
        /// <summary>
        /// Holds a TextBlock wrapping the "Kup" hyperlink, so a click goes through
        /// Kup_RequestNavigate.
        /// </summary>
        internal Label kupLabel;
        /// <summary>
        /// This Label has a hand cursor and a MouseUp handler, so it works as a clickable link.
        /// labelZglosBlad works the same way.
        /// </summary>
        internal Label labelWyslijSugestie;
        internal Label labelZglosBlad;
        /// <summary>
        /// A double-click runs listBoxProfile_MouseDoubleClick, separately from the Załaduj profil
        /// button.
        /// </summary>
        internal ListBox listBoxProfile;
        internal TextBox txtNazwaProfilu;
        internal Button btnZapiszProfil;
        internal Button btnZaladujProfil;
        internal Button btnUsunProfil;
        internal CheckBox checkBoxTimer;
        /// <summary>
        /// A plain TextBox. Its PreviewTextInput handler filters what can be typed, so it acts as
        /// the numeric field for the timer interval.
        /// </summary>
        internal TextBox numericUpDownAutoImport;
        internal Label labelPozostaloCzasu;
        internal CheckBox checkBoxNieNadpisuj;
        internal CheckBox checkBoxNieEksportujZerowych;
        internal CheckBox checkBoxPracujWTlePoWylaczeniu;
        internal Button buttonEksportuj;
        internal GroupBox groupBoxEksportKartoteki;
        /// <summary>
        /// All six scope radio buttons share the group "ZakresEksportu" and the handler
        /// radioButton_Checked. Checking one unchecks the others, and only Checked is wired.
        /// </summary>
        internal RadioButton radioButtonExpWszystkie;
        internal RadioButton radioButtonExpDoSklepu;
        internal RadioButton radioButtonExpDoSerwisuAukcyjnego;
        internal RadioButton radioButtonExpDoMobilnej;
        internal RadioButton radioButtonExpGrupa;
        /// <summary>
        /// comboBoxGrupyTw and comboBoxCechyTw both raise comboBoxGrupyTw_SelectionChanged, so that
        /// handler runs for either combo box.
        /// </summary>
        internal ComboBox comboBoxGrupyTw;
        internal RadioButton radioButtonExpCecha;
        internal ComboBox comboBoxCechyTw;
        internal GroupBox groupBoxDaneTowarow;
        internal CheckBox checkBoxTwSymbol;
        internal Button btnTwSymbolUstawienia;
        internal CheckBox checkBoxTwNazwa;
        internal Button btnTwNazwaUstawienia;
        internal CheckBox checkBoxTwOpis;
        internal Button btnTwOpisUstawienia;
        internal CheckBox checkBoxTwCharakterystyka;
        internal Button btnTwCharakterystykaUstawienia;
        internal CheckBox checkBoxTwGrupa;
        internal Button btnTwGrupaUstawienia;
        internal CheckBox checkBoxTwUwagi;
        internal Button btnTwUwagiUstawienia;
        internal CheckBox checkBoxTwSymbolUDostawcy;
        internal Button btnTwSymbolUDostawcyUstawienia;
        internal CheckBox checkBoxTwSymbolUProducenta;
        internal Button btnTwSymbolUProducentaUstawienia;
        internal CheckBox checkBoxTwDostawcaSymbol;
        internal Button btnTwDostawcaUstawienia;
        internal CheckBox checkBoxTwDostawcaNazwa;
        internal Button btnTwDostawcaNazwaUstawienia;
        internal CheckBox checkBoxTwProducentSymbol;
        internal Button btnTwProducentUstawienia;
        internal CheckBox checkBoxTwProducentNazwa;
        internal Button btnTwProducentNazwaUstawienia;
        /// <summary>
        /// Checked and Unchecked both go to checkBoxTwStany_Checked, so that handler has to read
        /// IsChecked to know which one happened. Cena 1 and Cena 2 are wired the same way.
        /// </summary>
        internal CheckBox checkBoxTwStany;
        internal ComboBox comboBoxTwMagazyny;
        internal CheckBox checkBoxTwJm;
        internal Button btnTwJmUstawienia;
        internal CheckBox checkBoxTwStawkaVAT;
        internal Button btnTwStawkaVATUstawienia;
        internal CheckBox checkBoxTwKodKreskowy;
        internal Button btnTwKodKreskowyUstawienia;
        internal CheckBox checkBoxTwMasa;
        internal Button btnTwMasaUstawienia;
        internal CheckBox checkBoxTwObjetosc;
        internal Button btnTwObjetoscUstawienia;
        internal CheckBox checkBoxTwCenaEwidencyjna;
        internal Button btnTwCenaKartotekowaUstawienia;
        internal CheckBox checkBoxTwCena1;
        internal ComboBox comboBoxTwCena1;
        internal Button btnTwCena1Ustawienia;
        internal CheckBox checkBoxTwCena2;
        internal ComboBox comboBoxTwCena2;
        internal Button btnTwCena2Ustawienia;
        /// <summary>
        /// Created through UtworzKolumne but given no settings button, so its row holds only the
        /// checkbox.
        /// </summary>
        internal CheckBox checkBoxTwCenyBrutto;
        internal CheckBox checkBoxTwPole1;
        internal Button btnTwPole1Ustawienia;
        internal CheckBox checkBoxTwPole2;
        internal Button btnTwPole2Ustawienia;
        internal CheckBox checkBoxTwPole3;
        internal Button btnTwPole3Ustawienia;
        internal CheckBox checkBoxTwPole4;
        internal Button btnTwPole4Ustawienia;
        internal CheckBox checkBoxTwPole5;
        internal Button btnTwPole5Ustawienia;
        internal CheckBox checkBoxTwPole6;
        internal Button btnTwPole6Ustawienia;
        internal CheckBox checkBoxTwPole7;
        internal Button btnTwPole7Ustawienia;
        internal CheckBox checkBoxTwPole8;
        internal Button btnTwPole8Ustawienia;
        internal GroupBox groupBoxMagazyny;
        /// <summary>
        /// Only the Wybrany column is editable. Its binding updates on PropertyChanged, so the
        /// source changes as soon as the box is toggled, before CellEditEnding fires. Symbol and
        /// Nazwa are one-way and read-only.
        /// </summary>
        internal DataGrid dgvMagazyny;
        /// <summary>
        /// This checkbox and the one below both send Checked and Unchecked to
        /// checkBoxMagazyny_CheckedChanged.
        /// </summary>
        internal CheckBox checkBoxMagazynyPomniejszajORezerwacje;
        internal CheckBox checkBoxMagazynyTylkoInfoDostepnyNiedostepny;
        internal GroupBox groupBoxExpDysk;
        internal CheckBox checkBoxEksportujNaDysk;
        internal TextBox textBoxFolderDysk;
        internal Button buttonWybierzFolder;
        internal TextBox textBoxNazwaPlikuDysk;
        /// <summary>
        /// Only Unchecked is wired for the three disk format checkboxes, so
        /// checkBoxDyskFormatPliku_Unchecked runs only when a format is turned off. The FTP format
        /// checkboxes follow the same pattern.
        /// </summary>
        internal CheckBox checkBoxDyskFormatExcel;
        internal CheckBox checkBoxDyskFormatCsv;
        internal CheckBox checkBoxDyskFormatXml;
        internal GroupBox groupBoxExpFtp;
        internal CheckBox checkBoxEksportujNaFTP;
        internal TextBox textBoxFTP_Serwer;
        internal TextBox textBoxFTP_Uzytkownik;
        /// <summary>
        /// A PasswordBox, so its value is read through Password rather than Text.
        /// </summary>
        internal PasswordBox textBoxFTP_Haslo;
        internal TextBox textBoxFTP_Plik;
        internal CheckBox checkBoxFTP_SSL;
        internal CheckBox checkBoxFtpFormatExcel;
        internal CheckBox checkBoxFtpFormatCsv;
        internal CheckBox checkBoxFtpFormatXml;
        internal Button buttonFTP_Polacz;
        /// <summary>
        /// Sits in the bottom-docked panel outside the ScrollViewer, so it stays visible while the
        /// main panel scrolls. The log list below does the same.
        /// </summary>
        internal ProgressBar progressBar1;
        internal ListBox listBoxLogi;

        /// <summary>
        /// Builds the whole window in code. Each handler is attached right after its control is
        /// created, and Content is assigned only at the end, once the full tree exists.
        /// </summary>
        private void InitializeComponent()
        {
            mainWindow = this;
            mainWindow.Name = "mainWindow";
            mainWindow.Closing += MainWindow_Closing;
            mainWindow.ContentRendered += MainWindow_ContentRendered;

            // Menu
            menuKreator = new MenuItem { Name = "menuKreator", Header = "Kreator skrótu" };
            menuKreator.Click += btnKreatorSkrotu_Click;
            menuPokazLogi = new MenuItem { Name = "menuPokazLogi", Header = "Pokaż logi" };
            menuPokazLogi.Click += menuLogi_Click;
            menuUstawieniaWysylki = new MenuItem { Name = "menuUstawieniaWysylki", Header = "Ustawienia wysyłki" };
            menuUstawieniaWysylki.Click += menuUstawieniaWysylki_Click;
            var menuGlowne = new MenuItem { Header = "Menu" };
            menuGlowne.Items.Add(menuKreator);
            menuGlowne.Items.Add(menuPokazLogi);
            menuGlowne.Items.Add(menuUstawieniaWysylki);
            var menu = new Menu();
            menu.Items.Add(menuGlowne);

            // Informacje
            var linkPomoc = new Hyperlink(new Run("Pomoc")) { NavigateUri = new Uri("https://www.producent.example/") };
            linkPomoc.RequestNavigate += Hyperlink_RequestNavigate;
            var linkStrona = new Hyperlink(new Run("Strona programu")) { NavigateUri = new Uri("https://www.producent.example/") };
            linkStrona.RequestNavigate += Hyperlink_RequestNavigate;
            var linkPobierz = new Hyperlink(new Run("Pobierz")) { NavigateUri = new Uri("https://www.producent.example/") };
            linkPobierz.RequestNavigate += Pobierz_RequestNavigate;
            labelWersja = new TextBlock { Name = "labelWersja", Margin = new Thickness(4, 0, 4, 0) };
            var linkKup = new Hyperlink(new Run("Kup")) { NavigateUri = new Uri("https://www.producent.example/") };
            linkKup.RequestNavigate += Kup_RequestNavigate;
            kupLabel = new Label { Name = "kupLabel", Content = new TextBlock(linkKup) };
            labelWyslijSugestie = new Label { Name = "labelWyslijSugestie", Content = "Wyślij sugestię", Cursor = System.Windows.Input.Cursors.Hand };
            labelWyslijSugestie.MouseUp += labelWyslijSugestie_MouseUp;
            labelZglosBlad = new Label { Name = "labelZglosBlad", Content = "Zgłoś błąd", Cursor = System.Windows.Input.Cursors.Hand };
            labelZglosBlad.MouseUp += labelZglosBlad_MouseUp;
            var panelInformacji = UtworzWierszUkladu(
                new TextBlock(linkPomoc) { Margin = new Thickness(4, 0, 4, 0) },
                new TextBlock(linkStrona) { Margin = new Thickness(4, 0, 4, 0) },
                new TextBlock(linkPobierz) { Margin = new Thickness(4, 0, 4, 0) },
                labelWersja, kupLabel, labelWyslijSugestie, labelZglosBlad);

            // Profile
            listBoxProfile = new ListBox { Name = "listBoxProfile", Height = 100 };
            listBoxProfile.MouseDoubleClick += listBoxProfile_MouseDoubleClick;
            txtNazwaProfilu = new TextBox { Name = "txtNazwaProfilu", Width = 200 };
            btnZapiszProfil = new Button { Name = "btnZapiszProfil", Content = "Zapisz profil" };
            btnZapiszProfil.Click += btnZapiszProfil_Click;
            btnZaladujProfil = new Button { Name = "btnZaladujProfil", Content = "Załaduj profil" };
            btnZaladujProfil.Click += btnZaladujProfil_Click;
            btnUsunProfil = new Button { Name = "btnUsunProfil", Content = "Usuń profil" };
            btnUsunProfil.Click += btnUsunProfil_Click;

            // Automatyczny eksport
            checkBoxTimer = new CheckBox { Name = "checkBoxTimer", Content = "Eksportuj automatycznie co (min.)" };
            checkBoxTimer.Checked += checkBoxTimer_Checked;
            checkBoxTimer.Unchecked += checkBoxTimer_Unchecked;
            numericUpDownAutoImport = new TextBox { Name = "numericUpDownAutoImport", Width = 60 };
            numericUpDownAutoImport.PreviewTextInput += NumberValidationTextBox;
            numericUpDownAutoImport.TextChanged += numericUpDownAutoImport_TextChanged;
            labelPozostaloCzasu = new Label { Name = "labelPozostaloCzasu" };
            checkBoxNieNadpisuj = new CheckBox { Name = "checkBoxNieNadpisuj", Content = "Nie nadpisuj plików" };
            checkBoxNieEksportujZerowych = new CheckBox { Name = "checkBoxNieEksportujZerowych", Content = "Nie eksportuj towarów z zerowym stanem" };
            checkBoxPracujWTlePoWylaczeniu = new CheckBox { Name = "checkBoxPracujWTlePoWylaczeniu", Content = "Pracuj w tle po zamknięciu okna" };
            buttonEksportuj = new Button { Name = "buttonEksportuj", Content = "Eksportuj" };
            buttonEksportuj.Click += buttonEksportuj_Click;

            // Zakres eksportu kartotek
            radioButtonExpWszystkie = new RadioButton { Name = "radioButtonExpWszystkie", GroupName = "ZakresEksportu", Content = "Wszystkie" };
            radioButtonExpWszystkie.Checked += radioButton_Checked;
            radioButtonExpDoSklepu = new RadioButton { Name = "radioButtonExpDoSklepu", GroupName = "ZakresEksportu", Content = "Do sklepu internetowego" };
            radioButtonExpDoSklepu.Checked += radioButton_Checked;
            radioButtonExpDoSerwisuAukcyjnego = new RadioButton { Name = "radioButtonExpDoSerwisuAukcyjnego", GroupName = "ZakresEksportu", Content = "Do serwisu aukcyjnego" };
            radioButtonExpDoSerwisuAukcyjnego.Checked += radioButton_Checked;
            radioButtonExpDoMobilnej = new RadioButton { Name = "radioButtonExpDoMobilnej", GroupName = "ZakresEksportu", Content = "Do sprzedaży mobilnej" };
            radioButtonExpDoMobilnej.Checked += radioButton_Checked;
            radioButtonExpGrupa = new RadioButton { Name = "radioButtonExpGrupa", GroupName = "ZakresEksportu", Content = "Z grupy" };
            radioButtonExpGrupa.Checked += radioButton_Checked;
            comboBoxGrupyTw = new ComboBox { Name = "comboBoxGrupyTw", Width = 200 };
            comboBoxGrupyTw.SelectionChanged += comboBoxGrupyTw_SelectionChanged;
            radioButtonExpCecha = new RadioButton { Name = "radioButtonExpCecha", GroupName = "ZakresEksportu", Content = "Z cechą" };
            radioButtonExpCecha.Checked += radioButton_Checked;
            comboBoxCechyTw = new ComboBox { Name = "comboBoxCechyTw", Width = 200 };
            comboBoxCechyTw.SelectionChanged += comboBoxGrupyTw_SelectionChanged;
            var panelEksportKartoteki = new StackPanel();
            panelEksportKartoteki.Children.Add(radioButtonExpWszystkie);
            panelEksportKartoteki.Children.Add(radioButtonExpDoSklepu);
            panelEksportKartoteki.Children.Add(radioButtonExpDoSerwisuAukcyjnego);
            panelEksportKartoteki.Children.Add(radioButtonExpDoMobilnej);
            panelEksportKartoteki.Children.Add(UtworzWierszUkladu(radioButtonExpGrupa, comboBoxGrupyTw));
            panelEksportKartoteki.Children.Add(UtworzWierszUkladu(radioButtonExpCecha, comboBoxCechyTw));
            groupBoxEksportKartoteki = new GroupBox { Name = "groupBoxEksportKartoteki", Header = "Eksportuj kartoteki", Content = panelEksportKartoteki };

            // Dane towarów
            checkBoxTwSymbol = UtworzKolumne("checkBoxTwSymbol", "Symbol");
            btnTwSymbolUstawienia = UtworzPrzyciskUstawien("btnTwSymbolUstawienia");
            checkBoxTwNazwa = UtworzKolumne("checkBoxTwNazwa", "Nazwa");
            btnTwNazwaUstawienia = UtworzPrzyciskUstawien("btnTwNazwaUstawienia");
            checkBoxTwOpis = UtworzKolumne("checkBoxTwOpis", "Opis");
            btnTwOpisUstawienia = UtworzPrzyciskUstawien("btnTwOpisUstawienia");
            checkBoxTwCharakterystyka = UtworzKolumne("checkBoxTwCharakterystyka", "Charakterystyka");
            btnTwCharakterystykaUstawienia = UtworzPrzyciskUstawien("btnTwCharakterystykaUstawienia");
            checkBoxTwGrupa = UtworzKolumne("checkBoxTwGrupa", "Grupa");
            btnTwGrupaUstawienia = UtworzPrzyciskUstawien("btnTwGrupaUstawienia");
            checkBoxTwUwagi = UtworzKolumne("checkBoxTwUwagi", "Uwagi");
            btnTwUwagiUstawienia = UtworzPrzyciskUstawien("btnTwUwagiUstawienia");
            checkBoxTwSymbolUDostawcy = UtworzKolumne("checkBoxTwSymbolUDostawcy", "Symbol u dostawcy");
            btnTwSymbolUDostawcyUstawienia = UtworzPrzyciskUstawien("btnTwSymbolUDostawcyUstawienia");
            checkBoxTwSymbolUProducenta = UtworzKolumne("checkBoxTwSymbolUProducenta", "Symbol u producenta");
            btnTwSymbolUProducentaUstawienia = UtworzPrzyciskUstawien("btnTwSymbolUProducentaUstawienia");
            checkBoxTwDostawcaSymbol = UtworzKolumne("checkBoxTwDostawcaSymbol", "Dostawca - symbol");
            btnTwDostawcaUstawienia = UtworzPrzyciskUstawien("btnTwDostawcaUstawienia");
            checkBoxTwDostawcaNazwa = UtworzKolumne("checkBoxTwDostawcaNazwa", "Dostawca - nazwa");
            btnTwDostawcaNazwaUstawienia = UtworzPrzyciskUstawien("btnTwDostawcaNazwaUstawienia");
            checkBoxTwProducentSymbol = UtworzKolumne("checkBoxTwProducentSymbol", "Producent - symbol");
            btnTwProducentUstawienia = UtworzPrzyciskUstawien("btnTwProducentUstawienia");
            checkBoxTwProducentNazwa = UtworzKolumne("checkBoxTwProducentNazwa", "Producent - nazwa");
            btnTwProducentNazwaUstawienia = UtworzPrzyciskUstawien("btnTwProducentNazwaUstawienia");
            checkBoxTwStany = new CheckBox { Name = "checkBoxTwStany", Content = "Stany", VerticalAlignment = VerticalAlignment.Center };
            checkBoxTwStany.Checked += checkBoxTwStany_Checked;
            checkBoxTwStany.Unchecked += checkBoxTwStany_Checked;
            comboBoxTwMagazyny = new ComboBox { Name = "comboBoxTwMagazyny", Width = 200 };
            checkBoxTwJm = UtworzKolumne("checkBoxTwJm", "Jednostka miary");
            btnTwJmUstawienia = UtworzPrzyciskUstawien("btnTwJmUstawienia");
            checkBoxTwStawkaVAT = UtworzKolumne("checkBoxTwStawkaVAT", "Stawka VAT");
            btnTwStawkaVATUstawienia = UtworzPrzyciskUstawien("btnTwStawkaVATUstawienia");
            checkBoxTwKodKreskowy = UtworzKolumne("checkBoxTwKodKreskowy", "Kod kreskowy");
            btnTwKodKreskowyUstawienia = UtworzPrzyciskUstawien("btnTwKodKreskowyUstawienia");
            checkBoxTwMasa = UtworzKolumne("checkBoxTwMasa", "Masa");
            btnTwMasaUstawienia = UtworzPrzyciskUstawien("btnTwMasaUstawienia");
            checkBoxTwObjetosc = UtworzKolumne("checkBoxTwObjetosc", "Objętość");
            btnTwObjetoscUstawienia = UtworzPrzyciskUstawien("btnTwObjetoscUstawienia");
            checkBoxTwCenaEwidencyjna = UtworzKolumne("checkBoxTwCenaEwidencyjna", "Cena ewidencyjna");
            btnTwCenaKartotekowaUstawienia = UtworzPrzyciskUstawien("btnTwCenaKartotekowaUstawienia");
            checkBoxTwCena1 = new CheckBox { Name = "checkBoxTwCena1", Content = "Cena 1", VerticalAlignment = VerticalAlignment.Center };
            checkBoxTwCena1.Checked += checkBoxTwCena1_Checked;
            checkBoxTwCena1.Unchecked += checkBoxTwCena1_Checked;
            comboBoxTwCena1 = new ComboBox { Name = "comboBoxTwCena1", Width = 200 };
            btnTwCena1Ustawienia = UtworzPrzyciskUstawien("btnTwCena1Ustawienia");
            checkBoxTwCena2 = new CheckBox { Name = "checkBoxTwCena2", Content = "Cena 2", VerticalAlignment = VerticalAlignment.Center };
            checkBoxTwCena2.Checked += checkBoxTwCena2_Checked;
            checkBoxTwCena2.Unchecked += checkBoxTwCena2_Checked;
            comboBoxTwCena2 = new ComboBox { Name = "comboBoxTwCena2", Width = 200 };
            btnTwCena2Ustawienia = UtworzPrzyciskUstawien("btnTwCena2Ustawienia");
            checkBoxTwCenyBrutto = UtworzKolumne("checkBoxTwCenyBrutto", "Ceny brutto");
            checkBoxTwPole1 = UtworzKolumne("checkBoxTwPole1", "Pole własne 1");
            btnTwPole1Ustawienia = UtworzPrzyciskUstawien("btnTwPole1Ustawienia");
            checkBoxTwPole2 = UtworzKolumne("checkBoxTwPole2", "Pole własne 2");
            btnTwPole2Ustawienia = UtworzPrzyciskUstawien("btnTwPole2Ustawienia");
            checkBoxTwPole3 = UtworzKolumne("checkBoxTwPole3", "Pole własne 3");
            btnTwPole3Ustawienia = UtworzPrzyciskUstawien("btnTwPole3Ustawienia");
            checkBoxTwPole4 = UtworzKolumne("checkBoxTwPole4", "Pole własne 4");
            btnTwPole4Ustawienia = UtworzPrzyciskUstawien("btnTwPole4Ustawienia");
            checkBoxTwPole5 = UtworzKolumne("checkBoxTwPole5", "Pole własne 5");
            btnTwPole5Ustawienia = UtworzPrzyciskUstawien("btnTwPole5Ustawienia");
            checkBoxTwPole6 = UtworzKolumne("checkBoxTwPole6", "Pole własne 6");
            btnTwPole6Ustawienia = UtworzPrzyciskUstawien("btnTwPole6Ustawienia");
            checkBoxTwPole7 = UtworzKolumne("checkBoxTwPole7", "Pole własne 7");
            btnTwPole7Ustawienia = UtworzPrzyciskUstawien("btnTwPole7Ustawienia");
            checkBoxTwPole8 = UtworzKolumne("checkBoxTwPole8", "Pole własne 8");
            btnTwPole8Ustawienia = UtworzPrzyciskUstawien("btnTwPole8Ustawienia");

            var panelDaneTowarow = new StackPanel();
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwSymbol, btnTwSymbolUstawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwNazwa, btnTwNazwaUstawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwOpis, btnTwOpisUstawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwCharakterystyka, btnTwCharakterystykaUstawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwGrupa, btnTwGrupaUstawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwUwagi, btnTwUwagiUstawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwSymbolUDostawcy, btnTwSymbolUDostawcyUstawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwSymbolUProducenta, btnTwSymbolUProducentaUstawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwDostawcaSymbol, btnTwDostawcaUstawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwDostawcaNazwa, btnTwDostawcaNazwaUstawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwProducentSymbol, btnTwProducentUstawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwProducentNazwa, btnTwProducentNazwaUstawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwStany, comboBoxTwMagazyny));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwJm, btnTwJmUstawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwStawkaVAT, btnTwStawkaVATUstawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwKodKreskowy, btnTwKodKreskowyUstawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwMasa, btnTwMasaUstawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwObjetosc, btnTwObjetoscUstawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwCenaEwidencyjna, btnTwCenaKartotekowaUstawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwCena1, comboBoxTwCena1, btnTwCena1Ustawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwCena2, comboBoxTwCena2, btnTwCena2Ustawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwCenyBrutto));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwPole1, btnTwPole1Ustawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwPole2, btnTwPole2Ustawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwPole3, btnTwPole3Ustawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwPole4, btnTwPole4Ustawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwPole5, btnTwPole5Ustawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwPole6, btnTwPole6Ustawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwPole7, btnTwPole7Ustawienia));
            panelDaneTowarow.Children.Add(UtworzWierszUkladu(checkBoxTwPole8, btnTwPole8Ustawienia));
            groupBoxDaneTowarow = new GroupBox { Name = "groupBoxDaneTowarow", Header = "Dane towarów", Content = panelDaneTowarow };

            // Magazyny
            dgvMagazyny = new DataGrid { Name = "dgvMagazyny", Height = 150, CanUserAddRows = false, CanUserDeleteRows = false };
            dgvMagazyny.Columns.Add(new DataGridCheckBoxColumn { Header = "Wybrany", Binding = new Binding("Wybrany") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged } });
            dgvMagazyny.Columns.Add(new DataGridTextColumn { Header = "Symbol", Binding = new Binding("Symbol") { Mode = BindingMode.OneWay }, IsReadOnly = true });
            dgvMagazyny.Columns.Add(new DataGridTextColumn { Header = "Nazwa", Binding = new Binding("Nazwa") { Mode = BindingMode.OneWay }, IsReadOnly = true });
            dgvMagazyny.CellEditEnding += dgvMagazyny_CellEditEnding;
            checkBoxMagazynyPomniejszajORezerwacje = new CheckBox { Name = "checkBoxMagazynyPomniejszajORezerwacje", Content = "Pomniejszaj o rezerwacje" };
            checkBoxMagazynyPomniejszajORezerwacje.Checked += checkBoxMagazyny_CheckedChanged;
            checkBoxMagazynyPomniejszajORezerwacje.Unchecked += checkBoxMagazyny_CheckedChanged;
            checkBoxMagazynyTylkoInfoDostepnyNiedostepny = new CheckBox { Name = "checkBoxMagazynyTylkoInfoDostepnyNiedostepny", Content = "Tylko informacja dostępny / niedostępny" };
            checkBoxMagazynyTylkoInfoDostepnyNiedostepny.Checked += checkBoxMagazyny_CheckedChanged;
            checkBoxMagazynyTylkoInfoDostepnyNiedostepny.Unchecked += checkBoxMagazyny_CheckedChanged;
            var panelMagazyny = new StackPanel();
            panelMagazyny.Children.Add(dgvMagazyny);
            panelMagazyny.Children.Add(checkBoxMagazynyPomniejszajORezerwacje);
            panelMagazyny.Children.Add(checkBoxMagazynyTylkoInfoDostepnyNiedostepny);
            groupBoxMagazyny = new GroupBox { Name = "groupBoxMagazyny", Header = "Magazyny", Content = panelMagazyny };

            // Eksport na dysk
            checkBoxEksportujNaDysk = new CheckBox { Name = "checkBoxEksportujNaDysk", Content = "Eksportuj na dysk" };
            checkBoxEksportujNaDysk.Checked += checkBoxEksportujNaDysk_Checked;
            checkBoxEksportujNaDysk.Unchecked += checkBoxEksportujNaDysk_Checked;
            textBoxFolderDysk = new TextBox { Name = "textBoxFolderDysk", Width = 300 };
            buttonWybierzFolder = new Button { Name = "buttonWybierzFolder", Content = "Wybierz folder" };
            buttonWybierzFolder.Click += buttonWybierzFolder_Click;
            textBoxNazwaPlikuDysk = new TextBox { Name = "textBoxNazwaPlikuDysk", Width = 200 };
            checkBoxDyskFormatExcel = new CheckBox { Name = "checkBoxDyskFormatExcel", Content = "Excel" };
            checkBoxDyskFormatExcel.Unchecked += checkBoxDyskFormatPliku_Unchecked;
            checkBoxDyskFormatCsv = new CheckBox { Name = "checkBoxDyskFormatCsv", Content = "CSV" };
            checkBoxDyskFormatCsv.Unchecked += checkBoxDyskFormatPliku_Unchecked;
            checkBoxDyskFormatXml = new CheckBox { Name = "checkBoxDyskFormatXml", Content = "XML" };
            checkBoxDyskFormatXml.Unchecked += checkBoxDyskFormatPliku_Unchecked;
            var panelDysk = new StackPanel();
            panelDysk.Children.Add(checkBoxEksportujNaDysk);
            panelDysk.Children.Add(UtworzWierszUkladu(new Label { Content = "Folder:" }, textBoxFolderDysk, buttonWybierzFolder));
            panelDysk.Children.Add(UtworzWierszUkladu(new Label { Content = "Nazwa pliku:" }, textBoxNazwaPlikuDysk));
            panelDysk.Children.Add(UtworzWierszUkladu(checkBoxDyskFormatExcel, checkBoxDyskFormatCsv, checkBoxDyskFormatXml));
            groupBoxExpDysk = new GroupBox { Name = "groupBoxExpDysk", Header = "Eksport na dysk", Content = panelDysk };

            // Eksport na FTP
            checkBoxEksportujNaFTP = new CheckBox { Name = "checkBoxEksportujNaFTP", Content = "Eksportuj na FTP" };
            checkBoxEksportujNaFTP.Checked += checkBoxEksportujNaFTP_Checked;
            checkBoxEksportujNaFTP.Unchecked += checkBoxEksportujNaFTP_Checked;
            textBoxFTP_Serwer = new TextBox { Name = "textBoxFTP_Serwer", Width = 200 };
            textBoxFTP_Uzytkownik = new TextBox { Name = "textBoxFTP_Uzytkownik", Width = 200 };
            textBoxFTP_Haslo = new PasswordBox { Name = "textBoxFTP_Haslo", Width = 200 };
            textBoxFTP_Plik = new TextBox { Name = "textBoxFTP_Plik", Width = 200 };
            checkBoxFTP_SSL = new CheckBox { Name = "checkBoxFTP_SSL", Content = "SSL" };
            checkBoxFtpFormatExcel = new CheckBox { Name = "checkBoxFtpFormatExcel", Content = "Excel" };
            checkBoxFtpFormatExcel.Unchecked += checkBoxFtpFormatPliku_Unchecked;
            checkBoxFtpFormatCsv = new CheckBox { Name = "checkBoxFtpFormatCsv", Content = "CSV" };
            checkBoxFtpFormatCsv.Unchecked += checkBoxFtpFormatPliku_Unchecked;
            checkBoxFtpFormatXml = new CheckBox { Name = "checkBoxFtpFormatXml", Content = "XML" };
            checkBoxFtpFormatXml.Unchecked += checkBoxFtpFormatPliku_Unchecked;
            buttonFTP_Polacz = new Button { Name = "buttonFTP_Polacz", Content = "Połącz" };
            buttonFTP_Polacz.Click += buttonFTP_Polacz_Click;
            var panelFtp = new StackPanel();
            panelFtp.Children.Add(checkBoxEksportujNaFTP);
            panelFtp.Children.Add(UtworzWierszUkladu(new Label { Content = "Serwer:" }, textBoxFTP_Serwer));
            panelFtp.Children.Add(UtworzWierszUkladu(new Label { Content = "Użytkownik:" }, textBoxFTP_Uzytkownik));
            panelFtp.Children.Add(UtworzWierszUkladu(new Label { Content = "Hasło:" }, textBoxFTP_Haslo));
            panelFtp.Children.Add(UtworzWierszUkladu(new Label { Content = "Plik:" }, textBoxFTP_Plik));
            panelFtp.Children.Add(checkBoxFTP_SSL);
            panelFtp.Children.Add(UtworzWierszUkladu(checkBoxFtpFormatExcel, checkBoxFtpFormatCsv, checkBoxFtpFormatXml));
            panelFtp.Children.Add(buttonFTP_Polacz);
            groupBoxExpFtp = new GroupBox { Name = "groupBoxExpFtp", Header = "Eksport na FTP", Content = panelFtp };

            // Postęp i logi
            progressBar1 = new ProgressBar { Name = "progressBar1", Height = 18 };
            listBoxLogi = new ListBox { Name = "listBoxLogi", Height = 120 };

            var panelGlowny = new StackPanel { Margin = new Thickness(6) };
            panelGlowny.Children.Add(panelInformacji);
            panelGlowny.Children.Add(listBoxProfile);
            panelGlowny.Children.Add(UtworzWierszUkladu(txtNazwaProfilu, btnZapiszProfil, btnZaladujProfil, btnUsunProfil));
            panelGlowny.Children.Add(UtworzWierszUkladu(checkBoxTimer, numericUpDownAutoImport, labelPozostaloCzasu));
            panelGlowny.Children.Add(checkBoxNieNadpisuj);
            panelGlowny.Children.Add(checkBoxNieEksportujZerowych);
            panelGlowny.Children.Add(checkBoxPracujWTlePoWylaczeniu);
            panelGlowny.Children.Add(buttonEksportuj);
            panelGlowny.Children.Add(groupBoxEksportKartoteki);
            panelGlowny.Children.Add(groupBoxDaneTowarow);
            panelGlowny.Children.Add(groupBoxMagazyny);
            panelGlowny.Children.Add(groupBoxExpDysk);
            panelGlowny.Children.Add(groupBoxExpFtp);

            var panelDolny = new StackPanel();
            panelDolny.Children.Add(progressBar1);
            panelDolny.Children.Add(listBoxLogi);

            var uklad = new DockPanel();
            DockPanel.SetDock(menu, Dock.Top);
            uklad.Children.Add(menu);
            DockPanel.SetDock(panelDolny, Dock.Bottom);
            uklad.Children.Add(panelDolny);
            uklad.Children.Add(new ScrollViewer { Content = panelGlowny, VerticalScrollBarVisibility = ScrollBarVisibility.Auto });
            Content = uklad;
        }

        /// <summary>
        /// Creates the checkbox for one export column. Only Checked is wired here, so unchecking
        /// does not run checkBox_Checked. Stany, Cena 1 and Cena 2 are built separately because
        /// they wire both events to their own handlers.
        /// </summary>
        private CheckBox UtworzKolumne(string nazwa, string opis)
        {
            // Vertical centering lines the checkbox up with the taller button or combo box beside
            // it in the same row.
            var checkBox = new CheckBox { Name = nazwa, Content = opis, VerticalAlignment = VerticalAlignment.Center };
            // The same handler serves every column created through this method, so it has to tell
            // columns apart by its sender.
            checkBox.Checked += checkBox_Checked;
            // The caller still has to put the checkbox into a row. Until then it is not in the
            // window.
            return checkBox;
        }

        /// <summary>
        /// Creates the small "..." button that opens settings for one column. All such buttons
        /// share BtnUstawieniaKolumny_Click, which receives the clicked button as its sender and
        /// reads the column's designator from its Tag: "btnTwSymbolUstawienia" gives "TwSymbol".
        /// </summary>
        private Button UtworzPrzyciskUstawien(string nazwa)
        {
            // The Tag comes from the button's own name by trimming lengths, not by matching text:
            // "btnTwCenaKartotekowaUstawienia" gives "TwCenaKartotekowa". A name shorter than 13
            // characters gives a negative length and makes Substring throw
            // ArgumentOutOfRangeException.
            var przycisk = new Button { Name = nazwa, Tag = nazwa.Substring(3, nazwa.Length - "btnUstawienia".Length), Content = "...", Width = 24, Margin = new Thickness(4, 0, 0, 0) };
            // One handler serves every settings button, so it tells columns apart only through the
            // sender's Tag.
            przycisk.Click += BtnUstawieniaKolumny_Click;
            return przycisk;
        }

        /// <summary>
        /// Lays the given elements out left to right in one row. With no arguments it returns an
        /// empty row. An element can have only one parent in WPF, so passing a control that is
        /// already placed elsewhere throws InvalidOperationException.
        /// </summary>
        private static StackPanel UtworzWierszUkladu(params UIElement[] elementy)
        {
            // The 2-unit margin on every side spaces stacked rows 4 units apart.
            var wiersz = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(2) };
            // Children are added in argument order, and that order is the order they appear on
            // screen.
            foreach (var element in elementy)
                wiersz.Children.Add(element);
            // The row is not attached anywhere yet. The caller adds it to a parent panel.
            return wiersz;
        }
    }
}
