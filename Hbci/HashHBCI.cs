/*
 * Declares three enumerations that turn HBCI identifiers into C# constants. GVCodes holds segment
 * and business-transaction codes, HbElementTyp holds the bank, customer and transaction elements
 * taken from a response, and SubElements holds the data elements carried inside segments. The
 * types have no behaviour or shared state, only names and underlying integer values. GVCodes and
 * SubElements use implicit numbering, so a member's value depends on where it is declared.
 * HbElementTyp assigns its numbers explicitly and gives several values a second name.
 */
using System;
using System.Security.Cryptography;
using System.Dynamic;

namespace Mibelix.Syleno.Hbci
{
    // These are used for "GeschaeftsvorfallCode"s
    // Do not alter any of this, including the ordering or the spelling or the capitalization, unless you are
    // certain that the change will be made carefully and completely, accommodating the various switch statements,
    // formatting for the callouts to the bank, and understanding how this all works!
    // To enhance this, other GV codes may be entered here and added to the definitions for HBCI, so that we may respond
    // to different kinds of bank responses independent of language!
    public enum GVCodes { NONE, UNKNOWN, DKPAE, HKPAE, HIPAES, DKPSP, HKPSP, HIPSPS, DKPSA, HKPSA, HKTLA, HITLAS, HKTLF, HITLFS,
        /// <summary>
        /// GVCodes members have no explicit values, so each one takes its position counting from
        /// zero: NONE is 0, UNKNOWN is 1 and DKPAE is 2. Inserting a code anywhere except the end
        /// shifts the integer value of every member after it.
        /// </summary>
        HKTSP, HITSPS,
        HKAOM, HIAOMS, HKAUB, HIAUBS, HKCCS, HICCSS, HKDAB, HIDAB, HIDABS, HKDAE, HIDAE, HIDAES, HKDAL, HIDALS,
        HKDAN, HIDAN, HIDANS, HKEKA, HIEKA, HIEKAS, HKKAN, HIKAN, HIKANS, HKKAU, HIKAU, HIKAUS, HKKAZ, HKCAZ, HIKAZ,
        HICAZ, HIKAZS, HICAZS, HKKDM, HIKDMS, HKLAS, HILASS, HKLSW, HICDES, HIDSES, HICSES, HILSWS, HKOAN, HIOAN, HIOANS,
        HKPPD, HIPPDS, HKPRO, HIPRO, HIPROS, HKQTG, HIQTGS, HKSAL, HISAL, HISALS, HKSLA, HISLAS,
        HKSLE, HISLE, HISLES, HKSPA, HISPA, HISPAS, HKSTP, HISTPS, HKSUB, HISUBS, HKTSE, HITSE, HITSES, HKTUA, HITUA,
        HITUAS, HKTUB, HITUB, HITUBS, HKTUE, HITUE, HITUES, HKTUL, HITULS, HKUEB, HIUEBS, HKUMB, HIUMBS, HKWPD, HIWPD,
        HIWPDS, HKWPK, HIWPK, HIWPKS, HKWPO, HIWPO, HIWPOS, HKWPR, HIWPR, HIWPRS, HKWPS, HIWPS, HIWPSS, HKWSD, HIWSD,
        HIWSDS, HKWSO, HIWSO, HIWSOS, HKVVB, HKIDN, HKISA, HNSHA, HNSHK, HNHBK, HNHBS, HNVSK, HNVSD, HIISA, HKSYN, HISYN, HIUPD, HIBPA, HIUPA, HIRMS, HIRMG, HIPINS,
        HITANS, HITAN, HISHV, HKTAN, HKEND, HKTAB, HKTSY, HKBME, HKBSE, HKCCM, HKCDB, HKCDE, HKCDL, HKCSB, HKCSE, HKCSL,
        HKCME, HKCUM, HKDBS, HKDMB, HKDME, HKDSE, HKDSL, DKBUM, DIBUM, DKBKD, DKBKU, DKKAU, DKKKA, DKKKS, DKKKU, DIKKU,
        HICUMS, HIDMCS, HIDMES, HIDSCS, HIIPZS, HKBMB, HKBML, HKBSL, HKCSA, HKCDN, HKCMB, HKCML, HKCUB, HKCVB, HKDDE,
        /// <summary>
        /// A code added after HKSSP leaves all existing integer values unchanged, because nothing
        /// follows it in the list.
        /// </summary>
        HKDDN, HKDDB, HKDDL, HKDSB, HKDSW, HKDMC, HKDML, HKDSA, HKDSC, HKEKP, HKIPZ, HKKIF, HKSSP
    };

