/*
 * Holds the add-on's shared static settings (version, links, folder paths, status colours) and the
 * helpers built on them. CzyWaznaLicencja fills the add-on descriptor, asks the licence service
 * for a licence and checks it against the key held in PodanyKlucz. ElevateApp restarts the program
 * as administrator with "dostosuj <pid>", and App's startup code waits for that process id to
 * exit. Static field initializers run in textual order, so the data folder path is set before the
 * licence service object that receives it is built.
 */
using ApiNexoDodatki;
using System;
using System.IO;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Media;

namespace Nexo_Import_Towarow_XLS
{
    public static class UstawieniaGlobalne
    {
        public static string Wersja = "3.0.0";
        public static string PromoLink = "http://www.dodatki.example/promo_launcher/nexo.php?dodatek=exp_tw_nexo";
        public static string LinkKup = "https://www.dodatki.example/moduly/nexo/eksporter_stanow.html#kup";
        public static string LinkPobierz = "https://www.dodatki.example/moduly/nexo/eksporter_stanow.html#pobieranie";
        public static string PodanyKlucz = "";
        public static string[] InfoOWersji;
        public static readonly string FolderUstawienUI = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Artoit\SNP_EXP_STANY";
        public static readonly string SciezkaUstawienUI = FolderUstawienUI + @"\ui.xml";
        public static string SciezkaAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        public static string SciezkaDoDanych = Path.Combine(SciezkaAppData, "ZENRILOR", "Subiekt nexo PRO - Eksporter Stanow");

        public static Brush KolorBledu = new SolidColorBrush(Color.FromArgb(255, 211, 5, 5));
        public static Brush KolorOstrzezenia = new SolidColorBrush(Color.FromArgb(255, 241, 147, 9)); // pomaranczowy
        public static Brush KolorSukces = new SolidColorBrush(Color.FromArgb(255, 8, 139, 32)); // zielony

        /// <summary>
        /// A single shared instance; every call to Pobierz_DaneDodatku overwrites its fields and
        /// returns the same object.
        /// </summary>
        private static DaneProgramu DaneDodatku = new DaneProgramu();
        
        public static DaneProgramu Pobierz_DaneDodatku()
        {
            DaneDodatku.Symbol = "expStany_NEXO";
            DaneDodatku.Wersja = Wersja;
            DaneDodatku.Nazwa = "Subiekt nexo PRO - Eksporter stanów magazynowych";

            return DaneDodatku;
        }

        public static bool CzyWaznaLicencja(string nip)
        {
            bool Dostep = false;
            try
            {
                // The "demo" tax number never grants access; it goes straight to returning false.
                if (nip != "demo")
                {
                    var Dodatek = Pobierz_DaneDodatku();

                    if (Dodatek != null)
                    {
                        Licencja lic = null;

                        // Up to five attempts: a thrown exception waits 5 s before retrying, while
                        // a null result retries at once.
                        for (var i = 0; i < 5; i++)
                        {
                            try
                            {
                                lic = ApiZenrilor.PobierzLicencjeNexo(nip, Dodatek.Symbol, PodanyKlucz);
                                if (lic != null)
                                    break;
                            }
                            catch (Exception) { System.Threading.Thread.Sleep(5000); }
                        }

                        // Access needs a non-empty licence key equal to the entered key, a WaznaDo
                        // not earlier than DataDzis, and a licence that is not blocked; any
                        // exception here or above ends in false.
                        if (lic.Klucz != null && lic.Klucz != "" && lic.Klucz == PodanyKlucz && lic.WaznaDo >= lic.DataDzis)
                        {
                            if (lic.Zablokowana == false)
                                Dostep = true;
                            else
                                Dostep = false;
                        }
                    }
                }
            }
            catch { }

            return Dostep;
        }
            
        [SupportedOSPlatform("windows")]
        public static bool IsAdministrator()
        {
            using (var identity = System.Security.Principal.WindowsIdentity.GetCurrent())
            {
                var principal = new System.Security.Principal.WindowsPrincipal(identity);
                return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
        }
        [SupportedOSPlatform("windows")]
        public static void ElevateApp()
        {
            var assemblyPath = Environment.ProcessPath;
            if (string.IsNullOrEmpty(assemblyPath))
            {
                MessageBox.Show("Nie można odnaleźć ścieżki do ponownego uruchomienia aplikacji.");
                return;
            }
            try
            {
                // The new process receives "dostosuj" followed by this process id, so its startup
                // can wait for this instance to close before it shows the window.
                string args = "dostosuj " + Environment.ProcessId;
                // Uruchom ponownie aplikację jako administrator
                RunAsElevated(assemblyPath, args);
                // Zamknij obecną instancję
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Nie udało się ponownie uruchomić aplikacji z wyższymi uprawnieniami: " + ex.Message);
            }
        }
        [SupportedOSPlatform("windows")]
        private static void RunAsElevated(string path, string args = "")
        {
            // The "runas" verb is honoured only through the shell, which is why UseShellExecute
            // must stay true.
            var process = new System.Diagnostics.ProcessStartInfo(path)
            {
                Arguments = args,
                Verb = "runas", // Ta opcja uruchamia proces jako administrator
                UseShellExecute = true
            };
            System.Diagnostics.Process.Start(process);
        }
        public static ApiZenrilor ApiZenrilor = new ApiZenrilor(SciezkaDoDanych);
    }
}
