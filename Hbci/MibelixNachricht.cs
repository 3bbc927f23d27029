using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;

namespace Mibelix.Syleno.Hbci
{
    /// <summary>
    /// Der Stand eines Dialogs beim Senden: Dialog-ID der Bank, Nummer der zuletzt gesendeten
    /// Nachricht, ob die Bank den Dialog beendet hat und ob nichts mehr gesendet werden soll.
    /// </summary>
    public class MibelixSendData
    {
        public string DialogID { get; set; } = "0";

        public int NachrichtenNr { get; set; }

        public bool DialogEnde { get; set; }

        public bool SendFinished { get; set; }
    }

    /// <summary>
    /// Eine FinTS-Nachricht als Folge von Segmenten. ToString gibt sie Segment für Segment aus.
    /// </summary>
    public class MibelixNachrichtBase
    {
        public List<MibelixSegment> Segmente { get; } = new List<MibelixSegment>();

        public override string ToString()
        {
            return string.Join(Environment.NewLine, Segmente.Select(s => s.ToString()));
        }

        /// <summary>
        /// Liest eine Nachricht (ein Zeichen je Byte). Der Inhalt von HNVSD steht danach an seiner
        /// Stelle, HNVSK entfällt; 'innen' liefert ihn, wenn er verschlüsselt ist (sonst null: so wie er steht).
        /// </summary>
        internal static MibelixNachrichtBase Lies(string text, Func<MibelixSegment, MibelixSegment, string> innen = null)
        {
            MibelixNachrichtBase n = new MibelixNachrichtBase();
            List<MibelixSegment> segmente = MibelixSegment.Lies(text);
            MibelixSegment vsk = segmente.FirstOrDefault(s => s.Kennung == "HNVSK");
            foreach (MibelixSegment seg in segmente)
            {
                if (seg.Kennung == "HNVSK") continue;
                if (seg.Kennung == "HNVSD")
                {
                    string daten = innen == null ? seg.Teil(2, 0) : innen(vsk, seg);
                    if (daten != null) n.Segmente.AddRange(MibelixSegment.Lies(daten));
                }
                else
                {
                    n.Segmente.Add(seg);
                }
            }
            return n;
        }
    }

    /// <summary>
    /// Eine Kundennachricht. Die Dialoge legen die Auftragssegmente in Segmente; beim Senden
    /// kommen Nachrichtenkopf und -abschluss dazu und, außer im anonymen Dialog, Signatur und
    /// Verschlüsselung des Verfahrens (PIN/TAN oder Sicherheitsmedium). Danach hält Segmente die
    /// ganze Nachricht (Index = Segmentnummer - 1).
    /// </summary>
    public class MibelixNachricht : MibelixNachrichtBase
    {
        private static readonly string[] Umschlag = { "HNHBK", "HNSHK", "HNSHA", "HNHBS", "HNVSK", "HNVSD" };

        protected readonly MibelixSendData SendData;
        protected readonly MibelixBPD Bpd;

        public MibelixZugang Zugang { get; set; }

        /// <summary>Die zuletzt erzeugte Nachricht fürs Protokoll, PIN und TAN durch *** ersetzt.</summary>
        internal string LogText { get; private set; } = "";

        public MibelixNachricht(MibelixZugang zugang, MibelixSendData sendData, MibelixBPD bpd)
        {
            Zugang = zugang;
            SendData = sendData;
            Bpd = bpd;
        }

        public MibelixNachricht(MibelixSendData sendData, MibelixBPD bpd) : this(null, sendData, bpd)
        {
        }

