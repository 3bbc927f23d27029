/*
 * Edits the cost centers in a grid and writes them back together when OK is pressed. The
 * constructor and the static LadeKostenstellen both read through Lese, which returns all rows
 * ordered by Nr and Name. The grid works on mListe, an in-memory list, so nothing reaches the
 * database before btnOK_Click. Saving deletes stored rows that are missing from the list, inserts
 * rows with ID 0 and updates the rest, then refreshes User.Kostenstellen and closes the window.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe.Forms
{
    /// <summary>
    /// Bearbeitet die Kostenstellen (Tabelle Kostenstellen); LadeKostenstellen liest sie nach
    /// User.Kostenstellen.
    /// </summary>
    public partial class frmKostenstellen : Window
    {
        private readonly Connection mDB = User.Db;
        /// <summary>
        /// Bound to the grid, so rows the user adds or removes there change this collection; rows
        /// with ID 0 are treated as new when saving.
        /// </summary>
        private readonly ObservableCollection<MibelixKostenstelle> mListe = new ObservableCollection<MibelixKostenstelle>();

        public frmKostenstellen()
        {
            InitializeComponent();
            foreach (MibelixKostenstelle k in Lese(mDB)) mListe.Add(k);
            dgKosten.ItemsSource = mListe;
        }

        /// <summary>
        /// Liest die Kostenstellen des angemeldeten Benutzers nach User.Kostenstellen.
        /// </summary>
        public static void LadeKostenstellen()
        {
            User.Kostenstellen = Lese(User.Db);
        }

        private static MibelixKostenstellen Lese(Connection db)
        {
            MibelixKostenstellen l = new MibelixKostenstellen();
            // Builds a new list on each call; rows come ordered by Nr and then by Name, so cost
            // centers with equal numbers are sorted by name.
            using (RecordSet rs = new RecordSet("SELECT * FROM Kostenstellen ORDER BY Nr, Name", db))
            {
                while (!rs.EOF)
                {
                    l.Add(new MibelixKostenstelle
                    {
                        ID = rs.GetLong("ID"),
                        Nr = rs.GetLong("Nr"),
                        Parent = rs.GetLong("Parent"),
                        Flag = rs.GetLong("Flags"),
                        Einnahmen = rs.GetBool("Einnahmen"),
                        Name = rs.GetValue("Name")
                    });
                    rs.MoveNext();
                }
            }
            return l;
        }

        /// <summary>
        /// Schreibt die Liste: neue Zeilen (ID 0) bekommen eine ID, gelöschte Kostenstellen
        /// verschwinden auch aus ihren Umsätzen.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The first CommitEdit ends the cell edit and the second commits the row, so an entry
            // still being typed is in mListe before the names are checked.
            dgKosten.CommitEdit();
            dgKosten.CommitEdit();
            foreach (MibelixKostenstelle k in mListe)
            {
                // One empty or blank name stops the save before anything is written.
                if (string.IsNullOrWhiteSpace(k.Name))
                {
                    MibelixOption.MsgBox("Bitte geben Sie jeder Kostenstelle einen Namen.", Title);
                    return;
                }
            }
            // Any stored ID not found in mListe was removed in the grid. Its row is deleted, and
            // every transaction and additional entry that pointed to it is set to 0, so none keeps
            // an ID that no longer exists.
            foreach (MibelixKostenstelle alt in Lese(mDB))
            {
                bool bDa = false;
                foreach (MibelixKostenstelle k in mListe) if (k.ID == alt.ID) bDa = true;
                if (bDa) continue;
                mDB.Execute("DELETE FROM Kostenstellen WHERE ID = @p0", alt.ID);
                mDB.Execute("UPDATE Umsätze SET Kostenstelle = 0 WHERE Kostenstelle = @p0", alt.ID);
                mDB.Execute("UPDATE UmsZusatz SET Kostenstelle = 0 WHERE Kostenstelle = @p0", alt.ID);
            }
            foreach (MibelixKostenstelle k in mListe)
            {
                if (k.ID == 0)
                {
                    // Takes the highest stored ID plus one. Each insert raises the maximum, so
                    // several new rows get consecutive IDs, for example 8 and 9 after a maximum of
                    // 7.
                    k.ID = mDB.GetMax("ID", "Kostenstellen") + 1;
                    mDB.Execute("INSERT INTO Kostenstellen (ID, Nr, Parent, Flags, Einnahmen, Name) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                        k.ID, k.Nr, k.Parent, k.Flag, k.Einnahmen ? 1 : 0, k.Name.Trim());
                }
                else
                {
                    // Existing rows only get Nr, Einnahmen and Name written; Parent and Flags keep
                    // their stored values.
                    mDB.Execute("UPDATE Kostenstellen SET Nr = @p0, Einnahmen = @p1, Name = @p2 WHERE ID = @p3", k.Nr, k.Einnahmen ? 1 : 0, k.Name.Trim(), k.ID);
                }
            }
            // Reloads the shared list so other parts of the program see the saved state.
            LadeKostenstellen();
            Close();
        }
    }
}
