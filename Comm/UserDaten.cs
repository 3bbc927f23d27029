using System;
using System.Xml.Serialization;

namespace Mibelix.Syleno.Comm
{
    /// <summary>
    /// Lizenzstatus. Werte unter 10 sind keine Version: ohne Freischaltung läuft das Programm als
    /// Test (TestStarted) mit der gewählten Test-Version (UserDaten.TestVer).
    /// </summary>
    public enum mibelixCommState
    {
        csNone = 0,
        TestStarted = 1,
        Einzelnutzer = 10,
        Business = 20,
        Professional = 30,
        License = 40,
        RegSpezial = 50,
        csUserErledigt = 90,
        csUserDialogClosed = 91
    }

    /// <summary>
    /// Zahlungsdaten des Herstellers für die Freischaltung per Überweisung; sie kommen vom
    /// Lizenzserver.
    /// </summary>
    public class PayData
    {
        public string BIC = "";
        public string IBAN = "";
        public string Name = "";
        public string VWZ = "";
        /// <summary>
        /// Die früher registrierte Version.
        /// </summary>
        public mibelixCommState OldRegVer = mibelixCommState.csNone;
    }

    /// <summary>
    /// Der Lizenznehmer und seine Version, gespeichert in der Lizenzdatei (LicFile).
    /// </summary>
    public class UserDaten
    {
        public string Anrede = "";
        public string Vorname = "";
        public string Nachname = "";
        public string EMail = "";
        public string Strasse = "";
        public string PLZ = "";
        public string Ort = "";
        /// <summary>
        /// Bankleitzahl einer Bankversion (für das Upgrade-Angebot).
        /// </summary>
        public string BLZ = "";
        public string KaufPreis = "";
        public PayData PayData = new PayData();
        public mibelixCommState TestVer = mibelixCommState.csNone;
        /// <summary>
        /// Die freigeschaltete Version und ihr Code; sie gelten erst, wenn der Lizenzserver den
        /// Code bestätigt.
        /// </summary>
        public mibelixCommState Version = mibelixCommState.csNone;
        public string Freischaltcode = "";

        [XmlIgnore]
        public mibelixCommState State = mibelixCommState.TestStarted;

        /// <summary>
        /// Die Version, deren Funktionen gelten: die freigeschaltete, im Test bis zu seinem Ende
        /// (Global.BetaAblaufDatum) die Test-Version, danach keine.
        /// </summary>
        [XmlIgnore]
        public mibelixCommState AktiveVersion
        {
            get
            {
                if (State >= mibelixCommState.Einzelnutzer && State < mibelixCommState.csUserErledigt) return State;
                if (State != mibelixCommState.TestStarted || Global.BetaAblaufDatum < DateTime.Today) return mibelixCommState.csNone;
                return TestVersion;
            }
        }

        /// <summary>
        /// Die gewählte Test-Version (ohne Wahl die volle).
        /// </summary>
        [XmlIgnore]
        public mibelixCommState TestVersion
        {
            get { return TestVer >= mibelixCommState.Einzelnutzer ? TestVer : mibelixCommState.RegSpezial; }
        }

        public string VersionName(mibelixCommState state)
        {
            switch (state)
            {
                case mibelixCommState.TestStarted: return "Testversion";
                case mibelixCommState.Einzelnutzer: return "Einzelnutzer-Version";
                case mibelixCommState.Business: return "Business-Version";
                case mibelixCommState.Professional: return "Professional-Version";
                case mibelixCommState.License: return "Lizenz-Version";
                case mibelixCommState.RegSpezial: return "Spezial-Version";
            }
            return "";
        }
    }
}
