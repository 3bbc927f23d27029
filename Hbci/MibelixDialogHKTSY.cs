/*
 * Builds one HKTSY order from the four card and TAN values set on the instance. It wraps them in a
 * PIN/TAN or file-based message depending on Zugang.IsPinTan, queues the order and starts sending.
 * Status comes from the reply to the second message.
 */
namespace Mibelix.Syleno.Hbci
{
    //----------------------------------------------------------------------------------------------------
    //
    // Dialog: MibelixDialogHKTSY
    //
    // Funktion      : zum Synchronisieren des TAN-Generators
    //
    //----------------------------------------------------------------------------------------------------
    public class MibelixDialogHKTSY : MibelixDialogStandard
    {
        /// <summary>
        /// These four properties are only read inside Send, so they must be set before it is
        /// called; any left unset are passed to SetValue as null.
        /// </summary>
        public string KartenNummer { get; set; }
        public string KartenFolgeNummer { get; set; }
        public string ATC { get; set; }
        public string TAN { get; set; }

        public MibelixDialogHKTSY(MibelixZugang ZugangsDaten) : base(ZugangsDaten)
        {
        }

        public void Send()
        {
            MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
            MibelixNachricht Msg;

            if (Zugang.IsPinTan) Msg = new MibelixNachrichtPinTan(Zugang, SendData, Bpd);
            else                 Msg = new MibelixNachrichtDatei(Zugang, SendData, Bpd);

            MibelixSegment HKTsy = new MibelixSegment("HKTSY", Bpd);

            HKTsy.SetValue(Elements.ATC_Cryptogramm, this.ATC);
            HKTsy.SetValue(Elements.TAN, this.TAN);
            HKTsy.SetValue(Elements.TAN_Kartennummer, this.KartenNummer);
            HKTsy.SetValue(Elements.TAN_Kartenfolgenummer, this.KartenFolgeNummer);

            Msg.Segmente.Add(HKTsy);

            auftrag.AuftragsNachricht = Msg;
            auftrag.Kennung = "HKTSY";
            auftrag.Text = "TAN-Generator synchronisieren";
            auftrag.AuftragsDaten.Kennung = "HKTSY";
            m_Auftraege.Add(auftrag);
            StartSend();
        }


        public override void ResponseReceived(byte[] data, string msg, MibelixHbciAuftrag Auftr)
        {
            MibelixResponse Resp = new MibelixResponse();
            Resp.ParseResponse(data, Auftr, this);

            // Reply 1 is only parsed, reply 2 supplies Status, and later replies are only parsed.
            if (SendData.NachrichtenNr == 1)
            {
            }
            else if (SendData.NachrichtenNr == 2)
            {
                Status = Auftr.Status;
            }
        }
    }
}
