/*
 * Final wizard page, which downloads the installer and runs it. OnLoad creates the socket,
 * subscribes its events and starts the download to UpdatePath plus FileName. Progress and text
 * events update the bar and the log box. On completion, a file that passes the signature check is
 * launched, and the wizard is then closed. The cancel button sets a flag that makes a later
 * completion do nothing.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Wizard;
using Mibelix.Syleno.Sockets;

namespace Mibelix.Syleno.Update
{
  public partial class UpgradeDownload : MibelixWizardPage
  {
    MibelixUpgrade        mUpgrade;
    MibelixSocket         mSock;
    UpgradeWizard     mWiz;

    /// <summary>
    /// Set only by the cancel button; mSock_Complete returns early while it is true.
    /// </summary>
    private bool          mCancel = false;

    public UpgradeDownload()
    {
      InitializeComponent();
    }
    public void Init(UpgradeWizard wiz, MibelixUpgrade upd)
    {
      mUpgrade    = upd;
      mWiz        = wiz;
    }

    private void mSock_OnInformation(string description)
    {
      AddText(description);
    }

    private void mSock_OnError(string description, string source)
    {
      AddText(description);
      MessageBox.Show("Fehler:\n" + description);
    }

    private void mSock_Progress(int percent)
    {
      prgBar.Value          = percent;
      lblPercent.Content    = percent.ToString() + " %"; 
    }

    private void mSock_Complete()
    {
      // After a cancel, a completion runs no check, starts no installer and leaves the wizard
      // open.
      if (mCancel) return;

      AddText("Download erfolgreich beendet");
      prgBar.Value          = 100;
      lblPercent.Content    = "100 %"; 

      // A file that fails the check is not run; the wizard still closes with UpgradeStarted left
      // false.
      if (clsCheckSignature.Check(mUpgrade.UpdatePath + mUpgrade.FileName) == true)
      {
        Log.Add("Starte Upgrade " + mUpgrade.FileName);
        try
        {
          // Through the shell, so an installer that asks for elevation can start.
          Process.Start(new ProcessStartInfo(mUpgrade.UpdatePath + mUpgrade.FileName) { UseShellExecute = true });
          // Set only once the installer started, before Close, so StartWizard returns true after
          // ShowDialog.
          mWiz.UpgradeStarted = true;
        }
        catch (Exception _ex)
        {
          // E.g. the elevation was refused: the program keeps running.
          Log.Add("Upgrade nicht gestartet: " + _ex.Message);
          MessageBox.Show("Fehler beim Start von\n" + mUpgrade.UpdatePath + mUpgrade.FileName + "\n" + _ex.Message, "Update");
        }
      }
      // Reached in every non-cancelled completion, whether the installer started or not.
      mWiz.Close();
    }

    public new System.Windows.Controls.Grid GetGrid()
    {
      return grd;
    }

    public override bool OnLoad()
    {
      mSock                 = new MibelixSocket();
      mSock.Complete        += mSock_Complete;
      mSock.Progress        += mSock_Progress;
      mSock.OnError         += mSock_OnError;
      mSock.OnInformation   += mSock_OnInformation;

      AddText("Download starten");
      AddText(mUpgrade.DownloadUrl);
      // The target path is the same one that mSock_Complete checks and launches.
      mSock.Download(mUpgrade.DownloadUrl, mUpgrade.UpdatePath + mUpgrade.FileName);
      AddText("Download gestartet");

      return true;
    }

    public override bool Plausi()
    {
      return true;
    }

    void MibelixWizardPage_Closing(object sender, CancelEventArgs e)
    {
      mUpgrade    = null;
    }

    private void AddText(string Text)
    {
      txtProgress.AppendText(Text + "\n");
    }
    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      mCancel     = true;
      AddText("Download abgebrochen");
      mSock.CancelDownload();
    }

  }
}
