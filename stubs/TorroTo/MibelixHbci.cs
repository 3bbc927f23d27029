// Stand-in for the old HBCI kernel TorroTo.MibelixHbci (the maker's native COM engine, not
// rebuilt): the members part 015 calls. It carries the queued orders to the bank at the address
// of Hb.User through the project's own FinTS classes (Mibelix.Syleno.Hbci, part 014): Init opens
// a dialog (HKIDN/HKVVB) and ends it, Send sends the requests in a second dialog, each in its own
// message with HKTAN process 4 where the bank wants a TAN. PIN and TAN are asked, and the bank's
// error messages of a failed dialog reported, through the callback, as the COM kernel did
// (Global.Callback).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Parser;
using MibelixHbParser9;
using MibelixHbSegment9;
using HbciStatus = Mibelix.Syleno.Hbci.MibelixHbciStatus;
using Log = Mibelix.Syleno.Procs.Log;

namespace TorroTo
{
    /// <summary>Ergebnis einer Anfrage.</summary>
    public enum HbStatus
    {
        HbUnsent = 0,
        HbSent = 1,
        HbError = 2,
        HbWarning = 3,
        HbSuccess = 4,
    }

    /// <summary>Verwaltungsaufträge für SendAdmin.</summary>
    public enum HbSendeModus
    {
        TANMedienanforderung,
        Bankkeyanforderung,
        Profilwechsel,
    }

    /// <summary>Der letzte Fehler des Kerns: Code und Text der Bank oder des Kerns.</summary>
    public class Fehler
    {
        public int Code { get; internal set; }

        public string Text { get; internal set; } = "";

        public void Show()
        {
            Show("");
        }

        public void Show(ref string Titel)
        {
            Show(Titel);
        }

