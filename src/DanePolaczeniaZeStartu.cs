namespace Nexo_Import_Towarow_XLS
{
    /// <summary>
    /// Dane połączenia wybrane w oknie startowym albo podane w trybie wsadowym. Czytają je
    /// MainWindow (uruchomienie Sfery), kreator skrótu i dostosowywanie programu.
    /// </summary>
    public static class DanePolaczeniaZeStartu
    {
        public static string Serwer { get; private set; }
        public static string Baza { get; private set; }
        public static string LoginNexo { get; private set; }
        public static string HasloNexo { get; private set; }
        public static bool Autentykacja { get; private set; }
        public static string BazaUser { get; private set; }
        public static string BazaPassword { get; private set; }

        public static void Ustaw(string serwer, string baza, string loginNexo, string hasloNexo, bool autentykacja, string bazaUser, string bazaPassword)
        {
            Serwer = serwer;
            Baza = baza;
            LoginNexo = loginNexo;
            HasloNexo = hasloNexo;
            Autentykacja = autentykacja;
            BazaUser = bazaUser;
            BazaPassword = bazaPassword;
        }
    }

    /// <summary>
    /// Operator podmiotu nexo na liście operatorów okna startowego.
    /// </summary>
    public class NexoUzytkownik
    {
        public string Login { get; }
        public string Nazwa { get; }

        public NexoUzytkownik(string login, string nazwa)
        {
            Login = login;
            Nazwa = nazwa;
        }
    }
}
