// Zastępnik (stand-in) biblioteki dodatków producenta (ApiNexoDodatki): klienta jego serwerów
// licencji, wersji i logów, których tu nie ma. Serwer licencji zawsze odmawia: zwraca licencję
// bez klucza, zablokowaną i wygasłą, więc każdy wywołujący idzie swoją ścieżką "brak licencji".
using System;

namespace ApiNexoDodatki
{
    public class ApiZenrilor
    {
        public ApiZenrilor(string sciezkaDanych)
        {
        }

        public Licencja PobierzLicencjeNexo(string nip, string symbol, string klucz, bool wymusPobranieZSerwera = false)
        {
            return BrakLicencji();
        }

        public Licencja PobierzLicencjeAllInNexo(string nip, bool wymusPobranieZSerwera)
        {
            return BrakLicencji();
        }

        public string[] PobierzInfoWersji(string symbol)
        {
            throw new NotSupportedException("Serwer wersji producenta nie jest tu dostępny.");
        }

        public string GetPublicIP()
        {
            throw new NotSupportedException("Usługa adresu IP producenta nie jest tu dostępna.");
        }

        public void WyslijLog(string symbol, string nip, string wersja, string ip, string host, string opis)
        {
        }

        private static Licencja BrakLicencji()
        {
            return new Licencja { Klucz = "", Zablokowana = true, ZablokowanaPowod = "", WaznaDo = DateTime.MinValue, DataDzis = DateTime.Today };
        }
    }

    public class Licencja
    {
        public string Klucz { get; set; }
        public DateTime WaznaDo { get; set; }
        public DateTime DataDzis { get; set; }
        public bool Zablokowana { get; set; }
        public string ZablokowanaPowod { get; set; }
        public bool CzyBezterminowa { get; set; }
    }

    public class DaneProgramu
    {
        public string Symbol { get; set; }
        public string Wersja { get; set; }
        public string Nazwa { get; set; }
    }
}
