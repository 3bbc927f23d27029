using System.Runtime.InteropServices;

namespace Mibelix.Syleno.Send
{
    /// <summary>Bestand.Status: 1 Bestellung gesendet, 2 Änderung gesendet, 3 Löschung gesendet.</summary>
    enum BestandStatus
    {
        Geloescht = 3,
    }

    /// <summary>
    /// Bestand.Typ der Bestände der Bank (clsDb.WriteBestandToDb), gleich den Typen der gesendeten
    /// Bestellungen derselben Kennung (BestandTypen); Sammelaufträge.Typ der Sammelauftragsbestände.
    /// </summary>
    enum AuftragsTyp
    {
        /// <summary>HICDB</summary>
        Lastschriftabruf = 1,
        /// <summary>HICSB</summary>
        Ueberweisung = 2,
        /// <summary>HIDBS</summary>
        Dauerauftrag = 3,
        /// <summary>Sammelaufträge.Typ, wie DbDataType.AuftragStatSam.</summary>
        SammelStatus = 2,
    }

    /// <summary>Bestand.Typ der gesendeten Bestellungen (clsResult.ResultBestand).</summary>
    enum BestandTypen
    {
        BT_CDBestellung = 1,
        BT_CSBestellung = 2,
        BT_DSBestellung = 3,
        BT_Sammlastschrift = 4,
    }

    /// <summary>Aufträge.Status nach dem Senden (wie clsSsc sie schreibt).</summary>
    enum SendContext
    {
        statError = 3,
        statSent = 4,
    }

    /// <summary>Konten.KontoTyp eines Depots.</summary>
    enum HBCIDepotKonto
    {
        DepotTyp = 4,
    }

    /// <summary>BankDaten.Flags.</summary>
    enum BankFlagsEnum
    {
        /// <summary>Optische Challenges an chipTAN USB geben.</summary>
        NoOptik = 32,
    }

    /// <summary>Bits in Konten.Abruf: automatischer Abruf der Umsätze (Journal) und des Saldos.</summary>
    static class consts
    {
        public const int USEQ_Journal = 1;
        public const int USEQ_Transfer = 2;
    }

    /// <summary>Weitere Bits in Konten.Abruf: was ein neues Konto nach den UPD darf.</summary>
    enum clsGVCode
    {
        darfSammler = 4,
        darfDauerauftrag = 8,
        darfLasten = 16,
    }

    /// <summary>Das Betriebssystem für das Sendeprotokoll.</summary>
    static class clsWinVersion
    {
        public static string Name
        {
            get { return RuntimeInformation.OSDescription + " (" + RuntimeInformation.OSArchitecture + ")"; }
        }
    }
}
