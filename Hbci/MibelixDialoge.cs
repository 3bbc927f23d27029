/*
 * Dialog subclasses of MibelixDialogBase. Each one decides which orders go into m_Auftraege before
 * it calls StartSend, and how Status follows from each parsed response. Every ResponseReceived
 * override calls the base parser first and only then sets Status, often keyed on
 * SendData.NachrichtenNr; Sende increments that number before sending, so 1 is the answer to the
 * first message. Standard-based dialogs turn on MitInit and shape the init message through the
 * KundensystemId, InitErgaenzen and ParameterVersionen hooks. The anonymous dialog builds its
 * first message itself with the static AnonymIdn and AnonymVvb, which the bank-key dialog reuses.
 */
using Mibelix.Syleno.Parser;

namespace Mibelix.Syleno.Hbci
{
    /// <summary>
    /// Dialog mit Kundenkennung: Dialoginitialisierung (HKIDN, HKVVB, bei PIN/TAN HKTAN Prozess 4),
    /// dann die Aufträge in Auftraege (Aufträge ohne Nachricht werden aus ihren Auftragsdaten
    /// erzeugt), dann das Dialogende. Status ist der schlechteste Status der Aufträge.
    /// </summary>
    public class MibelixDialogStandard : MibelixDialogBase
    {
        public MibelixDialogStandard(MibelixZugang ZugangsDaten) : base(MibelixDialogTyp.Standard, ZugangsDaten)
        {
        }

        public MibelixDialogStandard(MibelixDialogTyp typ, MibelixZugang ZugangsDaten) : base(typ, ZugangsDaten)
        {
        }

        public MibelixDialogStandard(MibelixDialogTyp typ, MibelixZugang ZugangsDaten, Syleno.Crypt.MibelixSecMed secMed) : base(typ, ZugangsDaten, secMed)
        {
        }

        /// <summary>
        /// With true, StartSend puts the HKIDN/HKVVB init order at index 0, so the caller's orders
        /// start at index 1 and the init answer is message 1.
        /// </summary>
        protected override bool MitInit
        {
            get { return true; }
        }

        public void Send()
        {
            StartSend();
        }

        public override void ResponseReceived(byte[] data, string msg, MibelixHbciAuftrag Auftr)
        {
            base.ResponseReceived(data, msg, Auftr);
            // The init answer (message 1) and HKEND are skipped. Status takes the first order
            // status it sees, then only a smaller enum value, so the lowest status among the
            // orders remains. A TAN message is sent for the same order, so its answer re-enters
            // here with that order and can lower Status again.
            if (SendData.NachrichtenNr > 1 && Auftr.Kennung != "HKEND" && (Status == MibelixHbciStatus.Unsent || Auftr.Status < Status))
            {
                Status = Auftr.Status;
            }
        }
    }

    /// <summary>
    /// Anonymer Dialog (Kunden-ID 9999999999, ohne Signatur): holt die BPD der Bank.
    /// </summary>
    public class MibelixDialogAnonym : MibelixDialogBase
    {
        public MibelixDialogAnonym(MibelixZugang ZugangsDaten) : base(MibelixDialogTyp.Anonym, ZugangsDaten)
        {
        }

        /// <summary>
        /// MitInit stays false, so this single order's message carries the anonymous HKIDN and
        /// HKVVB itself; the order has no Kennung.
        /// </summary>
        public void Send()
        {
            MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
            auftrag.Typ = MibelixAuftragsTyp.Anonym;
            auftrag.Text = "Bankparameter anonym abrufen";
            MibelixNachricht msg = NeueNachricht();
            msg.Segmente.Add(AnonymIdn(this));
            msg.Segmente.Add(AnonymVvb(this));
            auftrag.AuftragsNachricht = msg;
            m_Auftraege.Add(auftrag);
            StartSend();
        }

        public override void ResponseReceived(byte[] data, string msg, MibelixHbciAuftrag Auftr)
        {
            base.ResponseReceived(data, msg, Auftr);
            // Only the first answer sets Status; answers to later messages, such as the dialog
            // end, leave it unchanged.
            if (SendData.NachrichtenNr == 1) Status = Auftr.Status;
        }

        /// <summary>
        /// Country code 280 and the bank code identify the bank; customer ID 9999999999 with system
        /// ID 0 marks the dialog as anonymous. The last element is "0", where the named init in the
        /// base class sets "1".
        /// </summary>
        internal static MibelixSegment AnonymIdn(MibelixDialogBase dlg)
        {
            MibelixSegment idn = new MibelixSegment("HKIDN", dlg.Bpd);
            idn.SetValue(Elements._121, SubElements._110, "280");
            idn.SetValue(Elements._121, SubElements._104, dlg.Zugang.BLZ);
            idn.SetValue(Elements._126, "9999999999");
            idn.SetValue(Elements._127, "0");
            idn.SetValue(Elements._128, "0");
            return idn;
        }

