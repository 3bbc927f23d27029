/*
 * A dialog that asks the manufacturer to reset a forgotten database password. Window_Loaded fills
 * the text from NotRegistered and User, so the caller must set both before showing it. On "Send",
 * the trimmed e-mail goes to Procs.PasswortZuruecksetzen, and its reply is shown.
 */
using System.Windows;

namespace Mibelix.Syleno.Login
{
    /// <summary>
    /// Ein vergessenes Passwort beim Hersteller zurücksetzen lassen: er prüft die E-Mail-Adresse
    /// des registrierten Kunden. Ohne Registrierung (NotRegistered) ist das nicht möglich.
    /// </summary>
    public partial class PwdReset : Window
    {
        public PwdReset()
        {
            InitializeComponent();
            this.Owner = Global.Owner;
        }

        /// <summary>
        /// Der Benutzer, dessen Datenbank-Passwort vergessen ist.
        /// </summary>
        public UserData User { get; set; }

        public bool NotRegistered { get; set; }

        /// <summary>
        /// User is read only in the registered branch, so it may stay unset when NotRegistered is
        /// true.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (NotRegistered)
            {
                tbInfo.Text = "Das Passwort kann nur für registrierte Kunden zurückgesetzt werden. Bitte schalten Sie "
                    + Option.MibelixOption.PROGRAMMNAME + " zuerst frei.";
                txtEMail.IsEnabled = false;
                cmdSenden.IsEnabled = false;
            }
            else
            {
                tbInfo.Text = "Das Passwort der Datenbank\n" + User.DbPath + "\nwird nach Prüfung durch den Hersteller "
                    + "zurückgesetzt. Geben Sie die E-Mail-Adresse ein, mit der Sie registriert sind.";
                txtEMail.Text = Comm.Global.Lizenz.User.EMail;
            }
        }

        private void cmdSenden_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtEMail.Text))
            {
                MessageBox.Show("Bitte geben Sie Ihre E-Mail-Adresse ein.", "Passwort vergessen");
                return;
            }
            MessageBox.Show(Procs.PasswortZuruecksetzen(User, txtEMail.Text.Trim()), "Passwort vergessen");
            // PasswortZuruecksetzen clears HasPassword only when the server agrees, so a refusal
            // leaves the window open for another try.
            if (!User.HasPassword) Close();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