        /// <summary>Erzeugt die Nachricht mit der aktuellen Nachrichtennummer; 'tan' kommt in die Signatur.</summary>
        internal string Erzeuge(MibelixDialogBase dlg, string tan)
        {
            List<MibelixSegment> auftrag = Segmente.Where(s => !Umschlag.Contains(s.Kennung)).ToList();
            MibelixSegment idn = auftrag.FirstOrDefault(s => s.Kennung == "HKIDN");
            if (idn != null) dlg.Anonym = idn.Teil(3, 0) == "9999999999";
            bool sichern = !dlg.Anonym;
            string kontrollRef = RandomNumberGenerator.GetInt32(1000000, 10000000).ToString();

            Segmente.Clear();
            MibelixSegment hbk = MibelixSegment.Roh("HNHBK", 3, "000000000000", "300", Globals.EntwerteString(SendData.DialogID), SendData.NachrichtenNr.ToString());
            Segmente.Add(hbk);
            if (sichern) Segmente.Add(Signaturkopf(dlg, kontrollRef));
            Segmente.AddRange(auftrag);
            for (int i = 0; i < Segmente.Count; i++) Segmente[i].Nummer = i + 1;
            MibelixSegment sha = null;
            if (sichern)
            {
                string signiert = string.Concat(Segmente.Skip(1).Select(s => s.ToString()));
                sha = Signaturabschluss(dlg, kontrollRef, signiert, tan, false);
                sha.Nummer = Segmente.Count + 1;
                Segmente.Add(sha);
            }
            MibelixSegment hbs = MibelixSegment.Roh("HNHBS", 1, SendData.NachrichtenNr.ToString());
            hbs.Nummer = Segmente.Count + 1;
            Segmente.Add(hbs);

            string innen = string.Concat(Segmente.Skip(1).Take(Segmente.Count - 2).Select(s => s.ToString()));
            string mitte = sichern ? Verschluessele(dlg, innen) : innen;
            string ende = hbs.ToString();
            int groesse = hbk.ToString().Length + mitte.Length + ende.Length;
            hbk = MibelixSegment.Roh("HNHBK", 3, groesse.ToString("D12"), "300", Globals.EntwerteString(SendData.DialogID), SendData.NachrichtenNr.ToString());
            hbk.Nummer = 1;
            Segmente[0] = hbk;
            string text = hbk.ToString() + mitte + ende;
            if (sha != null)
            {
                MibelixSegment verdeckt = Signaturabschluss(dlg, kontrollRef, "", tan, true);
                verdeckt.Nummer = sha.Nummer;
                innen = innen.Replace(sha.ToString(), verdeckt.ToString());
            }
            LogText = hbk.ToString() + innen + ende;
            return text;
        }

        /// <summary>Signaturkopf HNSHK des Verfahrens.</summary>
        protected virtual MibelixSegment Signaturkopf(MibelixDialogBase dlg, string kontrollRef)
        {
            return MibelixSegment.Roh("HNSHK", 4);
        }

        /// <summary>Signaturabschluss HNSHA über 'signiert' (HNSHK bis zum letzten Auftragssegment).</summary>
        protected virtual MibelixSegment Signaturabschluss(MibelixDialogBase dlg, string kontrollRef, string signiert, string tan, bool maskiert)
        {
            return MibelixSegment.Roh("HNSHA", 2, kontrollRef);
        }

        /// <summary>HNVSK und HNVSD um die signierten Segmente.</summary>
        protected virtual string Verschluessele(MibelixDialogBase dlg, string innen)
        {
            return innen;
        }

        /// <summary>Sicherheitsidentifikation: Kundensystem-ID des Zugangs, "0" ohne.</summary>
        protected string SystemId()
        {
            return string.IsNullOrEmpty(Zugang.KundenSystemID) ? "0" : Zugang.KundenSystemID;
        }

        protected static string Zeitstempel()
        {
            return "1:" + DateTime.Now.ToString("yyyyMMdd") + ":" + DateTime.Now.ToString("HHmmss");
        }

        protected string Schluesselname(string typ, string nummer, string version)
        {
            return "280:" + Zugang.BLZ + ":" + Globals.EntwerteString(Zugang.Benutzerkennung) + ":" + typ + ":" + nummer + ":" + version;
        }
    }

    /// <summary>
    /// Nachricht im PIN/TAN-Verfahren (FinTS 3.0 Sicherheitsverfahren PIN/TAN): Signatur mit PIN
    /// (und TAN) in HNSHA, "Verschlüsselung" nur als Umschlag HNVSK/HNVSD. Gesendet wird sie per
    /// HTTP(S) POST in Base64.
    /// </summary>
    public class MibelixNachrichtPinTan : MibelixNachricht
    {
        public MibelixNachrichtPinTan(MibelixZugang zugang, MibelixSendData sendData, MibelixBPD bpd) : base(zugang, sendData, bpd)
        {
        }

        protected override MibelixSegment Signaturkopf(MibelixDialogBase dlg, string kontrollRef)
        {
            // Sicherheitsfunktion: das Zwei-Schritt-Verfahren, ohne eins das Ein-Schritt-Verfahren 999
            string funktion = dlg.AktivesTANVerfahren != null ? dlg.AktivesTANVerfahren.Nummer : "999";
            return MibelixSegment.Roh("HNSHK", 4, "PIN:2", funktion, kontrollRef, "1", "1", "1::" + SystemId(), "1",
                Zeitstempel(), "1:999:1", "6:10:16", Schluesselname("S", "0", "0"));
        }

