/*
 * Loads one transaction row and its split parts. The values as read go into private fields, and
 * the editable values go into public properties. Lade fills the read-only fields and calls Anfang
 * to copy the loaded values into the editable properties. Speichern later compares each pair, runs
 * one UPDATE per changed value, and then takes the new value as the loaded one. KategorieWert
 * reverses the -1 to 0 mapping done on loading.
 */
using System.Collections.Generic;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Grids;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe.Forms
{
    /// <summary>
    /// Der Umsatz, den frmUmsDetails zeigt und bearbeitet: eine Zeile von Umsätze oder, mit
    /// Offene, von OffeneUmsätze (ohne Kostenstelle und Lesestatus); bei einer Splitbuchung
    /// (EditStatus Bit 2) ihre Teile aus UmsZusatz (Typ Aufteilung). Kategorie 0 ist "(keine)";
    /// gespeichert wird sie bei Ausgaben als -1, wie in der Umsatzliste.
    /// </summary>
    public class clsUmsDetails
    {
        public int ID { get; private set; }
        public bool Offene { get; private set; }
        public int KontoID { get; private set; }
        public string Buchungsdatum { get; private set; } = "";
        public string Wertstellungsdatum { get; private set; } = "";
        public string Name { get; private set; } = "";
        public string Vwz { get; private set; } = "";
        public string Betrag { get; private set; } = "";
        public string Währung { get; private set; } = "";
        public string Kontonummer { get; private set; } = "";
        public string BLZ_Konto { get; private set; } = "";
        public string Buchungstext { get; private set; } = "";
        public bool IsSplit { get; private set; }
        public List<MibelixSplitBuchung> Teile { get; private set; } = new List<MibelixSplitBuchung>();

        /// <summary>
        /// These are the editable values. Speichern compares them with the loaded values in the
        /// private fields below.
        /// </summary>
        public int Kategorie { get; set; }
        public int Kostenstelle { get; set; }
        public string Notiz { get; set; } = "";
        public bool Gelesen { get; set; }

        /// <summary>
        /// These hold the values as read, with the category already mapped from -1 to 0. They are
        /// updated after each write, so a second Speichern writes nothing.
        /// </summary>
        private int mKategorie;
        private int mKostenstelle;
        private string mNotiz = "";
        private int mLeseStatus;
        /// <summary>
        /// Holds the loaded category of each split part, keyed by its UmsZusatz ID. Lade fills this
        /// and Teile together, so every part in Teile has an entry here.
        /// </summary>
        private readonly Dictionary<int, int> mTeilKategorie = new Dictionary<int, int>();

        private string Tabelle { get { return Offene ? "OffeneUmsätze" : "Umsätze"; } }

        /// <summary>
        /// Liest den Umsatz mit der ID; null, wenn es ihn nicht gibt.
        /// </summary>
        public static clsUmsDetails Lade(Connection db, int ID, bool bOffene)
        {
            clsUmsDetails d = new clsUmsDetails { ID = ID, Offene = bOffene };
            string sBuchungsID;
            using (RecordSet rs = new RecordSet("SELECT * FROM " + d.Tabelle + " WHERE ID = @p0", db, ID))
            {
                // If no row has this ID, the caller gets null rather than an empty object.
                if (rs.EOF) return null;
                d.KontoID = rs.GetLong("KontoID");
                d.Buchungsdatum = rs.GetValue("Buchungsdatum");
                d.Wertstellungsdatum = rs.GetValue("Wertstellungsdatum");
                // Name und Verwendungszweck halten mehrere Zeilen, durch Tabs getrennt.
                d.Name = rs.GetValue("Name").Replace('\t', ' ');
                // The purpose lines become separate text lines, while the name above is joined
                // into one line.
                d.Vwz = rs.GetValue("Vwz").Replace("\t", "\r\n");
                d.Betrag = rs.GetValue("Betrag");
                d.Währung = rs.GetValue("Währung");
                d.Kontonummer = rs.GetValue("KontoNummer");
                d.BLZ_Konto = rs.GetValue("BLZ_Konto");
                d.mKategorie = rs.GetLong("Kategorie");
                d.mNotiz = rs.GetValue("Notiz");
                // Open transactions have no booking text, cost centre, read status or split, so
                // loading ends here. sBuchungsID is not read on this path.
                if (bOffene) return d.Anfang();
                d.Buchungstext = rs.GetValue("Buchungstext");
                d.mKostenstelle = rs.GetLong("Kostenstelle");
                d.mLeseStatus = rs.GetLong("LeseStatus");
                // Only the split bit decides IsSplit; other EditStatus bits do not matter.
                d.IsSplit = (rs.GetLong("EditStatus") & (int)UmsEditStatus._Split) != 0;
                sBuchungsID = rs.GetValue("BuchungsID");
            }
            if (d.IsSplit)
            {
                using (RecordSet rs = new RecordSet("SELECT * FROM UmsZusatz WHERE KontoID = @p0 AND BuchungsID = @p1 AND Typ = @p2 ORDER BY ID",
                    db, d.KontoID, sBuchungsID, (int)UmsZusatzTyp.Aufteilung))
                {
                    while (!rs.EOF)
                    {
                        // A stored -1 becomes 0, as for the main category. BetragAsDouble is
                        // parsed here from the same text as Betrag.
                        MibelixSplitBuchung sb = new MibelixSplitBuchung
                        {
                            ID = rs.GetLong("ID"),
                            Kategorie = rs.GetLong("Kategorie") == -1 ? 0 : rs.GetLong("Kategorie"),
                            Name = rs.GetValue("Name"),
                            VWZ = rs.GetValue("Vwz"),
                            Betrag = rs.GetValue("Betrag"),
                            BetragAsDouble = MibelixProcs.BetragWert(rs.GetValue("Betrag"))
                        };
                        d.Teile.Add(sb);
                        d.mTeilKategorie[sb.ID] = sb.Kategorie;
                        rs.MoveNext();
                    }
                }
            }
            return d.Anfang();
        }

        /// <summary>
        /// Die bearbeitbaren Werte beginnen mit den gelesenen.
        /// </summary>
        private clsUmsDetails Anfang()
        {
            // Example: an expense stored with category -1 shows as 0, and KategorieWert turns that
            // 0 back into -1 when saving.
            if (mKategorie == -1) mKategorie = 0;
            Kategorie = mKategorie;
            Kostenstelle = mKostenstelle;
            Notiz = mNotiz;
            // Only the status Nichts counts as read. Every other status starts as unread.
            Gelesen = mLeseStatus == (int)LeseStatus.Nichts;
            return this;
        }

        /// <summary>
        /// Der Wert, der für die Kategorie gespeichert wird: "(keine)" ist bei Ausgaben -1.
        /// </summary>
        public static int KategorieWert(int iKat, string sBetrag)
        {
            // Example: category 0 with a Betrag that BetragWert reads as -12.5 is stored as -1.
            // With 12.5, or with any category other than 0, the value is stored unchanged.
            if (iKat == 0 && MibelixProcs.BetragWert(sBetrag) < 0) return -1;
            return iKat;
        }

        /// <summary>
        /// Schreibt, was sich geändert hat; true, wenn etwas geschrieben wurde. Wer "gelesen"
        /// abwählt, macht den Umsatz wieder neu; ein veränderter bleibt es.
        /// </summary>
        public bool Speichern(Connection db)
        {
            bool bGeaendert = false;
            if (Kategorie != mKategorie)
            {
                db.Execute("UPDATE " + Tabelle + " SET Kategorie = @p0 WHERE ID = @p1", KategorieWert(Kategorie, Betrag), ID);
                mKategorie = Kategorie;
                bGeaendert = true;
            }
            // A null Notiz counts as empty and is stored as empty.
            if ((Notiz ?? "") != mNotiz)
            {
                db.Execute("UPDATE " + Tabelle + " SET Notiz = @p0 WHERE ID = @p1", Notiz ?? "", ID);
                mNotiz = Notiz ?? "";
                bGeaendert = true;
            }
            // Open transactions have no cost centre, read status or split parts, so only the
            // category and the note are written for them.
            if (Offene) return bGeaendert;
            if (Kostenstelle != mKostenstelle)
            {
                db.Execute("UPDATE Umsätze SET Kostenstelle = @p0 WHERE ID = @p1", Kostenstelle, ID);
                mKostenstelle = Kostenstelle;
                bGeaendert = true;
            }
            // This is written only when the read state flips: checking the box stores Nichts and
            // unchecking it stores Neu. A loaded status other than these two reads as unread, so
            // it stays untouched while the box stays unchecked.
            if (Gelesen != (mLeseStatus == (int)LeseStatus.Nichts))
            {
                mLeseStatus = Gelesen ? (int)LeseStatus.Nichts : (int)LeseStatus.Neu;
                db.Execute("UPDATE Umsätze SET LeseStatus = @p0 WHERE ID = @p1", mLeseStatus, ID);
                bGeaendert = true;
            }
            // Each part is compared with its own loaded category. It is saved with the sign of its
            // own Betrag, which can differ from that of the whole transaction.
            foreach (MibelixSplitBuchung sb in Teile)
            {
                if (sb.Kategorie == mTeilKategorie[sb.ID]) continue;
                db.Execute("UPDATE UmsZusatz SET Kategorie = @p0 WHERE ID = @p1", KategorieWert(sb.Kategorie, sb.Betrag), sb.ID);
                mTeilKategorie[sb.ID] = sb.Kategorie;
                bGeaendert = true;
            }
            return bGeaendert;
        }
    }
}
