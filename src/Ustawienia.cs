/*
 * Two XML-serializable profile shapes: one wrapping UstawieniaUI as a property, typed
 * ProfilEksportu, and one inheriting it, typed ProfilUstawien.
 */
using System.Runtime.CompilerServices;
using System.Xml.Serialization;

namespace Nexo_Import_Towarow_XLS
{
    [XmlType("ProfilEksportu")]
    public class LegacyProfilEksportu
    {
        public string NazwaProfilu { get; set; }
        public UstawieniaUI Ustawienia { get; set; } = new();
    }

    [XmlType("ProfilUstawien")]
    public class ProfilUstawien : UstawieniaUI
    {
        public string NazwaProfilu { get; set; }
    }
}
