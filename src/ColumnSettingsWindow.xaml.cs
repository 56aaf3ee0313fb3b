/*
 * Dialog for editing one column's header text, header bold flag and header and data font colours.
 * The constructor fills the controls from the settings it is given. Save builds a new
 * UstawieniaKolumny from the controls into WynikoweUstawienia and closes with DialogResult true.
 * Cancel closes with false.
 */
using System.Collections.Generic;
using System.Windows;

namespace Nexo_Import_Towarow_XLS
{
    public partial class ColumnSettingsWindow : Window
    {
        /// <summary>
        /// Stays null unless Save is clicked, so callers should read it only after a true dialog
        /// result.
        /// </summary>
        public UstawieniaKolumny WynikoweUstawienia { get; private set; }

        private class KolorOpcja
        {
            public string Nazwa { get; set; }
            public string Wartosc { get; set; }

            public KolorOpcja(string nazwa, string wartosc)
            {
                Nazwa = nazwa;
                Wartosc = wartosc;
            }
        }

        /// <summary>
        /// Both combo boxes use this one list as ItemsSource, so they offer the same ten colours.
        /// </summary>
        private readonly List<KolorOpcja> DostepneKolory = new List<KolorOpcja>
        {
            new KolorOpcja("Czarny", "Black"),
            new KolorOpcja("Czerwony", "Red"),
            new KolorOpcja("Zielony", "Green"),
            new KolorOpcja("Niebieski", "Blue"),
            new KolorOpcja("Szary", "Gray"),
            new KolorOpcja("Biały", "White"),
            new KolorOpcja("Żółty", "Yellow"),
            new KolorOpcja("Pomarańczowy", "Orange"),
            new KolorOpcja("Fioletowy", "Purple"),
            new KolorOpcja("Brązowy", "Brown")
        };

        public ColumnSettingsWindow(UstawieniaKolumny ustawienia)
        {
            InitializeComponent();

            comboBoxKolorNaglowka.ItemsSource = DostepneKolory;
            comboBoxKolorDanych.ItemsSource = DostepneKolory;

            // With null settings the controls keep their initial state, and saving still gives
            // "Black" colours through the fallbacks in BtnZapisz_Click.
            if (ustawienia != null)
            {
                textBoxNaglowek.Text = ustawienia.Naglowek;
                checkBoxPogrubienie.IsChecked = ustawienia.PogrubienieNaglowka;
                comboBoxKolorNaglowka.SelectedValue = ustawienia.KolorCzcionkiNaglowka;
                
                // Jeśli wartość nie jest w liście, ustaw domyślnie na Black
                if (comboBoxKolorNaglowka.SelectedValue == null)
                {
                    comboBoxKolorNaglowka.SelectedValue = "Black";
                }

                comboBoxKolorDanych.SelectedValue = ustawienia.KolorCzcionkiDanych;
                if (comboBoxKolorDanych.SelectedValue == null)
                {
                    comboBoxKolorDanych.SelectedValue = "Black";
                }
            }
        }

        private void BtnZapisz_Click(object sender, RoutedEventArgs e)
        {
            // "?? false" covers a checkbox left indeterminate (IsChecked null), and "?? Black"
            // covers a combo box with no selection.
            WynikoweUstawienia = new UstawieniaKolumny
            {
                Naglowek = textBoxNaglowek.Text,
                PogrubienieNaglowka = checkBoxPogrubienie.IsChecked ?? false,
                KolorCzcionkiNaglowka = comboBoxKolorNaglowka.SelectedValue?.ToString() ?? "Black",
                KolorCzcionkiDanych = comboBoxKolorDanych.SelectedValue?.ToString() ?? "Black"
            };
            this.DialogResult = true;
            this.Close();
        }

        private void BtnAnuluj_Click(object sender, RoutedEventArgs e)
        {
            // WynikoweUstawienia is not assigned here, so it stays null after Cancel unless Save
            // ran earlier on this window.
            this.DialogResult = false;
            this.Close();
        }
    }
}
