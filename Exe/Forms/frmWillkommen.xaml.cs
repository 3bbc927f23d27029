using System.Windows;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Exe.Forms
{
    /// <summary>
    /// Begrüßung; Result ist wahr, wenn der Benutzer die Startseite anpassen möchte.
    /// </summary>
    public partial class frmWillkommen : Window
    {
        public bool Result { get; private set; }

        public frmWillkommen()
        {
            InitializeComponent();
            tbTitel.Text = "Willkommen bei " + MibelixOption.PROGRAMMNAME;
        }

        private void btnAnpassen_Click(object sender, RoutedEventArgs e)
        {
            Result = true;
            Close();
        }
    }
}
