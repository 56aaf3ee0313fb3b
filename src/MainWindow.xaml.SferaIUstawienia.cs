/*
 * This partial window class saves its settings, connects to the Sfera data layer, fills the
 * selection lists and starts the export. UruchomSfere returns a logged-in handle; the Pobierz*
 * methods then read warehouses, features, groups and price lists from it into fields and combo
 * boxes. The feature and group lists are reselected from the loaded uiSettings, so those settings
 * must exist first. buttonEksportuj_Click saves the controls into uiSettings, checks the export
 * destinations and the licence, and then starts backgroundWorker1. A null sender marks an
 * automatic run, which writes its messages to the log instead of showing dialogs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Xml.Serialization;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.CennikiICeny;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.ModelOrganizacyjny;
using InsERT.Moria.Sfera;
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Mox.Product;
using OfficeOpenXml;
using WinForms = System.Windows.Forms;

namespace Nexo_Import_Towarow_XLS
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Reads every control into uiSettings and writes the whole object as XML, replacing the
        /// old file. A minutes box that is not a number and a price combo with nothing selected
        /// keep their saved values, like a feature or group with nothing selected. A failure to
        /// write the file is swallowed.
        /// </summary>
        private void UI_ZapiszUstawienia()
        {
            try
            {
                uiSettings.UruchamiajEksportAutomatycznie = checkBoxTimer.IsChecked.Value;
                // There is no range check here, so "0" or "-5" is stored as it stands.
                if (int.TryParse(numericUpDownAutoImport.Text, out int minuty))
                    uiSettings.UruchamiajEksportAutomatycznie_Minuty = minuty;
                uiSettings.PracujWTlePoWylaczeniu = checkBoxPracujWTlePoWylaczeniu.IsChecked.Value;
                uiSettings.NieNadpisujPlikow = checkBoxNieNadpisuj.IsChecked.Value;
                uiSettings.NieEksportujZerowych = checkBoxNieEksportujZerowych.IsChecked.Value;

                // Each radio button is saved as a separate flag rather than as one choice value.
                uiSettings.ExpWszystkie = radioButtonExpWszystkie.IsChecked.Value;
                uiSettings.ExpDoSklepu = radioButtonExpDoSklepu.IsChecked.Value;
                uiSettings.ExpDoSerwisuAukcyjnego = radioButtonExpDoSerwisuAukcyjnego.IsChecked.Value;
                uiSettings.ExpDoMobilnej = radioButtonExpDoMobilnej.IsChecked.Value;

                uiSettings.ExpCecha = radioButtonExpCecha.IsChecked.Value;
                // The feature is stored by name, not by object; PobierzCechy matches this name
                // again when the list is reloaded.
                if (comboBoxCechyTw.SelectedItem is CechaAsortymentu)
                    uiSettings.ExpCechaNazwa = (comboBoxCechyTw.SelectedItem as CechaAsortymentu).Nazwa;

                uiSettings.ExpGrupa = radioButtonExpGrupa.IsChecked.Value;
                // Like the feature, the group is stored by name and reselected by name in
                // PobierzGrupy.
                if (comboBoxGrupyTw.SelectedItem is GrupaAsortymentu)
                    uiSettings.ExpGrupaNazwa = (comboBoxGrupyTw.SelectedItem as GrupaAsortymentu).Nazwa;

                uiSettings.TwSymbol = checkBoxTwSymbol.IsChecked.Value;
                uiSettings.TwNazwa = checkBoxTwNazwa.IsChecked.Value;
                uiSettings.TwOpis = checkBoxTwOpis.IsChecked.Value;
                uiSettings.TwCharakterystyka = checkBoxTwCharakterystyka.IsChecked.Value;
                uiSettings.TwGrupa = checkBoxTwGrupa.IsChecked.Value;
                uiSettings.TwUwagi = checkBoxTwUwagi.IsChecked.Value;
                uiSettings.TwSymbolUDostawcy = checkBoxTwSymbolUDostawcy.IsChecked.Value;
                uiSettings.TwDostawca = checkBoxTwDostawcaSymbol.IsChecked.Value;
                uiSettings.TwDostawcaNazwa = checkBoxTwDostawcaNazwa.IsChecked.Value;
                uiSettings.TwSymbolUProducenta = checkBoxTwSymbolUProducenta.IsChecked.Value;
                uiSettings.TwProducent = checkBoxTwProducentSymbol.IsChecked.Value;
                uiSettings.TwProducentNazwa = checkBoxTwProducentNazwa.IsChecked.Value;

                // Only ticked warehouses are kept, and only by symbol. A new list replaces the old
                // one, so if none are ticked an empty list is saved.
                uiSettings.TwStany_Magazyny = wybraneMagazyny.Where(x => x.Wybrany).Select(x => x.Magazyn.Symbol).ToList();
                uiSettings.TwStany_PomniejszajORezerwacje = checkBoxMagazynyPomniejszajORezerwacje.IsChecked.Value;
                uiSettings.TwStany_TylkoInfo = checkBoxMagazynyTylkoInfoDostepnyNiedostepny.IsChecked.Value;

                uiSettings.TwJm = checkBoxTwJm.IsChecked.Value;
                uiSettings.TwStawkaVAT = checkBoxTwStawkaVAT.IsChecked.Value;
                uiSettings.TwKodKreskowy = checkBoxTwKodKreskowy.IsChecked.Value;
                uiSettings.TwMasa = checkBoxTwMasa.IsChecked.Value;
                uiSettings.TwObjetosc = checkBoxTwObjetosc.IsChecked.Value;

                uiSettings.TwCenaKartotekowa = checkBoxTwCenaEwidencyjna.IsChecked.Value;
                uiSettings.TwCena1 = checkBoxTwCena1.IsChecked.Value;
                // SelectedValue is the price list Id because PobierzCenniki sets SelectedValuePath
                // to "Id". The pattern match fails on null, so the Id saved earlier stays.
                if (comboBoxTwCena1.SelectedValue is int cena1Id)
                    uiSettings.TwCena1_Id = cena1Id;
                uiSettings.TwCena2 = checkBoxTwCena2.IsChecked.Value;
                if (comboBoxTwCena2.SelectedValue is int cena2Id)
                    uiSettings.TwCena2_Id = cena2Id;
                uiSettings.TwCenyBrutto = checkBoxTwCenyBrutto.IsChecked.Value;

                uiSettings.TwPole1 = checkBoxTwPole1.IsChecked.Value;
                uiSettings.TwPole2 = checkBoxTwPole2.IsChecked.Value;
                uiSettings.TwPole3 = checkBoxTwPole3.IsChecked.Value;
                uiSettings.TwPole4 = checkBoxTwPole4.IsChecked.Value;
                uiSettings.TwPole5 = checkBoxTwPole5.IsChecked.Value;
                uiSettings.TwPole6 = checkBoxTwPole6.IsChecked.Value;
                uiSettings.TwPole7 = checkBoxTwPole7.IsChecked.Value;
                uiSettings.TwPole8 = checkBoxTwPole8.IsChecked.Value;

                uiSettings.EksportDysk = checkBoxEksportujNaDysk.IsChecked.Value;
                uiSettings.EksportDysk_Folder = textBoxFolderDysk.Text;
                uiSettings.EksportDysk_NazwaPliku = Funkcje.CzyscDlaNazwyPliku(textBoxNazwaPlikuDysk.Text);
                // The cleaned name is written back to the box, so the user sees exactly the name
                // that was saved.
                textBoxNazwaPlikuDysk.Text = uiSettings.EksportDysk_NazwaPliku;
                uiSettings.EksportDysk_Excel = checkBoxDyskFormatExcel.IsChecked.Value;
                uiSettings.EksportDysk_Csv = checkBoxDyskFormatCsv.IsChecked.Value;
                uiSettings.EksportDysk_Xml = checkBoxDyskFormatXml.IsChecked.Value;

                uiSettings.EksportFTP = checkBoxEksportujNaFTP.IsChecked.Value;
                uiSettings.EksportFTP_Serwer = textBoxFTP_Serwer.Text;
                uiSettings.EksportFTP_Uzytkownik = textBoxFTP_Uzytkownik.Text;
                uiSettings.EksportFTP_Haslo = textBoxFTP_Haslo.Password;
                uiSettings.EksportFTP_NazwaPliku = Funkcje.CzyscDlaNazwyPliku(textBoxFTP_Plik.Text);
                // As with the disk file name, the text box is updated to show the cleaned FTP file
                // name.
                textBoxFTP_Plik.Text = uiSettings.EksportFTP_NazwaPliku;
                uiSettings.EksportFTP_SSL = checkBoxFTP_SSL.IsChecked.Value;
                uiSettings.EksportFTP_Excel = checkBoxFtpFormatExcel.IsChecked.Value;
                uiSettings.EksportFTP_Csv = checkBoxFtpFormatCsv.IsChecked.Value;
                uiSettings.EksportFTP_Xml = checkBoxFtpFormatXml.IsChecked.Value;

                // CreateDirectory does nothing if the folder already exists. It lets the first
                // save succeed when the folder is missing.
                Directory.CreateDirectory(UstawieniaGlobalne.FolderUstawienUI);
                XmlSerializer serializer = new XmlSerializer(typeof(UstawieniaUI));
                // FileMode.Create truncates an existing file, so a shorter XML leaves no trailing
                // bytes from the old one.
                using (FileStream stream = new FileStream(UstawieniaGlobalne.SciezkaUstawienUI, FileMode.Create))
                    serializer.Serialize(stream, uiSettings);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Turns all disk destination inputs on or off together; false greys out the folder, the
        /// file name, the folder button and the three format boxes.
        /// </summary>
        private void ZmienStanDysk(bool stan)
        {
            textBoxFolderDysk.IsEnabled = stan;
            textBoxNazwaPlikuDysk.IsEnabled = stan;
            buttonWybierzFolder.IsEnabled = stan;
            checkBoxDyskFormatExcel.IsEnabled = stan;
            checkBoxDyskFormatCsv.IsEnabled = stan;
            checkBoxDyskFormatXml.IsEnabled = stan;
        }

        /// <summary>
        /// Turns all FTP destination inputs on or off together, including the connect button and
        /// the SSL box.
        /// </summary>
        private void ZmienStanFTP(bool stan)
        {
            textBoxFTP_Serwer.IsEnabled = stan;
            textBoxFTP_Uzytkownik.IsEnabled = stan;
            textBoxFTP_Haslo.IsEnabled = stan;
            textBoxFTP_Plik.IsEnabled = stan;
            buttonFTP_Polacz.IsEnabled = stan;
            checkBoxFTP_SSL.IsEnabled = stan;
            checkBoxFtpFormatExcel.IsEnabled = stan;
            checkBoxFtpFormatCsv.IsEnabled = stan;
            checkBoxFtpFormatXml.IsEnabled = stan;
        }

        /// <summary>
        /// Gathers an IP address and host details and sends them with the add-on symbol, nip,
        /// version and database name through ApiZenrilor. Every failure is caught, so the caller is
        /// never interrupted.
        /// </summary>
        private async void WyslijLog()
        {
            // This value is kept when both the public-IP call and the local lookup fail.
            string ip = "nie pobrano";
            try
            {
                ip = UstawieniaGlobalne.ApiZenrilor.GetPublicIP();
            }
            catch
            {
                try
                {
                    var host = Dns.GetHostEntry(Dns.GetHostName());
                    // Only the first InterNetwork (IPv4) address is taken; IPv6 entries are
                    // skipped.
                    var adresIPv4 = host.AddressList.Where(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork).FirstOrDefault();
                    if (adresIPv4 != null)
                        ip = adresIPv4.ToString();
                }
                catch { }
            }
            try
            {
                IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
                var dbName = sfera.PodajPolaczenie().Database;
                try
                {
                    // If the database company's formatted NIP differs from nip, it is appended in
                    // brackets, for example "Baza" becomes "Baza(111-222-33-44)". If the lookup
                    // throws, the plain database name is sent.
                    var nipMojejFirmy = (sfera.PodajObiektTypu<IPodmioty>().ZnajdzMojaFirme() as IObiektBiznesowy<Podmiot>).Dane.NIPSformatowany;
                    if (nipMojejFirmy != nip)
                        dbName += $"({nipMojejFirmy})";
                }
                catch { }

                UstawieniaGlobalne.ApiZenrilor.WyslijLog(UstawieniaGlobalne.Pobierz_DaneDodatku().Symbol, nip, UstawieniaGlobalne.Wersja, ip, host.HostName, dbName);
            }
            catch { }
        }

        /// <summary>
        /// Closing only hides the window to the tray while background work is enabled. A real exit
        /// closes the Sfera connection before disposing it, saves the settings, and removes the
        /// tray icon so no ghost icon stays behind. Environment.Exit follows Shutdown to end the
        /// process even if other foreground threads are still alive, with the exit code set so far
        /// (0, or -1 after a failed batch start).
        /// </summary>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // A null (indeterminate) check state does not force a full exit; only an explicit
            // false does.
            if (checkBoxPracujWTlePoWylaczeniu.IsChecked == false)
                WylaczFull = true;

            if (WylaczFull == false && _isExiting == false)
            {
                // Cancelling the close keeps the window and the connection alive; the balloon
                // shows for 3000 ms.
                e.Cancel = true;
                this.Hide();
                _notifyIcon.ShowBalloonTip(3000, "Aplikacja działa w tle", "Eksporter stanów będzie teraz działał w tle", WinForms.ToolTipIcon.Info);
            }
            else
            {
                // A failure while closing the connection is swallowed, so the settings are still
                // saved and the icon is still removed.
                try
                {
                    if (sfera != null)
                    {
                        sfera.PodajPolaczenie().Close();
                        sfera.Dispose();
                    }
                }
                catch { }

                UI_ZapiszUstawienia();
                if (_notifyIcon != null)
                {
                    _notifyIcon.Visible = false;
                    _notifyIcon.Dispose();
                }

                // Each call has its own try, so a failing Shutdown still lets Environment.Exit
                // run.
                try { System.Windows.Application.Current.Shutdown(); } catch { }
                try { Environment.Exit(Environment.ExitCode); } catch { }
            }
        }

        /// <summary>
        /// Removes spaces and dashes, then checks whether the company NIP or EU NIP contains the
        /// result. "123-456 78 90" becomes "1234567890". This is a containment test, not an
        /// equality test, and an empty string is contained in any string.
        /// </summary>
        private bool czyNipPoprawny(string nip)
        {
            IPodmioty _podmioty = sfera.PodajObiektTypu<IPodmioty>();
            nip = nip.Replace(" ", "").Replace("-", "");
            IMojaFirma mojaFirma = _podmioty.ZnajdzMojaFirme();
            if (mojaFirma.Dane.NIP.Contains(nip) || mojaFirma.Dane.NIPUE.Contains(nip))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Connects as the Subiekt product, checks the operator's password, then logs the operator
        /// in. On a failed check or login the handle is disposed and an ArgumentException is
        /// thrown, so the caller receives either a logged-in handle or an exception.
        /// </summary>
        public static Uchwyt UruchomSfere(string serwer, string baza, string login, string loginPass, bool autentykacja = true, string user = "sa", string pass = "")
        {
            DanePolaczenia danePolaczenia;
            Uchwyt sfera;
            try
            {
                // True uses the two-argument overload with no credentials; false passes user and
                // pass, which default to "sa" and "".
                if (autentykacja)
                    danePolaczenia = DanePolaczenia.Jawne(serwer, baza);
                else
                    danePolaczenia = DanePolaczenia.Jawne(serwer, baza, false, user, pass);

                var menedzerPolaczen = new MenedzerPolaczen();
                sfera = menedzerPolaczen.Polacz(danePolaczenia, ProductId.Subiekt);
            }
            catch (Exception e)
            {
                // The new Exception keeps only the original message plus the hint, not the
                // original type or stack trace.
                throw new Exception(e.Message + "\n\nSpróbuj dostosować program do wybranego podmiotu.\nKliknij w przycisk \"Dostosuj do wersji podmiotu\".");
            }

            // The handle is disposed before throwing, because the caller never receives it and
            // could not release it.
            if (!sfera.SprawdzHaslo(login, loginPass))
            {
                sfera.Dispose();
                throw new ArgumentException("Nieprawidłowa nazwa lub hasło użytkownika.");
            }

            // The password check receives "", but the operator login then receives null for an
            // empty password.
            if (loginPass == "")
                loginPass = null;

            if (!sfera.ZalogujOperatora(login, loginPass))
            {
                sfera.Dispose();
                throw new ArgumentException($"Nie udało się zalogować mimo poprawnego hasła.\n\nByć może przekroczono liczbę stanowisk.");
            }

            return sfera;
        }

        public void PobierzMagazyny()
        {
            magazyny = new List<Magazyn>();
            IMagazyny _magazyny = sfera.PodajObiektTypu<IMagazyny>();
            // The list is ordered by MagazynGlowny and then by Symbol; the list created above is
            // replaced at once.
            magazyny = _magazyny.Dane.Wszystkie().OrderBy(x => x.MagazynGlowny).ThenBy(x => x.Symbol).ToList();
        }

        public void PobierzCechy()
        {
            cechy = new List<CechaAsortymentu>();
            ICechyAsortymentu _cechy = sfera.PodajObiektTypu<ICechyAsortymentu>();
            cechy = _cechy.Dane.Wszystkie().OrderBy(x => x.Nazwa).ToList();

            // Clearing ItemsSource first drops the old items and selection before the new list is
            // bound.
            comboBoxCechyTw.ItemsSource = null;
            comboBoxCechyTw.ItemsSource = cechy;
            comboBoxCechyTw.DisplayMemberPath = "Nazwa";

            if (uiSettings?.ExpCechaNazwa != null)
            {
                // The match ignores case through ToLower, and the first match wins. With no match
                // nothing is selected, and UI_ZapiszUstawienia then keeps the saved name.
                var cecha = cechy.FirstOrDefault(x => x.Nazwa.ToLower() == uiSettings?.ExpCechaNazwa?.ToLower());
                if (cecha != null)
                {
                    comboBoxCechyTw.SelectedItem = cecha;
                }
            }
        }

        public void PobierzGrupy()
        {
            grupy = new List<GrupaAsortymentu>();
            IGrupyAsortymentu _grupy = sfera.PodajObiektTypu<IGrupyAsortymentu>();
            grupy = _grupy.Dane.Wszystkie().OrderBy(x => x.Nazwa).ToList();

            comboBoxGrupyTw.ItemsSource = null;
            comboBoxGrupyTw.ItemsSource = grupy;
            comboBoxGrupyTw.DisplayMemberPath = "Nazwa";

            if (uiSettings?.ExpGrupaNazwa != null)
            {
                // Works the same way as the feature lookup, case-insensitive with the first match
                // winning, so a missing group leaves its saved name untouched.
                var grupa = grupy.FirstOrDefault(x => x.Nazwa.ToLower() == uiSettings?.ExpGrupaNazwa?.ToLower());
                if (grupa != null)
                {
                    comboBoxGrupyTw.SelectedItem = grupa;
                }
            }
        }

        public void PobierzCenniki()
        {
            cenniki = new List<Cennik>();
            ICenniki _cenniki = sfera.PodajObiektTypu<ICenniki>();
            // Price lists are not sorted and keep the order returned by Wszystkie().
            cenniki = _cenniki.Dane.Wszystkie().ToList();

            // Each combo gets its own copy of the list rather than sharing one collection
            // instance.
            comboBoxTwCena1.ItemsSource = cenniki.ToList();
            comboBoxTwCena1.DisplayMemberPath = "Tytul";
            // With no selected item restored here, the combos start empty until the user picks
            // one.
            comboBoxTwCena1.SelectedValuePath = "Id";
            
            comboBoxTwCena2.ItemsSource = cenniki.ToList();
            comboBoxTwCena2.DisplayMemberPath = "Tytul";
            comboBoxTwCena2.SelectedValuePath = "Id";
        }

        /// <summary>
        /// Works as both the start and the stop button. While the worker runs, a call only requests
        /// cancellation. Otherwise it validates the destinations and, if they pass, prepares fresh
        /// output objects and starts the worker.
        /// </summary>
        private void buttonEksportuj_Click(object sender, RoutedEventArgs e)
        {
            if (backgroundWorker1.IsBusy)
            {
                // CancelAsync only raises CancellationPending; the worker has to notice it.
                // Zatrzymano records that the stop was requested.
                backgroundWorker1.CancelAsync();
                Zatrzymano = true;
                return;
            }
            try
            {
                // Saving first means the checks below read the values now shown in the controls.
                UI_ZapiszUstawienia();

            
                bool uruchom = true;
                if (uiSettings.EksportDysk == true)
                {
                    // A folder shorter than three characters is rejected: "" and "D:" fail, while
                    // "D:\" passes.
                    if (uiSettings.EksportDysk_Folder.Length < 3)
                    {
                        uruchom = false;
                        if (sender != null)
                            System.Windows.MessageBox.Show("Przejdź do zakładki \"Miejsca docelowe eksportu\" i wybierz folder, do którego ma zostać zapisany wyeksportowany plik.", "Nie wybrano folderu do eksportu", MessageBoxButton.OK, MessageBoxImage.Warning);
                        else
                            DodajLog(new WiadomoscLoga("Nie wybrano folderu do eksportu", ERodzajInfo.Blad));
                    }
                    else if (uiSettings.EksportDysk_NazwaPliku.Length < 1)
                    {
                        // The file name is checked only when the folder passed, so at most one
                        // disk problem is reported per run.
                        uruchom = false;
                        if (sender != null)
                            System.Windows.MessageBox.Show("Przejdź do zakładki \"Miejsca docelowe eksportu\" i wpisz nazwę, jaką ma mieć eksportowany plik na dysku.", "Nie wpisano nazwy eksportowanego pliku na dysku", MessageBoxButton.OK, MessageBoxImage.Warning);
                        else
                            DodajLog(new WiadomoscLoga("Nie wpisano nazwy eksportowanego pliku na dysku", ERodzajInfo.Blad));
                    }
                }
                // For FTP only the file name is checked here; an empty server passes this step.
                if (uiSettings.EksportFTP == true && uiSettings.EksportFTP_NazwaPliku.Length < 1)
                {
                    uruchom = false;
                    if (sender != null)
                        System.Windows.MessageBox.Show("Przejdź do zakładki \"Miejsca docelowe eksportu\" i wpisz nazwę, jaką ma mieć eksportowany plik na serwerze FTP.", "Nie wpisano nazwy eksportowanego pliku", MessageBoxButton.OK, MessageBoxImage.Warning);
                    else
                        DodajLog(new WiadomoscLoga("Nie wpisano nazwy eksportowanego pliku na serwerze FTP", ERodzajInfo.Blad));
                }
                // These checks are independent of each other, so one click can show more than one
                // warning.
                if (uiSettings.EksportFTP == false && uiSettings.EksportDysk == false)
                {
                    uruchom = false;
                    if (sender != null)
                        System.Windows.MessageBox.Show("Nie wybrano żadnego miejsca docelowego do eksportu pliku.\n\nPrzejdź do zakładki \"Miejsca docelowe eksportu\" i wybierz minimum jedno miejsce eksportu (dysk lub serwer FTP).", "Nie wybrano miejsca docelowego eksportu", MessageBoxButton.OK, MessageBoxImage.Warning);
                    else
                        DodajLog(new WiadomoscLoga("Nie wybrano żadnego miejsca docelowego eksportu", ERodzajInfo.Blad));
                }


                if (uruchom == true)
                {
                    // The log list is cleared only when an export actually starts; a failed check
                    // keeps the earlier entries.
                    listBoxLogi.Items.Clear();
                    // In batch mode no per-run log file is opened, and none is closed on error
                    // either.
                    if(IsBatchMode == false)
                        LogManager.InicjalizujLogowanieDoPliku(sender != null ? "Reczny" : "Auto");
                    // New packages and a new XML object are created for each run, so sheets from a
                    // previous run do not carry over.
                    excel = new ExcelPackage();
                    excelKomplety = new ExcelPackage();
                    plikXml = new PlikXml();

                    if (uiSettings.TwZdjecia == true)
                    {
                        try
                        {
                            if (!Directory.Exists(uiSettings.EksportDysk_ZdjeciaFolder))
                                Directory.CreateDirectory(uiSettings.EksportDysk_ZdjeciaFolder);
                        }
                        catch (Exception ex)
                        {
                            // The rethrown message gets a prefix and is reported by the catch
                            // below; the worker is not started.
                            throw new Exception("Błąd przy tworzeniu folderu: " + ex.Message);
                        }
                    }

                    // A failed licence check does not stop the export; it sets demo and shows the
                    // buy label before the worker starts.
                    if (UstawieniaGlobalne.CzyWaznaLicencja(nip) == false)
                    {
                        demo = true;
                        kupLabel.Visibility = System.Windows.Visibility.Visible;
                        if (sender != null)
                            System.Windows.MessageBox.Show($"Nie udało się pobrać danych licencji. Być może w trakcie działania programu licencja właśnie wygasła lub nastąpił problem z połączeniem internetowym / serwerem licencji.\n\nProgram przechodzi w tryb demo. Jeżeli posiadasz aktywną licencję, uruchom program ponownie i sprawdź status licencji.", "Błąd pobrania licencji", MessageBoxButton.OK, MessageBoxImage.Stop);
                        else
                            DodajLog(new WiadomoscLoga("Błąd pobierania licencji. Program przechodzi w tryb demonstracyjny.", ERodzajInfo.Blad));
                    }
                    else
                    {
                        demo = false;
                        kupLabel.Visibility = System.Windows.Visibility.Hidden;
                    }

                    // With timer1 disabled, no timer tick occurs while this run is being started.
                    timer1.Enabled = false;
                    backgroundWorker1.RunWorkerAsync();
                    ZmienStanUI(false);
                }
            }
            catch (Exception ex)
            {
                // Errors go to a dialog for a manual click and to the log for an automatic run.
                // The file log is then closed, since no export follows an error.
                if (sender != null)
                    System.Windows.MessageBox.Show(ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Error);
                else
                    DodajLog(new WiadomoscLoga("Błąd: " + ex.Message, ERodzajInfo.Blad));

                if(IsBatchMode == false)
                    LogManager.ZakonczLogowanieDoPliku();
            }
        }
    }
}
