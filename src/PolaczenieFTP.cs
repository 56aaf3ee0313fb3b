using System;
using System.IO;
using System.Net;

#pragma warning disable SYSLIB0014 // FtpWebRequest: klient FTP (i jawnego FTPS) samego .NET
namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Miejsce docelowe eksportu na serwerze FTP. Ustawienie serwera łączy adres, opcjonalny port
    /// i folder, np. "adres-serwera.pl:21/katalog"; ssl oznacza jawne FTPS.
    /// </summary>
    public class PolaczenieFTP
    {
        private readonly Uri adresFolderu;
        private readonly NetworkCredential dostep;
        private readonly bool ssl;

        public PolaczenieFTP() : this("", "", "", false)
        {
        }

        public PolaczenieFTP(string serwer, string uzytkownik, string haslo, bool ssl) : this(serwer, uzytkownik, haslo, ssl, "")
        {
        }

        /// <summary>
        /// podkatalog, jeśli niepusty, jest folderem wewnątrz folderu z ustawienia serwera.
        /// </summary>
        public PolaczenieFTP(string serwer, string uzytkownik, string haslo, bool ssl, string podkatalog)
        {
            string sciezka = (serwer ?? "").Trim().TrimEnd('/') + "/";
            if (!string.IsNullOrWhiteSpace(podkatalog))
                sciezka += podkatalog.Trim('/') + "/";
            if (!sciezka.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase))
                sciezka = "ftp://" + sciezka;
            Uri.TryCreate(sciezka, UriKind.Absolute, out adresFolderu);
            dostep = new NetworkCredential(uzytkownik, haslo);
            this.ssl = ssl;
        }

        /// <summary>
        /// True, gdy serwer przyjmuje login i hasło oraz ma folder docelowy; false, gdy odmawia.
        /// </summary>
        public bool SprawdzPolaczenie()
        {
            try
            {
                using (var odpowiedz = Zadanie(adresFolderu, WebRequestMethods.Ftp.ListDirectory).GetResponse())
                    return true;
            }
            catch (WebException)
            {
                return false;
            }
        }

        /// <summary>
        /// Wysyła plik lokalny do folderu docelowego pod podaną nazwą, nadpisując plik o tej nazwie.
        /// </summary>
        public void WyslijPlik(string sciezkaLokalna, string nazwaZdalna)
        {
            var zadanie = Zadanie(new Uri(adresFolderu, Uri.EscapeDataString(nazwaZdalna)), WebRequestMethods.Ftp.UploadFile);
            using (var plik = File.OpenRead(sciezkaLokalna))
            using (var strumien = zadanie.GetRequestStream())
                plik.CopyTo(strumien);
            using (zadanie.GetResponse()) { }
        }

        /// <summary>
        /// Folder tego procesu na pliki przygotowane do wysłania; kończy się separatorem, bo
        /// wywołujący dopisują do niego nazwę pliku.
        /// </summary>
        public string PobierzKatalogTemp()
        {
            return Path.Combine(Path.GetTempPath(), "NexoEksporterStanow_FTP", Environment.ProcessId.ToString()) + Path.DirectorySeparatorChar;
        }

        public void WyczyscTemp()
        {
            if (Directory.Exists(PobierzKatalogTemp()))
                Directory.Delete(PobierzKatalogTemp(), true);
        }

        private FtpWebRequest Zadanie(Uri adres, string metoda)
        {
            if (adres == null)
                throw new UriFormatException("Niepoprawny adres serwera FTP.");
            var zadanie = (FtpWebRequest)WebRequest.Create(adres);
            zadanie.Method = metoda;
            zadanie.Credentials = dostep;
            zadanie.EnableSsl = ssl;
            zadanie.UseBinary = true;
            zadanie.KeepAlive = false;
            return zadanie;
        }
    }
}
