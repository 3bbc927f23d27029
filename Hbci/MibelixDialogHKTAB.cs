/*
 * Requests the list of TAN media with one HKTAB segment. The segment is wrapped in a PIN/TAN or
 * file-based message depending on Zugang.IsPinTan, and the dialog status is taken from the reply
 * to the second message.
 */
using PublicEvents = Mibelix.Syleno.Hbci.PublicEvents;
using Log    = Mibelix.Syleno.Procs.Log;

namespace Mibelix.Syleno.Hbci
{
    public class MibelixDialogHKTAB : MibelixDialogStandard
    {
        public MibelixDialogHKTAB(MibelixZugang ZugangsDaten) : base(MibelixDialogTyp.TanMediumBez, ZugangsDaten)
        {
        }

        public void Send()
        {
            MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
            MibelixNachricht Msg;

            if (Zugang.IsPinTan) Msg = new MibelixNachrichtPinTan(Zugang, SendData, Bpd);
            else                 Msg = new MibelixNachrichtDatei(Zugang, SendData, Bpd);

            MibelixSegment HKTAB = new MibelixSegment("HKTAB", Bpd);
            // Both values are fixed; nothing passed in by the caller changes them.
            HKTAB.SetValue(Elements.Anzahl_anzuzeigender_TAN_Medien, 0);
            HKTAB.SetValue(Elements.TAN_Medienklasse_4_0           ,"A");

            Msg.Segmente.Add(HKTAB);

            auftrag.AuftragsNachricht = Msg;
            auftrag.Kennung = "HKTAB";
            auftrag.Text = "TAN-Medien abrufen";

            auftrag.AuftragsDaten.Kennung = "HKTAB";

            m_Auftraege.Add(auftrag);
            StartSend();
        }


        public override void ResponseReceived(byte[] data, string msg, MibelixHbciAuftrag Auftr)
        {
            MibelixResponse Resp = new MibelixResponse();
            Resp.ParseResponse(data, Auftr, this);

            // The first reply is parsed but sets no status; only reply number 2 sets Status, and
            // any later reply is only parsed.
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
