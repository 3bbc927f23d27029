/*
 * Base for dialogs that fetch the bank's keys without a user identity. It builds the pair of
 * anonymous HKISA segments that derived dialogs append to their messages. After a reply, it reads
 * the status and the bank key length from the parsed order.
 */
using System;

using PublicEvents = Mibelix.Syleno.Hbci.PublicEvents;
using Log    = Mibelix.Syleno.Procs.Log;


namespace Mibelix.Syleno.Hbci
{
    public class MibelixDialogBankKeysBase : MibelixDialogBase
    {
        public MibelixDialogBankKeysBase(MibelixDialogTyp typ, MibelixZugang ZugangsDaten) : base(typ, ZugangsDaten)
        {
        }

        /// <summary>
        /// ParseResponse runs for every reply, but Status and Zugang.KeyLen are only set when
        /// SendData.NachrichtenNr is 1.
        /// </summary>
        public override void ResponseReceived(byte[] data, string msg, MibelixHbciAuftrag Auftr)
        {
            Log.Add("DialogBankKeys: ResponseReceived: Start");

            MibelixResponse Resp = new MibelixResponse();
            Resp.ParseResponse(data, Auftr, this);

            if (SendData.NachrichtenNr == 1)
            {
                Status = Auftr.Status;
                Log.Add("DialogBankKeys: ResponseReceived: Status = " + Status.ToString());

                // The length comes from the order's answer message that ParseResponse filled just
                // above. It is stored on the access object, so other code holding that same object
                // sees it.
                Zugang.KeyLen = SecMed.Disk.LengthBankKeys(Auftr.AntwortNachricht);
                Log.Add("DialogBankKeys: ResponseReceived: KeyLen = " + Zugang.KeyLen.ToString());
            }
        }

        // Band 3: 4.3.1 Vorbereitung des Dialogsystems
        // Ein Anonymer-Anonymer-Dialog kann mit folgenden Segmentfolgen durchgeführt werden:
        //   HKIDN, HKVVB, HKISA
        // Die Verfahrensangabe in der Signaturkopf ist hier auch mit Blanko (Länge 0) zu belegen.
        protected bool AddHKISA_Anonym(MibelixNachrichtBase msg)
        {
            // The encryption HKISA is added first and the signature HKISA after it. The signature
            // segment is only tried once the crypt one was added, and the return value only
            // reports whether the crypt segment was added.
            MibelixSegment hkisa;
            hkisa = Get_HKISA_Crypt_Anonym();
            if (hkisa != null)
            {
                msg.Segmente.Add(hkisa);
                MibelixSegment hkisaSign;
                hkisaSign = Get_HKISA_Sign_Anonym();
                if (hkisaSign != null)
                {
                    msg.Segmente.Add(hkisaSign);
                }
                return true;
            }

            else return false;
        }


        protected MibelixSegment Get_HKISA_Crypt_Anonym()
        {
            // The country code 280 (as in HKIDN), the bank code and a fixed customer system id
            // form the key name. For example, BLZ "12345678" gives
            // "280:12345678:9999999999:V:999:999", and the signature variant below differs only in
            // the V/S field.
            string encryptionKennung = "280:" + Zugang.BLZ + ":9999999999:V:999:999";

            MibelixSegment UserSignSeg = new MibelixSegment("HKISA", Bpd);

            UserSignSeg.SetValue(Elements.Sicherheitsapplikation_Kennung, 2);
            UserSignSeg.SetValue(Elements.Sicherheitsapplikation, 124);
            UserSignSeg.SetValue(Elements.Sicherheitsverf_PIN, Zugang.Verfahren.Replace("-", ":"));
            UserSignSeg.SetValue(Elements.Kennung_Zertstelle_Verschluesselung, encryptionKennung);

            return UserSignSeg;
        }


        protected MibelixSegment Get_HKISA_Sign_Anonym()
        {
            string signKennung = "280:" + Zugang.BLZ + ":9999999999:S:999:999";

            MibelixSegment UserSignSeg = new MibelixSegment("HKISA", Bpd);

            UserSignSeg.SetValue(Elements.Sicherheitsapplikation_Kennung, 2);
            UserSignSeg.SetValue(Elements.Sicherheitsapplikation, 124);
            UserSignSeg.SetValue(Elements.Sicherheitsverf_PIN, Zugang.Verfahren.Replace("-", ":"));
            UserSignSeg.SetValue(Elements.Kennung_Zertstelle_Verschluesselung, signKennung);

            return UserSignSeg;
        }
    }
}
