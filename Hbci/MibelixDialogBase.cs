using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;

using Mibelix.Syleno.Parser;
using Mibelix.Syleno.Procs;
using Log = Mibelix.Syleno.Procs.Log;

namespace Mibelix.Syleno.Hbci
{
    /// <summary>
    /// Ein FinTS-Dialog mit der Bank des Zugangs. Die Aufträge (m_Auftraege) werden der Reihe
    /// nach gesendet, jeder in seiner Nachricht; braucht einer eine TAN, folgt ihm die
    /// TAN-Nachricht (HKTAN Prozess 2). Nach der ersten Antwort steht das Dialogende (HKEND) am
    /// Schluss der Liste. Senden läuft synchron: Send kehrt zurück, wenn der Dialog beendet ist,
    /// und meldet Finished. TAN-Eingabe über das Ereignis EnterTAN; die PIN steht im Zugang.
    /// </summary>
    public class MibelixDialogBase
    {
        public enum MibelixTANTyp
        {
            Zweischritt,
            Optic,
            Photo,
            QR,
            Usb,
            Decoupled,
        }

        public delegate void ShowInfoEventHandler(string sInfo);
        public delegate void SocketFehlerEventHandler(string source, string description);
        public delegate void FinishedEventHandler(object dialog);
        public delegate void RefreshEventHandler();
        public delegate void DecoupledStatusEventHandler(bool finished);
        public delegate string EnterTANEventHandler(MibelixAuftrag daten, MibelixTANVerfahren tanVerf, MibelixTANTyp typ,
            string challenge, string challengeHHD, string cardNr, byte[] grafik);

        /// <summary>Fortschritt, z.B. "Nachricht 2: TAN-Medien abrufen".</summary>
        public event ShowInfoEventHandler ShowInfo;
        /// <summary>Die Bank war nicht zu erreichen.</summary>
        public event SocketFehlerEventHandler SocketFehler;
        /// <summary>Der Dialog ist beendet; das Argument ist der Dialog.</summary>
        public event FinishedEventHandler Finished;
        /// <summary>Nach jeder Antwort.</summary>
        public event RefreshEventHandler Refresh;
        /// <summary>Ergebnis einer Statusabfrage der Decoupled-Freigabe.</summary>
        public event DecoupledStatusEventHandler DecoupledStatus;
        /// <summary>Fragt die TAN zu einer Challenge ab; "" bricht ab.</summary>
        public event EnterTANEventHandler EnterTAN;

        /// <summary>Produktbezeichnung in HKVVB (die registrierte FinTS-Produkt-ID fehlt).</summary>
        private const string PRODUKT = "PRODUCT-REGISTRATION-ID";
        private static readonly HttpClient Http = new HttpClient();

        protected readonly List<MibelixHbciAuftrag> m_Auftraege = new List<MibelixHbciAuftrag>();
        private readonly StringBuilder mLog = new StringBuilder();
        private bool mLaeuft;
        private bool mAbbruch;
        private bool mVerbindungsfehler;
        private bool mDecoupledOk;

        /// <summary>Der Dialog läuft ohne Kundenkennung (HKIDN mit 9999999999): ohne Signatur und Verschlüsselung.</summary>
        internal bool Anonym;

        public MibelixZugang Zugang { get; private set; }

        public MibelixSendData SendData { get; } = new MibelixSendData();

        public MibelixBPD Bpd { get; } = new MibelixBPD();

        public MibelixUPD Upd { get; } = new MibelixUPD();

        /// <summary>Sicherheitsmedium (Schlüsseldatei oder Chipkarte); null bei PIN/TAN.</summary>
        public Syleno.Crypt.MibelixSecMed SecMed { get; protected set; }

        public HbciError Error { get; } = new HbciError();

        /// <summary>Ergebnis des Dialogs; Unsent, solange nichts gesendet ist.</summary>
        public MibelixHbciStatus Status { get; protected set; } = MibelixHbciStatus.Unsent;

        public MibelixDialogTyp DialogTyp { get; private set; }

        /// <summary>Das TAN-Verfahren des Zugangs (TANVerfahren) aus den BPD.</summary>
        public MibelixTANVerfahren AktivesTANVerfahren { get; set; }

