/*
 * Dialog that asks whether to print all rows or only the marked ones, in portrait or in landscape.
 * clsDruck.WähleDruckBereich shows it modally and reads Hochformat and Markierung afterwards.
 */
using System.Windows;

namespace Mibelix.Syleno.Print
{
    /// <summary>
    /// Die Frage von clsDruck.WähleDruckBereich: alle oder die markierten Zeilen, Hoch- oder
    /// Querformat.
    /// </summary>
    public partial class frmDruckBereich : Window
    {
        public frmDruckBereich(bool bQuer, bool bMarkierung)
        {
            InitializeComponent();
            // The owner is set only when it is visible.
            if (Mibelix.Syleno.Wizard.Global.Owner != null && Mibelix.Syleno.Wizard.Global.Owner.IsVisible)
                Owner = Mibelix.Syleno.Wizard.Global.Owner;
            rbQuer.IsChecked = bQuer;
            rbHoch.IsChecked = !bQuer;
            // When disabled, the marked option cannot be checked, so Markierung stays false.
            rbMarkierung.IsEnabled = bMarkierung;
        }

        public bool Hochformat
        {
            get { return rbHoch.IsChecked == true; }
        }

        public bool Markierung
        {
            get { return rbMarkierung.IsChecked == true; }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // This closes the dialog and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
