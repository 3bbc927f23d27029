/*
 * Fetches account data by screen scraping for each account of a bank, working through the stored
 * orders of the requested status. For every account, a single shared MibelixSsc instance gets its
 * credentials, runs once per order with the order's date range, and reports PIN prompts and
 * progress through two event handlers. The handlers are attached before the order loop and
 * detached after it. A successful run passes the scraper's balance and transactions to SSCResult,
 * which updates the account row, hands booked transactions to the parser and replaces the stored
 * pending transactions. Each processed order row is then marked as sent or failed.
 */
using System;
using System.Windows;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Parser;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Scraping;

namespace Mibelix.Syleno.Send
{
    // Screenscaping-Verfahren
    internal static class clsSsc
    {
        /// <summary>
        /// Logs the start and records the bank for the statistics, then delegates all work to
        /// SSCSendNeu and returns its result.
        /// </summary>
        public static bool SSCSend(int Status, clsBank Bank)
        {
            Log.Add("SSCSend: Start");
            Log.Out("Screenscaping-Verfahren");
            Log.Aktion(Bank.BankName); // Statistik sammeln
            return SSCSendNeu(Status, Bank);
        }

        /// <summary>
        /// The result becomes true once any account's order query opens (State() == 1) and is never
        /// reset to false, so a later failed send still returns true. An account that cannot be
        /// resolved, or a depot account, ends the loop over all remaining accounts because of
        /// break.
        /// </summary>
        public static bool SSCSendNeu(int Status, clsBank Bank)
        {
            int AnzSend = 0;
            bool DoSend;
            bool delAuftrag = false;
            bool errSend = false;
            string DatumVon = "";
            string DatumBis = "";

            Log.Add("SSCSend: Start");
            Log.Out("Screenscaping-Verfahren");
            Log.Aktion(Bank.BankName); // Statistik sammeln
            MibelixSsc Scraping = new MibelixSsc();

            Log.Add("SSCSend: Anzahl Konten: " + Bank.Konten.Count.ToString());
            for (int i = 0; i < Bank.Konten.Count; i++)
            {
                // Set by SSCResult when the scraper returned a balance, so a later balance order
                // for the same account is dropped instead of scraped again.
                bool bSaldoUms = false;
                KontoDaten konto = Global.Konten.ItemByID(Bank.Konten[i].KontoID);
                if(konto == null)
                {
                    Log.Add("SSCSend: Konto = null : " + Bank.Konten[i].KontoID.ToString());
                    break;
                }
                Log.Add("SSCSend: " + i.ToString() + " Konto: " + konto.KontoName);

                RecordSet rs = new RecordSet();
                if (clsDb.SucheKontoByID(Bank.Konten[i].KontoID, rs))
                {
                    Scraping.Zugang.Username = konto.Benutzer;
                    // Starts with the account's stored PIN; in the SSCPIN_Bank mode it is replaced
                    // below by the PIN stored on the bank row.
                    Scraping.Zugang.Password = rs.GetValue("PIN");
                    Scraping.Zugang.BLZ = konto.BLZ_Bank;
                    Scraping.Zugang.BankName = konto.BankName;
                    Scraping.Zugang.Branch = konto.Medien;
                    Scraping.Zugang.SubAccountNr = konto.UnterKonto;
                    Scraping.Zugang.Iban = konto.IBAN;
                    rs.Close();

                    // PIN aus Bank holen
                    if (Bank.Modus == HbSecModus.SSCPIN_Bank)
                    {
                        RecordSet rsBank = new RecordSet();
                        if(clsDb.SucheBankByID(Bank.BankID, rsBank))
                        {
                            Scraping.Zugang.Password = rsBank.GetValue("PIN");
                            rsBank.Close();
                        }
                    }
                }
                Global.BankId = Bank.BankID;
                Scraping.Zugang.AccountNr = konto.KontoNummer;

                if (konto.KontoTyp == mibelixKontoTyp.Depot)
                {
                    MessageBox.Show("Depot-Konten können über Screenscraping leider nicht abgerufen werden."
                        + Environment.NewLine + konto.KontoName, "Screenscraping");
                    Log.Add("SSCSend: Depot-Konto");
                    break;
                }

                Log.Add("SSCSend: Benutzer = " + Scraping.Zugang.Username);
                // Only a masked form of the password reaches the log; see HideString.
                Log.Add("SSCSend: Passwort = " + HideString(Scraping.Zugang.Password));
                Log.Add("SSCSend: KontoNr  = " + Scraping.Zugang.AccountNr);
                Log.Add("SSCSend: IBAN     = " + Scraping.Zugang.Iban);
                // Only orders of this account with Typ 0 and the requested Status are selected;
                // sent orders get a different Typ in pSetAuftragStatus and so drop out of later
                // runs.
                RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge " +
                    "WHERE KontoID = " + konto.KontoID.ToString() + 
                    " AND Typ = 0" +
                    " AND Status = " + Status.ToString(), Global.Db);

                if (rsAuftr.State() == 1)
                {
                    errSend = true; // Es wurden markierte Aufträge gefunden
                    // The handlers are attached per account and detached after the order loop,
                    // including when a failed send leaves the loop early.
                    Scraping.GetPin += Ssc_GetPin;
                    Scraping.Progress += Ssc_Progress;
                    Log.Add("SSCSend: Anzahl Aufträge für KontoID " + konto.KontoID.ToString() + ": " + rsAuftr.RecordCount.ToString());
                    while (!(rsAuftr.EOF))
                    {
                        delAuftrag = false;
                        DoSend = true;
                        // AnzSend counts orders across all accounts of this call and is not reset
                        // per account, so the comparison with Bank.AnzAuftr below uses the running
                        // total.
                        AnzSend += 1;
                        Log.Add("SSCSend: NrSend = " + AnzSend.ToString());

                        // Aufträge sortiert DKKKU, HKKAU
                        // DKKKS, HKSAL (Salden sind im HKKAU enthalten!)
                        string kennung = rsAuftr.GetValue("Kennung");
                        // Transaction orders supply the date range; DatumVon and DatumBis keep
                        // their values for later orders, so a balance order sends with the range
                        // of the last transaction order. Both start empty if none came first.
                        if (kennung == "DKKKU" || kennung == "HKKAZ")
                        {
                            Log.Add("SSCSend: " + kennung + " send");
                            DatumVon = rsAuftr.GetValue("DatumVon");
                            DatumBis = rsAuftr.GetValue("DatumBis");
                        }
                        else if (kennung == "DKKKS" || kennung == "HKSAL")
                        {
                            if (bSaldoUms)
                            {
                                Log.Add("SSCSend: Saldo schon geholt");
                                DoSend = false;
                            }
                            // Example: with Bank.AnzAuftr = 3, a balance order reached as the
                            // second order (AnzSend = 2) is deleted because another order follows,
                            // while the same order reached third is sent unless bSaldoUms is
                            // already set.
                            if (AnzSend < Bank.AnzAuftr)
                            {
                                Log.Add("SSCSend: Weiterer Auftrag vorhanden");
                                DoSend = false;
                            }
                            if (DoSend)
                            {
                                Log.Add("SSCSendDKB: DKKKS send");
                            }
                            else
                            {
                                Log.Add("SSCSend: DKKKS/HKSAL löschen");
                                // A deleted row is not followed by MoveNext below.
                                rsAuftr.Delete(true);
                                delAuftrag = true;
                            }
                        }

                        if (DoSend)
                        {
                            Log.Add("SSCSend: DatumVon = " + MibelixProcs.ConvHbci2DateString(DatumVon));
                            Log.Add("SSCSend: DatumBis = " + MibelixProcs.ConvHbci2DateString(DatumBis));
                            if (Scraping.Send(DatumVon, DatumBis))// Scraping starten
                            {
                                Log.Out("______________________");
                                Log.Out("erfolgreich");
                                Log.Out("Anzahl Umsätze = " + Scraping.Umsaetze.Count.ToString());
                                // bSaldoUms is passed by reference so the balance result carries
                                // over to later orders of this account.
                                SSCResult(Scraping, konto.KontoID, ref bSaldoUms, DatumBis);
                                pSetAuftragStatus(rsAuftr, true, (int)SendContext.statSent, "");
                                errSend = true;
                            }
                            else // Fehler
                            {
                                Log.Add("SSCSend: .Send = False");
                                Log.Add("SSCSend: SetAuftragsStatus");
                                pSetAuftragStatus(rsAuftr, false, (int)SendContext.statError, Scraping.Error.Text);
                                Log.Add("---- SSC-Protokoll bei Fehler: ----");
                                Log.Add(Scraping.GetLog);
                                // Stops only this account's orders after the failed one is marked;
                                // the outer loop continues with the next account.
                                break;
                            }
                        }

                        Log.Add(Scraping.GetLog);
                        if (delAuftrag == false) // wenn MoveNext nach Delete
                        {
                            rsAuftr.MoveNext();
                        }
                    }

                    Global.SetProgress(100);
                    Scraping.GetPin -= Ssc_GetPin;
                    Scraping.Progress -= Ssc_Progress;
                    rsAuftr.Close();
                }
            
            }
            Log.Add("SSCSend: End");
            return errSend;
        }

