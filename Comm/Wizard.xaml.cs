using System;
using System.Windows;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Comm
{
    /// <summary>
    /// Der Assistent, wenn eine Funktion in der aktiven Version nicht enthalten ist: im Test die
    /// Wahl einer höheren Test-Version, sonst Freischaltung und Zahlung der höheren Version.
    /// </summary>
    public partial class Wizard : Window
    {
        private MibelixComm mComm;
        private UserDaten mUser;

        public Wizard(MibelixComm comm, MibelixOption.mibelixFunctions funct)
        {
            InitializeComponent();
            mComm = comm;
            mUser = comm.User;
            Window owner = comm.Owner ?? Mibelix.Syleno.Wizard.Global.Owner;
            if (owner != null && owner.IsVisible) Owner = owner;
            else WindowStartupLocation = WindowStartupLocation.CenterScreen;

            pageNotAvail na = new pageNotAvail(this, mUser, funct);
            na.Init();
            wiz.AddPage("Nicht enthalten", na, "");
            if (mUser.State == mibelixCommState.TestStarted)
                wiz.AddPage("Test-Version", new pageBeta(this, mUser, comm, Global.BetaAblaufDatum >= DateTime.Today, funct), "");
            else
                SetKaufTabs();
            wiz.BtnCloseClicked += (s, e) => Close();
            wiz.BtnFinishClicked += (s, e) => Close();
        }

        /// <summary>
        /// Ersetzt die Seiten nach der ersten durch Freischaltung und Zahlung (für das EBICS-Modul
        /// einer gekauften Version).
        /// </summary>
        public void SetKaufTabsEBICS()
        {
            wiz.RemoveAllButFirstPage();
            SetKaufTabs();
        }

        private void SetKaufTabs()
        {
            wiz.AddPage("Freischaltung", new pageOnline(mUser, mComm), "");
            if (MibelixProcs.BetragWert(mUser.KaufPreis) > 0)
                wiz.AddPage("Zahlung", new pageZahlung(mUser) { Wiz = this }, "");
        }

        private void btnCode_Click(object sender, RoutedEventArgs e)
        {
            frmCode frm = new frmCode { Owner = this };
            frm.ShowDialog();
            if (frm.Result.Trim() != "" && clsOnline.StartOnline(mComm, false, frm.Result.Trim())) Close();
        }

        private void btnOffline_Click(object sender, RoutedEventArgs e)
        {
            frmOffline frm = new frmOffline(mUser) { Owner = this };
            frm.ShowDialog();
            if (frm.Result.Trim() != "" && clsOnline.StartOnline(mComm, false, frm.Result.Trim())) Close();
        }
    }
}