    // These are the elements you extract from an HBCI response
    public enum HbElementTyp
    {
        // These are identification elements of the bank and the customer
        Unbekannt = 0,
        /// <summary>
        /// KIKBank through PIN take the values 1 to 5. ChipkartenNummer is declared further down
        /// among the transaction elements, but its value of 6 places it in this identification
        /// range.
        /// </summary>
        KIKBank = 1,
        KundenID = 2, 
        KundenSystemID = 3, 
        Benutzerkennung = 4, 
        PIN = 5,
        
        // These are transaction-related elements
        Konto = 100, BLZ = 101, 
        /// <summary>
        /// Each recipient element sits ten above the matching ordering-party element: Konto 100
        /// pairs with EmpfKonto 110, and BLZ 101 pairs with EmpfBLZ 111.
        /// </summary>
        EmpfKonto = 110, EmpfBLZ = 111, EmpfName = 120, 
        /// <summary>
        /// Betrag and Waehrung have adjacent values, 130 and 131, following the same pairing as
        /// Konto and BLZ.
        /// </summary>
        Betrag = 130, Waehrung = 131, 
        TextSchl = 140, VWZ = 150,
        ChipkartenNummer = 6,
        /// <summary>Kein falsches Element (Anfangswert).</summary>
        NULL = Unbekannt,
        /// <summary>Die Bankleitzahl (Kreditinstitutskennung) ist falsch.</summary>
        BankKey = BLZ,
        /// <summary>
        /// Kundenid differs from KundenID only in letter case, which C# treats as a separate
        /// identifier, and it shares KundenID's value of 2. NULL, BankKey and Kundenid all repeat
        /// existing values. As a result, a cast such as (HbElementTyp)101 compares equal to both
        /// BLZ and BankKey, and calling ToString on such a value may return either name.
        /// </summary>
        Kundenid = KundenID,
        /// <summary>Die Kundensystem-ID ist ungültig (Rückmeldung 3076).</summary>
        KundenID3076 = 3076,
    }

