/*
 * Modal dialog for typing a code. The text box gets focus on load, OK only closes the window, and
 * the caller reads Result once the dialog has returned.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Syleno.Comm
{
    /// <summary>
    /// Interaction logic for frmCode.xaml
    /// </summary>
    public partial class frmCode : Window
    {
        public frmCode()
        {
            InitializeComponent();
        }
        public string Result { get { return txtCode.Text; } }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtCode.Focus();
        }
    }
}
