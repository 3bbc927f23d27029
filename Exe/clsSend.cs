using System.Collections.Generic;
using System.Windows;
using Mibelix.Syleno.Comm;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Log = Mibelix.Syleno.Procs.Log;
using Mibelix.Syleno.Send;

namespace Mibelix.Syleno.Exe
{
    /// <summary>
    /// Senden aus dem Hauptprogramm über die Datenbank des angemeldeten Benutzers
    /// (Comm.Database.Db, bei der Anmeldung gesetzt): die offenen Aufträge (Senden, beim Beenden),
    /// der automatische Abruf beim Start, die Abrufe aus der Kontenliste und die Verwaltung des Zugangs.
    /// </summary>
    public static class clsSend
    {
        /// <summary>Sendet die offenen Aufträge (mit Rückfrage).</summary>
        public static bool HbDoSend()
        {
            return HbDoSend(false, false, true);
        }

        /// <summary>
        /// Sendet die zum Senden markierten Aufträge, mit NurNeue die des automatischen Abrufs;
        /// bDelete löscht sie danach, bAskIfSend fragt vor dem Senden von Zahlungen. true, wenn
        /// alles gesendet wurde.
        /// </summary>
        public static bool HbDoSend(bool NurNeue, bool bDelete, bool bAskIfSend)
        {
            if (!Database.Login())
            {
                Log.Add("HbDoSend: keine Datenbank angemeldet");
                return false;
            }
            Connection db = Database.Db;
            MibelixSend send = new MibelixSend();
            send.IsSqlServer = db.DBType == eDBType.SQL_Server;
            send.Is4Augen = User.Is4AugenPrinzip;
            bool ok = send.Send(db, new MibelixKonten(db), Comm.Global.Lizenz, Application.Current == null ? null : Application.Current.MainWindow,
                NurNeue, out bool bSent, out bool bNurAbruf, bDelete, bAskIfSend, User.UserId, User.SaveSend, User.UserName);
            Log.Add("HbDoSend: Ergebnis " + ok + ", gesendet " + bSent + ", nur Abruf " + bNurAbruf);
            // Antworten, Auftragsstatus und Sendeprotokoll stehen in der Datenbank: beim Beenden sichern.
            User.DataChanged = true;
            return ok;
        }

        /// <summary>
        /// Der automatische Abruf beim Start: Saldo und Umsätze der Konten, deren Abruf das vorsieht
        /// (Konten.Abruf Bit 2 Saldo, Bit 1 Umsätze).
        /// </summary>
        public static void AutoAbruf()
        {
            if (!Database.Login()) return;
            if (Abrufe.LegeAn(Database.Db, 0, true, false) > 0) HbDoSend(true, true, false);
        }

        /// <summary>
        /// Abrufe aus der Kontenliste: ReadKonto/ReadAll Saldo und Umsätze des Kontos oder aller
        /// Konten, AuszugReadKonto/AuszugReadAll die Kontoauszüge.
        /// </summary>
        public static void Abruf(string key, int kontoId)
        {
            if (!Database.Login()) return;
            bool alle = key == "ReadAll" || key == "AuszugReadAll";
            bool auszug = key == "AuszugReadKonto" || key == "AuszugReadAll";
            if (Abrufe.LegeAn(Database.Db, alle ? 0 : kontoId, false, auszug) > 0) HbDoSend(true, true, false);
        }

        /// <summary>
        /// Saldo und Umsätze der Konten kontoIds in einem Senden (eine Gruppe oder die zum Abruf
        /// markierten Konten der Kontenübersicht).
        /// </summary>
        public static void Abruf(IEnumerable<int> kontoIds)
        {
            if (!Database.Login()) return;
            int n = 0;
            foreach (int id in kontoIds) if (id > 0) n += Abrufe.LegeAn(Database.Db, id, false, false);
            if (n > 0) HbDoSend(true, true, false);
        }

        /// <summary>
        /// Verwaltung des Zugangs eines Kontos: HbciSync, HbciTanMedien, HbciTSY, HbciPIN, HbciBPD,
        /// HbciMediumPIN, HbciIniBrief; LastWiderspruch holt die Lastschriften zum Widerspruch.
        /// </summary>
        public static void Admin(string key, KontoDaten konto)
        {
            if (konto == null || !Database.Login()) return;
            Connection db = Database.Db;
            Window owner = Application.Current == null ? null : Application.Current.MainWindow;
            MibelixSend send = new MibelixSend();
            switch (key)
            {
                case "HbciSync":
                    send.HbciAdmin(MibelixHbciAdmin.AdminModus.Synchronisierung, konto.BankID, db, new MibelixKonten(db), owner);
                    break;
                case "HbciTanMedien":
                    send.HbciAdmin(MibelixHbciAdmin.AdminModus.TanMedien, konto.BankID, db, new MibelixKonten(db), owner);
                    break;
                case "HbciTSY":
                    send.HbciAdmin(MibelixHbciAdmin.AdminModus.TanGenSync, konto.BankID, db, new MibelixKonten(db), owner);
                    break;
                case "HbciPIN":
                    // Eine gespeicherte PIN wird nach der Änderung, die die Bank angenommen hat, die neue.
                    if (send.HbciChangeOnlinePin(konto.BankID, db, owner, out string neuePin))
                        db.Execute("UPDATE BankDaten SET PIN = @p0 WHERE ID = @p1 AND PIN <> ''", neuePin, konto.BankID);
                    break;
                case "HbciBPD":
                    send.HoleBPD(konto.BankID, db, owner);
                    break;
                case "HbciMediumPIN":
                    send.HbciChangeMediumPin(konto.BankID, db);
                    break;
                case "HbciIniBrief":
                    send.HbciIniBrief(konto.BankID, db);
                    break;
                case "LastWiderspruch":
                    // frmBestandLast schreibt den Widerspruch auf das aktive Konto der Liste.
                    MibelixKonten konten = new MibelixKonten(db);
                    konten.AktivKontoID = konto.KontoID;
                    new MibelixLastWiderspruch().BestandHolen(konto.BankID, konto.KontoID, db, konten, owner, false);
                    break;
            }
            User.DataChanged = true;
        }
    }
}
