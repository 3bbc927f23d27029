using System;

namespace Mibelix.Syleno.Procs
{
    /// <summary>
    /// Kontoarten (Spalte Konten.KontoTyp) als Bits; die kt…-Werte sind Gruppen, mit denen die
    /// Kontenliste einer Seite ihre wählbaren Konten bestimmt ((KontoTyp &amp; Gruppe) != 0).
    /// Bankkonto (1) und Depot (4) schreibt der Kontenabgleich der Bank so (5 = Depot mit
    /// Konto), 128 ist das Verrechnungskonto (DKB).
    /// </summary>
    [Flags]
    public enum mibelixKontoTyp
    {
        ktBankkonto = 0x1,
        Offline = 0x2,
        Depot = 0x4,
        PayPal = 0x8,
        Festgeld = 0x10,
        Rücklage = 0x20,
        Bausparvertrag = 0x40,
        BaufinanzierungOhneTilgung = 0x100,
        Segment = 0x200,
        AlleEinzahlung = 0x400,
        LogisNext = 0x800,

        /// <summary>Konten, von denen gezahlt wird (Überweisung, eigene Aufträge).</summary>
        ktAlleLsch = ktBankkonto | Offline | 0x80,
        /// <summary>Konten mit Umsätzen.</summary>
        ktUmsatzKonten = ktAlleLsch | PayPal | Segment | AlleEinzahlung | LogisNext,
        /// <summary>Konten mit Aufträgen an die Bank.</summary>
        ktMedial = ktBankkonto | Depot | 0x80,
        /// <summary>Konten mit Kontoauszügen.</summary>
        ktKreditKarte = ktBankkonto | Depot | 0x80,
        /// <summary>Konten für Dauer- und Planaufträge.</summary>
        ktSubscr = ktBankkonto | Offline,
        /// <summary>Finanzierungen.</summary>
        ktFinanzierung = Bausparvertrag | BaufinanzierungOhneTilgung,
        /// <summary>Alle Konten außer Depots.</summary>
        ktFinanzKonto = ktAlle & ~Depot,
        ktAlle = 0xffffff
    }

    /// <summary>
    /// Ein Konto aus der Tabelle Konten, mit den Angaben seines Zugangs aus BankDaten
    /// (MibelixKonten.Fill).
    /// </summary>
    public class KontoDaten
    {
        public int KontoID { get; set; }
        public int BankID { get; set; }
        public int Gruppe { get; set; }
        /// <summary>Konten.Flags: Bit 1 ausgeblendet, 4 nicht in der Summe, 32 kein Auto-Abruf.</summary>
        public int KontoFlags { get; set; }
        public mibelixKontoTyp KontoTyp { get; set; }
        public bool IsOnlineKonto { get; set; }
        public string KontoName { get; set; } = "";
        public string KontoNummer { get; set; } = "";
        public string UnterKonto { get; set; } = "";
        public string BLZ_Konto { get; set; } = "";
        public string IBAN { get; set; } = "";
        public string BIC { get; set; } = "";
        public string KontoWährung { get; set; } = "";
        /// <summary>Kontoinhaber (Konten.Name), mehrere durch Tab getrennt.</summary>
        public string Inhaber { get; set; } = "";
        public string Saldo { get; set; } = "";
        public string SaldoStand { get; set; } = "";
        public string SaldoZeit { get; set; } = "";
        public string SaldoAbruf { get; set; } = "";
        public string SaldoAbrufZeit { get; set; } = "";
        public string Icon { get; set; } = "";
        public string Medien { get; set; } = "";
        public string EbicsOrders { get; set; } = "";
        /// <summary>Die erlaubten Geschäftsvorfälle der Bank (Konten.GVs).</summary>
        internal string GVs { get; set; } = "";

        // aus BankDaten
        public string BankName { get; set; } = "";
        public string BLZ_Bank { get; set; } = "";
        public string Benutzer { get; set; } = "";
        public int HBCIVersion { get; set; }
        public int BankFlags { get; set; }

        /// <summary>
        /// Wahr, wenn die Bank den Geschäftsvorfall (z.B. "HKCCS") für dieses Konto meldet.
        /// </summary>
        public bool GVErlaubt(string sGV)
        {
            return !string.IsNullOrEmpty(sGV) && GVs.Contains(sGV);
        }

        /// <summary>Der Benutzer darf die Umsätze dieses Kontos sehen.</summary>
        public bool HasRightUms
        {
            get { return Mibelix.Syleno.Option.MibelixOption.Rechte.HasRight(Mibelix.Syleno.Option.MibelixOption.mibelixRights.KONTOUMSATZ, KontoID); }
        }

        /// <summary>Von diesem Konto kann per SEPA-Überweisung gezahlt werden.</summary>
        public bool IsZahlKonto
        {
            get { return GVErlaubt("HKCCS"); }
        }

        /// <summary>Das Konto kann SEPA-Sammelüberweisungen senden.</summary>
        public bool IsSammelKonto
        {
            get { return GVErlaubt("HKCCM"); }
        }

        /// <summary>
        /// Der Name in Kontenlisten: die Kontobezeichnung, ohne sie die Kontonummer.
        /// </summary>
        public override string ToString()
        {
            return string.IsNullOrEmpty(KontoName) ? KontoNummer : KontoName;
        }
    }
}
