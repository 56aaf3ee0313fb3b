using InsERT.Moria.ModelDanych;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// A log entry either carries text and its kind, or only progress counts, depending on which
    /// constructor was used.
    /// </summary>
    public class WiadomoscLoga
    {
        public string Wiadomosc { get; private set; }
        public ERodzajInfo RodzajInfo { get; private set; }
        public int WykonanaOperacja { get; set; }
        public int SumaOperacji { get; set; }

        public WiadomoscLoga(string wiadomosc, ERodzajInfo rodzajInfo)
        {
            Wiadomosc = wiadomosc;
            RodzajInfo = rodzajInfo;
        }
        public WiadomoscLoga(int operacja, int sumaOperacji)
        {
            WykonanaOperacja = operacja;
            SumaOperacji = sumaOperacji;
        }
    }

    /// <summary>
    /// Minimalistyczny obiekt reprezentujący magazyn z zaznaczeniem
    /// </summary>
    public class WybranyMagazyn
    {
        public Magazyn Magazyn { get; set; }
        public bool Wybrany { get; set; }
        /// <summary>
        /// Null-conditional access, so a row without a warehouse shows empty symbol and name
        /// instead of throwing.
        /// </summary>
        public string Symbol => Magazyn?.Symbol;
        public string Nazwa => Magazyn?.Nazwa;
        public WybranyMagazyn() { }
    }
}
