/*
 * Sends one anonymous message asking the bank for its keys. The message holds HKIDN with a
 * placeholder customer system id and zeroed status/version, HKVVB with product data, then the two
 * anonymous HKISA segments. These are queued as a single order and sent, and the inherited
 * ResponseReceived evaluates the reply.
 */
using PublicEvents = Mibelix.Syleno.Hbci.PublicEvents;
using Log    = Mibelix.Syleno.Procs.Log;

namespace Mibelix.Syleno.Hbci
{
    public class MibelixDialogBankKeysLength : MibelixDialogBankKeysBase
    {
        private MibelixHbciAuftrag DlgInit;


        public MibelixDialogBankKeysLength(MibelixZugang ZugangsDaten) : base(MibelixDialogTyp.BankKeysLength, ZugangsDaten)
        {
        }


        public void Send()
        {
            AuftragAktuell = new MibelixHbciAuftrag();

            // Unlike the other dialogs, Zugang is assigned after construction instead of being
            // passed to the constructor.
            MibelixNachricht Msg = new MibelixNachrichtDatei(SendData, Bpd);
            Msg.Zugang = Zugang;

            MibelixSegment IdnSeg = new MibelixSegment("HKIDN", Bpd);
            IdnSeg.SetValue(Elements.Kreditinstitutskennung                , SubElements.Landeskennung          , "280");
            IdnSeg.SetValue(Elements.Kreditinstitutskennung                , SubElements.Bankleitzahl            , Zugang.BLZ);
            IdnSeg.SetValue(Elements.Kundensystemkennung                   , "9999999999");
            IdnSeg.SetValue(Elements.Kundensystemstatus, "0");
            IdnSeg.SetValue(Elements.HBCI_Version                          , "0");

            Msg.Segmente.Add(IdnSeg);

            MibelixSegment VerbSeg = new MibelixSegment("HKVVB", Bpd);
            VerbSeg.SetValue(Elements.Bankparameterversion, 0);
            VerbSeg.SetValue(Elements.Userparameterversion, 0);
            VerbSeg.SetValue(Elements.Sprachkennung       , 1);
            VerbSeg.SetValue(Elements.ProdBez             , "PRODUCT-REGISTRATION-ID");
            VerbSeg.SetValue(Elements.ProdVer             , Globals.Produktversion);

            Msg.Segmente.Add(VerbSeg);

            // The return value is ignored; without a crypt HKISA segment the message would go out
            // with only HKIDN and HKVVB.
            AddHKISA_Anonym(Msg);

            MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();

            auftrag.AuftragsNachricht = Msg;

            auftrag.Text = "Bankschlüssel abrufen - Länge bestimmen";

            // AuftragAktuell, set at the top, is a separate new order; this one is queued and then
            // StartSend is called.
            m_Auftraege.Add(auftrag);
            StartSend();
        }
    }
}
