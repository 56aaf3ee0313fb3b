/*
 * Startup code for the main window that checks the run mode, fills lookup lists, restores saved
 * interface settings and can run one export unattended. When the window first renders, demo mode
 * shows a notice; otherwise the stored NIP must pass a check or the process exits. Warehouses,
 * features, groups, price lists and custom-field captions are then loaded, each in its own try
 * block, and UI_WczytajUstawienia reads the XML settings file and hands it to
 * AktualizujUIZUstawien. That method matches saved names and ids against the loaded lists, so the
 * lists must be filled first. With a batch profile name, the export runs through the button
 * handler and a one-shot completion handler emails a report and shuts the application down.
 */
using InsERT.Moria.ModelDanych;
using InsERT.Moria.PolaWlasne;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;

#nullable disable
namespace Nexo_Import_Towarow_XLS
{
  public partial class MainWindow : System.Windows.Window
  {
    /// <summary>
    /// Runs once the window content has rendered. The order of steps matters: every lookup list is
    /// filled before the settings are applied, and the batch export starts only after the profile
    /// manager is set up.
    /// </summary>
    private void MainWindow_ContentRendered(object sender, EventArgs e)
    {
      if (this.demo)
      {
        MessageBox.Show("Program działa w wersji demo. \n\nTo znaczy, że można eksportować do 5 towarów. \nJeśli chcesz skorzystać z pełnej funkcjonalności musisz zakupić licencję.", "Wersja demo", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        this.kupLabel.Visibility = Visibility.Visible;
      }
      else
      {
        // Dashes are stripped before the check, so "123-456-78-90" is tested as "1234567890".
        this.nip = this.nip.Replace("-", "");
        if (!this.czyNipPoprawny(this.nip))
        {
          MessageBox.Show("Podany NIP nie odpowiada numerowi NIP wybranego podmiotu w Subiekcie nexo. Sprawdź poprawność numeru NIP. \n\nAby skorzystaj z wersji demonstracyjnej wpisz \"demo\" w pola NIP i Klucz.", "Błąd", MessageBoxButton.OK, MessageBoxImage.Hand);
          // Environment.Exit ends the process at once with code 0, so none of the loading below
          // runs.
          Environment.Exit(0);
        }
      }
      try
      {
        this.PobierzMagazyny();
        // The combo shows each warehouse's Symbol, while its SelectedValue is the warehouse Id.
        this.comboBoxTwMagazyny.ItemsSource = this.magazyny;
        this.comboBoxTwMagazyny.DisplayMemberPath = "Symbol";
        this.comboBoxTwMagazyny.SelectedValuePath = "Id";
      }
      catch (Exception ex)
      {
        MessageBox.Show("Błąd ładowania magazynów:\n\n" + ex.Message);
      }
      try
      {
        this.PobierzCechy();
      }
      catch (Exception ex)
      {
        MessageBox.Show("Błąd ładowania cech:\n\n" + ex.Message);
      }
      try
      {
        this.PobierzGrupy();
      }
      catch (Exception ex)
      {
        MessageBox.Show("Błąd ładowania grup:\n\n" + ex.Message);
      }
      try
      {
        this.PobierzCenniki();
      }
      catch (Exception ex)
      {
        MessageBox.Show("Błąd ładowania cenników:\n\n" + ex.Message);
      }
      try
      {
        // Only the first eight custom fields get a checkbox, in list order. With three fields,
        // checkboxes 1 to 3 are relabelled and 4 to 8 keep their designer captions; a ninth field
        // and beyond is ignored.
        List<IProstePoleWlasne> polaWlasne = this.sfera.PodajObiektTypu<IPolaWlasnePodstawowe>().PobierzProstePolaWlasne<Asortyment>().ToList<IProstePoleWlasne>();
        if (polaWlasne.Count > 0)
          this.checkBoxTwPole1.Content = polaWlasne[0].NazwaPola;
        if (polaWlasne.Count > 1)
          this.checkBoxTwPole2.Content = polaWlasne[1].NazwaPola;
        if (polaWlasne.Count > 2)
          this.checkBoxTwPole3.Content = polaWlasne[2].NazwaPola;
        if (polaWlasne.Count > 3)
          this.checkBoxTwPole4.Content = polaWlasne[3].NazwaPola;
        if (polaWlasne.Count > 4)
          this.checkBoxTwPole5.Content = polaWlasne[4].NazwaPola;
        if (polaWlasne.Count > 5)
          this.checkBoxTwPole6.Content = polaWlasne[5].NazwaPola;
        if (polaWlasne.Count > 6)
          this.checkBoxTwPole7.Content = polaWlasne[6].NazwaPola;
        if (polaWlasne.Count > 7)
          this.checkBoxTwPole8.Content = polaWlasne[7].NazwaPola;
      }
      catch (Exception ex)
      {
        MessageBox.Show("Błąd podczas pobierania pól własnych towarów z Subiekta:\n\n" + ex.Message);
      }
      // Must follow the lookup loads, because applying the settings looks up saved feature and
      // group names, warehouse symbols and price-list ids in those lists.
      this.UI_WczytajUstawienia();
      this.InicjalizujMenadzerProfili();
      // An empty warehouse list in saved settings is taken to mean settings from before the
      // warehouse tab existed, so the user is asked to select them again. A batch run asks
      // nobody: it exports with the warehouses of its profile.
      if (this.uiSettings.TwStany_Magazyny?.Count == 0 && string.IsNullOrEmpty(this._batchProfileName))
      {
        MessageBox.Show("Uwaga!\n\nOd wersji 1.2.0 został zmieniony mechanizm wyboru magazynów, dlatego należy je ponownie wybrać w nowej zakładce \"Magazyny\".", "Wybierz ponownie magazyny", MessageBoxButton.OK, MessageBoxImage.Exclamation);
      }
      // An interactive start ends here; everything below is the unattended batch path.
      if (string.IsNullOrEmpty(this._batchProfileName))
        return;
      try
      {
        this.LoadProfileByName(this._batchProfileName);
        // A missing action defaults to "eksport". The value is trimmed and lower-cased, so "
        // Export " is accepted, and so is an empty string.
        string akcja = (this._batchAction ?? "eksport").Trim().ToLower();
        if (akcja != "eksport" && akcja != "export" && akcja != "")
          throw new Exception("Nieznana akcja wsadowa: '" + this._batchAction + "'. Obsługiwana wartość: 'eksport'.");
        // The variable is declared before it is assigned so the lambda can refer to itself and
        // unsubscribe.
        RunWorkerCompletedEventHandler onBatchComplete = null;
        onBatchComplete = async (s, e_args) =>
        {
          // Unsubscribing first makes the handler run only for this one export.
          this.backgroundWorker1.RunWorkerCompleted -= onBatchComplete;
          try
          {
            // The run counts as failed if the worker threw or the export code set the batch error
            // flag.
            bool bladEksportu = e_args.Error != null || this._batchWystapilBlad;
            SmtpSettings smtp = new SmtpSettingsManager().Load();
            // Mail goes out only when SMTP is enabled and the matching switch is on: errors need
            // WysylajBledy, successes need WysylajPodsumowania. For example, a successful run with
            // only WysylajBledy set sends nothing.
            if (smtp.IsEnabled && (bladEksportu && smtp.WysylajBledy || !bladEksportu && smtp.WysylajPodsumowania))
            {
              string subject = (bladEksportu ? "[BŁĄD] " : "[OK] ") + "Eksporter stanów - raport eksportu wsadowego (profil: " + this._batchProfileName + ")";
              // The reported item count is the size of idsTw when the worker completes.
              string body = bladEksportu ? $"Eksport wsadowy zakończony z błędami. Wyeksportowano pozycji: {this.idsTw.Count}." : $"Eksport wsadowy zakończony pomyślnie. Wyeksportowano pozycji: {this.idsTw.Count}.";
              body += $"\nProfil: {this._batchProfileName}\nData: {DateTime.Now:yyyy-MM-dd HH:mm:ss}";
              if (e_args.Error != null)
                body = body + "\n\nUwaga: wystąpił błąd krytyczny: " + e_args.Error.Message;
              // The current log file is attached, so the log is still open while sending and is
              // closed only afterwards.
              await new EmailSender().SendEmailAsync(smtp, subject, body + "\n\nSzczegóły w załączonym pliku logu.", false, LogManager.SciezkaAktualnegoLogu);
              LogManager.Zaloguj("Wysłano e-mail z podsumowaniem.", false, null);
            }
          }
          catch (Exception ex)
          {
            // A failed send is only logged; the log is still closed and the application still
            // shuts down.
            LogManager.Zaloguj("Nie udało się wysłać e-maila: " + ex.Message, false, ex);
          }
          // Closing after the send lets the sent or failed entry reach the log file.
          LogManager.ZakonczLogowanieDoPliku();
          // Invoke runs Shutdown on the application's dispatcher thread, whichever thread the code
          // after the await resumes on.
          if (System.Windows.Application.Current != null)
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
              System.Windows.Application.Current.Shutdown();
            });
        };
        this.backgroundWorker1.RunWorkerCompleted += onBatchComplete;
        // Starts the export exactly as a click would, passing null sender and arguments.
        this.buttonEksportuj_Click(null, null);
        // If the worker is not busy right after the click, the handler returned without starting
        // it. The completion handler is removed and the error goes to the catch below.
        if (!this.backgroundWorker1.IsBusy)
        {
          this.backgroundWorker1.RunWorkerCompleted -= onBatchComplete;
          throw new Exception("Eksport nie został uruchomiony. Sprawdź konfigurację profilu (miejsca docelowe eksportu, nazwy plików).");
        }
      }
      catch (Exception ex)
      {
        // In batch mode there is nobody to read a dialog, so the failure is only logged.
        LogManager.Zaloguj("Błąd krytyczny przy starcie z profilu wsadowego '" + this._batchProfileName + "': " + ex.Message, false, null);
        // The exit flag is set before shutting down with code -1, and the process's exit code
        // (which MainWindow_Closing passes to Environment.Exit) is set to -1, so a batch
        // failure reports a non-zero exit code to whatever started the program.
        this._isExiting = true;
        Environment.ExitCode = -1;
        System.Windows.Application.Current.Shutdown(-1);
      }
    }

