/*
 * Wizard page for beta testers. It shows the running build's version and file date, warns once the
 * beta expiry date has passed, and lets the user pick which licence tier to test. On init, a
 * missing test tier is replaced by the previously registered tier or, failing that, RegSpezial,
 * and then saved. The combo box lists every mibelixCommState from Einzelnutzer upward. When the
 * page opens because a function is unavailable, the labels name that function and the tier it
 * needs. Plausi stores a changed tier and re-evaluates permissions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Comm;
using System.Reflection;
using System.IO;
using System.Diagnostics;

namespace Mibelix.Syleno.Comm
{
    /// <summary>
    /// Interaction logic for pageBeta.xaml
    /// </summary>
    public partial class pageBeta : Mibelix.Syleno.Wizard.MibelixWizardPage
    {
        private Wizard mWiz = null;
        private UserDaten mUser = null;
        public MibelixComm mComm = null;
        private bool mbNotAvail = false;
        private MibelixOption.mibelixFunctions mFunct;

        public pageBeta(Wizard wiz, UserDaten user, MibelixComm comm, bool bNotAvail, MibelixOption.mibelixFunctions funct)
        {
            InitializeComponent();
            mWiz = wiz;
            mUser = user;
            mComm = comm;
            mbNotAvail = bNotAvail;
            mFunct = funct;
            Init();
        }
        public void Init()
        {
            string s = MibelixOption.GetSetting(MibelixOption.mibelixSettings.mibelix9Name);
            lblTitel.Content = "Herzlich Willkommen zum Beta-Test für "+s;
            lblVersion.Text = "Beta-Version " + CommBetaVersion() + ".";

            // The expiry date is compared with today, so on the expiry day itself the beta still
            // counts as working.
            if (Global.BetaAblaufDatum >= DateTime.Today)
                lblHinweis.Text = "Diese Beta-Version ist noch funktionsfähig bis zum " + MibelixProcs.ConvDate2String(Global.BetaAblaufDatum) + ".";
            else
            {
                lblHinweis.Text = "Diese Beta-Version war funktionsfähig bis zum " + MibelixProcs.ConvDate2String(Global.BetaAblaufDatum) + " und ist abgelaufen.";
                lblHinweis.Foreground = System.Windows.Media.Brushes.DarkRed;
                lblVersion.Foreground = System.Windows.Media.Brushes.DarkRed;
                lblFreischalt.Text = "Bitte wenden Sie sich an den Support, um eine neue Version zu erhalten oder prüfen Sie, ob " + s + " inzwischen bereits offiziell verfügbar ist.";
            }
            // A value below Einzelnutzer means no usable test tier is set yet.
            if (mUser.TestVer < mibelixCommState.Einzelnutzer)
            {
                mUser.TestVer = mUser.PayData.OldRegVer;
                if (mUser.TestVer < mibelixCommState.Einzelnutzer)
                {
                    mUser.TestVer = mibelixCommState.RegSpezial;
                }
                mComm.mLicFile.SaveUser(true, false);
            }
            foreach (var it in Enum.GetValues(typeof(mibelixCommState)))
            {
                mibelixCommState state = (mibelixCommState)it;
                // Only tiers at or above Einzelnutzer are offered. Each one appears in the combo
                // box through clsRegver.ToString, which returns the tier's display name.
                if (state >= mibelixCommState.Einzelnutzer)
                {
                    clsRegver v = new clsRegver();
                    v.ver = state;
                    v.name = mUser.VersionName(state);
                    cboTestVer.Items.Add(v);
                    if (state == mUser.TestVer)
                    {
                        cboTestVer.SelectedItem = v;
                    }
                    v = null;
                }
            }
            if (cboTestVer.SelectedIndex < 0)
            {
                cboTestVer.SelectedIndex = cboTestVer.Items.Count - 1; // höchste Version auswählen, wenn nicht deutlich wurde, was der User wählen wollte
            }
            // This overwrites both label texts set above, including the expiry notice.
            // FunctionText fills state with the tier that the function needs.
            if (mbNotAvail)
            {
                mibelixCommState state;
                lblVersion.Text = "Diese Funktion ist in der aktuell getesten Version nicht verfügbar:\n"
                    + Global.FunctionText(mFunct, out state);
                lblHinweis.Text = "Bitte wählen Sie ggf. eine höhere Test-Version: " + mUser.VersionName(state);
            }
        }
        public System.Windows.Controls.Grid GetGrid()
        {
            return grd;
        }
        public override bool Plausi()
        {
            // SelectedItem is null when nothing is chosen. In that case nothing is saved, but the
            // page still returns true and the wizard moves on.
            clsRegver v = cboTestVer.SelectedItem as clsRegver;
            if (v != null)
            {
                // The user file is rewritten only when the chosen tier actually differs from the
                // stored one.
                if (v.ver != mUser.TestVer)
                {
                    mUser.TestVer = v.ver;
                    mComm.mLicFile.SaveUser(true, false); // nur user speichern, ohne Freischaltung, Freischaltung wird beim Start von SyleNo geprüft
                }
                MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.mibelixCommAccount); // Hauptprogramm neu versorgen
            }
            return true;
        }

        public override bool OnLoad()
        {
            return true;
        }
        /// <summary>
        /// Reads ProductVersion from the executing assembly's file and appends that file's last
        /// write time. Any exception is turned into an error text, so Init does not fail here.
        /// </summary>
        private String CommBetaVersion()
        {
            try
            {
                Assembly mOwnAssm = System.Reflection.Assembly.GetExecutingAssembly();
                FileVersionInfo fvinfo = FileVersionInfo.GetVersionInfo(mOwnAssm.Location);
                String strHelp = fvinfo.ProductVersion + " vom " + MibelixProcs.ConvDate2String(File.GetLastWriteTime(mOwnAssm.Location));
                return strHelp;
            }
            catch (Exception ex)
            {
                return "Fehler: " + ex.Message;
            }
        }
    }
    /// <summary>
    /// Combo box item that pairs a tier value with its display name.
    /// </summary>
    internal class clsRegver
    {
        public mibelixCommState ver;
        public string name;
        public override string ToString()
        {
            return name;
        }
    }
}
