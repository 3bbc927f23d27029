/*
 * Fetches the list of SEPA direct debits that can still be disputed for one account and shows it
 * to the user. BestandHolen puts the bank ID, accounts and owner window into the static Global
 * object and keeps the account ID and the NurBestand flag in fields. It then runs DoHKDSB through
 * Global.ShowNewConnWin, writes the log to the database, clears the globals and returns
 * Global.Result. DoHKDSB builds the account and access data, sends the request over
 * MibelixDialogLastWiderspruch and, on success, opens frmBestandLast with the dialog. TestSegmente
 * can fill an order with three fixed HIDSB answer segments.
 */
using System;
using System.Windows;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Parser;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Send
{
    /// <summary>
    /// Lastschriften: Widerspruch CORE, FRST-Bestand, COR1
    /// </summary>
    public class MibelixLastWiderspruch
    {
        /// <summary>
        /// DoHKDSB takes no parameters, so the account ID reaches it through this field;
        /// BestandHolen must set it before ShowNewConnWin runs the callback.
        /// </summary>
        int mKontoID = 0; // KontoID zum Konto
        /// <summary>
        /// Passed on to frmBestandLast, which receives the dialog together with this flag.
        /// </summary>
        bool mNurBestand = false; // Nur Bestand holen

        #region Bestand holen
        /// <summary>
        /// Bestand zum Widerspruch holen
        /// </summary>
        /// <param name="BankID">BankID: DB-ID der Bank</param>
        /// <param name="KontoID">KontoID: DB-ID des Auftraggeber-Kontos</param>
        /// <param name="dB">Datenbank</param>
        /// <param name="konten">Konten</param>
        /// <param name="owner">Owner für Messagebox</param>
        /// <param name="NurBestand">Nur Bestand holen</param>
        /// <returns>Erfolg</returns>
        public bool BestandHolen(int BankID, int KontoID, Connection dB, MibelixKonten konten, Window owner, bool NurBestand)
        {
            // Clearing first means GetLog returns only the entries of this run.
            Log.Clear();
            Log.Titel = "Lastschriften abrufen";

            Log.Add("LastWiderspruch: Bestand holen");

            Global.Konten = konten;
            Global.Owner = owner;

            Global.BankId = BankID;
            mKontoID = KontoID;

            mNurBestand = NurBestand;

            Log.Add("LastWiderspruch: SetAdminObjects");
            // The returned bank object is used only to attach the account below.
            clsBank banken = Global.SetAdminObjects(dB, BankID);

            KontoDaten konto = konten.ItemByID(KontoID); 
            // If the ID isn't in konten, no account is attached here, and DoHKDSB will then fail
            // when it reads the same missing account.
            if (konto != null) banken.AddKonto(konto, 0, 0);


            Global.LogFileName = MibelixOption.Setting.PathLogfile;

            Log.Add("LastWiderspruch: ShowNewConnWin");
            // Blocks until the connection window returns; DoHKDSB runs as its work and sets
            // Global.Result.
            Global.ShowNewConnWin(DoHKDSB);

            Global.frmConn = null;
            // Runs before ClearGlobalObjects, so the log still holds this run's entries when it is
            // stored.
            clsDb.WriteLogToDb(); // Log in DB schreiben

            Global.ClearGlobalObjects();

            return Global.Result;
        }
        /// <summary>
        /// Methode für Thread: Bestand holen
        /// </summary>
        private void DoHKDSB()
        {
            try
            {
                Log.Add("LastWiderspruch: BankID = " + Global.BankId.ToString());
                clsBank banken = Global.BankSend.ItemByid(Global.BankId);
                // When the bank isn't in Global.BankSend, a bare clsBank carrying only the ID is
                // built so that the access lookup can still be tried.
                if (banken == null)
                {
                    Log.Add("DoHbciAdmin: Bank = null");
                    banken = new clsBank();
                    banken.BankID = Global.BankId;
                }

                // A missing account gives null here, and the next lines then throw; the catch
                // below shows that exception in a message box.
                KontoDaten konto = Global.Konten.ItemByID(mKontoID);

                MibelixKonto k = new MibelixKonto();
                k.Nummer = konto.KontoNummer;
                k.BLZ = konto.BLZ_Konto;
                k.Unterkonto = konto.UnterKonto;
                k.IBAN = konto.IBAN;
                k.BIC = konto.BIC;

                Log.Titel = "Bestand Lastschriften abrufen";
                Log.Aktion("Bestand rückgabefähiger SEPA-Lastschriften holen");

                MibelixZugang zugang = new MibelixZugang();
                // If the access data can't be loaded, nothing is sent and Global.Result keeps
                // whatever value it already had.
                if (clsDbNeu.HbSetZugangByID(zugang, banken, true))
                {
                    MibelixDialogLastWiderspruch lt = new MibelixDialogLastWiderspruch(zugang, k);

                    // Dlg_Finished is empty, so the outcome is checked right here after
                    // SendGetBestand returns and not in the handler.
                    lt.ShowInfo += Dlg_ShowInfo;
                    lt.SocketFehler += Dlg_SocketFehler;
                    lt.Finished += Dlg_Finished;

                    Log.Add("LastBestand: Send");
                    lt.SendGetBestand();

                    // Log Ziel + Quelle
                    Log.Add("LastBestand: LogAdd");
                    Log.HbciLogAdd(lt.GetLog());
                    Log.Add("LastBestand: Status = " + lt.Status.ToString());

                    // Every status ranked at or above Warning counts as success; lower statuses
                    // show the dialog's error and set the result to false.
                    if (lt.Status >= MibelixHbciStatus.Warning)
                    {
                        Global.Result = true;
                        Global.Connected = false;
                        Log.Aktion("Sendevorgang beendet");
                        Log.Status("");

                        // Antwortsegmente beim 2.Auftrag
                        MibelixHbciAuftrag auftrag = lt.Auftraege[1];
                        Log.Add("Antwort-Segmente " + auftrag.AntwortSegmente.Count.ToString());
                        // Answer segments hold the returned direct debits; with none, the bank's
                        // message texts are shown instead of the list.
                        if (auftrag.AntwortSegmente.Count > 0)
                        {
                            Log.Add("Zeige frmBestandLast");
                            Neu.frmBestandLast fm = new Send.Neu.frmBestandLast(lt, mNurBestand);
                            fm.ShowDialog();
                        }
                        else
                        {
                            string meldungsText = auftrag.MeldungsTexte;
                            MessageBox.Show("Es wurden keine Lastschriften zurückgemeldet." + Environment.NewLine + "Meldungen des Instituts:" + Environment.NewLine + meldungsText, "Lastschriften abrufen");
                        }
                    }
                    else
                    {
                        lt.Error.Show("Lastschriften abrufen");
                        Global.Result = false;
                    }
                }
                // Closes the connection window after success, error or failed access lookup alike;
                // an exception skips it.
                Global.frmConn.DoClose();
            }

            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "DoHKDSB");
            }
        }
        
        #region Callbacks
        /// <summary>
        /// Kept empty: the result is evaluated in DoHKDSB after SendGetBestand returns.
        /// </summary>
        private static void Dlg_Finished(object dialog)
        {
        }

        private static void Dlg_SocketFehler(string source, string description)
        {
            // Socket errors only update the status line; they don't change Global.Result.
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
        
        #region Test
        
        /// <summary>
        /// Test
        /// </summary>
        /// <param name="auftrag"></param>
        private void TestSegmente(MibelixHbciAuftrag auftrag)
        {
            // Warns that the list holds made-up data before the segments are added.
            MessageBox.Show("Test-Daten!", "Lastschriften", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            // Each segment fills date, name, both IBANs, purpose, amount with currency, return
            // code, mandate reference and creditor ID; the amount uses a comma as decimal mark, as
            // in "123,45".
            MibelixSegment s2 = new MibelixSegment("HIDSB", 1);
            s2.SetValue(Hbci.Elements.DatumRueckgabe, SubElements.Datum, "20230101");
            s2.SetValue(Hbci.Elements.Empfaengername, "Name des Empfängers 1");
            s2.SetValue(Hbci.Elements.Ziel_IBAN_BIC, SubElements.IBAN, "DE1234567890123456");
            s2.SetValue(Hbci.Elements.Auftraggeber_IBAN_BIC, SubElements.IBAN, "DE1234567890123456");
            s2.SetValue(Hbci.Elements.Verwendungszweck, "VWZ Test-Lastschrift");
            s2.SetValue(Hbci.Elements.Betrag, SubElements.Betrag, "123,45");
            s2.SetValue(Hbci.Elements.Betrag, SubElements.Waehrung, "EUR");
            s2.SetValue(Hbci.Elements.StatusCodeRueckgabe, "Code");
            s2.SetValue(Hbci.Elements.Mandatsreferenz, "Mandats-Ref");
            s2.SetValue(Hbci.Elements.Creditor_Identifier, "GID");

            auftrag.AntwortSegmente.Add(s2);

            // A new segment is created for each entry, so changing s2 doesn't alter the segment
            // that was already added.
            s2 = new MibelixSegment("HIDSB", 1);
            s2.SetValue(Hbci.Elements.DatumRueckgabe, SubElements.Datum, "20230202");
            s2.SetValue(Hbci.Elements.Empfaengername, "Name des Empfängers 2");
            s2.SetValue(Hbci.Elements.Ziel_IBAN_BIC, SubElements.IBAN, "DE1234567890123456");
            s2.SetValue(Hbci.Elements.Auftraggeber_IBAN_BIC, SubElements.IBAN, "DE1234567890123456");
            s2.SetValue(Hbci.Elements.Verwendungszweck, "VWZ Test-Lastschrift");
            s2.SetValue(Hbci.Elements.Betrag, SubElements.Betrag, "234,45");
            s2.SetValue(Hbci.Elements.Betrag, SubElements.Waehrung, "EUR");
            s2.SetValue(Hbci.Elements.StatusCodeRueckgabe, "Code");
            s2.SetValue(Hbci.Elements.Mandatsreferenz, "Mandats-Ref");
            s2.SetValue(Hbci.Elements.Creditor_Identifier, "GID");

            auftrag.AntwortSegmente.Add(s2);

            s2 = new MibelixSegment("HIDSB", 1);
            s2.SetValue(Hbci.Elements.DatumRueckgabe, SubElements.Datum, "20230303");
            s2.SetValue(Hbci.Elements.Empfaengername, "Name des Empfängers 3");
            s2.SetValue(Hbci.Elements.Ziel_IBAN_BIC, SubElements.IBAN, "DE1234567890123456");
            s2.SetValue(Hbci.Elements.Auftraggeber_IBAN_BIC, SubElements.IBAN, "DE1234567890123456");
            s2.SetValue(Hbci.Elements.Verwendungszweck, "VWZ Test-Lastschrift");
            s2.SetValue(Hbci.Elements.Betrag, SubElements.Betrag, "345,45");
            s2.SetValue(Hbci.Elements.Betrag, SubElements.Waehrung, "EUR");
            s2.SetValue(Hbci.Elements.StatusCodeRueckgabe, "Code");
            s2.SetValue(Hbci.Elements.Mandatsreferenz, "Mandats-Ref");
            s2.SetValue(Hbci.Elements.Creditor_Identifier, "GID");

            auftrag.AntwortSegmente.Add(s2);

        }
        #endregion

        #endregion
    }
}
