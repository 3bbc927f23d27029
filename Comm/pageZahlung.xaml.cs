/*
 * Wizard page for paying a purchase by bank transfer. OnLoad fills the transfer control with the
 * recipient's BIC, IBAN and name, the reference text plus the user's e-mail, and the price. After
 * a successful database login it lists the user's accounts, and if none qualify the user may copy
 * the payment data to the clipboard instead. Plausi requires a selected account and stores its ID
 * in a global field.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Syleno.Comm
{
    /// <summary>
    /// Interaction logic for pageZahlung.xaml
    /// </summary>
    public partial class pageZahlung : Mibelix.Syleno.Wizard.MibelixWizardPage
    {
        private UserDaten mUser = null;
        public pageZahlung(UserDaten user)
        {
            InitializeComponent();
            mUser = user;
        }
        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }
        public override bool Plausi()
        {
            // An index check alone is not enough. The selected item must also be a KontoDaten,
            // otherwise the page refuses to advance without showing any message.
            if (cboKonto.SelectedIndex < 0)
            {
                MessageBox.Show("Bitte wählen Sie ein Konto.", "Freischaltung");
                return false;
            }
            Mibelix.Syleno.Procs.KontoDaten ko = cboKonto.SelectedItem as Mibelix.Syleno.Procs.KontoDaten;
            if (ko != null)
            {
                Global.KaufKontoID = ko.KontoID; // Kontonummer für Zahlungsüberwachung merken
                return true;
            }
            return false;
        }

        public override bool OnLoad()
        {
            mibelixZahl.EmpfBLZ = mUser.PayData.BIC;
            mibelixZahl.EmpfKontoNr = mUser.PayData.IBAN;
            mibelixZahl.EmpfName = mUser.PayData.Name;
            // The reference text and the e-mail address are separated by a tab character.
            mibelixZahl.Vwz = mUser.PayData.VWZ +"\t"+ mUser.EMail;
            mibelixZahl.Betrag = mUser.KaufPreis;

            // If the login fails, no accounts are listed and no message appears, yet OnLoad still
            // returns true.
            if (Database.Login())
            {  // nur Konten aufnehmen, von denen per IBAN gezahlt werden kann
                Mibelix.Syleno.Procs.MibelixKonten mKontObj = new Mibelix.Syleno.Procs.MibelixKonten(Database.Db);
                if (mKontObj.AnzeigeFreischaltung(cboKonto))
                {
                }
                else
                {
                    if (MessageBox.Show("Dieser Benutzer hat keine Konten von denen die Freischaltung über diesen Assistenten bezahlt werden kann."
                        + System.Environment.NewLine + "Bitte überweisen Sie den Betrag ggf. manuell."
                        + System.Environment.NewLine + System.Environment.NewLine + "Möchten Sie die Zahlungsdaten in die Zwischenablage kopieren?",
                        "Zahlung", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        mibelixZahl.CopyToClipboard(); // in die Zwischenablage kopieren
                    }
                }
            }
            return true;
        }

        public Wizard Wiz { get; set; }
    }
}