        protected override MibelixSegment Signaturabschluss(MibelixDialogBase dlg, string kontrollRef, string signiert, string tan, bool maskiert)
        {
            string pin = maskiert ? "***" : Globals.EntwerteString(Zugang.PIN);
            if (!string.IsNullOrEmpty(tan)) pin += ":" + (maskiert ? "***" : Globals.EntwerteString(tan));
            return MibelixSegment.Roh("HNSHA", 2, kontrollRef, "", pin);
        }

        protected override string Verschluessele(MibelixDialogBase dlg, string innen)
        {
            MibelixSegment vsk = MibelixSegment.Roh("HNVSK", 3, "PIN:2", "998", "1", "1::" + SystemId(), Zeitstempel(),
                "2:2:13:@8@00000000:5:1", Schluesselname("V", "0", "0"), "0");
            vsk.Nummer = 998;
            MibelixSegment vsd = MibelixSegment.Roh("HNVSD", 1, "@" + innen.Length + "@" + innen);
            vsd.Nummer = 999;
            return vsk.ToString() + vsd.ToString();
        }
    }

    /// <summary>
    /// Nachricht mit Sicherheitsmedium (Schlüsseldatei oder Chipkarte, RDH/RAH): signiert mit dem
    /// Signierschlüssel des Mediums, verschlüsselt mit dem Chiffrierschlüssel der Bank, sobald
    /// beide vorliegen (Crypt.MibelixCrypt). Gesendet wird sie per TCP an Adresse und Port der Bank
    /// oder, bei einer http(s)-Adresse, wie PIN/TAN.
    /// </summary>
    public class MibelixNachrichtDatei : MibelixNachricht
    {
        public MibelixNachrichtDatei(MibelixZugang zugang, MibelixSendData sendData, MibelixBPD bpd) : base(zugang, sendData, bpd)
        {
        }

        public MibelixNachrichtDatei(MibelixSendData sendData, MibelixBPD bpd) : base(sendData, bpd)
        {
        }

        private string Profil()
        {
            string[] teile = Zugang.Verfahren.Split('-');
            return teile[0] + ":" + (teile.Length > 1 ? teile[1] : "1");
        }

        protected override MibelixSegment Signaturkopf(MibelixDialogBase dlg, string kontrollRef)
        {
            Misc.tKey sign = dlg.SecMed == null ? null : dlg.SecMed.secMedium.UserSign;
            return MibelixSegment.Roh("HNSHK", 4, Profil(), "2", kontrollRef, "1", "1", "1::" + SystemId(), (Zugang.SignaturID + 1).ToString(),
                Zeitstempel(), "1:999:3", "6:10:19", Schluesselname("S", sign == null ? "1" : sign.Nummer, sign == null ? "1" : sign.Version));
        }

        protected override MibelixSegment Signaturabschluss(MibelixDialogBase dlg, string kontrollRef, string signiert, string tan, bool maskiert)
        {
            if (maskiert) return MibelixSegment.Roh("HNSHA", 2, kontrollRef, "", "***");
            Zugang.SignaturID++;
            byte[] signatur = Crypt.MibelixCrypt.Signiere(dlg.SecMed, signiert);
            return MibelixSegment.Roh("HNSHA", 2, kontrollRef, "@" + signatur.Length + "@" + System.Text.Encoding.Latin1.GetString(signatur));
        }

        protected override string Verschluessele(MibelixDialogBase dlg, string innen)
        {
            byte[] schluessel;
            byte[] daten = Crypt.MibelixCrypt.Verschluessele(dlg.SecMed, innen, out schluessel);
            if (daten == null) return innen;
            Misc.tKey bank = dlg.SecMed.secMedium.BankCrypt;
            MibelixSegment vsk = MibelixSegment.Roh("HNVSK", 3, Profil(), "4", "1", "1::" + SystemId(), Zeitstempel(),
                "2:2:14:@" + schluessel.Length + "@" + System.Text.Encoding.Latin1.GetString(schluessel) + ":6:1",
                "280:" + Zugang.BLZ + ":" + Globals.EntwerteString(Zugang.Benutzerkennung) + ":V:" + bank.Nummer + ":" + bank.Version, "0");
            vsk.Nummer = 998;
            MibelixSegment vsd = MibelixSegment.Roh("HNVSD", 1, "@" + daten.Length + "@" + System.Text.Encoding.Latin1.GetString(daten));
            vsd.Nummer = 999;
            return vsk.ToString() + vsd.ToString();
        }
    }
}
