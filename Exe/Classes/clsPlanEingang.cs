namespace Mibelix.Syleno.Exe.Classes
{
    /// <summary>
    /// Geplante Zahlungseingänge (Tabelle Bestand).
    /// </summary>
    public static class clsPlanEingang
    {
        /// <summary>
        /// Bestand.Typ der geplanten Eingänge; 100 und höher, damit sie sich nicht mit den
        /// Bestandsarten der Bank (Send: AuftragsTyp, BestandTypen) überschneiden.
        /// </summary>
        public enum mibelixBestandTyp
        {
            /// <summary>geplanter Eingang per Lastschrift</summary>
            pbtLSV = 100
        }
    }
}
