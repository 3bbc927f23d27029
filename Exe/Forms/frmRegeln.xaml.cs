/*
 * Maintains the rules that give transactions their category. The rule list, the category combo and
 * seven condition editors are kept in step. Lade reads all rules, and selecting one shows it
 * through Zeige, which splits its stored data into one condition per editor row. Eingabe builds
 * that data back from the editors for an insert or update. After each write, Lade runs again with
 * the affected ID, so the same rule stays selected.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Syleno.Controls;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe.Forms
{
    /// <summary>
    /// Bearbeitet die Regeln, nach denen Umsätze ihre Kategorie bekommen (Tabelle Regeln, Aufbau
    /// siehe clsRegelText). "Kategorien bearbeiten" blendet das Fenster aus, zeigt die Kategorien
    /// und setzt ReShow, damit der Aufrufer die Regeln mit den neuen Kategorien wieder zeigt.
    /// </summary>
    public partial class frmRegeln : Window
    {
        /// <summary>
        /// One stored rule; KatID comes from the Zusatz column, and Anzeige is the list text, made
        /// of the rule name and the category path.
        /// </summary>
        public class Zeile
        {
            public int ID { get; set; }
            public string Name { get; set; }
            public string Daten { get; set; }
            public int KatID { get; set; }
            public string Anzeige { get; set; }
        }

        private readonly Connection mDB = User.Db;
        /// <summary>
        /// Condition editors in the same order as KURZ, fixed once in the constructor.
        /// </summary>
        private readonly MibelixRegelEdit[] mZeilen;
        /// <summary>RegelKurz je Zeile von mZeilen; beim Betrag folgt er der Bedingung.</summary>
        private static readonly string[] KURZ = { "E", "V", "T", "K", "C", "BG", "A" };
        /// <summary>
        /// The amount row stores the entry of this array at the index of its selected condition
        /// instead of a fixed code.
        /// </summary>
        private static readonly string[] BETRAG = { "BG", "B<", "B>" };
        /// <summary>
        /// Index of reBetrag in mZeilen and in KURZ.
        /// </summary>
        private const int ZEILE_BETRAG = 5;

        public bool ReShow { get; set; }

        public frmRegeln()
        {
            InitializeComponent();
            mZeilen = new[] { reName, reVwz, reText, reKonto, reBLZ, reBetrag, reAlle };
            LadeKategorien();
            Lade(0);
        }

        private void LadeKategorien()
        {
            MibelixKategorien kat = new MibelixKategorien(mDB, false, false);
            List<KeyValuePair<int, string>> l = new List<KeyValuePair<int, string>>();
            foreach (KategorieDaten k in kat.Items) l.Add(new KeyValuePair<int, string>(k.ID, kat.FullName(k.ID)));
            l.Sort((a, b) => string.Compare(a.Value, b.Value, System.StringComparison.CurrentCultureIgnoreCase));
            // The chosen category is kept while the item source is replaced, so reloading after
            // editing categories does not lose it.
            object sel = cboKategorie.SelectedValue;
            cboKategorie.ItemsSource = l;
            cboKategorie.SelectedValue = sel;
        }

        private void Lade(int iSelect)
        {
            MibelixKategorien kat = new MibelixKategorien(mDB, false, false);
            List<Zeile> l = new List<Zeile>();
            using (RecordSet rs = new RecordSet("SELECT * FROM Regeln ORDER BY Regel", mDB))
            {
                while (!rs.EOF)
                {
                    // The category ID is stored as text in Zusatz and converted here.
                    Zeile z = new Zeile { ID = rs.GetLong("ID"), Name = rs.GetValue("Regel"), Daten = rs.GetValue("Daten"), KatID = MibelixProcs.StringToInt(rs.GetValue("Zusatz")) };
                    z.Anzeige = z.Name + "  →  " + kat.FullName(z.KatID);
                    l.Add(z);
                    rs.MoveNext();
                }
            }
            lstRegeln.ItemsSource = l;
            // An ID of 0, or one not found, leaves no rule selected. Zeige(null) is then called
            // directly, because the selection may not change and so no SelectionChanged would
            // clear the editors.
            lstRegeln.SelectedItem = l.Find(z => z.ID == iSelect);
            if (lstRegeln.SelectedItem == null) Zeige(null);
        }

        private void Zeige(Zeile z)
        {
            txtName.Text = z == null ? "" : z.Name;
            cboKategorie.SelectedValue = z == null ? 0 : z.KatID;
            // With no rule, an empty data text is parsed, so every editor below falls back to an
            // empty condition.
            List<MibelixRegel> regeln = clsRegelText.Lesen(z == null ? "" : z.Daten);
            for (int i = 0; i < mZeilen.Length; i++)
            {
                // The amount row matches any of its three codes; every other row matches only its
                // own code. A missing condition becomes an empty rule with that code, so each
                // editor always has a Regel.
                MibelixRegel r = regeln.Find(x => i == ZEILE_BETRAG ? System.Array.IndexOf(BETRAG, x.RegelKurz) >= 0 : x.RegelKurz == KURZ[i]);
                if (r == null) r = new MibelixRegel { RegelKurz = KURZ[i] };
                mZeilen[i].Regel = r;
                mZeilen[i].Text = r.Text;
                mZeilen[i].SelectedBedingung = r.cbo;
            }
            // Saving and deleting need a selected rule; btnNeu works without one.
            btnSpeichern.IsEnabled = z != null;
            btnLoeschen.IsEnabled = z != null;
        }

        /// <summary>
        /// Die angehakten Bedingungen; falsch mit Meldung, wenn eine unvollständig ist oder
        /// Name, Kategorie oder Bedingung fehlen.
        /// </summary>
        private bool Eingabe(out string sDaten)
        {
            sDaten = "";
            List<MibelixRegel> l = new List<MibelixRegel>();
            for (int i = 0; i < mZeilen.Length; i++)
            {
                // Each row checks its own input first, and only the first failing row's message is
                // shown.
                if (!mZeilen[i].Plausi)
                {
                    MibelixOption.MsgBox(mZeilen[i].PlausiText, Title);
                    return false;
                }
                MibelixRegel r = mZeilen[i].Regel;
                int iCbo = mZeilen[i].SelectedBedingung;
                // The amount row's code comes from its condition: selection 2 gives "B>", and a
                // selection of -1 is raised to 0 and gives "BG". All seven rows are passed on; an
                // empty result from clsRegelText.Text counts below as no condition entered.
                l.Add(new MibelixRegel { RegelKurz = i == ZEILE_BETRAG ? BETRAG[System.Math.Max(0, iCbo)] : KURZ[i], cbo = iCbo, Text = r.Text, Checked = r.Checked });
            }
            sDaten = clsRegelText.Text(l);
            // Checks run in the order name, category, condition, and only the first problem is
            // reported.
            string sFehler = txtName.Text.Trim().Length == 0 ? "Bitte geben Sie der Regel einen Namen."
                : cboKategorie.SelectedValue == null ? "Bitte wählen Sie die Kategorie, die die Regel setzt."
                : sDaten.Length == 0 ? "Bitte geben Sie mindestens eine Bedingung ein." : "";
            if (sFehler.Length == 0) return true;
            MibelixOption.MsgBox(sFehler, Title);
            return false;
        }

        private void lstRegeln_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Zeige(lstRegeln.SelectedItem as Zeile);
        }

        /// <summary>
        /// Legt die Eingabe als neue Regel an (auch ausgehend von einer gewählten).
        /// </summary>
        private void btnNeu_Click(object sender, RoutedEventArgs e)
        {
            string sDaten;
            if (!Eingabe(out sDaten)) return;
            // The new ID is the highest stored ID plus one, and the category ID is stored as text.
            int iID = mDB.GetMax("ID", "Regeln") + 1;
            mDB.Execute("INSERT INTO Regeln (ID, Regel, Daten, Zusatz) VALUES (@p0, @p1, @p2, @p3)",
                iID, txtName.Text.Trim(), sDaten, cboKategorie.SelectedValue.ToString());
            // Reloading with the new ID selects the new rule.
            Lade(iID);
        }

        private void btnSpeichern_Click(object sender, RoutedEventArgs e)
        {
            Zeile z = lstRegeln.SelectedItem as Zeile;
            string sDaten;
            if (z == null || !Eingabe(out sDaten)) return;
            mDB.Execute("UPDATE Regeln SET Regel = @p0, Daten = @p1, Zusatz = @p2 WHERE ID = @p3",
                txtName.Text.Trim(), sDaten, cboKategorie.SelectedValue.ToString(), z.ID);
            Lade(z.ID);
        }

        private void btnLoeschen_Click(object sender, RoutedEventArgs e)
        {
            Zeile z = lstRegeln.SelectedItem as Zeile;
            if (z == null) return;
            // Only an explicit Yes deletes the rule.
            if (MibelixOption.MsgBox("Möchten Sie die Regel '" + z.Name + "' löschen?", Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            mDB.Execute("DELETE FROM Regeln WHERE ID = @p0", z.ID);
            Lade(0);
        }

        /// <summary>
        /// Ausblenden beendet ShowDialog; ReShow lässt den Aufrufer die Regeln danach wieder zeigen.
        /// </summary>
        private void btnKategorien_Click(object sender, RoutedEventArgs e)
        {
            Zeile z = lstRegeln.SelectedItem as Zeile;
            Hide();
            frmKategorien frm = new frmKategorien();
            frm.ShowDialog();
            // Runs after the category window has closed: categories and rules are reloaded and the
            // selected rule is kept, so the caller can show this window again with the new names.
            LadeKategorien();
            Lade(z == null ? 0 : z.ID);
            ReShow = true;
        }
    }
}
