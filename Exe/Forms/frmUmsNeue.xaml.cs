/*
 * Lists the transactions whose read status is new or changed, limited to accounts the current user
 * may see, and lets the user mark them all as read. Lade runs the query, builds a Zeile for each
 * visible row with formatted date and amount, and binds the list to the grid. btnGelesen_Click
 * writes the read status back for exactly the rows held in mZeilen and then calls Lade again, so
 * the list, the counter text and the button are rebuilt from the database.
 */
using System.Collections.Generic;
using System.Windows;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Grids;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe.Forms
{
    /// <summary>
    /// Die neuen und geänderten Umsätze (Umsätze.LeseStatus) der Konten, deren Umsätze der
    /// Benutzer sehen darf; "Alle als gelesen markieren" setzt sie auf gelesen.
    /// </summary>
    public partial class frmUmsNeue : Window
    {
        /// <summary>
        /// Display row for the grid. ID is kept so the mark-as-read step can address the database
        /// row; the other fields are already formatted as text.
        /// </summary>
        public class Zeile
        {
            public int ID { get; set; }
            public string Konto { get; set; }
            public string Datum { get; set; }
            public string Name { get; set; }
            public string Vwz { get; set; }
            public string Betrag { get; set; }
        }

        /// <summary>
        /// The connection is taken from User.Db once, when the window is created, and both the
        /// query and the updates use it.
        /// </summary>
        private readonly Connection mDB = User.Db;
        private List<Zeile> mZeilen = new List<Zeile>();

        public frmUmsNeue()
        {
            InitializeComponent();
            Lade();
        }

        private void Lade()
        {
            // A new list on each load, so the ItemsSource assignment below replaces the old rows
            // instead of getting the same object again.
            mZeilen = new List<Zeile>();
            using (RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE LeseStatus = @p0 OR LeseStatus = @p1 ORDER BY Buchungsdatum DESC, ID DESC",
                mDB, (int)LeseStatus.Neu, (int)LeseStatus.Verändert))
            {
                while (!rs.EOF)
                {
                    // Rows are skipped when User.Konten does not know the account or the account
                    // lacks the transaction right, so the count shown can be lower than the number
                    // of matching rows in the table.
                    KontoDaten k = User.Konten.ItemByID(rs.GetLong("KontoID"));
                    if (k != null && k.HasRightUms)
                    {
                        mZeilen.Add(new Zeile
                        {
                            ID = rs.GetLong("ID"),
                            Konto = k.ToString(),
                            Datum = MibelixProcs.ConvHbci2DateString(rs.GetValue("Buchungsdatum")),
                            Name = rs.GetValue("Name"),
                            Vwz = rs.GetValue("Vwz"),
                            Betrag = MibelixProcs.FormatBetrag(rs.GetValue("Betrag"))
                        });
                    }
                    // MoveNext also runs for skipped rows; without it the loop would not advance.
                    rs.MoveNext();
                }
            }
            dgUms.ItemsSource = mZeilen;
            // With 3 rows the text is "3 neue Umsätze".
            tbInfo.Text = mZeilen.Count == 0 ? "Es sind keine neuen Umsätze vorhanden." : mZeilen.Count.ToString() + " neue Umsätze";
            btnGelesen.IsEnabled = mZeilen.Count > 0;
        }

        private void btnGelesen_Click(object sender, RoutedEventArgs e)
        {
            // Only rows that passed the account-right filter are reset to Nichts, so transactions
            // of hidden accounts keep their status. Each row gets its own UPDATE.
            foreach (Zeile z in mZeilen) mDB.Execute("UPDATE Umsätze SET LeseStatus = @p0 WHERE ID = @p1", (int)LeseStatus.Nichts, z.ID);
            // Rows just marked no longer match the query, so the list empties and the button is
            // disabled unless new rows arrived in the meantime.
            Lade();
        }
    }
}
