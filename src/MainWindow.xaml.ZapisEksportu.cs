/*
 * Finishes a background export run and writes its results. Progress and log messages from the
 * worker go to the progress bar and log list. On completion, the prepared workbook `excel` and the
 * object `plikXml` are written, based on `uiSettings` flags, as XLSX, CSV and XML files on a local
 * disk and/or uploaded to an FTP server. Each FTP upload reuses a file already written locally in
 * the same run, and otherwise writes a temporary copy first. The CSV row range comes from the
 * shared counters `kolumnaRow` and `globalWiersz`. `excel` is disposed at the end of each
 * completion, so a later run needs a new workbook before it writes. The remaining helpers pick
 * which item ids to export, resolve feature, group, price list and custom field names, and compute
 * warehouse stock.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.IO;
using OfficeOpenXml;
using InsERT.Moria.Sfera;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Asortymenty;
using System.Linq;
using System.Xml.Serialization;
using System.Text;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using InsERT.Moria.PolaWlasne;

namespace Nexo_Import_Towarow_XLS
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// BackgroundWorker raises this on the thread that created it, so the UI controls can be
        /// touched here directly.
        /// </summary>
        private void backgroundWorker1_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

            // Percentages outside 0..100 leave the bar unchanged, so a report with -1 can carry
            // only a log message.
            if (e.ProgressPercentage > -1 && e.ProgressPercentage <= 100)
                this.progressBar1.Value = e.ProgressPercentage;

            if (e.UserState != null)
            {
                // A UserState that is not a WiadomoscLoga is ignored, and so is a message with
                // empty text.
                WiadomoscLoga _log = e.UserState as WiadomoscLoga;
                if (_log != null)
                    if (!String.IsNullOrEmpty(_log.Wiadomosc))
                        DodajLog(_log);
            }
        }

        /// <summary>
        /// Runs once after the worker ends. It re-enables the UI first, then exports only when the
        /// run was not stopped and at least one item id was collected in `idsTw`. Disposal and
        /// timer handling below run on every path.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            ZmienStanUI(true);

            if (Zatrzymano)
            {
                DodajLog(new WiadomoscLoga("Operację zatrzymano", ERodzajInfo.Ostrzezenie));
            }
            else
            {
                if (idsTw.Count > 0)
                {
                    // With NieNadpisujPlikow set, each name gets a 14-digit UTC timestamp (year,
                    // month, day, hour, minute, second) plus "_", so repeated runs create new
                    // files. Without it, the prefix is empty and the same names are overwritten.
                    // The prefix is also applied to remote FTP names but not to FTP temp paths.
                    string prefix = uiSettings.NieNadpisujPlikow ? DateTimeOffset.UtcNow.ToString("yyyyMMddHHmmss") + "_" : "";



                    // These flags record which local writes succeeded, so the FTP section can
                    // upload those files instead of generating them again.
                    bool zapisanoXlsx = false;
                    bool zapisanoCsv = false;
                    bool zapisanoXml = false;
                    // The folder and name are joined with a backslash, e.g. folder C:\Eksport and
                    // name towary with no prefix give C:\Eksport\towary.xlsx.
                    string plikXlsxLokalny = uiSettings.EksportDysk_Folder + "\\" + prefix + uiSettings.EksportDysk_NazwaPliku + ".xlsx";
                    string plikCsvLokalny = uiSettings.EksportDysk_Folder + "\\" + prefix + uiSettings.EksportDysk_NazwaPliku + ".csv";
                    string plikXmlLokalny = uiSettings.EksportDysk_Folder + "\\" + prefix + uiSettings.EksportDysk_NazwaPliku + ".xml";

                    //zapis wynikow na dysku lokalnym
                    if (uiSettings.EksportDysk)
                    {
                        // Each format has its own try block, so a failure in one format is logged
                        // and the others are still attempted.
                        if (uiSettings.EksportDysk_Excel)
                        {
                            try
                            {
                                DodajLog(new WiadomoscLoga("Rozpoczęto zapisywanie pliku Excel na dysku", ERodzajInfo.Sukces));
                                // CreateDirectory also creates any missing parent folders of the
                                // target path.
                                if (!Directory.Exists(Path.GetDirectoryName(plikXlsxLokalny)))
                                {
                                    Directory.CreateDirectory(Path.GetDirectoryName(plikXlsxLokalny));
                                }

                                excel.SaveAs(new FileInfo(plikXlsxLokalny));
                                zapisanoXlsx = true;
                                DodajLog(new WiadomoscLoga("Zapisano plik Excel na dysku", ERodzajInfo.Sukces));
                            }
                            catch (Exception ex1)
                            {

                                // The logged text joins the outer and inner exception messages,
                                // separated by ". ". The balloon below shows only the outer
                                // message.
                                string err = ex1.Message;
                                if (ex1.InnerException != null)
                                {
                                    err += ". " + ex1.InnerException.Message;
                                }

                                DodajLog(new WiadomoscLoga("Błąd podczas zapisywania pliku Excel na dysku: " + err, ERodzajInfo.Blad));
                                _notifyIcon?.ShowBalloonTip(3000, "Wystąpił błąd eksportu pliku Excel na dysk", ex1.Message, ToolTipIcon.Error);
                                // The hint is chosen by matching the localized exception text, so
                                // it appears only when the access-denied message is worded in that
                                // language.
                                if (err.Contains("Odmowa dostępu do ścieżki"))
                                {
                                    DodajLog(new WiadomoscLoga("Program nie ma uprawnień do tego katalogu. Wybierz inny lub uruchom program z uprawnieniami administratora.", ERodzajInfo.Ostrzezenie));
                                }
                            }
                        }

                        if (uiSettings.EksportDysk_Csv)
                        {
                            try
                            {
                                DodajLog(new WiadomoscLoga("Rozpoczęto zapisywanie pliku CSV na dysku", ERodzajInfo.Sukces));
                                if (!Directory.Exists(Path.GetDirectoryName(plikCsvLokalny)))
                                {
                                    Directory.CreateDirectory(Path.GetDirectoryName(plikCsvLokalny));
                                }

                                // Passing false overwrites any existing file. StreamWriter with
                                // Encoding.UTF8 writes a byte order mark at the start of the file.
                                using (var csvWriter = new System.IO.StreamWriter(plikCsvLokalny, false, Encoding.UTF8))
                                {
                                    // Only the first worksheet is read. The column count comes
                                    // from `kolumnaRow` and the row range from `globalWiersz`.
                                    var worksheet = excel.Workbook.Worksheets[0];

                                    // Nagłówki
                                    string csvLine = "";
                                    // Header row: worksheet cells are 1-based, so column index col
                                    // maps to cell col + 1; every value is wrapped in quotes, with a
                                    // quote inside it doubled, and joined with semicolons, e.g. three
                                    // columns give "A";"B";"C".
                                    for (int col = 0; col < kolumnaRow; col++)
                                    {
                                        // An empty cell gives a null value through ?., and string
                                        // concatenation turns that null into nothing, so the field
                                        // is written as "".
                                        csvLine += "\"" + worksheet.Cells[1, col + 1].Value?.ToString().Replace("\"", "\"\"") + "\"";
                                        if (col < kolumnaRow - 1) csvLine += ";";
                                    }
                                    csvWriter.WriteLine(csvLine);

                                    // Dane
                                    for (int wiersz = 0; wiersz < globalWiersz - 2; wiersz++)
                                    {
                                        csvLine = "";
                                        for (int col = 0; col < kolumnaRow; col++)
                                        {
                                            // Data starts at sheet row 2, below the header. The
                                            // loop runs `globalWiersz - 2` times, e.g.
                                            // `globalWiersz` = 5 writes sheet rows 2, 3 and 4, so
                                            // `globalWiersz` acts as the first unused row. With a
                                            // value of 2 or less, only the header line is written.
                                            csvLine += "\"" + worksheet.Cells[wiersz + 2, col + 1].Value?.ToString().Replace("\"", "\"\"") + "\"";
                                            if (col < kolumnaRow - 1) csvLine += ";";
                                        }
                                        csvWriter.WriteLine(csvLine);
                                    }
                                    csvWriter.Flush();
                                }
                                // The flag is set only after the using block has closed the file,
                                // so a reused CSV is complete.
                                zapisanoCsv = true;
                                DodajLog(new WiadomoscLoga("Zapisano plik CSV na dysku", ERodzajInfo.Sukces));
                            }
                            catch (Exception ex1)
                            {

                                string err = ex1.Message;
                                if (ex1.InnerException != null)
                                {
                                    err += ". " + ex1.InnerException.Message;
                                }

                                DodajLog(new WiadomoscLoga("Błąd podczas zapisywania pliku CSV na dysku: " + err, ERodzajInfo.Blad));
                                _notifyIcon?.ShowBalloonTip(3000, "Wystąpił błąd eksportu pliku CSV na dysk", ex1.Message, ToolTipIcon.Error);
                            }
                        }

                        if (uiSettings.EksportDysk_Xml)
                        {

                            try
                            {
                                DodajLog(new WiadomoscLoga("Rozpoczęto zapisywanie pliku XML na dysku", ERodzajInfo.Sukces));
                                if (!Directory.Exists(Path.GetDirectoryName(plikXmlLokalny)))
                                {
                                    Directory.CreateDirectory(Path.GetDirectoryName(plikXmlLokalny));
                                }
                                // The serializer writes the public members of the PlikXml instance
                                // `plikXml` that was filled during the run.
                                XmlSerializer serializer = new XmlSerializer(typeof(PlikXml));

                                // FileMode.Create truncates an existing file of the same name.
                                using (var plik = new FileStream(plikXmlLokalny, FileMode.Create))
                                {
                                    serializer.Serialize(plik, plikXml);
                                }
                                zapisanoXml = true;
                                DodajLog(new WiadomoscLoga("Zapisano plik XML na dysku", ERodzajInfo.Sukces));
                            }
                            catch (Exception ex1)
                            {

                                string err = ex1.Message;
                                if (ex1.InnerException != null)
                                {
                                    err += ". " + ex1.InnerException.Message;
                                }
                                DodajLog(new WiadomoscLoga("Błąd podczas zapisywania pliku XML na dysku: " + err, ERodzajInfo.Blad));
                                _notifyIcon?.ShowBalloonTip(3000, "Wystąpił błąd eksportu pliku XML na dysk", ex1.Message, ToolTipIcon.Error);

                            }
                        }
                    }

                    //wysyłanie plików na ftp
                    if (uiSettings.EksportFTP)
                    {
                        if (uiSettings.EksportFTP_Excel)
                        {
                            try
                            {
                                // A new PolaczenieFTP with the same settings is created for each
                                // format and stored in the shared field `polaczenieFTP`, replacing
                                // the previous instance.
                                polaczenieFTP = new PolaczenieFTP(
                                  uiSettings.EksportFTP_Serwer,
                                  uiSettings.EksportFTP_Uzytkownik,
                                  uiSettings.EksportFTP_Haslo,
                                  uiSettings.EksportFTP_SSL);

                                DodajLog(new WiadomoscLoga("Rozpoczęto wysyłanie pliku Excel na serwer FTP", ERodzajInfo.Sukces));
                                // The temp directory is created when missing before anything is
                                // written into it.
                                if (!Directory.Exists(polaczenieFTP.PobierzKatalogTemp()))
                                {
                                    Directory.CreateDirectory(polaczenieFTP.PobierzKatalogTemp());
                                }
                                // No separator is inserted between the temp directory string and
                                // the file name. The temp name uses the FTP file name without the
                                // timestamp prefix.
                                string tempFilePath = polaczenieFTP.PobierzKatalogTemp() + uiSettings.EksportFTP_NazwaPliku + ".xlsx";

                                // Używaj pliku lokalnego, jeśli był już wygenerowany, w przeciwnym razie zapisz do temp
                                if (zapisanoXlsx)
                                {
                                    // The local file was named from EksportDysk_NazwaPliku plus
                                    // the prefix, but it is uploaded under the FTP name given
                                    // below.
                                    tempFilePath = plikXlsxLokalny;
                                }
                                else
                                {
                                    excel.SaveAs(new FileInfo(tempFilePath));
                                }

                                // A failed connection check is turned into an exception, so it is
                                // reported through the same catch block as other upload errors.
                                if (polaczenieFTP.SprawdzPolaczenie())
                                {
                                    // The remote name carries the same prefix as the local files,
                                    // e.g. the prefix followed by the FTP name and ".xlsx".
                                    polaczenieFTP.WyslijPlik(tempFilePath, prefix + uiSettings.EksportFTP_NazwaPliku + ".xlsx");
                                    DodajLog(new WiadomoscLoga("Zapisano plik Excel na serwerze FTP", ERodzajInfo.Sukces));
                                    polaczenieFTP.WyczyscTemp();
                                }
                                else
                                {
                                    throw new Exception("Nie udało się ustanowić połączenia z serwerem FTP");
                                }
                            }
                            catch (Exception ex1)
                            {
                                // Unlike the CSV branch, only the outer exception message is
                                // logged here.
                                DodajLog(new WiadomoscLoga("Błąd podczas wysyłania pliku Excel na serwer FTP: " + ex1.Message, ERodzajInfo.Blad));
                                _notifyIcon?.ShowBalloonTip(3000, "Wystąpił błąd eksportu pliku Excel na serwer FTP", ex1.Message, ToolTipIcon.Error);
                            }
                        }
                        if (uiSettings.EksportFTP_Csv)
                        {
                            try
                            {
                                polaczenieFTP = new PolaczenieFTP(
                                uiSettings.EksportFTP_Serwer,
                                uiSettings.EksportFTP_Uzytkownik,
                                uiSettings.EksportFTP_Haslo,
                                uiSettings.EksportFTP_SSL);
                                DodajLog(new WiadomoscLoga("Rozpoczęto wysyłanie pliku CSV na serwer FTP", ERodzajInfo.Sukces));
                                if (!Directory.Exists(polaczenieFTP.PobierzKatalogTemp()))
                                {
                                    Directory.CreateDirectory(polaczenieFTP.PobierzKatalogTemp());
                                }
                                // The CSV temp copy follows the same naming rule as the Excel one:
                                // temp directory plus FTP name plus ".csv".
                                string tempFilePath = polaczenieFTP.PobierzKatalogTemp() + uiSettings.EksportFTP_NazwaPliku + ".csv";

                                // Używaj pliku lokalnego, jeśli był już wygenerowany
                                if (zapisanoCsv)
                                {
                                    tempFilePath = plikCsvLokalny;
                                }
                                else
                                {
                                    // When no local CSV exists, this writes the same layout as the
                                    // local export: quoted, semicolon-separated, UTF-8 with a
                                    // header row.
                                    using (var csvWriter = new System.IO.StreamWriter(tempFilePath, false, Encoding.UTF8))
                                    {
                                        var worksheet = excel.Workbook.Worksheets[0];
                                        string csvLine = "";
                                        for (int col = 0; col < kolumnaRow; col++)
                                        {
                                            csvLine += "\"" + worksheet.Cells[1, col + 1].Value.ToString().Replace("\"", "\"\"") + "\"";
                                            if (col < kolumnaRow - 1) csvLine += ";";
                                        }
                                        csvWriter.WriteLine(csvLine);

                                        // This uses the same row range as the local CSV, sheet
                                        // rows 2 through `globalWiersz - 1`.
                                        for (int wiersz = 0; wiersz < globalWiersz - 2; wiersz++)
                                        {
                                            csvLine = "";
                                            for (int col = 0; col < kolumnaRow; col++)
                                            {
                                                csvLine += "\"" + worksheet.Cells[wiersz + 2, col + 1].Value?.ToString().Replace("\"", "\"\"") + "\"";
                                                if (col < kolumnaRow - 1) csvLine += ";";
                                            }
                                            csvWriter.WriteLine(csvLine);
                                        }
                                        csvWriter.Flush();
                                    }
                                }

                                if (polaczenieFTP.SprawdzPolaczenie())
                                {
                                    polaczenieFTP.WyslijPlik(tempFilePath, prefix + uiSettings.EksportFTP_NazwaPliku + ".csv");
                                    DodajLog(new WiadomoscLoga("Zapisano plik CSV na serwerze FTP", ERodzajInfo.Sukces));
                                    polaczenieFTP.WyczyscTemp();
                                }
                                else
                                {
                                    throw new Exception("Nie udało się ustanowić połączenia z serwerem FTP");
                                }
                            }
                            catch (Exception ex1)
                            {

                                string err = ex1.Message;
                                if (ex1.InnerException != null)
                                {
                                    err += ". " + ex1.InnerException.Message;
                                }

                                // The CSV upload log includes the inner exception message when one
                                // exists.
                                DodajLog(new WiadomoscLoga("Błąd podczas zapisywania pliku CSV na serwer FTP: " + err, ERodzajInfo.Blad));
                                _notifyIcon?.ShowBalloonTip(3000, "Wystąpił błąd eksportu pliku CSV na serwer FTP", ex1.Message, ToolTipIcon.Error);
                            }
                        }


                        if (uiSettings.EksportFTP_Xml)
                        {
                            try
                            {
                                polaczenieFTP = new PolaczenieFTP(
                                uiSettings.EksportFTP_Serwer,
                                uiSettings.EksportFTP_Uzytkownik,
                                uiSettings.EksportFTP_Haslo,
                                uiSettings.EksportFTP_SSL);
                                DodajLog(new WiadomoscLoga("Rozpoczęto wysyłanie pliku XML na serwer FTP", ERodzajInfo.Sukces));

                                if (!Directory.Exists(polaczenieFTP.PobierzKatalogTemp()))
                                {
                                    Directory.CreateDirectory(polaczenieFTP.PobierzKatalogTemp());
                                }
                                string tempFilePath = polaczenieFTP.PobierzKatalogTemp() + uiSettings.EksportFTP_NazwaPliku + ".xml";

                                // Używaj pliku lokalnego, jeśli był już wygenerowany
                                if (zapisanoXml)
                                {
                                    tempFilePath = plikXmlLokalny;
                                }
                                else
                                {
                                    // When no local XML exists, the same serialization as the
                                    // local export is written to the temp path.
                                    XmlSerializer serializer = new XmlSerializer(typeof(PlikXml));
                                    using (var plik = new FileStream(tempFilePath, FileMode.Create))
                                    {
                                        serializer.Serialize(plik, plikXml);
                                    }
                                }

                                // A connection check failure is thrown and then logged like the
                                // other FTP errors.
                                if (polaczenieFTP.SprawdzPolaczenie())
                                {
                                    polaczenieFTP.WyslijPlik(tempFilePath, prefix + uiSettings.EksportFTP_NazwaPliku + ".xml");
                                    DodajLog(new WiadomoscLoga("Zapisano plik XML na serwerze FTP", ERodzajInfo.Sukces));
                                    polaczenieFTP.WyczyscTemp();
                                }
                                else
                                {
                                    throw new Exception("Nie udało się ustanowić połączenia z serwerem FTP");
                                }
                            }
                            catch (Exception ex1)
                            {
                                DodajLog(new WiadomoscLoga("Błąd podczas wysyłania pliku XML na serwer FTP: " + ex1.Message, ERodzajInfo.Blad));
                                _notifyIcon?.ShowBalloonTip(3000, "Wystąpił błąd eksportu pliku XML na serwer FTP", ex1.Message, ToolTipIcon.Error);
                            }
                        }
                    }


                }
            }
            // Any error from disposing the workbook is swallowed, so logging and the timer restart
            // below still happen.
            try
            {
                excel.Dispose();
            }
            catch (Exception)
            {
            }
            // Zapisz dziennik do pliku tylko w trybie GUI
            if (!IsBatchMode)
                LogManager.ZakonczLogowanieDoPliku();
            // With automatic export enabled, the timer is re-enabled after every completion,
            // including a stopped run.
            if (uiSettings.UruchamiajEksportAutomatycznie)
                timer1.Enabled = true;
        }



        /// <summary>
        /// Writes each message to the file log and appends it to the on-screen list. The list is
        /// touched directly, so calls must come from the UI thread, as the worker event handlers
        /// do. In batch mode, any error message marks the run as failed.
        /// </summary>
        public void DodajLog(WiadomoscLoga log)
        {
            if (IsBatchMode && log.RodzajInfo == ERodzajInfo.Blad)
                _batchWystapilBlad = true;
            LogManager.Zaloguj(log.Wiadomosc);

            // The oldest entry is removed once the count exceeds 10000. With 10001 entries, one is
            // removed and one added, so the list stays at 10001 at most.
            if (this.listBoxLogi.Items.Count > 10000)
            {
                this.listBoxLogi.Items.RemoveAt(0);
            }

            ListBoxItem lbi = new ListBoxItem();
            // Each entry is stamped with the local time in the current culture's format.
            lbi.Content = DateTime.Now.ToString() + ": " + log.Wiadomosc;

            // Error, warning and success messages get colours from UstawieniaGlobalne. Header
            // messages are bold with the default colour, and any other kind keeps the default
            // style.
            switch (log.RodzajInfo)
            {
                case ERodzajInfo.Blad:
                    lbi.Foreground = UstawieniaGlobalne.KolorBledu;
                    break;
                case ERodzajInfo.Ostrzezenie:
                    lbi.Foreground = UstawieniaGlobalne.KolorOstrzezenia;
                    break;
                case ERodzajInfo.Sukces:
                    lbi.Foreground = UstawieniaGlobalne.KolorSukces;
                    break;
                case ERodzajInfo.Naglowek:
                    lbi.FontWeight = FontWeights.Bold;
                    break;

            }

            this.listBoxLogi.Items.Add(lbi);
            // Scrolls to the newly added last entry so the latest message stays visible.
            this.listBoxLogi.ScrollIntoView(this.listBoxLogi.Items[this.listBoxLogi.Items.Count - 1]);
        }


        /// <summary>
        /// Passing false disables the settings groups during a run and relabels the button as the
        /// stop action. Passing true restores both.
        /// </summary>
        private void ZmienStanUI(bool stan)
        {
            this.groupBoxEksportKartoteki.IsEnabled = stan;
            this.groupBoxDaneTowarow.IsEnabled = stan;
            this.groupBoxExpDysk.IsEnabled = stan;
            this.groupBoxExpFtp.IsEnabled = stan;
            this.groupBoxMagazyny.IsEnabled = stan;
            if (!stan)
            {
                this.buttonEksportuj.Content = "Zatrzymaj";
            }
            else
            {
                buttonEksportuj.Content = "EKSPORTUJ";
            }
        }


        /// <summary>
        /// zwraca nazwe pliku ktora nie zawiera niedozwolonych znakow
        /// </summary>
        /// <param name="fileName"> nazwa pliku </param>
        private static string CleanFileName(string fileName)
        {
            // Each character invalid in a Windows file name is replaced by "_", e.g. "a/b:c"
            // becomes "a_b_c".
            return Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(c.ToString(), "_"));

        }

        /// <summary>
        /// Cancels the new window the embedded browser would open and instead starts the text in
        /// the browser's StatusText through the shell.
        /// </summary>
        private void webBrowser_NewWindow(object sender, CancelEventArgs e)
        {
            //otwiera linki w domyślnej przeglądarce
            var brow = sender as System.Windows.Forms.WebBrowser;
            if (brow != null)
            {
                e.Cancel = true;
                Process.Start(brow.StatusText);
            }
        }

        private void checkBoxTimer_Checked(object sender, RoutedEventArgs e)
        {
            // Changes made while UI_Ladowanie is set are ignored, so restoring saved settings does
            // not start the timer.
            if (!UI_Ladowanie)
            {
                // The timer is started only while no export is running or being cancelled.
                // Otherwise the check is recorded without starting the timer.
                if (!backgroundWorker1.IsBusy && !backgroundWorker1.CancellationPending)
                {
                    numericUpDownAutoImport.IsEnabled = false;
                    UI_ZapiszUstawienia();

                    // The interval is taken from the settings just saved, and the elapsed-seconds
                    // counter restarts at zero.
                    Minut_Ustawiono = uiSettings.UruchamiajEksportAutomatycznie_Minuty;
                    timer1.Enabled = true;

                    SekundUplynelo = 0;
                }
            }
        }

        /// <summary>
        /// Unlike checking, this runs whether or not an export is in progress. It unlocks the
        /// minutes field, saves settings, stops the timer and resets the counter.
        /// </summary>
        private void checkBoxTimer_Unchecked(object sender, RoutedEventArgs e)
        {
            if (!UI_Ladowanie)
            {
                numericUpDownAutoImport.IsEnabled = true;

                UI_ZapiszUstawienia();
                timer1.Enabled = false;
                SekundUplynelo = 0;


            }
        }


        /// <summary>
        /// Only the first enabled filter applies, in this order: feature, group, auction service,
        /// online shop, mobile sale, all. The result is ids sorted by Symbol, and an empty list
        /// when no filter is enabled.
        /// </summary>
        private List<int> getTwDoEksportu()
        {
            List<int> wynik = new List<int>();
            if (uiSettings.ExpCecha && !String.IsNullOrWhiteSpace(uiSettings.ExpCechaNazwa))
            {
                // If the feature name is not found, its id is -1 and the result stays empty; the
                // code does not fall through to the next filter.
                int idCechy = PobierzIdCechy(uiSettings.ExpCechaNazwa);
                if (idCechy > 0) wynik = asorManager.Dane.Wszystkie().Where(x => x.Cechy.Any(c => c.Id == idCechy)).OrderBy(x => x.Symbol).Select(x => x.Id).ToList();
            }
            else if (uiSettings.ExpGrupa && !String.IsNullOrWhiteSpace(uiSettings.ExpGrupaNazwa))
            {
                int idGrupy = PobierzIdGrupy(uiSettings.ExpGrupaNazwa);
                // An unknown group name likewise gives an empty list.
                if (idGrupy > 0) wynik = asorManager.Dane.Wszystkie().Where(x => x.Grupa.Id == idGrupy).OrderBy(x => x.Symbol).Select(x => x.Id).ToList();
            }
            else if (uiSettings.ExpDoSerwisuAukcyjnego)
            {
                wynik = asorManager.Dane.Wszystkie().Where(x => x.SerwisAukcyjny == true).OrderBy(x => x.Symbol).Select(x => x.Id).ToList();
            }
            else if (uiSettings.ExpDoSklepu)
            {
                wynik = asorManager.Dane.Wszystkie().Where(x => x.SklepInternetowy == true).OrderBy(x => x.Symbol).Select(x => x.Id).ToList();
            }
            else if (uiSettings.ExpDoMobilnej)
            {
                wynik = asorManager.Dane.Wszystkie().Where(x => x.SprzedazMobilna == true).OrderBy(x => x.Symbol).Select(x => x.Id).ToList();
            }
            else if (uiSettings.ExpWszystkie)
            {
                wynik = asorManager.Dane.Wszystkie().OrderBy(x => x.Symbol).Select(x => x.Id).ToList();
            }
            return wynik;
        }

        /// <summary>
        /// Matches names without regard to letter case by lowercasing both sides, and returns the
        /// first match's Id. It returns -1 when nothing matches or any exception is thrown.
        /// </summary>
        public int PobierzIdCechy(string nazwa)
        {
            try
            {
                var cecha = sfera.PodajObiektTypu<ICechyAsortymentu>().Dane.Wszystkie().Where(x => x.Nazwa.ToLower() == nazwa.ToLower()).FirstOrDefault();
                if (cecha != null) return cecha.Id;
                return -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }
        /// <summary>
        /// Follows the same rules as the feature lookup, but for item groups: case-insensitive name
        /// match, -1 when nothing is found or on error.
        /// </summary>
        public int PobierzIdGrupy(string nazwa)
        {

            try
            {
                var grupa = sfera.PodajObiektTypu<InsERT.Moria.Asortymenty.IGrupyAsortymentu>().Dane.Wszystkie().Where(x => x.Nazwa.ToLower() == nazwa.ToLower()).FirstOrDefault();
                if (grupa != null) return grupa.Id;
                return -1;
            }
            catch (Exception)
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns the Tytul of the price list with this id, or an empty string when no such price
        /// list exists.
        /// </summary>
        private string NazwaCenyWgId(int id)
        {
            var cennik = sfera.PodajObiektTypu<InsERT.Moria.CennikiICeny.ICenniki>().Dane.Wszystkie().Where(x => x.Id == id).FirstOrDefault();
            if (cennik == null) return "";
            return cennik.Tytul;
        }


        /// <summary>
        /// The index is 1-based into the simple custom fields of Asortyment. An index outside the
        /// list gives a generic label, e.g. idx 3 with two fields, or idx 0, gives "Pole 3" or
        /// "Pole 0".
        /// </summary>
        private string NazwaPwWgIdx(int idx)
        {
            var listaPW = sfera.PodajObiektTypu<IPolaWlasnePodstawowe>().PobierzProstePolaWlasne<Asortyment>().ToList();
            if (idx > 0 && listaPW.Count >= idx)
            {
                var pw = listaPW[idx - 1];
                return pw.NazwaPola;
            }
            else
            {
                return "Pole " + idx.ToString();
            }
        }


        /// <summary>
        /// A positive idMag returns the available quantity in that warehouse, or 0 when the item
        /// has no stock record there. Any other value sums this same lookup over each entry in
        /// `magazyny` with a positive Id. For example, warehouses 3 and 7 with 5 units in 3 and no
        /// record in 7 give 5.
        /// </summary>
        private decimal WczytajStanMag(Asortyment tw, int idMag)
        {
            decimal wynik = -1M;
            if (idMag > 0)
            {
                var sm = tw.StanyMagazynowe.Where(x => x.Magazyn.Id == idMag).FirstOrDefault();
                if (sm != null)
                {
                    wynik = sm.IloscDostepna;
                }
                else
                {
                    wynik = 0M;
                }
            }
            else
            {
                List<decimal> magazyny_stany = new List<decimal>();
                for (int i = 0; i < magazyny.Count; i++)
                {
                    // Entries with Id 0 or below are skipped, so they never recurse back into the
                    // summing branch.
                    if (magazyny[i].Id > 0)
                    {
                        magazyny_stany.Add(WczytajStanMag(tw, magazyny[i].Id));
                    }
                }
                return magazyny_stany.Sum();
            }
            return wynik;
        }

    }
}
