/*
 * Dialog that edits two folder paths, one for the current user and one for all users, held in two
 * text boxes. The browse buttons fill either box from a folder picker. OK adds a trailing
 * backslash to both paths and sets Result to true before closing, while Cancel sets it to false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Forms;
using System.IO;

namespace ConvertTo8 {
    /// <summary>
    /// Interaktionslogik für frmPfade.xaml
    /// </summary>
    public partial class frmPfade : Window {
        /// <summary>
        /// Stays false unless OK is clicked, so closing the window another way also reports false.
        /// </summary>
        private bool mResult;
        public frmPfade() {
            InitializeComponent();
        }

        public string CurUser {
            get { return txtCur.Text; }
            set { txtCur.Text = value; }
        }

        public string AllUser {
            get { return txtAll.Text; }
            set { txtAll.Text = value; }
        }

        public bool Result {
            get { return mResult; }
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e) {
            // An empty box becomes a lone backslash.
            if (!txtCur.Text.EndsWith("\\")) txtCur.Text += "\\";
            if (!txtAll.Text.EndsWith("\\")) txtAll.Text += "\\";
            mResult = true;
            Close();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e) {
            mResult = false;
            Close();
        }

        private void cmdCur_Click(object sender, RoutedEventArgs e) {
            GetPath(false);
        }

        private void cmdAll_Click(object sender, RoutedEventArgs e) {
            GetPath(true);
        }

        private void GetPath(bool bAllUser) {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.Description = "Bitte wählen Sie den gewünschten Pfad für die Einstellungen aus";
            // Both buttons start at the current-user path's folder; for "C:\a\b\" GetDirectoryName
            // gives "C:\a\b".
            fbd.SelectedPath = System.IO.Path.GetDirectoryName(CurUser);
            // On cancel both paths stay unchanged.
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.Cancel) return;
            if (bAllUser) AllUser = fbd.SelectedPath;
            else CurUser = fbd.SelectedPath;
        }
    }
}
