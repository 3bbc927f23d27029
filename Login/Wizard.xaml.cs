using System;
using System.Windows;

namespace Mibelix.Syleno.Login
{
    /// <summary>
    /// Assistent für einen neuen Benutzer mit neuer (leerer) oder vorhandener Datenbank. Nach
    /// "Fertig stellen" ist er in der Benutzerliste und der aktive (Result, User).
    /// </summary>
    public partial class Wizard : Window
    {
        private pageNeuerBenutzer mSeite = new pageNeuerBenutzer();

        public Wizard()
        {
            InitializeComponent();
            if (Global.Owner != null && Global.Owner.IsVisible) Owner = Global.Owner;
            else WindowStartupLocation = WindowStartupLocation.CenterScreen;
            wiz.AddPage("Benutzer und Datenbank", mSeite, "");
        }

        public bool Result { get; private set; }

        /// <summary>
        /// Der neue Benutzer (nach Result).
        /// </summary>
        public UserData User { get; private set; }

        private void wiz_BtnFinishClicked(object sender, EventArgs e)
        {
            try
            {
                User = Procs.NeuerBenutzer(mSeite.BenutzerName, mSeite.DbPfad, mSeite.NeueDb, mSeite.Passwort, mSeite.PwdReset);
                Result = User.UserID > 0;
                if (Result) Close();
            }
            catch (Exception ex)
            {
                Log.DoLog("Wizard: " + ex.ToString());
                MessageBox.Show(ex.Message, "Neuer Benutzer");
            }
        }

        private void wiz_BtnCloseClicked(object sender, EventArgs e)
        {
            Close();
        }
    }
}
