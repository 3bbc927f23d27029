namespace Mibelix.Syleno.Exe
{
    /// <summary>
    /// Sammelaufträge im Hauptprogramm (das Senden macht Send.clsSammel); das Aufräumen der
    /// Datenbank steht in Sitzung/clsSammel.Sitzung.cs.
    /// </summary>
    public static partial class clsSammel
    {
        /// <summary>
        /// Anfang der Fehlermeldungen, an den die Ausnahme gehängt wird.
        /// </summary>
        public const string MB_FEHLER = "Es ist ein Fehler aufgetreten:\n\n";

        /// <summary>
        /// Sammelaufträge.Status, wie Send.clsSammel ihn schreibt (1 = zuletzt ausgeführt).
        /// </summary>
        public enum mibelixSammelStatus
        {
            /// <summary>vorhanden, noch nicht ausgeführt</summary>
            saVorh = 0
        }
    }
}
