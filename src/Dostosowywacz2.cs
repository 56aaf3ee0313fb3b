using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Dostosowuje program do wersji nexo podmiotu: pobiera z bazy podmiotu pakiety wersji
    /// PorzadanaWersja (archiwa zip z tabeli [InsLauncher].[Packages]) i zapisuje ich pliki
    /// w folderze programu, tak by biblioteki Sfery odpowiadały wersji podmiotu. Pliki samego
    /// programu (ListaDostosowywacza.PobierzListe) nigdy nie są nadpisywane.
    /// </summary>
    public static class Dostosowywacz2
    {
        public static string PorzadanaWersja = "";
        /// <summary>
        /// Błąd połączenia, zapytania lub inny błąd, który przerwał dostosowywanie; "" gdy go nie było.
        /// </summary>
        public static string BladDostosowywania = "";
        /// <summary>
        /// Pliki pakietów, których nie udało się zapisać; "" gdy zapisano wszystkie.
        /// </summary>
        public static string BledyPobierania = "";
        /// <summary>
        /// Postęp: numer zapisanego pakietu, liczba pakietów i nazwa pakietu.
        /// </summary>
        public static event Action<int, int, string> OnPostepPrac;

        public static void Dostosuj(string nazwaProgramu, string baza, string serwer, string user, string password, bool autentykacja)
        {
            BladDostosowywania = "";
            BledyPobierania = "";
            try
            {
                List<(string Nazwa, byte[] Zawartosc)> pakiety = PobierzPakiety(baza, serwer, user, password, autentykacja);
                if (pakiety.Count == 0)
                    throw new Exception("W bazie podmiotu nie ma pakietów nexo w wersji " + PorzadanaWersja + ".");

                ZapiszPakiety(pakiety, nazwaProgramu);
            }
            catch (Exception ex)
            {
                BladDostosowywania = ex.Message;
            }
        }

        /// <summary>
        /// Zapisuje pliki pakietów w folderze programu i zgłasza postęp po każdym pakiecie.
        /// </summary>
        internal static void ZapiszPakiety(List<(string Nazwa, byte[] Zawartosc)> pakiety, string nazwaProgramu)
        {
            List<string> plikiProgramu = ListaDostosowywacza.PobierzListe(nazwaProgramu);
            List<string> pomijajBlad = ListaDostosowywacza.PobierzListePomijajBlad();
            for (int i = 0; i < pakiety.Count; i++)
            {
                using (var archiwum = new ZipArchive(new MemoryStream(pakiety[i].Zawartosc)))
                {
                    foreach (ZipArchiveEntry plik in archiwum.Entries)
                    {
                        if (plik.Name == "" || plikiProgramu.Contains(plik.Name, StringComparer.OrdinalIgnoreCase))
                            continue;
                        try
                        {
                            plik.ExtractToFile(Path.Combine(AppContext.BaseDirectory, plik.Name), true);
                        }
                        catch (Exception)
                        {
                            // Pliki z tej listy trzyma uruchomiony program, więc ich błąd zapisu jest pomijany.
                            if (!pomijajBlad.Contains(plik.Name, StringComparer.OrdinalIgnoreCase))
                                BledyPobierania += (BledyPobierania == "" ? "" : ", ") + plik.Name;
                        }
                    }
                }
                OnPostepPrac?.Invoke(i + 1, pakiety.Count, pakiety[i].Nazwa);
            }
        }

        private static List<(string Nazwa, byte[] Zawartosc)> PobierzPakiety(string baza, string serwer, string user, string password, bool autentykacja)
        {
            if (!Version.TryParse(PorzadanaWersja, out Version wersja))
                throw new Exception("Nieznana wersja podmiotu: " + PorzadanaWersja);

            SqlConnectionStringBuilder parametrySql = new SqlConnectionStringBuilder();
            parametrySql.DataSource = serwer;
            parametrySql.IntegratedSecurity = autentykacja;
            if (!parametrySql.IntegratedSecurity)
            {
                parametrySql.UserID = user;
                parametrySql.Password = password;
            }
            parametrySql.TrustServerCertificate = true;
            parametrySql.Encrypt = false;

            var pakiety = new List<(string Nazwa, byte[] Zawartosc)>();
            using (SqlConnection con = new SqlConnection(parametrySql.ConnectionString))
            using (SqlCommand cmd = new SqlCommand("select Name, Content from [" + baza.Replace("]", "]]") + "].[InsLauncher].[Packages] " +
                "where VersionMajor = @major and VersionMinor = @minor and VersionBuild = @build and VersionRevision = @revision order by Name", con))
            {
                cmd.Parameters.AddWithValue("@major", wersja.Major);
                cmd.Parameters.AddWithValue("@minor", wersja.Minor);
                cmd.Parameters.AddWithValue("@build", wersja.Build);
                cmd.Parameters.AddWithValue("@revision", wersja.Revision);
                con.Open();
                using (SqlDataReader reader = cmd.ExecuteReader())
                    while (reader.Read())
                        pakiety.Add((reader.GetString(0), (byte[])reader[1]));
            }
            return pakiety;
        }
    }
}
