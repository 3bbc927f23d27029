/*
 * Second wizard page: it shows the new version, lists the change entries from the MibelixUpgrade
 * and offers a link to further information. Init must provide the upgrade object before OnLoad
 * reads it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Update
{
  public partial class UpgradeDaten : MibelixWizardPage
  {
    MibelixUpgrade        mUpgrade;

    public UpgradeDaten()
    {
      InitializeComponent();
    }
    public void Init(MibelixUpgrade upd)
    {
      mUpgrade              = upd;
    }

    public new System.Windows.Controls.Grid GetGrid()
    {
      return grd;
    }

    public override bool OnLoad()
    {
      try
      {
        tbTitel.Text      = "Einige der vielen Neuerungen von " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.AppName) + " " + mUpgrade.NewVersion + ":";

        lstChanges.Items.Clear();
        foreach (string s in mUpgrade.Changes)
        {
          lstChanges.Items.Add(s);
        }
        // An InfoUrl that cannot form a Uri throws here; the catch below reports it, and OnLoad
        // returns false.
        lnkInfos.NavigateUri  = new Uri(@"https:\\" + mUpgrade.InfoUrl);
        return true;
      }

      catch(Exception _ex)
      {
        MessageBox.Show(_ex.ToString(), "Update.Daten.OnLoad");
        return false;
      }
    }

    public override bool Plausi()
    {
      return true;
    }

    void MibelixWizardPage_Closing(object sender, CancelEventArgs e)
    {
      mUpgrade    = null;
    }

    void lnkInfos_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
      // UseShellExecute hands the link to the system's default handler. Handled stops the
      // hyperlink from navigating on its own.
      Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
      e.Handled = true;
    }
    

  }
}
