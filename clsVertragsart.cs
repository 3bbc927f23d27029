/*
 * Decides which contract and document types are offered, depending on which of two installed
 * program variants is present, and converts those types between their enum values and German
 * display labels. Two registry probes report whether each variant's key exists under the 32-bit
 * view of the local machine hive. IncludeItem takes the resulting flag and filters enum values
 * against a per-variant exclusion list. mapItemTypeToString and mapStringToItemType translate
 * between enum values and labels, while ArtItems lists the raw enum names. No member reads or
 * writes shared state, so every call is independent of the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using Mibelix.Vvw.Classes;

namespace Mibelix.Syleno
{
    namespace Vertraege
    {
        /// <summary>
        /// Static helper with no fields: each method's result depends only on its arguments, or on
        /// the registry at the moment of the call.
        /// </summary>
        public static class clsVertragsart
        {
            /// <summary>
            /// Returns true when the VVW2 subkey can be opened from the 32-bit view of
            /// HKEY_LOCAL_MACHINE, and false when OpenSubKey returns null because the key is
            /// absent. No value inside the key is read, so an empty key still counts as installed.
            /// Registry access exceptions are not caught and reach the caller.
            /// </summary>
            public static bool IsVVW2Installed()
            {
                // The using block releases the subkey handle when the key was found; a null result
                // is allowed in using and simply skips disposal.
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                    .OpenSubKey(@"SOFTWARE\WOW6432Node\MIBELIX AG\MIBELIX-VVW2\Path\"))
                {
                    // Existence of the key is the whole test.
                    return (key != null);
                }
            }

            /// <summary>
            /// Same probe as IsVVW2Installed, but against the VVW subkey. The two checks are
            /// independent, so both, one or neither may report true on a given machine.
            /// </summary>
            public static bool IsVVW1Installed()
            {
                // Opens read-only through the same 32-bit view as the VVW2 check, so both probes
                // look in the same part of the registry.
                using (var key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32)
                    .OpenSubKey(@"SOFTWARE\WOW6432Node\MIBELIX AG\MIBELIX-VVW\Path\"))
                {
                    return (key != null);
                }
            }  

            /// <summary>
            /// Lists every member of EnumItemType as its raw identifier, with no filtering by
            /// IncludeItem and no display translation. eNone is included, and names keep their
            /// leading "e", for example "eKfzVersicherung" rather than "Kfz Versicherung". These
            /// strings are not labels that mapStringToItemType recognises, because none of its
            /// cases starts with "e".
            /// </summary>
            public static List<string> ArtItems()
            {
                var art = new List<string>();
                // Enum.GetValues returns the members ordered by their underlying numeric value,
                // and that order carries through to the returned list.
                var types = Enum.GetValues(typeof(MyEnums.EnumItemType)).Cast<MyEnums.EnumItemType>().ToArray();
                for (int i = 0; i < types.Length; i++)
                {
                    // GetValue(i) yields the boxed enum value, whose ToString gives the member
                    // name rather than its number.
                    art.Add(types.GetValue(i).ToString());
                }
                return art;
            }

            /// <summary>
            /// Returns whether a type may be offered. When bVVW2 is false the decision goes
            /// entirely to IncludeItemVVW1. Otherwise the stacked labels below are rejected and
            /// everything else is accepted. Examples: eReisepass returns false, while
            /// eKfzVersicherung, which is not listed, returns true.
            /// </summary>
            public static bool IncludeItem(MyEnums.EnumItemType itemType, bool bVVW2)
            {
                // With the flag false, the VVW1 rules apply and none of the switch below is
                // consulted.
                if (!bVVW2)
                    return IncludeItemVVW1(itemType);

                // The list covers eNone and eGesamtliste, personal identity and civil-status
                // documents, power-of-attorney and directive types, and some business records. All
                // these labels fall through to a single return false.
                switch (itemType)
                {
                    case MyEnums.EnumItemType.eNone :
                    case MyEnums.EnumItemType.eGesamtliste:
                    case MyEnums.EnumItemType.ePerson:
                    case MyEnums.EnumItemType.ePersonalausweis:
                    case MyEnums.EnumItemType.eReisepass:
                    case MyEnums.EnumItemType.eAuslaendischesAusweisdokument:
                    case MyEnums.EnumItemType.eFuehrerschein:
                    case MyEnums.EnumItemType.eGeburtsurkunde:
                    case MyEnums.EnumItemType.eOrganspendeausweis:
                    case MyEnums.EnumItemType.eAllergiepass:
                    case MyEnums.EnumItemType.eTestament:
                    case MyEnums.EnumItemType.eSonstigesDokument:
                    case MyEnums.EnumItemType.eRentenausweis:
                    case MyEnums.EnumItemType.eHeiratsurkunde:
                    case MyEnums.EnumItemType.eSterbeurkunde:
                    case MyEnums.EnumItemType.eImpfbuch:
                    case MyEnums.EnumItemType.eBonusheftZahnarzt:
                    case MyEnums.EnumItemType.eAllgemeineGeschaeftsbedingungen:
                    case MyEnums.EnumItemType.eApostille:
                    case MyEnums.EnumItemType.eBusinessplan:
                    case MyEnums.EnumItemType.eGemeinschaftspraxisvertrag:
                    case MyEnums.EnumItemType.eZertifizierung:
                    case MyEnums.EnumItemType.eHandelsregisterauszug:
                    case MyEnums.EnumItemType.eFirmenfahrzeug:
                    case MyEnums.EnumItemType.eProkura:
                    case MyEnums.EnumItemType.eGeneralhandlungsvollmacht:
                    case MyEnums.EnumItemType.eArtvollmacht:
                    case MyEnums.EnumItemType.eEinzelvollmacht:
                    case MyEnums.EnumItemType.eGeneralvollmacht:
                    case MyEnums.EnumItemType.eVorsorgevollmacht:
                    case MyEnums.EnumItemType.ePatientenverfuegung:
                    case MyEnums.EnumItemType.eBetreuungsverfuegung:
                    case MyEnums.EnumItemType.eEhegattenwiderspruch:

                        // Shared exit for every label stacked above.
                        return false;

                    // Any value not named in the list is accepted, so an enum member missing from
                    // the list is offered under VVW2 without further changes here.
                    default:
                        return true;
                }
            }

            /// <summary>
            /// Exclusion rule used when bVVW2 is false, with the same fall-through pattern as
            /// IncludeItem. Its list contains every type that IncludeItem rejects for VVW2, plus
            /// further contract, insurance and business types. A type accepted here is therefore
            /// also accepted under VVW2, but not the reverse. Example: eWerkvertrag returns false
            /// here and true in IncludeItem with bVVW2 set.
            /// </summary>
            public static bool IncludeItemVVW1(MyEnums.EnumItemType itemType)
            {
                // Every label down to the final case shares one return false, so adding a label
                // anywhere in the stack excludes that type.
                switch (itemType)
                {
                    case MyEnums.EnumItemType.eNone:
                    case MyEnums.EnumItemType.eGesamtliste:
                    case MyEnums.EnumItemType.ePerson:
                    case MyEnums.EnumItemType.ePersonalausweis:
                    case MyEnums.EnumItemType.eReisepass:
                    case MyEnums.EnumItemType.eAuslaendischesAusweisdokument:
                    case MyEnums.EnumItemType.eFuehrerschein:
                    case MyEnums.EnumItemType.eGeburtsurkunde:
                    case MyEnums.EnumItemType.eOrganspendeausweis:
                    case MyEnums.EnumItemType.eAllergiepass:
                    case MyEnums.EnumItemType.eTestament:
                    case MyEnums.EnumItemType.eSonstigesDokument:

                    case MyEnums.EnumItemType.eRentenausweis:
                    case MyEnums.EnumItemType.eHeiratsurkunde:
                    case MyEnums.EnumItemType.eSterbeurkunde:
                    case MyEnums.EnumItemType.eImpfbuch:
                    case MyEnums.EnumItemType.eBonusheftZahnarzt:
                    // From here the labels go beyond the VVW2 list: contract types such as
                    // property purchase, employment, service, maintenance and leasing are excluded
                    // only under VVW1.
                    case MyEnums.EnumItemType.eKaufvertragImmobilie:
                    case MyEnums.EnumItemType.eArbeitsvertragAN:
                    case MyEnums.EnumItemType.eArbeitsvertragAG:
                    case MyEnums.EnumItemType.eGewerbesteuer:
                    case MyEnums.EnumItemType.eAbmahnung:
                    case MyEnums.EnumItemType.eAllgemeineGeschaeftsbedingungen:
                    case MyEnums.EnumItemType.eApostille:
                    case MyEnums.EnumItemType.eBusinessplan:
                    case MyEnums.EnumItemType.eBuerogemeinschaftsvertrag:
                    case MyEnums.EnumItemType.ePraxisgemeinschaftsvertrag:
                    case MyEnums.EnumItemType.eGemeinschaftspraxisvertrag:
                    case MyEnums.EnumItemType.eLeasingvertrag:
                    case MyEnums.EnumItemType.eGewerblichesSchutzrecht:
                    case MyEnums.EnumItemType.eZertifizierung:
                    case MyEnums.EnumItemType.eHandelsregisterauszug:
                    case MyEnums.EnumItemType.eBeratervertrag:
                    case MyEnums.EnumItemType.eDienstvertrag:
                    case MyEnums.EnumItemType.eWerkvertrag:
                    case MyEnums.EnumItemType.eWartungsvertragMaschinen:
                    case MyEnums.EnumItemType.eWartungsvertragFahrzeug:
                    case MyEnums.EnumItemType.eFirmenfahrzeug:
                    case MyEnums.EnumItemType.eHausmeistervertrag:
                    case MyEnums.EnumItemType.eReinigungsvertrag:
                    case MyEnums.EnumItemType.eProkura:
                    case MyEnums.EnumItemType.eGeneralhandlungsvollmacht:
                    case MyEnums.EnumItemType.eArtvollmacht:
                    case MyEnums.EnumItemType.eEinzelvollmacht:
                    case MyEnums.EnumItemType.eGeneralvollmacht:
                    case MyEnums.EnumItemType.eVorsorgevollmacht:
                    case MyEnums.EnumItemType.ePatientenverfuegung:
                    case MyEnums.EnumItemType.eBetreuungsverfuegung:
                    case MyEnums.EnumItemType.eEhegattenwiderspruch:
                    // Business liability and contents insurance, and the two "other" contract
                    // categories, are likewise excluded only under VVW1.
                    case MyEnums.EnumItemType.eHaftpflichtversicherungBeruf:
                    case MyEnums.EnumItemType.eHaftpflichtversicherungBetrieb:
                    case MyEnums.EnumItemType.eInhaltsversicherung:
                    case MyEnums.EnumItemType.eSonstigerBetreuungsvertrag:
                    case MyEnums.EnumItemType.eSonstigerFirmenvertrag:
                    return false;
                    // Types not named above, such as eKfzVersicherung, are accepted.
                    default:
                    return true;
                }
            }

            /// <summary>
            /// Builds the display label for a type. It starts from the member name with its first
            /// character dropped, which removes the "e" prefix. The switch then overwrites that
            /// default for names that need spaces, hyphens, umlauts or a different wording. Types
            /// with no case keep the default. For example, eRundfunkbeitrag gives
            /// "Rundfunkbeitrag", while eKfzVersicherung gives "KfzVersicherung", which is then
            /// replaced by "Kfz Versicherung".
            /// </summary>
            public static string mapItemTypeToString(MyEnums.EnumItemType itemType)
            {
                // Assumes every member name has at least one character before the label text,
                // which is what Substring(1) removes.
                string value = itemType.ToString().Substring(1);
                switch (itemType)
                {
                    case MyEnums.EnumItemType.eKfzVersicherung:
                        value = "Kfz Versicherung";
                        break;
                    case MyEnums.EnumItemType.eHaftpflichtversicherungPrivat :
                        value = "Haftpflichtversicherung Privat";
                        break;
                    case MyEnums.EnumItemType.eKrankenversicherungGesetzlich :
                        value = "Krankenversicherung Gesetzlich";
                        break;
                    case MyEnums.EnumItemType.eKrankenversicherungAusland:
                        value = "Krankenversicherung Ausland";
                        break;
                    case MyEnums.EnumItemType.eKrankenversicherungPrivat:
                        value = "Krankenversicherung Privat";
                        break;
                    // Labels containing umlauts are written out here because the enum names spell
                    // them as "ae", "oe" or "ue".
                    case MyEnums.EnumItemType.eAuslaendischesAusweisdokument:
                        value = "Ausländisches Ausweisdokument";
                        break;
                    case MyEnums.EnumItemType.eTelefonInternet:
                        value = "Telefon - Internet";
                        break;
                    case MyEnums.EnumItemType.ePayTv:
                        value = "Pay-TV";
                        break;
                    case MyEnums.EnumItemType.eSonstigesDokument:
                        value = "Sonstiges Dokument";
                        break;
                    case MyEnums.EnumItemType.eSonstigeMitgliedschaft:
                        value = "Sonstige Mitgliedschaft";
                        break;
                    case MyEnums.EnumItemType.eSonstigesMedienAbo:
                        value = "Sonstiges Medien-Abo";
                        break;
                    case MyEnums.EnumItemType.eSonstigeVersicherung :
                        value = "Sonstige Versicherung";
                        break;
                    case MyEnums.EnumItemType.eKfzSteuer :
                        value = "Kfz Steuer";
                        break;
                    case MyEnums.EnumItemType.eSonstigesBankgeschaeft:
                        value = "Sonstiges Bankgeschäft";
                        break;
                    case MyEnums.EnumItemType.eSonstigerVersorgungsvertrag:
                        value = "Sonstiger Versorgungsvertrag";
                        break;
                    case MyEnums.EnumItemType.eSonstigeAbgabe:
                        value = "Sonstige Abgabe";
                        break;
                    case MyEnums.EnumItemType.eSonstigerKommunikationsvertrag:
                        value = "Sonstiger Kommunikationsvertrag";
                        break;
                    case MyEnums.EnumItemType.eGebaeudeversicherung:
                    case MyEnums.EnumItemType.eBerufsunfaehigkeitsversicherung:
                        // These two names need only their "ae" turned into "ä".
                        // "Gebaeudeversicherung" becomes "Gebäudeversicherung" and
                        // "Berufsunfaehigkeitsversicherung" becomes
                        // "Berufsunfähigkeitsversicherung", both exactly the labels
                        // mapStringToItemType accepts. Replace changes every occurrence, so a name
                        // with a second "ae" would be altered twice.
                        value = value.Replace("ae", "ä");
                        break;
                    // Produces the same text as the default derived from the name.
                    case MyEnums.EnumItemType.eLebensversicherung :
                        value = "Lebensversicherung";
                        break;
                    case MyEnums.EnumItemType.eFuehrerschein:
                        // "Fuehrerschein" becomes "Führerschein"; Replace converts every "ue" in
                        // the name.
                        value = value.Replace("ue", "ü");
                        break;
                    case MyEnums.EnumItemType.ePerson:
                        // Here the label is not derived from the name: ePerson is shown as
                        // "Vertragsnehmer", and mapStringToItemType maps that word back to
                        // ePerson.
                        value = "Vertragsnehmer";
                        break;
                    case MyEnums.EnumItemType.eKfzLeasingvertrag:
                        value = "Kfz Leasingvertrag";
                        break;
                    case MyEnums.EnumItemType.eMobilvertragTelefonInternet:
                        value = "Mobilvertrag - Telefon - Internet";
                        break;
                    case MyEnums.EnumItemType.eMobilvertragInternet:
                        value = "Mobilvertrag - Internet";
                        break;
                    case MyEnums.EnumItemType.eMobilvertragTelefon:
                        value = "Mobilvertrag - Telefon";
                        break;
                    case MyEnums.EnumItemType.eUnfallversicherungPrivat:
                        value = "Unfallversicherung Privat";
                        break;
                    case MyEnums.EnumItemType.eRentenversicherungPrivat:
                        value = "Rentenversicherung Privat";
                        break;
                    case MyEnums.EnumItemType.eRentenversicherungFondsgebunden:
                        value = "Rentenversicherung Fondsgebunden";
                        break;
                    case MyEnums.EnumItemType.eWebdiensteEmail:
                        value = "Webdienste - E-Mail";
                        break;
                    case MyEnums.EnumItemType.eMobilitaetsvertrag:
                        value = "Mobilitätsvertrag";
                        break;
                    case MyEnums.EnumItemType.eBonusheftZahnarzt:
                        value = "Bonusheft Zahnarzt";
                        break;
                    case MyEnums.EnumItemType.eSoftwareApps:
                        value = "Software und Apps";
                        break;
                    case MyEnums.EnumItemType.eKaufvertragImmobilie:
                        value = "Kaufvertrag Immobilie";
                        break;
                    // The suffixes AN and AG are spelled out in parentheses; the reverse mapping
                    // expects exactly these strings.
                    case MyEnums.EnumItemType.eArbeitsvertragAN :
                        value = "Arbeitsvertrag (Arbeitnehmer)";
                        break;
                    case MyEnums.EnumItemType.eArbeitsvertragAG:
                        value = "Arbeitsvertrag (Arbeitgeber)";
                        break;
                    case MyEnums.EnumItemType.eAllgemeineGeschaeftsbedingungen:
                        value = "Allgemeine Geschäftsbedingungen";
                        break;
                    case MyEnums.EnumItemType.eBuerogemeinschaftsvertrag:
                        value = "Bürogemeinschaftsvertrag";
                        break;
                    case MyEnums.EnumItemType.eGewerblichesSchutzrecht:
                        value = "Gewerbliches Schutzrecht";
                        break;
                    case MyEnums.EnumItemType.eWartungsvertragMaschinen :
                        value = "Wartungsvertrag Maschinen";
                        break;
                    case MyEnums.EnumItemType.eWartungsvertragFahrzeug:
                        value = "Wartungsvertrag Fahrzeug";
                        break;
                    case MyEnums.EnumItemType.ePatientenverfuegung:
                        value = "Patientenverfügung";
                        break;
                    case MyEnums.EnumItemType.eBetreuungsverfuegung:
                        value = "Betreuungsverfügung";
                        break;
                    case MyEnums.EnumItemType.eHaftpflichtversicherungBeruf :
                        value = "Haftpflichtversicherung Beruf";
                        break;
                    case MyEnums.EnumItemType.eHaftpflichtversicherungBetrieb:
                        value = "Haftpflichtversicherung Betrieb";
                        break;
                    case MyEnums.EnumItemType.eSonstigerBetreuungsvertrag:
                        value = "Sonstiger Betreuungsvertrag";
                        break;
                    case MyEnums.EnumItemType.eSonstigerFirmenvertrag :
                        value = "Sonstiger Firmenvertrag";
                        break;
                }
                // If no case matched, value is still the prefix-stripped member name.
                return value;
            }

            /// <summary>
            /// Reverse of mapItemTypeToString, limited to the labels listed here. Matching is exact
            /// and case-sensitive, and umlauts must be the same characters, so "Fuehrerschein" or
            /// "kfz Versicherung" is not recognised. Any unlisted string, and null, falls through
            /// to eNone. A label that mapItemTypeToString produces for a type with no case here
            /// also returns eNone; for example, "Reisepass" from eReisepass is not listed.
            /// </summary>
            public static MyEnums.EnumItemType mapStringToItemType(string value)
            {
                // A switch on a null string matches no case and does not throw, so null reaches
                // the final return.
                switch (value)
                {
                    case "Rundfunkbeitrag":
                        return MyEnums.EnumItemType.eRundfunkbeitrag;

                    case "Kfz Versicherung":
                        return MyEnums.EnumItemType.eKfzVersicherung;
                    case "Haftpflichtversicherung Privat":
                        return MyEnums.EnumItemType.eHaftpflichtversicherungPrivat;
                    case "Krankenversicherung Gesetzlich":
                        return MyEnums.EnumItemType.eKrankenversicherungGesetzlich;
                    case "Krankenversicherung Ausland":
                        return MyEnums.EnumItemType.eKrankenversicherungAusland;
                    case "Krankenversicherung Privat":
                        return MyEnums.EnumItemType.eKrankenversicherungPrivat;
                    case "Krankenzusatzversicherung":
                        return MyEnums.EnumItemType.eKrankenzusatzversicherung;
                    case "Zahnzusatzversicherung":
                        return MyEnums.EnumItemType.eZahnzusatzversicherung;
                    case "Ausländisches Ausweisdokument":
                        return MyEnums.EnumItemType.eAuslaendischesAusweisdokument;
                    case "Telefon - Internet":
                        return MyEnums.EnumItemType.eTelefonInternet;
                    case "Pay-TV":
                        return MyEnums.EnumItemType.ePayTv;
                    case "Sonstiges Dokument":
                        return MyEnums.EnumItemType.eSonstigesDokument;
                    case "Sonstige Mitgliedschaft":
                        return MyEnums.EnumItemType.eSonstigeMitgliedschaft;
                    case "Sonstiges Medien-Abo":
                        return MyEnums.EnumItemType.eSonstigesMedienAbo;
                    case "Sonstige Versicherung":
                        return MyEnums.EnumItemType.eSonstigeVersicherung;
                    case "Kfz Steuer":
                        return MyEnums.EnumItemType.eKfzSteuer;
                    case "Sonstiges Bankgeschäft":
                        return MyEnums.EnumItemType.eSonstigesBankgeschaeft;
                    case "Sonstiger Versorgungsvertrag":
                        return MyEnums.EnumItemType.eSonstigerVersorgungsvertrag;
                    case "Sonstige Abgabe":
                        return MyEnums.EnumItemType.eSonstigeAbgabe;
                    case "Sonstiger Kommunikationsvertrag":
                        return MyEnums.EnumItemType.eSonstigerKommunikationsvertrag;
                    // Matches the umlaut text that the Replace branch of mapItemTypeToString
                    // produces from eGebaeudeversicherung.
                    case "Gebäudeversicherung":
                        return MyEnums.EnumItemType.eGebaeudeversicherung;
                    case "Berufsunfähigkeitsversicherung":
                        return MyEnums.EnumItemType.eBerufsunfaehigkeitsversicherung;
                    case "Lebensversicherung":
                        return MyEnums.EnumItemType.eLebensversicherung;
                    case "Führerschein":
                        return MyEnums.EnumItemType.eFuehrerschein;
                    // Accepts the substituted label for ePerson; the string "Person" is not
                    // recognised.
                    case "Vertragsnehmer":
                        return MyEnums.EnumItemType.ePerson;
                    case "Kfz Leasingvertrag":
                        return MyEnums.EnumItemType.eKfzLeasingvertrag;
                    case "Mobilvertrag - Telefon - Internet":
                        return MyEnums.EnumItemType.eMobilvertragTelefonInternet;
                    // "Mobilvertrag" and "Internet" have no case in mapItemTypeToString, so these
                    // strings equal the prefix-stripped member names.
                    case "Mobilvertrag":
                        return MyEnums.EnumItemType.eMobilvertrag;
                    case "Internet":
                        return MyEnums.EnumItemType.eInternet;
                    case "Mobilvertrag - Internet":
                        return MyEnums.EnumItemType.eMobilvertragInternet;
                    case "Mobilvertrag - Telefon":
                        return MyEnums.EnumItemType.eMobilvertragTelefon;
                    case "Unfallversicherung Privat":
                        return MyEnums.EnumItemType.eUnfallversicherungPrivat;
                    case "Rentenversicherung Privat":
                        return MyEnums.EnumItemType.eRentenversicherungPrivat;
                    case "Rentenversicherung Fondsgebunden":
                        return MyEnums.EnumItemType.eRentenversicherungFondsgebunden;
                    case "Webdienste - E-Mail":
                        return MyEnums.EnumItemType.eWebdiensteEmail;
                    case "Mobilitätsvertrag":
                        return MyEnums.EnumItemType.eMobilitaetsvertrag;
                    case "Bonusheft Zahnarzt":
                        return MyEnums.EnumItemType.eBonusheftZahnarzt;
                    case "Software und Apps":
                        return MyEnums.EnumItemType.eSoftwareApps;
                    // This group of single-word labels also relies on mapItemTypeToString's
                    // default of dropping the first character of the name.
                    case "Automobilclub":
                        return MyEnums.EnumItemType.eAutomobilclub;
                    case "Stromvertrag":
                        return MyEnums.EnumItemType.eStromvertrag;
                    case "Wasserversorgung":
                        return MyEnums.EnumItemType.eWasserversorgung;
                    case "Zeitschrift":
                        return MyEnums.EnumItemType.eZeitschrift;
                    case "Zeitung":
                        return MyEnums.EnumItemType.eZeitung;
                    case "Verein":
                        return MyEnums.EnumItemType.eVerein;
                    case "Sportstudio":
                        return MyEnums.EnumItemType.eSportstudio;
                    case "Hausratversicherung":
                        return MyEnums.EnumItemType.eHausratversicherung;
                    case "Streaming" :
                        return MyEnums.EnumItemType.eStreaming;
                    case "Rechtsschutzversicherung":
                        return MyEnums.EnumItemType.eRechtsschutzversicherung;
                    case "Hundesteuer":
                        return MyEnums.EnumItemType.eHundesteuer;
                    case "Reiseversicherung":
                        return MyEnums.EnumItemType.eReiseversicherung;
                    case "Rentenbescheid":
                        return MyEnums.EnumItemType.eRentenbescheid;
                    case "Kaufvertrag":
                        return MyEnums.EnumItemType.eKaufvertrag;
                    case "Kaufvertrag Immobilie":
                        return MyEnums.EnumItemType.eKaufvertragImmobilie;
                    // The parenthesised forms must match mapItemTypeToString character for
                    // character, including the spaces.
                    case "Arbeitsvertrag (Arbeitnehmer)":
                        return MyEnums.EnumItemType.eArbeitsvertragAN;
                    case "Arbeitsvertrag (Arbeitgeber)":
                        return MyEnums.EnumItemType.eArbeitsvertragAG;
                    case "Allgemeine Geschäftsbedingungen":
                        return MyEnums.EnumItemType.eAllgemeineGeschaeftsbedingungen;
                    case "Bürogemeinschaftsvertrag":
                        return MyEnums.EnumItemType.eBuerogemeinschaftsvertrag;
                    case "Gewerbliches Schutzrecht":
                        return MyEnums.EnumItemType.eGewerblichesSchutzrecht;
                    case "Wartungsvertrag Maschinen":
                        return MyEnums.EnumItemType.eWartungsvertragMaschinen;
                    case "Wartungsvertrag Fahrzeug":
                        return MyEnums.EnumItemType.eWartungsvertragFahrzeug;
                    case "Patientenverfügung":
                        return MyEnums.EnumItemType.ePatientenverfuegung;
                    case "Betreuungsverfügung":
                        return MyEnums.EnumItemType.eBetreuungsverfuegung;
                    case "Haftpflichtversicherung Beruf":
                        return MyEnums.EnumItemType.eHaftpflichtversicherungBeruf;
                    case "Haftpflichtversicherung Betrieb":
                        return MyEnums.EnumItemType.eHaftpflichtversicherungBetrieb;
                    case "Sonstiger Betreuungsvertrag":
                        return MyEnums.EnumItemType.eSonstigerBetreuungsvertrag;
                    case "Sonstiger Firmenvertrag":
                        return MyEnums.EnumItemType.eSonstigerFirmenvertrag;
                    // The remaining cases cover types that are excluded only under VVW1; as plain
                    // names, their labels also come from the default derivation.
                    case "Abmahnung":
                        return MyEnums.EnumItemType.eAbmahnung;
                    case "Beratervertrag":
                        return MyEnums.EnumItemType.eBeratervertrag;
                    case "Dienstvertrag":
                        return MyEnums.EnumItemType.eDienstvertrag;
                    case "Gewerbesteuer":
                        return MyEnums.EnumItemType.eGewerbesteuer;
                    case "Hausmeistervertrag":
                        return MyEnums.EnumItemType.eHausmeistervertrag;
                    case "Inhaltsversicherung":
                        return MyEnums.EnumItemType.eInhaltsversicherung;
                    case "Leasingvertrag":
                        return MyEnums.EnumItemType.eLeasingvertrag;
                    case "Praxisgemeinschaftsvertrag":
                        return MyEnums.EnumItemType.ePraxisgemeinschaftsvertrag;
                    case "Reinigungsvertrag":
                        return MyEnums.EnumItemType.eReinigungsvertrag;
                    case "Werkvertrag":
                        return MyEnums.EnumItemType.eWerkvertrag;

                }
                // eNone also serves as the "not recognised" result, so a caller cannot tell an
                // unknown label apart from a genuine eNone.
                return MyEnums.EnumItemType.eNone;
            }
        }
    }
}
