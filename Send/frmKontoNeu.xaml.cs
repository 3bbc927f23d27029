/*
 * A dialog that lists newly found accounts of the current bank access in a grid, lets the user
 * give each one a name, and saves those names on OK. The constructor fills the title and grid from
 * the account entries in Global.Hb.Parameter.Konto that have a non-zero KontoID. It also sets a
 * checkbox from the 8 bit of the bank flags. On closing, a changed checkbox is written back to
 * that bit in the bank record. The grid keeps each account's KontoID as row data so OK can find
 * the record again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Grids;
using Mibelix.Syleno.Db;

namespace Mibelix.Syleno.Send
{
    /// <summary>
    /// Interaction logic for frmKontoNeu.xaml
    /// </summary>
    public partial class frmKontoNeu : Window
    {
        /// <summary>
        /// Number of accounts with a non-zero KontoID, counted by zeigeTitel.
        /// </summary>
        private int mAnz;
        /// <summary>
        /// Grid column indexes used by zeigeKonten and OK; only the name column is read back.
        /// </summary>
        private const int K_NAM = 0;
        private const int K_KTO = 1;
        private const int K_WHR = 2;
        private const int K_BLZ = 3;
        private const int K_INH = 4;
        /// <summary>
        /// True when the 8 bit of the flags passed in was clear; Window_Closing compares the
        /// checkbox against this to decide whether the bank record must change.
        /// </summary>
        private bool mUpdCheck = false;

        public frmKontoNeu(int bankFlags)
        {
            InitializeComponent();
            BitmapImage myImage = new BitmapImage();
            myImage.BeginInit();
            myImage.UriSource = new Uri(Mibelix.Syleno.Option.MibelixOption.GetSetting(MibelixOption.mibelixSettings.asImageDir));
            myImage.EndInit();
            imgBack.Source = myImage;
            imgBack.Stretch = Stretch.Fill;

            // zeigeTitel also sets the checkbox from Global.BankFlags, but the assignment after
            // this decides its final state from bankFlags.
            zeigeTitel();
            zeigeKonten();
            if ((bankFlags & 8) == 0)
                mUpdCheck = true;
            chkUpdCheck.IsChecked = mUpdCheck;
        }

        /// <summary>
        /// Writes to the bank record only when the checkbox differs from its opening state. If the
        /// box was checked at open and is now unchecked, the 8 bit is set. If it was unchecked and
        /// is now checked, the bit is cleared.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            RecordSet rs = new RecordSet();
            if (mUpdCheck)
            {
                if (chkUpdCheck.IsChecked.Value == false)
                {
                    if (clsDb.SucheBankByID(Global.BankId, rs))
                    {
                        rs.SetLong("Flags", rs.GetLong("Flags") | 8);
                        rs.Update();
                        rs.Close();
                    }
                }
            }
            else
            if (chkUpdCheck.IsChecked.Value == true)
            {
                if (clsDb.SucheBankByID(Global.BankId, rs))
                {
                    // Masking with 0xFFF7 clears the 8 bit and keeps the other bits of the low 16.
                    rs.SetLong("Flags", rs.GetLong("Flags") & 0xFFF7);
                    rs.Update();
                    rs.Close();
                }
            }
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            OK();
            Close();
        }

        /// <summary>
        /// Rows whose name cell is empty are skipped, so an account the user did not name keeps its
        /// stored name.
        /// </summary>
        private void OK()
        {
            for (int i = 0; i < grdKonten.Rows; i++)
            {
                if (!string.IsNullOrEmpty(grdKonten.GetText(i, K_NAM)))
                {
                    RecordSet rs = new RecordSet();
                    // The row data is the KontoID stored by zeigeKonten.
                    if (clsDb.SucheKontoByID(grdKonten.GetRowData(i), rs))
                    {
                        rs.SetValue("KontoName", grdKonten.GetText(i, K_NAM));
                        rs.Update();
                        rs.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Konto is read with indexes 1 to Count. For example, three non-zero IDs give "Es wurden 3
        /// neue Konten"; a count of 0 also takes the plural branch.
        /// </summary>
        private void zeigeTitel()
        {
            mAnz = 0;
            string s;
            //Konten zählen
            for (int i = 1; i <= Global.Hb.Parameter.Konto.Count; i++)
            {
                if (Global.Hb.Parameter.Konto[i].KontoID != 0)
                    mAnz++;
            }

            //anpassen je nach Anzahl !!
            if (mAnz == 1)
                s = "Es wurde ein neues Konto";
            else
                s = "Es wurden " + Convert.ToString(mAnz) + " neue Konten";

            tbTitel.Text = s + " für Zugang " + Global.Hb.User.BankName + " gefunden." + Environment.NewLine + Environment.NewLine +
                "Sie können hier den neuen Konten gleich einen Namen geben indem Sie in die Spalte 'Konto-Name' klicken oder später über die Kontenverwaltung.";
            if ((Global.BankFlags & 8) == 0)
                chkUpdCheck.IsChecked = true;

        }

        /// <summary>
        /// Grid row k runs from 0 while the account index i runs from 1, so the two differ whenever
        /// a zero-ID entry is skipped. The row count grows by one before each row is written.
        /// </summary>
        private void zeigeKonten()
        {
            try
            {
                int k;
                k = 0;
                grdKonten.Init(MibelixGridBase.eModus.M_Append | MibelixGridBase.eModus.M_Edit | MibelixGridBase.eModus.M_ReadOnly);
                for (int i = 1; i <= Global.Hb.Parameter.Konto.Count; i++)
                {
                    if (Global.Hb.Parameter.Konto[i].KontoID != 0)
                    {
                        grdKonten.Rows = k+1;
                        grdKonten.SetText(k, K_NAM, "");
                        grdKonten.SetText(k, K_KTO, Global.Hb.Parameter.Konto[i].Nummer);
                        grdKonten.SetText(k, K_WHR, Global.Hb.Parameter.Konto[i].Währung);
                        grdKonten.SetText(k, K_BLZ, Global.Hb.Parameter.Konto[i].BLZ);
                        grdKonten.SetText(k, K_INH, Global.Hb.Parameter.Konto[i].Name1);
                        grdKonten.SetRowData(k, Global.Hb.Parameter.Konto[i].KontoID);
                        k++;
                    }
                }
                grdKonten.SetItemSource(false);
            }
            catch (Exception ex)
            {
                // Any failure while filling the grid is only shown in a message box, so the dialog
                // still opens, possibly with a partial grid.
                MessageBox.Show(ex.Message, "Send_frmKontoNeu_zeigeKonten");
            }
        }


    }



}
