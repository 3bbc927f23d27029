namespace Mibelix.Syleno.Parser
{
    /// <summary>
    /// Ein Konto in einem Auftrag oder Umsatz: national (Nummer, BLZ, Unterkonto) oder SEPA
    /// (IBAN, BIC).
    /// </summary>
    public class MibelixKonto
    {
        public string Name { get; set; } = "";
        public string Nummer { get; set; } = "";
        public string BLZ { get; set; } = "";
        public string Unterkonto { get; set; } = "";
        public string IBAN { get; set; } = "";
        public string BIC { get; set; } = "";
        public string Waehrung { get; set; } = "";
    }

    /// <summary>
    /// Ein Betrag als Text ("1234,56") mit Währung. Kennung ist die Soll/Haben-Kennung der Bank
    /// (C, D, RC, RD): bei D (Soll) und RC (Storno einer Gutschrift) liefert Wert den Betrag mit
    /// Minus, so wie ihn die Umsatztabellen speichern.
    /// </summary>
    public class MibelixBetrag
    {
        private string mWert = "";

        public string Kennung { get; set; } = "";
        public string Waehrung { get; set; } = "";

        public string Wert
        {
            get
            {
                bool bSoll = Kennung == "D" || Kennung == "RC";
                if (bSoll && !string.IsNullOrEmpty(mWert) && !mWert.StartsWith("-")) return "-" + mWert;
                return mWert;
            }
            set { mWert = value ?? ""; }
        }

        public override string ToString()
        {
            return Wert;
        }
    }

    /// <summary>
    /// Ein Zahlungsauftrag (Überweisung, Lastschrift, Dauer- oder Terminauftrag), wie ihn die
    /// SEPA-Erzeugung und die FinTS-Segmente lesen. Datumsangaben im HBCI-Format (JJJJMMTT).
    /// </summary>
    public class MibelixAuftrag
    {
        /// <summary>Geschäftsvorfall, z.B. "HKCCS".</summary>
        public string Kennung { get; set; } = "";
        /// <summary>Auftraggebendes Konto.</summary>
        public MibelixKonto Konto { get; set; } = new MibelixKonto();
        /// <summary>Konto des Empfängers bzw. Zahlungspflichtigen.</summary>
        public MibelixKonto GegenKonto { get; set; } = new MibelixKonto();
        public MibelixBetrag Betrag { get; set; } = new MibelixBetrag();
        public string Name { get; set; } = "";
        public string AuftragGeber { get; set; } = "";
        public string Empfaenger { get; set; } = "";
        public string Verwendungszweck { get; set; } = "";
        public string EndToEndID { get; set; } = "";
        public string TextSchl { get; set; } = "";
        public string PurposeCode { get; set; } = "";
        public string RefNr { get; set; } = "";
        /// <summary>Auftrags-ID der Bank (Änderung/Löschung bestehender Aufträge).</summary>
        public string AuftragsId { get; set; } = "";
        public string AusfDatum { get; set; } = "";
        public string AusfTag { get; set; } = "";
        public string ErstmalsAusf { get; set; } = "";
        public string LetztmalsAusf { get; set; } = "";
        public string ZeitEinheit { get; set; } = "";
        public string Turnus { get; set; } = "";
        // Lastschrift
        public string GläubigerID { get; set; } = "";
        public string Mandatsref { get; set; } = "";
        /// <summary>Datum der Mandatsunterschrift.</summary>
        public string DtOfSgntr { get; set; } = "";
        /// <summary>Sequenz: FRST, RCUR, OOFF, FNAL.</summary>
        public string SequenceTyp { get; set; } = "";
    }
}