        /// <summary>
        /// Both parameter versions are 0, so the bank sends its current BPD. The product string
        /// repeats the base class constant because that constant is private there.
        /// </summary>
        internal static MibelixSegment AnonymVvb(MibelixDialogBase dlg)
        {
            MibelixSegment vvb = new MibelixSegment("HKVVB", dlg.Bpd);
            vvb.SetValue(Elements.Bankparameterversion, 0);
            vvb.SetValue(Elements.Userparameterversion, 0);
            vvb.SetValue(Elements.Sprachkennung, 0);
            vvb.SetValue(Elements.ProdBez, "PRODUCT-REGISTRATION-ID");
            vvb.SetValue(Elements.ProdVer, Globals.Produktversion);
            return vvb;
        }
    }

    /// <summary>
    /// Synchronisierung (HKSYN Modus 0 in der Dialoginitialisierung mit Kundensystem-ID 0): die
    /// Bank vergibt eine neue Kundensystem-ID (HISYN). Erfolgreich ist der Status Completed.
    /// </summary>
    public class MibelixDialogSync : MibelixDialogStandard
    {
        public MibelixDialogSync(MibelixZugang ZugangsDaten) : base(MibelixDialogTyp.Sync, ZugangsDaten)
        {
        }

        public MibelixDialogSync(MibelixZugang ZugangsDaten, Syleno.Crypt.MibelixSecMed secMed) : base(MibelixDialogTyp.Sync, ZugangsDaten, secMed)
        {
        }

        /// <summary>
        /// Returns "0" whatever ID the access or the config file holds, so HKIDN asks for no
        /// existing customer system ID.
        /// </summary>
        internal override string KundensystemId()
        {
            return "0";
        }

        /// <summary>
        /// Appended after HKIDN, HKVVB and, for PIN/TAN, HKTAN, so the synchronisation rides in the
        /// init message.
        /// </summary>
        protected override void InitErgaenzen(MibelixNachricht msg)
        {
            MibelixSegment syn = new MibelixSegment("HKSYN", Bpd);
            syn.SetValue(Elements.Synchronisierungsmodus, 0);
            msg.Segmente.Add(syn);
        }

        public override void ResponseReceived(byte[] data, string msg, MibelixHbciAuftrag Auftr)
        {
            base.ResponseReceived(data, msg, Auftr);
            // Message 1 is the init containing HKSYN. The Standard override has skipped it, so
            // only this branch sets Status from that answer.
            if (SendData.NachrichtenNr == 1)
            {
                // Any status at or above Warning counts as success and becomes Completed; a lower
                // one is kept as it is.
                Status = Auftr.Status >= MibelixHbciStatus.Warning ? MibelixHbciStatus.Completed : Auftr.Status;
            }
        }
    }

    /// <summary>
    /// Parameter aktualisieren: Dialoginitialisierung mit BPD- und UPD-Version 0, damit die Bank
    /// beide neu schickt, und, wenn die Bank ihn kennt, HKSPA für IBAN und BIC der Konten.
    /// </summary>
    public class MibelixDialogParams : MibelixDialogStandard
    {
        public MibelixDialogParams(MibelixZugang ZugangsDaten) : base(MibelixDialogTyp.Parameter, ZugangsDaten)
        {
        }

        public MibelixDialogParams(MibelixZugang ZugangsDaten, Syleno.Crypt.MibelixSecMed secMed) : base(MibelixDialogTyp.Parameter, ZugangsDaten, secMed)
        {
        }

        /// <summary>
        /// With both versions 0, the bank sends BPD and UPD again even if the stored ones are
        /// current.
        /// </summary>
        protected override int[] ParameterVersionen()
        {
            return new[] { 0, 0 };
        }

        /// <summary>
        /// "new" hides MibelixDialogStandard.Send, so a call through a MibelixDialogStandard
        /// reference runs the plain Send without HKSPA. Without HKSPA in the BPD, only init and
        /// dialog end are sent, and the init order then decides Status.
        /// </summary>
        public new void Send()
        {
            if (Bpd.GVs.IsAllowed("HKSPA"))
            {
                MibelixHbciAuftrag spa = new MibelixHbciAuftrag();
                spa.Kennung = "HKSPA";
                spa.Text = HbciSegmente.GetSegmentText("HKSPA");
                MibelixNachricht msg = NeueNachricht();
                msg.Segmente.Add(new MibelixSegment("HKSPA", Bpd));
                spa.AuftragsNachricht = msg;
                m_Auftraege.Add(spa);
            }
            StartSend();
        }
    }

    /// <summary>
    /// Bankschlüssel abrufen (anonym, HKIDN/HKVVB/HKISA): die Antwort schreibt die öffentlichen
    /// Schlüssel der Bank in das Sicherheitsmedium (SecMed).
    /// </summary>
    public class MibelixDialogBankKeys : MibelixDialogBankKeysBase
    {
        public MibelixDialogBankKeys(MibelixZugang ZugangsDaten) : base(MibelixDialogTyp.BankKeys, ZugangsDaten)
        {
        }

