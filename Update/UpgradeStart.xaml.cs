/*
 * First wizard page: it announces the new version, shows the info text and lets the user pick the
 * reminder interval. Init fills the texts and maps the stored ShowUpgrade value to a combo index.
 * A later selection change maps the index back and saves the setting immediately.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Update
{
  public partial class UpgradeStart : MibelixWizardPage
  {
    MibelixUpgrade        mUpgrade;
    MibelixWizard         mWiz;

    private bool          mbLoaded        = false;

    public UpgradeStart()
    {
      InitializeComponent();
    }

    public new System.Windows.Controls.Grid GetGrid()
    {
      return grd;
    }

    public override bool Plausi()
    {
      return true;
    }
    public override bool OnLoad()
    {
      return true;
    }
    public void Init(MibelixWizard wiz, MibelixUpgrade upd)
    {
      tbTitel.Text        = "Die neue Version " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.AppName) + " " + upd.NewVersion + " ist verfügbar!";
      // A backslash in the INI text stands for a line break.
      tbInfoTitel.Text    = upd.InfoTitel.Replace("\\","\n");
      tbInfo.Text         = upd.Info.Replace("\\","\n");

      int iCheck          = MibelixOption.SettAllUser.Setting.ShowUpgrade;
      Log.Add("Invervall = " + iCheck.ToString());
      // Values outside 2..6 fall back to 2. The index is iCheck/2-1, so 2→0, 4→1 and 6→2; the odd
      // values 3 and 5 map to 0 and 1.
      if (iCheck < 2 || iCheck > 6) { iCheck   = 2; }
      cboShow.SelectedIndex         = (iCheck/2)-1;
      mbLoaded                      = true;
    }

    void MibelixWizardPage_Closing(object sender, CancelEventArgs e)
    {
      mUpgrade    = null;
    }

    private void cboUpdate_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Without this guard, the SelectedIndex assignment in Init would raise this handler and
      // write the setting back before the user chose anything.
      if (mbLoaded)
      {
        // Inverse mapping: index 0→2, 1→4, 2→6.
        int i                     = (cboShow.SelectedIndex+1)*2;
        MibelixOption.SettAllUser.Setting.ShowUpgrade  = i;
        MibelixOption.Serializer.Write();
      }
    }

  }
}
