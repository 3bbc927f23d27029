using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media.Imaging;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Parser;

namespace Mibelix.Syleno.Send
{
    /// <summary>
    /// TAN-Eingabe zu einem Auftrag: zeigt den Auftrag, die Challenge der Bank (Text, den Flickercode
    /// als Text, die Grafik bei photoTAN/QR-TAN) und nimmt die TAN an. Bei Decoupled wird keine TAN
    /// eingegeben: die Freigabe in der App wird geprüft, danach ist TAN "ok".
    /// </summary>
    public partial class frmTAN : Window
    {
        public enum eModus
        {
            Zweischritt,
            Optic,
            Photo,
            QR,
            ChipUsb,
            OpticToUSB,
            Decoupled,
        }

        /// <summary>Neuer Kern (014): die Decoupled-Prüfung läuft über clsTANNeu, sonst über den alten Kern (clsTAN).</summary>
        private readonly bool mNeuerKernel;

        public int BankID { get; set; }
        public string Challenge { get; set; } = "";
        public string ChaText { get; set; } = "";
        /// <summary>Der Flickercode (optisch/USB); beim alten Kern bei photoTAN/QR die Grafik samt MIME-Typ.</summary>
        public string ChaHHD { get; set; } = "";
        public string CardNr { get; set; } = "";
        public int TANMaxLen { get; set; }
        public eModus Modus { get; set; } = eModus.Zweischritt;
        public MibelixAuftrag AuftrDaten { get; set; }
        /// <summary>Die Grafik (PNG) der Challenge beim neuen Kern.</summary>
        public byte[] Grafik { get; set; }
        public bool Result { get; private set; }
        public string TAN { get; private set; } = "";

        public frmTAN(bool neuerKernel)
        {
            mNeuerKernel = neuerKernel;
            InitializeComponent();
            if (Global.Owner != null && Global.Owner.IsLoaded) Owner = Global.Owner;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            clsBank bank = Global.BankSend == null ? null : Global.BankSend.ItemByid(BankID);
            tbBank.Text = bank == null || bank.BankName == "" ? "TAN-Eingabe" : "TAN-Eingabe für " + bank.BankName;
            tbAuftrag.Text = AuftragText(AuftrDaten);
            grpAuftrag.Visibility = tbAuftrag.Text == "" ? Visibility.Collapsed : Visibility.Visible;
            tbVerfahren.Text = ChaText ?? "";
            tbChallenge.Text = OhneHtml(Challenge);
            if (TANMaxLen > 0) txtTAN.MaxLength = TANMaxLen;

            switch (Modus)
            {
                case eModus.Optic:
                case eModus.ChipUsb:
                case eModus.OpticToUSB:
                    spHHD.Visibility = Visibility.Visible;
                    txtHHD.Text = ChaHHD ?? "";
                    tbKarte.Text = string.IsNullOrEmpty(CardNr) ? "" : "Karte: " + CardNr;
                    break;
                case eModus.Photo:
                case eModus.QR:
                    byte[] bild = Grafik != null && Grafik.Length > 0 ? Grafik : GrafikAusHHD(ChaHHD);
                    if (bild != null) ZeigeGrafik(bild);
                    break;
                case eModus.Decoupled:
                    spTAN.Visibility = Visibility.Collapsed;
                    cmdOk.Visibility = Visibility.Collapsed;
                    cmdStatus.Visibility = Visibility.Visible;
                    tbDecoupled.Visibility = Visibility.Visible;
                    tbDecoupled.Text = "Bitte geben Sie den Auftrag in Ihrer App frei und klicken Sie dann auf 'Freigabe prüfen'.";
                    break;
            }
            if (Modus != eModus.Decoupled) txtTAN.Focus();
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            TAN = txtTAN.Text.Trim();
            if (TAN == "")
            {
                txtTAN.Focus();
                return;
            }
            Result = true;
            Close();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            TAN = "";
            Close();
        }

