/*
 * Reads one upgrade offer from the "Upgrade" section of an INI file and decides whether it applies
 * to the code passed as commBlz. ReadIni fills the public fields and the Changes list, and returns
 * false when that code is excluded or outside the VonBlz–BisBlz range. The properties then pick
 * the standard or the USB variant of the file name and URL, and they build the local download
 * folder. StartWizard shows the wizard modally and reports whether the installer was launched.
 */
using System;
using System.Collections.Generic;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Update
{
  public class MibelixUpgrade
  {
    /// <summary>
    /// Caches UpdatePath after its first computation; the getter fills it.
    /// </summary>
    private string mUpdatePath      { get; set; }

    public string Datum             = ""; 
    public string Exclude           = "";
    public string VonBlz            = "";
    public string BisBlz            = "";
    public string NewVersion        = "";
    public string Info              = "";
    public string InfoUrl           = "";
    public string InfoTitel         = "";
    public string File              = ""; 
    public string File_USB          = "";
    public string Url               = "";
    public string Url_USB           = "";

    public List<string> Changes     = new List<string>();
    
    /// <summary>
    /// Every field is overwritten before the checks run, so the fields hold the new values even
    /// when the result is false. Changes is refilled only when the result is true.
    /// </summary>
    public bool ReadIni(string iniFile, string commBlz)
    {
      string  sect        = "Upgrade";

      Datum               = clsINIFile.ReadIniValue(iniFile, sect, "Date");
      Exclude             = clsINIFile.ReadIniValue(iniFile, sect, "Exclude");
      VonBlz              = clsINIFile.ReadIniValue(iniFile, sect, "VonBlz");
      BisBlz              = clsINIFile.ReadIniValue(iniFile, sect, "BisBlz");
      NewVersion          = clsINIFile.ReadIniValue(iniFile, sect, "NewVersion");
      InfoTitel           = clsINIFile.ReadIniValue(iniFile, sect, "InfoTitel");
      Info                = clsINIFile.ReadIniValue(iniFile, sect, "Info");
      InfoUrl             = clsINIFile.ReadIniValue(iniFile, sect, "InfoURL");

      File                = clsINIFile.ReadIniValue(iniFile, sect, "File");
      File_USB            = clsINIFile.ReadIniValue(iniFile, sect, "File_USB");
      Url                 = clsINIFile.ReadIniValue(iniFile, sect, "URL");
      Url_USB             = clsINIFile.ReadIniValue(iniFile, sect, "URL_USB");

      // The checks run only for an eight-character commBlz; any other value, including null, skips
      // them and always passes.
      if(!string.IsNullOrEmpty(commBlz) && commBlz.Length == 8)
      {
        if (!string.IsNullOrEmpty(Exclude) && Exclude.Length > 7)
        {
          // This is a substring test over the whole Exclude string. For example, Exclude
          // "12345678,87654321" with commBlz "87654321" returns false.
          if(Exclude.Contains(commBlz)) // Blz ausgeschlossen ?
          {
            return false;
          }
        }    

        if (!string.IsNullOrEmpty(VonBlz) && VonBlz.Length == 8)
        {
          // For digit strings of equal length this acts as a numeric lower bound. For example,
          // "20000000" against VonBlz "30000000" compares below 0 and is rejected.
          if (String.Compare(commBlz, VonBlz) < 0) // Vergeleich für gültigkeitsbereich
          {
            return false;
          }
        }
      
        if (!string.IsNullOrEmpty(BisBlz) && BisBlz.Length == 8)
        {
          if (String.Compare(commBlz, BisBlz) > 0) // Vergeleich für gültigkeitsbereich
          {
            return false;
          }
        }
      }

      Changes.Clear();

      // Changes2 is appended with no separator, so "A\B" plus "\C" splits into A, B and C.
      string chg1   = clsINIFile.ReadIniValue(iniFile, sect, "Changes");
      string chg2   = clsINIFile.ReadIniValue(iniFile, sect, "Changes2");

      if (!string.IsNullOrEmpty(chg2))
      {
        chg1        += chg2;
      }
      // Split returns at least one element, so an empty value yields a single empty entry.
      string[] arrChg = chg1.Split('\\');
      if(arrChg.Length > 0)
      {
        for(int i = 0; i < arrChg.Length; i++)
        {
          Changes.Add(arrChg[i]);
        }
      }
      return true;
    }

    /// <summary>
    /// ShowDialog blocks until the wizard closes; only the download page sets UpgradeStarted.
    /// </summary>
    public bool StartWizard()
    {
      UpgradeWizard wiz = new UpgradeWizard(this) {};
      wiz.ShowDialog();
      return wiz.UpgradeStarted;
    }

    public string FileName
    {
      get
      {
        if (MibelixOption.IsUSBVersion) { return File_USB; }
        return File;
      }
    }
    public string DownloadUrl
    {
      get
      {
        // The INI values hold host and path only; the scheme is prefixed here.
        if (MibelixOption.IsUSBVersion) { return "https://" + Url_USB; }
        return "https://" + Url;
      }
    }

    public string UpdatePath
    {
      get
      {
        if (string.IsNullOrEmpty(mUpdatePath))
        {
          // The folder is joined by plain concatenation and computed only once per instance.
          mUpdatePath = MibelixOption.GetSetting(MibelixOption.mibelixSettings.AppPath) + "Update\\";
        }
        return mUpdatePath;
      }
    }

  }
}
