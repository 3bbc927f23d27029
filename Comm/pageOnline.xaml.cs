/*
 * Wizard page that starts online activation. OnLoad parses the stored price and shows the payment
 * note only when the price is above zero, recording that as the paid flag. Plausi blocks until the
 * terms checkbox is ticked, then passes the paid flag to clsOnline.StartOnline. That call's result
 * decides whether the wizard advances.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Comm
{
    /// <summary>
    /// Interaction logic for pageOnline.xaml
    /// </summary>
    public partial class pageOnline : Mibelix.Syleno.Wizard.MibelixWizardPage
    {
        private UserDaten mUser = null;
        public MibelixComm mComm = null;
        private bool bZahlung = false;
        public pageOnline(UserDaten user, MibelixComm comm)
        {
            InitializeComponent();
            mUser = user;
            mComm = comm;
        }
        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }
        public override bool Plausi()
        {
            if (!chkAGB.IsChecked.Value)
            {
                MessageBox.Show("Bitte bestätigen Sie, dass Sie die AGB und die Widerrufserklärung der MIBELIX AG gelesen haben.", "Freischaltung");
                return false;
            }
            // OnLoad must have run first; otherwise bZahlung keeps its false default and the
            // activation is treated as free.
            return clsOnline.StartOnline(mComm, bZahlung, null);
        }

        public override bool OnLoad()
        {
            if (MibelixProcs.BetragWert(mUser.KaufPreis) > 0)
            {
                tbZahlung.Visibility = System.Windows.Visibility.Visible;  // kostenpflichtige Freischaltung
                bZahlung = true;
            }
            else
            {
                tbZahlung.Visibility = System.Windows.Visibility.Hidden;
                bZahlung = false; // kostenlose Freischaltung oder keine Daten im Lizenzserver
            }
                
            return true;
        }
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Hands the link's absolute URI to Process.Start and marks the event handled, so the
            // page itself does not navigate.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
    }
}
