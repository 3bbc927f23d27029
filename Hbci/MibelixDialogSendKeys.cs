/*
 * Builds and sends one message that carries the user's public keys, then handles the reply. Send
 * puts an HKIDN identification segment first and then has AddAllKeys append HKSAK key segments,
 * taking the chip-card or file path according to Zugang.Medium. Each HKSAK segment is built by
 * AddKey from a tKey taken from SecMed.secMedium. If any key segment cannot be built, the message
 * is dropped and SendFinished is called. Otherwise the message is wrapped in a MibelixHbciAuftrag,
 * queued in m_Auftraege and sent through StartSend. ResponseReceived parses the reply and ends the
 * dialog early only in one narrow case.
 */
using System;
using Mibelix.Syleno.Misc;
using Mibelix.Syleno.Procs;
namespace Mibelix.Syleno.Hbci
{
    public class MibelixDialogSendKeys : MibelixDialogBase
    {

        /// <summary>
        /// Passes MibelixDialogTyp.SendKeys to the base constructor, along with the access data and
        /// security medium that every method below reads.
        /// </summary>
        public MibelixDialogSendKeys(MibelixZugang ZugangsDaten, Syleno.Crypt.MibelixSecMed secMed) : base(MibelixDialogTyp.SendKeys, ZugangsDaten, secMed)
        {

        }
        /// <summary>
        /// The segment order is fixed by the calls below: HKIDN, then the encryption key, then the
        /// RDH-7 chip key if present, then the signing key.
        /// </summary>
        public void Send()
        {
            MibelixNachricht Msg = new MibelixNachrichtDatei(Zugang, SendData, Bpd);
            MibelixSegment HKIDN = new MibelixSegment("HKIDN", Bpd);
            // Element _121 holds the fixed value 280 and the BLZ; AddKey starts every key name
            // with the same two parts.
            HKIDN.SetValue(Elements._121, SubElements._110, "280");
            HKIDN.SetValue(Elements._121, SubElements._104, Zugang.BLZ);
            HKIDN.SetValue(Elements._126, Zugang.KundenID);
            HKIDN.SetValue(Elements._127, "0");
            HKIDN.SetValue(Elements._128, "1");
            Msg.Segmente.Add(HKIDN);

            // AddAllKeys may already have appended some segments before it fails; the whole
            // message is then discarded unsent.
            if (!AddAllKeys(Msg))
            {
                Log.Add("Send.AddHKSAK = false");
                SendFinished();
            }
            else
            {
                MibelixHbciAuftrag Auftr = new MibelixHbciAuftrag();
                Auftr.AuftragsNachricht = Msg;
                Auftr.Text = "Schlüssel senden";
                m_Auftraege.Add(Auftr);
                StartSend();
            }
        }