        /// <summary>Der Auftrag, der gerade gesendet wird.</summary>
        public MibelixHbciAuftrag AuftragAktuell { get; set; }

        public List<MibelixHbciAuftrag> Auftraege
        {
            get { return m_Auftraege; }
        }

        public MibelixDialogBase(MibelixDialogTyp typ, MibelixZugang zugang) : this(typ, zugang, null)
        {
        }

        /// <summary>
        /// Lädt die gespeicherten BPD der Bank. Ein Dialog eines Zugangs mit Sicherheitsmedium,
        /// dem keins mitgegeben wird, öffnet es selbst (Datei mit der PIN des Zugangs, Chipkarte im Leser).
        /// </summary>
        public MibelixDialogBase(MibelixDialogTyp typ, MibelixZugang zugang, Syleno.Crypt.MibelixSecMed secMed)
        {
            DialogTyp = typ;
            Zugang = zugang;
            SecMed = secMed;
            Error.Zugang = zugang;
            Bpd.Load(zugang.BLZ, zugang.HbciVersion);
            if (SecMed == null && !zugang.IsPinTan)
            {
                SecMed = NeuesSicherheitsmedium();
            }
            WaehleTanVerfahren();
        }

        /// <summary>Ob der Dialog mit HKIDN/HKVVB eröffnet wird (sonst steht das in der ersten Nachricht des Dialogs).</summary>
        protected virtual bool MitInit
        {
            get { return false; }
        }

        /// <summary>Kundensystem-ID für HKIDN und die Signatur: die des Zugangs, sonst die gespeicherte, sonst "0".</summary>
        internal virtual string KundensystemId()
        {
            if (!string.IsNullOrEmpty(Zugang.KundenSystemID)) return Zugang.KundenSystemID;
            string id = HbciConfigFile.GetKundensystemID(Zugang.BLZ, Zugang.Benutzerkennung);
            return id == "" ? "0" : id;
        }

        /// <summary>BPD- und UPD-Version in HKVVB: ältere lassen die Bank die aktuellen schicken.</summary>
        protected virtual int[] ParameterVersionen()
        {
            return new[] { Bpd.BPDVersion, Zugang.UPDVersion };
        }

        /// <summary>Weitere Segmente für die Dialoginitialisierung (z.B. HKSYN).</summary>
        protected virtual void InitErgaenzen(MibelixNachricht msg)
        {
        }

        /// <summary>Wertet eine Antwort aus (MibelixResponse); die Dialoge setzen danach Status.</summary>
        public virtual void ResponseReceived(byte[] data, string msg, MibelixHbciAuftrag Auftr)
        {
            MibelixResponse resp = new MibelixResponse();
            resp.ParseResponse(data, Auftr, this);
        }

        protected MibelixNachricht NeueNachricht()
        {
            if (Zugang.IsPinTan) return new MibelixNachrichtPinTan(Zugang, SendData, Bpd);
            return new MibelixNachrichtDatei(Zugang, SendData, Bpd);
        }