    /// <summary>
    /// UI_Ladowanie stays true while the controls are being set from the saved settings. It is
    /// cleared afterwards even if loading failed, because the outer catch shows a message and does
    /// not rethrow.
    /// </summary>
    private void UI_WczytajUstawienia()
    {
      this.UI_Ladowanie = true;
      try
      {
        try
        {
          if (!Directory.Exists(UstawieniaGlobalne.FolderUstawienUI))
            Directory.CreateDirectory(UstawieniaGlobalne.FolderUstawienUI);
          // On first run the current uiSettings object is written out as the file. This way the
          // FileMode.Open below finds a file.
          if (!System.IO.File.Exists(UstawieniaGlobalne.SciezkaUstawienUI))
          {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof (UstawieniaUI));
            using (FileStream fileStream = new FileStream(UstawieniaGlobalne.SciezkaUstawienUI, FileMode.Create))
              xmlSerializer.Serialize(fileStream, this.uiSettings);
          }
        }
        catch (Exception ex)
        {
          // Rewrapped so the creation error reaches the outer catch with its own prefix.
          throw new Exception("Błąd podczas tworzenia pliku ustawień interfejsu: " + ex.Message);
        }
        if (Directory.Exists(UstawieniaGlobalne.FolderUstawienUI))
        {
          XmlSerializer xmlSerializer = new XmlSerializer(typeof (UstawieniaUI));
          using (FileStream fileStream = new FileStream(UstawieniaGlobalne.SciezkaUstawienUI, FileMode.Open))
          {
            // The whole uiSettings object is replaced by the deserialized one before the controls
            // are refreshed.
            this.uiSettings = (UstawieniaUI) xmlSerializer.Deserialize(fileStream);
            this.AktualizujUIZUstawien();
          }
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show("Błąd podczas wczytywania schematów:\n\n" + ex.Message, "Błąd wczytywania schematów", MessageBoxButton.OK, MessageBoxImage.Hand);
      }
      this.UI_Ladowanie = false;
      // The timer handler is called by hand after the loading flag is cleared, so the timer
      // follows the restored checkbox. A null IsChecked counts as unchecked.
      if (this.checkBoxTimer.IsChecked.GetValueOrDefault())
        this.checkBoxTimer_Checked(null, null);
      else
        this.checkBoxTimer_Unchecked(null, null);
    }

