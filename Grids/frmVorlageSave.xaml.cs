/*
 * Asks how a changed filter template is saved, and returns the answer through Option and SaveName
 * once DialogResult is true.
 */
using System.Windows;

namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Fragt beim Speichern einer geänderten Filtervorlage, ob sie überschrieben (Option 0) oder
    /// unter einem neuen Namen gespeichert wird (Option 1, SaveName).
    /// </summary>
    public partial class frmVorlageSave : Window
    {
        public frmVorlageSave(bool bUeberschreiben)
        {
            InitializeComponent();
            Owner = Global.Owner;
            // When overwriting is not allowed, its radio button is disabled and saving under a new
            // name is preselected.
            rbUeberschreiben.IsEnabled = bUeberschreiben;
            if (!bUeberschreiben) rbNeu.IsChecked = true;
        }

        public int Option
        {
            // Anything other than a checked overwrite button counts as 1, including when neither
            // button is checked.
            get { return rbUeberschreiben.IsChecked == true ? 0 : 1; }
        }

        public string SaveName
        {
            get { return txtName.Text.Trim(); }
        }

        private void rbNeu_Checked(object sender, RoutedEventArgs e)
        {
            txtName.IsEnabled = true;
            txtName.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // SaveName is trimmed, so a name made only of spaces is refused too.
            if (Option == 1 && SaveName == "")
            {
                MessageBox.Show(this, "Bitte geben Sie einen Namen für die Vorlage ein.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            DialogResult = true;
        }
    }
}
