/*
 * Shows the most recent send log with its title, date and time, read through
 * frmSendeprotokolle.Lese limited to one entry, and lets its text be copied to the clipboard. With
 * no log, it says nothing has been sent yet and disables copying.
 */
using System.Collections.Generic;
using System.Windows;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe.Forms
{
    /// <summary>
    /// Der Bericht des letzten Sendevorgangs: sein Protokoll (siehe frmSendeprotokolle).
    /// </summary>
    public partial class frmSendeBericht : Window
    {
        public frmSendeBericht()
        {
            InitializeComponent();
            List<frmSendeprotokolle.Zeile> l = frmSendeprotokolle.Lese(User.Db, true);
            if (l.Count == 0)
            {
                tbTitel.Text = "Es wurde noch nichts gesendet.";
                btnKopieren.IsEnabled = false;
                return;
            }
            // The list holds at most one entry here, because Lese stops after the first record.
            tbTitel.Text = l[0].Titel + " am " + l[0].Datum + " um " + l[0].Zeit;
            txtBericht.Text = l[0].Text;
        }

        private void btnKopieren_Click(object sender, RoutedEventArgs e)
        {
            MibelixProcs.SetClipboardText(txtBericht.Text);
        }
    }
}