        public void Show(string Titel)
        {
            MessageBox.Show((Titel == "" ? "" : Titel + Environment.NewLine + Environment.NewLine) + Text + " (" + Code + ")",
                "HBCI/FinTS-Fehler", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        internal void Setze(int code, string text)
        {
            Code = code;
            Text = text ?? "";
        }
    }

    /// <summary>Der Benutzer (Zugang), für den der Kern sendet; clsDb.HbSetUserByID füllt ihn aus BankDaten.</summary>
    public class HbUser
    {
        public string BLZOnline { get; set; } = "";
        public string BankName { get; set; } = "";
        public string Konten { get; set; } = "";
        public string PIN { get; set; } = "";
        public string LogFileName { get; set; } = "";
        public string Benutzer { get; set; } = "";
        public string KundenId { get; set; } = "";
        public string IPAddress { get; set; } = "";
        public int Port { get; set; }
        public int HbciVersion { get; set; }
        public HbMedium Medium { get; set; }
        public HbSecModus SecModus { get; set; }
        public string DiskFileName { get; set; } = "";
        public int BPDVersion { get; set; }
        public int UPDVersion { get; set; }
        public string TANVerfahren { get; set; } = "";
        public string TANVerfErlaubt { get; set; } = "";
        public string TANMediumBez { get; set; } = "";
        public string BPD { get; set; } = "";
        public int Flags { get; set; }
        /// <summary>TAN-Prozess: 2 (die TAN gehört zur gerade gesendeten Anfrage), 1 (zur folgenden).</summary>
        public int TANProzess { get; set; } = 2;
        public bool TANUse2Schritt { get; set; } = true;
        /// <summary>Die PIN wurde in diesem Lauf über den Rückruf abgefragt.</summary>
        public bool XActive { get; set; }
        /// <summary>Die abgefragte PIN soll für die Sitzung gemerkt werden.</summary>
        public bool XDoRememberPIN { get; set; }
    }

    /// <summary>
    /// Der Kern: Benutzer, Anfragen und ihre Ergebnisse. Eine Anfrage entsteht mit einem Set…-Aufruf
    /// (Rückgabe ihre Nummer, 0 bei Fehler), Send schickt alle, die Result…-Aufrufe lesen die Antwort
    /// einer Anfrage in Umsatz, Bestand, ZahlVerkehr oder Depot.
    /// </summary>
    public partial class MibelixHbci
    {
        private const int CB_TYP_TEXT = 1;
        private const int CB_TYP_PROGRESS = 2;
        private const int CB_TYP_TAN2 = 5;
        private const int CB_TYP_TANOPT = 10;
        private const int CB_TYP_TANPHOTO = 12;
        private const int CB_TYP_TAN_QR = 13;
        private const int CB_TYP_TANCHUSB = 15;
        private const int CB_TYP_TAN_DEC_START = 17;
        private const int CB_TYP_PIN = 40;

        private readonly System.Text.StringBuilder mLog = new System.Text.StringBuilder();
        private MibelixDialogBase mDialog;
        private int mSendNr;
        private int mGesendet;

        public event __MibelixHbci_CallbackEventHandler Callback;

        public MibelixHbci()
        {
            Auftrag = new clsAuftrag(this);
            Umsatz = new clsUmsatz(this);
            Saldo = new clsSaldo(this);
            Bestand = new clsBestand(this);
            ZahlVerkehr = new clsZahlVerkehr(this);
            Auszug = new clsAuszug(this);
            Depot = new clsDepot(this);
            Parser = new clsParser();
            Parameter = new clsParameter(this);
        }

        public HbUser User { get; } = new HbUser();

        public clsRequests Request { get; } = new clsRequests();

        public Fehler Fehler { get; } = new Fehler();

        public clsAuftrag Auftrag { get; }

        public clsUmsatz Umsatz { get; }

        public clsSaldo Saldo { get; }

        public clsBestand Bestand { get; }

        public clsZahlVerkehr ZahlVerkehr { get; }

        public clsAuszug Auszug { get; }

        public _clsDepot Depot { get; }

        public clsParser Parser { get; }

        public clsParameter Parameter { get; }

        /// <summary>
        /// Der letzte Dialog mit der Bank: seine BPD/UPD (clsParams), nach SendAdmin(TANMedienanforderung)
        /// die TAN-Medien (frmTANMedien).
        /// </summary>
        public MibelixDialogBase Dialog { get; private set; }

        /// <summary>Die Nummer der Anfrage, die gerade gesendet wird.</summary>
        public int RequestSendNr()
        {
            return mSendNr;
        }

        public int RequestCount()
        {
            return Request.Count;
        }

        /// <summary>Die automatischen Anfragen (ohne Auftrag in der Datenbank, RequestId negativ).</summary>
        public int AutoAufträge()
        {
            return Request.Liste.Count(r => r.RequestId < 0);
        }

        /// <summary>Stellt die Antwort der Anfrage bereit (get_Antwort); die Antwort liegt nach Send schon vor.</summary>
        public void ResultRequestID(int ReqNr)
        {
            clsRequestDaten r = Request[ReqNr];
            Protokoll("ResultRequestID " + ReqNr + ": " + (r == null ? "-" : r.Kennung + " " + r.AntwortCount + " Segmente"));
        }

        public string GetLog()
        {
            return mLog.ToString();
        }

        public bool Init(bool bDialog)
        {
            return Init(ref bDialog);
        }

        /// <summary>
        /// Beginnt einen Sendelauf: keine Anfragen, Fehler leer. Mit bDialog meldet sich der Kern bei
        /// der Bank an (Dialoginitialisierung mit PIN, neue BPD/UPD, erlaubte TAN-Verfahren) und beendet
        /// den Dialog wieder; false, wenn das nicht gelingt (Fehler sagt, warum).
        /// </summary>
        public bool Init(ref bool bDialog)
        {
            Request.Clear();
            Fehler.Setze(0, "");
            mSendNr = 0;
            if (!bDialog) return true;
            MibelixZugang zugang = Zugang();
            if (!PinDa(zugang)) return false;
            MibelixDialogStandard dlg = new MibelixDialogStandard(zugang);
            Starte(dlg, 1);
            dlg.Send();
            Ende(dlg, zugang);
            return dlg.Status >= HbciStatus.Warning;
        }

        /// <summary>Sendet alle Anfragen in einem Dialog; danach tragen sie ihren Status und die Antworten der Bank.</summary>
        public bool Send()
        {
            Fehler.Setze(0, "");
            MibelixZugang zugang = Zugang();
            if (!PinDa(zugang)) return false;
            MibelixDialogStandard dlg = new MibelixDialogStandard(zugang);
            Dictionary<MibelixHbciAuftrag, clsRequestDaten> zuordnung = new Dictionary<MibelixHbciAuftrag, clsRequestDaten>();
            foreach (clsRequestDaten r in Request.Liste)
            {
                MibelixHbciAuftrag a = HbAuftrag.Baue(dlg, zugang, r);
                if (a == null)
                {
                    r.Status = HbStatus.HbError;
                    r.Meldungen = "Der Auftrag " + r.Kennung + " konnte nicht erzeugt werden.";
                    continue;
                }
                r.HbciAuftrag = a;
                zuordnung[a] = r;
                dlg.Auftraege.Add(a);
            }
            Starte(dlg, dlg.Auftraege.Count + 2);
            dlg.Send();
            foreach (KeyValuePair<MibelixHbciAuftrag, clsRequestDaten> z in zuordnung)
            {
                MibelixHbciAuftrag a = z.Key;
                clsRequestDaten r = z.Value;
                r.Antworten.AddRange(a.AntwortSegmente.Where(s => s.Kennung != "HITAN"));
                r.Meldungen = a.MeldungsTexte;
                // Der Code der Rückmeldungen zum Auftrag (HIRMS), ohne sie der zur Nachricht (HIRMG).
                List<MibelixStatusSegment> zumAuftrag = a.StatusSegmente.Where(s => s.Kennung == "HIRMS").ToList();
                r.Code = (zumAuftrag.Count > 0 ? zumAuftrag : a.StatusSegmente).SelectMany(s => s.StatusElemente).Select(e => e.IntCode).DefaultIfEmpty(0).Max();
                r.Status = a.Status == HbciStatus.Success || a.Status == HbciStatus.Completed ? HbStatus.HbSuccess
                    : a.Status == HbciStatus.Warning ? HbStatus.HbWarning
                    : a.Status == HbciStatus.Sent ? HbStatus.HbSent
                    : a.Status == HbciStatus.Error ? HbStatus.HbError : HbStatus.HbUnsent;
                Protokoll(r.Kennung + " (" + r.RequestId + "): " + r.Status + " " + r.Meldungen.Trim());
            }
            Ende(dlg, zugang);
            return dlg.Status >= HbciStatus.Warning;
        }

        /// <summary>Synchronisierung (HKSYN): eine neue Kundensystem-ID.</summary>
        public bool Sync(int Modus)
        {
            Fehler.Setze(0, "");
            MibelixZugang zugang = Zugang();
            if (!PinDa(zugang)) return false;
            MibelixDialogSync dlg = new MibelixDialogSync(zugang);
            Starte(dlg, 2);
            dlg.Send();
            Ende(dlg, zugang);
            return dlg.Status == HbciStatus.Completed;
        }

        /// <summary>
        /// Verwaltungsauftrag: TAN-Medien (HKTAB; das Ergebnis in Dialog), Bankschlüssel (HKISA).
        /// Einen Profilwechsel (neue Schlüssel) kann dieser Kern nicht.
        /// </summary>
        public bool SendAdmin(HbSendeModus Modus, ref clsAuftragsDaten Daten)
        {
            Fehler.Setze(0, "");
            MibelixZugang zugang = Zugang();
            switch (Modus)
            {
                case HbSendeModus.TANMedienanforderung:
                    if (!PinDa(zugang)) return false;
                    MibelixDialogHKTAB tab = new MibelixDialogHKTAB(zugang);
                    Starte(tab, 3);
                    tab.Send();
                    Ende(tab, zugang);
                    return tab.Status >= HbciStatus.Warning;
                case HbSendeModus.Bankkeyanforderung:
                    MibelixDialogBankKeys keys = new MibelixDialogBankKeys(zugang);
                    Starte(keys, 1);
                    keys.Send();
                    Ende(keys, zugang);
                    return keys.Status >= HbciStatus.Warning;
            }
            Fehler.Setze(9000, "Der Verwaltungsauftrag " + Modus + " wird nicht unterstützt.");
            return false;
        }

        /// <summary>Die PIN des Sicherheitsmediums ändern: die Schlüsseldatei mit der neuen PIN neu schreiben.</summary>
        public bool ChangePIN()
        {
            Fehler.Setze(0, "");
            if (User.Medium != HbMedium.HB_DISK || User.SecModus == HbSecModus.HB_HBCI_PIN_TAN)
            {
                Fehler.Setze(9000, "Nur die PIN einer Sicherheitsdatei kann geändert werden.");
                return false;
            }
            string alt = Frage(CB_TYP_PIN, "Bitte geben Sie die bisherige PIN der Sicherheitsdatei ein:\tSicherheitsdatei", out int ok1);
            if (ok1 != 1 || alt == "") return false;
            string neu = Frage(CB_TYP_PIN, "Bitte geben Sie die neue PIN der Sicherheitsdatei ein:\tSicherheitsdatei", out int ok2);
            if (ok2 != 1 || neu == "") return false;
            string fehler = Sicherheitsdatei.NeuePin(User.DiskFileName, alt, neu);
            if (fehler != null)
            {
                Fehler.Setze(9000, fehler);
                return false;
            }
            Protokoll("Die PIN der Sicherheitsdatei wurde geändert.");
            return true;
        }

        /// <summary>Das Format einer Sicherheitsdatei: die Schlüsseldateien dieses Programms (008) gelten für das Verfahren des Zugangs.</summary>
        public mibelixDiskFormat DiskFormat(ref string Datei)
        {
            if (!Sicherheitsdatei.IstEigene(Datei)) return mibelixDiskFormat.HbDFormatUnknown;
            switch (User.SecModus)
            {
                case HbSecModus.HB_RDH_2: return mibelixDiskFormat.HbDFormatMibelix_RDH_2;
                case HbSecModus.HB_RDH_10: return mibelixDiskFormat.HbDFormatMibelix_RDH_10;
                case HbSecModus.HB_RAH_10: return mibelixDiskFormat.HbDFormatMibelix_RAH_10;
            }
            return mibelixDiskFormat.HbDFormatMibelix;
        }

        /// <summary>Bricht den laufenden Dialog ab (er wird noch beendet).</summary>
        public void CancelSend()
        {
            Protokoll("Abbruch angefordert");
            PublicEvents.CancelDialog();
        }

        /// <summary>Fragt im laufenden Dialog nach der Decoupled-Freigabe (HKTAN Prozess S).</summary>
        public bool DecoupledCheckStatus(ref int Opt, ref string OrderRef)
        {
            return mDialog != null && mDialog.DecoupledSendStatusAbfrage();
        }

        /// <summary>Der Zugang für die Dialoge aus dem Benutzer.</summary>
        private MibelixZugang Zugang()
        {
            MibelixZugang z = new MibelixZugang
            {
                BLZ = User.BLZOnline, BankName = User.BankName, URL = User.IPAddress, Port = User.Port,
                Benutzerkennung = User.Benutzer, KundenID = User.KundenId, PIN = User.PIN,
                Modus = (Mibelix.Syleno.Procs.HbSecModus)(int)User.SecModus,
                Medium = User.SecModus == HbSecModus.HB_HBCI_PIN_TAN ? Mibelix.Syleno.Procs.HbMedium.HbciPinTAN : (Mibelix.Syleno.Procs.HbMedium)(int)User.Medium,
                HbciVersion = User.HbciVersion, TANVerfahren = User.TANVerfahren, TanMediumBezeichnung = User.TANMediumBez,
                TanVerfErlaubt = User.TANVerfErlaubt, UPDVersion = User.UPDVersion, Sicherheitsdatei = User.DiskFileName,
                TANUse2Schritt = User.TANUse2Schritt,
            };
            return z;
        }

        /// <summary>Ohne PIN wird sie über den Rückruf abgefragt; false, wenn keine eingegeben wird.</summary>
        private bool PinDa(MibelixZugang zugang)
        {
            if (!string.IsNullOrEmpty(User.PIN)) return true;
            string pin = Frage(CB_TYP_PIN, "Bitte geben Sie die PIN für " + User.BankName + " ein:\t" + zugang.MediumName, out int ok);
            if (ok != 1 || pin == "")
            {
                Fehler.Setze(9942, "Keine PIN eingegeben.");
                return false;
            }
            User.PIN = pin;
            zugang.PIN = pin;
            User.XActive = true;
            User.XDoRememberPIN = true;
            return true;
        }

        private string Frage(int art, string text, out int ergebnis)
        {
            int wert = 0;
            if (Callback != null) Callback(ref art, ref wert, ref text);
            ergebnis = wert;
            return text ?? "";
        }

        private void Melde(int art, int wert, string text)
        {
            if (Callback != null) Callback(ref art, ref wert, ref text);
        }

        /// <summary>Hängt die Ereignisse des Dialogs an: Meldungen, Fortschritt, TAN.</summary>
        private void Starte(MibelixDialogBase dlg, int nachrichten)
        {
            mDialog = dlg;
            mGesendet = 0;
            dlg.ShowInfo += text =>
            {
                mGesendet++;
                clsRequestDaten r = Request.Liste.FirstOrDefault(x => x.HbciAuftrag == dlg.AuftragAktuell);
                if (r != null) mSendNr = Request.Liste.IndexOf(r) + 1;
                Melde(CB_TYP_TEXT, 0, text);
                Melde(CB_TYP_PROGRESS, Math.Min(100, mGesendet * 100 / Math.Max(nachrichten, 1)), "");
            };
            dlg.EnterTAN += TanAbfrage;
        }

        /// <summary>Nach dem Dialog: Fehler, Protokoll, neue Parameter des Zugangs.</summary>
        private void Ende(MibelixDialogBase dlg, MibelixZugang zugang)
        {
            HbciError.Error f = dlg.Error.GetLastError();
            if (f != null) Fehler.Setze(f.Code, f.Message);
            else if (dlg.Status < HbciStatus.Warning) Fehler.Setze(9000, "Der Dialog mit der Bank ist fehlgeschlagen.");
            // Die Fehlermeldungen der Bank (ab 9000, z.B. 9942 PIN falsch) als Text an den Rückruf
            // (Verbindungsfenster), wie der COM-Kern sie meldete.
            if (dlg.Status < HbciStatus.Warning)
            {
                foreach (string m in dlg.Auftraege.SelectMany(a => a.StatusSegmente).SelectMany(s => s.StatusElemente)
                    .Where(e => e.IntCode >= 9000).Select(e => e.Code + " " + e.Text).Distinct())
                {
                    Melde(CB_TYP_TEXT, 0, m);
                }
            }
            mLog.Append(dlg.GetLog());
            if (!string.IsNullOrEmpty(zugang.TanVerfErlaubt)) User.TANVerfErlaubt = zugang.TanVerfErlaubt;
            if (string.IsNullOrEmpty(User.TANVerfahren)) User.TANVerfahren = zugang.TANVerfahren ?? "";
            Dialog = dlg;
            Melde(CB_TYP_PROGRESS, 100, "");
            mDialog = null;
        }

        /// <summary>
        /// Die TAN-Abfrage des Dialogs als Rückruf des alten Kerns (clsTAN): optisch "Text\0HHD\0Karte",
        /// Photo/QR "Text\0" und die Grafik mit MIME-Typ, USB "HHD\tKarte\tText", Decoupled mit
        /// Rückgabe in iVal. Die TAN steht danach in der gesendeten Anfrage.
        /// </summary>
        private string TanAbfrage(MibelixAuftrag daten, MibelixTANVerfahren tanVerf, MibelixDialogBase.MibelixTANTyp typ,
            string challenge, string challengeHHD, string cardNr, byte[] grafik)
        {
            clsRequestDaten r = Request[mSendNr];
            if (r != null) r.TAN = "";
            string text;
            int art;
            switch (typ)
            {
                case MibelixDialogBase.MibelixTANTyp.Optic:
                    art = CB_TYP_TANOPT;
                    text = challenge + "\0" + challengeHHD + "\0" + cardNr;
                    break;
                case MibelixDialogBase.MibelixTANTyp.Photo:
                case MibelixDialogBase.MibelixTANTyp.QR:
                    art = typ == MibelixDialogBase.MibelixTANTyp.Photo ? CB_TYP_TANPHOTO : CB_TYP_TAN_QR;
                    text = challenge + "\0" + Grafik(grafik);
                    break;
                case MibelixDialogBase.MibelixTANTyp.Usb:
                    art = CB_TYP_TANCHUSB;
                    text = challengeHHD + "\t" + cardNr + "\t" + challenge;
                    break;
                case MibelixDialogBase.MibelixTANTyp.Decoupled:
                    Frage(CB_TYP_TAN_DEC_START, challenge, out int frei);
                    return frei == 0 ? "ok" : "";
                default:
                    art = CB_TYP_TAN2;
                    text = challenge != "" ? challenge : challengeHHD;
                    break;
            }
            Melde(art, 0, text);
            return r == null ? "" : r.TAN ?? "";
        }

        /// <summary>Die Grafik im Format des alten Kerns: Länge und Text des MIME-Typs, Länge und Bytes des Bildes (je 2 Byte).</summary>
        private static string Grafik(byte[] png)
        {
            if (png == null || png.Length == 0) return "";
            const string mime = "image/png";
            char[] kopf = { (char)0, (char)mime.Length };
            return new string(kopf) + mime + (char)(png.Length >> 8 & 0xFF) + (char)(png.Length & 0xFF)
                + System.Text.Encoding.Latin1.GetString(png);
        }

        internal void Protokoll(string text)
        {
            mLog.AppendLine(DateTime.Now.ToString("HH:mm:ss") + " Kern: " + text);
        }

        /// <summary>Nimmt eine Anfrage auf; ihre Nummer.</summary>
        internal int NeueAnfrage(int id, string kennung, clsAuftragsDaten daten, eAuftragTyp art)
        {
            int nr = Request.Add(new clsRequestDaten(id, kennung, daten, art));
            Protokoll("Anfrage " + nr + ": " + kennung + " (ID " + id + ")");
            return nr;
        }

        /// <summary>Lastschriften (pain.008) und ihre Bestände; alle anderen SEPA-Aufträge sind Überweisungen (pain.001).</summary>
        internal static bool IstLastschrift(string kennung)
        {
            switch (kennung)
            {
                case "HKDSE": case "HKDSA": case "HKDSL": case "HKDSC": case "HKBSE": case "HKBSL":
                case "HKDME": case "HKBME": case "HKDMC": case "HKDDE": case "HKDDN": case "HKDDL":
                case "HKDML": case "HKBML": case "HKDBS": case "HKDMB": case "HKBMB": case "HKDSW":
                    return true;
            }
            return false;
        }
    }
}
