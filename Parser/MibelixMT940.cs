/*
 * Lesen cuts the text into tagged fields and hands each one to Feld. Feld keeps statement state
 * across calls in instance fields: the account, the currency, the running balance and the index
 * where the current statement's transactions start. A :61: field adds a transaction, a following
 * :86: enriches the newest transaction of the same statement, and a closing balance writes running
 * balances into every transaction since the statement's start. Field order therefore matters: the
 * currency and opening balance must precede the :61: lines that use them. MibelixMT942 runs the
 * same parser unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Parser
{
    /// <summary>
    /// Liest Kontoauszüge im SWIFT-Format MT940 (gebuchte Umsätze der Bank oder einer Datei):
    /// je Auszug :25: Konto, :60F:/:60M: Anfangssaldo, je Umsatz :61: und :86:, :62F:/:62M:
    /// Schlusssaldo. Zeilen, die nicht passen, meldet der Logger als Fehler.
    /// </summary>
    public class MibelixMT940
    {
        // :61: Valuta JJMMTT, Buchung MMTT, Soll/Haben, Kapitalart, Betrag, Buchungsschlüssel,
        // Kundenreferenz, //Bankreferenz, in der Folgezeile Ergänzungen.
        private static readonly Regex rx61 = new Regex(@"^(\d{6})(\d{4})?(RC|RD|C|D)([A-Z])?(\d+,\d*)([NFS][A-Z0-9]{3})([^/\n]*)(?://([^\n]*))?", RegexOptions.Compiled);
        /// <summary>
        /// Balance fields consist of a C or D mark, a date YYMMDD, a currency and an amount with a
        /// decimal comma, captured as groups 1 to 4 in that order.
        /// </summary>
        private static readonly Regex rxSaldo = new Regex(@"^(C|D)(\d{6})([A-Z]{3})(\d+,\d*)", RegexOptions.Compiled);
        private static readonly Regex rxFeld = new Regex(@"^:(\d\d[A-Z]?):", RegexOptions.Compiled);
        /// <summary>
        /// These keywords, each directly followed by "+", mark where one SEPA value ends and the
        /// next begins in the joined purpose text.
        /// </summary>
        private static readonly Regex rxSepa = new Regex(@"(EREF|MREF|CRED|SVWZ|KREF|ABWA|ABWE|DEBT|COAM|OAMT|IBAN|BIC)\+", RegexOptions.Compiled);

        public List<MibelixUmsatz> Umsaetze { get; } = new List<MibelixUmsatz>();

        private MibelixKonto mKonto = new MibelixKonto();
        private string mWaehrung = "";
        /// <summary>
        /// Index in Umsaetze of the first transaction not yet given a balance; :20: resets it, and
        /// so does each closing balance.
        /// </summary>
        private int mAuszugStart;
        /// <summary>Der Saldo, vom Anfangssaldo an um jeden Umsatz fortgezählt.</summary>
        private double mSaldo;

        public MibelixMT940(string sMT940)
        {
            Logger.Clear();
            if (string.IsNullOrEmpty(sMT940)) return;
            Lesen(sMT940);
        }

        /// <summary>
        /// Sammelt die Felder (ein Feld reicht bis zur nächsten Zeile, die mit :NN: beginnt);
        /// "-" beendet einen Auszug, SWIFT-Kopfzeilen "{…" werden übergangen.
        /// </summary>
        private void Lesen(string sText)
        {
            // All line endings become LF before splitting.
            string[] aZeilen = sText.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            string sTag = null;
            string sInhalt = "";
            int iFelder = 0;
            foreach (string z in aZeilen)
            {
                string sZeile = z.TrimEnd();
                Match m = rxFeld.Match(sZeile);
                // A new tag, a "-" line, a "-}" trailer or a "{" header line closes the open
                // field. Only a tag starts a new one, so text after a terminator line stays
                // outside any field.
                if (m.Success || sZeile == "-" || sZeile.StartsWith("-}") || sZeile.StartsWith("{"))
                {
                    if (sTag != null) Feld(sTag, sInhalt);
                    sTag = null;
                    if (m.Success)
                    {
                        sTag = m.Groups[1].Value;
                        sInhalt = sZeile.Substring(m.Length);
                        iFelder++;
                    }
                }
                else if (sTag != null)
                {
                    // Continuation lines are kept with their line break so that :61: and :86:
                    // parsing can see the line structure; trailing whitespace is already trimmed.
                    sInhalt += "\n" + sZeile;
                }
                else if (sZeile.Trim().Length > 0)
                {
                    // Non-blank lines outside any field, such as text after a "-" line, are logged
                    // and then skipped.
                    Logger.WriteLog("MT940: Zeile ohne Feld: " + sZeile, true);
                }
            }
            // Flushes the last field when the text ends without a terminator line.
            if (sTag != null) Feld(sTag, sInhalt);
            if (iFelder == 0) Logger.WriteLog("MT940: keine Felder gefunden", true);
        }

        private void Feld(string sTag, string sInhalt)
        {
            switch (sTag)
            {
                case "20":
                    // :20: starts a new statement: the account is cleared, and transactions added
                    // before this point no longer receive this statement's balance.
                    mKonto = new MibelixKonto();
                    mAuszugStart = Umsaetze.Count;
                    break;
                case "25":
                    mKonto = LeseKonto(sInhalt.Trim());
                    break;
                case "60F":
                case "60M":
                    Match ms = rxSaldo.Match(sInhalt.Trim());
                    if (ms.Success)
                    {
                        mWaehrung = ms.Groups[3].Value;
                        // The mark sets the sign: "D" with amount 100,00 starts the running
                        // balance at -100.
                        mSaldo = (ms.Groups[1].Value == "D" ? -1 : 1) * MibelixProcs.BetragWert(ms.Groups[4].Value);
                    }
                    else Logger.WriteLog("MT940: Anfangssaldo nicht lesbar: " + sInhalt, true);
                    break;
                case "34F":
                    // MT942 hat keinen Anfangssaldo; die Währung steht beim Mindestbetrag.
                    if (sInhalt.Trim().Length >= 3) mWaehrung = sInhalt.Trim().Substring(0, 3);
                    break;
                case "61":
                    Lese61(sInhalt);
                    break;
                case "86":
                    // A :86: with no :61: from the same statement is ignored.
                    if (Umsaetze.Count > mAuszugStart) Lese86(Umsaetze[Umsaetze.Count - 1], sInhalt);
                    break;
                case "62F":
                case "62M":
                    Match me = rxSaldo.Match(sInhalt.Trim());
                    if (!me.Success)
                    {
                        Logger.WriteLog("MT940: Schlusssaldo nicht lesbar: " + sInhalt, true);
                        break;
                    }
                    // Jeder Umsatz des Auszugs trägt den Saldo nach ihm, vom Anfangssaldo aus gezählt;
                    // der letzte so den Schlusssaldo.
                    for (int i = mAuszugStart; i < Umsaetze.Count; i++)
                    {
                        // Rounding to two places after every step keeps floating-point drift out
                        // of the stored values; the stored value is the absolute balance, and its
                        // sign becomes the D or C mark.
                        mSaldo = Math.Round(mSaldo + MibelixProcs.BetragWert(Umsaetze[i].Betrag.Wert), 2);
                        Umsaetze[i].SchlussSaldo.Kennung = mSaldo < 0 ? "D" : "C";
                        Umsaetze[i].SchlussSaldo.Waehrung = me.Groups[3].Value;
                        Umsaetze[i].SchlussSaldo.Wert = MibelixProcs.Betrag2String(Math.Abs(mSaldo));
                        Umsaetze[i].SaldoDatum = Datum(me.Groups[2].Value);
                    }
                    // Moving the start past these transactions keeps a later closing balance from
                    // counting them again. mSaldo itself carries on into the next statement until
                    // a new opening balance replaces it.
                    mAuszugStart = Umsaetze.Count;
                    break;
            }
        }

        /// <summary>
        /// "BLZ/Kontonummer" (mit Währung dahinter) oder eine IBAN.
        /// </summary>
        private static MibelixKonto LeseKonto(string s)
        {
            MibelixKonto k = new MibelixKonto();
            int i = s.IndexOf('/');
            // i > 0 requires text before the slash. Example: "10020030/1234567890EUR" gives the
            // BLZ and the number, and the digit match drops the trailing currency.
            if (i > 0)
            {
                k.BLZ = s.Substring(0, i).Trim();
                k.Nummer = Regex.Match(s.Substring(i + 1), @"^\s*(\d+)").Groups[1].Value;
                // "DEUTDEFF/DE89…" nennt BIC und IBAN
                if (k.Nummer == "" && Regex.IsMatch(s.Substring(i + 1).Trim(), "^[A-Z]{2}\\d{2}"))
                {
                    k.BIC = k.BLZ;
                    k.BLZ = "";
                    k.IBAN = Regex.Match(s.Substring(i + 1).Trim(), "^[A-Z]{2}\\d{2}[A-Z0-9]+").Value;
                }
            }
            else if (Regex.IsMatch(s, "^[A-Z]{2}\\d{2}"))
            {
                k.IBAN = Regex.Match(s, "^[A-Z]{2}\\d{2}[A-Z0-9]+").Value;
                // A German IBAN has 22 characters. The match gets longer when a currency code
                // follows directly, because [A-Z0-9]+ takes it too.
                if (k.IBAN.Length > 22 && k.IBAN.StartsWith("DE")) k.IBAN = k.IBAN.Substring(0, 22);
            }
            else
            {
                // Otherwise only the leading digits become the account number; any other text
                // gives "".
                k.Nummer = Regex.Match(s, @"^\d+").Value;
            }
            return k;
        }

        private void Lese61(string s)
        {
            Match m = rx61.Match(s);
            if (!m.Success)
            {
                Logger.WriteLog("MT940: Umsatzzeile :61: nicht lesbar: " + s, true);
                return;
            }
            MibelixUmsatz u = new MibelixUmsatz();
            // The value date YYMMDD becomes YYYYMMDD, and it also serves as the booking date when
            // the :61: has no booking date.
            u.Wertstellungsdatum = Datum(m.Groups[1].Value);
            u.Buchungsdatum = u.Wertstellungsdatum;
            if (m.Groups[2].Success)
            {
                // Das Buchungsdatum hat kein Jahr: über den Jahreswechsel liegt es ein Jahr daneben.
                int iJahr = 2000 + int.Parse(m.Groups[1].Value.Substring(0, 2));
                int iMonV = int.Parse(m.Groups[1].Value.Substring(2, 2));
                int iMonB = int.Parse(m.Groups[2].Value.Substring(0, 2));
                if (iMonB - iMonV > 6) iJahr--;
                else if (iMonV - iMonB > 6) iJahr++;
                u.Buchungsdatum = iJahr.ToString() + m.Groups[2].Value;
            }
            u.Betrag.Kennung = m.Groups[3].Value;
            u.Betrag.Waehrung = mWaehrung;
            u.Betrag.Wert = Betrag(m.Groups[5].Value);
            // NONREF means there is no customer reference.
            u.Referenz = m.Groups[7].Value.Trim() == "NONREF" ? "" : m.Groups[7].Value.Trim();
            u.Bankreferenz = m.Groups[8].Value.Trim();
            u.Konto.Nummer = mKonto.Nummer;
            u.Konto.BLZ = mKonto.BLZ;
            u.Konto.IBAN = mKonto.IBAN;
            u.Konto.BIC = mKonto.BIC;
            // The currency comes from the last opening balance or :34F:, because the :61: line
            // itself carries none.
            u.Konto.Waehrung = mWaehrung;
            Umsaetze.Add(u);
        }

        /// <summary>
        /// Mehrzweckfeld: GV-Code und ?-Unterfelder (00 Buchungstext, 10 Primanota, 20-29 und
        /// 60-63 Verwendungszweck, 30 BLZ/BIC, 31 Konto/IBAN, 32-33 Name); ohne Unterfelder ist
        /// alles Verwendungszweck. Die SEPA-Angaben EREF+, MREF+, CRED+ stehen im Zweck.
        /// </summary>
        private static void Lese86(MibelixUmsatz u, string s)
        {
            string sText = s.Replace("\n", "");
            // Structured :86: text starts with three digits and a non-alphanumeric separator,
            // which is taken from the text itself. Newlines are removed first, so subfields split
            // across lines join up again.
            if (sText.Length > 3 && Char.IsDigit(sText[0]) && Char.IsDigit(sText[1]) && Char.IsDigit(sText[2]) && !Char.IsLetterOrDigit(sText[3]))
            {
                u.GVCode = sText.Substring(0, 3);
                char cTrenner = sText[3];
                foreach (string sUnter in sText.Substring(4).Split(cTrenner))
                {
                    // Subfields shorter than two characters carry no code and are skipped. The
                    // first two characters are the code and the rest is the value.
                    if (sUnter.Length < 2) continue;
                    string sWert = sUnter.Substring(2);
                    switch (MibelixProcs.StringToInt(sUnter.Substring(0, 2)))
                    {
                        case 0: u.Buchungstext = sWert; break;
                        case 10: u.Primanota = sWert; break;
                        case 30:
                            // A value beginning with six capital letters is taken as a BIC, any
                            // other value as a bank code.
                            if (Regex.IsMatch(sWert, "^[A-Z]{6}")) u.GegenKonto.BIC = sWert;
                            else u.GegenKonto.BLZ = sWert;
                            break;
                        case 31:
                            // A value that starts with two letters and two digits is an IBAN;
                            // otherwise it is a plain account number.
                            if (Regex.IsMatch(sWert, "^[A-Z]{2}\\d{2}")) u.GegenKonto.IBAN = sWert;
                            else u.GegenKonto.Nummer = sWert;
                            break;
                        case 32:
                        case 33:
                            if (sWert.Length > 0) u.Name.Add(sWert);
                            break;
                        default:
                            int iNr = MibelixProcs.StringToInt(sUnter.Substring(0, 2));
                            if ((iNr >= 20 && iNr <= 29) || (iNr >= 60 && iNr <= 63))
                            {
                                if (sWert.Length > 0) u.VWZ.Add(sWert);
                            }
                            break;
                    }
                }
            }
            else
            {
                // Unstructured text becomes one purpose line per non-blank line.
                foreach (string z in s.Split('\n'))
                {
                    if (z.Trim().Length > 0) u.VWZ.Add(z.Trim());
                }
            }
            // LeseSepa needs the purpose lines that were just filled, so it must run last.
            LeseSepa(u);
        }

        /// <summary>
        /// Die Werte der SEPA-Kennungen im zusammengesetzten Verwendungszweck.
        /// </summary>
        internal static void LeseSepa(MibelixUmsatz u)
        {
            // The lines are joined without a separator because a value may be split across lines.
            // Example: "EREF+ABC" and "MREF+M1 SVWZ+Rent" give EREF "ABC" and MREF "M1", while
            // SVWZ is matched but not stored.
            string sZweck = string.Join("", u.VWZ);
            MatchCollection mc = rxSepa.Matches(sZweck);
            for (int i = 0; i < mc.Count; i++)
            {
                int iAb = mc[i].Index + mc[i].Length;
                int iBis = i + 1 < mc.Count ? mc[i + 1].Index : sZweck.Length;
                string sWert = sZweck.Substring(iAb, iBis - iAb).Trim();
                switch (mc[i].Groups[1].Value)
                {
                    // A field already set is never overwritten, so the first value found wins. An
                    // EREF of NOTPROVIDED is skipped.
                    case "EREF": if (u.EndToEndId == "" && sWert != "NOTPROVIDED") u.EndToEndId = sWert; break;
                    case "MREF": if (u.MandatsRef == "") u.MandatsRef = sWert; break;
                    case "CRED": if (u.GläubigerID == "") u.GläubigerID = sWert; break;
                }
            }
        }

        /// <summary>
        /// JJMMTT als JJJJMMTT.
        /// </summary>
        private static string Datum(string s)
        {
            // The century is fixed: YYMMDD becomes "20" followed by YYMMDD.
            return "20" + s;
        }

        /// <summary>
        /// "12," oder "12,5" wie gespeichert: "12,00", "12,50".
        /// </summary>
        internal static string Betrag(string s)
        {
            return MibelixProcs.Betrag2String(MibelixProcs.BetragWert(s));
        }
    }

    /// <summary>
    /// Vorgemerkte Umsätze (MT942): die Felder :61:/:86: wie MT940; :13D:, :34F:, :90D:/:90C:
    /// (Zeitpunkt, Mindestbetrag, Summen) speichert das Programm nicht.
    /// </summary>
    public class MibelixMT942 : MibelixMT940
    {
        /// <summary>
        /// Only the base constructor runs, so MT942 fields reach the same Feld cases as MT940.
        /// </summary>
        public MibelixMT942(string sMT942)
            : base(sMT942)
        {
        }
    }
}