    // These are the various kinds of sub-elements which HBCI segments can carry
    public enum SubElements
    {
        /// <summary>
        /// SubElements also numbers its members implicitly: AbgerechneteOrder is 0,
        /// AbweichendeBetragswaehrung is 1, and so on through UmsZeitraumSt. Every value comes from
        /// declaration position alone.
        /// </summary>
        AbgerechneteOrder, AbweichendeBetragswaehrung, AbweichenderBetragswert,
        AbweichendesVerrechnungskontoErlaubt, Algorithmus, AlleKontenErlaubt, Anzahl, AnzahlTANListen, AnzahlTANMedien,
        AnzahlVerwendungszweckStellen, Art, ArtDerWichtigenInformationen, AuftraggeberkontoErforderlich,
        AuftragsstornoErlaubt, AusfuehrungsalternativenBedeutung, Ausfuehrungstag, AusfuehrungstagAenderbar,
        AusfuehrungstageProMonat, AusfuehrungstageProWoche, Ausgabeaufschlag, Ausgabepreis, AusgefuehrteOrder,
        /// <summary>
        /// Benutzerkennung, PIN and Waehrung also appear in HbElementTyp. Because the two are
        /// separate enum types the names do not clash, but their integer values differ, so the
        /// members are not interchangeable through casts.
        /// </summary>
        BankenSignatur, Bemerkungen, BemerkungZulaessig, Benutzerkennung, BetragAenderbar, Betragswaehrung, Betragswert,
        Bezeichner, BezeichnerExponent, BezeichnerModulus, Bezeichnung, Bezugsdatenelement, Bezugssegment, Bezugsverhaeltnis,
        BIC, Bis, Boersenplatz, ChallengeBetragErforderlich, ChallengeKlasseErforderlich, ChallengeStrukturiert, CID,
        Code, Datum, DatumBestaetigungAblehnung, DatumVormerkung, Depotbankgebuehr, DepotErforderlich, Depotnummer,
        Dialogid, Dividende, DTAZVHandbuch, EingabeAnzahlEintraegeErlaubt, EingabeKartennummer, EingabeKartenfolgenummer,
        EinheitDerEffektennotiz, Einloesungsart, Einloesungskurs, EinSchrittErlaubt, EinzelbuchungErlaubt, EinzelkontenabrufErlaubt,
        Emissionsdatum, EmpfaengerKontoverbindungAenderbar, EmpfaengernameAenderbar, Endedatum, ErlaubteZahlungsarten, Eroeffnungskurs,
        ErsterZinstermin, ErstesAusfuehrungsdatumAenderbar, ErstmalsAusfuehrenAm, Exponent, Faelligkeit, FreieBetragswahlErlaubt,
        Geschaeftsvorfall, GestricheneOrder, Gueltigkeitsdauer, GueltigkeitsdauerParkett, GueltigkeitsdauerXETRA, Handelstyp, HandelstypXETRA,
        Handelswaehrung, HashwertVerfahren, Heimatboerse, HVTermin, IBAN, IBANAngabeMoeglich, Inhalt, Initialisierungsbezeichner,
        Initialisierungsmodus, Initialisierungswert, JaehrlichWiederkehrend, Jahreshoechststand, Jahrestiefststand,
        Kapitalveraenderungen, Kartenbezeichnung, Kartennummer, Kassakurs, KategorieDerWichtigenInformationen, Klasse, KleinsteHandelbareEinheit,
        Kontoauszugformate, KontoauszugsnummerErlaubt, Kontonummer, Kreditinstitutcode, Kurs, Kurspaket, KursqualitaetWaehlbar, Kurszusatz,
        Laenderinformation, Laenderkennzeichen, LaengsterZurueckliegenderZeitpunkt, LetzterKurs, LetztesAusfuehrungsdatumAenderbar,
        LetztmalsAusfuehrenAm, Limitart, Limitbetragswaehrung, Limitbetragswert, Limittage, LoeschungTerminierbar, Marktsegment,
        MarktsegmentAusland, MaxAnzahlCSaetze, MaxAnzahlTerminierterAenderungen, MaxAnzahlTSaetze, MaxAnzahlVerwendungszweckzeilen,
        MaxAnzahlWeisungschluessel, MaximaleAnzahl, MaximaleLaenge, MaximalerLadebetragPrepaid, MaxLen, MaxPINLaenge, MaxTANLaenge,
        MaxZulaessigerAuftragswert, MaxZulaessigerAuftragswertWaehrung, MehrereTANPflichtigeGVErlaubt, MehrfachTANErlaubt,
        Meldepflichtgrenzbetrag, MinAnzahlSignaturen, MinimalerLadebetragPrepaid, MinPINLaenge, MobilfunkProvider,
        /// <summary>
        /// MöglicheLadebetraege uses the umlaut character, while its neighbours spell it as oe. Any
        /// text matched against this name must use the same character.
        /// </summary>
        MobiltelefonnummerVerschleiert, Modulus, MöglicheLadebetraege, Nachboerse, Nachrichtennummer, NameMobilfunkProvider,
        NationaleKontoverbindungErlaubt, Nennwert, NeuemissionenErlaubt, NominalwertDerKapitalveraenderung, Nominalzinssatz,
        NurSelbstErteilteAuftraege, NurSelbstErteilteAuftraegeWaehlbar, OffeneAuftraege, Operationsmodus, Orderanzeige,
        OrderauskunftGewuenschtErlaubt, Parameter, ParameterDTAZV, ParteiIdentifizierung, PIN, PINTANInformationen, Providermerkmale,
        QuittierungBenoetigt, Referenzart, Region, RegionErlaubt, RisikoklasseDesWertpapiersBedeutung, RueckgabefaehigeTextschluessel,
        RueckgabeWaehrung, RueckgabeWert, RueckgabewertText, Ruecknahmepreis, Schluesselart, Schluesselbezeichner, Schluesselnummer,
        Schluesselversion, Schluesselwert, Segmentkennung, Segmentnummer, Segmentversion, SEPADatenformate, SEPADescriptor, SEPAVerwendung,
        Sicherheitsfunktion, SicherheitsverfahrenCode, SicherheitsverfahrenVersion, SMSAbbuchungskontoErforderlich, SollHabenKennzeichen,
        Speicherzeitraum, StandardangebotErlaubt, Startdatum, Status, STPHoechstbetrag, StrukturierterVzweckErlaubt, SummenfeldNoetig,
        SuchbegriffErlaubt, Tage, TAN, TANErforderlich, TANFormat, TANLen, TANListenFreischaltungsmodus, TANListennummerErforderlich,
        TANListennummerErforderlichCode, TANMediumBezeichnungErforderlich, TANProzess, TANVerfahrenID, TANVerfahrenName, Telefon, TelefonnummerVerpflichtend,
        TestIndex, Text, TextBenutzerkennung, TextKundenID, Textschluessel, TextschluesselErgaenzungAenderbar, Turnus, TurnusAenderbar,
        TurnusInMonaten, TurnusInWochen, Typ, Uhrzeit, UhrzeitBestaetigungAblehnung, Underlying, Unterkontomerkmal, UnterstuetzteHBCIVersion,
        UnterstuetzteMeldesaetze, UnterstuetzteSprache, Verfahren, VerrechnungskontoVerpflichtend, Version, Versionsnummer, Verwaltungsgebuehr,
        Verwendung, Verwendungszweck, VerwendungszweckAenderbar, Von, Vorboerse, Vortageskurs, Waehrung, WaehrungDerDepotaufstellungWaehlbar,
        WaehrungDerKursnotierung, Wert, Wertpapiercode, Wertpapiergattung, Wertpapierhinweis, Wertpapierorder, WichtigeInformationenVerpflichtend,
        WiederanlagerabattBis, WiederanlagerabattHoehe, WiederanlagerabattVon, Zeile, Zeit, ZeitBestaetigungAblehnung, Zeitbezug,
        Zeiteinheit, ZeiteinheitAenderbar, ZeitraumMoeglich, ZeitversetzteTANSErlaubt, ZeitVormerkung, Zinsperiode, Zinstermin,
        ZkaTanVerfahren, ZkaTanVerfahrenVersion, ZugelasseneWeisungsschluessel, ZulaessigeAbfragen, ZulaessigeAnzahlTANsProListe,
        ZulaessigeAusfuehrungsalternativen, ZulaessigeBoersenplaetze, ZulaessigeLimitarten, ZulaessigeOrderarten, ZulaessigesZielland,
        ZulaessigeTransaktionsbedingung, ZulaessigeWertpapiergattung, ZulaessigeZeitlimits, ZulaessigeTextschluessel, ZweiSchrittVerfahren,
        /// <summary>
        /// These four members come after the alphabetical block instead of sitting within it.
        /// Moving them into sorted position would change their values and the values of every
        /// member declared after them.
        /// </summary>
        MaximaleAnzahlZeilenVWZ, MinimaleVorlaufzeit, MinimaleVorlaufzeitFirst, MaximaleVorlaufzeit,
        // Teile der Datenelementgruppen, die die FinTS-Dialoge (014) setzen und lesen; wo sie in welcher
        // Gruppe stehen, sagt HbciLayout.
        Landeskennung, Bankleitzahl, CIban, CBic, CNumber, CSubaccount, CCountrycode, CBlz, KontonummerOderIBAN, Kreditkarte,
        TANMediumKlasse, BezeichnungTANMedium, Mobiltelefonnummer, SE_KartenNrErf, SE_KartenFoNrErf,
        /// <summary>
        /// C# identifiers cannot start with a digit, which is why these names begin with an
        /// underscore. The digits are only part of the name: _104 does not equal 104 but takes
        /// whatever value its position gives it, and the group is not in numeric order.
        /// </summary>
        _104, _110, _237, _156, _231, _143, _31, _71, _30, _223, _87,
        // Teile im Bestand rückgabefähiger Lastschriften (HIDSB, HIDSBS), wie 015 sie liest.
        Betrag, ZielZeitEinheit, BuchDatSt, BetragWert, BetragWhg, GegenktoKto, GegenktoBlz, UmsZeitraumSt
    }
}
