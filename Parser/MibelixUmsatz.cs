using System.Collections.Generic;

namespace Mibelix.Syleno.Parser
{
    /// <summary>
    /// Mehrzeiliger Text (Name, Verwendungszweck), eine Zeile je Eintrag.
    /// </summary>
    public class MibelixTextListe : List<string>
    {
        /// <summary>
        /// Alle Zeilen, getrennt durch cTrenner (die Datenbank speichert sie mit Tab).
        /// </summary>
        public string GetAll(char cTrenner)
        {
            return string.Join(cTrenner.ToString(), this);
        }

        /// <summary>
        /// Die erste Zeile, "" ohne.
        /// </summary>
        public string GetFirst()
        {
            return Count > 0 ? this[0] : "";
        }
    }

    /// <summary>
    /// Ein Umsatz, wie ihn die Bank liefert (MT940/MT942, CAMT, Spar- und Kreditkartenumsätze).
    /// Betrag.Wert trägt das Vorzeichen aus Betrag.Kennung; Daten im HBCI-Format.
    /// </summary>
    public class MibelixUmsatz
    {
        public MibelixBetrag Betrag { get; } = new MibelixBetrag();
        /// <summary>Saldo vor den Umsätzen der Lieferung.</summary>
        public MibelixBetrag AnfangsSaldo { get; } = new MibelixBetrag();
        public string Buchungsdatum { get; set; } = "";
        public string Wertstellungsdatum { get; set; } = "";
        /// <summary>Konto des Zahlungspartners.</summary>
        public MibelixKonto GegenKonto { get; } = new MibelixKonto();
        public MibelixTextListe Name { get; } = new MibelixTextListe();
        public MibelixTextListe VWZ { get; } = new MibelixTextListe();
        /// <summary>Eigenes Konto, wie die Datei es nennt (MT940 :25:, CAMT Acct, OFX).</summary>
        public MibelixKonto Konto { get; } = new MibelixKonto();
        /// <summary>Saldo nach dem Umsatz; beim letzten seines Auszugs der Schlusssaldo.</summary>
        public MibelixBetrag SchlussSaldo { get; } = new MibelixBetrag();
        /// <summary>Datum des Schlusssaldos.</summary>
        public string SaldoDatum { get; set; } = "";
        /// <summary>Geschäftsvorfall-Code (MT940 :86: 3 Ziffern).</summary>
        public string GVCode { get; set; } = "";
        public string Buchungstext { get; set; } = "";
        public string Primanota { get; set; } = "";
        /// <summary>Kundenreferenz.</summary>
        public string Referenz { get; set; } = "";
        public string Bankreferenz { get; set; } = "";
        public string EndToEndId { get; set; } = "";
        public string MandatsRef { get; set; } = "";
        public string GläubigerID { get; set; } = "";
    }
}
