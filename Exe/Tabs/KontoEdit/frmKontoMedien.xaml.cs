/*
 * Lists every BankDaten row with the number of accounts that use it, preselects one row and fills
 * the edit fields from the selection. With Edit on, the fields can be saved over the selected row
 * or inserted as a new row. Lade rebuilds the whole list each time and picks the selection: an
 * explicit ID after saving or inserting, otherwise the passed access by ID, then by bank code plus
 * user ID. ResultBankID is set only through OK or a double-click on a selected row, and stays 0
 * when the window is closed any other way.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Exe.Tabs.KontoEdit
{
    /// <summary>
    /// Wählt den Bankzugang (Tabelle BankDaten) eines Kontos; vorgewählt ist der zu den
    /// Zugangsdaten passende. Mit Edit lassen sich Zugänge auch ändern und neu anlegen.
    /// ResultBankID ist die ID des gewählten Zugangs, 0 bei Abbruch.
    /// </summary>
    public partial class frmKontoMedien : Window
    {
        /// <summary>
        /// Row shape for the grid; AnzKonten is filled in after the BankDaten reader is closed.
        /// </summary>
        public class Zeile
        {
            public int ID { get; set; }
            public string BankName { get; set; }
            public string Bankleitzahl { get; set; }
            public string Benutzerkennung { get; set; }
            public string KundenID { get; set; }
            public string Kommunikationsadresse { get; set; }
            public int AnzKonten { get; set; }
        }

        private readonly Connection mDB = User.Db;
        private readonly clsZugangsDaten mZugang;
        private bool mbEdit;

        public int ResultBankID { get; private set; }

        public bool Edit
        {
            get { return mbEdit; }
            set
            {
                mbEdit = value;
                // The constructor sets false, so the edit area stays hidden until the caller
                // switches Edit on.
                grdEdit.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public frmKontoMedien(clsZugangsDaten zugang)
        {
            InitializeComponent();
            // A null argument is replaced by empty data, so Lade and Zeige can read mZugang
            // without null checks.
            mZugang = zugang ?? new clsZugangsDaten();
            Edit = false;
            // 0 means no explicit row, so the preselection comes from the passed access data.
            Lade(0);
        }

        private void Lade(int iSelect)
        {
            List<Zeile> l = new List<Zeile>();
            using (RecordSet rs = new RecordSet("SELECT * FROM BankDaten ORDER BY BankName", mDB))
            {
                while (!rs.EOF)
                {
                    l.Add(new Zeile
                    {
                        ID = rs.GetLong("ID"),
                        BankName = rs.GetValue("BankName"),
                        Bankleitzahl = rs.GetValue("Bankleitzahl"),
                        Benutzerkennung = rs.GetValue("Benutzerkennung"),
                        KundenID = rs.GetValue("KundenID"),
                        Kommunikationsadresse = rs.GetValue("Kommunikationsadresse")
                    });
                    rs.MoveNext();
                }
            }
            // One count query per access, each counting the Konten rows with that BankID.
            foreach (Zeile z in l)
            {
                using (RecordSet rs = new RecordSet("SELECT ID FROM Konten WHERE BankID = @p0", mDB, z.ID))
                {
                    z.AnzKonten = rs.RecordCount;
                }
            }
            dgBanken.ItemsSource = l;
            // Find takes the first match. For example, with iSelect 0 and mZugang.BankID 5 but no
            // row 5, the first row with the same bank code and user ID is chosen; if there is none
            // either, the result is null.
            Zeile sel = iSelect != 0 ? l.Find(z => z.ID == iSelect)
                : l.Find(z => z.ID == mZugang.BankID) ?? l.Find(z => z.Bankleitzahl == mZugang.Bankleitzahl && z.Benutzerkennung == mZugang.Benutzerkennung);
            dgBanken.SelectedItem = sel;
            // With no match, Zeige is called directly so the fields show the passed access data.
            if (sel == null) Zeige(null);
        }

        /// <summary>
        /// Ohne gewählten Zugang stehen die übergebenen Zugangsdaten in den Feldern.
        /// </summary>
        private void Zeige(Zeile z)
        {
            txtBankName.Text = z == null ? mZugang.BankName : z.BankName;
            txtBLZ.Text = z == null ? mZugang.Bankleitzahl : z.Bankleitzahl;
            txtBenutzer.Text = z == null ? mZugang.Benutzerkennung : z.Benutzerkennung;
            txtKundenID.Text = z == null ? mZugang.KundenID : z.KundenID;
            // The passed data carries no address, so the field is empty when no row is selected.
            txtAdresse.Text = z == null ? "" : z.Kommunikationsadresse;
            // Saving needs a selected row; New works in either case.
            btnSpeichern.IsEnabled = z != null;
        }

        private void dgBanken_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Zeige(dgBanken.SelectedItem as Zeile);
        }

        private bool Pruefen()
        {
            // Bank code and user ID must be non-blank after trimming; the name, customer ID and
            // address may stay empty.
            if (txtBLZ.Text.Trim().Length > 0 && txtBenutzer.Text.Trim().Length > 0) return true;
            MibelixOption.MsgBox("Bitte geben Sie Bankleitzahl und Benutzerkennung ein.", Title);
            return false;
        }

        private void btnNeu_Click(object sender, RoutedEventArgs e)
        {
            if (!Pruefen()) return;
            // The new ID is the highest existing one plus 1, so a maximum of 4 gives 5. The row is
            // built from the current field contents, even when they came from a selected row.
            int iID = mDB.GetMax("ID", "BankDaten") + 1;
            mDB.Execute("INSERT INTO BankDaten (ID, BankName, Bankleitzahl, Benutzerkennung, KundenID, Kommunikationsadresse) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                iID, txtBankName.Text.Trim(), txtBLZ.Text.Trim(), txtBenutzer.Text.Trim(), txtKundenID.Text.Trim(), txtAdresse.Text.Trim());
            // Reloading with the new ID selects it, which fills the fields from the stored row.
            Lade(iID);
        }

        private void btnSpeichern_Click(object sender, RoutedEventArgs e)
        {
            Zeile z = dgBanken.SelectedItem as Zeile;
            // Without a selected row the click does nothing, with no message.
            if (z == null || !Pruefen()) return;
            mDB.Execute("UPDATE BankDaten SET BankName = @p0, Bankleitzahl = @p1, Benutzerkennung = @p2, KundenID = @p3, Kommunikationsadresse = @p4 WHERE ID = @p5",
                txtBankName.Text.Trim(), txtBLZ.Text.Trim(), txtBenutzer.Text.Trim(), txtKundenID.Text.Trim(), txtAdresse.Text.Trim(), z.ID);
            // Reload so the name order and the displayed values come from the database.
            Lade(z.ID);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Zeile z = dgBanken.SelectedItem as Zeile;
            if (z == null)
            {
                MibelixOption.MsgBox("Bitte wählen Sie einen Zugang.", Title);
                return;
            }
            ResultBankID = z.ID;
            Close();
        }

        private void dgBanken_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click with a selection acts exactly like OK.
            if (dgBanken.SelectedItem != null) btnOK_Click(sender, e);
        }
    }
}
