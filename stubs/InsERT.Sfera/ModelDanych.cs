// Zastępnik (stand-in) Sfery InsERT (API Subiekta nexo PRO): klasy modelu danych z tymi
// członkami, które czyta program.
using System.Collections.Generic;

namespace InsERT.Moria.ModelDanych
{
    public class Asortyment
    {
        public int Id { get; set; }
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public string Opis { get; set; }
        public string PelnaCharakterystyka { get; set; }
        public string Uwagi { get; set; }
        public GrupaAsortymentu Grupa { get; set; }
        public List<CechaAsortymentu> Cechy { get; set; } = new List<CechaAsortymentu>();
        public bool SerwisAukcyjny { get; set; }
        public bool SklepInternetowy { get; set; }
        public bool SprzedazMobilna { get; set; }
        public DaneAsortymentuDlaPodmiotu DaneAsortymentuDostawcyPodstawowego { get; set; }
        public DaneAsortymentuDlaPodmiotu DaneAsortymentuProducenta { get; set; }
        public JednostkaMiaryAsortymentu PodstawowaJednostkaMiaryAsortymentu { get; set; }
        public StawkaVat StawkaVatSprzedaz { get; set; }
        public decimal CenaEwidencyjna { get; set; }
        public List<PozycjaCennika> PozycjeCennika { get; set; } = new List<PozycjaCennika>();
        public PolaWlasneAsortymentu PolaWlasne { get; set; } = new PolaWlasneAsortymentu();
        public List<StanMagazynu> StanyMagazynowe { get; set; } = new List<StanMagazynu>();

        public DaneAsortymentuDlaPodmiotu Producent()
        {
            return DaneAsortymentuProducenta;
        }
    }

    public class GrupaAsortymentu
    {
        public int Id { get; set; }
        public string Nazwa { get; set; }
    }

    public class CechaAsortymentu
    {
        public int Id { get; set; }
        public string Nazwa { get; set; }
    }

    public class Magazyn
    {
        public int Id { get; set; }
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public bool MagazynGlowny { get; set; }
    }

    public class StanMagazynu
    {
        public Magazyn Magazyn { get; set; }
        public decimal IloscDostepna { get; set; }
        public decimal IloscZarezerwowanaIlosciowo { get; set; }
        public decimal IloscZarezerwowanaDostawowo { get; set; }
    }

    public class Cennik
    {
        public int Id { get; set; }
        public string Tytul { get; set; }
    }

    public class PozycjaCennika
    {
        public Cennik Cennik { get; set; }
        public decimal CenaNetto { get; set; }
        public decimal CenaBrutto { get; set; }
    }

    public class JednostkaMiaryAsortymentu
    {
        public JednostkaMiary JednostkaMiary { get; set; }
        public KodKreskowy PodstawowyKodKreskowy { get; set; }
        public decimal? Masa { get; set; }
        public decimal? Objetosc { get; set; }
    }

    public class JednostkaMiary
    {
        public string Symbol { get; set; }
    }

    public class KodKreskowy
    {
        public string Kod { get; set; }
    }

    public class StawkaVat
    {
        public string Symbol { get; set; }
    }

    public class PolaWlasneAsortymentu
    {
        public string PoleWlasne1 { get; set; }
        public string PoleWlasne2 { get; set; }
        public string PoleWlasne3 { get; set; }
        public string PoleWlasne4 { get; set; }
        public string PoleWlasne5 { get; set; }
        public string PoleWlasne6 { get; set; }
        public string PoleWlasne7 { get; set; }
        public string PoleWlasne8 { get; set; }
    }

    public class DaneAsortymentuDlaPodmiotu
    {
        public string Symbol { get; set; }
        public Podmiot Podmiot { get; set; }
    }

    public class Podmiot
    {
        public string NazwaSkrocona { get; set; }
        public Sygnatura Sygnatura { get; set; }
        public string NIP { get; set; }
        public string NIPUE { get; set; }
        public string NIPSformatowany { get; set; }
    }

    public class Sygnatura
    {
        public string PelnaSygnatura { get; set; }
    }
}
