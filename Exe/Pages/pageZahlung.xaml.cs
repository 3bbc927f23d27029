/*
 * Builds one payment from the form fields and hands it to clsZahlung.Speichere; the kind of
 * payment lives in mArt, which only SetzeArt sets, and SetzeArt also relabels the name field and
 * shows or hides the interval and mandate fields. The fields can be prefilled from a transaction
 * row, a stored recipient or an invoice file. Transaction rows and invoices also switch the kind
 * to "Ueb". Aktualisiere reloads the account list and forces "OffAus" for an offline active
 * account; otherwise it restores the last kind. After a save that returns no error text, the
 * fields are cleared and the display is refreshed.
 */
using System;
using System.Linq;
using System.Windows;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Exe.Classes;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Parser;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Utility;

namespace Mibelix.Syleno.Exe.Pages
{
    /// <summary>
    /// Eine Zahlung erfassen: der Menüpunkt links wählt die Art (Überweisung, Termin, Dauerauftrag,
    /// Lastschrift …; bei Offline-Konten die Buchung). Online-Zahlungen werden als offene Aufträge
    /// gespeichert und mit "Senden" an die Bank geschickt, Offline-Buchungen gleich als Umsatz.
    /// </summary>
    public partial class pageZahlung : MibelixPageBase
    {
        /// <summary>
        /// Kept while the page instance lives, so showing the page again for an online account
        /// returns to the last chosen kind.
        /// </summary>
        private string mArt = "Ueb";

        public pageZahlung()
        {
            InitializeComponent();
            Page = MibelixOption.mibelixPages.ZAHLUNG;
            menu.Page = MibelixOption.mibelixPages.ZAHLUNG;
        }

        public override void Aktualisiere()
        {
            // The combo box gets a list copy taken now, so accounts added later appear only after
            // the next Aktualisiere.
            cboKonto.ItemsSource = User.Konten.Items.ToList();
            cboKonto.SelectedItem = User.AktivKonto;
            // An account of unknown type (no active account) is treated as online.
            menu.Offline = User.AktivKonto != null && User.AktivKonto.KontoTyp == mibelixKontoTyp.Offline;
            menu.Refresh();
            SetzeArt(menu.Offline ? "OffAus" : mArt);
        }

        public override void KontoChanged()
        {
            Aktualisiere();
        }

        private void menu_Click(string key)
        {
            SetzeArt(key);
        }

        /// <summary>
        /// Wählt die Art der Zahlung (Schlüssel des Zahlungsverkehr-Menüs).
        /// </summary>
        public void Art(string key)
        {
            SetzeArt(key);
        }

