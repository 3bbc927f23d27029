/*
 * Progress window for a send run: worker code reports text, progress values and status through
 * methods that queue the change on the window's dispatcher, so they can be called from another
 * thread. When the window loads, ContinueSend runs after a one-shot 100 ms timer if the callback
 * constructor was used, otherwise at once, and it calls Callback if set or else a routine chosen
 * by SendModus. AppendText remembers where the last line starts so SetTextLastRow can replace that
 * line in place. Cancel first asks a running send to stop and closes the window on a second click.
 * DoHide and DoShow move the window off screen and back, and the TAN window is created and shown
 * synchronously on the window's thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Threading;
using Mibelix.Syleno;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Comm;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Send
{
    /// <summary>
    /// Interaktionslogik für frmConnection.xaml
    /// </summary>
    public partial class ConnWin : Window
    {
        /// <summary>
        /// Chooses the routine ContinueSend starts when no Callback is set; HbciAdmin also makes
        /// Finished close the window.
        /// </summary>
        internal Global.eSendModus SendModus;
        /// <summary>
        /// When true and none of the log hints applies, Window_Loaded shows the chkShowAbruf
        /// checkbox.
        /// </summary>
        public bool NurAbruf;
        /// <summary>
        /// One-shot timer; it ticks on the UI thread, and Timer_Tick stops and drops it.
        /// </summary>
        private System.Windows.Forms.Timer timer = null;

        /// <summary>
        /// Left position saved by DoHide; -1 until then, so DoShow leaves a never-hidden window
        /// where it is.
        /// </summary>
        private double oldLeft = -1;

        /// <summary>
        /// Set by the first cancel click while Global.Hb exists, so a second click closes the
        /// window.
        /// </summary>
        private bool mCancelClicked = false;
        /// <summary>
        /// Text length before the last line AppendText wrote, used by SetTextLastRow to cut that
        /// line off.
        /// </summary>
        private int LastRowStartPos = 0;
        /// <summary>
        /// True only through the callback constructor; delays ContinueSend until the timer fires.
        /// </summary>
        private bool ToStart = false;
        /// <summary>
        /// erzeugt im Senden den Fortschrittsbalken
        /// </summary>
        public ConnWin()
        {
            InitializeComponent();
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = new Uri(MibelixOption.GetSetting(MibelixOption.mibelixSettings.BackgroundForm));
            bi.EndInit();
            imgBack.Source = bi;
            imgBack.Stretch = System.Windows.Media.Stretch.Fill;
        }

        /// <summary>
        /// erzeugt im Senden den Fortschrittsbalken
        /// </summary>
        public ConnWin(SendeFensterCallback callback)
        {
            Callback = callback;
            ToStart = true;
            InitializeComponent();
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            bi.UriSource = new Uri(MibelixOption.GetSetting(MibelixOption.mibelixSettings.BackgroundForm));
            bi.EndInit();
            imgBack.Source = bi;
            imgBack.Stretch = System.Windows.Media.Stretch.Fill;
        }

        public void AppendText(string Text)
        {
            // Queued on the window's dispatcher, so it can be called from a worker thread and
            // returns before the text appears.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Recorded before appending, for example text of length 40 gives 40, so
                // SetTextLastRow removes exactly the line added here.
                LastRowStartPos = txtOut.Text.Length;
                txtOut.AppendText(Text + "\n");
                txtOut.ScrollToEnd();
            }));
        }
        public void Refresh()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Refresh itself returns at once; on the UI thread the Render-priority Invoke of
                // an empty delegate lets queued work of higher priority run first.
                txtOut.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
            }));
        }


        public void SetTextLastRow(string Text)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // With a start position of 10 or less the text is kept and the line is only
                // appended; for example a position of 25 trims to 25 characters before appending.
                // The position is not updated here, so repeated calls keep replacing the same
                // line.
                if (LastRowStartPos > 10)
                {
                    txtOut.Text = txtOut.Text.Substring(0, LastRowStartPos);
                }
                txtOut.AppendText(Text + "\n");
                txtOut.ScrollToEnd();
            }));
            // This blocking Invoke at Render priority waits until the dispatcher reaches it, so
            // the Normal-priority update queued above has been applied when the method returns.
            txtOut.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }

        private static Action EmptyDelegate = delegate { };
        /// <summary>
        /// Setzt die Aktiontexte im Send-Fortschrittsdialog.
        /// </summary>
        /// <param name="Text"></param>
        public void SetAktionText(string Text)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                tbAktion.Text = Text;
            }));
        }

        /// <summary>
        /// Setzt die Fortschrittsbalken im Send-Fortschrittsdialog.
        /// </summary>
        /// <param name="progressAktuell"></param>
        /// <param name="progressGesamt"></param>
        public void SetProgress(int progressAktuell, int progressGesamt)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                progress.Value = progressAktuell;
                prgGesamt.Value = progressGesamt;
            }));
        }

        /// <summary>
        /// Setzt die Statustexte im Send-Fortschrittsdialog.
        /// </summary>
        /// <param name="Text"></param>
        public void SetStatusText(string Text)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                tbStatus.Text = Text;
            }));
        }
        public void DoClose()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Close();
            }));


        }
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            string s = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
            MessageBox.Show(s, "Send.frmConnection", MessageBoxButton.OK, MessageBoxImage.Error);
            // Marking the exception handled keeps it from propagating further after the message is
            // shown.
            e.Handled = true;
        }
        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            // Avoid infinitive Loop and thread End !
            Log.Add("Abbrechen wurde geklickt");
            // The abort flag is set on every click, before a branch is chosen.
            Global.AbortSend = true;
            // Order matters: an open Comm connection and a running first init take precedence, and
            // only then is Global.Hb considered.
            if (clsFreischalt.CommConnect)
            {
                Global.Comm.CancelSend();
            }
            else if (clsFirstInit.IsInit)
            {
                Hbci.PublicEvents.CancelDialog();
            }
            else if (Global.Hb == null || mCancelClicked)
            {
                // With no Hb, or on a repeated click, the dialog is cancelled and this window
                // closes at once.
                Hbci.PublicEvents.CancelDialog();
                this.Close();
            }
            else
            {
                // A first click during an Hb send only asks it to cancel and keeps the window open
                // for its further messages.
                AppendText("Sende-Vorgang wird abgebrochen - bitte warten");
                Global.Hb.CancelSend();
                mCancelClicked = true;
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Reset on each load so a new run starts with a fresh cancel sequence.
            mCancelClicked = false;
            // The else-if chain shows at most one hint checkbox, the first whose condition holds;
            // unchecking it turns that option off through the Unchecked handlers below.
            if (!string.IsNullOrEmpty(MibelixOption.Setting.PathLogfile))
            {
                // Zeige Logeintrag
                rowHinweis.Height = new GridLength(30);
                chkLogfile.IsChecked = true;
                chkLogfile.Visibility = Visibility.Visible;
                tbLogfile.Text = tbLogfile.Text + Environment.NewLine + MibelixOption.Setting.PathLogfile;
            }
            else if (MibelixOption.SettAllUser.Setting.ChipcardLog)
            {
                // Zeige CheckBox
                rowHinweis.Height = new GridLength(30);
                chkChipLog.IsChecked = true;
                chkChipLog.Visibility = Visibility.Visible;
            }
            else if (MibelixOption.Flag.ParserLog)
            {
                // Zeige CheckBox
                rowHinweis.Height = new GridLength(30);
                chkParserLog.IsChecked = true;
                chkParserLog.Visibility = Visibility.Visible;
            }
            else if (NurAbruf)
            {
                rowHinweis.Height = new GridLength(30);
                chkShowAbruf.IsChecked = true;
                chkShowAbruf.Visibility = Visibility.Visible;
            }
            // Sicherstellen, dass der Dialog angezeigt wird, bev es weitergeht !!
            // Timer 100 ms 
            if (ToStart)
            {
                this.timer = new System.Windows.Forms.Timer();
                this.timer.Tick += Timer_Tick;
                this.timer.Interval = 100;
                this.timer.Start();
            }
            else
            {
                ContinueSend();
            }

        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Stopped on the first tick, so ContinueSend runs only once per load.
            this.timer.Stop();
            this.timer = null;
            ContinueSend();
        }

        public void AddSendeMeldungenToLog()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                Log.Add(Environment.NewLine + "_________________Sendemeldungen___________________" + Environment.NewLine + Environment.NewLine);
                Log.Add(txtOut.Text);
            }));
        }

        public void Finished()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                // AppendText queues a further dispatcher call, so this line is added after the
                // rest of this block has run.
                AppendText("Connection.Finished");
                progress.Value = 100; Global.SetProgress(100);
                cmdCancel.Content = "Ok";
                Activate();

                // Only HbciAdmin closes automatically; other modes leave the window open with the
                // button now reading Ok.
                if (SendModus == Global.eSendModus.HbciAdmin)
                {
                    Close();
                }




            }));
        }

        public delegate void SendeFensterCallback();

        public SendeFensterCallback Callback = null;

        private void ContinueSend()
        {
            // A set Callback takes precedence over SendModus; with no callback and an unlisted
            // mode, only the log line is written.
            if (Callback != null)
            {
                Callback();
            }
            else if (SendModus == Global.eSendModus.Freischalt)
            {
                clsFreischalt.ContinueSendFreischalt();
            }
            else if (SendModus == Global.eSendModus.FirstInit)
            {
                clsFirstInit.ContinueFirstInit();
            }
            else if (SendModus == Global.eSendModus.HbciAdmin)
            {
                MibelixHbciAdmin.DoHbciAdmin();
            }
            Log.Add("ContinueSend Finished");
        }

        public void DoHide()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // A negative Left is saved as 0; for example Left 300 is saved, the window
                    // moves to -10000 out of view, and DoShow puts it back at 300.
                    if (Left >= 0) oldLeft = Left; else oldLeft = 0;
                    Left = -10000;
                }));
        }
        public void DoShow()
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Activate();
                    if (oldLeft >= 0) Left = oldLeft;
                }));
        }

        private void chkChipLog_Unchecked(object sender, RoutedEventArgs e)
        {
            MibelixOption.SettAllUser.Setting.ChipcardLog = false;
        }

        private void chkLogfile_Unchecked(object sender, RoutedEventArgs e)
        {
            MibelixOption.Setting.PathLogfile = "";
        }

        private void chkShowAbruf_Unchecked(object sender, RoutedEventArgs e)
        {
            MibelixOption.Flag.OnlShowConnWin = false;
        }

        public frmTAN TANFenster = null;

        private void ChkParserLog_Unchecked(object sender, RoutedEventArgs e)
        {
            MibelixOption.Flag.ParserLog = false;
        }

        public frmTAN CreateTanWindow(bool neuerKernel)
        {
            // TAN-Dialog muss im GUI-Thread erzeugt werden
            frmTAN frm = null;
            // Invoke blocks until the lambda has run on the window's thread, so frm is already
            // assigned when it is checked below.
            this.Dispatcher.Invoke(new Action(() =>
            {
                frm = new frmTAN(neuerKernel);
            }));

            if (frm == null)
            {
                frm = new frmTAN(neuerKernel);
            }
            return frm;
        }

        public void ShowTanWindow(frmTAN frm)
        {
            // Invoke waits for ShowDialog to return, so the calling thread stays blocked until the
            // TAN window closes.
            this.Dispatcher.Invoke(new Action(() =>
            {
                frm.ShowDialog();
            }));
        }



        /// <summary>
        /// Message pump. This should respond immediately.
        /// </summary>
        private void DoEvents()
        {
            try
            {
                if (System.Windows.Application.Current != null)
                {
                    // An empty delegate at Background priority runs only after queued work of
                    // higher priority, so the call returns once those items are processed; any
                    // exception is ignored.
                    System.Windows.Application.Current.Dispatcher.Invoke(
                       DispatcherPriority.Background,
                        new ThreadStart(delegate { }));
                }
            }
            catch
            {
            }
        }

    }
}
