/*
 * Edits account groups and the assignment of accounts to them in memory and writes everything in
 * one transaction on OK. The constructor copies the loaded groups and the given accounts into
 * mGruppen and mKonten, which the group list, the account grid and its group column share. New,
 * renamed and deleted groups and reassigned accounts stay in these lists, with deleted stored
 * groups noted in mGeloescht, until btnOK_Click saves them, reloads KontoGruppen and calls the
 * callback.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Syleno.Controls;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Kontengruppen anlegen, umbenennen, löschen und den Konten zuordnen. OK schreibt die
    /// Gruppen (Tabelle Gruppen, Typ 1) und Konten.Gruppe und ruft danach den Rückruf.
    /// </summary>
    public partial class frmKontoGruppe : Window
    {
        public delegate void CallbackDelegate();

        /// <summary>Ein Konto mit seiner Gruppe in der Liste.</summary>
        public class KontoZeile
        {
            public int KontoID { get; set; }
            public string Name { get; set; }
            public int Gruppe { get; set; }
        }

        private readonly Connection mDB;
        private readonly CallbackDelegate mCallback;
        private readonly ObservableCollection<clsGruppe> mGruppen = new ObservableCollection<clsGruppe>();
        private readonly List<KontoZeile> mKonten = new List<KontoZeile>();
        private readonly List<int> mGeloescht = new List<int>();

        public frmKontoGruppe(List<KontoDaten> konten, Connection db, CallbackDelegate callback)
        {
            InitializeComponent();
            Owner = Global.Owner;
            mDB = db;
            mCallback = callback;
            KontoGruppen.Fill(db, true);
            // New clsGruppe objects with ID, Nr and Name only, so edits here leave
            // KontoGruppen.Items untouched until OK reloads it.
            foreach (clsGruppe g in KontoGruppen.Items)
                mGruppen.Add(new clsGruppe { ID = g.ID, Nr = g.Nr, Name = g.Name });
            foreach (KontoDaten k in konten)
                mKonten.Add(new KontoZeile { KontoID = k.KontoID, Name = k.ToString(), Gruppe = k.Gruppe });
            lstGruppen.ItemsSource = mGruppen;
            // The grid's group column picks from the same collection as the list, so a newly added
            // group is offered there at once.
            colGruppe.ItemsSource = mGruppen;
            grdKonten.ItemsSource = mKonten;
        }

        private void lstGruppen_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            clsGruppe g = lstGruppen.SelectedItem as clsGruppe;
            // Nr 0 is treated as the no-group entry: it shows no name here, and the rename and
            // delete handlers ignore it.
            txtGruppe.Text = g == null || g.Nr == 0 ? "" : g.Name;
        }

        private void btnNeu_Click(object sender, RoutedEventArgs e)
        {
            string sName = txtGruppe.Text.Trim();
            if (sName == "") return;
            // The number is one above the highest, e.g. 0, 1 and 3 give 4; numbers freed by
            // deletion are not reused. ID stays 0, which makes OK insert the group. Max needs at
            // least one entry in mGruppen.
            clsGruppe g = new clsGruppe { Nr = mGruppen.Max(x => x.Nr) + 1, Name = sName };
            mGruppen.Add(g);
            lstGruppen.SelectedItem = g;
        }

        private void btnUmbenennen_Click(object sender, RoutedEventArgs e)
        {
            clsGruppe g = lstGruppen.SelectedItem as clsGruppe;
            string sName = txtGruppe.Text.Trim();
            if (g == null || g.Nr == 0 || sName == "") return;
            g.Name = sName;
            // Both views are refreshed so the list and the grid's group column show the new name.
            lstGruppen.Items.Refresh();
            grdKonten.Items.Refresh();
        }

        private void btnLoeschen_Click(object sender, RoutedEventArgs e)
        {
            clsGruppe g = lstGruppen.SelectedItem as clsGruppe;
            if (g == null || g.Nr == 0) return;
            // Only stored groups (ID > 0) need a DELETE; an unsaved new group simply leaves the
            // list.
            if (g.ID > 0) mGeloescht.Add(g.ID);
            // Accounts of the group fall back to Nr 0 before it is removed, so no account keeps a
            // number that is no longer offered.
            foreach (KontoZeile k in mKonten.Where(k => k.Gruppe == g.Nr)) k.Gruppe = 0;
            mGruppen.Remove(g);
            grdKonten.Items.Refresh();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Commits a pending cell edit so the last changed account group is in mKonten before
            // anything is written.
            grdKonten.CommitEdit(DataGridEditingUnit.Row, true);
            mDB.BeginTrans();
            try
            {
                // Deletes run first, then groups with Nr > 0 are updated or inserted, then every
                // account's group is written.
                foreach (int id in mGeloescht)
                    mDB.Execute("DELETE FROM Gruppen WHERE ID = @p0", id);
                foreach (clsGruppe g in mGruppen.Where(x => x.Nr > 0))
                {
                    // A positive ID means the group is already stored; otherwise a new ID is taken
                    // as the current maximum plus one, computed anew for each insert.
                    if (g.ID > 0)
                        mDB.Execute("UPDATE Gruppen SET Nr = @p0, Name = @p1 WHERE ID = @p2", g.Nr, g.Name, g.ID);
                    else
                        mDB.Execute("INSERT INTO Gruppen (ID, Nr, Typ, Name) VALUES (@p0, @p1, @p2, @p3)",
                            mDB.GetMax("ID", "Gruppen") + 1, g.Nr, KontoGruppen.TYP_KONTO, g.Name);
                }
                foreach (KontoZeile k in mKonten)
                    mDB.Execute("UPDATE Konten SET Gruppe = @p0 WHERE ID = @p1", k.Gruppe, k.KontoID);
                mDB.CommitTrans();
            }
            catch (System.Exception ex)
            {
                // Any failure undoes all writes of this transaction and keeps the window open,
                // without reloading groups or calling the callback.
                mDB.RollbackTrans();
                MessageBox.Show(this, MibelixGridBase.FEHLER + ex.Message, Title, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            KontoGruppen.Fill(mDB, false);
            mCallback?.Invoke();
            // Setting DialogResult closes the window when it was opened with ShowDialog.
            DialogResult = true;
        }
    }
}
