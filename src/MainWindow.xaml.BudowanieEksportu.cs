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
		/// Runs on the background worker thread, so every message to the log goes through
		/// ReportProgress rather than touching the window directly. It builds the worksheet and the
		/// XML product list in one pass over the selected stock records.
		/// </summary>
		private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
		{
			// Reset before each run so a cancel from an earlier run does not carry over.
			Zatrzymano = false;
			// Start from an empty list so the count below can still be read if fetching the
			// records throws.
			idsTw = new List<int>();
			backgroundWorker1.ReportProgress(0, new WiadomoscLoga("=== Rozpoczeto ===", ERodzajInfo.Naglowek));
			try
			{
				// If this throws, the error is logged and idsTw stays the empty list set above, so
				// the export writes nothing.
				idsTw = getTwDoEksportu();
			}
			catch (Exception ex)
			{
				backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas pobierania towarów: " + ex.Message, ERodzajInfo.Blad));
			}
			int num5 = 0;
            string str = "Ilość kartotek do eksportu: ";
			int count = this.idsTw.Count;
			backgroundWorker1.ReportProgress(num5, new WiadomoscLoga(str + count.ToString(), ERodzajInfo.Sukces));
			var idsTw2 = this.idsTw;
			// With no records, no worksheet is added and no XML entries are produced.
			if (idsTw2 != null && idsTw2.Count > 0)
			{
				ExcelWorksheet excelWorksheet = this.excel.Workbook.Worksheets.Add("Arkusz 1");
				excelWorksheet.Name = "Arkusz 1";
				// Row 1 holds the headers, and data starts at row 2. globalWiersz is shared with
				// the row loop below and must only move forward one row per record.
				globalWiersz = 1;
				// The header columns are numbered in the same order as the data cells are written
				// in the loop. Adding, removing or reordering a column here needs the same change
				// there, or values end up under the wrong header.
				int num6 = 1;
				if (uiSettings.TwSymbol)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], null, uiSettings.TwSymbol_Ustawienia);
				}
				if (uiSettings.TwNazwa)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], null, uiSettings.TwNazwa_Ustawienia);
				}
				if (uiSettings.TwOpis)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], null, uiSettings.TwOpis_Ustawienia);
				}
				if (uiSettings.TwCharakterystyka)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], null, uiSettings.TwCharakterystyka_Ustawienia);
				}
				if (uiSettings.TwGrupa)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], null, uiSettings.TwGrupa_Ustawienia);
				}
				if (uiSettings.TwUwagi)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], null, uiSettings.TwUwagi_Ustawienia);
				}
				if (uiSettings.TwSymbolUDostawcy)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], null, uiSettings.TwSymbolUDostawcy_Ustawienia);
				}
				if (uiSettings.TwDostawca)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], null, uiSettings.TwDostawca_Ustawienia);
				}
				if (uiSettings.TwDostawcaNazwa)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], null, uiSettings.TwDostawcaNazwa_Ustawienia);
				}
				if (uiSettings.TwSymbolUProducenta)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], null, uiSettings.TwSymbolUProducenta_Ustawienia);
				}
				if (uiSettings.TwProducent)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], null, uiSettings.TwProducent_Ustawienia);
				}
				if (uiSettings.TwProducentNazwa)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], null, uiSettings.TwProducentNazwa_Ustawienia);
				}
				if (uiSettings.TwJm)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], null, uiSettings.TwJm_Ustawienia);
				}
				if (uiSettings.TwStawkaVAT)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], null, uiSettings.TwStawkaVAT_Ustawienia);
				}
				if (uiSettings.TwKodKreskowy)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], null, uiSettings.TwKodKreskowy_Ustawienia);
				}
				if (uiSettings.TwMasa)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], null, uiSettings.TwMasa_Ustawienia);
				}
				if (uiSettings.TwObjetosc)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], null, uiSettings.TwObjetosc_Ustawienia);
				}
				if (uiSettings.TwCenaKartotekowa)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], null, uiSettings.TwCenaKartotekowa_Ustawienia);
				}
				if (uiSettings.TwCena1)
				{
					// A custom heading is used as it is. Without one, the price list name gets "
					// netto" added.
					string text = string.IsNullOrWhiteSpace(uiSettings.TwCena1_Ustawienia?.Naglowek) ? (NazwaCenyWgId(uiSettings.TwCena1_Id) + " netto") : uiSettings.TwCena1_Ustawienia.Naglowek;
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], text, uiSettings.TwCena1_Ustawienia);
					// The gross column comes straight after its net column, and only when gross
					// prices are switched on. The data loop writes the two values in the same
					// order.
					if (uiSettings.TwCenyBrutto)
					{
						// With a custom heading, the gross column is that heading plus " brutto".
						// For example, "Cena detal" gives "Cena detal brutto".
						string text2 = string.IsNullOrWhiteSpace(uiSettings.TwCena1_Ustawienia?.Naglowek) ? (NazwaCenyWgId(uiSettings.TwCena1_Id) + " brutto") : (uiSettings.TwCena1_Ustawienia.Naglowek + " brutto");
						ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], text2, uiSettings.TwCena1_Ustawienia);
					}
				}
				if (uiSettings.TwCena2)
				{
					string text3 = string.IsNullOrWhiteSpace(uiSettings.TwCena2_Ustawienia?.Naglowek) ? (NazwaCenyWgId(uiSettings.TwCena2_Id) + " netto") : uiSettings.TwCena2_Ustawienia.Naglowek;
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], text3, uiSettings.TwCena2_Ustawienia);
					if (uiSettings.TwCenyBrutto)
					{
						string text4 = string.IsNullOrWhiteSpace(uiSettings.TwCena2_Ustawienia?.Naglowek) ? (NazwaCenyWgId(uiSettings.TwCena2_Id) + " brutto") : (uiSettings.TwCena2_Ustawienia.Naglowek + " brutto");
						ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], text4, uiSettings.TwCena2_Ustawienia);
					}
				}
				if (uiSettings.TwPole1)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], string.IsNullOrWhiteSpace(uiSettings.TwPole1_Ustawienia?.Naglowek) ? NazwaPwWgIdx(1) : uiSettings.TwPole1_Ustawienia.Naglowek, uiSettings.TwPole1_Ustawienia);
				}
				if (uiSettings.TwPole2)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], string.IsNullOrWhiteSpace(uiSettings.TwPole2_Ustawienia?.Naglowek) ? NazwaPwWgIdx(2) : uiSettings.TwPole2_Ustawienia.Naglowek, uiSettings.TwPole2_Ustawienia);
				}
				if (uiSettings.TwPole3)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], string.IsNullOrWhiteSpace(uiSettings.TwPole3_Ustawienia?.Naglowek) ? NazwaPwWgIdx(3) : uiSettings.TwPole3_Ustawienia.Naglowek, uiSettings.TwPole3_Ustawienia);
				}
				if (uiSettings.TwPole4)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], string.IsNullOrWhiteSpace(uiSettings.TwPole4_Ustawienia?.Naglowek) ? NazwaPwWgIdx(4) : uiSettings.TwPole4_Ustawienia.Naglowek, uiSettings.TwPole4_Ustawienia);
				}
				if (uiSettings.TwPole5)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], string.IsNullOrWhiteSpace(uiSettings.TwPole5_Ustawienia?.Naglowek) ? NazwaPwWgIdx(5) : uiSettings.TwPole5_Ustawienia.Naglowek, uiSettings.TwPole5_Ustawienia);
				}
				if (uiSettings.TwPole6)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], string.IsNullOrWhiteSpace(uiSettings.TwPole6_Ustawienia?.Naglowek) ? NazwaPwWgIdx(6) : uiSettings.TwPole6_Ustawienia.Naglowek, uiSettings.TwPole6_Ustawienia);
				}
				if (uiSettings.TwPole7)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], string.IsNullOrWhiteSpace(uiSettings.TwPole7_Ustawienia?.Naglowek) ? NazwaPwWgIdx(7) : uiSettings.TwPole7_Ustawienia.Naglowek, uiSettings.TwPole7_Ustawienia);
				}
				if (uiSettings.TwPole8)
				{
					ZastosujStylNaglowka(excelWorksheet.Cells[globalWiersz, num6++], string.IsNullOrWhiteSpace(uiSettings.TwPole8_Ustawienia?.Naglowek) ? NazwaPwWgIdx(8) : uiSettings.TwPole8_Ustawienia.Naglowek, uiSettings.TwPole8_Ustawienia);
				}
				// One stock column per selected warehouse, in the list order. The per-warehouse
				// values below follow the same order.
				foreach (string item in uiSettings.TwStany_Magazyny)
				{
					excelWorksheet.Cells[globalWiersz, num6++].Value = "Stan " + item;
				}
				// The total stock column always follows the warehouse columns, even when no
				// warehouse is selected.
				excelWorksheet.Cells[globalWiersz, num6++].Value = "Stan sumaryczny";
				// num6 is not advanced here, so the export date shares the column number of this
				// header. The timestamp goes in the same column one row down.
				excelWorksheet.Cells[globalWiersz, num6].Value = "Data eksportu";
				globalWiersz++;
				// The timestamp sits in row 2, which is also the first data row. Data cells stop
				// one column to the left of it.
				excelWorksheet.Cells[globalWiersz, num6].Value = DateTime.Now.ToString();
				Asortyment asortyment = null;
				// flag means a sheet output (Excel or CSV, both built from the sheet) is wanted and
				// flag2 means an XML output is wanted. Each field is written only to the outputs
				// that are switched on.
				bool flag = uiSettings.EksportDysk_Excel || uiSettings.EksportFTP_Excel || uiSettings.EksportDysk_Csv || uiSettings.EksportFTP_Csv;
				bool flag2 = uiSettings.EksportDysk_Xml || uiSettings.EksportFTP_Xml;
				for (int i = 0; i < idsTw.Count; i++)
				{
					try
					{
						if (backgroundWorker1.CancellationPending)
						{
							break;
						}
						// In demo mode only rows 2 to 6 get data, which is five records. Each
						// later record writes "Demo" into column 1 of its own row, because the
						// finally block still moves globalWiersz forward.
						if (demo && globalWiersz >= 7)
						{
							excelWorksheet.Cells[globalWiersz, 1].Value = "Demo";
							continue;
						}
						try
						{
							int idTw = idsTw[i];
							// The record is found by Id among all stock records. Each iteration
							// therefore runs a separate lookup.
							asortyment = asorManager.Dane.Wszystkie()
								.FirstOrDefault(x => x.Id == idTw);
							if (asortyment == null)
							{
								// A missing record is turned into an exception. The outer catch
								// logs it with its ID, and the row is left empty.
								throw new Exception("Nie znaleziono asortymentu o ID:" + idsTw[i]);
							}
						}
						catch (Exception ex3)
						{
							throw new Exception("Błąd podczas wczytywania towaru z Subiekta - " + ex3.Message);
						}
						// The total stock over the selected warehouses is read before any cell is
						// written. This lets a zero-stock record be skipped without leaving
						// partial output.
						decimal num = WczytajStanMag(asortyment, uiSettings.TwStany_Magazyny);
						if (num == decimal.Zero && uiSettings.NieEksportujZerowych)
						{
							// The decrement cancels the increment in the finally block, so the
							// next record reuses this row and no blank row is left. Skipped
							// records are also left out of the XML list.
							globalWiersz--;
							continue;
						}
						Produkt produkt = new Produkt();
						// kolumnaRow restarts at column 1 for every record and must follow the
						// same column order as the headers.
						kolumnaRow = 1;
						if (uiSettings.TwSymbol)
						{
							if (flag)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.Symbol, uiSettings.TwSymbol_Ustawienia);
							}
							if (flag2)
							{
								produkt.Symbol = asortyment.Symbol;
							}
						}
						if (uiSettings.TwNazwa)
						{
							if (flag)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.Nazwa, uiSettings.TwNazwa_Ustawienia);
							}
							if (flag2)
							{
								produkt.Nazwa = asortyment.Nazwa;
							}
						}
						if (uiSettings.TwOpis)
						{
							if (flag)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.Opis, uiSettings.TwOpis_Ustawienia);
							}
							if (flag2)
							{
								produkt.Opis = asortyment.Opis;
							}
						}
						if (uiSettings.TwCharakterystyka)
						{
							if (flag)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.PelnaCharakterystyka, uiSettings.TwCharakterystyka_Ustawienia);
							}
							if (flag2)
							{
								produkt.Charakterystyka = asortyment.PelnaCharakterystyka;
							}
						}
						// Each optional field has its own try block, so one bad field is logged
						// without losing the rest of the record.
						try
						{
							if (uiSettings.TwGrupa)
							{
								if (asortyment.Grupa != null)
								{
									if (flag)
									{
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.Grupa.Nazwa, uiSettings.TwGrupa_Ustawienia);
									}
									if (flag2)
									{
										produkt.Grupa = asortyment.Grupa.Nazwa;
									}
								}
								else
								{
									if (flag)
									{
										// A record without a group still writes an empty cell.
										// This keeps the columns after it lined up with their
										// headers.
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], "", uiSettings.TwGrupa_Ustawienia);
									}
									if (flag2)
									{
										produkt.Grupa = "";
									}
								}
							}
						}
						catch (Exception ex4)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania nazwy grupy kartoteki \"" + asortyment.Symbol + "\": " + ex4.Message, ERodzajInfo.Blad));
							// Moving to the next column after a failure keeps the following values
							// under the right headers. The cell itself stays empty.
							kolumnaRow++;
						}
						if (uiSettings.TwUwagi)
						{
							if (flag)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.Uwagi, uiSettings.TwUwagi_Ustawienia);
							}
							if (flag2)
							{
								produkt.Uwagi = asortyment.Uwagi;
							}
						}
						try
						{
							if (uiSettings.TwSymbolUDostawcy)
							{
								// With no main supplier, empty strings are written in place of the
								// symbol. The supplier signature and name blocks below do the
								// same.
								if (asortyment.DaneAsortymentuDostawcyPodstawowego != null)
								{
									if (flag)
									{
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.DaneAsortymentuDostawcyPodstawowego.Symbol, uiSettings.TwSymbolUDostawcy_Ustawienia);
									}
									if (flag2)
									{
										produkt.SymbolUDostawcy = asortyment.DaneAsortymentuDostawcyPodstawowego.Symbol;
									}
								}
								else
								{
									if (flag)
									{
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], "", uiSettings.TwSymbolUDostawcy_Ustawienia);
									}
									if (flag2)
									{
										produkt.SymbolUDostawcy = "";
									}
								}
							}
						}
						catch (Exception ex5)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania symbolu u dostawcy kartoteki \"" + asortyment.Symbol + "\": " + ex5.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						try
						{
							if (uiSettings.TwDostawca)
							{
								if (asortyment.DaneAsortymentuDostawcyPodstawowego != null)
								{
									if (flag)
									{
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.DaneAsortymentuDostawcyPodstawowego?.Podmiot?.Sygnatura?.PelnaSygnatura, uiSettings.TwDostawca_Ustawienia);
									}
									if (flag2)
									{
										produkt.Dostawca = asortyment.DaneAsortymentuDostawcyPodstawowego?.Podmiot?.Sygnatura?.PelnaSygnatura;
									}
								}
								else
								{
									if (flag)
									{
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], "", uiSettings.TwDostawca_Ustawienia);
									}
									if (flag2)
									{
										produkt.Dostawca = "";
									}
								}
							}
						}
						catch (Exception ex6)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania dostawcy kartoteki \"" + asortyment.Symbol + "\": " + ex6.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						try
						{
							if (uiSettings.TwDostawcaNazwa)
							{
								if (asortyment.DaneAsortymentuDostawcyPodstawowego != null)
								{
									if (flag)
									{
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.DaneAsortymentuDostawcyPodstawowego?.Podmiot?.NazwaSkrocona, uiSettings.TwDostawcaNazwa_Ustawienia);
									}
									if (flag2)
									{
										produkt.DostawcaNazwa = asortyment.DaneAsortymentuDostawcyPodstawowego?.Podmiot?.NazwaSkrocona;
									}
								}
								else
								{
									if (flag)
									{
									    ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], "", uiSettings.TwDostawcaNazwa_Ustawienia);
									}
									if (flag2)
									{
										produkt.DostawcaNazwa = "";
									}
								}
							}
						}
						catch (Exception ex7)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania dostawcy kartoteki \"" + asortyment.Symbol + "\": " + ex7.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						try
						{
							if (uiSettings.TwSymbolUProducenta)
							{
								// Producent() is called again in each of the three producer
								// blocks. Each block handles a null result on its own.
								DaneAsortymentuDlaPodmiotu daneAsortymentuDlaPodmiotu = asortyment.Producent();
								if(daneAsortymentuDlaPodmiotu != null)
								{
									if (flag)
									{
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], daneAsortymentuDlaPodmiotu.Symbol, uiSettings.TwSymbolUProducenta_Ustawienia);
									}
									if (flag2)
									{
										produkt.SymbolUProducenta = daneAsortymentuDlaPodmiotu.Symbol;
									}
								}
								else
								{
									if (flag)
									{
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], "", uiSettings.TwSymbolUProducenta_Ustawienia);
									}
									if (flag2)
									{
										produkt.SymbolUProducenta = "";
									}
								}
							}
						}
						catch (Exception ex8)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania symbolu u producenta kartoteki \"" + asortyment.Symbol + "\": " + ex8.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						try
						{
							if (uiSettings.TwProducent)
							{
								DaneAsortymentuDlaPodmiotu daneAsortymentuDlaPodmiotu2 = asortyment.Producent();

								if (daneAsortymentuDlaPodmiotu2 != null)
								{
									if (flag)
									{
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], daneAsortymentuDlaPodmiotu2.Podmiot?.Sygnatura?.PelnaSygnatura, uiSettings.TwProducent_Ustawienia);
									}
									if (flag2)
									{
										produkt.Producent = daneAsortymentuDlaPodmiotu2.Podmiot?.Sygnatura?.PelnaSygnatura;
									}
								}
								else
								{
									if (flag)
									{
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], "", uiSettings.TwProducent_Ustawienia);
									}
									if (flag2)
									{
										produkt.Producent = "";
									}
								}
							}
						}
						catch (Exception ex9)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania producenta kartoteki \"" + asortyment.Symbol + "\": " + ex9.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						try
						{
							if (uiSettings.TwProducentNazwa)
							{
								DaneAsortymentuDlaPodmiotu daneAsortymentuDlaPodmiotu3 = asortyment.Producent();
								if (daneAsortymentuDlaPodmiotu3 != null)
								{
									if (flag)
									{
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], daneAsortymentuDlaPodmiotu3.Podmiot?.NazwaSkrocona, uiSettings.TwProducentNazwa_Ustawienia);
									}
									if (flag2)
									{
										produkt.ProducentNazwa = daneAsortymentuDlaPodmiotu3.Podmiot?.NazwaSkrocona;
									}
								}
								else
								{
									if (flag)
									{
										ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], "", uiSettings.TwProducentNazwa_Ustawienia);
									}
									if (flag2)
									{
										produkt.ProducentNazwa = "";
									}
								}
							}
						}
						catch (Exception ex10)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania producenta kartoteki \"" + asortyment.Symbol + "\": " + ex10.Message, ERodzajInfo.Blad));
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
								if (flag)
								{
									ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], jm, uiSettings.TwJm_Ustawienia);
								}
								if (flag2)
								{
									produkt.Jm = jm;
								}
							}
						}
						catch (Exception ex11)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania jednostki miary kartoteki \"" + asortyment.Symbol + "\": " + ex11.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						try
						{
							if (uiSettings.TwStawkaVAT)
							{
								string stawkaVat = asortyment.StawkaVatSprzedaz.Symbol;
								if (flag)
								{
									ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], stawkaVat, uiSettings.TwStawkaVAT_Ustawienia);
								}
								if (flag2)
								{
									produkt.StawkaVAT = stawkaVat;
								}
							}
						}
						catch (Exception ex12)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania stawki VAT kartoteki \"" + asortyment.Symbol + "\": " + ex12.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						try
						{
							if (uiSettings.TwKodKreskowy)
							{
								if (flag)
								{
									ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.PodstawowaJednostkaMiaryAsortymentu?.PodstawowyKodKreskowy?.Kod, uiSettings.TwKodKreskowy_Ustawienia);
								}
								if (flag2)
								{
									produkt.KodKreskowy = asortyment.PodstawowaJednostkaMiaryAsortymentu?.PodstawowyKodKreskowy?.Kod;
								}
							}
						}
						catch (Exception ex13)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania kodu kreskowego kartoteki \"" + asortyment.Symbol + "\": " + ex13.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						try
						{
							if (uiSettings.TwMasa)
							{
								decimal? masa = asortyment.PodstawowaJednostkaMiaryAsortymentu.Masa;
								if (flag)
								{
									// Weight and volume go to the cell as they are, but to XML as
									// text. A null value gives a null string in the XML.
									ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], masa, uiSettings.TwMasa_Ustawienia);
								}
								if (flag2)
								{
									produkt.Masa = masa?.ToString();
								}
							}
						}
						catch (Exception ex14)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania masy kartoteki \"" + asortyment.Symbol + "\": " + ex14.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						try
						{
							if (uiSettings.TwObjetosc)
							{
								decimal? objetosc = asortyment.PodstawowaJednostkaMiaryAsortymentu.Objetosc;
								if (flag)
								{
									ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], objetosc, uiSettings.TwObjetosc_Ustawienia);
								}
								if (flag2)
								{
									produkt.Objetosc = objetosc?.ToString();
								}
							}
						}
						catch (Exception ex15)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania objętości kartoteki \"" + asortyment.Symbol + "\": " + ex15.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						try
						{
							if (uiSettings.TwCenaKartotekowa)
							{
								if (flag)
								{
									ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.CenaEwidencyjna, uiSettings.TwCenaKartotekowa_Ustawienia);
								}
								if (flag2)
								{
									produkt.CenaKartotekowa = asortyment.CenaEwidencyjna.ToString();
								}
							}
						}
						catch (Exception ex16)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania ceny ewidencyjnej kartoteki \"" + asortyment.Symbol + "\": " + ex16.Message, ERodzajInfo.Blad));
							kolumnaRow++;
						}
						try
						{
							if (uiSettings.TwCena1)
							{
								// The price is taken from the first price list entry whose price
								// list Id matches the configured one. A null Cennik on any entry
								// would throw and end up in the catch below.
								PozycjaCennika pozycjaCennika = asortyment.PozycjeCennika
									.Where(delegate(PozycjaCennika x)
									{
										return x.Cennik.Id == uiSettings.TwCena1_Id;
									})
									.FirstOrDefault();
								if (pozycjaCennika != null)
								{
									if (flag)
									{
										excelWorksheet.Cells[globalWiersz, kolumnaRow++].Value = pozycjaCennika.CenaNetto;
										if (uiSettings.TwCenyBrutto)
										{
											excelWorksheet.Cells[globalWiersz, kolumnaRow++].Value = pozycjaCennika.CenaBrutto;
										}
									}
									if (flag2)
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
									if (flag)
									{
										// When the record is not in the chosen price list, zero is
										// written for net and, if enabled, for gross. This keeps
										// the columns lined up.
										excelWorksheet.Cells[globalWiersz, kolumnaRow++].Value = 0;
										if (uiSettings.TwCenyBrutto)
										{
											excelWorksheet.Cells[globalWiersz, kolumnaRow++].Value = 0;
										}
									}
									if (flag2)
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
						catch (Exception ex17)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania ceny 1 kartoteki \"" + asortyment.Symbol + "\": " + ex17.Message, ERodzajInfo.Blad));
							kolumnaRow += uiSettings.TwCenyBrutto ? 2 : 1;
						}
						try
						{
							if (uiSettings.TwCena2)
							{
								PozycjaCennika pozycjaCennika2 = asortyment.PozycjeCennika.Where(delegate(PozycjaCennika x)
								{
									 return x.Cennik.Id == uiSettings.TwCena2_Id;
								 })
									.FirstOrDefault();
								if (pozycjaCennika2 != null)
								{
									if (flag)
									{
										excelWorksheet.Cells[globalWiersz, kolumnaRow++].Value = pozycjaCennika2.CenaNetto;
										if (uiSettings.TwCenyBrutto)
										{
											excelWorksheet.Cells[globalWiersz, kolumnaRow++].Value = pozycjaCennika2.CenaBrutto;
										}
									}
									if (flag2)
									{
										produkt.Cena2 = pozycjaCennika2.CenaNetto.ToString();
										if (uiSettings.TwCenyBrutto)
										{
											produkt.Cena2Brutto = pozycjaCennika2.CenaBrutto.ToString();
										}
									}
								}
								else
								{
									if (flag)
									{
										excelWorksheet.Cells[globalWiersz, kolumnaRow++].Value = 0;
										if (uiSettings.TwCenyBrutto)
										{
											excelWorksheet.Cells[globalWiersz, kolumnaRow++].Value = 0;
										}
									}
									if (flag2)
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
						catch (Exception ex18)
						{
							backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd podczas odczytywania ceny 2 kartoteki \"" + asortyment.Symbol + "\": " + ex18.Message, ERodzajInfo.Blad));
							kolumnaRow += uiSettings.TwCenyBrutto ? 2 : 1;
						}
						if (uiSettings.TwPole1)
						{
							if (flag)
							{
								// Custom fields are read without a try block. A failure here goes
								// to the outer catch and drops the rest of the record.
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.PolaWlasne.PoleWlasne1, uiSettings.TwPole1_Ustawienia);
							}
							if (flag2)
							{
								produkt.Pole1 = asortyment.PolaWlasne.PoleWlasne1;
							}
						}
						if (uiSettings.TwPole2)
						{
							if (flag)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.PolaWlasne.PoleWlasne2, uiSettings.TwPole2_Ustawienia);
							}
							if (flag2)
							{
								produkt.Pole2 = asortyment.PolaWlasne.PoleWlasne2;
							}
						}
						if (uiSettings.TwPole3)
						{
							if (flag)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.PolaWlasne.PoleWlasne3, uiSettings.TwPole3_Ustawienia);
							}
							if (flag2)
							{
								produkt.Pole3 = asortyment.PolaWlasne.PoleWlasne3;
							}
						}
						if (uiSettings.TwPole4)
						{
							if (flag)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.PolaWlasne.PoleWlasne4, uiSettings.TwPole4_Ustawienia);
							}
							if (flag2)
							{
								produkt.Pole4 = asortyment.PolaWlasne.PoleWlasne4;
							}
						}
						if (uiSettings.TwPole5)
						{
							if (flag)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.PolaWlasne.PoleWlasne5, uiSettings.TwPole5_Ustawienia);
							}
							if (flag2)
							{
								produkt.Pole5 = asortyment.PolaWlasne.PoleWlasne5;
							}
						}
						if (uiSettings.TwPole6)
						{
							if (flag)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.PolaWlasne.PoleWlasne6, uiSettings.TwPole6_Ustawienia);
							}
							if (flag2)
							{
								produkt.Pole6 = asortyment.PolaWlasne.PoleWlasne6;
							}
						}
						if (uiSettings.TwPole7)
						{
							if (flag)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.PolaWlasne.PoleWlasne7, uiSettings.TwPole7_Ustawienia);
							}
							if (flag2)
							{
								produkt.Pole7 = asortyment.PolaWlasne.PoleWlasne7;
							}
						}
						if (uiSettings.TwPole8)
						{
							if (flag)
							{
								ZastosujStylDanych(excelWorksheet.Cells[globalWiersz, kolumnaRow++], asortyment.PolaWlasne.PoleWlasne8, uiSettings.TwPole8_Ustawienia);
							}
							if (flag2)
							{
								produkt.Pole8 = asortyment.PolaWlasne.PoleWlasne8;
							}
						}
						produkt.Stany = new List<StanMag>();
						// Stock is read once per warehouse, in the same order as the warehouse
						// header columns.
						foreach (string item2 in uiSettings.TwStany_Magazyny)
						{
							decimal num2 = WczytajStanMag(asortyment, item2);
							string text5 = num2.ToString();
							// In info-only mode the number is replaced with "Dostepny" when stock
							// is above zero and "Niedostepny" otherwise. A stock of 0 or below
							// gives "Niedostepny".
							if (uiSettings.TwStany_TylkoInfo)
							{
								text5 = ((num2 > 0) ? "Dostepny" : "Niedostepny");
							}
							produkt.Stany.Add(new StanMag
							{
								Magazyn = item2,
								Ilosc = text5
							});
							if (flag)
							{
								excelWorksheet.Cells[globalWiersz, kolumnaRow++].Value = text5;
							}
						}
						// num is the total worked out at the start of the iteration, so it agrees
						// with the zero-stock check above.
						string stan = num.ToString();
						if (uiSettings.TwStany_TylkoInfo)
						{
							stan = ((num > 0) ? "Dostepny" : "Niedostepny");
						}
						if (flag)
						{
							excelWorksheet.Cells[globalWiersz, kolumnaRow++].Value = stan;
						}
						if (flag2)
						{
							produkt.Stan = stan;
						}
						// The product is added even when only the spreadsheet output is on. In
						// that case its fields stay unset except for the stock entries.
						plikXml.Lista.Add(produkt);
					}
					catch (Exception ex19)
					{
						// A failure here drops the rest of this record only. The loop goes on with
						// the next ID.
						backgroundWorker1.ReportProgress(0, new WiadomoscLoga("Błąd eksportu przy ID=" + idsTw[i] + ": " + ex19.Message, ERodzajInfo.Blad));
					}
					finally
					{
						// Runs for every iteration, including skips and errors, so each processed
						// ID moves the sheet down one row.
						globalWiersz++;
						// Progress is the share of IDs handled so far. For example, 3 of 8 gives
						// 0.375, reported as 37, because ToInt32 cuts off the fraction.
						decimal num4 = decimal.Divide(i + 1, idsTw.Count);
						backgroundWorker1.ReportProgress(decimal.ToInt32(num4 * 100m));
						try
						{
							// The reference is cleared so the next iteration cannot reuse the
							// previous record if its lookup fails.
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
