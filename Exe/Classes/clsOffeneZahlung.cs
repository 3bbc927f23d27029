using Mibelix.Syleno.Parser;

namespace Mibelix.Syleno.Exe.Classes
{
    /// <summary>
    /// Die Zahlung, die im Zahlungsformular angefangen und noch nicht gespeichert ist; sie
    /// bleibt erhalten, wenn die Seite gewechselt wird, und gehört zur geöffneten Datenbank.
    /// </summary>
    public static class clsOffeneZahlung
    {
        /// <summary>Die angefangene Zahlung, null ohne.</summary>
        public static MibelixAuftrag Auftrag;

        /// <summary>
        /// Verwirft die angefangene Zahlung (beim Anmelden an eine Datenbank).
        /// </summary>
        public static void Clear()
        {
            Auftrag = null;
        }
    }
}
