using System;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Suchen in einer Tabelle: der Rückruf sucht ab der letzten Fundstelle (FromStart beim
    /// ersten Suchen eines Textes) und meldet, ob er etwas fand. Beim Schließen bekommt er
    /// Global.EXIT_SUCHE.
    /// </summary>
    public partial class frmSuche : Window
    {
        public delegate bool CallbackDelegate(bool CaseSensitive, string Text, bool FromStart);

        private readonly CallbackDelegate mCallback;
        private bool mbFromStart = true;

        public frmSuche(CallbackDelegate callback)
        {
            InitializeComponent();
            mCallback = callback;
            Owner = Global.Owner;
            Loaded += (s, e) => txtSuche.Focus();
        }

        /// <summary>
        /// Sucht mit demselben Text weiter (F3).
        /// </summary>
        public void Weitersuchen()
        {
            if (string.IsNullOrEmpty(txtSuche.Text)) return;
            bool bFromStart = mbFromStart;
            mbFromStart = false;
            if (!mCallback(chkCase.IsChecked == true, txtSuche.Text, bFromStart))
            {
                MessageBox.Show(this, "'" + txtSuche.Text + "' wurde " + (bFromStart ? "nicht" : "nicht mehr") + " gefunden.", Title, MessageBoxButton.OK, MessageBoxImage.Information);
                mbFromStart = true;
            }
        }

        private void btnSuchen_Click(object sender, RoutedEventArgs e)
        {
            Weitersuchen();
        }

        private void txtSuche_TextChanged(object sender, TextChangedEventArgs e)
        {
            mbFromStart = true;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            mCallback(false, Global.EXIT_SUCHE, false);
        }
    }
}
