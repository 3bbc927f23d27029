/*
 * Turns a bank's raw reply to an HBCI/FinTS order into parsed segments and spreads their content
 * over the dialog's state. ParseResponse first gets a parsed message, either from
 * Globals.DecryptPinTan or from MibelixCrypt using the dialog's security medium, and stops if none
 * comes back. On a dialog's first message it checks for an init error and stores bank keys. It
 * then routes each segment by its identifier to update BPD, UPD, access data, the order's status
 * and error list, or the turnover lists. The helpers share and change the same order, access and
 * error objects, so the order in which segments arrive affects the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mibelix.Syleno.Parser;
using Log = Mibelix.Syleno.Procs.Log;


namespace Mibelix.Syleno.Hbci
{
#pragma warning disable 1591
    /// <summary>
    /// Has no fields: every value it reads or writes belongs to the dialog and the order passed to
    /// ParseResponse.
    /// </summary>
    internal class MibelixResponse
    {
        /// <summary>
        /// Fills Auftr.AntwortNachricht, AntwortSegmente and StatusSegmente and updates the
        /// dialog's access data, BPD, UPD and error list. It returns early, without touching any
        /// segment, when no parsed reply exists or the reply has no segments.
        /// </summary>
        public void ParseResponse(byte[] message, MibelixHbciAuftrag Auftr, MibelixDialogBase dlg)
        {
            // Only HIBPA sets this, so BPD are refreshed and saved at most once per reply, after
            // the loop has added every BPD segment of the reply.
            bool doCheckSaveBPD = false;
            // Zugang and Error are classes, so writes through these locals change the dialog's own
            // objects.
            MibelixZugang Zugang = dlg.Zugang;
            MibelixSendData SendData = dlg.SendData;
            MibelixBPD Bpd = dlg.Bpd;
            MibelixUPD Upd = dlg.Upd;
            MibelixTANVerfahren AktivesTANVerfahren = dlg.AktivesTANVerfahren;
            HbciError Error = dlg.Error;

            // PIN/TAN access, or any dialog without a security medium, takes the Globals path;
            // every other case needs dlg.SecMed to build MibelixCrypt.
            if (Zugang.Modus == Procs.HbSecModus.PinTan || dlg.SecMed == null)
            {
                Auftr.AntwortNachricht = Globals.DecryptPinTan(message, Zugang);
            }
            else
            {
                // Decryption exceptions are logged, not rethrown; the null check below then
                // decides whether parsing goes on.
                try
                {
                    Crypt.MibelixCrypt crypt = new Crypt.MibelixCrypt(dlg.SecMed);
                    MibelixNachrichtBase Antwort = crypt.Decrypt(message);

                    // On a null result the crypt layer's last error is passed to the dialog; the
                    // null is still assigned and stops parsing at the check below.
                    if (Antwort == null)
                    {
                        dlg.DoAbortSend("Decypt: " + Crypt.MibelixError.GetLastError());
                    }

                    Auftr.AntwortNachricht = Antwort;
                }
                catch (Exception ex)
                {
                    Log.Add("ParseResponse: Fehler bei der Entschlüsselung");
                    Log.Add("ParseResponse: " + ex.ToString());
                }
            }


            // Both decryption paths meet here; without a parsed reply nothing below can run.
            if (Auftr.AntwortNachricht == null)
            {
                Log.Error("ParseResponse", "AntwortNachricht = null");
                return;
            }

            Log.Read("entschlüsselt", Auftr.AntwortNachricht.ToString());

            // A reply without segments leaves the order's status and the error list unchanged.
            if (Auftr.AntwortNachricht.Segmente == null || Auftr.AntwortNachricht.Segmente.Count == 0)
            {
                return;
            }


            // Init-error check, bank keys and dialog ID are handled only when NachrichtenNr is 1,
            // the first message of the dialog.
            if (SendData.NachrichtenNr == 1)
            {
                // Runs before the loop below, so it reads StatusSegmente, Status and DialogEnde as
                // they stand before this reply's HIRMG and HIRMS segments are processed.
                CheckDlgInitError(Auftr, dlg);

                // Key-length dialogs skip this; otherwise the medium writes the bank keys from the
                // reply and returns a key length, and only a non-zero length logs the medium's
                // log.
                if (dlg.SecMed != null && dlg.DialogTyp != MibelixDialogTyp.BankKeysLength)
                {
                    Zugang.KeyLen = dlg.SecMed.WriteBankKeys(Auftr.AntwortNachricht);

                    if (Zugang.KeyLen != 0)
                    {
                        Log.Add("WriteBankKeys:");
                        Log.Add(dlg.SecMed.Log);
                        Log.AddNewLine();
                    }
                }
            }


            // Each segment is first collected into AntwortSegmente if it qualifies, then routed by
            // identifier in the switch; both steps apply to the same segment independently.
            foreach (MibelixSegment Seg in Auftr.AntwortNachricht.Segmente)
            {
                // Response-Segmente ohne Response-Daten überspringen
                if (Seg.Elemente != null && Seg.Elemente.Count > 0)
                {
                    // Example: a non-HIRMS segment whose first element has four sub-elements is
                    // collected; one with three or fewer is not.
                    if (Seg.Elemente[0].SubElemente != null && Seg.Elemente[0].SubElemente.Count > 3)
                    {
                        if (Seg.Kennung != HbciSegmente.HIRMS)
                        {
                            Auftr.AntwortSegmente.Add(Seg);
                        }
                    }
                }

                switch (Seg.Kennung)
                {
                    case HbciSegmente.HNHBK:
                        // Only on the first message the header's value at Elements.BezugsSegmentNr
                        // becomes SendData.DialogID, and the dialog-end order is added after that.
                        if (SendData.NachrichtenNr == 1)
                        {
                            SendData.DialogID = Seg.GetValue(Elements.BezugsSegmentNr);
                            dlg.AddDlgEndAuftrag();
                        }
                        break;

                    case HbciSegmente.HIBPA:
                        // A HIBPA replaces the whole BPD: clearing first means BPD segments that
                        // follow in the same reply (default branch) join a fresh set.
                        Bpd.Clear();
                        Bpd.AddSegment(Seg);
                        Bpd.Changed = true;
                        doCheckSaveBPD = true;
                        break;

                    case HbciSegmente.HIRMG:
                        // Message-level status: evaluated for the whole reply, not for a single
                        // sent segment.
                        WerteAusHIRMG(Seg, Auftr, Error, SendData);
                        break;

                    case HbciSegmente.HIRMS:
                        // The status segment is parsed once and used, in this order, for the
                        // error-element search, the order's list and the status rules;
                        // Error.Zugang is set so Show can name the bank.
                        MibelixStatusSegment StatusSeg = new MibelixStatusSegment(Seg);
                        Error.Zugang = dlg.Zugang;
                        BestimmeFehlerElement(StatusSeg, Auftr, Error);
                        Auftr.StatusSegmente.Add(StatusSeg);
                        WerteAusHIRMS(StatusSeg, Auftr, Zugang, Error);
                        break;

                    case HbciSegmente.HISPA:
                        ParseResponseSPA(Auftr, Seg, Upd);
                        break;

                    case HbciSegmente.HIUPA:
                        // HIUPA clears the UPD, so HIUPD segments later in the same reply fill a
                        // fresh set; the new version is copied to the access data and both
                        // UPDChanged and Upd.Changed are set.
                        Upd.Clear();
                        Upd.AddUPA(Seg);
                        Zugang.UPDVersion = Upd.UPDVersion;
                        Zugang.UPDChanged = true;
                        Log.Info("Neue UPD empfangen. Version = " + Upd.UPDVersion);
                        Upd.Changed = true;
                        break;

                    case HbciSegmente.HIUPD:
                        // Appended to the current UPD, which is the freshly cleared one when HIUPA
                        // came earlier in this reply.
                        Upd.AddUPD(Seg);
                        break;

                    case HbciSegmente.HISYN:
                        // The new customer system ID is kept on the access data and also stored
                        // through HbciConfigFile under the BLZ and user ID.
                        MibelixElement Element = Seg.GetElement(Elements.SystemID);
                        Zugang.KundenSystemID = Element.ValueEscaped;
                        Log.Add("Neue KundenSystemID übermittelt: " + Zugang.KundenSystemID);
                        HbciConfigFile.SetKundensystemID(Zugang.BLZ, Zugang.Benutzerkennung, Zugang.KundenSystemID);
                        break;

                    case HbciSegmente.HIKAZ:
                        ParseUmsaetze(Auftr, Seg);
                        break;

                    case HbciSegmente.DIBUM:
                        ParseUmsaetzeDIBUM(Auftr, Seg);
                        break;

                    case HbciSegmente.DIKKU:
                        ParseUmsaetzeDIKKU(Auftr, Seg);
                        break;

                    case HbciSegmente.HICAZ:
                        break;

                    case HbciSegmente.HITAN:
                        // TAN answers are evaluated in clsTAN with the dialog's active TAN
                        // procedure.
                        clsTAN.WerteAusHITAN(Seg, Auftr, AktivesTANVerfahren, dlg);
                        break;

                    // Unknown segments go to the BPD only when their identifier has six characters
                    // ending in S, or is HIKOM or HISHV; all others are ignored here.
                    default:
                        // zukunftsgerichtet gefundene Segmente dem BPD hinzufügen
                        if (Seg.Kennung.Length == 6 && Seg.Kennung.EndsWith("S") == true)
                        {
                            // alle Segmente mit Kennung 6-stellig enthten mit "S" am Ende
                            Bpd.AddSegment(Seg);
                        }
                        else if (Seg.Kennung == Segmente.HIKOM || Seg.Kennung == Segmente.HISHV)
                        {
                            Bpd.AddSegment(Seg);
                        }
                        break;
                }
            }
            // Runs once after every segment, so BPD parts that followed HIBPA in the loop are
            // included; the file is keyed by BLZ and HBCI version under the app data path.
            if (doCheckSaveBPD)
            {
                Bpd.Refresh(true, true);
                Bpd.Save(Zugang.BLZ, Zugang.HbciVersion, Globals.PathAppData);
            }
        }


        /// <summary>
        /// Sets error.ErrorElement to the access field the bank rejected, by matching each error
        /// status element's reference ("element" or "element,subelement") against the segment that
        /// was sent. A later match overwrites an earlier one; with no match ErrorElement keeps its
        /// previous value.
        /// </summary>
        private void BestimmeFehlerElement(MibelixStatusSegment StatusSeg, MibelixHbciAuftrag auftrag, HbciError error)
        {
            // ii is the referenced element position, jj the sub-element position (0 when the
            // reference has no comma); both are set again before each use.
            int ii = 0;
            int jj = 0;

            if (StatusSeg.BezugsSegment > 0)
            {
                // The reference segment number (from 1) finds the sent segment (index from 0);
                // numbers outside that range are ignored.
                if (StatusSeg.BezugsSegment <= auftrag.AuftragsNachricht.Segmente.Count)
                {
                    // Example: BezugsSegment 3 reads Segmente[2] of the sent message.
                    string SegmentKennung = auftrag.AuftragsNachricht.Segmente[StatusSeg.BezugsSegment - 1].Kennung;


                    foreach (MibelixStatusElement mibelixStatusElement in StatusSeg.StatusElemente)
                    {
                        if (mibelixStatusElement.Status == MibelixHbciStatus.Error)
                        {
                            if (String.IsNullOrEmpty(mibelixStatusElement.BezugsElement) == false)
                            {
                                // Example: reference "11,3" gives ii 11 and jj 3; reference "4"
                                // gives ii 4 and jj 0.
                                if (mibelixStatusElement.BezugsElement.Contains(','))
                                {
                                    string[] aBezElement = mibelixStatusElement.BezugsElement.Split(new char[] { ',' });
                                    ii = int.Parse(aBezElement[0]);
                                    jj = int.Parse(aBezElement[1]);
                                }
                                else
                                {
                                    ii = int.Parse(mibelixStatusElement.BezugsElement);
                                    jj = 0;
                                }

                                if (ii > 0)
                                {
                                    // HKIDN element 2, 3 or 4 maps to BLZ, user ID or customer ID;
                                    // HNSHK element 11 with sub-element 1 or 3 maps to BLZ or chip
                                    // card number; HNSHA element 4 sub-element 1 maps to PIN. Any
                                    // other pair leaves ErrorElement unchanged.
                                    switch ((SegmentKennung))
                                    {
                                        case HbciSegmente.HKIDN:

                                            switch (ii)
                                            {
                                                case 2: error.ErrorElement = HbElementTyp.BLZ; break;
                                                case 3: error.ErrorElement = HbElementTyp.Benutzerkennung; break;
                                                case 4: error.ErrorElement = HbElementTyp.KundenID; break;
                                            }

                                            break;
                                        case HbciSegmente.HNSHK:
                                            switch (ii)
                                            {
                                                case 11:
                                                    if (jj == 1) error.ErrorElement = HbElementTyp.BLZ;
                                                    else if (jj == 3) error.ErrorElement = HbElementTyp.ChipkartenNummer;

                                                    break;
                                            }
                                            break;

                                        case HbciSegmente.HNSHA:
                                            bool test = ii == 4 && jj == 1;
                                            if (test)
                                            {
                                                error.ErrorElement = HbElementTyp.PIN;
                                            }
                                            break;
                                    }

                                }
                                else
                                {
                                    // With no usable element position, only this status text marks
                                    // an invalid customer system ID, mapped to KundenID.
                                    if (mibelixStatusElement.Text.Contains("Kundensystem-ID ungültig"))
                                    {
                                        error.ErrorElement = HbElementTyp.KundenID;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Builds savings account turnovers from a DIBUM segment: element 5 holds the opening
        /// balance as "Kennung:Wert", each later element one booking. Example: booking "a:b:c:d:e"
        /// gives Betrag.Wert a, Betrag.Kennung b, value date c, booking date d, purpose e. Each
        /// booking needs at least five fields and copies the opening balance, which is empty if
        /// element 5 comes after it in Elemente. The list replaces UmsaetzeSparkonto even when
        /// empty.
        /// </summary>
        private void ParseUmsaetzeDIBUM(MibelixHbciAuftrag Auftr, MibelixSegment seg)
        {
            List<MibelixUmsatz> umsaetze = new List<MibelixUmsatz>();
            string anfangsKennung = "";
            string anfangsWert = "";
            for (int ii = 0; ii < seg.Elemente.Count; ii++)
            {

                switch (seg.Elemente[ii].Position)
                {
                    case 5:
                        // The opening balance value must contain a ':' so that both parts exist.
                        string[] Zerlegt = seg.Elemente[ii].Value.Split(new char[] { ':' });
                        anfangsKennung = Zerlegt[0];
                        anfangsWert = Zerlegt[1];
                        break;
                    default:
                        if (seg.Elemente[ii].Position > 5)
                        {
                            string buchung = seg.Elemente[ii].Value;
                            string[] felder = buchung.Split(new char[] { ':' });
                            

                            MibelixUmsatz umsatz = new MibelixUmsatz();

                            umsatz.AnfangsSaldo.Kennung = anfangsKennung;
                            umsatz.AnfangsSaldo.Wert = anfangsWert;

                            umsatz.Betrag.Wert = felder[0];
                            umsatz.Betrag.Kennung = felder[1];
                            umsatz.Buchungsdatum = felder[3];
                            umsatz.Wertstellungsdatum = felder[2];

                            umsatz.VWZ.Add(felder[4]);


                            umsaetze.Add(umsatz);
                        }
                        break;
                }
            }

            Auftr.UmsaetzeSparkonto = umsaetze;
        }
        /// <summary>
        /// Builds credit card turnovers from a DIKKU segment: element 4 holds the opening balance
        /// as "Kennung:Wert", elements 5 and 6 are skipped, and each element from 7 is one booking.
        /// Of its ':'-separated fields, 1 is the value date, 2 the booking date, 8 the amount, 10
        /// its Kennung, 11 the name and 12 the purpose, so each booking needs at least 13 fields.
        /// The list replaces UmsaetzeKreditkartenKonto.
        /// </summary>
        private void ParseUmsaetzeDIKKU(MibelixHbciAuftrag Auftr, MibelixSegment seg)
        {
            List<MibelixUmsatz> umsaetze = new List<MibelixUmsatz>();
            string anfangsKennung = "";
            string anfangsWert = "";
            for (int ii = 0; ii < seg.Elemente.Count; ii++)
            {

                switch (seg.Elemente[ii].Position)
                {
                    case 4:
                        string[] Zerlegt = seg.Elemente[ii].Value.Split(new char[] { ':' });
                        anfangsKennung = Zerlegt[0];
                        anfangsWert = Zerlegt[1];
                        break;
                    default:
                        if (seg.Elemente[ii].Position > 6)
                        {
                            string buchung = seg.Elemente[ii].Value;
                            string[] felder = buchung.Split(new char[] { ':' });


                            MibelixUmsatz umsatz = new MibelixUmsatz();

                            umsatz.AnfangsSaldo.Kennung = anfangsKennung;
                            umsatz.AnfangsSaldo.Wert = anfangsWert;

                            umsatz.Betrag.Wert = felder[8];
                            umsatz.Betrag.Kennung = felder[10];
                            umsatz.Buchungsdatum = felder[2];
                            umsatz.Wertstellungsdatum = felder[1];

                            umsatz.VWZ.Add(felder[12]);
                            umsatz.Name.Add(felder[11]);

                            umsaetze.Add(umsatz);
                        }
                        break;
                }
            }

            Auftr.UmsaetzeKreditkartenKonto = umsaetze;
        }
        /// <summary>
        /// Checks message-level codes in order: 9800 ends the dialog and fails the order; 100 only
        /// ends it; 10 marks an anonymous order successful; 9941 and 9942 add fixed TAN or PIN
        /// texts and end the dialog without setting Error status; any other code from 9000 fails
        /// the order and records the account line (code 9010) and the bank's text, each at most
        /// once.
        /// </summary>
        private void WerteAusHIRMG(MibelixSegment seg, MibelixHbciAuftrag Auftr, HbciError Error, MibelixSendData SendData)
        {
            MibelixStatusSegment StatusSeg = new MibelixStatusSegment(seg);
            // Kept in StatusSegmente alongside HIRMS segments, so later readers of the list see
            // both kinds.
            Auftr.StatusSegmente.Add(StatusSeg);

            Log.Add("Empfangene Nachricht auswerten");
            foreach (MibelixStatusElement StatusElem in StatusSeg.StatusElemente)
            {
                Log.ValueNachricht("", "HIRMG:" + StatusElem.Code + ":" + StatusElem.Text + ":" + StatusElem.Params);
                if (StatusElem.IntCode == 9800)
                {
                    SendData.DialogEnde = true;
                    Auftr.Status = MibelixHbciStatus.Error;
                }
                else if (StatusElem.IntCode == 100)
                {
                    SendData.DialogEnde = true;
                }
                else if (StatusElem.IntCode == 10 && Auftr.Typ == MibelixAuftragsTyp.Anonym)
                {
                    Auftr.Status = MibelixHbciStatus.Success;
                }
                else if (StatusElem.IntCode == 9941)
                {
                    Error.AddError("TAN falsch", StatusElem.IntCode);
                    SendData.DialogEnde = true;
                }
                else if (StatusElem.IntCode == 9942)
                {
                    Error.AddError("PIN falsch", StatusElem.IntCode);
                    SendData.DialogEnde = true;
                }
                else if (StatusElem.IntCode >= 9000)
                {
                    Auftr.Status = MibelixHbciStatus.Error;
                    if (Auftr.AuftragsDaten != null)
                    {
                        if (Auftr.AuftragsDaten.Konto != null)
                        {
                            if (!String.IsNullOrEmpty(Auftr.AuftragsDaten.Konto.Name))
                            {
                                // Matching text and code keeps a single "Konto:" entry per account
                                // name even when several elements or segments fail.
                                if (!Error.Contains("Konto: " + Auftr.AuftragsDaten.Konto.Name, 9010))
                                {
                                    Error.AddError("Konto: " + Auftr.AuftragsDaten.Konto.Name, 9010);
                                }
                            }
                        }
                    }
                    if (!Error.Contains(StatusElem.Text, StatusElem.IntCode)) Error.AddError(StatusElem.Text, StatusElem.IntCode);
                }


                // 3938 is below 9000, so it gets its own check after the chain: it fails the order
                // and records the bank's text once.
                if (StatusElem.IntCode == 3938)
                {
                    Auftr.Status = MibelixHbciStatus.Error;
                    if (!Error.Contains(StatusElem.Text, StatusElem.IntCode)) Error.AddError(StatusElem.Text, StatusElem.IntCode);
                }
            }
        }
        /// <summary>
        /// Folds each segment-level status element into Auftr.Status. Success is set only when the
        /// status is neither Warning nor Error; Warning only when it is neither Success nor Error;
        /// Error always. Codes 3920, 3040, 3955 and 3956 take their own branches instead of the
        /// warning and error steps, and codes from 9000 and 3938 also record errors as in
        /// WerteAusHIRMG.
        /// </summary>
        private void WerteAusHIRMS(MibelixStatusSegment seg, MibelixHbciAuftrag Auftr, MibelixZugang Zugang, HbciError Error)
        {
            foreach (MibelixStatusElement stat in seg.StatusElemente)
            {
                Log.Info(string.Concat(stat.Code, ": ", stat.Text));
                Log.ValueNachricht("", "HIRMS:" + stat.Code + ":" + stat.Text + ":" + stat.Params);
                if (stat.Status == MibelixHbciStatus.Success &&
                    Auftr.Status != MibelixHbciStatus.Warning && Auftr.Status != MibelixHbciStatus.Error)
                {
                    Auftr.Status = MibelixHbciStatus.Success;
                }

                if (stat.IntCode == 3920)
                {
                    // TAN-Verfahren
                    if (String.IsNullOrEmpty(Zugang.TANVerfahren))
                    {
                        // nur beim ersten Antreffen, kommt in der Nachricht mehrere Male vor !!
                        if (stat.Params.Length > 2)
                        {
                            Zugang.TANVerfahren = Mibelix.Syleno.Procs.MibelixProcs.Left(stat.Params, 3);
                        }
                    }

                    // Overwritten by every 3920 element, so the last one in the reply wins.
                    Zugang.TanVerfErlaubt = stat.Params;

                    // If 3920 is the segment's only status element, the order is set to Warning
                    // even over an earlier Success or Error.
                    if (seg.StatusElemente.Count == 1)
                    {
                        // nur der IntCode 3920 vorhanden
                        Auftr.Status = MibelixHbciStatus.Warning;
                        Log.Add("Nur dieses Status-Segment: Status = Warning");
                    }
                }
                else if (stat.IntCode == 20)
                {
                }
                else if (stat.IntCode == 3040)
                {
                    // für Folgeaufsetzpunkt
                    if (!String.IsNullOrEmpty(stat.Params))
                    {
                        Log.Add("Code 3040 Parameter Aufsetzpunkt: " + stat.Params);
                        // Marks the order for a follow-up request; the parameter itself is only
                        // logged here.
                        Auftr.DoAufsetzPunkt = true;
                    }
                }
                else if (stat.IntCode == 3955)
                {
                    // Decoupled Freigabe über anderes Medium
                    Log.Add("3955 - Decoupled Freigabe über anderen Kanal");
                    // Static clsTAN state: 3955 always marks the decoupled release as not free.
                    clsTAN.DecoupledNotFree = true;
                }
                else if (stat.IntCode == 3956)
                {
                    // Decoupled Freigabe über anderes Medium
                    Log.Add("3956 - Decoupled Freigabe noch ausstehend");
                    // 3956 marks it as not free only while clsTAN.DecoupledStatus is true.
                    if (clsTAN.DecoupledStatus == true)
                    {
                        clsTAN.DecoupledNotFree = true;
                    }
                }
                else if (stat.Status == MibelixHbciStatus.Warning)
                {
                    if (Auftr.Status != MibelixHbciStatus.Success && Auftr.Status != MibelixHbciStatus.Error)
                    {
                        Auftr.Status = MibelixHbciStatus.Warning;
                    }
                }
                else if (stat.Status == MibelixHbciStatus.Error)
                {
                    Auftr.Status = MibelixHbciStatus.Error;
                }

                // Runs apart from the chain above, so a code from 9000 also records the account
                // line and the bank's text, each once, regardless of the branch taken.
                if (stat.IntCode >= 9000)
                {
                    Auftr.Status = MibelixHbciStatus.Error;
                    if (Auftr.AuftragsDaten != null)
                    {
                        if (Auftr.AuftragsDaten.Konto != null)
                        {
                            if (!String.IsNullOrEmpty(Auftr.AuftragsDaten.Konto.Name))
                            {
                                if (!Error.Contains("Konto: " + Auftr.AuftragsDaten.Konto.Name, 9010))
                                {
                                    Error.AddError("Konto: " + Auftr.AuftragsDaten.Konto.Name, 9010);
                                }
                            }
                        }
                    }
                    if (!Error.Contains(stat.Text, stat.IntCode)) Error.AddError(stat.Text, stat.IntCode);
                }
                if (stat.IntCode == 3938)
                {
                    Auftr.Status = MibelixHbciStatus.Error;
                    if (!Error.Contains(stat.Text, stat.IntCode)) Error.AddError(stat.Text, stat.IntCode);
                }
            }
        }

      
        private string GetUtf8String(string StringToConvert)
        {
            byte[] utf8Bytes = System.Text.Encoding.UTF8.GetBytes(StringToConvert);
            return System.Text.Encoding.UTF8.GetString(utf8Bytes);
        }

        

        private void ParseUmsaetze(MibelixHbciAuftrag Auftr, MibelixSegment seg)
        {
        }

        /// <summary>
        /// Copies IBAN and BIC from each account connection of a HISPA segment onto every UPD
        /// account whose number matches and whose Unterkonto equals the value read at
        /// SubElements.Kreditkarte. Only UPD accounts already present are updated; none are added.
        /// </summary>
        private void ParseResponseSPA(MibelixHbciAuftrag Auftr, MibelixSegment seg, MibelixUPD upd)
        {
            List<MibelixElement> DataGroup = seg.ElementeFrom(Elements.Kontoverbindung);

            foreach (MibelixElement element in DataGroup)
            {
                string IBAN = element.GetSubElementValue(SubElements.IBAN, 0);
                string BIC = element.GetSubElementValue(SubElements.BIC, 0);
                string Nummer = element.GetSubElementValue(SubElements.KontonummerOderIBAN, 0);
                string Unter = element.GetSubElementValue(SubElements.Kreditkarte, 0);

                Log.Add("IBAN: " + IBAN);
                Log.Add("BIC: " + BIC);

                // IBAN der UPD-Daten zuweisen
                foreach (MibelixUPDKonto UpdKonto in upd.Konten)
                {
                    if (UpdKonto.Nummer == Nummer && UpdKonto.Unterkonto == Unter)
                    {
                        UpdKonto.IBAN = IBAN;
                        UpdKonto.BIC = BIC;
                    }
                }
            }
        }

        /// <summary>
        /// Decides after the first reply whether the dialog-cancel box appears.
        /// </summary>
        private void CheckDlgInitError(MibelixHbciAuftrag Auftr, MibelixDialogBase dlg)
        {
            foreach (MibelixStatusSegment StatusSeg in Auftr.StatusSegmente)
            {
                foreach (MibelixStatusElement StatusElem in StatusSeg.StatusElemente)
                {
                    if (StatusElem.Status == MibelixHbciStatus.Error)
                    {
                        if (StatusSeg.Kennung == HbciSegmente.HIRMS)
                        {
                            for (int ii = 0; ii < StatusSeg.StatusElemente.Count; ii++)
                            {
                                if (StatusSeg.StatusElemente[ii].ErrorElement == Elements.SystemID)
                                {
                                }
                            }
                        }
                    }
                }
            }
            // The box shows only when the order has Error status and the dialog is marked as
            // ended, listing every collected error through ShowDlgCancel.
            if (Auftr.Status == MibelixHbciStatus.Error && dlg.SendData.DialogEnde)
            {
                dlg.Error.ShowDlgCancel();
            }
        }
    }
#pragma warning restore 1591
}
