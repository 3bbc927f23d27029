/*
 * Holds element and sub-element names as static string fields whose values are the literal name
 * text; the class has no methods, and being a non-nested class without an access modifier it is
 * internal, so only code in the same assembly can read or reassign these fields.
 */
namespace Mibelix.Syleno.Send
{
    /// <summary>
    /// Element and sub-element names as plain strings. These fields are writable static strings,
    /// not constants.
    /// </summary>
    static class Elements
    {
        /// <summary>
        /// EL_ are element names.
        /// </summary>
        public static string EL_Aenderbar = "Aenderbar";
        public static string EL_AnzahlVerbrauchterTANsProListe = "AnzahlVerbrauchterTANsProListe";
        public static string EL_Aufsetzpunkt = "Aufsetzpunkt";
        /// <summary>
        /// The value is the full word "Auftragsidentifikation", longer than the field name, so a
        /// search for the text must use the value rather than the field name.
        /// </summary>
        public static string EL_Auftragsid = "Auftragsidentifikation";
        public static string EL_Betrag = "Betrag";
        public static string EL_BetragVerfuegbar = "BetragVerfuegbar";
        public static string EL_Boersenplatz = "Boersenplatz";
        public static string EL_Buchungszeitpunkt = "Buchungszeitpunkt";
        public static string EL_Depot = "Depot";
        public static string EL_Erstellungsdatum = "Erstellungsdatum";
        public static string EL_Jahreshoch = "Jahreshoch";
        public static string EL_Kassakurs = "Kassakurs";
        public static string EL_Konto = "Konto";
        /// <summary>
        /// The value spells out "KontoverbindungKunde", while the field name is shortened.
        /// </summary>
        public static string EL_KontoverbKunde = "KontoverbindungKunde";
        public static string EL_Kreditlinie = "Kreditlinie";
        public static string EL_Letzterkurs = "Letzterkurs";
        public static string EL_NameAuftraggeberEins = "NameAuftraggeberEins";
        public static string EL_Nummer = "Nummer";
        public static string EL_Order = "Order";
        public static string EL_Ordernummer = "Ordernummer";
        public static string EL_Primanota = "Primanota";
        public static string EL_Providermerkmale = "Providermerkmale";
        public static string EL_Saldo = "Saldo";
        public static string EL_SaldoVorgemerkt = "SaldoVorgemerkt";
        public static string EL_Status = "Status";
        public static string EL_TANEinsatzoption = "TANEinsatzoption";
        public static string EL_TANInformation = "TANInformation";
        public static string EL_TANMediumListe = "TANMediumListe";
        public static string EL_TANListennummer = "TANListennummer";
        public static string EL_Verwendungszweck = "Verwendungszweck";
        public static string EL_Weitereinfo = "Weitereinfo";
        public static string EL_Widerrufen = "Widerrufen";
        public static string EL_WPBezeichnung = "WPBezeichnung";
        public static string EL_WPArt = "WPArt";
        public static string EL_WPArttext = "WPArttext";
        public static string EL_WPReferenz = "WPReferenz";
        /// <summary>
        /// The value is the full word "Zustandskennzeichen", while the field name is shortened.
        /// </summary>
        public static string EL_Zustandskennz = "Zustandskennzeichen";

        /// <summary>
        /// SE_ are sub-element names. Some names appear in both groups, such as Status and
        /// Boersenplatz.
        /// </summary>
        public static string SE_AnzahlFreieTANs = "AnzahlFreieTANs";
        public static string SE_Art = "Art";
        public static string SE_Betragswahl = "Betragswahl";
        public static string SE_BIC = "BIC";
        public static string SE_BLZ = "BLZ";
        public static string SE_Boersenplatz = "Boersenplatz";
        public static string SE_Code = "Code";
        public static string SE_Datum = "Datum";
        public static string SE_GueltigAb = "GueltigAb";
        public static string SE_GueltigBis = "GueltigBis";
        public static string SE_IBAN = "IBAN";
        /// <summary>
        /// The field name capitalises the N in KartenNummer, but the value "Kartennummer" uses a
        /// lowercase n.
        /// </summary>
        public static string SE_KartenNummer = "Kartennummer";
        public static string SE_Kontonummer = "Kontonummer";
        public static string SE_Kurs = "Kurs";
        public static string SE_Ladebetraege = "Ladebetraege";
        public static string SE_Laenderkennz = "Laenderkennz";
        public static string SE_Maximal = "Maximal";
        public static string SE_Minimal = "Minimal";
        public static string SE_Name = "Name";
        public static string SE_Produktname = "Produktname";
        public static string SE_Provider = "Provider";
        public static string SE_Shkennz = "Shkennz";
        public static string SE_Status = "Status";
        /// <summary>
        /// The value is the same text as EL_TANListennummer under a shorter field name. The two are
        /// separate writable fields, so reassigning one leaves the other unchanged.
        /// </summary>
        public static string SE_TANListennr = "TANListennummer";
        public static string SE_TANMediumBez = "TANMediumBez";
        public static string SE_TANMediumKlasse = "TANMediumKlasse";
        public static string SE_Wert = "Wert";
        public static string SE_Waehrung = "Waehrung";
        public static string SE_Uhrzeit = "Uhrzeit";
        public static string SE_Unterkonto = "Unterkonto";
        public static string SE_Text = "Text";
        public static string SE_Verbrauchskennzeichen = "Verbrauchskennzeichen";
        public static string SE_Zeile = "Zeile";
        public static string SE_Zeit = "Zeit";
    }
}
