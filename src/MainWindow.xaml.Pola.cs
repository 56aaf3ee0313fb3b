/*
 * Static MainWindow state: the XML root name for serializing settings, a one-second timer with its
 * elapsed-seconds and minutes counters, and a stop flag.
 */
using System.Windows;
using System.Xml.Serialization;

namespace Nexo_Import_Towarow_XLS
{
    public partial class MainWindow : Window
    {
        #region Ustawienia
        //Ustawienia
        private static readonly XmlRootAttribute UstawieniaXmlRoot = new XmlRootAttribute("Ustawienia");

        #endregion Ustawienia

        private static string opisPrac = "";

        #region Timer

        // Timer
        private static System.Timers.Timer timer1 = new System.Timers.Timer(1000);

        private static int SekundUplynelo = 0;
        private static int Minut_Ustawiono = 1;

        private static bool Zatrzymano = false;

        #endregion Timer
    }
}
