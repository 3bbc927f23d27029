/*
 * Sends an HKPAE segment carrying the new PIN plus a process-4 HKTAN segment for the active TAN
 * procedure. Status is taken from the reply to the HKPAE order, and after sending, the stored PIN
 * is replaced depending on that status.
 */
using PublicEvents = Mibelix.Syleno.Hbci.PublicEvents;
using Log    = Mibelix.Syleno.Procs.Log;


namespace Mibelix.Syleno.Hbci
{
    public class MibelixDialogPinAendern : MibelixDialogStandard
    {
        public MibelixDialogPinAendern(MibelixZugang ZugangsDaten) : base(ZugangsDaten)
        {
        }

        public void Send(string neuePin)
        {
            MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
            MibelixNachricht Msg;

            if (Zugang.IsPinTan) Msg = new MibelixNachrichtPinTan(Zugang, SendData, Bpd);
            else                 Msg = new MibelixNachrichtDatei(Zugang, SendData, Bpd);

            MibelixSegment HKPAE = new MibelixSegment("HKPAE", Bpd);
            HKPAE.SetValue(Elements.PIN_neu, neuePin);

            Msg.Segmente.Add(HKPAE);

            // Set unconditionally here, but WerteAusHITAN may still change it when the bank's
            // HITAN arrives.
            auftrag.HasTanToSend = true;    // immer

            // When the BPD require it at version 6 or higher, MakeHKTAN4 puts "HKPAE" into the
            // business-case field.
            MibelixSegment Seg = clsTAN.MakeHKTAN4(Bpd, "HKPAE", AktivesTANVerfahren, Zugang);
            if (Seg == null)
            {
                Log.Add("HKTAN-Segment = null !!");
            }
            else
            {
                Msg.Segmente.Add(Seg);
            }

            auftrag.AuftragsNachricht = Msg;
            auftrag.Kennung = "HKPAE";
            auftrag.Text = "PIN-Änderung";

            auftrag.AuftragsDaten.Kennung = "HKPAE";

            m_Auftraege.Add(auftrag);
            StartSend();
            // Hat die Bank die neue PIN angenommen, gilt sie für den Zugang.
            if (Status >= MibelixHbciStatus.Warning) Zugang.PIN = neuePin;
        }


        public override void ResponseReceived(byte[] data, string msg, MibelixHbciAuftrag Auftr)
        {
            MibelixResponse Resp = new MibelixResponse();
            Resp.ParseResponse(data, Auftr, this);

            // After the first message, only the reply whose order is HKPAE sets Status; replies to
            // other orders in the dialog leave it unchanged.
            if (SendData.NachrichtenNr == 1)
            {
            }
            else if (Auftr.Kennung == "HKPAE")
            {
                Status = Auftr.Status;
            }
        }
    }
}
