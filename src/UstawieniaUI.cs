/*
 * Holds the plain data types that describe export options and per-column header formatting, plus a
 * message carrier with progress fields. UstawieniaUI pairs most exported columns with an on/off
 * switch and an UstawieniaKolumny object whose header defaults to the column's display name. It
 * also holds the automatic run interval, the warehouse stock options, the disk and FTP targets
 * with their file formats, and the product filter choice. Defaults turn on Symbol, Nazwa, Jm, VAT
 * rate and barcode, disk export and the Excel format.
 */
using System.Collections.Generic;

namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Carries one message together with the product name, counters and flags that describe the
    /// item it concerns.
    /// </summary>
    class WiadomoscDoBG
    {
        public string wiadomosc { get; set; }
        public string nazwaTw { get; set; }
        public bool aktualizacja { get; set; }
        public int nr { get; set; }
        public bool sukces { get; set; }
        /// <summary>
        /// Unlike its neighbours this is a public field, not a property.
        /// </summary>
        public bool usuniety;
        public int suma { get; set; }
        
        /// <summary>
        /// Clears only the message text; the name, counters and flags keep their previous values.
        /// </summary>
        public void czyscMsg()
        {
            wiadomosc = null;   
        }
    }
    public class UstawieniaUI
    {
        // UI
        public bool UruchamiajEksportAutomatycznie { get; set; }
        /// <summary>
        /// Used with UruchamiajEksportAutomatycznie as the interval, in minutes, between automatic
        /// exports.
        /// </summary>
        public int UruchamiajEksportAutomatycznie_Minuty { get; set; }
        public bool PracujWTlePoWylaczeniu { get; set; }
        public bool NieNadpisujPlikow { get; set; }
        public bool NieEksportujZerowych { get; set; }

        /// <summary>
        /// Each column pairs a bool that includes it in the export with a matching _Ustawienia
        /// object whose header starts as the column's display name.
        /// </summary>
        public bool TwSymbol { get; set; } = true;
        public UstawieniaKolumny TwSymbol_Ustawienia { get; set; } = new UstawieniaKolumny("Symbol");

        public bool TwNazwa { get; set; } = true;
        public UstawieniaKolumny TwNazwa_Ustawienia { get; set; } = new UstawieniaKolumny("Nazwa");

        public bool TwOpis { get; set; }
        public UstawieniaKolumny TwOpis_Ustawienia { get; set; } = new UstawieniaKolumny("Opis");

        public bool TwCharakterystyka { get; set; }
        public UstawieniaKolumny TwCharakterystyka_Ustawienia { get; set; } = new UstawieniaKolumny("Charakterystyka");

        public bool TwGrupa { get; set; }
        public UstawieniaKolumny TwGrupa_Ustawienia { get; set; } = new UstawieniaKolumny("Grupa");

        public bool TwUwagi { get; set; }
        public UstawieniaKolumny TwUwagi_Ustawienia { get; set; } = new UstawieniaKolumny("Uwagi");

        public bool TwSymbolUDostawcy { get; set; }
        public UstawieniaKolumny TwSymbolUDostawcy_Ustawienia { get; set; } = new UstawieniaKolumny("Symbol u dostawcy");

        public bool TwSymbolUProducenta { get; set; }
        public UstawieniaKolumny TwSymbolUProducenta_Ustawienia { get; set; } = new UstawieniaKolumny("Symbol u producenta");

        public bool TwDostawca { get; set; }
        public UstawieniaKolumny TwDostawca_Ustawienia { get; set; } = new UstawieniaKolumny("Dostawca");
        public bool TwDostawcaNazwa { get; set; }
        public UstawieniaKolumny TwDostawcaNazwa_Ustawienia { get; set; } = new UstawieniaKolumny("Dostawca Nazwa");

        public bool TwProducent { get; set; }
        public UstawieniaKolumny TwProducent_Ustawienia { get; set; } = new UstawieniaKolumny("Producent");
        public bool TwProducentNazwa { get; set; }
        public UstawieniaKolumny TwProducentNazwa_Ustawienia { get; set; } = new UstawieniaKolumny("Producent Nazwa");

        public bool TwCenaKartotekowa { get; set; }
        public UstawieniaKolumny TwCenaKartotekowa_Ustawienia { get; set; } = new UstawieniaKolumny("Cena ewidencyjna");

        public bool TwCena1 { get; set; }
        public UstawieniaKolumny TwCena1_Ustawienia { get; set; } = new UstawieniaKolumny("Cena 1");
        /// <summary>
        /// Price columns also store which price to read; the defaults select price 1 and price 2.
        /// </summary>
        public int TwCena1_Id { get; set; } = 1;

        public bool TwCena2 { get; set; }
        public UstawieniaKolumny TwCena2_Ustawienia { get; set; } = new UstawieniaKolumny("Cena 2");
        public int TwCena2_Id { get; set; } = 2;

        public bool TwCenyBrutto { get; set; }

        public bool TwJm { get; set; } = true;
        public UstawieniaKolumny TwJm_Ustawienia { get; set; } = new UstawieniaKolumny("Jm");

        public bool TwStawkaVAT { get; set; } = true;
        public UstawieniaKolumny TwStawkaVAT_Ustawienia { get; set; } = new UstawieniaKolumny("Stawka VAT"); 

        public bool TwKodKreskowy { get; set; } = true;
        public UstawieniaKolumny TwKodKreskowy_Ustawienia { get; set; } = new UstawieniaKolumny("Kod kreskowy");

        public bool TwMasa { get; set; }
        public UstawieniaKolumny TwMasa_Ustawienia { get; set; } = new UstawieniaKolumny("Masa");

        public bool TwObjetosc { get; set; }
        public UstawieniaKolumny TwObjetosc_Ustawienia { get; set; } = new UstawieniaKolumny("Objętość");

        public bool TwPole1 { get; set; }
        public UstawieniaKolumny TwPole1_Ustawienia { get; set; } = new UstawieniaKolumny("Pole 1");

        public bool TwPole2 { get; set; }
        public UstawieniaKolumny TwPole2_Ustawienia { get; set; } = new UstawieniaKolumny("Pole 2");

        public bool TwPole3 { get; set; }
        public UstawieniaKolumny TwPole3_Ustawienia { get; set; } = new UstawieniaKolumny("Pole 3");

        public bool TwPole4 { get; set; }
        public UstawieniaKolumny TwPole4_Ustawienia { get; set; } = new UstawieniaKolumny("Pole 4");

        public bool TwPole5 { get; set; }
        public UstawieniaKolumny TwPole5_Ustawienia { get; set; } = new UstawieniaKolumny("Pole 5");

        public bool TwPole6 { get; set; }
        public UstawieniaKolumny TwPole6_Ustawienia { get; set; } = new UstawieniaKolumny("Pole 6");

        public bool TwPole7 { get; set; }
        public UstawieniaKolumny TwPole7_Ustawienia { get; set; } = new UstawieniaKolumny("Pole 7");

        public bool TwPole8 { get; set; }
        public UstawieniaKolumny TwPole8_Ustawienia { get; set; } = new UstawieniaKolumny("Pole 8");

        public bool TwZdjecia { get; set; }

        public bool TwStany { get; set; }
        /// <summary>
        /// TwStany_IdMag stores a single warehouse id, and TwStany_Magazyny stores warehouse names
        /// as a list that starts empty rather than null.
        /// </summary>
        public int TwStany_IdMag { get; set; }
        public bool TwStany_TylkoInfo { get; set; }
        public bool TwStany_PomniejszajORezerwacje { get; set; }
        public List<string> TwStany_Magazyny { get; set; } = new List<string>();

        /// <summary>
        /// Disk export defaults to Excel output written as file "stany" into the given folder, with
        /// images in the subfolder "zdjecia"; CSV and XML start off.
        /// </summary>
        public bool EksportDysk { get; set; } = true;
        public string EksportDysk_Folder { get; set; } = @"C://Eksport stany";
        public string EksportDysk_NazwaPliku { get; set; } = "stany";
        public string EksportDysk_ZdjeciaFolder { get; set; } = "zdjecia";
        public bool EksportDysk_Csv { get; set; }
        public bool EksportDysk_Xml { get; set; }
        public bool EksportDysk_Excel { get; set; } = true;

        /// <summary>
        /// FTP export mirrors the disk options but takes server, user and password in place of a
        /// folder; it starts off and defaults to Excel only.
        /// </summary>
        public bool EksportFTP { get; set; }
        public bool EksportFTP_SSL { get; set; }
        public string EksportFTP_Serwer { get; set; } = "adres-serwera.pl/katalog";
        public string EksportFTP_Uzytkownik { get; set; } = "admin";
        public string EksportFTP_Haslo { get; set; } = "admin";
        public string EksportFTP_NazwaPliku { get; set; } = "stany";
        public string EksportFTP_ZdjeciaFolder { get; set; } = "zdjecia";
        public bool EksportFTP_Csv { get; set; }
        public bool EksportFTP_Xml { get; set; }
        public bool EksportFTP_Excel { get; set; } = true;

        public bool ExpDoSklepu { get; set; }
        public bool ExpDoSerwisuAukcyjnego { get; set; }
        public bool ExpDoMobilnej { get; set; }

        /// <summary>
        /// Export scope: everything by default, or a group or feature chosen by name; the name
        /// strings have no default and stay null until set.
        /// </summary>
        public bool ExpWszystkie { get; set; } = true;
        public bool ExpGrupa { get; set; }
        public string ExpGrupaNazwa { get; set; }

        public bool ExpCecha { get; set; }
        public string ExpCechaNazwa { get; set; }
    }
    /// <summary>
    /// Header and font colour settings of one exported column; colours are held as text and default
    /// to "Black".
    /// </summary>
    public class UstawieniaKolumny
    {
        public bool PogrubienieNaglowka { get; set; } = false;
        public string KolorCzcionkiNaglowka { get; set; } = "Black";
        public string KolorCzcionkiDanych { get; set; } = "Black";
        public string Naglowek { get; set; } = "";

        /// <summary>
        /// Builds an instance without arguments; Naglowek then stays an empty string.
        /// </summary>
        public UstawieniaKolumny() { }
        public UstawieniaKolumny(string domyslnyNaglowek)
        {
            Naglowek = domyslnyNaglowek;
        }
    }
}