        private static void Ssc_Progress(int percent, string text)
        {
            // Forwards the scraper's progress to the global progress display and its text to the
            // action log.
            Global.SetProgress(percent);
            Log.Aktion(text);
        }

        private static string Ssc_GetPin(string text, string header)
        {
            // Text and header travel to Global.GetPIN as one tab-joined string in par; if the call
            // reports OK, whatever it left in par is returned as the PIN, otherwise an empty
            // string.
            string par = text + "\t" + header;
            if(Global.GetPIN(ref par)) // wenn OK
            {
                return par;
            }
            return "";
        }

        /// <summary>
        /// bSaldo is set true only when the scraper returned a non-empty balance, in which case
        /// balance, balance date, fetch date and fetch time are written to the account row.
        /// UmsStand is set to today in every case where the account row is found. If the account is
        /// not found, a message is shown, nothing is written, and the caller still marks the order
        /// as sent.
        /// </summary>
        private static void SSCResult(MibelixSsc ssc, int KontoID, ref bool bSaldo, string DatumBis)
        {
            RecordSet rsKonto = new RecordSet();
            Log.Add(" Result: Start ");
            Log.Add(" Result: Saldo = " + ssc.Saldo.Wert);
            Log.Add(" Result: Datum = " + ssc.Saldo.Datum);
            Global.Sent = true; // Status bzw. Progress-Anzeige updaten

            if (clsDb.SucheKontoByID(KontoID, rsKonto))
            {
                if (ssc.Saldo.Wert != "")
                {
                    bSaldo = true;
                    rsKonto.SetValue("Saldo", ssc.Saldo.Wert);
                    rsKonto.SetValue("SaldoDatum", ssc.Saldo.Datum);
                    rsKonto.SetValue("SaldoAbruf", MibelixProcs.TodayHbci());
                    rsKonto.SetValue("SaldoStand", MibelixProcs.NowHbci());
                }
                Log.Add(" Result: Umsatz.Count = " + ssc.Umsaetze.Count.ToString());
                // With no booked transactions, only the account row is saved; the parser and the
                // pending-transaction table are not touched.
                if (ssc.Umsaetze.Count == 0)
                {
                    rsKonto.SetValue("UmsStand", MibelixProcs.TodayHbci());
                    rsKonto.Update();
                }
                else
                {
                    rsKonto.SetValue("UmsStand", MibelixProcs.TodayHbci());
                    if (bSaldo)// Schlusssaldo aktuell und bei allen Umsätzen vorhanden?
                    {
                        // The balance counts as the closing balance only when the range ends today
                        // or has no end date; this branch only logs which case applies.
                        if (string.IsNullOrEmpty(DatumBis) || DatumBis == MibelixProcs.TodayHbci())
                        {
                            Log.Add(" Result: SchlussSaldo = " + ssc.Saldo.Wert);
                        }
                        else
                            Log.Add(" Result: Nicht bis heute, Salden werden nicht berechnet: DatumBis=" + DatumBis);
                    }
                    rsKonto.Update();
                    Log.Add(" Result: WriteToDB ");

                    Log.Out("Umsätze auswerten");
                    // The scraper's balance value is handed to the parser together with the booked
                    // transactions, and parser progress goes through clsResult.ParserCallback.
                    Parser.MibelixWriteToDB.WriteSSCToDatabase(KontoID, ssc.Umsaetze, Global.Db, 
                        new Parser.MibelixWriteToDB.CallbackDelegate(clsResult.ParserCallback), ssc.Saldo.Wert);

                    if (MibelixOption.Flag.ParserLog)
                    {
                        Log.Add("________Parser-Log_______");
                        Log.Add(Parser.Logger.Log + Environment.NewLine);
                        Log.Add("________Parser-Log-Ende_______");
                    }
                    // Pending transactions are rewritten only when there were booked transactions
                    // in this result.
                    WriteUngebuchteUms(ssc, KontoID);
                }
                rsKonto.Close();
            }
            else
                MibelixOption.MsgBox("Konto nicht gefunden: ID = " + KontoID.ToString(), "Result SSC");
        }

