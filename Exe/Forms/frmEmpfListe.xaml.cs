/*
 * Lists the stored recipients, filters them by a search text, and lets the user edit, add and
 * delete them. It also shows the sent payment orders that belong to the selected recipient. After
 * each database change, LadeEmpfaenger rereads the whole table into mListe and then calls Filtern,
 * which picks the visible rows and restores the selection by ID. Selecting a grid row shows its
 * fields and payments through ZeigeEmpfaenger. In search mode, the Übernehmen button and double
 * clicks return the chosen recipient and payment.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe.Forms
{
    /// <summary>
    /// Die Empfängerliste (Tabelle Empfänger) mit den gesendeten Zahlungen an den gewählten
    /// Empfänger. Im Suchmodus wählt der Benutzer einen Empfänger und ggf. eine Zahlung als
    /// Vorlage: EmpfId und ZahlId (Aufträge.ID, 0 ohne).
    /// </summary>
    public partial class frmEmpfListe : Window
    {
        public class EmpfZeile
        {
            public int ID { get; set; }
            public string Name { get; set; }
            public string IBAN { get; set; }
            public string BIC { get; set; }
            public string Bank { get; set; }
            public string Notiz { get; set; }
        }

        public class ZahlZeile
        {
            public int ID { get; set; }
            public string Datum { get; set; }
            public string Konto { get; set; }
            public string Betrag { get; set; }
            public string Vwz { get; set; }
            public string Kategorie { get; set; }
        }

        private readonly Connection mDB;
        private readonly MibelixKategorien mKat;
        private readonly MibelixKonten mKonten;
        private readonly bool mbSuche;
        /// <summary>
        /// Holds all recipients as last read. The grid shows either this list or a filtered copy of
        /// it.
        /// </summary>
        private List<EmpfZeile> mListe = new List<EmpfZeile>();

        public int EmpfId { get; private set; }
        public int ZahlId { get; private set; }

        public frmEmpfListe(Connection db, MibelixKategorien kat, MibelixKonten konten, bool bSuche, int EmpfID)
        {
            InitializeComponent();
            mDB = db;
            mKat = kat;
            mKonten = konten;
            mbSuche = bSuche;
            // EmpfId starts as the ID passed in. Closing without Übernehmen leaves it at that
            // value, with ZahlId 0.
            EmpfId = EmpfID;
            btnUebernehmen.Visibility = bSuche ? Visibility.Visible : Visibility.Collapsed;
            if (bSuche) Title = "Empfänger auswählen";
            LadeEmpfaenger(EmpfID);
        }

        private void LadeEmpfaenger(int iSelect)
        {
            mListe = new List<EmpfZeile>();
            using (RecordSet rs = new RecordSet("SELECT * FROM Empfänger ORDER BY Name", mDB))
            {
                while (!rs.EOF)
                {
                    mListe.Add(new EmpfZeile
                    {
                        ID = rs.GetLong("ID"),
                        Name = rs.GetValue("Name"),
                        IBAN = rs.GetValue("KontoNummer"),
                        BIC = rs.GetValue("Bankleitzahl"),
                        Bank = rs.GetValue("BankName"),
                        Notiz = rs.GetValue("Notiz")
                    });
                    rs.MoveNext();
                }
            }
            Filtern(iSelect);
        }

        private void Filtern(int iSelect)
        {
            string s = txtSuche.Text.Trim();
            // The match is a case-insensitive substring search on name or IBAN, and an empty
            // search shows the whole list. Example: "de12" finds a recipient whose IBAN begins
            // with "DE12".
            List<EmpfZeile> l = s.Length == 0 ? mListe : mListe.FindAll(z => z.Name.IndexOf(s, System.StringComparison.OrdinalIgnoreCase) >= 0
                || z.IBAN.IndexOf(s, System.StringComparison.OrdinalIgnoreCase) >= 0);
            dgEmpf.ItemsSource = l;
            // The row to select is found by ID, so the selection survives a reload or a new filter
            // as long as the row is still visible.
            EmpfZeile sel = l.Find(z => z.ID == iSelect);
            dgEmpf.SelectedItem = sel;
            // If the row is not visible, the detail fields and payment list are cleared directly,
            // because setting the selection to null raises no selection change when nothing was
            // selected.
            if (sel != null) dgEmpf.ScrollIntoView(sel);
            else ZeigeEmpfaenger(null);
        }

        private void ZeigeEmpfaenger(EmpfZeile z)
        {
            txtName.Text = z == null ? "" : z.Name;
            txtIBAN.Text = z == null ? "" : z.IBAN;
            txtBIC.Text = z == null ? "" : z.BIC;
            txtBank.Text = z == null ? "" : z.Bank;
            txtNotiz.Text = z == null ? "" : z.Notiz;
            btnLoeschen.IsEnabled = z != null;
            LadeZahlungen(z);
        }

        /// <summary>
        /// Die gesendeten Aufträge an die IBAN des Empfängers, ohne IBAN an seinen Namen.
        /// </summary>
        private void LadeZahlungen(EmpfZeile z)
        {
            List<ZahlZeile> l = new List<ZahlZeile>();
            if (z != null)
            {
                // With an IBAN, orders are matched by target account; without one, by name. @p1
                // gets the matching value, and the newest orders come first.
                string sql = "SELECT * FROM Aufträge WHERE Typ = @p0 AND " + (z.IBAN.Length > 0 ? "EmpfKonto = @p1" : "Name = @p1") + " ORDER BY Datum DESC";
                using (RecordSet rs = new RecordSet(sql, mDB, (int)DbDataType.AuftragSent, z.IBAN.Length > 0 ? z.IBAN : z.Name))
                {
                    while (!rs.EOF)
                    {
                        // If the account list or category list is missing, the matching column
                        // stays empty.
                        KontoDaten k = mKonten == null ? null : mKonten.ItemByID(rs.GetLong("KontoID"));
                        l.Add(new ZahlZeile
                        {
                            ID = rs.GetLong("ID"),
                            Datum = MibelixProcs.ConvHbci2DateString(rs.GetValue("Datum")),
                            Konto = k == null ? "" : k.ToString(),
                            Betrag = MibelixProcs.FormatBetrag(rs.GetValue("Betrag")),
                            Vwz = rs.GetValue("Vwz"),
                            Kategorie = mKat == null ? "" : mKat.FullName(rs.GetLong("KategorieID"))
                        });
                        rs.MoveNext();
                    }
                }
            }
            dgZahl.ItemsSource = l;
        }

        private void txtSuche_TextChanged(object sender, TextChangedEventArgs e)
        {
            EmpfZeile z = dgEmpf.SelectedItem as EmpfZeile;
            // Keeps the current recipient selected if it still matches the new search, and passes
            // 0 when nothing is selected.
            Filtern(z == null ? 0 : z.ID);
        }

        private void dgEmpf_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ZeigeEmpfaenger(dgEmpf.SelectedItem as EmpfZeile);
        }

        private void btnNeu_Click(object sender, RoutedEventArgs e)
        {
            // With no row selected, Speichern inserts a new row instead of updating one.
            dgEmpf.SelectedItem = null;
            ZeigeEmpfaenger(null);
            txtName.Focus();
        }

        private void btnSpeichern_Click(object sender, RoutedEventArgs e)
        {
            if (txtName.Text.Trim().Length == 0)
            {
                MibelixOption.MsgBox("Bitte geben Sie den Namen des Empfängers ein.", "Empfänger");
                return;
            }
            EmpfZeile z = dgEmpf.SelectedItem as EmpfZeile;
            int id;
            // A new recipient gets the highest ID plus one and today's date in Datum; an update
            // leaves Datum unchanged. The note is stored untrimmed, while the other fields are
            // trimmed.
            if (z == null)
            {
                id = mDB.GetMax("ID", "Empfänger") + 1;
                mDB.Execute("INSERT INTO Empfänger (ID, Name, KontoNummer, Bankleitzahl, BankName, Notiz, Datum) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                    id, txtName.Text.Trim(), txtIBAN.Text.Trim(), txtBIC.Text.Trim(), txtBank.Text.Trim(), txtNotiz.Text, MibelixProcs.TodayHbci());
            }
            else
            {
                id = z.ID;
                mDB.Execute("UPDATE Empfänger SET Name = @p0, KontoNummer = @p1, Bankleitzahl = @p2, BankName = @p3, Notiz = @p4 WHERE ID = @p5",
                    txtName.Text.Trim(), txtIBAN.Text.Trim(), txtBIC.Text.Trim(), txtBank.Text.Trim(), txtNotiz.Text, id);
            }
            // If the saved name and IBAN no longer match the search text, the row is hidden and
            // the detail fields are cleared.
            LadeEmpfaenger(id);
        }

        private void btnLoeschen_Click(object sender, RoutedEventArgs e)
        {
            EmpfZeile z = dgEmpf.SelectedItem as EmpfZeile;
            if (z == null) return;
            if (MibelixOption.MsgBox("Möchten Sie den Empfänger '" + z.Name + "' löschen?", "Empfänger", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;
            // Only the recipient row is deleted. Its orders in Aufträge stay, and they still
            // appear for any recipient with the same IBAN or name.
            mDB.Execute("DELETE FROM Empfänger WHERE ID = @p0", z.ID);
            LadeEmpfaenger(0);
        }

        private void btnUebernehmen_Click(object sender, RoutedEventArgs e)
        {
            if (!mbSuche) return;
            EmpfZeile z = dgEmpf.SelectedItem as EmpfZeile;
            if (z == null)
            {
                MibelixOption.MsgBox("Bitte wählen Sie einen Empfänger.", "Empfänger");
                return;
            }
            ZahlZeile zahl = dgZahl.SelectedItem as ZahlZeile;
            EmpfId = z.ID;
            ZahlId = zahl == null ? 0 : zahl.ID;
            Close();
        }

        private void dgEmpf_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click acts as Übernehmen only in search mode and only when a row is
            // selected.
            if (mbSuche && dgEmpf.SelectedItem != null) btnUebernehmen_Click(sender, e);
        }

        private void dgZahl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The same rule applies to double clicks on the payment grid; the recipient must also
            // be selected.
            if (mbSuche && dgZahl.SelectedItem != null) btnUebernehmen_Click(sender, e);
        }
    }
}
