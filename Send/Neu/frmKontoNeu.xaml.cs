/*
 * Lists the accounts of a UPD that carry a nonzero KontoID, lets the user name them in the grid,
 * and stores those names and a checkbox choice in the database. The constructor fills the title
 * and the grid and sets the checkbox from bit 8 of bankFlags. OK writes each non-empty name to the
 * account found through the row's KontoID. Window_Closing updates the bank's Flags only when the
 * checkbox ends in a state different from its starting one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Grids;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Send.Neu
{
    /// <summary>
    /// Interaktionslogik für frmKontoNeu.xaml
    /// </summary>
    public partial class frmKontoNeu : Window
    {
        /// <summary>
        /// Number of accounts with a nonzero KontoID, counted by zeigeTitel.
        /// </summary>
        private int mAnz;
        private const int K_NAM = 0;
        private const int K_KTO = 1;
        private const int K_WHR = 2;
        private const int K_BLZ = 3;
        private const int K_INH = 4;
        /// <summary>
        /// Starting checkbox state, kept so Window_Closing can tell whether the user toggled it.
        /// </summary>
        private bool mUpdCheck = false;
        public frmKontoNeu(int bankFlags, MibelixDialogBase dlg)
        {
            InitializeComponent();
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            // The background path comes from the options and must form an absolute URI, or the Uri
            // constructor throws.
            bi.UriSource = new Uri(MibelixOption.GetSetting(MibelixOption.mibelixSettings.BackgroundForm));
            bi.EndInit();
            imgBack.Source = bi;
            imgBack.Stretch = System.Windows.Media.Stretch.Fill;

            zeigeTitel(dlg.Upd, dlg.Zugang.BankName);
            zeigeKonten(dlg.Upd);
            // Bit 8 clear means the box starts checked; this assignment overrides the value
            // zeigeTitel set from Global.BankFlags, because it runs afterwards.
            if ((bankFlags & 8) == 0)
            {
                mUpdCheck = true;
            }
            chkUpdCheck.IsChecked = mUpdCheck;
        }
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            RecordSet rs = new RecordSet();
            if (mUpdCheck)
            {
                if (!chkUpdCheck.IsChecked.Value)
                {
                    if (clsDb.SucheBankByID(Global.BankId, rs))
                    {
                        // Unchecking a box that started checked sets bit 8 in the stored Flags.
                        rs.SetLong("Flags", rs.GetLong("Flags") | 8);
                        rs.Update();
                        rs.Close();
                    }
                }
            }
            else
            {
                if (chkUpdCheck.IsChecked.Value)
                {
                    if (clsDb.SucheBankByID(Global.BankId, rs))
                    {
                        // Checking a box that started unchecked clears the bit with value 8
                        // through the AND with 65527; an untouched box reads or writes no row.
                        rs.SetLong("Flags", rs.GetLong("Flags") & 65527);
                        rs.Update();
                        rs.Close();
                    }
                }
            }
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            // Names are saved only through this button; closing the window any other way skips OK,
            // while Window_Closing still runs.
            OK();
            Close();
        }
        private void OK()
        {
            for (int i = 0; i < grdKonten.Rows; i++)
            {
                // Rows whose name cell is still empty are skipped, so accounts the user did not
                // name keep their stored name.
                if (!string.IsNullOrEmpty(grdKonten.GetText(i, K_NAM)))
                {
                    RecordSet rs = new RecordSet();
                    // Row data holds the KontoID set by zeigeKonten; a row with no matching
                    // account is skipped without notice.
                    if (clsDb.SucheKontoByID(grdKonten.GetRowData(i), rs))
                    {
                        rs.SetValue("KontoName", grdKonten.GetText(i, K_NAM));
                        rs.Update();
                        rs.Close();
                    }
                }
            }
        }
        private void zeigeTitel(MibelixUPD upd, string bankName)
        {
            mAnz = 0;
            string a;
            foreach (MibelixUPDKonto ko in upd.Konten)
            {
                // Accounts with KontoID 0 are not counted; for example IDs 0, 5 and 7 give mAnz 2
                // and the text "Es wurden 2 neue Konten".
                if (ko.KontoID != 0) mAnz++;
            }
            if (mAnz == 1)
                a = "Es wurde ein neues Konto";
            else
                a = "Es wurden " + mAnz.ToString() + " neue Konten";
            tbTitel.Text = a + " für Zugang " + bankName + " gefunden." +
              Environment.NewLine + Environment.NewLine +
              "Sie können hier den neuen Konten gleich einen Namen geben indem Sie in die Spalte 'Konto-Name' klicken " +
              "oder später über die Kontenverwaltung.";

            if ((Global.BankFlags & 8) == 0) chkUpdCheck.IsChecked = true;
        }
        private void zeigeKonten(MibelixUPD upd)
        {
            try
            {
                int row = 0;
                grdKonten.Init(MibelixDataGrid.eModus.NeueKonten);
                foreach (MibelixUPDKonto ko in upd.Konten)
                {
                    // Same filter as zeigeTitel, so the final row count equals mAnz; the grid
                    // grows by one row per matching account.
                    if (ko.KontoID != 0)
                    {
                        grdKonten.Rows = row + 1;
                        grdKonten.SetText(row, K_NAM, "");
                        grdKonten.SetText(row, K_KTO, ko.Nummer);
                        grdKonten.SetText(row, K_WHR, ko.Waehrung);
                        grdKonten.SetText(row, K_BLZ, ko.Produktbezeichnung);
                        grdKonten.SetText(row, K_INH, ko.Kontoinhaber.GetFirst());
                        // The KontoID kept as row data is what OK uses to find the account again.
                        grdKonten.SetRowData(row, ko.KontoID);
                        row++;
                    }
                }
                grdKonten.SetItemSource(false);
            }
            catch (Exception ex)
            {
                // A failure while filling the grid is reported in a message box instead of
                // propagating out of the constructor.
                MessageBox.Show(ex.Message, "Send_frmKontoNeu_zeigeKonten");
            }
        }
    }
}
