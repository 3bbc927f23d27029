using System;
using Mibelix.Lizenzserver;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Comm
{
    /// <summary>
    /// Freischaltung beim Lizenzserver des Herstellers: online, oder mit einem Code, den der
    /// Kunde eingibt (Freischaltcode oder Offline-Code vom Support).
    /// </summary>
    public static class clsOnline
    {
        /// <summary>
        /// Schaltet die getestete Version frei. Erst wenn der Lizenzserver zustimmt, wird die
        /// Freischaltung gespeichert und gilt; sonst bleibt alles, wie es ist.
        /// </summary>
        public static bool StartOnline(MibelixComm comm, bool bZahlung, string sCode)
        {
            UserDaten user = comm.User;
            if (user == null) return false;
            mibelixCommState version = user.State == mibelixCommState.TestStarted ? user.TestVersion : user.AktiveVersion;
            string checkSum = LicFile.GetSysCheckSum(user.EMail);
            Antwort a = String.IsNullOrEmpty(sCode)
                ? Server.Freischalten(user.EMail, checkSum, (int)version, bZahlung)
                : Server.PruefeCode(sCode, checkSum, (int)version);
            if (comm.Cancelled || !a.Erfolg)
            {
                MibelixOption.Warnung("Die Freischaltung ist nicht möglich." + Environment.NewLine + a.Meldung, "Freischaltung");
                return false;
            }
            user.Version = version;
            user.Freischaltcode = String.IsNullOrEmpty(sCode) ? a.Code : sCode;
            comm.mLicFile.SaveUser(true, true);
            user.State = version;
            return true;
        }
    }
}