        public void Send()
        {
            // Builds a MibelixNachrichtDatei directly instead of calling NeueNachricht, so the
            // message type does not depend on IsPinTan.
            MibelixNachricht msg = new MibelixNachrichtDatei(Zugang, SendData, Bpd);
            msg.Segmente.Add(MibelixDialogAnonym.AnonymIdn(this));
            msg.Segmente.Add(MibelixDialogAnonym.AnonymVvb(this));
            AddHKISA_Anonym(msg);
            MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
            auftrag.AuftragsNachricht = msg;
            auftrag.Text = "Bankschlüssel abrufen";
            m_Auftraege.Add(auftrag);
            StartSend();
        }
    }

    /// <summary>
    /// Schlüssel sperren (HKSSP): sperrt die Schlüssel des Sicherheitsmediums bei der Bank.
    /// Erfolgreich ist der Status Completed.
    /// </summary>
    public class MibelixDialogSchluesselSperren : MibelixDialogStandard
    {
        public MibelixDialogSchluesselSperren(MibelixZugang ZugangsDaten) : base(MibelixDialogTyp.SchluessenSperren, ZugangsDaten)
        {
        }

        public new void Send()
        {
            // When there is no security medium, sign is null and key number and version both fall
            // back to "1" below.
            Misc.tKey sign = SecMed == null ? null : SecMed.secMedium.UserSign;
            // Verfahren split at '-' gives the profile: "RDH-2" becomes "RDH:2", and "RDH" without
            // a second part becomes "RDH:1".
            string[] verfahren = Zugang.Verfahren.Split('-');
            MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
            auftrag.Kennung = "HKSSP";
            auftrag.Text = HbciSegmente.GetSegmentText("HKSSP");
            MibelixNachricht msg = NeueNachricht();
            // Nachrichtenbeziehung, Funktionstyp 130 (Sperrung), Profil, Schlüsselname, Sperrgrund 1 (Schlüssel kompromittiert)
            msg.Segmente.Add(MibelixSegment.Roh("HKSSP", 3, "2", "", "130", verfahren[0] + ":" + (verfahren.Length > 1 ? verfahren[1] : "1"),
                "280:" + Zugang.BLZ + ":" + Globals.EntwerteString(Zugang.Benutzerkennung) + ":S:" + (sign == null ? "1" : sign.Nummer) + ":" + (sign == null ? "1" : sign.Version),
                "1"));
            auftrag.AuftragsNachricht = msg;
            m_Auftraege.Add(auftrag);
            StartSend();
        }

        public override void ResponseReceived(byte[] data, string msg, MibelixHbciAuftrag Auftr)
        {
            base.ResponseReceived(data, msg, Auftr);
            // Runs after the Standard override, which may have lowered Status; an HKSSP answer at
            // Warning or above replaces it with Completed.
            if (Auftr.Kennung == "HKSSP" && Auftr.Status >= MibelixHbciStatus.Warning) Status = MibelixHbciStatus.Completed;
        }
    }

    /// <summary>
    /// Bestand der SEPA-Lastschriften eines Kontos abrufen (HKDSB); die Antwortsegmente stehen
    /// danach in Auftraege[1].AntwortSegmente.
    /// </summary>
    public class MibelixDialogLastWiderspruch : MibelixDialogStandard
    {
        /// <summary>
        /// The account whose direct-debit holdings SendGetBestand requests; the caller sets it
        /// once, in the constructor.
        /// </summary>
        private readonly MibelixKonto mKonto;

        public MibelixDialogLastWiderspruch(MibelixZugang ZugangsDaten, MibelixKonto konto) : base(MibelixDialogTyp.Standard, ZugangsDaten)
        {
            mKonto = konto;
        }

        public void SendGetBestand()
        {
            MibelixHbciAuftrag auftrag = new MibelixHbciAuftrag();
            auftrag.Kennung = "HKDSB";
            auftrag.Text = HbciSegmente.GetSegmentText("HKDSB");
            auftrag.AuftragsDaten.Kennung = "HKDSB";
            auftrag.AuftragsDaten.Konto = mKonto;
            MibelixNachricht msg = NeueNachricht();
            MibelixSegment dsb = new MibelixSegment("HKDSB", Bpd);
            // The account is identified by IBAN and BIC only.
            dsb.SetValue(Elements.CAccountId, SubElements.CIban, mKonto.IBAN);
            dsb.SetValue(Elements.CAccountId, SubElements.CBic, mKonto.BIC);
            msg.Segmente.Add(dsb);
            // For PIN/TAN, when the BPD demand a TAN for HKDSB, the HKTAN process 4 segment
            // travels in the same message as HKDSB.
            if (Zugang.IsPinTan && Bpd.TANIsNeeded("HKDSB"))
            {
                msg.Segmente.Add(clsTAN.MakeHKTAN4(Bpd, "HKDSB", AktivesTANVerfahren, Zugang));
            }
            auftrag.AuftragsNachricht = msg;
            m_Auftraege.Add(auftrag);
            // With the init order at index 0, this order lands at index 1, which is why its answer
            // segments are read from Auftraege[1].
            StartSend();
        }
    }
}
