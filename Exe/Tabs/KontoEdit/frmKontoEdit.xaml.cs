/*
 * Loads one Konten row into the tabs and lets the user pick another bank access through
 * frmKontoMedien. On OK it writes every field back in one UPDATE and mirrors part of them into the
 * KontoDaten passed in. mBankID starts at the account's BankID and changes only when the access
 * dialog returns a nonzero ID; ZeigeZugang always shows the BankDaten row for the current mBankID.
 * mAbruf keeps the stored Abruf value so that bits other than 1 and 2 survive the save.
 */
using System.Windows;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe.Tabs.KontoEdit
{
    /// <summary>
    /// Bearbeitet ein Konto (Tabelle Konten); iTab wählt die Seite: 0 Konto, 1 Zugang,
    /// 2 Limits, 3 Notiz, 4 Abfrage. Abruf Bit 2 fragt nach dem Senden den Saldo ab, Bit 1 die
    /// Umsätze; Flags Bit 32 nimmt das Konto vom Abruf aller Konten aus.
    /// </summary>
    public partial class frmKontoEdit : Window
    {
        private const int ABRUF_UMS = 1;
        private const int ABRUF_SALDO = 2;
        /// <summary>
        /// Bit masks: the ABRUF values go into Konten.Abruf, and FLAG_KEIN_AUTOABRUF goes into the
        /// account flags, where a set bit means the account is excluded.
        /// </summary>
        private const int FLAG_KEIN_AUTOABRUF = 32;

        private readonly Connection mDB = User.Db;
        private readonly KontoDaten mKonto;
        private int mBankID;
        private int mAbruf;

        public frmKontoEdit(KontoDaten konto, int iTab)
        {
            InitializeComponent();
            mKonto = konto;
            mBankID = konto.BankID;
            Title = "Konto bearbeiten: " + konto.ToString();
            // With no matching row, the fields stay empty and mAbruf stays 0, so both retrieval
            // boxes start unchecked.
            using (RecordSet rs = new RecordSet("SELECT * FROM Konten WHERE ID = @p0", mDB, konto.KontoID))
            {
                if (!rs.EOF)
                {
                    txtKontoName.Text = rs.GetValue("KontoName");
                    txtInhaber.Text = rs.GetValue("Name");
                    txtIBAN.Text = rs.GetValue("IBAN");
                    txtBIC.Text = rs.GetValue("BIC");
                    txtKontoNummer.Text = rs.GetValue("KontoNummer");
                    txtBLZ.Text = rs.GetValue("BLZ_Konto");
                    txtWaehrung.Text = rs.GetValue("KontoWährung");
                    txtKreditlinie.Text = rs.GetValue("Kreditlinie");
                    txtKontoMin.Text = rs.GetValue("KontoMin");
                    txtKontoMax.Text = rs.GetValue("KontoMax");
                    txtNotiz.Text = rs.GetValue("Notiz");
                    mAbruf = rs.GetLong("Abruf");
                }
            }
            chkSaldo.IsChecked = (mAbruf & ABRUF_SALDO) != 0;
            chkUms.IsChecked = (mAbruf & ABRUF_UMS) != 0;
            // The box is the inverse of the flag: checked while bit 32 is clear.
            chkAutoAbruf.IsChecked = (konto.KontoFlags & FLAG_KEIN_AUTOABRUF) == 0;
            ZeigeZugang();
            // An out-of-range tab index leaves the tab selection as it is.
            if (iTab >= 0 && iTab < tabKonto.Items.Count) tabKonto.SelectedIndex = iTab;
        }

        /// <summary>
        /// With no matching row, only BankID is set and the other fields keep the values
        /// clsZugangsDaten starts with.
        /// </summary>
        private clsZugangsDaten Zugang()
        {
            clsZugangsDaten z = new clsZugangsDaten();
            z.BankID = mBankID;
            using (RecordSet rs = new RecordSet("SELECT * FROM BankDaten WHERE ID = @p0", mDB, mBankID))
            {
                if (!rs.EOF)
                {
                    z.BankName = rs.GetValue("BankName");
                    z.Bankleitzahl = rs.GetValue("Bankleitzahl");
                    z.Benutzerkennung = rs.GetValue("Benutzerkennung");
                    z.KundenID = rs.GetValue("KundenID");
                }
            }
            return z;
        }

        private void ZeigeZugang()
        {
            clsZugangsDaten z = Zugang();
            // An empty bank code is shown as "(kein Zugang)".
            tbZugang.Text = z.Bankleitzahl.Length == 0 ? "(kein Zugang)" : z.BankName + " (BLZ " + z.Bankleitzahl + "), Benutzerkennung " + z.Benutzerkennung;
        }

        private void btnInstitut_Click(object sender, RoutedEventArgs e)
        {
            // The dialog gets the current access data so it can preselect the matching row, and
            // Edit = true shows its edit fields.
            frmKontoMedien frm = new frmKontoMedien(Zugang());
            frm.Owner = this;
            frm.Edit = true;
            frm.ShowDialog();
            // 0 means cancel; nothing reaches the database until OK, which also saves the new
            // BankID.
            if (frm.ResultBankID == 0) return;
            mBankID = frm.ResultBankID;
            ZeigeZugang();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Only bits 1 and 2 are replaced. For example, mAbruf 7 with Umsätze unchecked and
            // Saldo checked gives (7 & ~3) | 0 | 2 = 6.
            int iAbruf = (mAbruf & ~(ABRUF_UMS | ABRUF_SALDO)) | (chkUms.IsChecked == true ? ABRUF_UMS : 0) | (chkSaldo.IsChecked == true ? ABRUF_SALDO : 0);
            // Checked clears bit 32 and unchecked sets it; for example, flags 33 become 1 when
            // checked, and flags 1 become 33 when unchecked.
            int iFlags = chkAutoAbruf.IsChecked == true ? mKonto.KontoFlags & ~FLAG_KEIN_AUTOABRUF : mKonto.KontoFlags | FLAG_KEIN_AUTOABRUF;
            // All text fields except the note are trimmed before saving.
            mDB.Execute("UPDATE Konten SET KontoName = @p0, Name = @p1, IBAN = @p2, BIC = @p3, KontoNummer = @p4, BLZ_Konto = @p5, KontoWährung = @p6, " +
                "Kreditlinie = @p7, KontoMin = @p8, KontoMax = @p9, Notiz = @p10, Abruf = @p11, Flags = @p12, BankID = @p13 WHERE ID = @p14",
                txtKontoName.Text.Trim(), txtInhaber.Text.Trim(), txtIBAN.Text.Trim(), txtBIC.Text.Trim(), txtKontoNummer.Text.Trim(), txtBLZ.Text.Trim(),
                txtWaehrung.Text.Trim(), txtKreditlinie.Text.Trim(), txtKontoMin.Text.Trim(), txtKontoMax.Text.Trim(), txtNotiz.Text, iAbruf, iFlags, mBankID, mKonto.KontoID);

            // The caller's object is updated so its display matches without a reload; the credit
            // line, limits, note and Abruf are written to the database only.
            mKonto.KontoName = txtKontoName.Text.Trim();
            mKonto.Inhaber = txtInhaber.Text.Trim();
            mKonto.IBAN = txtIBAN.Text.Trim();
            mKonto.BIC = txtBIC.Text.Trim();
            mKonto.KontoNummer = txtKontoNummer.Text.Trim();
            mKonto.BLZ_Konto = txtBLZ.Text.Trim();
            mKonto.KontoWährung = txtWaehrung.Text.Trim();
            mKonto.KontoFlags = iFlags;
            mKonto.BankID = mBankID;
            Close();
        }
    }
}
