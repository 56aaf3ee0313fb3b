/*
 * Carries a log entry: either a text message with its info kind or a progress pair of completed
 * and total operations.
 */
namespace Nexo_Import_Towarow_XLS
{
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
        /// <summary>
        /// Progress entries leave Wiadomosc null, because only the other constructor sets it.
        /// </summary>
        public WiadomoscLoga(int operacja, int sumaOperacji)
        {
            WykonanaOperacja = operacja;
            SumaOperacji = sumaOperacji;
        }
    }
}