    public void AktualizujUIZUstawien()
    {
      try
      {
        this.checkBoxTimer.IsChecked = this.uiSettings.UruchamiajEksportAutomatycznie;
        this.numericUpDownAutoImport.Text = this.uiSettings.UruchamiajEksportAutomatycznie_Minuty.ToString();
        this.checkBoxNieNadpisuj.IsChecked = this.uiSettings.NieNadpisujPlikow;
        this.checkBoxNieEksportujZerowych.IsChecked = this.uiSettings.NieEksportujZerowych;
        this.checkBoxPracujWTlePoWylaczeniu.IsChecked = this.uiSettings.PracujWTlePoWylaczeniu;
        this.radioButtonExpWszystkie.IsChecked = this.uiSettings.ExpWszystkie;
        this.radioButtonExpDoSklepu.IsChecked = this.uiSettings.ExpDoSklepu;
        this.radioButtonExpDoSerwisuAukcyjnego.IsChecked = this.uiSettings.ExpDoSerwisuAukcyjnego;
        this.radioButtonExpDoMobilnej.IsChecked = this.uiSettings.ExpDoMobilnej;
        this.radioButtonExpCecha.IsChecked = this.uiSettings.ExpCecha;
        // The saved feature name is matched case-insensitively through ToLower. An unknown name
        // selects the first item, and a null name leaves the selection untouched.
        if (this.uiSettings?.ExpCechaNazwa != null)
        {
          CechaAsortymentu cechaAsortymentu = this.cechy.FirstOrDefault(x => x.Nazwa.ToLower() == this.uiSettings?.ExpCechaNazwa?.ToLower());
          if (cechaAsortymentu != null)
            this.comboBoxCechyTw.SelectedItem = cechaAsortymentu;
          else
            this.comboBoxCechyTw.SelectedIndex = 0;
        }
        this.radioButtonExpGrupa.IsChecked = this.uiSettings.ExpGrupa;
        if (this.uiSettings?.ExpGrupaNazwa != null)
        {
          GrupaAsortymentu grupaAsortymentu = this.grupy.FirstOrDefault(x => x.Nazwa.ToLower() == this.uiSettings?.ExpGrupaNazwa?.ToLower());
          if (grupaAsortymentu != null)
            this.comboBoxGrupyTw.SelectedItem = grupaAsortymentu;
          else
            this.comboBoxGrupyTw.SelectedIndex = 0;
        }
        this.checkBoxTwSymbol.IsChecked = this.uiSettings.TwSymbol;
        this.checkBoxTwNazwa.IsChecked = this.uiSettings.TwNazwa;
        this.checkBoxTwOpis.IsChecked = this.uiSettings.TwOpis;
        this.checkBoxTwCharakterystyka.IsChecked = this.uiSettings.TwCharakterystyka;
        this.checkBoxTwGrupa.IsChecked = this.uiSettings.TwGrupa;
        this.checkBoxTwUwagi.IsChecked = this.uiSettings.TwUwagi;
        this.checkBoxTwSymbolUDostawcy.IsChecked = this.uiSettings.TwSymbolUDostawcy;
        this.checkBoxTwSymbolUProducenta.IsChecked = this.uiSettings.TwSymbolUProducenta;
        this.checkBoxTwDostawcaSymbol.IsChecked = this.uiSettings.TwDostawca;
        this.checkBoxTwDostawcaNazwa.IsChecked = this.uiSettings?.TwDostawcaNazwa;
        this.checkBoxTwProducentSymbol.IsChecked = this.uiSettings.TwProducent;
        this.checkBoxTwProducentNazwa.IsChecked = this.uiSettings?.TwProducentNazwa;
        this.checkBoxMagazynyPomniejszajORezerwacje.IsChecked = this.uiSettings.TwStany_PomniejszajORezerwacje;
        this.checkBoxMagazynyTylkoInfoDostepnyNiedostepny.IsChecked = this.uiSettings.TwStany_TylkoInfo;
        // The selection list is rebuilt from all loaded warehouses, each starting unselected. Each
        // saved symbol then marks the first warehouse with the same Symbol, compared
        // case-sensitively; symbols no longer present are skipped.
        this.wybraneMagazyny = this.magazyny.Select(x => new WybranyMagazyn()
        {
          Magazyn = x
        }).ToList();
        foreach (string wybrany in this.uiSettings.TwStany_Magazyny)
        {
          WybranyMagazyn wybranyMagazyn = this.wybraneMagazyny.FirstOrDefault(x => x.Magazyn.Symbol == wybrany);
          if (wybranyMagazyn != null)
            wybranyMagazyn.Wybrany = true;
        }
        // ItemsSource is cleared before Items.Clear because WPF throws InvalidOperationException
        // when Items is modified while ItemsSource is set.
        this.dgvMagazyny.AutoGenerateColumns = false;
        this.dgvMagazyny.ItemsSource = null;
        this.dgvMagazyny.Items.Clear();
        this.dgvMagazyny.ItemsSource = this.wybraneMagazyny;
        this.checkBoxTwJm.IsChecked = this.uiSettings.TwJm;
        this.checkBoxTwStawkaVAT.IsChecked = this.uiSettings.TwStawkaVAT;
        this.checkBoxTwKodKreskowy.IsChecked = this.uiSettings.TwKodKreskowy;
        this.checkBoxTwMasa.IsChecked = this.uiSettings.TwMasa;
        this.checkBoxTwObjetosc.IsChecked = this.uiSettings.TwObjetosc;
        this.checkBoxTwCenaEwidencyjna.IsChecked = this.uiSettings.TwCenaKartotekowa;
        this.checkBoxTwCena1.IsChecked = this.uiSettings.TwCena1;
        // The saved price list is selected only if its Id still exists; otherwise the first entry
        // is used. The combo is enabled only while its checkbox is on.
        if (this.cenniki.Any(x => x.Id == this.uiSettings.TwCena1_Id))
          this.comboBoxTwCena1.SelectedValue = this.uiSettings.TwCena1_Id;
        else
          this.comboBoxTwCena1.SelectedIndex = 0;
        this.comboBoxTwCena1.IsEnabled = this.uiSettings.TwCena1;
        this.checkBoxTwCena2.IsChecked = this.uiSettings.TwCena2;
        if (this.cenniki.Any(x => x.Id == this.uiSettings.TwCena2_Id))
          this.comboBoxTwCena2.SelectedValue = this.uiSettings.TwCena2_Id;
        else
          this.comboBoxTwCena2.SelectedIndex = 0;
        this.comboBoxTwCena2.IsEnabled = this.uiSettings.TwCena2;
        this.checkBoxTwCenyBrutto.IsChecked = this.uiSettings?.TwCenyBrutto;
        this.checkBoxTwPole1.IsChecked = this.uiSettings.TwPole1;
        this.checkBoxTwPole2.IsChecked = this.uiSettings.TwPole2;
        this.checkBoxTwPole3.IsChecked = this.uiSettings.TwPole3;
        this.checkBoxTwPole4.IsChecked = this.uiSettings.TwPole4;
        this.checkBoxTwPole5.IsChecked = this.uiSettings.TwPole5;
        this.checkBoxTwPole6.IsChecked = this.uiSettings.TwPole6;
        this.checkBoxTwPole7.IsChecked = this.uiSettings.TwPole7;
        this.checkBoxTwPole8.IsChecked = this.uiSettings.TwPole8;
        this.checkBoxEksportujNaDysk.IsChecked = this.uiSettings.EksportDysk;
        this.textBoxFolderDysk.Text = this.uiSettings.EksportDysk_Folder;
        this.textBoxNazwaPlikuDysk.Text = this.uiSettings.EksportDysk_NazwaPliku;
        this.checkBoxDyskFormatExcel.IsChecked = this.uiSettings.EksportDysk_Excel;
        this.checkBoxDyskFormatCsv.IsChecked = this.uiSettings.EksportDysk_Csv;
        this.checkBoxDyskFormatXml.IsChecked = this.uiSettings.EksportDysk_Xml;
        this.ZmienStanDysk(this.uiSettings.EksportDysk);
        this.checkBoxEksportujNaFTP.IsChecked = this.uiSettings.EksportFTP;
        this.textBoxFTP_Serwer.Text = this.uiSettings.EksportFTP_Serwer;
        this.textBoxFTP_Uzytkownik.Text = this.uiSettings.EksportFTP_Uzytkownik;
        // The FTP password is restored into a PasswordBox through its Password property.
        this.textBoxFTP_Haslo.Password = this.uiSettings.EksportFTP_Haslo;
        this.textBoxFTP_Plik.Text = this.uiSettings.EksportFTP_NazwaPliku;
        this.checkBoxFTP_SSL.IsChecked = this.uiSettings.EksportFTP_SSL;
        this.checkBoxFtpFormatExcel.IsChecked = this.uiSettings.EksportFTP_Excel;
        this.checkBoxFtpFormatCsv.IsChecked = this.uiSettings.EksportFTP_Csv;
        this.checkBoxFtpFormatXml.IsChecked = this.uiSettings.EksportFTP_Xml;
        this.ZmienStanFTP(this.uiSettings.EksportFTP);
      }
      catch (Exception ex)
      {
        // Controls assigned before the failing step keep their new values, and later ones keep
        // their old ones.
        MessageBox.Show("Błąd podczas aktualizowania interfejsu (AktualizujUIZUstawien):\n\n" + ex.Message, "Błąd", MessageBoxButton.OK, MessageBoxImage.Hand);
      }
    }
  }
}
