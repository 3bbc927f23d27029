using System;
using System.Windows;

namespace Mibelix.Syleno.Comm
{
    public class clsCommError
    {
        /// <summary>
        /// 0 ohne Fehler; 999: die Lizenzdaten ließen sich nicht lesen.
        /// </summary>
        public int Code;
        public string Text = "";
    }

    /// <summary>
    /// Verbindung des Programms zum Hersteller: Lizenzdaten (LicFile), Freischaltung und
    /// Lizenzprüfung beim Lizenzserver.
    /// </summary>
    public class MibelixComm
    {
        public LicFile mLicFile;
        public clsCommError Error = new clsCommError();
        private UserDaten mOhneVersion;
        private object mOwner;
        private bool mbCancel;

        public MibelixComm()
        {
            try
            {
                mLicFile = new LicFile();
            }
            catch (Exception ex)
            {
                Error.Code = 999;
                Error.Text = ex.Message;
                // Lizenzdaten nicht lesbar (z.B. beschädigte Lizenzdatei): keine Version, kein neuer Test
                mOhneVersion = new UserDaten { State = mibelixCommState.csNone };
            }
        }

        public UserDaten User { get { return mLicFile == null ? mOhneVersion : mLicFile.User; } }

        public string LicenseFile { get { return mLicFile == null ? "" : mLicFile.FileName; } }

        public string StatusText
        {
            get
            {
                if (User == null) return "";
                if (User.State == mibelixCommState.TestStarted)
                    return User.AktiveVersion == mibelixCommState.csNone ? "Test abgelaufen" : "Test der " + User.VersionName(User.AktiveVersion);
                return User.VersionName(User.State);
            }
        }

        public Window Owner
        {
            get { return mOwner as Window; }
            set { mOwner = value; }
        }

        /// <summary>
        /// Bricht eine laufende Verbindung zum Lizenzserver ab.
        /// </summary>
        public void CancelSend()
        {
            mbCancel = true;
        }

        public bool Cancelled { get { return mbCancel; } }

        /// <summary>
        /// Übernimmt die Daten des Lizenznehmers aus einer alten Lizenz (Zeilen Schlüssel=Wert) in
        /// eine neue Lizenzdatei. Eine alte Freischaltung wird nicht übernommen: sie muss neu
        /// erfolgen.
        /// </summary>
        public void ConvertFile(string sDaten, string sNewFile)
        {
            LicFile neu = new LicFile(sNewFile);
            UserDaten user = neu.User;
            foreach (string zeile in (sDaten ?? "").Split('\n'))
            {
                int i = zeile.IndexOf('=');
                if (i <= 0) continue;
                string wert = zeile.Substring(i + 1).Trim();
                switch (zeile.Substring(0, i).Trim())
                {
                    case "Anrede": user.Anrede = wert; break;
                    case "Vorname": user.Vorname = wert; break;
                    case "Nachname": user.Nachname = wert; break;
                    case "EMail": user.EMail = wert; break;
                    case "Strasse": user.Strasse = wert; break;
                    case "PLZ": user.PLZ = wert; break;
                    case "Ort": user.Ort = wert; break;
                    case "BLZ": user.BLZ = wert; break;
                }
            }
            neu.SaveUser(true, false);
        }
    }
}
