/*
 * Runs on the background worker thread to export inventory items into a worksheet and a list of
 * Produkt objects. It first gets the item ids and writes one header row. It then loads each item
 * and fills one sheet row and one Produkt, which it adds to plikXml.Lista. Which columns appear,
 * and their order, come from the uiSettings flags, and the header pass and the data pass test
 * those flags in the same order. Row and column positions live in the fields globalWiersz and
 * kolumnaRow, and log lines and progress go out through ReportProgress. The method only fills the
 * worksheet and the list and writes no file.
 */
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Moria.Asortymenty;
using Microsoft.Win32;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Net.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml.Serialization;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Logika interakcji dla klasy MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
		/// <summary>
		/// Entry point of the worker. It reads nothing from e and sets no Result; its outcome is
		/// the filled worksheet, plikXml.Lista and the log messages. Cancellation is checked only
		/// between products, so a product already in progress is finished before the loop stops.
		/// The excel and plikXml fields must already exist, because both are used without a null
		/// check.
		/// </summary>
		private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
		{
			Zatrzymano = false;
			// idsTw starts as an empty list. If getTwDoEksportu throws, the count logged below is
			// then 0 and the export body is skipped.
			idsTw = new List<int>();
			// Percentage 0 is used only to carry a WiadomoscLoga to the ProgressChanged handler as
			// UserState. It is not a progress value.
			backgroundWorker1.ReportProgress(0, new WiadomoscLoga("=== Rozpoczeto ===", ERodzajInfo.Naglowek));
			try
			{
				idsTw = getTwDoEksportu();
			}
			catch (Exception ex)
			{
				// A failure to fetch the ids is logged and not rethrown, so the worker finishes
				// normally with nothing exported.
				backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas pobierania towarów: " + ex.Message, ERodzajInfo.Blad));
			}
			// This line is logged as a success even after a failed fetch, in which case it reports
			// 0.
			backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Ilość kartotek do eksportu: " + idsTw.Count, ERodzajInfo.Sukces));
			if (idsTw != null && idsTw.Count > 0)
			{
				// The sheet is added to the package held in the excel field. Only this sheet is
				// written by the method.
				ExcelWorksheet excelWorksheet = this.excel.Workbook.Worksheets.Add("Arkusz 1");
				excelWorksheet.Name = "Arkusz 1";
				// Row 1 holds the headers. After the header pass, globalWiersz points at row 2,
				// the first product row.
				globalWiersz = 1;
				// Header columns are numbered from 1 in a fixed order. The data pass below tests
				// the same flags in the same order, using its own counter kolumnaRow, and that is
				// what keeps each value under its header. Adding, removing or reordering a column
				// means changing both passes.
				int kolumnaNaglowka = 1;
				if (uiSettings.TwSymbol)
				{
					// Plain fields pass null as the header text. Only the price and custom-field
					// headers below work out a default text here.
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], null, uiSettings.TwSymbol_Ustawienia);
				}
				if (uiSettings.TwNazwa)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], null, uiSettings.TwNazwa_Ustawienia);
				}
				if (uiSettings.TwOpis)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], null, uiSettings.TwOpis_Ustawienia);
				}
				if (uiSettings.TwCharakterystyka)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], null, uiSettings.TwCharakterystyka_Ustawienia);
				}
				if (uiSettings.TwGrupa)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], null, uiSettings.TwGrupa_Ustawienia);
				}
				if (uiSettings.TwUwagi)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], null, uiSettings.TwUwagi_Ustawienia);
				}
				if (uiSettings.TwSymbolUDostawcy)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], null, uiSettings.TwSymbolUDostawcy_Ustawienia);
				}
				if (uiSettings.TwDostawca)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], null, uiSettings.TwDostawca_Ustawienia);
				}
				if (uiSettings.TwDostawcaNazwa)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], null, uiSettings.TwDostawcaNazwa_Ustawienia);
				}
				if (uiSettings.TwSymbolUProducenta)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], null, uiSettings.TwSymbolUProducenta_Ustawienia);
				}
				if (uiSettings.TwProducent)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], null, uiSettings.TwProducent_Ustawienia);
				}
				if (uiSettings.TwProducentNazwa)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], null, uiSettings.TwProducentNazwa_Ustawienia);
				}
				if (uiSettings.TwJm)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], null, uiSettings.TwJm_Ustawienia);
				}
				if (uiSettings.TwStawkaVAT)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], null, uiSettings.TwStawkaVAT_Ustawienia);
				}
				if (uiSettings.TwKodKreskowy)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], null, uiSettings.TwKodKreskowy_Ustawienia);
				}
				if (uiSettings.TwMasa)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], null, uiSettings.TwMasa_Ustawienia);
				}
				if (uiSettings.TwObjetosc)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], null, uiSettings.TwObjetosc_Ustawienia);
				}
				if (uiSettings.TwCenaKartotekowa)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], null, uiSettings.TwCenaKartotekowa_Ustawienia);
				}
				if (uiSettings.TwCena1)
				{
					// A blank Naglowek in the settings falls back to the name of the price list
					// with TwCena1_Id plus " netto". Otherwise Naglowek is used as it is. Example:
					// Naglowek "Hurt" gives "Hurt", and "Hurt brutto" for the gross column. A
					// blank Naglowek with a list named "Detal" gives "Detal netto" and "Detal
					// brutto".
					string naglowekNetto = string.IsNullOrWhiteSpace(uiSettings.TwCena1_Ustawienia?.Naglowek) ? (NazwaCenyWgId(uiSettings.TwCena1_Id) + " netto") : uiSettings.TwCena1_Ustawienia.Naglowek;
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], naglowekNetto, uiSettings.TwCena1_Ustawienia);
					// The gross column follows the net column only when TwCenyBrutto is on. This
					// one switch covers both price slots, and the data pass and its catch blocks
					// use it the same way.
					if (uiSettings.TwCenyBrutto)
					{
						string naglowekBrutto = string.IsNullOrWhiteSpace(uiSettings.TwCena1_Ustawienia?.Naglowek) ? (NazwaCenyWgId(uiSettings.TwCena1_Id) + " brutto") : (uiSettings.TwCena1_Ustawienia.Naglowek + " brutto");
						ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], naglowekBrutto, uiSettings.TwCena1_Ustawienia);
					}
				}
				if (uiSettings.TwCena2)
				{
					// Same header rules as price 1, applied to TwCena2_Id and its settings.
					string naglowekNetto = string.IsNullOrWhiteSpace(uiSettings.TwCena2_Ustawienia?.Naglowek) ? (NazwaCenyWgId(uiSettings.TwCena2_Id) + " netto") : uiSettings.TwCena2_Ustawienia.Naglowek;
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], naglowekNetto, uiSettings.TwCena2_Ustawienia);
					if (uiSettings.TwCenyBrutto)
					{
						string naglowekBrutto = string.IsNullOrWhiteSpace(uiSettings.TwCena2_Ustawienia?.Naglowek) ? (NazwaCenyWgId(uiSettings.TwCena2_Id) + " brutto") : (uiSettings.TwCena2_Ustawienia.Naglowek + " brutto");
						ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], naglowekBrutto, uiSettings.TwCena2_Ustawienia);
					}
				}
				if (uiSettings.TwPole1)
				{
					// A custom field with no header text falls back to NazwaPwWgIdx with that
					// field's number, from 1 to 8.
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], string.IsNullOrWhiteSpace(uiSettings.TwPole1_Ustawienia?.Naglowek) ? NazwaPwWgIdx(1) : uiSettings.TwPole1_Ustawienia.Naglowek, uiSettings.TwPole1_Ustawienia);
				}
				if (uiSettings.TwPole2)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], string.IsNullOrWhiteSpace(uiSettings.TwPole2_Ustawienia?.Naglowek) ? NazwaPwWgIdx(2) : uiSettings.TwPole2_Ustawienia.Naglowek, uiSettings.TwPole2_Ustawienia);
				}
				if (uiSettings.TwPole3)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], string.IsNullOrWhiteSpace(uiSettings.TwPole3_Ustawienia?.Naglowek) ? NazwaPwWgIdx(3) : uiSettings.TwPole3_Ustawienia.Naglowek, uiSettings.TwPole3_Ustawienia);
				}
				if (uiSettings.TwPole4)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], string.IsNullOrWhiteSpace(uiSettings.TwPole4_Ustawienia?.Naglowek) ? NazwaPwWgIdx(4) : uiSettings.TwPole4_Ustawienia.Naglowek, uiSettings.TwPole4_Ustawienia);
				}
				if (uiSettings.TwPole5)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], string.IsNullOrWhiteSpace(uiSettings.TwPole5_Ustawienia?.Naglowek) ? NazwaPwWgIdx(5) : uiSettings.TwPole5_Ustawienia.Naglowek, uiSettings.TwPole5_Ustawienia);
				}
				if (uiSettings.TwPole6)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], string.IsNullOrWhiteSpace(uiSettings.TwPole6_Ustawienia?.Naglowek) ? NazwaPwWgIdx(6) : uiSettings.TwPole6_Ustawienia.Naglowek, uiSettings.TwPole6_Ustawienia);
				}
				if (uiSettings.TwPole7)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], string.IsNullOrWhiteSpace(uiSettings.TwPole7_Ustawienia?.Naglowek) ? NazwaPwWgIdx(7) : uiSettings.TwPole7_Ustawienia.Naglowek, uiSettings.TwPole7_Ustawienia);
				}
				if (uiSettings.TwPole8)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++], string.IsNullOrWhiteSpace(uiSettings.TwPole8_Ustawienia?.Naglowek) ? NazwaPwWgIdx(8) : uiSettings.TwPole8_Ustawienia.Naglowek, uiSettings.TwPole8_Ustawienia);
				}
				// Adds one column per warehouse, in the order of TwStany_Magazyny, as plain values
				// without the styling helper. The data pass writes stock amounts in the same
				// order.
				foreach (string magazyn in uiSettings.TwStany_Magazyny)
				{
					excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++].Value = "Stan " + magazyn;
				}
				// The summary column is always written, even when no warehouse is listed.
				excelWorksheet.Cells[globalWiersz, kolumnaNaglowka++].Value = "Stan sumaryczny";
				// kolumnaNaglowka is not advanced here, so the export date shares the column number
				// of this header. The timestamp goes in the same column one row down.
				excelWorksheet.Cells[globalWiersz, kolumnaNaglowka].Value = "Data eksportu";
				// Moving to row 2 here also sets the row of the first product. The timestamp
				// shares that row, but it sits past the summary column, and no product cell is
				// written there.
				globalWiersz++;
				// DateTime.Now.ToString() formats with the current culture, so the text depends on
				// the machine's settings.
				excelWorksheet.Cells[globalWiersz, kolumnaNaglowka].Value = DateTime.Now.ToString();
				// Declared outside the loop so that the catch blocks and the finally block can
				// still reach the current item.
				Asortyment asortyment = null;
				// eksportArkusza means a sheet output (Excel or CSV, both built from the sheet) is
				// wanted and eksportXml means an XML output is wanted. Each field is written only to
				// the outputs that are switched on.
				bool eksportArkusza = uiSettings.EksportDysk_Excel || uiSettings.EksportFTP_Excel || uiSettings.EksportDysk_Csv || uiSettings.EksportFTP_Csv;
				bool eksportXml = uiSettings.EksportDysk_Xml || uiSettings.EksportFTP_Xml;
				// One loop pass per id. The index i also drives the progress report in the finally
				// block.
				for (int i = 0; i < idsTw.Count; i++)
				{
					try
					{
						// When the worker is stopped here, break still runs the finally block, so
						// globalWiersz and progress advance once more for this index.
						if (backgroundWorker1.CancellationPending)
						{
							break;
						}
						// In demo mode only rows 2 to 6 get real data, so at most five products
						// are exported. From row 7, each remaining id writes "Demo" in column 1 of
						// its own row and skips both the lookup and plikXml. Zero-stock skips do
						// not use up a row, so they do not count toward the five.
						if (demo && globalWiersz >= 7)
						{
							excelWorksheet.Cells[globalWiersz, 1].Value = "Demo";
							continue;
						}
						try
						{
							int idTw = idsTw[i];
							// Finds the item by scanning Wszystkie() for a matching Id, once for
							// every id in the list.
							asortyment = asorManager.Dane.Wszystkie()
								.FirstOrDefault(x => x.Id == idTw);
							if (asortyment == null)
							{
								throw new Exception("Nie znaleziono asortymentu o ID:" + idsTw[i]);
							}
						}
						catch (Exception ex)
						{
							// Only the message is kept; the original exception and its stack trace
							// are dropped. The outer catch logs this, and because the finally
							// block still advances the row, that row is left empty.
							throw new Exception("Błąd podczas wczytywania towaru z Subiekta - " + ex.Message);
						}
						// The total stock is read before any cell is written, so a skipped product
						// leaves nothing in its row.
						decimal stanSumaryczny = WczytajStanMag(asortyment, uiSettings.TwStany_Magazyny);
						// Only a total of exactly zero is skipped. A negative total is still
						// exported.
						if (stanSumaryczny == decimal.Zero && uiSettings.NieEksportujZerowych)
						{
							// Decrementing here cancels the increment in the finally block, so the
							// next product reuses this row. Example: a zero-stock product on row 4
							// sets globalWiersz to 3, and the finally block brings it back to 4.
							// The product is not added to plikXml.
							globalWiersz--;
							continue;
						}
						// A new Produkt is made for each item and added to plikXml.Lista at the
						// end even when no XML output is on. Its fields are set only when
						// eksportXml is true, except for Stany.
						Produkt produkt = new Produkt();
						// kolumnaRow is a field, reset to 1 for each product, and each sheet cell
						// taken moves it one column on.
						kolumnaRow = 1;
						if (uiSettings.TwSymbol)
						{
							// With no sheet output, kolumnaRow is not advanced, and no cell is
							// written that could fall out of line.
							if (eksportArkusza)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.Symbol, uiSettings.TwSymbol_Ustawienia);
							}
							if (eksportXml)
							{
								produkt.Symbol = asortyment.Symbol;
							}
						}
						if (uiSettings.TwNazwa)
						{
							if (eksportArkusza)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.Nazwa, uiSettings.TwNazwa_Ustawienia);
							}
							if (eksportXml)
							{
								produkt.Nazwa = asortyment.Nazwa;
							}
						}
						if (uiSettings.TwOpis)
						{
							if (eksportArkusza)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.Opis, uiSettings.TwOpis_Ustawienia);
							}
							if (eksportXml)
							{
								produkt.Opis = asortyment.Opis;
							}
						}
						if (uiSettings.TwCharakterystyka)
						{
							if (eksportArkusza)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.PelnaCharakterystyka, uiSettings.TwCharakterystyka_Ustawienia);
							}
							if (eksportXml)
							{
								produkt.Charakterystyka = asortyment.PelnaCharakterystyka;
							}
						}
						// Fields that read through related objects get their own try block. On
						// failure, the catch logs the item's Symbol and skips as many columns as
						// the field would take, so later values still sit under their headers.
						// That field's cell and its Produkt property stay unset.
						try
						{
							if (uiSettings.TwGrupa)
							{
								// A missing group still takes its column, filled with an empty
								// string.
								if (asortyment.Grupa != null)
								{
									if (eksportArkusza)
									{
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.Grupa.Nazwa, uiSettings.TwGrupa_Ustawienia);
									}
									if (eksportXml)
									{
										produkt.Grupa = asortyment.Grupa.Nazwa;
									}
								}
								else
								{
									if (eksportArkusza)
									{
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], "", uiSettings.TwGrupa_Ustawienia);
									}
									if (eksportXml)
									{
										produkt.Grupa = "";
									}
								}
							}
						}
						catch (Exception ex)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania nazwy grupy kartoteki \"" + asortyment.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						if (uiSettings.TwUwagi)
						{
							if (eksportArkusza)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.Uwagi, uiSettings.TwUwagi_Ustawienia);
							}
							if (eksportXml)
							{
								produkt.Uwagi = asortyment.Uwagi;
							}
						}
						try
						{
							if (uiSettings.TwSymbolUDostawcy)
							{
								// Reads the data of the basic supplier. With no basic supplier,
								// the symbol is written as an empty string.
								if (asortyment.DaneAsortymentuDostawcyPodstawowego != null)
								{
									if (eksportArkusza)
									{
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.DaneAsortymentuDostawcyPodstawowego.Symbol, uiSettings.TwSymbolUDostawcy_Ustawienia);
									}
									if (eksportXml)
									{
										produkt.SymbolUDostawcy = asortyment.DaneAsortymentuDostawcyPodstawowego.Symbol;
									}
								}
								else
								{
									if (eksportArkusza)
									{
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], "", uiSettings.TwSymbolUDostawcy_Ustawienia);
									}
									if (eksportXml)
									{
										produkt.SymbolUDostawcy = "";
									}
								}
							}
						}
						catch (Exception ex)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania symbolu u dostawcy kartoteki \"" + asortyment.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						try
						{
							if (uiSettings.TwDostawca)
							{
								if (asortyment.DaneAsortymentuDostawcyPodstawowego != null)
								{
									if (eksportArkusza)
									{
										// Past the null check, a missing Podmiot or Sygnatura
										// gives null rather than an exception, so the cell
										// receives a null value.
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.DaneAsortymentuDostawcyPodstawowego?.Podmiot?.Sygnatura?.PelnaSygnatura, uiSettings.TwDostawca_Ustawienia);
									}
									if (eksportXml)
									{
										produkt.Dostawca = asortyment.DaneAsortymentuDostawcyPodstawowego?.Podmiot?.Sygnatura?.PelnaSygnatura;
									}
								}
								else
								{
									if (eksportArkusza)
									{
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], "", uiSettings.TwDostawca_Ustawienia);
									}
									if (eksportXml)
									{
										produkt.Dostawca = "";
									}
								}
							}
						}
						catch (Exception ex)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania dostawcy kartoteki \"" + asortyment.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						try
						{
							if (uiSettings.TwDostawcaNazwa)
							{
								if (asortyment.DaneAsortymentuDostawcyPodstawowego != null)
								{
									if (eksportArkusza)
									{
										// Same null-tolerant chain as the supplier column, reading
										// the short name instead of the signature.
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.DaneAsortymentuDostawcyPodstawowego?.Podmiot?.NazwaSkrocona, uiSettings.TwDostawcaNazwa_Ustawienia);
									}
									if (eksportXml)
									{
										produkt.DostawcaNazwa = asortyment.DaneAsortymentuDostawcyPodstawowego?.Podmiot?.NazwaSkrocona;
									}
								}
								else
								{
									if (eksportArkusza)
									{
									    ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], "", uiSettings.TwDostawcaNazwa_Ustawienia);
									}
									if (eksportXml)
									{
										produkt.DostawcaNazwa = "";
									}
								}
							}
						}
						catch (Exception ex)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania dostawcy kartoteki \"" + asortyment.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						try
						{
							if (uiSettings.TwSymbolUProducenta)
							{
								// Producent() is called again in each of the three producer
								// blocks. A null result writes empty strings.
								DaneAsortymentuDlaPodmiotu producent = asortyment.Producent();
								if(producent != null)
								{
									if (eksportArkusza)
									{
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], producent.Symbol, uiSettings.TwSymbolUProducenta_Ustawienia);
									}
									if (eksportXml)
									{
										produkt.SymbolUProducenta = producent.Symbol;
									}
								}
								else
								{
									if (eksportArkusza)
									{
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], "", uiSettings.TwSymbolUProducenta_Ustawienia);
									}
									if (eksportXml)
									{
										produkt.SymbolUProducenta = "";
									}
								}
							}
						}
						catch (Exception ex)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania symbolu u producenta kartoteki \"" + asortyment.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						try
						{
							if (uiSettings.TwProducent)
							{
								DaneAsortymentuDlaPodmiotu producent = asortyment.Producent();

								if (producent != null)
								{
									if (eksportArkusza)
									{
										// A producer without Podmiot or Sygnatura gives null here,
										// and not an empty string.
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], producent.Podmiot?.Sygnatura?.PelnaSygnatura, uiSettings.TwProducent_Ustawienia);
									}
									if (eksportXml)
									{
										produkt.Producent = producent.Podmiot?.Sygnatura?.PelnaSygnatura;
									}
								}
								else
								{
									if (eksportArkusza)
									{
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], "", uiSettings.TwProducent_Ustawienia);
									}
									if (eksportXml)
									{
										produkt.Producent = "";
									}
								}
							}
						}
						catch (Exception ex)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania producenta kartoteki \"" + asortyment.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						try
						{
							if (uiSettings.TwProducentNazwa)
							{
								DaneAsortymentuDlaPodmiotu producent = asortyment.Producent();
								if (producent != null)
								{
									if (eksportArkusza)
									{
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], producent.Podmiot?.NazwaSkrocona, uiSettings.TwProducentNazwa_Ustawienia);
									}
									if (eksportXml)
									{
										produkt.ProducentNazwa = producent.Podmiot?.NazwaSkrocona;
									}
								}
								else
								{
									if (eksportArkusza)
									{
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], "", uiSettings.TwProducentNazwa_Ustawienia);
									}
									if (eksportXml)
									{
										produkt.ProducentNazwa = "";
									}
								}
							}
						}
						catch (Exception ex)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania producenta kartoteki \"" + asortyment.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						try
						{
							if (uiSettings.TwJm)
							{
								// There is no null check here. A missing unit of measure ends in
								// the catch, which logs the error and skips the column. The value
								// is read before its cell is taken, so the column is counted once.
								string jm = asortyment.PodstawowaJednostkaMiaryAsortymentu.JednostkaMiary.Symbol;
								if (eksportArkusza)
								{
									ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], jm, uiSettings.TwJm_Ustawienia);
								}
								if (eksportXml)
								{
									produkt.Jm = jm;
								}
							}
						}
						catch (Exception ex)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania jednostki miary kartoteki \"" + asortyment.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						try
						{
							if (uiSettings.TwStawkaVAT)
							{
								// This chain has no null checks. A missing sale VAT rate ends in
								// the catch, which skips the column; the value is read before the
								// cell is taken.
								string stawkaVat = asortyment.StawkaVatSprzedaz.Symbol;
								if (eksportArkusza)
								{
									ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], stawkaVat, uiSettings.TwStawkaVAT_Ustawienia);
								}
								if (eksportXml)
								{
									produkt.StawkaVAT = stawkaVat;
								}
							}
						}
						catch (Exception ex)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania stawki VAT kartoteki \"" + asortyment.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						try
						{
							if (uiSettings.TwKodKreskowy)
							{
								if (eksportArkusza)
								{
									// With the ?. chain, a missing unit or barcode gives a null
									// value instead of throwing.
									ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.PodstawowaJednostkaMiaryAsortymentu?.PodstawowyKodKreskowy?.Kod, uiSettings.TwKodKreskowy_Ustawienia);
								}
								if (eksportXml)
								{
									produkt.KodKreskowy = asortyment.PodstawowaJednostkaMiaryAsortymentu?.PodstawowyKodKreskowy?.Kod;
								}
							}
						}
						catch (Exception ex)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania kodu kreskowego kartoteki \"" + asortyment.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						try
						{
							if (uiSettings.TwMasa)
							{
								// Masa may be null. The sheet gets the decimal itself, and XML
								// gets its ToString() text, which is null when there is no value
								// and is formatted with the current culture.
								decimal? masa = asortyment.PodstawowaJednostkaMiaryAsortymentu.Masa;
								if (eksportArkusza)
								{
									ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], masa, uiSettings.TwMasa_Ustawienia);
								}
								if (eksportXml)
								{
									produkt.Masa = masa?.ToString();
								}
							}
						}
						catch (Exception ex)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania masy kartoteki \"" + asortyment.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						try
						{
							if (uiSettings.TwObjetosc)
							{
								// Same handling as Masa: the value is read first, then given as a
								// number to the sheet and as text to XML.
								decimal? objetosc = asortyment.PodstawowaJednostkaMiaryAsortymentu.Objetosc;
								if (eksportArkusza)
								{
									ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], objetosc, uiSettings.TwObjetosc_Ustawienia);
								}
								if (eksportXml)
								{
									produkt.Objetosc = objetosc?.ToString();
								}
							}
						}
						catch (Exception ex)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania objętości kartoteki \"" + asortyment.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						try
						{
							if (uiSettings.TwCenaKartotekowa)
							{
								if (eksportArkusza)
								{
									ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.CenaEwidencyjna, uiSettings.TwCenaKartotekowa_Ustawienia);
								}
								if (eksportXml)
								{
									// decimal.ToString() uses the current culture, so the decimal
									// separator in XML follows the machine's settings.
									produkt.CenaKartotekowa = asortyment.CenaEwidencyjna.ToString();
								}
							}
						}
						catch (Exception ex)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania ceny ewidencyjnej kartoteki \"" + asortyment.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						try
						{
							if (uiSettings.TwCena1)
							{
								// Takes the first price list entry whose Cennik.Id equals
								// TwCena1_Id. An entry with no Cennik would throw inside the
								// lambda and end in the catch.
								PozycjaCennika pozycjaCennika = asortyment.PozycjeCennika
									.Where(delegate(PozycjaCennika x)
									{
										return x.Cennik.Id == uiSettings.TwCena1_Id;
									})
									.FirstOrDefault();
								if (pozycjaCennika != null)
								{
									if (eksportArkusza)
									{
										// Prices are set directly as cell values, not through
										// ZastosujStylDanych, so no column settings are applied to
										// these data cells.
										excelWorksheet.Cells[globalWiersz, kolumnaRow++].Value = pozycjaCennika.CenaNetto;
										if (uiSettings.TwCenyBrutto)
										{
											excelWorksheet.Cells[globalWiersz, kolumnaRow++].Value = pozycjaCennika.CenaBrutto;
										}
									}
									if (eksportXml)
									{
										produkt.Cena1 = pozycjaCennika.CenaNetto.ToString();
										if (uiSettings.TwCenyBrutto)
										{
											produkt.Cena1Brutto = pozycjaCennika.CenaBrutto.ToString();
										}
									}
								}
								else
								{
									if (eksportArkusza)
									{
										// With no entry for that price list, 0 is written for the
										// net price and, if enabled, the gross price, so the price
										// columns are still filled.
										excelWorksheet.Cells[globalWiersz, kolumnaRow++].Value = 0;
										if (uiSettings.TwCenyBrutto)
										{
											excelWorksheet.Cells[globalWiersz, kolumnaRow++].Value = 0;
										}
									}
									if (eksportXml)
									{
										produkt.Cena1 = "0";
										if (uiSettings.TwCenyBrutto)
										{
											produkt.Cena1Brutto = "0";
										}
									}
								}
							}
						}
						catch (Exception ex)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania ceny 1 kartoteki \"" + asortyment.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
							// Skips as many columns as the price headers use: 2 with gross prices
							// on, otherwise 1. Example: a lookup failure at kolumnaRow 5 with
							// gross prices on moves the next field to column 7.
							kolumnaRow += uiSettings.TwCenyBrutto ? 2 : 1;
						}
						try
						{
							if (uiSettings.TwCena2)
							{
								// Same lookup as price 1, matched against TwCena2_Id.
								PozycjaCennika pozycjaCennika = asortyment.PozycjeCennika.Where(delegate(PozycjaCennika x)
								{
									 return x.Cennik.Id == uiSettings.TwCena2_Id;
								 })
									.FirstOrDefault();
								if (pozycjaCennika != null)
								{
									if (eksportArkusza)
									{
										excelWorksheet.Cells[globalWiersz, kolumnaRow++].Value = pozycjaCennika.CenaNetto;
										if (uiSettings.TwCenyBrutto)
										{
											excelWorksheet.Cells[globalWiersz, kolumnaRow++].Value = pozycjaCennika.CenaBrutto;
										}
									}
									if (eksportXml)
									{
										produkt.Cena2 = pozycjaCennika.CenaNetto.ToString();
										if (uiSettings.TwCenyBrutto)
										{
											produkt.Cena2Brutto = pozycjaCennika.CenaBrutto.ToString();
										}
									}
								}
								else
								{
									if (eksportArkusza)
									{
										excelWorksheet.Cells[globalWiersz, kolumnaRow++].Value = 0;
										if (uiSettings.TwCenyBrutto)
										{
											excelWorksheet.Cells[globalWiersz, kolumnaRow++].Value = 0;
										}
									}
									if (eksportXml)
									{
										produkt.Cena2 = "0";
										if (uiSettings.TwCenyBrutto)
										{
											produkt.Cena2Brutto = "0";
										}
									}
								}
							}
						}
						catch (Exception ex)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania ceny 2 kartoteki \"" + asortyment.Symbol + "\": " + ex.Message, ERodzajInfo.Blad));
							// Same column skip as price 1: 2 columns with gross prices on,
							// otherwise 1.
							kolumnaRow += uiSettings.TwCenyBrutto ? 2 : 1;
						}
						// The custom fields have no try block of their own. If PolaWlasne cannot
						// be read, the exception ends this product at the outer catch; cells
						// already written stay in the row, and the product is not added to
						// plikXml.
						if (uiSettings.TwPole1)
						{
							if (eksportArkusza)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.PolaWlasne.PoleWlasne1, uiSettings.TwPole1_Ustawienia);
							}
							if (eksportXml)
							{
								produkt.Pole1 = asortyment.PolaWlasne.PoleWlasne1;
							}
						}
						if (uiSettings.TwPole2)
						{
							if (eksportArkusza)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.PolaWlasne.PoleWlasne2, uiSettings.TwPole2_Ustawienia);
							}
							if (eksportXml)
							{
								produkt.Pole2 = asortyment.PolaWlasne.PoleWlasne2;
							}
						}
						if (uiSettings.TwPole3)
						{
							if (eksportArkusza)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.PolaWlasne.PoleWlasne3, uiSettings.TwPole3_Ustawienia);
							}
							if (eksportXml)
							{
								produkt.Pole3 = asortyment.PolaWlasne.PoleWlasne3;
							}
						}
						if (uiSettings.TwPole4)
						{
							if (eksportArkusza)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.PolaWlasne.PoleWlasne4, uiSettings.TwPole4_Ustawienia);
							}
							if (eksportXml)
							{
								produkt.Pole4 = asortyment.PolaWlasne.PoleWlasne4;
							}
						}
						if (uiSettings.TwPole5)
						{
							if (eksportArkusza)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.PolaWlasne.PoleWlasne5, uiSettings.TwPole5_Ustawienia);
							}
							if (eksportXml)
							{
								produkt.Pole5 = asortyment.PolaWlasne.PoleWlasne5;
							}
						}
						if (uiSettings.TwPole6)
						{
							if (eksportArkusza)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.PolaWlasne.PoleWlasne6, uiSettings.TwPole6_Ustawienia);
							}
							if (eksportXml)
							{
								produkt.Pole6 = asortyment.PolaWlasne.PoleWlasne6;
							}
						}
						if (uiSettings.TwPole7)
						{
							if (eksportArkusza)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.PolaWlasne.PoleWlasne7, uiSettings.TwPole7_Ustawienia);
							}
							if (eksportXml)
							{
								produkt.Pole7 = asortyment.PolaWlasne.PoleWlasne7;
							}
						}
						if (uiSettings.TwPole8)
						{
							if (eksportArkusza)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.PolaWlasne.PoleWlasne8, uiSettings.TwPole8_Ustawienia);
							}
							if (eksportXml)
							{
								produkt.Pole8 = asortyment.PolaWlasne.PoleWlasne8;
							}
						}
						// Stany is filled for every listed warehouse, whether or not XML output is
						// on.
						produkt.Stany = new List<StanMag>();
						foreach (string magazyn in uiSettings.TwStany_Magazyny)
						{
							// Per-warehouse stock uses the overload that takes a single warehouse
							// name.
							decimal iloscWMagazynie = WczytajStanMag(asortyment, magazyn);
							string stanMagazynu = iloscWMagazynie.ToString();
							if (uiSettings.TwStany_TylkoInfo)
							{
								// With TylkoInfo on, the quantity is replaced by text: above 0
								// gives "Dostepny", and 0 or below gives "Niedostepny". Example:
								// 3.5 gives "Dostepny" and -1 gives "Niedostepny". The same text
								// goes to the sheet and to Stany.
								stanMagazynu = ((iloscWMagazynie > 0) ? "Dostepny" : "Niedostepny");
							}
							produkt.Stany.Add(new StanMag
							{
								Magazyn = magazyn,
								Ilosc = stanMagazynu
							});
							if (eksportArkusza)
							{
								// stanMagazynu is a string, so stock cells are stored as text even
								// when they show a number, unlike the numeric price cells.
								excelWorksheet.Cells[globalWiersz, kolumnaRow++].Value = stanMagazynu;
							}
						}
						// stanSumaryczny is the total worked out at the start of the iteration, so it
						// agrees with the zero-stock check above.
						string stan = stanSumaryczny.ToString();
						// Same text rule as for each warehouse, applied to the total.
						if (uiSettings.TwStany_TylkoInfo)
						{
							stan = ((stanSumaryczny > 0) ? "Dostepny" : "Niedostepny");
						}
						if (eksportArkusza)
						{
							// The total is the last product cell, under the "Stan sumaryczny"
							// header.
							excelWorksheet.Cells[globalWiersz, kolumnaRow++].Value = stan;
						}
						if (eksportXml)
						{
							produkt.Stan = stan;
						}
						// Reached only when the product was neither skipped nor stopped by an
						// exception escaping to the outer catch. Demo rows and zero-stock items
						// never get here.
						plikXml.Lista.Add(produkt);
					}
					catch (Exception ex)
					{
						// A failure for one product is logged with its id, and the loop goes on
						// with the next id.
						backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd eksportu przy ID=" + idsTw[i] + ": " + ex.Message, ERodzajInfo.Blad));
					}
					finally
					{
						// The finally block runs after success, failure, continue and break alike,
						// so each id moves to a new row unless the zero-stock path decremented
						// first.
						globalWiersz++;
						// decimal.Divide keeps the fraction, and ToInt32 truncates toward zero.
						// Example: with 3 ids the reports are 33, 66 and 100. This call passes no
						// UserState, unlike the log messages.
						decimal postep = decimal.Divide(i + 1, idsTw.Count);
						backgroundWorker1.ReportProgress(decimal.ToInt32(postep * 100m));
						try
						{
							// Clears the reference so the previous item is not kept into the next
							// iteration.
							asortyment = null;
						}
						catch (Exception)
						{
						}
					}
				}
			}
		}
	}
}
