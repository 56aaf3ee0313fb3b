/*
 * Enumerations for an operation's outcome and for the kind of an information message.
 */
namespace Nexo_Import_Towarow_XLS
{
    public enum EStatusOperacji
    {
        Dodano,
        Zaktualizowano,
        Blad,
        Usunieto
    }

    public enum ERodzajInfo
    {
        Blad,
        Ostrzezenie,
        Sukces,
        Naglowek
    }
}