        /// <summary>
        /// Sendet die Aufträge. Endet der Dialog, bevor alle Aufträge gesendet sind (die Bank bricht
        /// ab, keine Verbindung, Abbruch), ist Status Error; hat kein Dialog Status gesetzt, gilt
        /// der des letzten Auftrags.
        /// </summary>
        protected void StartSend()
        {
            mLaeuft = true;
            // Abbrechen im Verbindungsfenster (PublicEvents.CancelDialog) bricht diesen Dialog ab.
            PublicEvents.Cancel = () => DoAbortSend("Abbruch durch den Benutzer");
            if (MitInit) m_Auftraege.Insert(0, InitAuftrag());
            HashSet<MibelixHbciAuftrag> gesendet = new HashSet<MibelixHbciAuftrag>();
            for (int i = 0; i < m_Auftraege.Count && !SendData.DialogEnde; i++)
            {
                MibelixHbciAuftrag a = m_Auftraege[i];
                // Nach einem Abbruch wird nur noch der Dialog beendet.
                if ((SendData.SendFinished || mAbbruch) && a.Kennung != "HKEND") continue;
                AuftragAktuell = a;
                if (a.AuftragsNachricht == null && !a.GeneriereAuftragsSegment(Bpd, SendData, Zugang, AktivesTANVerfahren))
                {
                    a.Status = MibelixHbciStatus.Error;
                    continue;
                }
                if (!Sende(a, a.AuftragsNachricht, null)) break;
                gesendet.Add(a);
                if (a.HasTanToSend && a.TanSegment != null && !SendData.DialogEnde && !SendData.SendFinished && !mAbbruch)
                {
                    MibelixNachricht tanNachricht = NeueNachricht();
                    tanNachricht.Segmente.Add(a.TanSegment);
                    a.HasTanToSend = false;
                    if (!Sende(a, tanNachricht, a.TAN)) break;
                }
            }
            List<MibelixHbciAuftrag> auftraege = m_Auftraege.Where(a => a.Kennung != "HKEND").ToList();
            if (mVerbindungsfehler || auftraege.Any(a => !gesendet.Contains(a)))
            {
                Status = MibelixHbciStatus.Error;
            }
            else if (Status == MibelixHbciStatus.Unsent && auftraege.Count > 0)
            {
                Status = auftraege[auftraege.Count - 1].Status;
            }
            Log.Add("Dialog " + DialogTyp + " beendet: Status = " + Status);
            mLaeuft = false;
            PublicEvents.Cancel = null;
            if (Finished != null) Finished(this);
        }

        /// <summary>Beendet den Dialog: nichts mehr senden; läuft er noch nicht, ist er ohne Ergebnis fertig.</summary>
        protected void SendFinished()
        {
            SendData.SendFinished = true;
            if (!mLaeuft)
            {
                Status = MibelixHbciStatus.Error;
                if (Finished != null) Finished(this);
            }
        }

        /// <summary>Bricht das Senden ab (z.B. keine TAN); der Dialog wird noch beendet.</summary>
        public void DoAbortSend(string grund)
        {
            Log.Add("Dialog abgebrochen: " + grund);
            Protokoll("Abbruch: " + grund, "");
            mAbbruch = true;
        }

        /// <summary>Hängt das Dialogende (HKEND mit der Dialog-ID der Bank) an die Aufträge, einmal.</summary>
        public void AddDlgEndAuftrag()
        {
            if (m_Auftraege.Any(a => a.Kennung == "HKEND")) return;
            MibelixHbciAuftrag ende = new MibelixHbciAuftrag();
            ende.Kennung = "HKEND";
            ende.Text = HbciSegmente.GetSegmentText("HKEND");
            MibelixNachricht msg = NeueNachricht();
            msg.Segmente.Add(MibelixSegment.Roh("HKEND", 1, Globals.EntwerteString(SendData.DialogID)));
            ende.AuftragsNachricht = msg;
            m_Auftraege.Add(ende);
        }

        /// <summary>
        /// Fragt über EnterTAN die TAN zum laufenden Auftrag ab und trägt sie dort ein; "" ohne
        /// Eingabe oder ohne Empfänger des Ereignisses.
        /// </summary>
        public string GetTAN(MibelixTANTyp typ, string challenge, string challengeHHD, string cardNr, byte[] grafik)
        {
            string tan = "";
            if (EnterTAN != null)
            {
                tan = EnterTAN(AuftragAktuell == null ? null : AuftragAktuell.AuftragsDaten, AktivesTANVerfahren, typ,
                    challenge ?? "", challengeHHD ?? "", cardNr ?? "", grafik) ?? "";
            }
            if (AuftragAktuell != null) AuftragAktuell.TAN = tan;
            return tan;
        }

        /// <summary>Ergebnis der Decoupled-Statusabfrage (HITAN Prozess S) an DecoupledStatus weitergeben.</summary>
        public void CheckDecoupledStatus(bool ok)
        {
            mDecoupledOk = ok;
            if (DecoupledStatus != null) DecoupledStatus(ok);
        }