        /// <summary>
        /// Deletes this account's Typ 1 rows from OffeneUmsätze and inserts one row per pending
        /// transaction that has a non-empty amount. New IDs continue from the table's last ID, for
        /// example after last ID 40, two entries get 41 and 42. Currency is always stored as EUR,
        /// and name and purpose lines are joined with tabs. Any exception is shown in a message box
        /// and not rethrown.
        /// </summary>
        private static void WriteUngebuchteUms(MibelixSsc ssc, int KontoID)
        {
            try
            {
                Log.Add("WriteUngebuchteUms: " + ssc.UmsaetzeUngebucht.Count.ToString());
                Log.Add("  Alte Einträge löschen");
                Global.Db.Execute("DELETE FROM OffeneUmsätze WHERE KontoID = " + KontoID.ToString() + " AND Typ = 1");
                if(ssc.UmsaetzeUngebucht.Count > 0)
                {
                    RecordSet rsOffenUms = new RecordSet("SELECT * FROM OffeneUmsätze WHERE KontoID = " + KontoID.ToString(), Global.Db);
                    int UmsID = clsDb.FindLastID("OffeneUmsätze");
                    for (int i = 0; i < ssc.UmsaetzeUngebucht.Count; i++)
                    {
                        MibelixUmsatz aUms = ssc.UmsaetzeUngebucht[i];
                        if(!string.IsNullOrEmpty(aUms.Betrag.Wert))
                        {
                            Log.Add(i.ToString() + ": " + aUms.Betrag?.ToString() + " / " + aUms.VWZ.GetFirst());
                            rsOffenUms.AddNew();
                            UmsID += 1;
                            rsOffenUms.SetLong("ID", UmsID);
                            rsOffenUms.SetLong("Typ", Global.TypeOpenUmsatz);
                            rsOffenUms.SetLong("Status", 0);
                            rsOffenUms.SetLong("KontoID", KontoID);
                            rsOffenUms.SetValue("KontoNummer", "");
                            rsOffenUms.SetValue("BLZ_Konto", "");
                            rsOffenUms.SetValue("Betrag", aUms.Betrag.Wert);                    // Betrag als TEXT!
                            rsOffenUms.SetValue("Währung", "EUR");
                            rsOffenUms.SetValue("Name", aUms.Name.GetAll('\t'));
                            rsOffenUms.SetValue("VWZ", aUms.VWZ.GetAll('\t'));
                            rsOffenUms.SetValue("BuchungsDatum", aUms.Buchungsdatum);
                            rsOffenUms.SetValue("Wertstellungsdatum", aUms.Wertstellungsdatum);
                        }
                    }
                    rsOffenUms.Update();
                    rsOffenUms.Close();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString(), "SSC:WriteUngebuchteUms");
            }
        }
        
