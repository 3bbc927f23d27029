using System;
using System.Security.Principal;
using System.Windows;

using Mibelix;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Import;
using Mibelix.Syleno.Update;
using Mibelix.Syleno.Login;
using Mibelix.Syleno.Chipcard;
using Log = Mibelix.Syleno.Procs.Log;

namespace Mibelix.Syleno.Exe {
  /// <summary>
  /// Holds one shared MibelixUpdate and session flags that keep each wizard from reappearing within
  /// one run.
  /// </summary>
  static class clsUpdate {

    private static MibelixUpdate mUpdate;
    static private bool UpdateShow = true;
    static private bool UpgradeShow = true;

    public static bool UpgradeExists = false;
    public static string UpgradeVersion = "";
    public static int UpgradeTage = 0;

    /// <summary>
    /// Überprüft ob eine aktuellere Programmversion existiert die automatisch
    /// geladen werden kann und setzt ggf. den Updater in Gang.
    /// </summary>
    public static void StartCheckAutoUpdate() {
      mUpdate        = new MibelixUpdate();
      string blz     = "";
      if(Global.Comm != null) {
        blz = Global.Comm.User.BLZ;
      }
      mUpdate.AutoUpdate(blz);
    } // public static void StartCheckAutoUpdate()

    /// <summary>
    /// Zeigt ein Fenster an damit man manuell nach einem
    /// Update suchen kann.
    /// </summary>
    public static bool ShowUpdate() {

      if(mUpdate == null) mUpdate = new MibelixUpdate();
      string blz = "";
      if(Global.Comm != null) {
        blz = Global.Comm.User.BLZ;
      }

      if(mUpdate.StartWizard(blz)) {
        Global.MainWin.CloseByUpdate();
        return true;
      }
      return false;
    }

    /// <summary>
    /// Prüft, ob ein Programmupgrade existiert und startet den Wizard.
    /// </summary>
    public static bool ShowUpgrade() {
      if(mUpdate == null) mUpdate = new MibelixUpdate();
      if(mUpdate.Update.Upgrade.StartWizard()) {
        Global.MainWin.CloseByUpdate();
        return true;
      } else {
        return false;
      }
    }

    /// <summary>
    /// Relies on mUpdate having been created by StartCheckAutoUpdate, ShowUpdate or ShowUpgrade
    /// before it is called.
    /// </summary>
    public static bool UpdateCheck(bool Programmende) {

      // Unterscheidung: Programmende/Beim Programmstart
      // Das Fenster wird im Fall Programmende dann immer angezeigt
      // wenn Autoupdate verwendet wird
      Log.Add("AutoUpdateExists = " + mUpdate.AutoUpdateExists.ToString());
      string blz = "";
      if(Global.Comm != null) {
        blz = Global.Comm.User.BLZ;
      }

      bool ShowWin = false;
      // Only at program end, or when updates are not deferred to exit, may the wizard appear, and
      // then only while UpdateShow is still set.
      if(Programmende || !MibelixOption.SettAllUser.Flag.UpdateBeimBeenden) {
        ShowWin = UpdateShow;
      }
      if(ShowWin && mUpdate.AutoUpdateExists) {
        Log.Add("UpdateExists");
        // Cleared before the wizard so the prompt appears at most once per session; restored below
        // only for a cancelled startup check while updates are deferred to exit, so the exit check
        // can show it again.
        UpdateShow = false;
        Log.Add("ShowWizard für BLZ " + blz);
        if(mUpdate.StartWizard(blz)) {
          Log.Add("UpdateExists -> EXIT");
          // A started installation must replace the running program, so the application shuts down
          // and true tells the caller to stop.
          Application.Current.Shutdown();
          return true;
        } else {
          if(!Programmende && MibelixOption.SettAllUser.Flag.UpdateBeimBeenden) {
            UpdateShow = true;
          }
        }
      }

      // The upgrade check runs even when the update wizard was shown and cancelled.
      bool bl = CheckUpgrade(blz);

      return bl;

    } // public static bool UpdateCheck()

    public static bool UpdateExists {
      get {
        if(mUpdate != null) return mUpdate.UpdateExists;
        return false;
      }
    }

    public static string Version {
      get {
        return mUpdate.Update.Version;
      }
    }

    public static string UpgradeText {
      get {
        return "Neue Version " + UpgradeVersion + " verfügbar";
      }
    }

    private static bool CheckUpgrade(string blz) {

      UpgradeExists = mUpdate.UpgradeExists;

      if(UpgradeExists) {
        UpgradeVersion = mUpdate.Update.NewVersion;
      }
      if(UpgradeShow && UpgradeExists) {
        Log.Add("UpgradeExists: " + mUpdate.Update.NewVersion);
        UpgradeShow     = false;
        Log.Add("ShowWizard für BLZ " + blz);

        // Wie viele Tage alt ist das Upgrade?
        // Zuerst prüfen, ob das Datum im Upgrade verfügbar ist.
        // Nur dann soll der Hinweis eingeblendet werden
        if(mUpdate.Update.Upgrade.Datum != null && mUpdate.Update.Upgrade.Datum.Length == 8) {
          DateTime dat = MibelixProcs.ConvHbci2Date(mUpdate.Update.Upgrade.Datum);
          // A date of today or later, or one that did not convert, leaves UpgradeTage unchanged.
          if(dat > DateTime.MinValue && dat < DateTime.Today) {
            int tage = (DateTime.Today - dat).Days;
            Log.Add("Tage = " + tage.ToString());
            // Ages of 5000 days or more are treated as implausible and ignored.
            if(tage > 0 && tage < 5000) {
              UpgradeTage = tage;
            }
          }
        }

        bool UpgradeView = true;
        string lastView = MibelixOption.SettAllUser.Setting.UpgradeLastShow;
        // Without a valid stored date the notice is always shown.
        if(!string.IsNullOrEmpty(lastView) && lastView.Length == 8) {
          DateTime lv = MibelixProcs.ConvHbci2Date(lastView);

          int showUpgrade = MibelixOption.SettAllUser.Setting.ShowUpgrade;
          // A ShowUpgrade of 0 suppresses the notice once it has been shown before.
          if(showUpgrade == 0) {
            UpgradeView = false;
          } else {
            // Values outside 2..20 weeks fall back to 2, e.g. last shown on day 0 gives a new
            // notice from day 14 on.
            if(showUpgrade < 2 || showUpgrade > 20) {
              showUpgrade = 2;
            }
            if(lv.AddDays(showUpgrade*7) > DateTime.Today) {
              UpgradeView = false;
            }
          }
        }

        if(UpgradeView) {
          // The date is stored before the wizard runs, so cancelling still starts a new waiting
          // period.
          MibelixOption.SettAllUser.Setting.UpgradeLastShow = MibelixProcs.TodayHbci();
          if(mUpdate.Update.Upgrade.StartWizard()) {
            Log.Add("UpdateExists -> EXIT");
            Application.Current.Shutdown();
            return true;
          }
        }
      }
      return false;
    }

  } // class clsUpdate

} // namespace Mibelix.Syleno.Exe
