/*
 * Offers the TAN procedures allowed for a bank access as radio buttons, named from the bank
 * parameter data. Picking a procedure numbered 900 or above records it. If it has more than one
 * active medium and requires a medium designation, a designation field is shown. When HKTAB is
 * allowed, an 'Abrufen' button can fetch the designation online. OK checks the choice and the
 * designation, writes both to the access for numbers 900 to 999, and sets Result.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Syleno.Hbci;



namespace Mibelix.Syleno.Send.Neu
{
    /// <summary>
    /// Interaction logic for frmTANVerf.xaml
    /// </summary>
    internal partial class frmTANVerf : Window
    {
        /// <summary>
        /// Result becomes true only after OK passes its checks, and closing any other way leaves it
        /// false.
        /// </summary>
        public bool Result = false;
        /// <summary>
        /// mBez is the designation label chosen in radiobutton_Click and reused in OK's error
        /// message.
        /// </summary>
        private String mBez = "";
        /// <summary>
        /// firstInit is passed through to SendHKTAB when the designation is fetched.
        /// </summary>
        private bool mFirstInit = false;
        private MibelixBPD mBpd;
        private MibelixZugang mZugang;
        private clsBank mBank;
        /// <summary>
        /// mSelectedVerfahren is set only by clicks on numbers of 900 or above, so picking only
        /// lower numbers makes OK ask again.
        /// </summary>
        private string mSelectedVerfahren = "";


        public frmTANVerf(MibelixBPD bpd, MibelixZugang zugang, clsBank bank, bool firstInit = false)
        {
            InitializeComponent();
            mBpd = bpd;
            mZugang = zugang;
            mBank = bank;
            mFirstInit = firstInit;
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                if (string.IsNullOrEmpty(mSelectedVerfahren)) {
                    MessageBox.Show("Bitte wählen Sie ein TAN-Verfahren.", "TAN-Verfahren", MessageBoxButton.OK);
                    return;
                }

                // The designation is required only while its panel is visible, which is only after
                // picking a procedure that needs one. The trimmed text is written back to the box.
                if (spBez.Visibility == Visibility.Visible)
                {
                    txtBez.Text = txtBez.Text.Trim();
                    if (txtBez.Text == "")
                    {
                        MessageBox.Show("Bitte geben Sie eine gültige " + mBez + " ein.", "TAN-Verfahren", MessageBoxButton.OK);
                        return;
                    }
                }

                // Example: "920" is stored with txtBez, which may be empty if no designation was
                // needed. Numbers of 1000 or above keep only the Verfahren value the click already
                // wrote to mZugang.
                var iVerf = Procs.MibelixProcs.StringToInt(mSelectedVerfahren);
                if (iVerf >= 900 && iVerf <= 999) // kein Schritt-Verfahren
                {
                    mZugang.TANVerfahren = mSelectedVerfahren;
                    mZugang.TanMediumBezeichnung = txtBez.Text;
                }
                
                Result = true;
                Close();
            }
            catch (System.Exception ex)
            {
                Log.Add("frmTANVerf_cmdOK: " + ex.ToString());
                MessageBox.Show(ex.Message, "TAN-Verfahren wählen - OK");
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                tbTitel.Text = "Bitte wählen Sie das TAN-Verfahren für" + Environment.NewLine + mZugang.BankName;

                // Example: "920:999:942" yields buttons for 920 and 942. The 999 entry and empty
                // entries get no button.
                string[] tans = mZugang.TanVerfErlaubt.Split(':');
                if (tans.Length > 0)
                {
                    for (int i = 0; i < tans.Length; i++)
                    {
                        tans[i] = tans[i].Trim();
                        if (tans[i] != "")
                        {
                            if (tans[i] == "999")
                            {   
                                continue; 
                            }
                            
                            string sVerfName = "";
                            // A number missing from the bank parameter data still gets a button,
                            // labelled "920 - " with no name.
                            MibelixTANVerfahren tanVerf = mBpd.TANVerfByNumber(tans[i]);
                            if (tanVerf != null)
                            {
                              sVerfName = tanVerf.Name;
                            }

                            RadioButton rb = new RadioButton();
                            rb.Content = tans[i] + " - " + sVerfName;
                            rb.Tag = tans[i];
                            rb.Click += new RoutedEventHandler(radiobutton_Click);
                            rb.Margin = new Thickness(0, 0, 0, 5);
                            rb.FontWeight = FontWeights.Bold;

                            spTanVerf.Children.Add(rb);
                        }
                    }
                }
                // The designation panel stays hidden until a procedure that needs a designation is
                // picked.
                spBez.Visibility = Visibility.Hidden;
            }
            catch (System.Exception ex)
            {
                Log.Add("frmTANVerf_Loaded: " + ex.ToString());
                MessageBox.Show(ex.Message, "TAN-Verfahren wählen");
            }
        }


        private void radiobutton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton rb = sender as RadioButton;
                if (rb == null)
                    return;
                string tanVerf = rb.Tag.ToString();

                // Each click first hides the panel and the fetch button, so they reflect only the
                // new choice.
                spBez.Visibility = Visibility.Hidden;
                cmdAbruf.Visibility = Visibility.Hidden;
                var iVerf = Procs.MibelixProcs.StringToInt(tanVerf);
                if (iVerf >= 900) // kein Schritt-Verfahren
                {
                    mSelectedVerfahren = tanVerf;
                    MibelixTANVerfahren tanVerfahren = mBpd.TANVerfByNumber(tanVerf);
                    if (tanVerfahren != null)
                    {
                        // Both conditions must hold: more than one active medium, and a
                        // designation required. The non-short-circuit & evaluates both bools
                        // either way.
                        if (tanVerfahren.AnzAktTANMedien > 1 & tanVerfahren.BezTANMediumErf)
                        {
                            // Online fetching is offered only when the bank parameter data allow
                            // HKTAB.
                            bool bHKTAB = mBpd.GVs.IsAllowed("HKTAB");
                            if (tanVerfahren.TechID == "smsTAN")
                                mBez = "Telefonbezeichnung";
                            else
                                mBez = "TAN-Medium-Bezeichnung";
                            tbBez.Text = "Für dieses TAN-Verfahren ist eine " + mBez + " nötig." + Environment.NewLine
                                            + "Bitte geben Sie Ihre " + mBez + " ein. Diese können Sie über die Homepage Ihres Instituts nachsehen.";
                            if (bHKTAB)
                            {
                                tbBez.Text = tbBez.Text + Environment.NewLine + "Sie können diese auch über 'Abrufen' online vom Institut abrufen.";
                                cmdAbruf.Visibility = Visibility.Visible;
                            }
                            spBez.Visibility = Visibility.Visible;
                        }
                        mZugang.TANVerfahren = tanVerfahren.Verfahren; // wird ggf. später wiederholt beim Abruf der TAB-Liste
                    }
                }

            }
            catch (System.Exception ex)
            {
                Log.Add("frmTANVerf_rbClick: " + ex.ToString());
                MessageBox.Show(ex.Message, "TAN-Verfahren gewählt");
            }
        }

        private void cmdAbruf_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // bTABName puts frmTANMedien into selection mode, where the chosen designation is
                // written to sTABName and read back below.
                MibelixHbciAdmin.bTABName = true;

                double left = this.Left;
                // The dialog is moved off screen during the bank exchange and moved back
                // afterwards, also when SendHKTAB throws.
                this.Left = -10000;

                try
                {
                    Global.frmConn.DoShow();
                    MibelixHbciAdmin.SendHKTAB(mBank, mFirstInit, mZugang);
                }
                finally
                {
                    this.Left = left;
                }

                // The designation box takes whatever sTABName holds after the exchange.
                txtBez.Text = MibelixHbciAdmin.sTABName;
                // The send log is written to the database first. On success the in-memory log is
                // cleared. On failure the user may close the dialog, leaving Result false.
                clsDb.WriteLogToDb();
                if (Global.Result)
                    Log.Clear();
                else
                {
                    if (MessageBox.Show("Möchten Sie das Sende-Protokoll anzeigen und den Vorgang abbrechen?", "Fehler aufgetreten", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        Close();
                }
            }

            catch (System.Exception ex)
            {
                Log.Add("frmTANVerf_cmdAbruf: " + ex.ToString());
                MessageBox.Show(ex.Message, "TAN-Bezeichnung abrufen");

            }
        }
    }
}
