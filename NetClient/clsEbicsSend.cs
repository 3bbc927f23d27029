/*
 * Runs EBICS orders through the private Senden helper, which sends an order over the contact and
 * logs its trace. Downloads (HKD, HPD, PTK, HVU) decode the result data as UTF-8 XML and write it
 * to the BankDaten and Konten tables, the static Protokoll property or a message box. The entry
 * points that take only a BankID or a clsBankDaten first read the contact and get the security
 * medium through clsEbics. They release the medium once their orders are sent. EbicsSendOrders
 * walks each account's orders with the given status, applies the four-eyes check and builds a pain
 * message per order. It sends each one and writes its outcome back to the row before moving on.
 * Settings come from Global and UserSave, and a Freischalt run reports its result through
 * clsFreischalt.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Parser;
using Mibelix.Syleno.Procs;
using Subsembly.EBICS;

namespace Mibelix.Syleno.NetClient
{
    /// <summary>
    /// Die EBICS-Aufträge an die Bank: Kunden- und Kontodaten (HKD), Bankparameter (HPD),
    /// Protokoll (PTK), VEU-Übersicht (HVU) und das Senden der Zahlungsaufträge (CCT, CDD, CD1, CDB).
    /// </summary>
    public static class clsEbicsSend
    {
        /// <summary>Aufträge.Status nach dem Senden, wie 015 (clsSsc) sie schreibt: gesendet, Fehler.</summary>
        public const int StatusGesendet = 4;
        public const int StatusFehler = 3;

        /// <summary>Das zuletzt abgeholte EBICS-Protokoll (PTK).</summary>
        public static string Protokoll { get; private set; } = "";

        /// <summary>
        /// Holt die Kunden- und Kontodaten (HKD) und schreibt die Konten des Zugangs BankID mit
        /// ihren erlaubten Auftragsarten (Konten.EbicsOrders) in die Datenbank.
        /// </summary>
        public static bool EbicsSendHKD(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium)
        {
            Log.ShowProgress("Kunden- und Kontodaten abrufen (HKD)");
            // Senden returns the same order object it was given, so hkd carries the success flag
            // and result data once the call is done.
            EbicsOrder hkd = Senden(contact, new EbicsOrder("HKD"), secMedium);
            if (!hkd.Success)
            {
                return false;
            }
            // The result is expected to be an XML root whose direct children are OrderType and
            // Account elements; a parse failure throws out of this method.
            XElement daten = XElement.Parse(Encoding.UTF8.GetString(hkd.ResultData));
            // Every order type of the access is joined with single spaces, for example "CCT CDD
            // PTK", and this same string is stored on every account.
            string auftragsarten = string.Join(" ", daten.Elements("OrderType").Select(e => e.Value));
            int anzahl = 0;
            foreach (XElement konto in daten.Elements("Account"))
            {
                KontoSpeichern(BankID, contact.PartnerID, konto, auftragsarten);
                anzahl++;
            }
            // Only the first Account's BankCode is used; without an account or a BankCode the row
            // in BankDaten keeps its Bankleitzahl.
            string blz = (string)daten.Element("Account")?.Element("BankCode");
            if (blz != null)
            {
                Global.DbConn.Execute("UPDATE BankDaten SET Bankleitzahl = @p0 WHERE ID = @p1", blz, BankID);
            }
            Log.ShowProgress(anzahl + " Konten, Auftragsarten: " + auftragsarten);
            return true;
        }

        /// <summary>
        /// Finds the account by BankID and IBAN, or inserts it, and overwrites its data from the
        /// HKD element on every call.
        /// </summary>
        private static void KontoSpeichern(int BankID, string KundenID, XElement konto, string auftragsarten)
        {
            string iban = (string)konto.Element("IBAN");
            using (RecordSet rs = new RecordSet("SELECT * FROM Konten WHERE BankID = @p0 AND IBAN = @p1", Global.DbConn, BankID, iban))
            {
                if (rs.EOF)
                {
                    rs.AddNew();
                    // New ID and Nr are each one above the current table maximum, for example a
                    // highest ID of 41 gives 42.
                    rs.SetLong("ID", Global.DbConn.GetMax("ID", "Konten") + 1);
                    rs.SetLong("Nr", Global.DbConn.GetMax("Nr", "Konten") + 1);
                    rs.SetLong("BankID", BankID);
                    rs.SetLong("KontoTyp", (int)mibelixKontoTyp.ktBankkonto);
                    rs.SetBool("OnlineKonto", true);
                    // The Description attribute names the account if it is non-empty, otherwise
                    // the IBAN does; this is set only on insert, so a later HKD keeps an existing
                    // name.
                    rs.SetValue("KontoName", (string)konto.Attribute("Description") is string d && d != "" ? d : iban);
                    Log.Add("  neues Konto " + iban);
                }
                rs.SetValue("IBAN", iban);
                // Missing elements are stored as "", and a missing Currency attribute as EUR.
                rs.SetValue("BIC", (string)konto.Element("BIC") ?? "");
                rs.SetValue("KontoNummer", (string)konto.Element("AccountNumber") ?? "");
                rs.SetValue("BLZ_Konto", (string)konto.Element("BankCode") ?? "");
                rs.SetValue("KontoWährung", (string)konto.Attribute("Currency") ?? "EUR");
                rs.SetValue("Name", (string)konto.Element("Holder") ?? "");
                rs.SetValue("Kontoproduktbezeichnung", (string)konto.Attribute("Description") ?? "");
                rs.SetValue("KundenID", KundenID);
                rs.SetValue("EbicsOrders", auftragsarten);
                rs.Update();
            }
        }

        /// <summary>Holt die Bankparameter (HPD): Adresse, Name des Instituts, EBICS-Version.</summary>
        public static bool EbicsSendHPD(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium)
        {
            Log.ShowProgress("Bankparameter abrufen (HPD)");
            EbicsOrder hpd = Senden(contact, new EbicsOrder("HPD"), secMedium);
            if (!hpd.Success)
            {
                return false;
            }
            XElement daten = XElement.Parse(Encoding.UTF8.GetString(hpd.ResultData));
            // Without URL or Version in the answer, the contact's URL and the library's protocol
            // version are written instead.
            Global.DbConn.Execute("UPDATE BankDaten SET Kommunikationsadresse = @p0, EbicsVersion = @p1 WHERE ID = @p2",
                (string)daten.Element("URL") ?? contact.Url, (string)daten.Element("Version") ?? EbicsVersion.Protokoll, BankID);
            Log.Add("  Institut: " + (string)daten.Element("Institute"));
            return true;
        }

        /// <summary>
        /// Holt das Protokoll der Bank (PTK) für den Zeitraum Global.ProtokollVonDatum bis
        /// ProtokollBisDatum (TT.MM.JJJJ, leer: ohne Grenze) ins Protokoll und nach Protokoll.
        /// Ein Zeitraum ohne Einträge ist kein Fehler.
        /// </summary>
        public static bool EbicsSendPTK(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium)
        {
            Log.ShowProgress("Protokoll abrufen (PTK) " + Global.ProtokollVonDatum + " - " + Global.ProtokollBisDatum);
            EbicsOrder ptk = new EbicsOrder("PTK");
            // Datum gives null for an empty or malformed string, which leaves that end of the
            // period open.
            ptk.StartDate = Datum(Global.ProtokollVonDatum);
            ptk.EndDate = Datum(Global.ProtokollBisDatum);
            // The return value is not needed because the order object itself carries the result.
            Senden(contact, ptk, secMedium);
            if (ptk.Success)
            {
                Protokoll = Encoding.UTF8.GetString(ptk.ResultData);
            }
            else if (ptk.TechnicalReturnCode.IsOK && ptk.BusinessReturnCode.ReturnCode == "090005")
            {
                // A technically successful exchange with business return code 090005 counts as a
                // period without entries rather than a failure.
                Protokoll = "";
            }
            else
            {
                // On other failures Protokoll keeps the text of the previous call.
                return false;
            }
            Log.Add("EBICS-Protokoll der Bank:");
            Log.Add(Protokoll == "" ? "  (keine Einträge im Zeitraum)" : Protokoll);
            return true;
        }

        private static DateTime? Datum(string TTMMJJJJ)
        {
            // The format requires two-digit day and month and a four-digit year; a single-digit
            // day without a leading zero fails and yields null.
            if (DateTime.TryParseExact(TTMMJJJJ ?? "", "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d))
            {
                return d;
            }
            return null;
        }

        /// <summary>Holt das Protokoll (PTK) des Zugangs und zeigt es.</summary>
        public static void ProtokollSynchron(int BankID)
        {
            clsBankDaten bank = new clsBankDaten();
            bank.BankID = BankID;
            // The bank object carries only the BankID; all of its other fields keep their
            // defaults.
            EbicsContact contact = clsEbics.EbicsLeseKontakt(bank);
            IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bank);
            if (secMedium == null)
            {
                Log.Add("  secMedium == null: EXIT");
                return;
            }
            bool ok = EbicsSendPTK(BankID, contact, secMedium);
            // The medium is released before the message box is shown, whether or not the order
            // succeeded.
            secMedium.Release();
            ZeigeProtokoll(ok);
        }

        private static void ZeigeProtokoll(bool ok)
        {
            if (ok)
            {
                MessageBox.Show(Protokoll == "" ? "Im Zeitraum gibt es keine Einträge." : Protokoll, "EBICS-Protokoll "
                    + Global.ProtokollVonDatum + " - " + Global.ProtokollBisDatum);
            }
            else
            {
                MessageBox.Show("Das Protokoll konnte nicht abgeholt werden. Näheres steht im Sendeprotokoll.", "EBICS-Protokoll");
            }
        }

        /// <summary>Holt die Aufträge, die auf weitere Unterschriften warten (HVU), und zeigt sie.</summary>
        public static bool GetAndShowVEU(int BankID, EbicsContact contact, IEbicsSecurityMedium secMedium)
        {
            EbicsOrder hvu = EbicsSendHVU(contact, secMedium, out string liste);
            if (!hvu.Success)
            {
                // On failure the order's return codes are shown instead of the list.
                clsResult.EbicsShowResults(hvu);
                return false;
            }
            MessageBox.Show(liste == "" ? "Es warten keine Aufträge auf Unterschriften." : liste, "EBICS VEU");
            return true;
        }

        /// <summary>
        /// Die VEU-Übersicht (HVU): je wartendem Auftrag eine Zeile mit Auftragsart, Auftragsnummer,
        /// Teilnehmer, Datum und Unterschriften; "" wenn keiner wartet.
        /// </summary>
        public static EbicsOrder EbicsSendHVU(EbicsContact contact, IEbicsSecurityMedium secMedium, out string liste)
        {
            Log.ShowProgress("VEU-Übersicht abrufen (HVU)");
            EbicsOrder hvu = Senden(contact, new EbicsOrder("HVU"), secMedium);
            // liste is set before the success check so that the out parameter is assigned on every
            // path.
            liste = "";
            if (hvu.Success)
            {
                XElement daten = XElement.Parse(Encoding.UTF8.GetString(hvu.ResultData));
                // Each line looks like "CCT 12  USER1  date  Unterschriften 1 von 2"; a missing
                // attribute becomes an empty piece of the line.
                liste = string.Join(Environment.NewLine, daten.Elements("Order").Select(o => (string)o.Attribute("Type") + " " + (string)o.Attribute("ID")
                    + "  " + (string)o.Attribute("UserID") + "  " + (string)o.Attribute("Date") + "  Unterschriften "
                    + (string)o.Attribute("SignaturesDone") + " von " + (string)o.Attribute("SignaturesRequired")));
                Log.Add(liste);
            }
            return hvu;
        }

        /// <summary>VEU-Übersicht des Zugangs BankID.</summary>
        public static bool SendHVU(int BankID)
        {
            clsBankDaten bank = new clsBankDaten();
            bank.BankID = BankID;
            EbicsContact contact = clsEbics.EbicsLeseKontakt(bank);
            IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bank);
            if (secMedium == null)
            {
                return false;
            }
            bool ok = GetAndShowVEU(BankID, contact, secMedium);
            secMedium.Release();
            return ok;
        }

        /// <summary>
        /// Sendet die zum Senden markierten Aufträge (Status) der Konten des Zugangs als SEPA-
        /// Nachricht und speichert bei jedem, ob die Bank ihn angenommen hat (Typ gesendet,
        /// Status StatusGesendet, Auftragsnummer in ErrText) oder nicht (StatusFehler, Flags Bit 0,
        /// Rückmeldung in ErrText). Aufträge, die nach dem Vier-Augen-Prinzip der Benutzer nicht
        /// senden darf, bleiben liegen. Falsch, wenn ein Auftrag nicht angenommen wurde.
        /// </summary>
        public static bool EbicsSendOrders(clsBankDaten bank, int Status, clsBanken Banken)
        {
            Log.ShowAktion("EBICS: " + bank.BankName);
            EbicsContact contact = clsEbics.EbicsLeseKontakt(bank);
            IEbicsSecurityMedium secMedium = clsEbics.EbicsGetSecMedium(contact, bank);
            if (secMedium == null)
            {
                Log.Add("  secMedium == null: EXIT");
                return false;
            }
            // ok starts true and is ANDed with each sent order's result, so a run whose orders are
            // all held back by the four-eyes check returns true.
            bool ok = true;
            foreach (KontoDaten konto in bank.Konten)
            {
                // Each account queries its own rows; the row is updated in place as the loop goes.
                using (RecordSet rs = new RecordSet("SELECT * FROM Aufträge WHERE KontoID = @p0 AND Typ = @p1 AND Status = @p2",
                    Global.DbConn, konto.KontoID, (int)DbDataType.Auftrag, Status))
                {
                    while (!rs.EOF)
                    {
                        string kennung = rs.GetValue("Kennung");
                        string text = kennung + " " + rs.GetValue("Name") + " " + rs.GetValue("Betrag") + " " + rs.GetValue("Währung");
                        // Rows held back by the four-eyes check are left unchanged and are not
                        // counted in Banken.Progress.
                        if (!DarfSenden(rs.GetValue("Signatur")))
                        {
                            Log.ShowProgress(text + ": nach dem Vier-Augen-Prinzip nicht gesendet");
                            rs.MoveNext();
                            continue;
                        }
                        string fehler = SendeAuftrag(contact, secMedium, konto, rs, out string auftragsId);
                        // The outcome is written to the row right after each send, so orders
                        // already sent keep their status if a later one fails.
                        SetzeStatus(rs, fehler, auftragsId);
                        ok &= fehler == null;
                        // Progress counts accepted and rejected orders alike.
                        Banken.Progress++;
                        Log.ShowProgress(text + ": " + (fehler ?? "gesendet, Auftragsnummer " + auftragsId));
                        rs.MoveNext();
                    }
                }
            }
            secMedium.Release();
            // The overall result is reported to clsFreischalt only while a Freischalt run is
            // active.
            if (Classes.clsFreischalt.IsFreischalt)
            {
                Classes.clsFreischalt.Success = ok;
            }
            return ok;
        }

        /// <summary>Die EBICS-Auftragsart eines Einzelauftrags, "" wenn er so nicht gesendet werden kann.</summary>
        private static string EbicsArt(string kennung)
        {
            // Transfers of both kinds map to CCT; the three direct debit kinds map to CDD, CD1 and
            // CDB.
            switch (kennung)
            {
                case "HKCCS":
                case "HKCSE":
                    return "CCT";
                case "HKDSE":
                    return "CDD";
                case "HKDSC":
                    return "CD1";
                case "HKBSE":
                    return "CDB";
            }
            return "";
        }

        /// <summary>Sendet den Auftrag der aktuellen Zeile; null wenn die Bank ihn angenommen hat, sonst der Grund.</summary>
        private static string SendeAuftrag(EbicsContact contact, IEbicsSecurityMedium secMedium, KontoDaten konto, RecordSet rs, out string auftragsId)
        {
            auftragsId = "";
            string kennung = rs.GetValue("Kennung");
            string art = EbicsArt(kennung);
            if (art == "")
            {
                return "Der Geschäftsvorfall " + kennung + " kann über EBICS nicht gesendet werden.";
            }
            // Every type other than CCT is built as a direct debit message.
            string xml = PainXml(konto, rs, art != "CCT");
            if (xml == "")
            {
                // The parser's Logger.Log text is appended to explain why no message was built.
                return "Die SEPA-Nachricht konnte nicht erzeugt werden: " + Logger.Log;
            }
            EbicsOrder order = new EbicsOrder(art);
            order.OrderData = Encoding.UTF8.GetBytes(xml);
            if (Global.SendSim)
            {
                Log.Add("  SendSim: " + art + " nicht gesendet" + Environment.NewLine + xml);
                // With SendSim, null makes the caller mark the order as sent, with an empty order
                // number.
                return null;
            }
            Senden(contact, order, secMedium);
            // The order ID is read after the exchange whatever its outcome, and it may be empty.
            auftragsId = order.OrderID;
            return order.Success ? null : clsResult.EbicsResultText(order);
        }

        /// <summary>Die pain.001- (Überweisung) oder pain.008-Nachricht (Lastschrift) des Auftrags.</summary>
        private static string PainXml(KontoDaten konto, RecordSet rs, bool bLastschrift)
        {
            MibelixAuftrag a = new MibelixAuftrag();
            a.Kennung = rs.GetValue("Kennung");
            a.Name = konto.Inhaber;
            // Tabs in the holder name are turned into spaces before trimming, because the account
            // holder text may contain tabs.
            a.AuftragGeber = konto.Inhaber.Replace('\t', ' ').Trim();
            a.Konto.Name = konto.KontoName;
            a.Konto.Nummer = konto.KontoNummer;
            a.Konto.BLZ = konto.BLZ_Konto;
            a.Konto.IBAN = konto.IBAN;
            a.Konto.BIC = konto.BIC;
            a.Konto.Waehrung = konto.KontoWährung;
            a.Empfaenger = rs.GetValue("Name");
            a.GegenKonto.Name = rs.GetValue("Name");
            a.GegenKonto.IBAN = rs.GetValue("EmpfKonto");
            a.GegenKonto.BIC = rs.GetValue("EmpfBLZ");
            a.Betrag.Wert = rs.GetValue("Betrag");
            a.Betrag.Waehrung = rs.GetValue("Währung");
            a.Verwendungszweck = rs.GetValue("VWZ");
            a.EndToEndID = rs.GetValue("EndToEndId");
            a.PurposeCode = rs.GetValue("TextSchl");
            a.AusfDatum = rs.GetValue("AusfDatum");
            if (bLastschrift)
            {
                // Mandatsdaten: Referenz, Datum der Unterschrift, Sequenz, durch Tab getrennt.
                string[] mandat = rs.GetValue("MandatsRef").Split('\t');
                // Split always yields at least one part, so the reference is always set; a value
                // without tabs leaves signature date and sequence type at their defaults.
                a.Mandatsref = mandat[0];
                if (mandat.Length > 1) a.DtOfSgntr = mandat[1];
                if (mandat.Length > 2) a.SequenceTyp = mandat[2];
                a.GläubigerID = rs.GetValue("GläubigerID");
            }
            MibelixSepa sepa = new MibelixSepa(bLastschrift ? mibelixGutLastKennung.mibelixParserLastschrift : mibelixGutLastKennung.mibelixParserGutschrift);
            sepa.Add(a);
            return sepa.GenerateXML(mibelixXMLFormat.standard, mibelixXMLVersion.Pain001001003);
        }

        /// <summary>Nach dem Vier-Augen-Prinzip darf niemand einen Auftrag senden, den er selbst angelegt hat.</summary>
        private static bool DarfSenden(string signatur)
        {
            if (!UserSave.Is4AugenPrinzip)
            {
                return true;
            }
            Exe.clsUserSave.AuftrGetSavedUser(signatur, out string angelegt, out string gesendet);
            // An order with no recorded creator may be sent by anyone; otherwise only a user other
            // than its creator may send it.
            return angelegt == "" || angelegt != UserSave.Name;
        }

        private static void SetzeStatus(RecordSet rs, string fehler, string auftragsId)
        {
            // Date and time of the attempt are written for both outcomes.
            rs.SetValue("Datum", MibelixProcs.TodayHbci());
            rs.SetValue("Zeit", MibelixProcs.NowHbci());
            if (fehler == null)
            {
                // With Typ changed to AuftragSent, the row no longer matches the Typ = Auftrag
                // queries here or in CountRequests.
                rs.SetLong("Typ", (int)DbDataType.AuftragSent);
                rs.SetLong("Status", StatusGesendet);
                // Only bit 0 is cleared and the other flags are kept, for example Flags 5 becomes
                // 4.
                rs.SetLong("Flags", rs.GetLong("Flags") & ~1);
                rs.SetValue("ErrText", auftragsId == "" ? "" : "EBICS-Auftragsnummer " + auftragsId);
                // The sender is recorded only when SaveSend is on and the row has an amount; the
                // creator read from the signature is kept.
                if (UserSave.SaveSend && rs.GetValue("Betrag") != "")
                {
                    Exe.clsUserSave.AuftrGetSavedUser(rs.GetValue("Signatur"), out string angelegt, out string gesendet);
                    rs.SetValue("Signatur", Exe.clsUserSave.AuftrSetSavedUser(angelegt, UserSave.Name, angelegt != "", true));
                }
            }
            else
            {
                rs.SetLong("Status", StatusFehler);
                // Setting bit 0 (for example 4 becomes 5) makes CountRequests list the order in
                // IDsToResend when it is counted under this status.
                rs.SetLong("Flags", rs.GetLong("Flags") | 1);
                rs.SetValue("ErrText", fehler);
            }
            rs.Update();
        }

        /// <summary>Sendet den Auftrag und schreibt seinen Verlauf ins Protokoll.</summary>
        private static EbicsOrder Senden(EbicsContact contact, EbicsOrder order, IEbicsSecurityMedium secMedium)
        {
            // Each exchange gets a new Win32 transport; the call fills the order object's result,
            // codes and trace.
            contact.Send(order, secMedium, new EbicsTransportWin32());
            // The trace is logged under the order type for both successful and failed exchanges.
            Log.AddEbics(order.OrderType, order.TransactionTraceText);
            return order;
        }
    }
}
