namespace Mibelix.Syleno.Exe.Classes
{
    /// <summary>
    /// Werte für die Kontenliste: Aufträge.Typ und Auszüge.Flags.
    /// </summary>
    public static class KontoAnzeige
    {
        /// <summary>
        /// Aufträge.Typ: neben 0 (offen) und 1 (gesendet, Db.DbDataType) die neuen variablen
        /// Überweisungen, die noch bearbeitet werden.
        /// </summary>
        public enum mibelixAuftragsTyp
        {
            atUeberwVarNeu = 3
        }

        /// <summary>
        /// Auszüge.Flags (0 = vollständig).
        /// </summary>
        public enum mibelixAuszugFlag
        {
            /// <summary>Auszug unvollständig abgeholt</summary>
            afUnvolst = 1
        }
    }
}