        /// <summary>Fragt bei der Bank nach, ob der Auftrag auf dem anderen Gerät freigegeben ist.</summary>
        private void cmdStatus_Click(object sender, RoutedEventArgs e)
        {
            bool frei = mNeuerKernel ? clsTANNeu.DecoupledCheckStatusOnline() : clsTAN.DecoupledCheckStatusOnline();
            if (frei) DecoupledFinished();
            else DecoupledStatus();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (!Result) TAN = "";
        }

        /// <summary>Die Freigabe steht noch aus.</summary>
        public void DecoupledStatus()
        {
            tbDecoupled.Text = "Die Freigabe ist noch nicht erteilt (" + DateTime.Now.ToString("HH:mm:ss") + "). Bitte geben Sie den Auftrag in Ihrer App frei.";
        }

        /// <summary>Der Auftrag ist freigegeben: TAN "ok", das Fenster schließt.</summary>
        public void DecoupledFinished()
        {
            TAN = "ok";
            Result = true;
            Close();
        }

        private void ZeigeGrafik(byte[] bild)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(bild))
                {
                    imgGrafik.Source = BitmapFrame.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                }
                imgGrafik.Visibility = Visibility.Visible;
            }
            catch (Exception ex) when (ex is NotSupportedException || ex is FileFormatException || ex is ArgumentException)
            {
                Log.Add("frmTAN: Grafik nicht lesbar: " + ex.Message);
            }
        }

        /// <summary>
        /// Die Grafik des alten Kerns: Byte 1 die Länge des MIME-Typs, ab Byte 2 der MIME-Typ, dann
        /// zwei Byte die Länge des Bildes (höherwertiges zuerst), dann das Bild; null, wenn es nicht passt.
        /// </summary>
        internal static byte[] GrafikAusHHD(string hhd)
        {
            if (string.IsNullOrEmpty(hhd) || hhd.Length < 4) return null;
            byte[] b = Encoding.Latin1.GetBytes(hhd);
            int lenMime = b[1];
            int pos = lenMime + 4;
            if (b.Length < pos) return null;
            int lenBild = b[lenMime + 2] * 256 + b[lenMime + 3];
            if (lenBild == 0 || pos + lenBild > b.Length) return null;
            byte[] bild = new byte[lenBild];
            Array.Copy(b, pos, bild, 0, lenBild);
            return bild;
        }

        /// <summary>Der Auftrag in Zeilen: Art, Konto, Empfänger, IBAN, Betrag, Verwendungszweck.</summary>
        internal static string AuftragText(MibelixAuftrag a)
        {
            if (a == null || string.IsNullOrEmpty(a.Kennung)) return "";
            StringBuilder sb = new StringBuilder(HbciSegmente.GetSegmentText(a.Kennung));
            if (!string.IsNullOrEmpty(a.Konto.Name) || !string.IsNullOrEmpty(a.Konto.Nummer))
                sb.Append(Environment.NewLine + "Konto: " + (a.Konto.Name != "" ? a.Konto.Name : a.Konto.Nummer));
            if (!string.IsNullOrEmpty(a.Empfaenger)) sb.Append(Environment.NewLine + "Empfänger: " + a.Empfaenger);
            string iban = a.GegenKonto.IBAN != "" ? a.GegenKonto.IBAN : a.GegenKonto.Nummer;
            if (!string.IsNullOrEmpty(iban)) sb.Append(Environment.NewLine + "IBAN: " + iban);
            if (!string.IsNullOrEmpty(a.Betrag.Wert)) sb.Append(Environment.NewLine + "Betrag: " + a.Betrag.Wert + " " + a.Betrag.Waehrung);
            if (!string.IsNullOrEmpty(a.Verwendungszweck)) sb.Append(Environment.NewLine + "Verwendungszweck: " + a.Verwendungszweck);
            return sb.ToString();
        }

        /// <summary>Die Challenge ohne HTML: Zeilenumbrüche für br und p, sonst ohne Tags.</summary>
        internal static string OhneHtml(string text)
        {
            string s = Regex.Replace(text ?? "", @"<\s*(br|/p)\s*/?>", Environment.NewLine, RegexOptions.IgnoreCase);
            return System.Net.WebUtility.HtmlDecode(Regex.Replace(s, "<[^>]+>", ""));
        }
    }
}
