/*
 * Chooses how the application starts. On startup it first moves settings from the previous
 * version, then handles three cases: a restart after elevation ("dostosuj <pid>"), an interactive
 * run, or a batch run. A batch run needs "-serwer", "-baza" and "-login". Only one batch run per
 * profile is allowed, enforced by a named system mutex.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Nexo_Import_Towarow_XLS
{
    public partial class App : Application
    {
        /// <summary>
        /// Kept in a static field so the mutex stays owned for the lifetime of the process.
        /// </summary>
        private static Mutex _batchMutex;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            var argumenty = e.Args.ToList();

            // Ustawienia poprzedniej wersji programu są przenoszone raz, po jego aktualizacji,
            // zanim cokolwiek je odczyta.
            if (Nexo_Import_Towarow_XLS.Properties.Settings.Default.przeniesUstawienia)
            {
                Nexo_Import_Towarow_XLS.Properties.Settings.Default.Upgrade();
                Nexo_Import_Towarow_XLS.Properties.Settings.Default.przeniesUstawienia = false;
                Nexo_Import_Towarow_XLS.Properties.Settings.Default.Save();
            }

            // ponowne uruchomienie z uprawnieniami administratora
            if (argumenty.Any(x => x.ToLower() == "dostosuj"))
            {
                int indeks = argumenty.FindIndex(x => x.ToLower() == "dostosuj");
                // The pid must follow "dostosuj" and parse as an int; otherwise the window opens
                // without waiting.
                if (indeks >= 0 && indeks + 1 < argumenty.Count && int.TryParse(argumenty[indeks + 1], out int pid))
                {
                    try
                    {
                        // czekamy na zamknięcie poprzedniej instancji
                        var poprzedniProces = Process.GetProcessById(pid);
                        // Waits up to 5 s for the old instance, then kills it; a process that is
                        // already gone throws, and the catch ignores it.
                        if (!poprzedniProces.WaitForExit(5000))
                        {
                            poprzedniProces.Kill();
                            poprzedniProces.WaitForExit();
                        }
                    }
                    catch (Exception) { }
                }
                new StartWindow(true).ShowDialog();
                return;
            }

            // Option names compare case-insensitively; a repeated option keeps its last value.
            var parametry = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                for (var i = 0; i < e.Args.Length; i++)
                {
                    string nazwa = e.Args[i];
                    if (nazwa.StartsWith("-"))
                    {
                        string wartosc = null;
                        // A value is taken only if the next argument does not start with "-"; for
                        // "-baza -login jan", "-baza" gets "" and "-login" gets "jan".
                        if (i + 1 < e.Args.Length && !e.Args[i + 1].StartsWith("-"))
                        {
                            wartosc = e.Args[i + 1];
                            i++;
                        }
                        parametry[nazwa] = wartosc ?? string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Błąd podczas parsowania argumentów linii poleceń: " + ex.Message + "\n\nProgram uruchomi się w trybie normalnym.", "Błąd argumentów", MessageBoxButton.OK, MessageBoxImage.Error);
                parametry.Clear();
            }

            bool trybWsadowy = parametry.ContainsKey("-serwer") && parametry.ContainsKey("-baza") && parametry.ContainsKey("-login");

            if (trybWsadowy)
            {
                string profil = parametry.ContainsKey("-profil") ? parametry["-profil"] : "domyslny";
                // Slashes are removed from the profile name before it becomes part of the mutex
                // name.
                string nazwaMutexu = "NexoEksporterStanow_BatchProfile_" + profil.Replace("\\", "").Replace("/", "");
                // Ownership is requested at creation; utworzonoNowy is false when another process
                // already holds a mutex of this name.
                _batchMutex = new Mutex(true, nazwaMutexu, out bool utworzonoNowy);
                if (!utworzonoNowy)
                {
                    LogManager.InicjalizujLogowanieDoPliku("Batch_" + profil);
                    LogManager.Zaloguj("INFO: Instancja eksportu dla profilu '" + profil + "' już działa. Pomijam kolejne uruchomienie, aby uniknąć konfliktów.", false, null);
                    LogManager.ZakonczLogowanieDoPliku();
                    Application.Current.Shutdown();
                    return;
                }
            }

            if (!trybWsadowy)
            {
                new StartWindow(false).ShowDialog();
                return;
            }

            var okno = new StartWindow(parametry);
            // If the window reports that the batch run did not start, the application shuts down.
            if (!okno.UruchomionoWsadowo)
                Application.Current.Shutdown();
        }
    }
}
