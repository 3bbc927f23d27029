using System;

namespace Mibelix.Syleno.Option
{
    public static partial class MibelixOption
    {
        /// <summary>
        /// Die Einstellungen, die GetSetting/SetSetting kennen: Pfade und Namen des Programms sowie
        /// gespeicherte Werte des angemeldeten Benutzers.
        /// </summary>
        public enum mibelixSettings
        {
            // Programm
            ProgrammName, MibelixSettingProgram, AppName, Ident, gGoTo, mibelix9Name,
            Version, gVersion, SyleNoRev,
            // Pfade
            PathMibelixSyleno, RootPath, AppPath, Basispfad, Main, mibelix9Installpath, MibelixSettingLokalDir,
            PathMibelixFixData, MibelixSettingFixDataDir, mibelixSetInstallDirectory,
            PathMibelixAllUser, MibelixSettingAllDir, COMMON_WRITE_DIR, mibelixSetAppSettingDir, AS_BPDPfad, HBCIPath, mibelixHbciDataPath,
            PathMibelixAppData, MibelixSettingCurDir, AppData, mibelixSetBackupPath, USER_DB_PATH, UserDBPath, dbppath, IOPath,
            LogPath, Userdat, Optionen, Eingeschraenkt,
            SkinFolder, asImageDir, BackgroundForm, MibelixSettingBackgroundImage,
            waRootPfad, waAuszugPfad, waWorkPfad,
            // Einstellungen des Benutzers
            CurrentPage, gLastPage, gAktivKontoId, gPathBackup, gBackupAnz, gBackupNr, gBackupLastMan, gBackupManLast, BackupManLast,
            AutoBackupOnlyPath, KeepAutoBackupsSQLServer, ProtFileSaveDays,
            // Import: die zuletzt gewählte Datei je Format
            ImCSVFile, ImQIFFile, ImMT940File, ImCAMTFile, ImXMLFile
        }

        /// <summary>
        /// Schalter für GetFlag/SetFlag; die MB_- und mibelixFlag-Werte sind Darstellungsarten
        /// eines Meldungsfensters und werden nicht gespeichert.
        /// </summary>
        public enum mibelixFlags
        {
            MB_OK = 0x0,
            MB_DEFBUTTON1 = 0x0,
            MB_USEICONINFORMATION = 0x40,
            mibelixFlagInformational = 0x40,
            MB_SYSTEMMODAL = 0x1000,
            mibelixFlagBroadcastEvent = 0x80000,

            CheckCardInserted = 0x1000000,
            OffAuftrFragen,
            BACKUP_AUTO,
            gBackupAutom,
            gBackupWarn,
            gMakeBackup,
            gNoEingangFaellig,
            LoginAfter10Sec,
            af_KontonrAsDir,
            autoSalden,
            autoUmsaetze,
            DebugBanEBIS,
            SavePayPal
        }

        /// <summary>
        /// Die Funktionen, die je nach Version freigeschaltet sind (IsAllowed).
        /// </summary>
        public enum mibelixFunctions
        {
            AuftragRechnungen, AuftragWiederkehrendeZahlung, AuswProfi, AutosFunkERP, Cross, ExAutoClose, FarbEdit,
            KatEditTab, KategorieErfassen, KontenGruppieren, KostenEdit, Kostenstellen, LayoutWizard, MT940, MibelixRegeln,
            StartAutoADO, WizzNeueDB, ZahlungLastschrift, ZahlungRTUeberweisung, ZahlungSWIFT, ZahlungUmbuchung,
            aoCollective, aoDebit, aoSchedule, bank_splitt, bank_umbuch, diflastsw, expertsOnly1, gFilterKontoName,
            gSQLServer, gz_pl, kon_sammler, mibelixArt8Lastschrift, mibelixArt8Sammel, mibelixArt8ZV, mibelixCamtPain,
            mibelixCommAccount, mibelixDepotAufstellung, mibelixEBICS, mibelixInlKontoInformationen, mibelixInlZahlVehr,
            mibelixKontaktDaten, mibelixWertpapiere, plandatv00, umsexport
        }

        /// <summary>
        /// Die Seiten des Hauptfensters.
        /// </summary>
        public enum mibelixPages
        {
            NICHTS, UNBEKANNT, START, ZAHLUNG, AUFTRAG,
            pgUmsaetze, pgUmsVorschau, pgUmsVorschau2, pgUmsBeleg, pgAuszuege,
            pgAusw, pgAuswBalance, pgAuswGraph,
            pgUeberw, pgAuftrage, pgDauerAuft, pgPlanEingang, pgPlanAusgang, pgEmpfaenger, pgAlleFelder,
            pgFinanzierung, pgFinSimulation, pgFinSimExpert, pgMeineAuftr, pgBezahllauf
        }

        /// <summary>
        /// Was ein Institut laut seinen Bankdaten unterstützt (Bitwerte der BankFlags).
        /// </summary>
        public enum enFinTsSupport
        {
            Pain_Camt = 1
        }
    }
}
