using InsERT.Moria.ModelDanych;

namespace Nexo_Import_Towarow_XLS
{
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
