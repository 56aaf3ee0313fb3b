// Zastępnik (stand-in) Sfery InsERT (API Subiekta nexo PRO): program-host, którego tu nie ma.
// Zawiera tylko typy i członków wywoływanych przez program; dane trzyma w pamięci, a że nic ich
// nie wczytuje, słowniki i kartoteki są puste.
using System;
using System.Collections.Generic;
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
        private readonly ObiektySfery obiekty = new ObiektySfery();

        internal Uchwyt(DanePolaczenia dane)
        {
            polaczenie = new SqlConnection(dane.ParametrySql.ConnectionString);
        }

        public bool SprawdzHaslo(string login, string haslo)
        {
            return !string.IsNullOrEmpty(login);
        }

        public bool ZalogujOperatora(string login, string haslo)
        {
            return !string.IsNullOrEmpty(login);
        }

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
    /// Menedżery obiektów Sfery nad danymi trzymanymi w pamięci.
    /// </summary>
    internal class ObiektySfery : IAsortymenty, ICechyAsortymentu, IGrupyAsortymentu, ICenniki, IMagazyny, IPodmioty, IPolaWlasnePodstawowe
    {
        private readonly DaneObiektow<Asortyment> asortymenty = new DaneObiektow<Asortyment>();
        private readonly DaneObiektow<CechaAsortymentu> cechy = new DaneObiektow<CechaAsortymentu>();
        private readonly DaneObiektow<GrupaAsortymentu> grupy = new DaneObiektow<GrupaAsortymentu>();
        private readonly DaneObiektow<Cennik> cenniki = new DaneObiektow<Cennik>();
        private readonly DaneObiektow<Magazyn> magazyny = new DaneObiektow<Magazyn>();
        private readonly List<IProstePoleWlasne> polaWlasne = new List<IProstePoleWlasne>();
        private IMojaFirma mojaFirma = null;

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
        private readonly List<T> rekordy = new List<T>();

        public IEnumerable<T> Wszystkie()
        {
            return rekordy;
        }
    }
}