        /// <summary>
        /// Fragt im laufenden Dialog mit HKTAN Prozess S nach, ob der Auftrag auf dem anderen Gerät
        /// freigegeben ist; true, wenn ja.
        /// </summary>
        public bool DecoupledSendStatusAbfrage()
        {
            if (!mLaeuft || AuftragAktuell == null) return false;
            mDecoupledOk = false;
            clsTAN.DecoupledStatus = true;
            clsTAN.DecoupledNotFree = false;
            MibelixSegment hktan = new MibelixSegment("HKTAN", AktivesTANVerfahren != null ? AktivesTANVerfahren.SegmentVersion : 7);
            hktan.SetValue(Elements.TAN_Prozess, "S");
            hktan.SetValue(Elements.Auftragsreferenz, Globals.EntwerteString(clsTAN.AuftragsReferenz));
            MibelixNachricht msg = NeueNachricht();
            msg.Segmente.Add(hktan);
            Sende(AuftragAktuell, msg, null);
            clsTAN.DecoupledStatus = false;
            return mDecoupledOk;
        }

        /// <summary>Protokoll des Dialogs: gesendete Nachrichten (PIN und TAN verdeckt) und Antworten.</summary>
        public string GetLog()
        {
            return mLog.ToString();
        }

        private void Protokoll(string titel, string text)
        {
            mLog.AppendLine(DateTime.Now.ToString("HH:mm:ss") + " " + titel);
            if (text != "") mLog.AppendLine(text.Replace("'", "'" + Environment.NewLine));
        }

        private void WaehleTanVerfahren()
        {
            if (!Zugang.IsPinTan) return;
            MibelixTANVerfahren tv = Bpd.TANVerfByNumber(Zugang.TANVerfahren);
            if (tv != null) AktivesTANVerfahren = tv;
        }

        /// <summary>Eine Nachricht senden und die Antwort auswerten; false, wenn die Bank nicht zu erreichen war.</summary>
        private bool Sende(MibelixHbciAuftrag auftrag, MibelixNachricht msg, string tan)
        {
            SendData.NachrichtenNr++;
            string text = msg.Erzeuge(this, tan);
            string info = "Nachricht " + SendData.NachrichtenNr + ": " + (auftrag.Text ?? HbciSegmente.GetSegmentText(auftrag.Kennung));
            if (ShowInfo != null) ShowInfo(info);
            Protokoll(">> " + info, msg.LogText);
            byte[] antwort;
            try
            {
                antwort = Uebertrage(Encoding.Latin1.GetBytes(text));
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is IOException || ex is SocketException
                || ex is FormatException || ex is System.Threading.Tasks.TaskCanceledException || ex is InvalidOperationException || ex is UriFormatException)
            {
                mVerbindungsfehler = true;
                Log.Error("MibelixDialogBase.Sende", ex.Message);
                Protokoll("Keine Verbindung: " + ex.Message, "");
                Error.AddError("Keine Verbindung zur Bank: " + ex.Message, 19999);
                if (SocketFehler != null) SocketFehler(GetType().Name, ex.Message);
                return false;
            }
            string antwortText = Encoding.Latin1.GetString(antwort);
            Protokoll("<< Antwort " + SendData.NachrichtenNr, antwortText);
            ResponseReceived(antwort, antwortText, auftrag);
            WaehleTanVerfahren();
            if (Refresh != null) Refresh();
            return true;
        }

        /// <summary>
        /// Überträgt eine Nachricht: an eine http(s)-Adresse als Base64 per POST (FinTS-HTTP-
        /// Transport), an eine andere Adresse per TCP an deren Port (HBCI); PIN/TAN-Adressen ohne
        /// Schema sind https.
        /// </summary>
        private byte[] Uebertrage(byte[] nachricht)
        {
            string url = (Zugang.URL ?? "").Trim();
            bool http = url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
            if (!http && !Zugang.IsPinTan) return UebertrageTcp(nachricht, url, Zugang.Port > 0 ? Zugang.Port : 3000);
            if (!http) url = "https://" + url;
            using (HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Post, url))
            {
                req.Content = new ByteArrayContent(Encoding.ASCII.GetBytes(Convert.ToBase64String(nachricht)));
                using (HttpResponseMessage resp = Http.Send(req))
                {
                    resp.EnsureSuccessStatusCode();
                    string base64 = new StreamReader(resp.Content.ReadAsStream(), Encoding.ASCII).ReadToEnd();
                    return Convert.FromBase64String(base64.Trim());
                }
            }
        }

