/*
 * Tests Dostosowywacz2, whose state sits in static members that the tests set and read directly.
 * The first test points Dostosuj at a loopback port where no SQL Server listens. It checks that
 * the failure is reported in BladDostosowywania and that BledyPobierania is reset. The second test
 * feeds ZapiszPakiety two in-memory ZIP archives and checks four things in the test's base folder:
 * which entries are written, which are skipped, which write failure is reported, and which
 * progress events are raised for each package.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace Nexo_Import_Towarow_XLS.Testy
{
    public class Dostosowywacz2Testy
    {
        [Fact]
        public void Dostosuj_SerwerOdrzucaPolaczenie_UstawiaBladDostosowywania()
        {
            // The static fields are set first, so the test can see that Dostosuj clears the
            // earlier BledyPobierania value.
            Dostosowywacz2.PorzadanaWersja = "58.0.0.0";
            Dostosowywacz2.BledyPobierania = "stary błąd";

            // Port 1 on loopback has no SQL Server. The assertion only needs the resulting message
            // to mention SQL Server.
            Dostosowywacz2.Dostosuj("Nexo_Import_Towarow_XLS", "Nexo_Sklep", "tcp:127.0.0.1,1", "sa", "haslo", false);

            Assert.Contains("SQL Server", Dostosowywacz2.BladDostosowywania);
            Assert.Equal("", Dostosowywacz2.BledyPobierania);
        }

        [Fact]
        public void ZapiszPakiety_PomijaPlikiProgramuIZglaszaBledyZapisuPozaPomijanymi()
        {
            string folder = AppContext.BaseDirectory;
            // EPPlus.dll is read first, so the test can prove that the archive's copy of it did
            // not replace the file.
            byte[] epplus = File.ReadAllBytes(Path.Combine(folder, "EPPlus.dll"));
            // A directory with a DLL's name makes writing that file fail. Zablokowany.dll must be
            // reported. WebView2Loader.dll is blocked the same way but must not be reported, which
            // shows it is skipped.
            Directory.CreateDirectory(Path.Combine(folder, "Zablokowany.dll"));
            Directory.CreateDirectory(Path.Combine(folder, "WebView2Loader.dll"));
            var postep = new List<(int, int, string)>();
            Action<int, int, string> zapiszPostep = (idx, suma, opis) => postep.Add((idx, suma, opis));
            Dostosowywacz2.OnPostepPrac += zapiszPostep;
            Dostosowywacz2.BledyPobierania = "";
            try
            {
                // With two packages the progress calls are expected as (1, 2, "Sfera") and (2, 2,
                // "Inne"), meaning index, total and package name.
                Dostosowywacz2.ZapiszPakiety(new List<(string, byte[])>
                {
                    ("Sfera", Archiwum("InsERT.Sfera.Testowa.dll", "EPPlus.dll", "Eksporter.exe.config")),
                    ("Inne", Archiwum("Zablokowany.dll", "WebView2Loader.dll")),
                }, "Eksporter");

                Assert.Equal("zawartość InsERT.Sfera.Testowa.dll", File.ReadAllText(Path.Combine(folder, "InsERT.Sfera.Testowa.dll")));
                Assert.Equal(epplus, File.ReadAllBytes(Path.Combine(folder, "EPPlus.dll")));
                Assert.False(File.Exists(Path.Combine(folder, "Eksporter.exe.config")));
                Assert.Equal("Zablokowany.dll", Dostosowywacz2.BledyPobierania);
                Assert.Equal(new List<(int, int, string)> { (1, 2, "Sfera"), (2, 2, "Inne") }, postep);
            }
            finally
            {
                Dostosowywacz2.OnPostepPrac -= zapiszPostep;
                // Cleanup removes only what the test created. EPPlus.dll stays, because its bytes
                // are expected unchanged.
                File.Delete(Path.Combine(folder, "InsERT.Sfera.Testowa.dll"));
                Directory.Delete(Path.Combine(folder, "Zablokowany.dll"));
                Directory.Delete(Path.Combine(folder, "WebView2Loader.dll"));
            }
        }

        /// <summary>
        /// Each entry's text is "zawartość " followed by its own name, which is what the check on
        /// InsERT.Sfera.Testowa.dll expects.
        /// </summary>
        private static byte[] Archiwum(params string[] pliki)
        {
            using (var strumien = new MemoryStream())
            {
                using (var archiwum = new ZipArchive(strumien, ZipArchiveMode.Create))
                    foreach (string plik in pliki)
                        using (var zapis = new StreamWriter(archiwum.CreateEntry(plik).Open()))
                            zapis.Write("zawartość " + plik);
                // ToArray runs after the archive is disposed, since ZipArchive writes its central
                // directory only on dispose.
                return strumien.ToArray();
            }
        }
    }
}
