using System.ComponentModel;
using System.Windows;

namespace Mibelix.Syleno.Auswertung
{
    /// <summary>
    /// Fragt, wie eine geänderte gespeicherte Auswertung gespeichert wird: Option 0 überschreibt
    /// sie, 1 speichert sie unter neuem Namen. Abbrechen und Schließen geben DialogResult false.
    /// </summary>
    public partial class frmAuswSave : Window
    {
        public frmAuswSave()
        {
            InitializeComponent();
            if (Mibelix.Syleno.Wizard.Global.Owner != null && Mibelix.Syleno.Wizard.Global.Owner.IsVisible)
                Owner = Mibelix.Syleno.Wizard.Global.Owner;
            Closing += frmAuswSave_Closing;
        }

        public int Option
        {
            get { return rbNeu.IsChecked == true ? 1 : 0; }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void frmAuswSave_Closing(object sender, CancelEventArgs e)
        {
            if (DialogResult == null) DialogResult = false;
        }
    }
}