        /// <summary>
        /// Writes status, error text and the current date and time to the order row the recordset
        /// is positioned on; only a sent order also gets its Typ changed to AuftragSent.
        /// </summary>
        private static void pSetAuftragStatus(RecordSet rsAuftr, bool bSent, int Status, string ErrText)
        {
            rsAuftr.SetLong("Status", Status);
            if (bSent) rsAuftr.SetLong("Typ", (int)DbDataType.AuftragSent);
            rsAuftr.SetValue("ErrText", ErrText);
            rsAuftr.SetValue("Datum", MibelixProcs.TodayHbci());
            rsAuftr.SetValue("Zeit", MibelixProcs.NowHbci());
            rsAuftr.Update();
        }

        /// <summary>
        /// Same update as the overload above, but loads the order by ID first and writes only if a
        /// row was found.
        /// </summary>
        private static void pSetAuftragStatus(int AuftrID, bool bSent, int Status, string ErrText)
        {
            RecordSet rsAuftr = new RecordSet("SELECT * FROM Aufträge WHERE ID = " + AuftrID.ToString(), Global.Db);
            if (rsAuftr.EOF == false)
            {
                rsAuftr.SetLong("Status", Status);
                if (bSent) rsAuftr.SetLong("Typ", (int)DbDataType.AuftragSent);
                rsAuftr.SetValue("ErrText", ErrText);
                rsAuftr.SetValue("Datum", MibelixProcs.TodayHbci());
                rsAuftr.SetValue("Zeit", MibelixProcs.NowHbci());
                rsAuftr.Update();
            }
            rsAuftr.Close();
            rsAuftr = null;
        }
     
        /// <summary>
        /// With the defaults, Start becomes 1 and Ende the string length, so the first Start-1
        /// characters are kept and Ende-Start asterisks follow; a six-character input yields five
        /// asterisks. An empty string is returned unchanged.
        /// </summary>
        private static string HideString(string sIn, int Start = 0, int Ende = 0)
        {
            if (Start <= 0) Start = 1;
            if (Ende <= 0) Ende = sIn.Length;
            if (Ende > sIn.Length) Ende = sIn.Length;
            string result;
            if (Start > 0 & Start < sIn.Length)
                result = sIn.Substring(0, Start - 1) + new string('*', Ende - Start) + sIn.Substring(Ende);
            else
                result = sIn;
            return result;
        }

    }
}
