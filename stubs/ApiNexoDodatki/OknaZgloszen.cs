// Zastępnik (stand-in) biblioteki dodatków producenta (ApiNexoDodatki): okna zgłoszeń sugestii
// i błędów. Usługa zgłoszeń producenta nie jest tu dostępna, więc okna tylko o tym informują.
using System.Windows;
using System.Windows.Controls;

namespace ApiNexoDodatki
{
    public class ZglosSugestieWindow : Window
    {
        public ZglosSugestieWindow(string nip, DaneProgramu daneProgramu, string opis)
        {
            OknoUslugiNiedostepnej.Ustaw(this, "Wyślij sugestię - " + daneProgramu?.Nazwa);
        }
    }

    public class ZglosBladWindow : Window
    {
        public ZglosBladWindow(string nip, DaneProgramu daneProgramu, string opis)
        {
            OknoUslugiNiedostepnej.Ustaw(this, "Zgłoś błąd - " + daneProgramu?.Nazwa);
        }
    }

    internal static class OknoUslugiNiedostepnej
    {
        public static void Ustaw(Window okno, string tytul)
        {
            okno.Title = tytul;
            okno.Width = 400;
            okno.SizeToContent = SizeToContent.Height;
            okno.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            okno.Content = new TextBlock { Text = "Usługa zgłoszeń producenta nie jest dostępna w tej wersji programu.", TextWrapping = TextWrapping.Wrap, Margin = new Thickness(10) };
        }
    }
}
