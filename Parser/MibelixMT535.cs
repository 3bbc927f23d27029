/*
 * Walks the text line by line and passes each complete field, meaning its ":NN(x):" tag line plus
 * any untagged continuation lines, to Feld. Feld carries the current holding p between calls: a
 * FIN start block creates it, the tagged fields fill it, and the FIN end block adds it to
 * Depot.Bestand. The statement date from a STAT date field goes to Depot.Datum whether or not a
 * holding is open. Holding fields that appear outside a FIN block are ignored, because p is null
 * there.
 */
using System;
using System.Text.RegularExpressions;

namespace Mibelix.Syleno.Parser
{
    /// <summary>
    /// Liest eine Depotaufstellung im SWIFT-Format MT535 (auch MT571): je Finanzinstrument
    /// (:16R:FIN … :16S:FIN) Bezeichnung und Kennnummern (:35B:), Bestand (:93B::AGGR), Kurs
    /// (:90A:/:90B::MRKT) mit Datum (:98A:/:98C::PRIC) und Kurswert (:19A::HOLD); das Datum der
    /// Aufstellung steht in :98A:/:98C::STAT.
    /// </summary>
    public class MibelixMT535
    {
        private static readonly Regex rxFeld = new Regex(@"^:(\d\d[A-Z]?):", RegexOptions.Compiled);

        public MibelixDepot Depot { get; } = new MibelixDepot();

        public MibelixMT535(string sMT535)
        {
            Logger.Clear();
            if (string.IsNullOrEmpty(sMT535)) return;
            MibelixDepot.Posten p = null;
            string sTag = null;
            string sInhalt = "";
            // A sentinel ":99:" line is appended so the last real field gets flushed into Feld;
            // tag 99 matches no case there.
            foreach (string z in (sMT535.Replace("\r\n", "\n").Replace('\r', '\n') + "\n:99:").Split('\n'))
            {
                Match m = rxFeld.Match(z);
                // Continuation lines join the current field with "\n". Untagged lines before the
                // first tag are dropped.
                if (!m.Success && sTag != null)
                {
                    sInhalt += "\n" + z.TrimEnd();
                    continue;
                }
                if (sTag != null) p = Feld(p, sTag, sInhalt);
                sTag = m.Success ? m.Groups[1].Value : null;
                sInhalt = m.Success ? z.Substring(m.Length).TrimEnd() : "";
            }
            // Only an input with neither holdings nor a statement date counts as empty.
            if (Depot.Bestand.Count == 0 && Depot.Datum == "") Logger.WriteLog("MT535: keine Depotaufstellung gefunden", true);
        }

        private MibelixDepot.Posten Feld(MibelixDepot.Posten p, string sTag, string s)
        {
            s = s.TrimEnd();
            // Example: ":AGGR//UNIT/100," gives sQual "AGGR" and sWert "UNIT/100,". Content
            // without a leading colon and "//" gets an empty qualifier, and sWert is the whole
            // text.
            string sQual = s.StartsWith(":") && s.IndexOf("//") > 0 ? s.Substring(1, s.IndexOf("//") - 1) : "";
            string sWert = sQual != "" ? s.Substring(s.IndexOf("//") + 2) : s;
            switch (sTag)
            {
                case "16R":
                    // A new FIN block replaces p, so a holding whose FIN end never came is
                    // dropped.
                    if (s == "FIN") p = new MibelixDepot.Posten();
                    break;
                case "16S":
                    if (s == "FIN" && p != null)
                    {
                        Depot.Bestand.Add(p);
                        p = null;
                    }
                    break;
                case "35B":
                    if (p == null) break;
                    string[] aZeilen = s.Split('\n');
                    // The ISIN only counts on the first line. Each later line is either a "/DE/"
                    // national number, read as WKN, or a piece of the name, joined with single
                    // spaces.
                    Match mIsin = Regex.Match(aZeilen[0], @"^ISIN ([A-Z0-9]{12})");
                    if (mIsin.Success) p.ISIN = mIsin.Groups[1].Value;
                    for (int i = mIsin.Success ? 1 : 0; i < aZeilen.Length; i++)
                    {
                        Match mWkn = Regex.Match(aZeilen[i], @"^/DE/(\w+)");
                        if (mWkn.Success) p.WKN = mWkn.Groups[1].Value;
                        else p.WPName = (p.WPName + " " + aZeilen[i].Trim()).Trim();
                    }
                    break;
                case "93B":
                    // AGGR//UNIT/100, (Stück) oder AGGR//FAMT/5000, (Nennwert)
                    if (p != null && sQual == "AGGR") p.Anzahl = MibelixMT940.Betrag(Teil(sWert, 1));
                    break;
                case "90A":
                case "90B":
                    // MRKT//ACTU/EUR12,5 oder MRKT//PRCT/101,5 (Prozent)
                    if (p == null || sQual != "MRKT") break;
                    string sKurs = Teil(sWert, 1);
                    // For 90B, the first three characters of the price are its currency, as "EUR"
                    // in "EUR12,5". A 90A price, or a 90B price of three characters or fewer, is
                    // marked "%".
                    if (sTag == "90B" && sKurs.Length > 3)
                    {
                        p.KursWaehrung = sKurs.Substring(0, 3);
                        sKurs = sKurs.Substring(3);
                    }
                    else
                    {
                        p.KursWaehrung = "%";
                    }
                    p.KursPreis = MibelixMT940.Betrag(sKurs);
                    break;
                case "98A":
                case "98C":
                    // Only the first eight characters, the date, are kept; a 98C value also
                    // carries a time after them.
                    if (sQual == "PRIC" && p != null) p.KursDatum = Left(sWert, 8);
                    else if (sQual == "STAT") Depot.Datum = Left(sWert, 8);
                    break;
                case "19A":
                    if (p != null && sQual == "HOLD")
                    {
                        // A leading "N" marks a negative holding value: ":HOLD//NEUR100," gives
                        // currency EUR and a saldo of "-" plus the formatted 100. A value of three
                        // characters or fewer leaves both fields unset.
                        string sBetrag = sWert.StartsWith("N") ? sWert.Substring(1) : sWert;
                        if (sBetrag.Length > 3)
                        {
                            p.Waehrung = sBetrag.Substring(0, 3);
                            p.Saldo = (sWert.StartsWith("N") ? "-" : "") + MibelixMT940.Betrag(sBetrag.Substring(3));
                        }
                    }
                    break;
            }
            return p;
        }

        /// <summary>
        /// Returns the i-th '/'-separated part, or "" when there are fewer parts.
        /// </summary>
        private static string Teil(string s, int i)
        {
            string[] a = s.Split('/');
            return a.Length > i ? a[i] : "";
        }

        private static string Left(string s, int len)
        {
            return s.Length > len ? s.Substring(0, len) : s;
        }
    }
}
