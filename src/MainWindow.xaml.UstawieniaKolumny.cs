/*
 * Handles a column-settings button click: the button's Tag names a module, reflection reads the
 * matching "<Tag>_Ustawienia" property of uiSettings, a missing value gets fresh defaults, and a
 * confirmed dialog writes its result back.
 */
using System.Windows;
using System.Windows.Controls;

namespace Nexo_Import_Towarow_XLS
{
    public partial class MainWindow : Window
    {
        private void BtnUstawieniaKolumny_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            if (button == null) return;
            string? designatorUkladu = button.Tag?.ToString();
            // Without a Tag there is no property name, so nothing opens.
            if (string.IsNullOrEmpty(designatorUkladu)) return;

            // Pobranie ustawień dla wybranego modułu poprzez refleksję
            // Zamiast indeksu, odwołujemy się do właściwości nazwanej <designator>_Ustawienia
            UstawieniaKolumny? ustawienia = null;
            var prop = typeof(UstawieniaUI).GetProperty(designatorUkladu + "_Ustawienia");
            if (prop != null)
            {
                ustawienia = prop.GetValue(uiSettings) as UstawieniaKolumny;
            }
            if (ustawienia == null)
            {
                ustawienia = new UstawieniaKolumny(designatorUkladu);
                // With no such property, prop is null and the defaults serve only this dialog,
                // unsaved.
                prop?.SetValue(uiSettings, ustawienia);
            }

            ColumnSettingsWindow columnSettingsWindow = new ColumnSettingsWindow(ustawienia);
            columnSettingsWindow.Owner = this;
            if (columnSettingsWindow.ShowDialog() == true)
            {
                // Cancelling keeps the stored settings unchanged.
                prop?.SetValue(uiSettings, columnSettingsWindow.WynikoweUstawienia);
            }
        }
    }
}
