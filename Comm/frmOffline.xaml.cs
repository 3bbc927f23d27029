/*
 * Dialog for the offline path, where the user either types a code or asks for one. A typed code is
 * read by the caller through Result after the window closes. Asking for a code shows a yes/no
 * confirmation that defaults to No. On Yes, the dialog writes a plain-text e-mail template with
 * the user's data and a checksum into the install folder and opens it with the shell's default
 * handler.
 */
using Mibelix.Syleno.Option;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Syleno.Comm
{
    /// <summary>
    /// Interaction logic for frmOffline.xaml
    /// </summary>
    internal partial class frmOffline : Window
    {
        private UserDaten mUser = null;
        public frmOffline(UserDaten user)
        {
            mUser = user;
            InitializeComponent();
        }
        public string Result { get { return txtCode.Text; } }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, and .Value expects it to hold true or false. Every
            // branch ends by closing the window, so declining the confirmation simply ends the
            // dialog.
            if (optAnfordern.IsChecked.Value)
            {
                if (MessageBox.Show("Bitte fordern Sie einen Offline-Code nur an, wenn Sie dazu vom Support aufgefordert werden!\n"
                    + "Alle anderen E-Mails mit Offline-Codes werden nicht bearbeitet und gelöscht!\n"
                    + "\n"
                    + "Wurden Sie aufgefordert einen Offline-Code an den Support zu schicken?", "Offline-Code anfordern",
                        MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                {
                    GetOfflineCode();
                }
            }
            this.Close();
        }

        private void GetOfflineCode()
        {
            // The setting is concatenated without a separator, so the file lands inside the
            // install folder only if that path ends with one.
            string sFile = MibelixOption.GetSetting(MibelixOption.mibelixSettings.mibelix9Installpath) + "SyleNoEMail.txt";
            if (System.IO.File.Exists(sFile)) System.IO.File.Delete(sFile);

            using (System.IO.StreamWriter streamWriter = System.IO.File.CreateText(sFile))
            {
                streamWriter.WriteLine("AN: " + "support@vendor.example");
                streamWriter.WriteLine("");
                streamWriter.WriteLine("");
                streamWriter.WriteLine("Betreff: " + "Offline-Key");
                streamWriter.WriteLine("");
                streamWriter.WriteLine("Hallo MIBELIX-SyleNo-Team,");
                streamWriter.WriteLine("");
                streamWriter.WriteLine("hier meine Daten für den Offline-Key:");
                streamWriter.WriteLine("");
                streamWriter.WriteLine("Anrede  : " + mUser.Anrede);
                streamWriter.WriteLine("Vorname : " + mUser.Vorname);
                streamWriter.WriteLine("Nachname: " + mUser.Nachname);
                streamWriter.WriteLine("E-Mail  : " + mUser.EMail);
                streamWriter.WriteLine("Version : " + 9);
                // The checksum is computed from the user's e-mail address, the same one written on
                // the line above.
                streamWriter.WriteLine("Checksum: " + LicFile.GetSysCheckSum(mUser.EMail));
                streamWriter.WriteLine("");
                streamWriter.WriteLine("");
                streamWriter.WriteLine("Anmerkungen für den Support:");
                streamWriter.WriteLine("");
                streamWriter.WriteLine("");
                streamWriter.WriteLine("");
                streamWriter.WriteLine("");
            }
            // The writer is disposed before this point, so the file is complete. UseShellExecute
            // lets the operating system open the .txt with its registered program.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(sFile) { UseShellExecute = true });
        }

        private void txtCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Typing any text switches the choice to entering a code, so OK will not start a
            // request.
            optCode.IsChecked = true;
        }
    }
}
