/*
 * Lists payment orders and related tables by the category chosen in a side menu, and lets the user
 * delete single or scheduled orders. menu_Click either leaves the page (new payment, import) or
 * passes the key to Zeige. Zeige stores the key in mArt, picks the title and the SQL, and binds
 * the grid to a DataView. Aktualisiere and the delete handler both show the stored category again.
 */
using System;
using System.Data;
using System.Windows;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Exe.Pages
{
    /// <summary>
    /// Die Aufträge: noch nicht gesendete Einzel- und Terminaufträge, Sammelaufträge, fällige
    /// Rechnungen und wiederkehrende Zahlungen; "Neue Zahlung" und "Datei importieren" führen
    /// zur Erfassung bzw. zum Import.
    /// </summary>
    public partial class pageAuftraege : MibelixPageBase
    {
        /// <summary>
        /// Current category key, "Einzel" at start. An unknown key is also shown as single orders
        /// through the default branch.
        /// </summary>
        private string mArt = "Einzel";

        public pageAuftraege()
        {
            InitializeComponent();
            Page = MibelixOption.mibelixPages.AUFTRAG;
            menu.Page = MibelixOption.mibelixPages.AUFTRAG;
        }

        public override void Aktualisiere()
        {
            menu.Refresh();
            Zeige(mArt);
        }

        private void menu_Click(string key)
        {
            // "ZahlungNeu" and "Import" navigate away and leave mArt unchanged.
            if (key == "ZahlungNeu")
            {
                clsPages.Zeige(MibelixOption.mibelixPages.ZAHLUNG);
                return;
            }
            if (key == "Import")
            {
                Global.MainWin.StarteImport();
                return;
            }
            Zeige(key);
        }

        private void Zeige(string key)
        {
            mArt = key;
            menu.Selected = key;
            // Delete is offered only in the two Aufträge views, because the delete statement
            // targets the Aufträge table only.
            btnLoeschen.Visibility = key == "Einzel" || key == "Termin" ? Visibility.Visible : Visibility.Collapsed;
            string sql;
            switch (key)
            {
                case "Termin":
                    tbTitel.Text = "Terminaufträge";
                    // Orders with Kennung HKCSE or HKCDE are shown as scheduled orders; every
                    // other order with Typ 0 appears under single orders (default branch).
                    sql = SQL_AUFTRAEGE + " AND Kennung IN ('HKCSE', 'HKCDE') ORDER BY AusfDatum, DatumVon";
                    break;
                case "Sammel":
                    tbTitel.Text = "Sammelaufträge";
                    sql = "SELECT * FROM Sammelaufträge ORDER BY ID";
                    break;
                case "Rechnung":
                    tbTitel.Text = "Fällige Rechnungen";
                    sql = "SELECT * FROM Rechnungen ORDER BY ID";
                    break;
                case "MultiPay":
                    tbTitel.Text = "Wiederkehrende Zahlungen";
                    sql = "SELECT * FROM Zahlungen ORDER BY ID";
                    break;
                default:
                    tbTitel.Text = "Einzelaufträge";
                    sql = SQL_AUFTRAEGE + " AND Kennung NOT IN ('HKCSE', 'HKCDE') ORDER BY ID";
                    break;
            }
            using (RecordSet rs = new RecordSet(sql, User.Db))
            {
                // Binding to the DataTable's DefaultView is why btnLoeschen_Click can treat the
                // selected items as DataRowView.
                grd.ItemsSource = rs.DataSource().DefaultView;
            }
        }

        /// <summary>
        /// Columns are given aliases for the grid headings. The statement has no ORDER BY, so Zeige
        /// appends the Kennung condition and the sort order.
        /// </summary>
        private const string SQL_AUFTRAEGE = "SELECT ID, Kennung AS Art, Name, EmpfKonto AS IBAN, EmpfBLZ AS BIC, Betrag, Vwz AS Verwendungszweck, "
            + "AusfDatum AS Ausführung, DatumVon AS Erstmals, ErrText AS Hinweis FROM Aufträge WHERE Typ = 0";

        private void btnLoeschen_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected there is no prompt and nothing happens.
            if (grd.SelectedItems.Count == 0) return;
            if (MibelixOption.MsgBox("Möchten Sie die markierten Aufträge löschen?", "Aufträge", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            foreach (DataRowView row in grd.SelectedItems)
            {
                // Typ = 0 is repeated so that a selected ID cannot delete an order outside this
                // view. Each row is deleted with its own statement.
                User.Db.Execute("DELETE FROM Aufträge WHERE ID = @p0 AND Typ = 0", Convert.ToInt32(row["ID"]));
            }
            User.DataChanged = true;
            // Reloads the same category so the deleted rows disappear.
            Zeige(mArt);
        }
    }
}
