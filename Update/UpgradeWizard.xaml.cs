/*
 * Window that hosts the three upgrade pages inside the wiz control. The constructor sets the log
 * path, creates the pages, adds them in display order and then initialises each one. The download
 * page gets this window so it can set UpgradeStarted and close it. On every close path, CloseAll
 * releases the pages, and MibelixUpgrade.StartWizard reads UpgradeStarted afterwards.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Update
{
  public partial class UpgradeWizard : Window
  {
    MibelixUpgrade          mUpgrade;
    UpgradeStart        tabStart;
    UpgradeDaten        tabDaten;
    UpgradeDownload     tabDownload;
    
    /// <summary>
    /// Static, so it is built once from ServerUrl for all instances.
    /// </summary>
    private static readonly string UPG_IMAGE_BACK = MibelixUpdate.ServerUrl + "images/UpgradeAssistentBack.png";

    public bool UpgradeStarted = false;

    public UpgradeWizard(MibelixUpgrade upg)
    {
      try
      {
        // Subscribed first so that later UI-thread exceptions are shown in a message box instead
        // of ending the program.
        Dispatcher.UnhandledException   += OnDispatcherUnhandledException;
        mUpgrade                        = upg;

        InitializeComponent();
        Log.PathLog   = Option.MibelixOption.GetSetting(Option.MibelixOption.mibelixSettings.IOPath);
        // With an empty IOPath the log path stays empty, and StartLog is still called.
        if (String.IsNullOrEmpty(Log.PathLog))
        {
          MessageBox.Show("Pfad für Update-Log ungültig");
        }
        else
        {
          // The file name is appended without a separator.
          Log.PathLog   += "Update.log";
        }
        Log.StartLog("Update gestartet");

        tabStart            = new UpgradeStart();
        tabDaten            = new UpgradeDaten();
        tabDownload         = new UpgradeDownload();

        wiz.BackImage = new Uri(UPG_IMAGE_BACK);

        Log.Add("AddPages");
        wiz.AddPage("Willkommen",   tabStart,   "");
        wiz.AddPage("Details",      tabDaten,   "");
        wiz.AddPage("Download",     tabDownload,"");

        // Init runs after AddPage; the start page gets the wiz control, and the download page gets
        // this window.
        tabStart.Init(wiz, mUpgrade);
        tabDaten.Init (mUpgrade);
        tabDownload.Init(this, mUpgrade);
        Log.Add("MainWindow loaded");
      }

      catch(Exception _ex)
      {
        MessageBox.Show(_ex.ToString(),"MibelixUpdate_MainWindow");
      }
    }

    private void wiz_BtnCloseClicked(object sender, EventArgs e)
    {
      // Close raises Window_Closing, so CloseAll runs a second time on this path.
      CloseAll();
      Close();
    }

    private void wiz_BtnForwardClicked(object sender, EventArgs e)
    {
      
    }

    private void CloseAll()
    {
      Log.Add("CloseAll");
      mUpgrade              = null;

      wiz.CloseAllPages();
      tabStart              = null;
      tabDaten              = null;
      tabDownload           = null;
    }

    private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
    {
      CloseAll();
    }
    private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
      string msg    = "Ein Fehler ist aufgetreten:\n" + e.Exception.ToString();
      MessageBox.Show(msg, "Fehler beim Update", MessageBoxButton.OK, MessageBoxImage.Error);
      // Marking the exception handled keeps the update window and the application running.
      e.Handled = true;
    }


  }
}
