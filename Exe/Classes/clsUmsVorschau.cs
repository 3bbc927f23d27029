namespace Mibelix.Syleno.Exe.Classes
{
    /// <summary>
    /// Die Umsatzvorschau (geplante Umsätze der nächsten Zeit); LoadSettings steht in
    /// Sitzung/clsUmsVorschau.Sitzung.cs.
    /// </summary>
    public static partial class clsUmsVorschau
    {
        /// <summary>
        /// Die Einstellungen der Umsatzvorschau der geöffneten Datenbank.
        /// </summary>
        public class VorschauSettings
        {
            /// <summary>Die Vorschau zeigt zu Beginn alle Konten statt des aktiven.</summary>
            public bool AlleKontenStandard { get; set; }
        }

        public static VorschauSettings Settings = new VorschauSettings();
    }
}
