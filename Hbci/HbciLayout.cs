/*
 * Parses a fixed text table once into rows, one per segment identifier and version range, and
 * answers two questions from them. Suche finds where an element and its group parts sit in a given
 * segment version. Version picks the segment version to send by weighing the table's ranges
 * against the highest version the bank's parameter data reports. Rows are searched in table order,
 * and the first match wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mibelix.Syleno.Hbci
{
    /// <summary>
    /// Wo die Elemente der Dialoge in den Segmenten stehen (FinTS 3.0, Formals und
    /// Geschäftsvorfälle; Position 1 ist der Segmentkopf). Eine Zeile je Segment und
    /// Versionsbereich: "Element=Position" oder "Element=Position(Teil,Teil,-,…)" für die Teile
    /// einer Datenelementgruppe (- ein Teil ohne Namen), "@n" die Position der Binärdaten, die zum
    /// Element gehören.
    /// </summary>
    internal static class HbciLayout
    {
        /// <summary>
        /// Each entry is an identifier, an optional version or range, a colon, then space-separated
        /// Element=Position pairs. Names left of '=' must be Elements members and names in
        /// parentheses SubElements members, or parsing fails.
        /// </summary>
        private static readonly string[] Tabelle =
        {
            "HNHBK: BezugsSegmentNr=4",
            "HKIDN 2: Kreditinstitutskennung=2(Landeskennung,Bankleitzahl) _121=2(_110,_104) Kundensystemkennung=3 _126=3 Kundensystemstatus=4 _127=4 HBCI_Version=5 _128=5",
            "HKVVB 3: Bankparameterversion=2 Userparameterversion=3 Sprachkennung=4 ProdBez=5 ProdVer=6",
            "HKSYN 3: Synchronisierungsmodus=2",
            "HISYN: SystemID=2",
            "HKISA 3: Sicherheitsapplikation_Kennung=2 Sicherheitsapplikation=4 Sicherheitsverf_PIN=5 Kennung_Zertstelle_Verschluesselung=6",
            "HKSAK 3: _147=2 _87=4 _205=5 _191=6 _190=7(_237,_156,_231,_143,_31,_71,_30) _282=8(_223,_87)",
            "HKTAN 6-7: TAN_Prozess=2 GeschaeftsvorfallCode=3 Zusatzwerte=5 Auftragsreferenz=6 Einzelschritt=7 Bezeichnung_des_TAN_Mediums=12",
            "HITAN: TAN_Prozess=2 Auftragsreferenz=4 Challenge=5@6 Bezeichnung_des_TAN_Mediums=8",
            "HKTAB 4-5: Anzahl_anzuzeigender_TAN_Medien=2 TAN_Medienklasse_4_0=3",
            "HITAB 4: TANEinsatzoption=2 TANMedienListe=3(TANMediumKlasse,Status,Kartennummer,-,-,-,-,-,-,-,-,-,BezeichnungTANMedium,-,Mobiltelefonnummer)",
            "HITAB 5: TANEinsatzoption=2 TANMedienListe=3(TANMediumKlasse,Status,-,Kartennummer,-,-,-,-,-,-,-,-,-,BezeichnungTANMedium,-,Mobiltelefonnummer)",
            "HKTSY 1: ATC_Cryptogramm=2 TAN=3 TAN_Kartennummer=4 TAN_Kartenfolgenummer=5",
            "HITSYS: HE_HKTSY_Parameter=5(SE_KartenNrErf,SE_KartenFoNrErf)",
            "HKPAE 1: PIN_neu=2",
            "HISPA: Kontoverbindung=2(-,IBAN,BIC,KontonummerOderIBAN,Kreditkarte)",
            "HKSAL 5-6: CAccountId=2(CNumber,CSubaccount,CCountrycode,CBlz) CAllAccounts=3",
            "HKSAL 7-8: CAccountId=2(CIban,CBic,CNumber,CSubaccount,CCountrycode,CBlz) CAllAccounts=3",
            "HKKAZ 5-6: CAccountId=2(CNumber,CSubaccount,CCountrycode,CBlz) CAllAccounts=3 CDatFrom=4 CDatTo=5",
            "HKKAZ 7: CAccountId=2(CIban,CBic,CNumber,CSubaccount,CCountrycode,CBlz) CAllAccounts=3 CDatFrom=4 CDatTo=5",
            "HIKAZ: StatementOfAccount=2 StatementOfRsrvdAccount=3",
            "HKCCS 1: CAccountId=2(CIban,CBic,CNumber,CSubaccount,CCountrycode,CBlz) CIPainId=3 Cin=4",
            "HKDSB 1: CAccountId=2(CIban,CBic,CNumber,CSubaccount,CCountrycode,CBlz)",
            // HIDSB: eine Lastschrift je Segment; die zweite Zeile nennt dieselben Stellen so, wie frmBestandLast sie liest.
            "HIDSB: Auftraggeber_IBAN_BIC=2(IBAN,BIC) DatumRueckgabe=3(Datum,ZielZeitEinheit) Empfaengername=4 Ziel_IBAN_BIC=5(IBAN,BIC) Verwendungszweck=6 Betrag=7(Betrag,Waehrung) StatusCodeRueckgabe=8 Mandatsreferenz=9 Creditor_Identifier=10 SEPAREF=11 AutraegeId=12 EC=13",
            "HIDSB: BuchDat=3(BuchDatSt,ZielZeitEinheit) RgltName=4 Gegenkonto=5(GegenktoKto,GegenktoBlz) Zweck=6 Betrag=7(BetragWert,BetragWhg) Buchungstext=8 MANDREF=9 GLAEUBREF=10",
            "HIDSBS: UmsZeitraum=5(UmsZeitraumSt)",
        };

        internal class Lage
        {
            public int Position;
            public int BinaerPosition;
            public List<SubElements?> Teile = new List<SubElements?>();
        }

        /// <summary>
        /// Von and Bis stay 0 when the row names no version, which makes the row match every
        /// version.
        /// </summary>
        private class Zeile
        {
            public string Kennung;
            public int Von;
            public int Bis;
            public Dictionary<Elements, Lage> Elemente = new Dictionary<Elements, Lage>();
        }

        /// <summary>
        /// Built once, on first use of the class. A malformed table entry makes int.Parse or
        /// Enum.Parse throw here, and then every call into HbciLayout fails.
        /// </summary>
        private static readonly List<Zeile> Zeilen = Tabelle.Select(Lies).ToList();

        private static Zeile Lies(string text)
        {
            string[] kopfRest = text.Split(new[] { ':' }, 2);
            string[] kopf = kopfRest[0].Split(' ');
            Zeile z = new Zeile { Kennung = kopf[0], Von = 0, Bis = 0 };
            if (kopf.Length > 1)
            {
                // A single number sets Von and Bis to the same value, e.g. "HITAB 4" gives 4 to 4,
                // while "HKTAN 6-7" gives 6 and 7.
                string[] vb = kopf[1].Split('-');
                z.Von = int.Parse(vb[0]);
                z.Bis = int.Parse(vb[vb.Length - 1]);
            }
            foreach (string eintrag in kopfRest[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] nameWert = eintrag.Split('=');
                string wert = nameWert[1];
                Lage lage = new Lage();
                int klammer = wert.IndexOf('(');
                if (klammer >= 0)
                {
                    // Strips the parentheses: for "2(Landeskennung,Bankleitzahl)" the substring is
                    // "Landeskennung,Bankleitzahl", which is split at commas. A '-' keeps its slot
                    // as null, so later parts stay at their index.
                    foreach (string t in wert.Substring(klammer + 1, wert.Length - klammer - 2).Split(','))
                        lage.Teile.Add(t == "-" ? (SubElements?)null : Enum.Parse<SubElements>(t));
                    wert = wert.Substring(0, klammer);
                }
                string[] posBin = wert.Split('@');
                lage.Position = int.Parse(posBin[0]);
                lage.BinaerPosition = posBin.Length > 1 ? int.Parse(posBin[1]) : lage.Position;
                // If an element name repeats within one row, the later entry overwrites the
                // earlier one.
                z.Elemente[Enum.Parse<Elements>(nameWert[0])] = lage;
            }
            return z;
        }

        /// <summary>Wo das Element in dieser Segmentversion steht; null, wenn es dort keins gibt.</summary>
        internal static Lage Suche(string kennung, int version, Elements element)
        {
            foreach (Zeile z in Zeilen)
            {
                // A row without a version matches any version; otherwise the version must lie
                // within Von to Bis. Both HIDSB rows match, so an element named in both, like
                // Betrag, takes its parts from the first.
                if (z.Kennung == kennung && (z.Von == 0 || (version >= z.Von && version <= z.Bis)) && z.Elemente.TryGetValue(element, out Lage lage))
                    return lage;
            }
            return null;
        }

        /// <summary>
        /// Die Version, in der ein Segment gesendet wird: die höchste, die die Bank in ihren BPD
        /// (Parametersegment HIxxxS) nennt und die hier beschrieben ist; ohne BPD-Angabe die höchste
        /// beschriebene.
        /// </summary>
        internal static int Version(string kennung, MibelixBPD bpd)
        {
            List<Zeile> bekannt = Zeilen.Where(z => z.Kennung == kennung && z.Von > 0).ToList();
            // An identifier with no versioned row, e.g. HKSPA or HITAN, uses the bank's highest
            // version if there is one, otherwise 1.
            if (bekannt.Count == 0) return bpd != null && bpd.HoechsteVersion(kennung) > 0 ? bpd.HoechsteVersion(kennung) : 1;
            int hoechste = bekannt.Max(z => z.Bis);
            int bank = bpd != null ? bpd.HoechsteVersion(kennung) : 0;
            // The bank's version is used only when it is below the highest described version and
            // falls inside a described range. For HKSAL (rows 5-6 and 7-8, highest 8), bank 7
            // gives 7, bank 9 gives 8 and bank 4 gives 8.
            if (bank > 0 && bank < hoechste && bekannt.Any(z => bank >= z.Von && bank <= z.Bis)) return bank;
            return hoechste;
        }
    }
}
