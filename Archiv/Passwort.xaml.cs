/*
 * Records how the new archive is protected: gUsePassword 1 means none, 2 the database password, 3
 * a new one held in gPassword. rb_Checked enables the two password boxes only while rbNeu is
 * checked. Plausi requires both entries to match and not be empty.
 */
using System.Windows;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Archiv
{
    /// <summary>
    /// Das Passwort des neuen Archivs: keins (gUsePassword 1), das der Datenbank (2) oder ein
    /// neues (3, gPassword).
    /// </summary>
    public partial class Passwort : MibelixWizardPage
    {
        public Passwort()
        {
            InitializeComponent();
        }

        private void rb_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire during InitializeComponent, before the password boxes exist.
            if (pwd1 == null) return;
            pwd1.IsEnabled = rbNeu.IsChecked == true;
            pwd2.IsEnabled = rbNeu.IsChecked == true;
        }

        public override bool Plausi()
        {
            if (rbNeu.IsChecked == true)
            {
                if (pwd1.Password == "" || pwd1.Password != pwd2.Password)
                {
                    MessageBox.Show("Bitte geben Sie das Passwort zweimal gleich ein.", "Daten archivieren", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
                Global.gUsePassword = 3;
                Global.gPassword = pwd1.Password;
            }
            else
            {
                // The password is cleared in modes 1 and 2, so one typed earlier is not kept.
                Global.gUsePassword = rbKein.IsChecked == true ? 1 : 2;
                Global.gPassword = "";
            }
            return true;
        }
    }
}
