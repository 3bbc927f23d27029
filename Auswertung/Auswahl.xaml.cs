/*
 * Lets the user tick the categories or payees that the evaluation shows. Categories come as a tree
 * built from Global.gKategorien by ParentID, and payees as a flat list of distinct names taken
 * from Umsätze for the selected accounts. OnLoad rebuilds the entries only in three cases: on
 * first use, when the variant switches between category and payee mode, or when the account list
 * changes in payee mode. Otherwise the user's ticks are kept. chkClick pushes a changed tick down,
 * using the mStand snapshot to ignore clicks that changed nothing. Plausi copies every ticked
 * entry into Global.gAusw.
 */
using System.Collections.Generic;
using System.Windows;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Auswertung
{
    /// <summary>
    /// Seite Auswahl des Assistenten: die Kategorien (als Baum) oder Empfänger, die die
    /// Auswertung zeigt; ohne Wahl alle.
    /// </summary>
    public partial class Auswahl : MibelixWizardPage
    {
        /// <summary>
        /// Top-level entries; null until the first Fuellen, which OnLoad uses as its signal to
        /// build the list.
        /// </summary>
        private List<clsCheckView> mKnoten = null;
        /// <summary>
        /// The mode and account list the current entries were built for; OnLoad compares them to
        /// decide whether to rebuild, and Empfaenger puts mKontenGeladen into its SQL.
        /// </summary>
        private bool mbEmpfaenger = false;
        private string mKontenGeladen = "";
        /// <summary>
        /// Der zuletzt gesehene Haken jedes Eintrags: chkClick gibt nur eine Änderung an die
        /// Unterkategorien weiter, kein Auf- oder Zuklappen.
        /// </summary>
        private Dictionary<clsCheckView, bool> mStand = new Dictionary<clsCheckView, bool>();

        public Auswahl()
        {
            InitializeComponent();
        }

        public override bool OnLoad()
        {
            bool bEmpf = Global.gAusw.Variante == Global.eVariante.EmpfängerVergleich || Global.gAusw.Variante == Global.eVariante.EmpfängerUmsätze;
            string sKonten = Global.KontoIDListe(Global.gAusw.KontoID);
            // The account list only matters for payees, because the category tree does not depend
            // on accounts.
            if (mKnoten == null || bEmpf != mbEmpfaenger || (bEmpf && sKonten != mKontenGeladen))
            {
                // Both fields must be set before Fuellen, since Empfaenger reads mKontenGeladen.
                mbEmpfaenger = bEmpf;
                mKontenGeladen = sKonten;
                Fuellen();
            }
            // Runs on every load, not only after a rebuild, so branches holding a ticked
            // descendant open again even if the user collapsed them.
            Aufklappen();
            tbText.Text = bEmpf ? "Welche Empfänger soll die Auswertung zeigen? Ohne Wahl zeigt sie alle."
                : "Welche Kategorien soll die Auswertung zeigen? Ohne Wahl zeigt sie alle.";
            // Payees form a flat list, so the subcategory option is hidden for them.
            chkUnterkat.Visibility = bEmpf ? Visibility.Collapsed : Visibility.Visible;
            return true;
        }

        public override bool Plausi()
        {
            AuswData a = Global.gAusw;
            // Fresh lists drop earlier picks. The three lists stay index-aligned: a category gives
            // (ID, "", level), and a payee gives ID 0 plus its name.
            a.AuswahlIDs = new List<int>();
            a.AuswahlEmpf = new List<string>();
            a.OutlineLevel = new List<int>();
            // Alle lists parents before their children, so the saved order follows the tree.
            foreach (clsCheckView c in Alle(mKnoten))
            {
                if (!c.isChecked) continue;
                a.AuswahlIDs.Add(c.Empfaenger ? 0 : c.dKat.ID);
                a.AuswahlEmpf.Add(c.Empfaenger ? c.Name : "");
                a.OutlineLevel.Add(c.OutlineLevel);
            }
            return true;
        }

        /// <summary>
        /// Ein Haken (mit chkUnterkat) geht an alle Unterkategorien des Eintrags.
        /// </summary>
        public void chkClick(clsCheckView node)
        {
            bool bAlt;
            // An unchanged tick, such as a click that only expanded a node, stops here; a node
            // with no snapshot entry always passes on its state.
            if (mStand.TryGetValue(node, out bAlt) && bAlt == node.isChecked) return;
            mStand[node] = node.isChecked;
            // Sets the direct children to the parent's value, so unticking clears them just as
            // ticking sets them.
            foreach (clsCheckView c in node.Children) c.isChecked = node.isChecked;
        }

        /// <summary>
        /// Baut den Baum der Kategorien oder die Liste der Empfänger der gewählten Konten, mit den
        /// Haken der Auswahl.
        /// </summary>
        private void Fuellen()
        {
            // The previous value of gbLoad is restored rather than forced to true, so a fill
            // during start-up leaves it false.
            bool bLoad = Global.gbLoad;
            Global.gbLoad = false;
            mKnoten = mbEmpfaenger ? Empfaenger() : Kategorien(0, 0);
            Global.gbLoad = bLoad;

            tvAuswahl.ItemsSource = mKnoten;
            // A new baseline snapshot, so the first chkClick on each entry compares against the
            // loaded tick.
            mStand.Clear();
            foreach (clsCheckView c in Alle(mKnoten)) mStand[c] = c.isChecked;
        }

        /// <summary>
        /// Klappt die Zweige auf, in denen etwas gewählt ist, auch wenn sie zugeklappt wurden.
        /// </summary>
        private void Aufklappen()
        {
            foreach (clsCheckView c in Alle(mKnoten))
                if (!c.isExpandeded && Alle(c.Children).Exists(x => x.isChecked)) c.isExpandeded = true;
        }

        private List<clsCheckView> Kategorien(int ParentID, int iEbene)
        {
            List<clsCheckView> l = new List<clsCheckView>();
            foreach (KategorieDaten k in Global.gKategorien.Items)
            {
                if (k.ParentID != ParentID) continue;
                clsCheckView c = new clsCheckView { dKat = k, OutlineLevel = iEbene };
                c.isChecked = Global.gAusw.IsKatAuswahl && Global.gAusw.AuswahlIDs.Contains(k.ID);
                // Only positive IDs get children; without this, a category with ID 0 would call
                // Kategorien(0, …) again and recurse forever.
                if (k.ID > 0) c.Children.AddRange(Kategorien(k.ID, iEbene + 1));
                l.Add(c);
            }
            return l;
        }

        private List<clsCheckView> Empfaenger()
        {
            // The case-insensitive set both sorts the names and merges spellings that differ only
            // in case, keeping the first one read.
            SortedSet<string> lNamen = new SortedSet<string>(System.StringComparer.CurrentCultureIgnoreCase);
            // KontoIDListe yields "0" when no account remains, so the IN list is never empty.
            using (RecordSet rs = new RecordSet("SELECT DISTINCT Name FROM Umsätze WHERE KontoID IN (" + mKontenGeladen + ")", Global.gDB))
            {
                while (!rs.EOF)
                {
                    // Keeps the first tab-separated line, trimmed, the same way
                    // Berechnung.ErsteZeile cuts names, so saved names match the names the
                    // calculation compares.
                    string s = rs.GetValue("Name").Split('\t')[0].Trim();
                    if (s.Length > 0) lNamen.Add(s);
                    rs.MoveNext();
                }
            }
            List<clsCheckView> l = new List<clsCheckView>();
            foreach (string s in lNamen)
            {
                clsCheckView c = new clsCheckView { Empfaenger = true, dKat = new KategorieDaten { Name = s } };
                c.isChecked = Global.gAusw.AuswahlEmpf.Contains(s);
                l.Add(c);
            }
            return l;
        }

        /// <summary>
        /// Flattens the tree depth-first, each node before its subtree.
        /// </summary>
        private static List<clsCheckView> Alle(List<clsCheckView> l)
        {
            List<clsCheckView> lAlle = new List<clsCheckView>();
            foreach (clsCheckView c in l)
            {
                lAlle.Add(c);
                lAlle.AddRange(Alle(c.Children));
            }
            return lAlle;
        }

        /// <summary>
        /// Von nun an weitergegeben wird, was sich ab jetzt ändert.
        /// </summary>
        private void chkUnterkat_Checked(object sender, RoutedEventArgs e)
        {
            if (mKnoten == null) return;
            // Takes a new snapshot of every tick, so only changes made after this point are passed
            // down.
            foreach (clsCheckView c in Alle(mKnoten)) mStand[c] = c.isChecked;
        }
    }
}
