/*
 * Wizard page telling the user that the requested function is not included in the current licence.
 * The constructor does not call Init, so the caller must, or the texts stay empty. Init names the
 * function and chooses one of three messages: the EBICS module is not enabled, the function is
 * missing from the tested tier, or it is missing from the bought tier. Plausi switches the wizard
 * to the EBICS purchase tabs only for EBICS with a state of at least 30, and it always lets the
 * wizard continue.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Comm
{
    /// <summary>
    /// Interaction logic for pageNotAvail.xaml
    /// </summary>
    public partial class pageNotAvail : Mibelix.Syleno.Wizard.MibelixWizardPage
    {
        private MibelixOption.mibelixFunctions mFunct;
        private UserDaten mUser = null;
        public pageNotAvail(Wizard wiz, UserDaten user, MibelixOption.mibelixFunctions funct)
        {
            InitializeComponent();
            Wiz = wiz;
            mUser = user;
            mFunct = funct;
        }

        public void Init()
        {
            mibelixCommState state;
            tbFunction.Text = Global.FunctionText(mFunct, out state);

            // EBICS is checked first. For EBICS, TestStarted only decides the wording of the
            // action text, not which message is shown.
            if (mFunct == MibelixOption.mibelixFunctions.mibelixEBICS)
            {
                tbVersion.Text = "Sehr geehrter Kunde,\n"
                    + "das EBICS-Modul ist nicht freigeschaltet.";
                if (mUser.State == mibelixCommState.TestStarted)
                    tbFreischalt.Text = "Um das EBICS-Modul zu testen, klicken Sie auf \"Weiter\"";
                else
                    tbFreischalt.Text = "Um das EBICS-Modul freizuschalten, klicken Sie auf \"Weiter\"";
            }
            else if (mUser.State == mibelixCommState.TestStarted)
            {
                tbVersion.Text = "Sehr geehrter Kunde,\n"
                    + "dieser Programmpunkt ist in der von Ihnen getesten "
                    + mUser.VersionName(mUser.State) + " nicht enthalten, sondern erst ab der " + mUser.VersionName(state);
                tbFreischalt.Text = "Um diese höhere Version zu testen, klicken Sie auf \"Weiter\"";
            }
            else
            {
                tbVersion.Text = "Sehr geehrter Kunde,\n"
                    + "dieser Programmpunkt ist in der von Ihnen erworbenen "
                    + mUser.VersionName(mUser.State) + " nicht enthalten, sondern erst ab der " + mUser.VersionName(state);
                tbFreischalt.Text = "Um diese höhere Version freizuschalten, klicken Sie auf \"Weiter\"";
            }
        }

        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }
        public override bool Plausi()
        {
            if ((int)mUser.State >= 30 && mFunct == MibelixOption.mibelixFunctions.mibelixEBICS)
            {
                Wiz.SetKaufTabsEBICS();
            }

            return true;
        }

        public override bool OnLoad()
        {
            return true;
        }

        /// <summary>
        /// Set in the constructor; Plausi uses it to open the EBICS purchase tabs.
        /// </summary>
        public Wizard Wiz { get; set; }
    }
}
