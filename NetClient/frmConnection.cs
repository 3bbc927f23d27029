/*
 * A Do… method stores the mode and bank ID and shows this window modally. When it appears, an STA
 * background thread runs mNet.SendAsync. Log lines reach Anzeigen through Log.Anzeige and are
 * moved onto the UI thread before the labels, list and progress bar change. When the run ends,
 * Fertig runs on the UI thread: it reports the result, turns the button into "Schließen" and may
 * close the window. mLaeuft is shared between the cancel button and FormClosing.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Mibelix.Syleno.NetClient
{
    /// <summary>Ende eines Laufs im Verbindungsfenster: ob er gelungen ist.</summary>
    public delegate void SendFinishedEventHandler(bool Success);

    /// <summary>
    /// Das Verbindungsfenster von MibelixNet: zeigt Aktion, Status und Fortschritt eines Laufs
    /// (Senden, Synchronisieren, Bankschlüssel, Protokoll). Die Do…-Methoden zeigen es modal und
    /// lassen den Lauf (MibelixNet.SendAsync) in einem eigenen Thread laufen; danach wird
    /// "Abbrechen" zu "Schließen".
    /// </summary>
    public class frmConnection : Form
    {
        public delegate void DelProgress(string text, clsBanken banken);
        public delegate void DelAktion(string text);
        public delegate void DelStatus(string text);

        /// <summary>
        /// These relay each shown line to outside listeners after the window has updated itself.
        /// </summary>
        public event DelProgress Progress;
        public event DelAktion Aktion;
        public event DelStatus Status;
        /// <summary>Zum Ersetzen der letzten Zeile; 010 meldet jede Zeile neu (Progress).</summary>
        public event DelProgress ProgressLastRow;

        private readonly SendFinishedEventHandler mFinished;
        /// <summary>
        /// Every Do… method except DoSend replaces this instance; DoSend uses the constructor's.
        /// </summary>
        private MibelixNet mNet;
        /// <summary>
        /// May be null. Then the cancel button stays disabled and no percentage is computed.
        /// </summary>
        private readonly clsBanken mBanken;
        private readonly int mStatus;
        private string mModus = "";
        private int mBankID;
        /// <summary>
        /// When set, Fertig closes the window on its own.
        /// </summary>
        private bool mExit;
        /// <summary>
        /// True from Shown until Fertig. While true, a click on the button requests cancellation
        /// instead of closing, and user closing is held back.
        /// </summary>
        private bool mLaeuft;

        private readonly Label lblAktion = new Label { AutoSize = true, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold) };
        private readonly Label lblStatus = new Label { AutoSize = true };
        private readonly ProgressBar prgSend = new ProgressBar { Width = 460 };
        private readonly ListBox lstLog = new ListBox { Width = 460, Height = 220, HorizontalScrollbar = true };
        private readonly Button cmdCancel = new Button { Text = "Abbrechen", AutoSize = true };

        public frmConnection(SendFinishedEventHandler finished, MibelixNet net, clsBanken banken, int status)
        {
            mFinished = finished;
            mNet = net;
            mBanken = banken;
            mStatus = status;

            Text = "MIBELIX-SyleNo: Verbindung zur Bank";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(10);
            FlowLayoutPanel pnl = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
            pnl.Controls.AddRange(new Control[] { lblAktion, lblStatus, prgSend, lstLog, cmdCancel });
            Controls.Add(pnl);
            cmdCancel.Click += cmdCancel_Click;
            FormClosing += frmConnection_FormClosing;
            // Log.Anzeige is cleared on close so it no longer points at this window.
            FormClosed += (s, e) => Log.Anzeige = null;

            Log.Anzeige = Anzeigen;
        }

        /// <summary>Sendet die Aufträge der Banken des Konstruktors.</summary>
        public void DoSend()
        {
            Starte("send", 0, false);
        }

        /// <summary>Kunden- und Kontodaten des Zugangs (HKD).</summary>
        public void DoSync(MibelixNet net, int BankID)
        {
            mNet = net;
            Starte("sync", BankID, false);
        }

        /// <summary>Protokoll des Zugangs (PTK) im Zeitraum aus Global.</summary>
        public void DoProtokoll(MibelixNet net, int BankID)
        {
            mNet = net;
            Starte("protokoll", BankID, false);
        }

        /// <summary>Bankschlüssel (HPB); mit bExitEXE schließt das Fenster danach von selbst.</summary>
        public void DoSyncBankKeys(MibelixNet net, int BankID, bool bExitEXE)
        {
            mNet = net;
            Starte("bankkeys", BankID, bExitEXE);
        }

        /// <summary>Bankschlüssel und Kontodaten (HPB, HKD).</summary>
        public void DoBankKeysAndSync(MibelixNet net, int BankID)
        {
            mNet = net;
            Starte("keysync", BankID, false);
        }

        /// <summary>
        /// The Shown handler is attached before ShowDialog, so the run starts only once the window
        /// is visible. ShowDialog blocks the caller until the window closes.
        /// </summary>
        private void Starte(string modus, int BankID, bool bExit)
        {
            mModus = modus;
            mBankID = BankID;
            mExit = bExit;
            Shown += frmConnection_Shown;
            ShowDialog();
        }

        private void frmConnection_Shown(object sender, EventArgs e)
        {
            mLaeuft = true;
            // Cancelling sets mBanken.CancelSend, so the button is enabled only when there is a
            // clsBanken.
            cmdCancel.Enabled = mBanken != null;
            // Der Lauf zeigt selbst Dialoge (PIN, Meldungen): er bekommt einen STA-Thread.
            Thread t = new Thread(() =>
            {
                bool ok = false;
                try
                {
                    ok = mNet.SendAsync(mModus, mBanken, mStatus, mBankID);
                }
                finally
                {
                    // Because of finally, Fertig is posted to the UI thread even if SendAsync
                    // throws; ok then stays false.
                    BeginInvoke(new Action(() => Fertig(ok)));
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            // As a background thread it does not keep the process alive.
            t.IsBackground = true;
            t.Start();
        }

        private void Fertig(bool ok)
        {
            mLaeuft = false;
            if (mBanken != null) mBanken.SendActive = false;
            Anzeigen(Log.eAnzeige.Status, ok ? "Fertig" : "Fertig, mit Fehlern");
            mFinished?.Invoke(ok);
            cmdCancel.Text = "Schließen";
            cmdCancel.Enabled = true;
            // mLaeuft is already false here, so FormClosing lets this Close through.
            if (mExit) Close();
        }

        /// <summary>Zeigt eine Zeile des Laufs; aus jedem Thread.</summary>
        private void Anzeigen(Log.eAnzeige art, string text)
        {
            if (IsDisposed) return;
            // Calls from the worker thread are posted with BeginInvoke, so the worker never waits
            // for the UI.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => Anzeigen(art, text)));
                return;
            }
            switch (art)
            {
                case Log.eAnzeige.Aktion:
                    lblAktion.Text = text;
                    Aktion?.Invoke(text);
                    break;
                case Log.eAnzeige.Status:
                    lblStatus.Text = text;
                    Status?.Invoke(text);
                    break;
                // Every kind other than Aktion and Status is a log line.
                default:
                    lstLog.Items.Add(text);
                    lstLog.TopIndex = lstLog.Items.Count - 1;
                    // The check on Requests avoids dividing by zero.
                    if (mBanken != null && mBanken.Requests > 0)
                    {
                        // For example, Progress 3 of 8 Requests gives 300 / 8 = 37 (integer
                        // division). Math.Min caps the value at 100 if Progress ever exceeds
                        // Requests.
                        prgSend.Value = Math.Min(100, 100 * mBanken.Progress / mBanken.Requests);
                    }
                    Progress?.Invoke(text, mBanken);
                    break;
            }
            // Repaints at once, so lines appear even while the UI thread is busy.
            Refresh();
        }

        private void cmdCancel_Click(object sender, EventArgs e)
        {
            if (mLaeuft)
            {
                // Nach dem Zugang, der gerade sendet, hört der Lauf auf.
                mBanken.CancelSend = true;
                Anzeigen(Log.eAnzeige.Status, "Wird nach dem laufenden Zugang abgebrochen …");
                // The button stays disabled until Fertig re-enables it as "Schließen".
                cmdCancel.Enabled = false;
            }
            else
            {
                Close();
            }
        }

        /// <summary>
        /// Only the reason UserClosing is held back; other reasons, such as a Windows shutdown,
        /// still close the window.
        /// </summary>
        private void frmConnection_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Solange der Lauf geht, bleibt das Fenster offen.
            e.Cancel = mLaeuft && e.CloseReason == CloseReason.UserClosing;
        }
    }
}
