using System.Windows;

namespace Mibelix.Syleno.Login
{
    /// <summary>
    /// Gemeinsames der Anmeldung.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// Das Hauptfenster als Besitzer der Anmelde-Fenster (setzt das Programm beim Start).
        /// </summary>
        public static Window Owner;
    }
}