        /// <summary>
        /// Auftr.Status is read only after ParseResponse has processed the data. The dialog is
        /// finished here only for the first message, the BLZ 70020270 and an error status; every
        /// other reply needs no further action in this method.
        /// </summary>
        public override void ResponseReceived(byte[] data, string msg, MibelixHbciAuftrag Auftr)
        {
            MibelixResponse Resp = new MibelixResponse();
            Resp.ParseResponse(data, Auftr, this);
            if (SendData.NachrichtenNr == 1)
            {
                if (Zugang.BLZ == "70020270" && Auftr.Status == MibelixHbciStatus.Error)
                {
                    SendFinished();
                }
            }
        }
        /// <summary>
        /// Chip cards take a path that can add an extra key and a certificate, and all other media
        /// take the file path.
        /// </summary>
        private bool AddAllKeys(MibelixNachrichtBase msg)
        {
            if (Zugang.Medium == HbMedium.Chipkarte)
            {
                return AddHKSAK_Chip(msg);
            }
            else
            {
                return AddHKSAK_Datei(msg);
            }

        }
        /// <summary>
        /// Works with short-circuit logic: if the encryption key segment cannot be built, the
        /// signing key is not attempted. No certificate is attached on this path.
        /// </summary>
        protected bool AddHKSAK_Datei(MibelixNachrichtBase msg)
        {
            Log.Add("AddHKSAK: Start");
            if (Add_HKSAK_Crypt(msg))
            {
                Log.Add("AddHKSAK: Add Sign");
                if (Add_HKSAK_Sign(msg, false))
                {
                    Log.Add("AddHKSAK: Return = true");
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Under RDH_7 the KE key segment goes between the encryption and signing segments, and the
        /// signing segment also carries the card certificate.
        /// </summary>
        protected bool AddHKSAK_Chip(MibelixNachrichtBase msg)
        {
            bool RDH7 = Zugang.Modus == HbSecModus.RDH_7;
            Log.Add("AddHKSAK: Start");
            if (Add_HKSAK_Crypt(msg))
            {
                if (Zugang.Modus == HbSecModus.RDH_7)
                {
                    Log.Add("RDH-7 : KE und Zertifikat hinzufügen");
                    if (!Add_HKSAK_KE(msg))
                    {
                        Log.Add("AddHKSAK_KE: Return = false");
                        return false;
                    }
                }
                Log.Add("AddHKSAK: Add Sign");
                if (Add_HKSAK_Sign(msg, RDH7))
                {
                    Log.Add("AddHKSAK: Return = true");
                    return true;
                }
            }
            return false;
        }
        private bool Add_HKSAK_Crypt(MibelixNachrichtBase msg)
        {
            MibelixSegment seg = Get_HKSAK_Crypt();
            if (seg != null)
            {
                msg.Segmente.Add(seg);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// When addZertifikat is true, the certificate bytes read from the chip card are stored in
        /// element _282 with sub-element _223 set to "3".
        /// </summary>
        private bool Add_HKSAK_Sign(MibelixNachrichtBase msg, bool addZertifikat)
        {
            MibelixSegment seg = Get_HKSAK_Sign();
            if (seg != null)
            {
                if (addZertifikat)
                {
                    int size = 0;
                    seg.SetValue(Elements._282, SubElements._223, "3");
                    seg.SetBinaryValue(Elements._282, SubElements._87, SecMed.Chipcard.GetCertificate(ref size));
                }

                msg.Segmente.Add(seg);
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Uses the UserKE key with type "D"; a missing public key is logged and treated as
        /// failure.
        /// </summary>
        private bool Add_HKSAK_KE(MibelixNachrichtBase msg)
        {
            tKey TmpKey = SecMed.secMedium.UserKE;
            if (TmpKey.PublicKey != null)
            {
                MibelixSegment seg = AddKey(TmpKey, "D");
                if (seg != null)
                {
                    msg.Segmente.Add(seg);
                    return true;
                }
                else
                    return false;
            }
            else
            {
                Log.Add("Add_HKSAK_KE: UserKE == null");
                return false;
            }
        }
        /// <summary>
        /// A null return, caused by a missing public key, is what makes Add_HKSAK_Crypt report
        /// failure.
        /// </summary>
        protected MibelixSegment Get_HKSAK_Crypt()
        {
            tKey TmpKey = SecMed.secMedium.UserCrypt;
            if (TmpKey.PublicKey != null)
            {
                return AddKey(TmpKey, "V");
            }
            else
            {
                Log.Add("Get_HKSAK_Crypt: UserCrypt == null");
                return null;
            }
        }
        /// <summary>
        /// Same pattern as Get_HKSAK_Crypt, but for the UserSign key with type "S".
        /// </summary>
        protected MibelixSegment Get_HKSAK_Sign()
        {
            tKey TmpKey = SecMed.secMedium.UserSign;
            if (TmpKey.PublicKey != null)
            {
                return AddKey(TmpKey, "S");
            }
            else
            {
                Log.Add("Get_HKSAK_Sign: UserSign == null");
                return null;
            }
        }
        /// <summary>
        /// Builds one HKSAK segment. Example: BLZ "12345678", user "abc", typ "S", Nummer "1",
        /// Version "2" gives the key name "280:12345678:abc:S:1:2". Zugang.Verfahren has its
        /// hyphens turned into colons, so "RDH-10" becomes "RDH:10".
        /// </summary>
        private MibelixSegment AddKey(tKey key, string typ)
        {
            byte[] e = { 0x01, 0x00, 0x01 };
            string Version = key.Version;
            string Nummer = key.Nummer;
            string KeyName = "280:" + Zugang.BLZ + ":" + Zugang.Benutzerkennung + ":" + typ + ":" + Nummer + ":" + Version;
            MibelixSegment seg = new MibelixSegment("HKSAK", Bpd);
            seg.SetValue(Elements._147, 2);
            seg.SetValue(Elements._87, 112);
            seg.SetValue(Elements._205, Zugang.Verfahren.Replace("-", ":"));
            seg.SetValue(Elements._191, KeyName);
            // Type "V" gets code 5, and all other types ("S", "D") get code 6.
            if (typ == "V")
            {
                seg.SetValue(Elements._190, SubElements._237, "5");
            }
            else
            {
                seg.SetValue(Elements._190, SubElements._237, "6");
            }
            // On chip cards, "D" gets 17, "S" gets 19 under RDH_7 or RDH_10 and 18 otherwise, and
            // any other type ("V") gets 18. File media always get 2.
            if (Zugang.Medium == HbMedium.Chipkarte)
            {
                switch (typ)
                {
                    case "D":
                        seg.SetValue(Elements._190, SubElements._156, "17");
                        break;
                    case "S":
                        if (Zugang.Modus == HbSecModus.RDH_7 || Zugang.Modus == HbSecModus.RDH_10)
                        {
                            seg.SetValue(Elements._190, SubElements._156, "19");
                        }
                        else
                        {
                            seg.SetValue(Elements._190, SubElements._156, "18");
                        }
                        break;
                    default:
                        seg.SetValue(Elements._190, SubElements._156, "18");
                        break;
                }
            }
            else
            {
                seg.SetValue(Elements._190, SubElements._156, "2");
            }
            // The public key bytes and the fixed three-byte value e are written as binary
            // sub-elements, each next to its fixed code.
            seg.SetValue(Elements._190, SubElements._231, "10");
            seg.SetBinaryValue(Elements._190, SubElements._143, key.PublicKey);
            seg.SetValue(Elements._190, SubElements._31, "12");
            seg.SetBinaryValue(Elements._190, SubElements._71, e);
            seg.SetValue(Elements._190, SubElements._30, "13");

            return seg;
        }
    }
}
