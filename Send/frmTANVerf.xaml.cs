/*
 * A dialog that lets the user pick a TAN method for the current bank user and, where needed, enter
 * or fetch a TAN medium name. On load, the colon-separated list in TANVerfErlaubt becomes one
 * radio button per entry, each tagged with its number. A click on a button records the choice and,
 * for methods with several active media that require a medium name, shows the name field and
 * possibly an 'Abrufen' button. OK checks the input, writes the method and medium name to
 * Global.Hb.User for IDs 900 to 999, and sets Result. Errors in every handler are logged and shown
 * rather than rethrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Crypt;
using Mibelix.Syleno.Comm;

namespace Mibelix.Syleno.Send
{
    /// <summary>
    /// Interaction logic for frmTANVerf.xaml
    /// </summary>
    public partial class frmTANVerf : Window
    {
        /// <summary>
        /// Stays false unless OK passes its checks; closing the window any other way leaves it
        /// false.
        /// </summary>
        public bool Result = false;
        /// <summary>
        /// Label text for the medium name, set in radiobutton_Click and reused in OK's error
        /// message.
        /// </summary>
        private string mBez = "";
        /// <summary>
        /// Empty until a radio button with an ID of at least 900 is clicked, so OK refuses to
        /// proceed before that.
        /// </summary>
        private string mSelectedVerfahren = "";

        public frmTANVerf()
        {
            InitializeComponent();
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(mSelectedVerfahren))
                {
                    MessageBox.Show("Bitte wählen Sie ein TAN-Verfahren.", "TAN-Verfahren", MessageBoxButton.OK);
                    return;
                }
                // The name is only required when radiobutton_Click made the entry panel visible.
                if (spBez.Visibility == Visibility.Visible)
                {
                    txtBez.Text = txtBez.Text.Trim();
                    if (txtBez.Text == "")
                    {
                        MessageBox.Show("Bitte geben Sie eine gültige " + mBez + " ein.", "TAN-Verfahren", MessageBoxButton.OK);
                        return;
                    }
                }

                int i_ID = MibelixProcs.StringToInt(mSelectedVerfahren);
                // For example, a tag "942" gives 942, which is in range, so the method and trimmed
                // name are stored. Outside this range Result still becomes true, but nothing is
                // written here.
                if ((i_ID >= 900) && (i_ID <= 999))
                {
                    Global.Hb.User.TANVerfahren = mSelectedVerfahren;
                    Global.Hb.User.TANMediumBez = txtBez.Text;
                }
                Result = true;
                Close();
            }
            catch (Exception ex)
            {
                Log.Add("frmTANVerf_cmdOK: " + ex.ToString());
                MessageBox.Show(ex.Message, "TAN-Verfahren wählen - OK");
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                tbTitel.Text = "Bitte wählen Sie das TAN-Verfahren für" + Environment.NewLine + Global.Hb.User.BankName;
                // For example, "942:999: 921" yields buttons for 942 and 921. Entries are trimmed,
                // empty ones are skipped, and "999" gets no button.
                String[] sArray = Global.Hb.User.TANVerfErlaubt.Split(':');
                if ((sArray != null) && (sArray.Length > 0))
                {
                    for (int i = 0; i < sArray.Length; i++)
                    {
                        sArray[i] = sArray[i].Trim();
                        if (sArray[i] != "")
                        {
                            if (sArray[i] == "999")
                            {
                            }
                            else
                            {
                                string sName = Global.Hb.Parameter.BPD().TANVerfByNumber(sArray[i]).Name;
                                RadioButton rb = new RadioButton();
                                rb.Content = sArray[i] + " - " + sName;
                                rb.Tag = sArray[i];
                                rb.Click += radiobutton_Click;
                                rb.Margin = new Thickness(0, 0, 0, 5);
                                rb.FontWeight = FontWeights.Bold;
                                spTanVerf.Children.Add(rb);
                            }
                        }
                    }
                }
                // The name panel starts hidden and is shown only by a click on a qualifying
                // method.
                spBez.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                Log.Add("frmTANVerf_Loaded: " + ex.ToString());
                MessageBox.Show(ex.Message, "TAN-Verfahren wählen");
            }
        }

        /// <summary>
        /// Both the panel and the fetch button are hidden first, so switching to another method
        /// removes what the previous choice showed.
        /// </summary>
        private void radiobutton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton rb = sender as RadioButton;
                if (rb == null) return;
                string sTag =rb.Tag.ToString();
                spBez.Visibility = Visibility.Hidden;
                cmdAbruf.Visibility = Visibility.Hidden;
                int i_ID = MibelixProcs.StringToInt(sTag);
                // Tags below 900 do nothing and leave mSelectedVerfahren as it was.
                if (i_ID >= 900)
                {
                    mSelectedVerfahren = sTag;
                    MibelixHbSegment9.clsTANVerfahren t1 = Global.Hb.Parameter.BPD().TANVerfByNumber(sTag);
                    if (t1 != null)
                    {
                        //Spezales: Hier müssen nun eventuell weitere Textfelder angezeigt werden.
                        if ((t1.AnzAktTANMedien> 1) & (t1.BezTANMediumErf))
                        {
                            string sGV = "HKTAB";
                            // Checks whether the bank allows the "HKTAB" business transaction;
                            // only then is the option to fetch the name online offered.
                            bool bFlag = Global.Hb.Parameter.BPD().GVAllowed(ref sGV);
                            if(t1.TechID == "smsTAN") mBez = "Telefonbezeichnung";
                            else mBez = "TAN-Medium-Bezeichnung";
                            tbBez.Text = "Für dieses TAN-Verfahren ist eine " + mBez + " nötig." + Environment.NewLine +
                                "Bitte geben Sie Ihre " + mBez + " ein. Diese können Sie über die Homepage Ihres Instituts nachsehen.";
                            if(bFlag)
                            {
                                tbBez.Text = tbBez.Text + Environment.NewLine +
                                "Sie können diese auch über 'Abrufen' online vom Institut abrufen.";
                                cmdAbruf.Visibility = Visibility.Visible;
                            }
                                spBez.Visibility = Visibility.Visible;
                        }
                        //Unabhängig von dieser Spezialbehandlung wird die TAN-Verfahren auf jeden Fall gesetzt.
                        Global.Hb.User.TANVerfahren = t1.Verfahren;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Add("frmTANVerf_rbClick: " + ex.ToString());
                MessageBox.Show(ex.Message, "TAN-Verfahren gewählt");
            }
        }

        /// <summary>
        /// Sets MibelixHbciAdmin.bTABName before Global.frmConn.DoShow runs and reads
        /// MibelixHbciAdmin.sTABName into the name field afterwards. The dialog is moved off screen
        /// during the call and put back afterwards.
        /// </summary>
        private void cmdAbruf_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MibelixHbciAdmin.bTABName = true;
                double l = Left;
                Left = -10000;
                Global.frmConn.DoShow();
                Left = l;
                txtBez.Text = MibelixHbciAdmin.sTABName;
                // The log is written to the database in every case; it is cleared only when
                // Global.Result reports success.
                Log.HbciLogAdd();
                clsDb.WriteLogToDb();
                if (Global.Result)
                {
                    Log.Clear();
                }
                else
                {
                    if (MessageBox.Show("Möchten Sie das Sende-Protokoll anzeigen und den Vorgang abbrechen?", 
                        "Fehler aufgetreten", MessageBoxButton.YesNo ) == MessageBoxResult.Yes)
                    {
                        // Closing here leaves Result false, so the caller sees the selection as
                        // cancelled.
                        Close();
                    }
                }


            }
            catch (Exception ex)
            {
                Log.Add("frmTANVerf_cmdAbruf: " + ex.ToString());
                MessageBox.Show(ex.Message, "TAN-Bezeichnung abrufen");
            }
        }
    }
}
