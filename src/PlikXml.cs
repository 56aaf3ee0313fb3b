/*
 * Holds the shape of the export XML. PlikXml is the root, and its Lista carries one Produkt per
 * item. Every value of a Produkt is a string. A product's warehouse stock goes either into the
 * Stany list of StanMag entries or into the single Stan value.
 */
using System.Collections.Generic;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Plik XML eksportu: lista towarów zapisywana przez XmlSerializer.
    /// </summary>
    public class PlikXml
    {
        /// <summary>
        /// Starts as an empty list, so a root with no products still serializes and callers can Add
        /// without a null check.
        /// </summary>
        public List<Produkt> Lista { get; set; } = new List<Produkt>();
    }

    /// <summary>
    /// Towar w pliku XML; wypełniane są tylko pola kolumn włączonych w ustawieniach.
    /// </summary>
    public class Produkt
    {
        /// <summary>
        /// Prices, mass, volume and VAT are all strings too, so whatever number formatting they
        /// carry is decided where they are filled, not here.
        /// </summary>
        public string Symbol { get; set; }
        public string Nazwa { get; set; }
        public string Opis { get; set; }
        public string Charakterystyka { get; set; }
        public string Grupa { get; set; }
        public string Uwagi { get; set; }
        public string SymbolUDostawcy { get; set; }
        public string Dostawca { get; set; }
        public string DostawcaNazwa { get; set; }
        public string SymbolUProducenta { get; set; }
        public string Producent { get; set; }
        public string ProducentNazwa { get; set; }
        public string Jm { get; set; }
        public string StawkaVAT { get; set; }
        public string KodKreskowy { get; set; }
        public string Masa { get; set; }
        public string Objetosc { get; set; }
        public string CenaKartotekowa { get; set; }
        public string Cena1 { get; set; }
        public string Cena1Brutto { get; set; }
        public string Cena2 { get; set; }
        public string Cena2Brutto { get; set; }
        public string Pole1 { get; set; }
        public string Pole2 { get; set; }
        public string Pole3 { get; set; }
        public string Pole4 { get; set; }
        public string Pole5 { get; set; }
        public string Pole6 { get; set; }
        public string Pole7 { get; set; }
        public string Pole8 { get; set; }
        /// <summary>
        /// Stany stays null unless set, and XmlSerializer leaves a null member out, so a product
        /// without it has no Stany element.
        /// </summary>
        public List<StanMag> Stany { get; set; }
        public string Stan { get; set; }
    }

    /// <summary>
    /// Stan towaru w jednym magazynie (liczba albo "Dostepny" / "Niedostepny").
    /// </summary>
    public class StanMag
    {
        public string Magazyn { get; set; }
        public string Ilosc { get; set; }
    }
}
