using System.IO;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Option
{
    /// <summary>
    /// Die Optionen des angemeldeten Benutzers (MibelixOption.ShowOptions), mit der Seite
    /// "Datensicherung": automatische Sicherung beim Beenden (Ordner, Anzahl), Erinnerung an die
    /// manuelle Sicherung nach Tagen (0 = aus) und ihr Ordner. OK schreibt die Optionendatei.
    /// </summary>
    internal partial class frmOptionen : Window
    {
        public frmOptionen(string sSeite)
        {
            InitializeComponent();
            foreach (TabItem ti in tcOptionen.Items)
                if ((string)ti.Header == sSeite) tcOptionen.SelectedItem = ti;

            chkBackupAuto.IsChecked = MibelixOption.Flag.BackupAuto;
            txtPathBackup.Text = MibelixOption.Setting.PathBackup;
            txtBackupAnz.Text = MibelixOption.Setting.BackupAnz;
            int iTage = MibelixProcs.StringToInt(MibelixOption.Setting.BackupWarn);
            chkBackupWarn.IsChecked = MibelixOption.Flag.BackupWarn && iTage > 0;
            txtBackupWarn.Text = iTage > 0 ? iTage.ToString() : "";
            txtPathBackupMan.Text = MibelixOption.Setting.PathBackupMan;
        }

        private static void Ordner(TextBox txt)
        {
            Microsoft.Win32.OpenFolderDialog dlg = new Microsoft.Win32.OpenFolderDialog();
            if (Directory.Exists(txt.Text)) dlg.InitialDirectory = txt.Text;
            if (dlg.ShowDialog() == true) txt.Text = dlg.FolderName;
        }

        private void btnPathBackup_Click(object sender, RoutedEventArgs e)
        {
            Ordner(txtPathBackup);
        }

        private void btnPathBackupMan_Click(object sender, RoutedEventArgs e)
        {
            Ordner(txtPathBackupMan);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            bool bWarn = chkBackupWarn.IsChecked == true;
            if (!int.TryParse(txtBackupAnz.Text.Trim(), out int iAnz) || iAnz < 0)
            {
                MibelixOption.MsgBox("Bitte geben Sie die Anzahl der Sicherungen als Zahl ein.", "Datensicherung");
                return;
            }
            int iTage = 0;
            if (bWarn && (!int.TryParse(txtBackupWarn.Text.Trim(), out iTage) || iTage <= 0))
            {
                MibelixOption.MsgBox("Bitte geben Sie die Anzahl der Tage für die Erinnerung ein.", "Datensicherung");
                return;
            }
            MibelixOption.Flag.BackupAuto = chkBackupAuto.IsChecked == true;
            MibelixOption.Setting.PathBackup = txtPathBackup.Text.Trim();
            MibelixOption.Setting.BackupAnz = iAnz.ToString();
            MibelixOption.Flag.BackupWarn = bWarn;
            MibelixOption.Setting.BackupWarn = bWarn ? iTage.ToString() : "0";
            MibelixOption.Setting.PathBackupMan = txtPathBackupMan.Text.Trim();
            MibelixOption.Serializer.Write();
            DialogResult = true;
        }
    }
}