        /// <summary>
        /// The kind, the menu highlight, the title text and the dependent labels change together
        /// here, so they cannot drift apart.
        /// </summary>
        private void SetzeArt(string key)
        {
            mArt = key;
            menu.Selected = key;
            tbArt.Text = clsZahlung.ArtText(key);
            // Only "Last" turns the name label into the payer and shows the mandate field, and
            // only "DA" shows the interval; for example, key "DA" keeps "Empfänger:", shows the
            // interval and hides the mandate.
            bool bLast = key == "Last";
            lblName.Text = bLast ? "Zahler:" : "Empfänger:";
            lblTurnus.Visibility = cboTurnus.Visibility = key == "DA" ? Visibility.Visible : Visibility.Collapsed;
            lblMandat.Visibility = txtMandat.Visibility = bLast ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Eine neue Zahlung an den Auftraggeber bzw. Empfänger eines Umsatzes.
        /// </summary>
        public void NachUmsatz(int iUmsID)
        {
            using (RecordSet rs = new RecordSet("SELECT * FROM Umsätze WHERE ID = @p0", User.Db, iUmsID))
            {
                // An unknown transaction ID leaves the form untouched, including the current kind.
                if (rs.EOF) return;
                SetzeArt("Ueb");
                txtName.Text = rs.GetValue("Name");
                txtIBAN.Text = rs.GetValue("KontoNummer");
                txtBIC.Text = rs.GetValue("BLZ_Konto");
                txtVwz.Text = rs.GetValue("Vwz");
                // The amount is cleared on purpose, so the old transaction's amount never becomes
                // the new payment's amount.
                txtBetrag.Text = "";
            }
        }

        private void btnEmpf_Click(object sender, RoutedEventArgs e)
        {
            int empfID = 0, zahlID = 0;
            clsForms.ShowEmpfWindow(true, ref empfID, ref zahlID);
            // Both IDs start at 0, so a dialog that leaves empfID at 0 or below counts as
            // cancelled.
            if (empfID <= 0) return;
            using (RecordSet rs = new RecordSet("SELECT * FROM Empfänger WHERE ID = @p0", User.Db, empfID))
            {
                if (rs.EOF) return;
                txtName.Text = rs.GetValue("Name");
                txtIBAN.Text = rs.GetValue("KontoNummer");
                txtBIC.Text = rs.GetValue("Bankleitzahl");
                // An empty purpose or amount in the stored recipient keeps what was already typed;
                // the mandate reference is always overwritten, even with "".
                if (rs.GetValue("Vwz") != "") txtVwz.Text = rs.GetValue("Vwz");
                if (rs.GetValue("Betrag") != "") txtBetrag.Text = rs.GetValue("Betrag");
                txtMandat.Text = rs.GetValue("Mandatsref");
            }
        }

        private void btnRechnung_Click(object sender, RoutedEventArgs e)
        {
            string datei = "";
            string[] dateien = null;
            if (!MibelixFileDialog.OpenFileDialog("", "", ".pdf", "Rechnungen (*.pdf;*.xml)|*.pdf;*.xml", "", ref datei, ref dateien)) return;
            // A null ZahlDaten means the file holds no ZUGFeRD payment data; the form then stays
            // unchanged.
            MibelixAuftrag a = new ZugferdInvoiceReader(datei).ZahlDaten;
            if (a == null)
            {
                MibelixOption.MsgBox("Die Datei enthält keine ZUGFeRD-Rechnung.", "Rechnung");
                return;
            }
            SetzeArt("Ueb");
            txtName.Text = a.Empfaenger;
            txtIBAN.Text = a.GegenKonto.IBAN;
            txtBIC.Text = a.GegenKonto.BIC;
            txtBetrag.Text = a.Betrag.Wert;
            txtVwz.Text = a.Verwendungszweck;
        }

        private void btnSpeichern_Click(object sender, RoutedEventArgs e)
        {
            KontoDaten konto = cboKonto.SelectedItem as KontoDaten;
            // The interval is read for every kind; with nothing selected it is 1.
            ComboBoxTag(out int turnus);
            // Without a GID, "" is passed on.
            string fehler = clsZahlung.Speichere(User.Db, mArt, konto, txtName.Text, txtIBAN.Text, txtBIC.Text, txtBetrag.Text, txtVwz.Text,
                dpDatum.SelectedDate, turnus, txtMandat.Text, User.GID == null ? "" : User.GID.ID, User.Konten.Items);
            // An empty string means success; any other text is the message, shown under the
            // current kind's title.
            if (fehler != "")
            {
                MibelixOption.MsgBox(fehler, tbArt.Text);
                return;
            }
            // Set only after a successful save, so a failed attempt does not mark the data as
            // changed.
            User.DataChanged = true;
            // The kind stays as it is, so several payments of the same kind can be entered in a
            // row.
            txtName.Text = txtIBAN.Text = txtBIC.Text = txtBetrag.Text = txtVwz.Text = txtMandat.Text = "";
            dpDatum.SelectedDate = null;
            clsAnzeige.AktualisiereAnzeige(clsZahlung.IstOffline(mArt));
        }

        private void ComboBoxTag(out int turnus)
        {
            System.Windows.Controls.ComboBoxItem item = cboTurnus.SelectedItem as System.Windows.Controls.ComboBoxItem;
            // The interval comes from the item's string Tag; for example, Tag "3" gives turnus 3.
            turnus = item == null ? 1 : MibelixProcs.StringToInt((string)item.Tag);
        }
    }
}
