/*
 * Edits the category tree, where each path holds its levels joined by clsKategorienEdit.TRENNER.
 * Lade reads all categories into the list and the top-level ones into the parent box. Zeige splits
 * the selected path into a name and a parent. The buttons pass the name, parent ID and income flag
 * to clsKategorienEdit and then reload with the selection restored by ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe.Forms
{
    /// <summary>
    /// Bearbeitet die Kategorien des Benutzers (Tabelle Kategorien); beim Schließen liest
    /// User.Kategorien sie neu.
    /// </summary>
    public partial class frmKategorien : Window
    {
        public class Zeile
        {
            public int ID { get; set; }
            public string Pfad { get; set; }
            public bool Einnahme { get; set; }
            public string Anzeige { get; set; }
        }

        private readonly Connection mDB = User.Db;

        public frmKategorien()
        {
            InitializeComponent();
            Closing += frmKategorien_Closing;
            Lade(0);
        }

        private void Lade(int iSelect)
        {
            List<Zeile> l = new List<Zeile>();
            List<Zeile> lHaupt = new List<Zeile>();
            // ID 0 is the choice for a top-level category.
            lHaupt.Add(new Zeile { ID = 0, Anzeige = "(keine)" });
            using (RecordSet rs = new RecordSet("SELECT * FROM Kategorien ORDER BY Kategorie", mDB))
            {
                while (!rs.EOF)
                {
                    Zeile z = new Zeile { ID = rs.GetLong("ID"), Pfad = rs.GetValue("Kategorie"), Einnahme = rs.GetBool("Einnahmen") };
                    z.Anzeige = z.Pfad + (z.Einnahme ? "  (Einnahmen)" : "");
                    l.Add(z);
                    // Only top-level categories, meaning paths without a separator, are offered as
                    // parents.
                    if (z.Pfad.IndexOf(clsKategorienEdit.TRENNER) < 0) lHaupt.Add(new Zeile { ID = z.ID, Pfad = z.Pfad, Anzeige = z.Pfad });
                    rs.MoveNext();
                }
            }
            lstKat.ItemsSource = l;
            cboParent.ItemsSource = lHaupt;
            lstKat.SelectedItem = l.Find(z => z.ID == iSelect);
            if (lstKat.SelectedItem == null) Zeige(null);
        }

        private void Zeige(Zeile z)
        {
            string sPfad = z == null ? "" : z.Pfad;
            // Example: for Haupt + TRENNER + Unter, the name field gets Unter and the parent box
            // selects the row whose path is Haupt. A path without a separator gives i = -1, so the
            // whole path becomes the name. With nothing selected, the path is empty and all fields
            // are cleared.
            int i = sPfad.LastIndexOf(clsKategorienEdit.TRENNER);
            txtName.Text = sPfad.Substring(i + 1);
            // The parent starts at 0 and is replaced only when a top-level row matches the part
            // before the last separator.
            cboParent.SelectedValue = 0;
            if (i > 0)
            {
                foreach (Zeile h in (List<Zeile>)cboParent.ItemsSource)
                {
                    if (h.Pfad == sPfad.Substring(0, i)) cboParent.SelectedItem = h;
                }
            }
            chkEinnahme.IsChecked = z != null && z.Einnahme;
            btnSpeichern.IsEnabled = z != null;
            btnLoeschen.IsEnabled = z != null;
        }

        private bool NamePruefen()
        {
            string s = txtName.Text.Trim();
            // The name must not be empty and must not contain the separator, since a separator
            // would add a level to the path.
            if (s.Length > 0 && s.IndexOf(clsKategorienEdit.TRENNER) < 0) return true;
            MibelixOption.MsgBox("Bitte geben Sie einen Namen ohne '" + clsKategorienEdit.TRENNER + "' ein.", Title);
            return false;
        }

        private int ParentID
        {
            // Choosing no parent counts as 0, a top-level category.
            get { return cboParent.SelectedValue == null ? 0 : (int)cboParent.SelectedValue; }
        }

        private void lstKat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Zeige(lstKat.SelectedItem as Zeile);
        }

        private void btnNeu_Click(object sender, RoutedEventArgs e)
        {
            if (!NamePruefen()) return;
            int iID = clsKategorienEdit.Neu(mDB, txtName.Text, ParentID, chkEinnahme.IsChecked == true);
            // A return value of 0 from Neu is treated as meaning the category already exists.
            if (iID == 0)
            {
                MibelixOption.MsgBox("Diese Kategorie gibt es schon.", Title);
                return;
            }
            Lade(iID);
        }

        private void btnSpeichern_Click(object sender, RoutedEventArgs e)
        {
            Zeile z = lstKat.SelectedItem as Zeile;
            if (z == null || !NamePruefen()) return;
            // Only the direct case is checked here: a category chosen as its own parent.
            if (ParentID == z.ID)
            {
                MibelixOption.MsgBox("Eine Kategorie kann nicht unter sich selbst stehen.", Title);
                return;
            }
            // A false result from Aendern is treated as meaning the new path already exists.
            if (!clsKategorienEdit.Aendern(mDB, z.ID, txtName.Text, ParentID, chkEinnahme.IsChecked == true))
            {
                MibelixOption.MsgBox("Diese Kategorie gibt es schon.", Title);
                return;
            }
            Lade(z.ID);
        }

        private void btnLoeschen_Click(object sender, RoutedEventArgs e)
        {
            Zeile z = lstKat.SelectedItem as Zeile;
            if (z == null) return;
            if (MibelixOption.MsgBox("Möchten Sie die Kategorie '" + z.Pfad + "' mit ihren Unterkategorien löschen?\nIhre Umsätze sind danach ohne Kategorie.",
                Title, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            clsKategorienEdit.Loeschen(mDB, z.ID);
            Lade(0);
        }

        private void frmKategorien_Closing(object sender, CancelEventArgs e)
        {
            User.Kategorien = new MibelixKategorien(mDB);
        }
    }
}
