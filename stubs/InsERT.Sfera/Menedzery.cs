// Zastępnik (stand-in) Sfery InsERT (API Subiekta nexo PRO): interfejsy menedżerów obiektów,
// w przestrzeniach nazw, które importuje program.
using System.Collections.Generic;
using InsERT.Moria.ModelDanych;
using InsERT.Moria.Sfera;
using InsERT.Mox.ObiektyBiznesowe;

namespace InsERT.Mox.ObiektyBiznesowe
{
    public interface IObiektBiznesowy<T>
    {
        T Dane { get; }
    }
}

namespace InsERT.Moria.Asortymenty
{
    public interface IAsortymenty
    {
        DaneObiektow<Asortyment> Dane { get; }
    }

    public interface ICechyAsortymentu
    {
        DaneObiektow<CechaAsortymentu> Dane { get; }
    }

    public interface IGrupyAsortymentu
    {
        DaneObiektow<GrupaAsortymentu> Dane { get; }
    }
}

namespace InsERT.Moria.CennikiICeny
{
    public interface ICenniki
    {
        DaneObiektow<Cennik> Dane { get; }
    }
}

namespace InsERT.Moria.ModelOrganizacyjny
{
    public interface IMagazyny
    {
        DaneObiektow<Magazyn> Dane { get; }
    }
}

namespace InsERT.Moria.Klienci
{
    public interface IPodmioty
    {
        IMojaFirma ZnajdzMojaFirme();
    }

    public interface IMojaFirma : IObiektBiznesowy<Podmiot>
    {
    }

    public class MojaFirma : IMojaFirma
    {
        public Podmiot Dane { get; set; }
    }
}

namespace InsERT.Moria.PolaWlasne
{
    public interface IPolaWlasnePodstawowe
    {
        IEnumerable<IProstePoleWlasne> PobierzProstePolaWlasne<T>();
    }

    public interface IProstePoleWlasne
    {
        string NazwaPola { get; }
    }

    public class ProstePoleWlasne : IProstePoleWlasne
    {
        public string NazwaPola { get; set; }
    }
}
