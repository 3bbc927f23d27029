/*
 * Runs single HBCI jobs for testing: it fetches account transactions with HKKAZ, or sends one
 * payment order supplied by the caller. Abruf and Zahlung each store the bank ID, accounts and
 * owner window in the static Global object, keep the account ID and their input in fields, and run
 * DoAbruf or DoZahlung through Global.ShowNewConnWin before they clear the globals and return
 * Global.Result. Both workers build a MibelixDialogStandard with TAN and decoupled-status handlers
 * and one order for the chosen account. DoAbruf then parses each HIKAZ answer into booked (MT940)
 * and unbooked (MT942) transactions and keeps the job's status segments in public fields, which
 * the caller reads after Abruf returns.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Parser;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Send
{
    /// <summary>
    /// Hilfsklasse für Testzwecke
    /// </summary>
    public class MibelixTestHbci
    {
        #region Felder
        int mKontoID = 0; // KontoID zum Ziel

        MibelixAuftrag mAuftragsDaten; // Testdaten vom Caller für Zahlung
        string mVonDatum; // Umsätze ab diesem Datum holen
        #endregion

        #region Ergebnis

        /// <summary>Statussegmente HKKAZ</summary>
        public List<MibelixStatusSegment> StatusSegmente = null;
        /// <summary>Ungebuchte Umsätze</summary>
        public List<MibelixUmsatz> UmsaetzeUngebucht = null;
        /// <summary>Umsätze</summary>
        public List<MibelixUmsatz> Umsaetze = null;
        #endregion

        #region UmsatzHolen

        /// <summary>
        /// Umsätze holen (nach HKKAZ suchen)
        /// </summary>
        /// <param name="BankID">DB-ID der Bank</param>
        /// <param name="KontoID">DB-ID des Zielkontos</param>
        /// <param name="dB">Datenbank</param>
        /// <param name="konten">Konten</param>
        /// <param name="owner">Owner für Messagebox</param>
        /// <param name="vonDatum">Umsätze ab diesem Dastum</param>
        /// <returns>Erfolg</returns>
        public bool Abruf(int BankID, int KontoID, Connection dB, MibelixKonten konten, Window owner, string vonDatum)
        {
            // Clearing first means GetLog returns only the entries of this call.
            Log.Clear();

            Log.Add("UmsAbruf: Start");

            Global.Konten = konten;
            Global.Owner = owner;

            Global.BankId = BankID;
            mKontoID = KontoID;
            mVonDatum = vonDatum;

            Log.Add("UmsAbruf: SetObjects");
            // Unlike the direct debit fetch, no account is attached to the bank object here;
            // DoAbruf looks the account up itself.
            Global.SetAdminObjects(dB, BankID);
            Global.LogFileName = MibelixOption.Setting.PathLogfile;

            Log.Add("UmsAbruf: ShowNewConnWin");
            // Blocks until the connection window returns; DoAbruf runs as its work.
            Global.ShowNewConnWin(DoAbruf);

            Global.frmConn = null;
            Global.ClearGlobalObjects();

            // Only true if the dialog finished with a status of Ok or better; an exception leaves
            // the value from the window run.
            return Global.Result;
        }
        /// <summary>
        /// Umsätze holen
        /// </summary>
        private void DoAbruf()
        {
            try
            {
                // BIC ist nicht entscheidend für den HBCI_Versand!!
                Log.Add("UmsAbruf: BankID = " + Global.BankId.ToString());
                // When the bank isn't in Global.BankSend, a bare clsBank with only the ID is used
                // so that the access lookup can still be tried.
                clsBank banken = Global.BankSend.ItemByid(Global.BankId);
                if (banken == null)
                {
                    Log.Add("UmsAbruf: Bank = null");
                    banken = new clsBank();
                    banken.BankID = Global.BankId;
                }

                // A missing account gives null, and the first field access below throws; the catch
                // shows the exception.
                KontoDaten konto = Global.Konten.ItemByID(mKontoID);

                Log.Titel = "Umsätze abrufen";
                Log.Aktion("Umsätze abrufen");

                MibelixZugang zugang = new MibelixZugang();
                // The return value isn't checked, so the order is built and sent whatever this
                // returns.
                clsDbNeu.HbSetZugangByID(zugang, banken, true);

                MibelixDialogStandard akt = new MibelixDialogStandard(zugang);

                MibelixHbciAuftrag a2 = new MibelixHbciAuftrag();
                a2.Kennung = "HKKAZ";
                // The ID is set on both the order and its data, since both carry a Kennung.
                a2.AuftragsDaten.Kennung = a2.Kennung;

                MibelixKonto k2 = a2.AuftragsDaten.Konto;
                k2.Name = konto.KontoName;
                k2.Nummer = konto.KontoNummer;
                k2.BLZ = konto.BLZ_Konto;
                k2.Unterkonto = konto.UnterKonto;
                k2.IBAN = konto.IBAN;
                k2.BIC = konto.BIC;
                a2.VonDatum = mVonDatum;
                a2.BisDatum = "";

                akt.Auftraege.Add(a2);

                akt.ShowInfo += Dlg_ShowInfo;
                akt.SocketFehler += Dlg_SocketFehler;
                akt.Finished += Dlg_Finished;
                // These clsTANNeu handlers answer TAN prompts and decoupled-approval status while
                // Send runs.
                akt.EnterTAN += clsTANNeu.DlgEnterTAN;
                akt.DecoupledStatus += clsTANNeu.DecoupledStatusCallback;

                akt.Send();

                foreach (MibelixHbciAuftrag a in akt.Auftraege)
                {
                    // Only the HKKAZ order is read, even if the dialog holds further orders.
                    if (a.Kennung == "HKKAZ")
                    {
                        if (a.AntwortSegmente.Count > 0)
                        {
                            // The lists are reset only when answers arrived; if a later call gets
                            // no answer segments, the lists from an earlier Abruf stay in place.
                            Umsaetze = null;
                            UmsaetzeUngebucht = null;
                            foreach (MibelixSegment s in a.AntwortSegmente)
                            {
                                if (s.Kennung == "HIKAZ")
                                {
                                    // Gebuchte Umsätze (MT940) lesen
                                    string ums = s.GetBinaryString(Hbci.Elements.StatementOfAccount);
                                    MibelixMT940 m4 = new MibelixMT940(ums);
                                    // If the bank sends several HIKAZ segments, their transactions
                                    // are appended to the lists.
                                    if (Umsaetze == null) Umsaetze = m4.Umsaetze;
                                    else if (m4.Umsaetze != null) Umsaetze.AddRange(m4.Umsaetze);

                                    // Ungebuchte Umsätze (MT942) lesen
                                    string ums2 = s.GetBinaryString(Hbci.Elements.StatementOfRsrvdAccount);
                                    MibelixMT942 m2 = new MibelixMT942(ums2);
                                    if (UmsaetzeUngebucht == null) UmsaetzeUngebucht = m2.Umsaetze;
                                    else if (m2.Umsaetze != null) UmsaetzeUngebucht.AddRange(m2.Umsaetze);
                                }
                            }
                        }
                        // Job-Status lesen
                        StatusSegmente = a.StatusSegmente;
                    }
                }

                // Set after parsing from the dialog status; Result is true only if the dialog
                // finished with a status of Warning or better, as in Dlg_Finished.
                Global.Result = akt.Status >= MibelixHbciStatus.Warning;

            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "DoHKDSB");
            }
        }

        private static void Dlg_Finished(object dialog)
        {
            // A null argument passes through the check below; an object of another type makes the
            // cast throw.
            MibelixDialogBase dlg = (MibelixDialogBase)dialog;
            if (dlg != null)
            {
                // The dialog's own HBCI log is added first, so it is kept whatever the status
                // turns out to be.
                Log.HbciLogAdd(dlg.GetLog());
                if (dlg.Status >= MibelixHbciStatus.Warning)
                {
                    Global.Result = true;
                    Global.Connected = false;
                    Log.Aktion("Sendevorgang beendet");
                    Log.Status("");
                }
                else
                {
                    Global.Result = false;
                }
            }
            // Runs even when dlg is null, so the connection window is always told to close.
            Global.frmConn.DoClose();
        }

        private static void Dlg_SocketFehler(string source, string description)
        {
            // Socket errors only update the status line; Global.Result is left to the finish
            // handler.
            Log.Status("SocketFehler: " + description);
        }
        private static void Dlg_ShowInfo(string sInfo)
        {
            Log.Out(sInfo);
        }

        /// <summary>
        /// Getter Log
        /// </summary>
        public string GetLog
        {
            get { return Log.GetLog(); }
        }
        #endregion

        #region Zahlung versenden

        /// <summary>
        /// Zahlung senden
        /// </summary>
        /// <param name="BankID">DB-ID der Bank</param>
        /// <param name="KontoID">DB-ID des Zielkontos</param>
        /// <param name="AuftragsDaten">Auftragsdaten der Zahlung</param>
        /// <param name="dB">Datenbank</param>
        /// <param name="konten">Konten</param>
        /// <param name="owner">Owner für Messagebox</param>
        /// <returns>Erfolg</returns>
        public bool Zahlung(int BankID, int KontoID, MibelixAuftrag AuftragsDaten, Connection dB, MibelixKonten konten, Window owner)
        {
            Log.Clear();

            Log.Add("Zahlung: Start");

            Global.Konten = konten;
            Global.Owner = owner;

            Global.BankId = BankID;
            mKontoID = KontoID;

            // DoZahlung takes no parameters, so the caller's order reaches it through this field.
            mAuftragsDaten = AuftragsDaten;

            Log.Add("Zahlung: SetObjects");
            Global.SetAdminObjects(dB, BankID);
            Global.LogFileName = MibelixOption.Setting.PathLogfile;

            Log.Add("Zahlung: ShowNewConnWin");
            // Blocks until the connection window returns; DoZahlung runs as its work.
            Global.ShowNewConnWin(DoZahlung);

            Global.frmConn = null;
            Global.ClearGlobalObjects();

            // DoZahlung doesn't set Global.Result itself; the value comes from Dlg_Finished, which
            // sets it from the dialog's status.
            return Global.Result;
        }
        /// <summary>
        /// Zahlung
        /// </summary>
        private void DoZahlung()
        {
            try
            {
                // BIC ist nicht entscheidend für den HBCI_Versand!!
                Log.Add("Zahlung: BankID = " + Global.BankId.ToString());
                clsBank banken = Global.BankSend.ItemByid(Global.BankId);
                if (banken == null)
                {
                    Log.Add("Zahlung: Bank = null");
                    banken = new clsBank();
                    banken.BankID = Global.BankId;
                }

                KontoDaten konto = Global.Konten.ItemByID(mKontoID);

                Log.Titel = "Zahlung senden";
                Log.Aktion("Zahlung senden");

                MibelixZugang zugang = new MibelixZugang();
                clsDbNeu.HbSetZugangByID(zugang, banken, true);

                MibelixDialogStandard akt = new MibelixDialogStandard(zugang);

                MibelixHbciAuftrag a2 = new MibelixHbciAuftrag();
                // The job type is taken from the caller's order, so one method can send any kind
                // of payment order.
                a2.Kennung = mAuftragsDaten.Kennung;
                // The caller's order object is used directly, so the account fields and the payer
                // set below are written into the caller's MibelixAuftrag.
                a2.AuftragsDaten = mAuftragsDaten;


                // The sending account is filled from the stored account data, replacing any
                // account details the caller put in the order.
                MibelixKonto k2 = a2.AuftragsDaten.Konto;
                k2.Name = konto.KontoName;
                k2.Nummer = konto.KontoNummer;
                k2.BLZ = konto.BLZ_Konto;
                k2.Unterkonto = konto.UnterKonto;
                k2.IBAN = konto.IBAN;
                k2.BIC = konto.BIC;


                // The account holder is entered as the payer.
                a2.AuftragsDaten.AuftragGeber = konto.Inhaber;

                akt.Auftraege.Add(a2);

                akt.ShowInfo += Dlg_ShowInfo;
                akt.SocketFehler += Dlg_SocketFehler;
                akt.Finished += Dlg_Finished;
                akt.EnterTAN += clsTANNeu.DlgEnterTAN;
                akt.DecoupledStatus += clsTANNeu.DecoupledStatusCallback;

                // Unlike DoAbruf, nothing is read back from the answer; success is judged only in
                // Dlg_Finished.
                akt.Send();

            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "DoHKDSB");
            }
        }

        /// <summary>
        /// Sets nothing; the result lists stay null until Abruf has received answer segments.
        /// </summary>
        public MibelixTestHbci() { }

        #endregion

    }
}