        /// <summary>TCP: die Nachricht senden, dann die Antwort bis zu der Länge lesen, die ihr HNHBK nennt.</summary>
        private static byte[] UebertrageTcp(byte[] nachricht, string host, int port)
        {
            using (TcpClient tcp = new TcpClient(host, port))
            {
                NetworkStream s = tcp.GetStream();
                s.Write(nachricht, 0, nachricht.Length);
                MemoryStream ms = new MemoryStream();
                byte[] puffer = new byte[8192];
                int laenge = -1;
                while (laenge < 0 || ms.Length < laenge)
                {
                    int n = s.Read(puffer, 0, puffer.Length);
                    if (n == 0) throw new IOException("Verbindung von der Bank beendet.");
                    ms.Write(puffer, 0, n);
                    // HNHBK:1:3+000000001234+… : die Größe steht ab Zeichen 10
                    if (laenge < 0 && ms.Length >= 22) laenge = int.Parse(Encoding.ASCII.GetString(ms.ToArray(), 10, 12));
                }
                return ms.ToArray();
            }
        }

        private MibelixHbciAuftrag InitAuftrag()
        {
            MibelixHbciAuftrag a = new MibelixHbciAuftrag();
            a.Kennung = "HKIDN";
            a.Text = HbciSegmente.GetSegmentText("HKIDN");
            MibelixNachricht msg = NeueNachricht();
            MibelixSegment idn = new MibelixSegment("HKIDN", Bpd);
            idn.SetValue(Elements._121, SubElements._110, "280");
            idn.SetValue(Elements._121, SubElements._104, Zugang.BLZ);
            idn.SetValue(Elements._126, Globals.EntwerteString(string.IsNullOrEmpty(Zugang.KundenID) ? Zugang.Benutzerkennung : Zugang.KundenID));
            idn.SetValue(Elements._127, KundensystemId());
            idn.SetValue(Elements._128, "1");
            msg.Segmente.Add(idn);
            int[] versionen = ParameterVersionen();
            MibelixSegment vvb = new MibelixSegment("HKVVB", Bpd);
            vvb.SetValue(Elements.Bankparameterversion, versionen[0]);
            vvb.SetValue(Elements.Userparameterversion, versionen[1]);
            vvb.SetValue(Elements.Sprachkennung, 0);
            vvb.SetValue(Elements.ProdBez, PRODUKT);
            vvb.SetValue(Elements.ProdVer, Globals.Produktversion);
            msg.Segmente.Add(vvb);
            if (Zugang.IsPinTan)
            {
                // PSD2: die Dialoginitialisierung meldet sich mit HKTAN Prozess 4 für HKIDN an.
                int v = AktivesTANVerfahren != null ? AktivesTANVerfahren.SegmentVersion : Bpd.MaxTANVersion;
                MibelixSegment hktan = new MibelixSegment("HKTAN", Math.Min(Math.Max(v, 6), 7));
                hktan.SetValue(Elements.TAN_Prozess, 4);
                hktan.SetValue(Elements.GeschaeftsvorfallCode, "HKIDN");
                msg.Segmente.Add(hktan);
            }
            InitErgaenzen(msg);
            a.AuftragsNachricht = msg;
            return a;
        }

        private Syleno.Crypt.MibelixSecMed NeuesSicherheitsmedium()
        {
            Syleno.Crypt.MibelixSecMed sm = new Syleno.Crypt.MibelixSecMed();
            sm.User.BLZ = Zugang.BLZ;
            sm.User.Benutzerkennung = Zugang.Benutzerkennung;
            sm.User.DiskFileName = Zugang.Sicherheitsdatei;
            sm.User.MediumPIN = Zugang.PIN;
            sm.User.KeyLen = Zugang.KeyLen;
            sm.User.HbciVersion = Zugang.HbciVersion;
            sm.User.Medium = Zugang.Medium == HbMedium.Chipkarte ? Misc.eMedium.Chipkarte : Misc.eMedium.Disk;
            if (sm.User.Medium == Misc.eMedium.Disk && File.Exists(sm.User.DiskFileName ?? "")) sm.Disk.ReadDisk();
            if (sm.User.Medium == Misc.eMedium.Chipkarte) sm.Chip.Login(true);
            return sm;
        }
    }
}
