// Zastępnik (stand-in) Sfery InsERT (API Subiekta nexo PRO): program-host, którego tu nie ma.
// Zawiera tylko typy i członków wywoływanych przez program; dane podmiotu wczytuje przy otwarciu
// uchwytu z pliku DaneSfery.xml obok programu (bez pliku słowniki i kartoteki są puste).
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using InsERT.Moria.Asortymenty;
using InsERT.Moria.CennikiICeny;
using InsERT.Moria.Klienci;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.ModelOrganizacyjny;
using InsERT.Moria.PolaWlasne;
using InsERT.Mox.Product;
using Microsoft.Data.SqlClient;

namespace InsERT.Mox.Product
{
    public enum ProductId
    {
        Subiekt
    }
}

namespace InsERT.Moria.Sfera
{
    public class DanePolaczenia
    {
        internal SqlConnectionStringBuilder ParametrySql { get; } = new SqlConnectionStringBuilder { TrustServerCertificate = true, Encrypt = false };

        public static DanePolaczenia Jawne(string serwer, string baza)
        {
            return Jawne(serwer, baza, true, null, null);
        }

        public static DanePolaczenia Jawne(string serwer, string baza, bool autentykacjaWindows, string uzytkownik, string haslo)
        {
            var dane = new DanePolaczenia();
            dane.ParametrySql.DataSource = serwer;
            dane.ParametrySql.InitialCatalog = baza;
            dane.ParametrySql.IntegratedSecurity = autentykacjaWindows;
            if (!autentykacjaWindows)
            {
                dane.ParametrySql.UserID = uzytkownik ?? "";
                dane.ParametrySql.Password = haslo ?? "";
            }
            return dane;
        }
    }

    public class MenedzerPolaczen
    {
        /// <summary>
        /// The produkt argument is ignored in this stub and no connection is opened, because Uchwyt
        /// only creates the SqlConnection. The real Sfera starts the named product on the database.
        /// </summary>
        public Uchwyt Polacz(DanePolaczenia dane, ProductId produkt)
        {
            return new Uchwyt(dane);
        }
    }

    /// <summary>
    /// Uchwyt otwartej Sfery. Logowanie operatora jest tu tylko przepuszczeniem niepustego loginu:
    /// zastępnik nie zna operatorów podmiotu.
    /// </summary>
    public class Uchwyt : IDisposable
    {
        private readonly SqlConnection polaczenie;
        private readonly ObiektySfery obiekty;

        internal Uchwyt(DanePolaczenia dane)
        {
            polaczenie = new SqlConnection(dane.ParametrySql.ConnectionString);
            var daneSfery = new DaneSfery();
            string plik = Path.Combine(AppContext.BaseDirectory, "DaneSfery.xml");
            if (File.Exists(plik))
                using (var strumien = File.OpenRead(plik))
                    daneSfery = (DaneSfery)new XmlSerializer(typeof(DaneSfery)).Deserialize(strumien);
            obiekty = new ObiektySfery(daneSfery);
        }

        public bool SprawdzHaslo(string login, string haslo)
        {
            return !string.IsNullOrEmpty(login);
        }

        public bool ZalogujOperatora(string login, string haslo)
        {
            return !string.IsNullOrEmpty(login);
        }

        /// <summary>
        /// This stub serves every T with the one ObiektySfery object, so asking for a T that it
        /// does not implement throws InvalidCastException.
        /// </summary>
        public T PodajObiektTypu<T>()
        {
            return (T)(object)obiekty;
        }

        public SqlConnection PodajPolaczenie()
        {
            return polaczenie;
        }

        public void Dispose()
        {
            polaczenie.Dispose();
        }
    }

    /// <summary>
    /// Dane podmiotu w pliku DaneSfery.xml: korzeń pliku, czytany przez XmlSerializer.
    /// </summary>
    public class DaneSfery
    {
        public MojaFirma MojaFirma { get; set; }
        public List<Magazyn> Magazyny { get; set; } = new List<Magazyn>();
        public List<Cennik> Cenniki { get; set; } = new List<Cennik>();
        public List<GrupaAsortymentu> Grupy { get; set; } = new List<GrupaAsortymentu>();
        public List<CechaAsortymentu> Cechy { get; set; } = new List<CechaAsortymentu>();
        public List<ProstePoleWlasne> PolaWlasne { get; set; } = new List<ProstePoleWlasne>();
        public List<Asortyment> Asortymenty { get; set; } = new List<Asortyment>();
    }

    /// <summary>
    /// Menedżery obiektów Sfery nad danymi wczytanymi z pliku.
    /// </summary>
    internal class ObiektySfery : IAsortymenty, ICechyAsortymentu, IGrupyAsortymentu, ICenniki, IMagazyny, IPodmioty, IPolaWlasnePodstawowe
    {
        private readonly DaneObiektow<Asortyment> asortymenty;
        private readonly DaneObiektow<CechaAsortymentu> cechy;
        private readonly DaneObiektow<GrupaAsortymentu> grupy;
        private readonly DaneObiektow<Cennik> cenniki;
        private readonly DaneObiektow<Magazyn> magazyny;
        private readonly List<ProstePoleWlasne> polaWlasne;
        private readonly IMojaFirma mojaFirma;

        internal ObiektySfery(DaneSfery dane)
        {
            asortymenty = new DaneObiektow<Asortyment>(dane.Asortymenty);
            cechy = new DaneObiektow<CechaAsortymentu>(dane.Cechy);
            grupy = new DaneObiektow<GrupaAsortymentu>(dane.Grupy);
            cenniki = new DaneObiektow<Cennik>(dane.Cenniki);
            magazyny = new DaneObiektow<Magazyn>(dane.Magazyny);
            polaWlasne = dane.PolaWlasne;
            mojaFirma = dane.MojaFirma;
        }

        DaneObiektow<Asortyment> IAsortymenty.Dane => asortymenty;
        DaneObiektow<CechaAsortymentu> ICechyAsortymentu.Dane => cechy;
        DaneObiektow<GrupaAsortymentu> IGrupyAsortymentu.Dane => grupy;
        DaneObiektow<Cennik> ICenniki.Dane => cenniki;
        DaneObiektow<Magazyn> IMagazyny.Dane => magazyny;

        public IMojaFirma ZnajdzMojaFirme()
        {
            return mojaFirma;
        }

        public IEnumerable<IProstePoleWlasne> PobierzProstePolaWlasne<T>()
        {
            return polaWlasne;
        }
    }

    public class DaneObiektow<T>
    {
        private readonly List<T> rekordy;

        internal DaneObiektow(List<T> rekordy)
        {
            this.rekordy = rekordy;
        }

        public IEnumerable<T> Wszystkie()
        {
            return rekordy;
        }
    }
}
