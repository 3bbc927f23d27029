/*
 * Builds HBCI batch orders from the Sammelaufträge header table and its SammelEinzel entry rows,
 * and keeps those tables and the MultiPay rows in Zahlungen up to date after a send. The entry
 * points that send (HbGVSammelauftrag, SammelSepaSendDirekt and SepaEinzelSammelLast) write their
 * data into the shared Global.Hb.Auftrag.Daten and Global.Hb.Auftrag.Sammel objects. Each then
 * hands off to Sammel.SetIt or Sammel.SendDirekt. After a send, SammelNachSend marks the header
 * done, copies recurring batches to their next date and expands the entry texts, while
 * MultiPayNachSend moves each payment's NextTermin forward. The helpers that split, recount and
 * mirror batches keep the header's Anzahl and Betrag in step with its entries.
 */
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using System;
using System.Collections.Generic;

/// <summary>
/// Send.clsSammel
///
/// </summary>
namespace Mibelix.Syleno.Send
{
    /// <summary>
    /// Holds no state of its own; all data passes through the database tables and the global
    /// Global.Hb.Auftrag objects, so calls that fill Daten and Sammel must not be interleaved.
    /// </summary>
    static class clsSammel
    {
        public const int FLAG_MP_OLD = 0b10;                 // markiert, wenn MultiPay-Auftrag ausgeführt wurde und unterjährig ist
        /// <summary>
        /// Both flags share the 0b10 bit, so a test of that bit alone matches FLAG_MP_OLD and
        /// FLAG_MP_DEL alike; MultiPayNachSend writes FLAG_MP_OLD as the whole Flags value, which
        /// clears any other bits.
        /// </summary>
        public const int FLAG_MP_DEL = 0b11;                 // markiert, wenn MultiPay-Auftrag nach FLAG_MP_OLD gelöscht werden kann


        /// <summary>
        /// HbGVSammelauftrag()
        ///
        /// erstellt einen Sammelauftrags-HBCI-String
        /// </summary>
        /// <param name="rs">Record; Record, aus dem gelesen wird</param>
        /// <param name="MakeHBCISegment">Boolean; bei True wird das clsAuftragsdaten-Obekt gefüllt,bei False nur die ID-Liste generiert</param>
        /// <param name="AuftrKennung">String; neue Kennung, die den Auftrag ersetzt (bei TAN2Step)</param>
        public static int HbGVSammelauftrag(Db.RecordSet rs, bool MakeHBCISegment, string AuftrKennung, clsBank Bank)
        {
            // rsSammel stays open for the whole method: the ID list is read from it first, and
            // each ID is then looked up again in the same record set.
            Db.RecordSet rsSammel = new Db.RecordSet();
            // The IDs of the entries are collected first, in ascending ID order, so the second
            // loop can visit them in that order with Find.
            List<int> SammelList = new List<int>();
            int AuftrKontoID;
            string DatumAusf = "";
            Db.RecordSet rsVorlage;
            // anz counts every listed entry, including those later skipped because Find misses or
            // the account lookup fails; the check after the loop compares it with Sammel.Count.
            int anz = 0;
            string Auf;
            int dbAuftr = 0;
            // Running sum over the entries; it is cut to text for ZeitEinheit of the batch header.
            double gesBetrag = 0;
            int SammelID = 0;


            // With MakeHBCISegment set, rs is an Aufträge row whose SammelID points to the header;
            // otherwise rs is already a Sammelaufträge row and is used as the template directly.
            if (MakeHBCISegment)                    // NEUER AUFTRAG
            {
                dbAuftr = rs.GetLong("ID");
                SammelID = rs.GetLong("SammelID");
                rsVorlage = new Db.RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID.ToString(), Global.Db);
                rsVorlage.MoveFirst();
                // The message does not stop the method; with no header row, later reads from
                // rsVorlage see EOF.
                if (rsVorlage.EOF)
                    MibelixOption.MsgBox("Sammelauftrag nicht gefunden!",
                             "HbSend:Sammelauftrag");
            }
            else
            {
                rsVorlage = rs;
            }
            // An empty AuftrKennung keeps the header's own Kennung; any other value replaces it
            // for the whole batch and for every entry.
            if (AuftrKennung != "")                               // neue Auftragskennung (bei TAN2Step)
            {
                Auf = AuftrKennung;
                Log.Add("HbGVSammelAuftrag: AuftrKennung = " + Auf);
            }
            else
            {
                Auf = rsVorlage.GetValue("Kennung");      // normal
            }


            // Entries are selected by the template's own ID, which in the MakeHBCISegment case
            // equals SammelID read at 44.
            rsSammel.Open("SELECT * FROM SammelEinzel where SammelID = "
                           + rsVorlage.GetLong("ID").ToString()
                           + " ORDER BY ID", Global.Db);

            // A State() other than 1 leaves SammelList empty, so no entry is added and the method
            // ends with the "no orders" message.
            if (rsSammel.State() == 1)                                    // Liste der beteiligten Einzelaufträge
            {
                rsSammel.MoveFirst();
                while (!rsSammel.EOF)
                {
                    SammelList.Add(rsSammel.GetLong("ID"));
                    rsSammel.MoveNext();
                }
            }

            AuftrKontoID = rsVorlage.GetLong("KontoID");
            Global.Hb.Auftrag.Daten.RefNr = rsVorlage.GetValue("RefNr");

            // Only these four codes carry an execution date; HKCCM also counts as a SEPA batch in
            // KennungIsSEPASammel but gets no AusfDatum here.
            if (Auf == "HKBME" || Auf == "HKDME" || Auf == "HKCME" || Auf == "HKDMC")      // DE-SEPA-Aufträge
            {
                DatumAusf = rsVorlage.GetValue("AusfDatum");
                // Only an eight-character date is passed on; any other length blanks DatumAusf, so
                // the batch header at 164 gets an empty AusfDatum.
                if (DatumAusf.Length == 8)
                    Global.Hb.Auftrag.Daten.AusfDatum = DatumAusf;
                else
                    DatumAusf = "";
            }


            /*-----> erste Daten im Auftrgsobjekt  -----*/

            Global.Hb.Auftrag.Sammel.Clear();

            // One record set is reused for the account lookup of every entry; it is closed at the
            // end of each successful pass so the next lookup can open it again.
            Db.RecordSet rsAuftrKonto = new Db.RecordSet(); // Konto des le0gen Auftrages lesen
            for (var i = 0; i < SammelList.Count; i++)
            {
                // Find is started from the first row on each pass, because the previous Find left
                // the cursor on the previous entry.
                rsSammel.MoveFirst();
                rsSammel.Find("ID", SammelList[i].ToString());

                anz += 1;

                if (!rsSammel.EOF)
                {
                    // The account is the same for all entries (AuftrKontoID from the header), but
                    // it is looked up again per entry; a failed lookup skips the entry and later
                    // triggers the count mismatch message.
                    if (clsDb.SucheKontoByID(AuftrKontoID, rsAuftrKonto)) // Konto, Name, Betrag, Text1 und Kennung
                    {
                        // Each pass overwrites these fields of the shared Global.Hb.Auftrag.Daten,
                        // so only the last entry's values remain in Daten after the loop.
                        Global.Hb.Auftrag.Daten.Name[1] = clsDb.DbSplitWert(rsAuftrKonto.GetValue("Name"), 1);
                        clsSendHbci.FillAuftragsKonto(AuftrKontoID, Global.Hb.Auftrag.Daten.Konto);
                        Global.Hb.Auftrag.Daten.GegenKonto.Nummer = rsSammel.GetValue("Konto_Empf");
                        Global.Hb.Auftrag.Daten.GegenKonto.BLZ = rsSammel.GetValue("BLZ_Empf");
                        Global.Hb.Auftrag.Daten.Betrag.Wert = rsSammel.GetValue("Betrag");
                        Global.Hb.Auftrag.Daten.Betrag.Währung = rsSammel.GetValue("Währung");
                        Global.Hb.Auftrag.Daten.GegenName[1] = rsSammel.GetValue("Name");
                        Global.Hb.Auftrag.Daten.GegenName[2] = "";
                        Global.Hb.Auftrag.Daten.Vwz[0] = Global.Hb.Parser.AutoText(rsSammel.GetValue("VWZ"));
                        // The same TextSchl column fills the numeric key, its text form and the
                        // SEPA purpose code.
                        Global.Hb.Auftrag.Daten.TextSchl = rsSammel.GetLong("TextSchl");
                        Global.Hb.Auftrag.Daten.TextSchlStr = rsSammel.GetValue("TextSchl");
                        Global.Hb.Auftrag.Daten.PurposeCode = rsSammel.GetValue("TextSchl");

                        // Mandatsdaten muss irgendwie anders zum Senden zugewiesen werden
                        // Weg: In der SammelEinzel-Tabelle ist schon eines Spalte MandatsRef vorhanden
                        clsSepa.SEPASetzeMandatsDaten(Global.Hb.Auftrag.Daten, rsSammel.GetValue("MandatsRef"));
                        // Sequence type and creditor ID belong to the header, so every entry of
                        // the batch gets the same values.
                        Global.Hb.Auftrag.Daten.SequenceTyp = rsVorlage.GetValue("Sequenz");
                        Global.Hb.Auftrag.Daten.GläubigerID = rsVorlage.GetValue("GläubigerID");
                        Global.Hb.Auftrag.Daten.EndToEndId = rsSammel.GetValue("EndToEndId");

                        // Each entry is given the batch code Auf, not the Kennung stored in its
                        // SammelEinzel row.
                        Global.Hb.Auftrag.Daten.Kennung = Auf;

                        gesBetrag += MibelixProcs.BetragWert(Global.Hb.Auftrag.Daten.GegenKonto.Nummer);

                        // The header's stored Kennung is passed here, even when AuftrKennung
                        // replaced Auf for the TAN two-step case.
                        Global.Hb.Auftrag.Sammel.Add(rsVorlage.GetValue("Kennung"));         // Auftrag wird dem erzeugten Sammelauftrag hinzugefügt

                        rsAuftrKonto.Close();
                    }
                }
            }

            // Speicher wiederfreigeben
            rsAuftrKonto = null;


            /*-----> erster Auftrag wird für SendHbci aufgebaut  -----*/

            if (Global.Hb.Auftrag.Sammel.Count > 0)
            {
                // When fewer entries reached the batch than were listed, only the message is shown
                // and the method returns 0 at 190, so no partial batch is sent.
                if (Global.Hb.Auftrag.Sammel.Count != anz)
                {
                    MibelixOption.MsgBox("Es wurden nur " + Global.Hb.Auftrag.Sammel.Count + " Aufträge von " + anz + " Aufträgen angelegt", "HbSend:Sammelauftrag");
                }
                else
                {
                    // Without MakeHBCISegment the entries are only loaded into Sammel; the header
                    // is not filled and 0 is returned.
                    if (MakeHBCISegment)
                    {
                        // The batch header object is filled from the template after all entries
                        // are in, so values from the last entry in Daten do not leak into it.
                        MibelixHbParser9.clsAuftragsDaten AusfAuftrag = Global.Hb.Auftrag.Sammel.Auftrag;
                        clsSendHbci.FillAuftragsKonto(AuftrKontoID, AusfAuftrag.Konto);
                        AusfAuftrag.Betrag.Währung = rsVorlage.GetValue("Währung");
                        AusfAuftrag.Betrag.Wert = rsVorlage.GetValue("Betrag");
                        AusfAuftrag.Name[1] = rsVorlage.GetValue("Name");
                        // Turnus of the batch header carries the number of entries (the Anzahl
                        // column), not a repeat interval.
                        AusfAuftrag.Turnus = rsVorlage.GetLong("Anzahl").ToString();
                        AusfAuftrag.Kennung = Auf;
                        AusfAuftrag.ZeitEinheit = Procs.MibelixProcs.Left(gesBetrag.ToString(), 10);
                        AusfAuftrag.AusfDatum = DatumAusf;
                        AusfAuftrag.Sammel = true;
                        Log.Add("HbGVSammelAuftrag: " + Auf + "/" + AusfAuftrag.Turnus + "/" + AusfAuftrag.Name[1]);
                        Log.Add("HbGVSammelauftrag: BLZ = " + Bank.BLZ + " / Kennung = " + Auf);

                        // SEpaPain muss im Sammelauftrag auf das erste Element gesetzt werden  
                        if (Bank.BLZ == "70020270")
                        {
                            // The pain descriptor is read from the bank parameter data for this
                            // bank code, HBCI version and order code; it decides which pain
                            // message version the bank expects.
                            string pain = Global.Hb.Parameter.BPD().GetValue(MibelixHbSegment9.enBPDValues.mibelixBPDDescriptor,
                                                                            Bank.BLZ, Bank.HBCIVersion, Auf);

                            Log.Add("HbGVSammelauftrag: pain = " + pain);
                            // Only for these two pain versions is the batch's AuftragsId set by
                            // clsPainTest.SepaSammel from the header ID and account; other
                            // versions leave it as it is.
                            if (pain.Contains("001.001.09") || pain.Contains("008.001.08"))
                            {
                                AusfAuftrag.AuftragsId = Classes.clsPainTest.SepaSammel(SammelID, AuftrKontoID, pain);
                            }
                        }

                        // SetIt is given the Aufträge row ID and the header's stored Kennung; its
                        // return value is the method's result.
                        return Global.Hb.Auftrag.Sammel.SetIt(dbAuftr, rsVorlage.GetValue("Kennung"));
                    }
                    else
                    {
                        return 0;
                    }
                }

                return 0;
            }
            else
            {
                // Reached when SammelList was empty, or when no listed entry got past Find and the
                // account lookup.
                MibelixOption.MsgBox("Keine Aufträge im Sammelauftrag vorhanden!", "HbSend:Sammelauftrag");
                return 0;
            }
        }

        /// <summary>
        /// SammelSepaSendDirekt()
        /// 
        /// schickt einen Sammelauftrags-HBCI-String direkt an MibelixHbci
        /// </summary>
        public static int SammelSepaSendDirekt(Db.RecordSet rs)
        {
            // Sends a batch whose pain XML is already built: the record's Memo column holds the
            // XML and its AuftragsID column holds the pain descriptor, so no entry rows are read.
            Log.Add("SammelSendDirekt : Start");
            int AuftrKontoID;
            string Kennung = rs.GetValue("Kennung");
            AuftrKontoID = rs.GetLong("KontoID");
            int dbAuftr = rs.GetLong("ID");



            // 03.03.2025 - Multi-Xml-Sammelauftrag: senden
            string memo = rs.GetValue("Memo");

            // neu 03.03.2025 - wird von paindesc benötigt (für TAN)
            string paindesc = rs.GetValue("AuftragsID");

            // Only the batch header is filled; Daten and the entry list of Sammel are not touched,
            // so the XML in memo is the only source of entry data.
            MibelixHbParser9.clsAuftragsDaten AusfAuftrag = Global.Hb.Auftrag.Sammel.Auftrag;
            clsSendHbci.FillAuftragsKonto(AuftrKontoID, AusfAuftrag.Konto);
            AusfAuftrag.Betrag.Währung = rs.GetValue("Währung");
            AusfAuftrag.Betrag.Wert = rs.GetValue("Betrag");
            AusfAuftrag.Name[1] = rs.GetValue("Name");
            // Here Turnus is read from the record's Turnus column, whereas HbGVSammelauftrag takes
            // the entry count from Anzahl.
            AusfAuftrag.Turnus = rs.GetLong("Turnus").ToString();
            AusfAuftrag.Kennung = Kennung;
            AusfAuftrag.Sammel = true;
            Log.Add("SammelSendDirekt : " + Kennung + "/" + AusfAuftrag.Turnus + "/" + AusfAuftrag.Name[1]);
            Log.Add("     PainDesc = " + paindesc);

            // Only the first 60 characters of the XML go into the log.
            Log.Add("     XML = " + Procs.MibelixProcs.Left(memo, 60) + "...");



            // The Aufträge row ID, the code, the descriptor and the XML are passed unchanged; the
            // return value of SendDirekt is the result.
            return (Global.Hb.Auftrag.Sammel.SendDirekt(dbAuftr, Kennung, paindesc, memo));

        }


        /// <summary>
        /// Sends a single SEPA order from an Aufträge row as a batch with exactly one entry, for a
        /// bank that takes only batch orders. The single code is changed to its batch code; any
        /// other code returns 0 with a message.
        /// </summary>
        public static int SepaEinzelSammelLast(int BankID, int KontoID, Db.RecordSet rsAufträge)
        {
            Log.Add("SepaEinzelSammelLast");
            // Clearing first makes the single Add at 284 the only entry, which the Count check at
            // 287 relies on.
            Global.Hb.Auftrag.Sammel.Clear();

            string Kennung = rsAufträge.GetValue("Kennung");
            Log.Add("SepaEinzelSammelLast: Kennung = " + Kennung);

            Global.Hb.Auftrag.Daten.Kennung = Kennung;
            // The sender name comes from the account holder of KontoID, not from the order row.
            Global.Hb.Auftrag.Daten.Name[1] = Global.Konten.ItemByID(KontoID).Inhaber;
            clsSendHbci.FillAuftragsKonto(KontoID, Global.Hb.Auftrag.Daten.Konto);
            Global.Hb.Auftrag.Daten.GegenKonto.Nummer = rsAufträge.GetValue("EmpfKonto");
            Global.Hb.Auftrag.Daten.GegenKonto.BLZ = rsAufträge.GetValue("EmpfBLZ");
            Global.Hb.Auftrag.Daten.GegenKonto.Land = rsAufträge.GetValue("BankLand");
            Global.Hb.Auftrag.Daten.Betrag.Wert = rsAufträge.GetValue("betrag");
            Global.Hb.Auftrag.Daten.Betrag.Währung = rsAufträge.GetValue("Währung");
            Global.Hb.Auftrag.Daten.GegenName[0] = rsAufträge.GetValue("Name");
            Global.Hb.Auftrag.Daten.Vwz[0] = Global.Hb.Parser.AutoText(rsAufträge.GetValue("VWZ"));
            // StringToInt converts the text key here, where HbGVSammelauftrag reads it with
            // GetLong.
            Global.Hb.Auftrag.Daten.TextSchl = MibelixProcs.StringToInt(rsAufträge.GetValue("TextSchl"));
            Global.Hb.Auftrag.Daten.TextSchlStr = rsAufträge.GetValue("TextSchl");
            Global.Hb.Auftrag.Daten.GläubigerID = rsAufträge.GetValue("GläubigerID");
            clsSepa.SEPASetzeMandatsDaten(Global.Hb.Auftrag.Daten, rsAufträge.GetValue("MandatsRef"));

            // The execution date is taken as stored, with no length check as in HbGVSammelauftrag.
            Global.Hb.Auftrag.Daten.AusfDatum = rsAufträge.GetValue("AusfDatum");



            // The batch header is copied field by field from Daten, so the header and its one
            // entry have the same amount, text, accounts and date.
            Global.Hb.Auftrag.Sammel.Auftrag.Kennung = Kennung;
            Global.Hb.Auftrag.Sammel.Auftrag.Betrag.Wert = Global.Hb.Auftrag.Daten.Betrag.Wert;
            Global.Hb.Auftrag.Sammel.Auftrag.Betrag.Währung = Global.Hb.Auftrag.Daten.Betrag.Währung;
            Global.Hb.Auftrag.Sammel.Auftrag.Vwz[0] = Global.Hb.Auftrag.Daten.Vwz[0];
            Global.Hb.Auftrag.Sammel.Auftrag.GegenName[0] = Global.Hb.Auftrag.Daten.GegenName[0];
            Global.Hb.Auftrag.Sammel.Auftrag.Konto.Nummer = Global.Hb.Auftrag.Daten.Konto.Nummer;
            Global.Hb.Auftrag.Sammel.Auftrag.Konto.BLZ = Global.Hb.Auftrag.Daten.Konto.BLZ;
            Global.Hb.Auftrag.Sammel.Auftrag.GegenKonto.Nummer = Global.Hb.Auftrag.Daten.GegenKonto.Nummer;
            Global.Hb.Auftrag.Sammel.Auftrag.GegenKonto.BLZ = Global.Hb.Auftrag.Daten.GegenKonto.BLZ;
            Global.Hb.Auftrag.Sammel.Auftrag.Konto.KontoName = Global.Hb.Auftrag.Daten.Konto.KontoName;
            Global.Hb.Auftrag.Sammel.Auftrag.TAN = Global.Hb.Auftrag.Daten.TAN;
            // Turnus "1" matches the one entry, in the same way that HbGVSammelauftrag puts the
            // entry count into Turnus.
            Global.Hb.Auftrag.Sammel.Auftrag.Turnus = "1";
            Global.Hb.Auftrag.Sammel.Auftrag.ZeitEinheit = Global.Hb.Auftrag.Daten.GegenKonto.Nummer;
            Global.Hb.Auftrag.Sammel.Auftrag.AusfDatum = Global.Hb.Auftrag.Daten.AusfDatum;
            Global.Hb.Auftrag.Sammel.Auftrag.GläubigerID = Global.Hb.Auftrag.Daten.GläubigerID;
            // Mandate data is set on the header as well as on Daten (261), because the header is a
            // separate object.
            clsSepa.SEPASetzeMandatsDaten(Global.Hb.Auftrag.Sammel.Auftrag, rsAufträge.GetValue("MandatsRef"));

            Global.Hb.Auftrag.Sammel.Add(Kennung);


            // Any count other than one means the entry was not taken into the batch, and nothing
            // is sent.
            if (Global.Hb.Auftrag.Sammel.Count == 1)
            {
                // Maps the single order code to its batch code: HKBSE becomes HKBME, HKDSC becomes
                // HKDMC, and HKDSE becomes HKDME.
                if (Kennung == "HKBSE") Kennung = "HKBME";
                else if (Kennung == "HKDSC") Kennung = "HKDMC";
                else if (Kennung == "HKDSE") Kennung = "HKDME";
                else
                {
                    // Änderung und Löschung (HKDSA, HKDSL, HKBSL) gingen sonst als neue
                    // Sammellastschrift (HKDME) an die Bank.
                    MibelixOption.MsgBox("Das Institut unterstützt keine Einzel-Lastschriften; Änderung und Löschung (" + Kennung + ") sind so nicht möglich.", "HbSend:SepaEinzelSammelLast");
                    // Returning 0 here sends nothing, so a change or delete code never reaches
                    // SetIt.
                    return 0;
                }

                // SetIt gets the mapped batch code, while Sammel.Add at 284 was called with the
                // original single code.
                return Global.Hb.Auftrag.Sammel.SetIt(rsAufträge.GetLong("ID"), Kennung);
            }
            else
            {
                // Reached when the Count check at 287 fails after the single Add.
                MibelixOption.MsgBox("Auftrag konnte nicht angelegt werden - Institut unterstützt keine Einzel-Lastschrift!", "HbSend:SepaEinzelSammelLast");
                return 0;
            }
        }

        /// <summary>
        /// SammelSetStatus()
        /// </summary>
        /// <param name="SammelID">Sammelauftragsdatensatz-ID</param>
        public static void SammelSetStatus(int SammelID)
        {
            // Only updates the header; unlike SammelNachSend it makes no copy and leaves the entry
            // texts unchanged.
            Db.RecordSet rs = new Db.RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID.ToString(), Global.Db);
            rs.MoveFirst();

            if (rs.EOF)
                MibelixOption.MsgBox("Sammelauftrag nicht gefunden!",
                         "RequestAntwortAuswerten:Sammelauftrag SetStatus");

            else
            {
                // Status 1 together with today's date in HBCI form records that the batch was
                // executed.
                rs.SetLong("Status", 1);                            // zuletzt ausgeführt
                rs.SetValue("Datum", MibelixProcs.TodayHbci());         // Ausführungsdatum
                rs.Update();
            }
            rs.Close();
            rs = null;
        }

        /// <summary>
        /// SammelNachSend()
        /// </summary>
        public static void SammelNachSend(int SammelID)
        {
            // Runs after a batch was sent: copies a recurring batch to its next date, marks the
            // header executed and expands the placeholders in its entries' texts.
            Log.Add("SammelNachSend");
            string Kennung;

            Db.RecordSet rs = new Db.RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID.ToString(), Global.Db);
            rs.MoveFirst();
            if (rs.EOF)
            {
                MibelixOption.MsgBox("Sammelauftrag nicht gefunden!",
                                 "HbSend.clsSammel.SammelNachSend");

            }
            else
            {
                Kennung = rs.GetValue("Kennung");

                // A Turnus of 0 means a one-off batch, so no follow-up copy is made.
                if (rs.GetLong("Turnus") > 0)       // Wenn Turnus nicht 0, dann Daten neuer Sammelauftrag am 08.07.2022
                {
                    // Besides the SEPA batch codes from KennungIsSEPASammel, the codes HKSUB and
                    // HKSLA are also copied.
                    if (Kennung == "HKSUB" || Kennung == "HKSLA" || KennungIsSEPASammel(Kennung))
                    {
                        // The copy is made before SammelAutoText at 366 rewrites the texts, so the
                        // new batch keeps the purpose texts as they were before expansion; the
                        // returned ID or -1 is not used.
                        SammelCopyAuftrag(SammelID);
                    }
                }

                rs.SetLong("Status", 1);                            // zuletzt ausgeführt
                rs.SetValue("Datum", MibelixProcs.TodayHbci());         // Ausführungsdatum
                rs.Update();

                // Runs on the executed batch's own entries, not on the copy made at 358.
                SammelAutoText(SammelID);
            }
            rs.Close();
        }

        /// <summary>
        /// SammelCopyAuftrag()
        /// </summary>
        static int SammelCopyAuftrag(int SammelID)
        {
            // Creates a new header and new entries from an executed batch, moved forward by Turnus
            // months, and returns the new header ID, or -1 if the header is missing.
            Db.RecordSet rsVorlage = new Db.RecordSet();
            Db.RecordSet rsNeu = new Db.RecordSet();

            Log.Add("SammelCopyAuftrag " + Convert.ToString(SammelID));

            // zulezt ausgeführten Auftrag aus Vorlage lesen
            rsVorlage.Open("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID.ToString(), Global.Db);
            int ID;
            // The & operator evaluates both sides; EOF is checked even when the record set is not
            // open.
            if (rsVorlage.State() == (int)Db.DDParam.adStateOpen & !rsVorlage.EOF)
            {
                rsVorlage.MoveFirst();
                // Tabelle - Daten aus der Vorlage kopieren
                rsNeu.Open("SELECT * FROM Sammelaufträge", Global.Db);
                rsNeu.AddNew();
                // The new ID is one above the highest existing ID, read just before the insert.
                ID = clsDb.FindLastID("Sammelaufträge") + 1;
                rsNeu.SetLong("ID", ID);
                rsNeu.SetLong("KontoID", rsVorlage.GetLong("KontoID"));
                // Status 0 marks the copy as still to be executed, while the template keeps its
                // own status.
                rsNeu.SetLong("Status", 0);                         // Zustand - nicht erledigt
                rsNeu.SetValue("Kennung", rsVorlage.GetValue("Kennung"));
                // The next date is the template's date plus Turnus months; a Turnus outside 1 to
                // 24 gives an empty AusfDatum.
                rsNeu.SetValue("AusfDatum",
                                GetNextTermin(rsVorlage.GetValue("AusfDatum"),
                                              rsVorlage.GetLong("Turnus")));
                rsNeu.SetLong("Turnus", rsVorlage.GetLong("Turnus"));
                rsNeu.SetValue("Name", rsVorlage.GetValue("Name"));
                rsNeu.SetLong("Anzahl", rsVorlage.GetLong("Anzahl"));
                rsNeu.SetValue("Währung", rsVorlage.GetValue("Währung"));
                rsNeu.SetValue("Betrag", rsVorlage.GetValue("Betrag"));
                rsNeu.SetValue("RefNr", rsVorlage.GetValue("RefNr"));
                rsNeu.SetValue("Sequenz", rsVorlage.GetValue("Sequenz"));
                // The stored XML is copied as it is, so it still holds the content of the executed
                // batch.
                rsNeu.SetValue("XML", rsVorlage.GetValue("XML"));
                rsNeu.SetValue("GläubigerID", rsVorlage.GetValue("GläubigerID"));
                // Datum of the copy is the creation day, while AusfDatum holds the next execution
                // date.
                rsNeu.SetValue("Datum", MibelixProcs.TodayHbci());      // Erstellung Vorlage
                rsNeu.Update();
                rsNeu.Close();
                rsVorlage.Close();
            }
            else
            {
                MibelixOption.MsgBox("Sammelauftrag nicht gefunden!", "Send_clsSammel:SammelCopyAuftrag");
                return -1;
            }

            // Einzelaufträge kopieren
            Log.Add("SammelCopyAuftrag Einzelaufträge kopieren");
            // rsVorlage was already closed at 410, so the State check avoids a second close.
            if (rsVorlage.State() == (int)Db.DDParam.adStateOpen) rsVorlage.Close();
            rsVorlage.Open("SELECT * FROM SammelEinzel WHERE SammelID = " + SammelID.ToString(),
                                   Global.Db);
            // Entry IDs continue from the highest existing ID and go up by one per copied row, so
            // a batch of three entries with the highest ID at 40 gets 41, 42 and 43.
            int newID = clsDb.FindLastID("SammelEinzel");
            if (!rsVorlage.EOF)
            {
                rsVorlage.MoveFirst();
                if (rsNeu.State() == (int)Db.DDParam.adStateOpen) rsNeu.Close();
                // The filter ID = 0 opens the table with no rows, only to insert new ones with
                // AddNew.
                rsNeu.Open("SELECT * FROM SammelEinzel WHERE ID = 0", Global.Db);
                while (!rsVorlage.EOF)
                {
                    rsNeu.AddNew();
                    newID = newID + 1;
                    rsNeu.SetLong("ID", newID);
                    rsNeu.SetValue("Konto_Empf", rsVorlage.GetValue("Konto_Empf"));
                    // Each copied entry points to the new header ID set at 391, not to the
                    // template.
                    rsNeu.SetLong("SammelID", ID);
                    rsNeu.SetValue("Kennung", rsVorlage.GetValue("Kennung"));
                    rsNeu.SetValue("BLZ_Empf", rsVorlage.GetValue("BLZ_Empf"));
                    rsNeu.SetValue("Name", rsVorlage.GetValue("Name"));
                    rsNeu.SetValue("Betrag", rsVorlage.GetValue("Betrag"));
                    rsNeu.SetValue("Währung", rsVorlage.GetValue("Währung"));
                    rsNeu.SetValue("TextSchl", rsVorlage.GetValue("TextSchl"));
                    rsNeu.SetValue("VWZ", rsVorlage.GetValue("VWZ"));
                    rsNeu.SetValue("MandatsRef", rsVorlage.GetValue("MandatsRef"));
                    rsNeu.SetValue("EndToEndId", rsVorlage.GetValue("EndToEndId"));
                    rsNeu.SetLong("Kategorie", rsVorlage.GetLong("Kategorie"));

                    rsNeu.Update();

                    rsVorlage.MoveNext();
                }
                rsNeu.Close();
                rsVorlage.Close();
            }

            // A template with no entries still returns the new header ID; the copy then has no
            // entries.
            return ID;
        }

        /// <summary>
        /// GetNextTermin()
        ///
        /// berechnet das nächste Termin
        /// </summary>
        static string GetNextTermin(string dat, int turnus)
        {
            DateTime neu;
            string retstr;
            // Only a Turnus of 1 to 24 months gives a next date; any other value, including 0 for
            // one-off batches, returns an empty string.
            if (turnus < 1 || turnus > 24)
            {
                retstr = "";
            }
            else
            {
                neu = MibelixProcs.ConvHbci2Date(dat);        // NeuAnlage 24.11.2019
                // AddMonths keeps the day of the month where it can and otherwise uses the last
                // day of the target month, so day 31 plus one month lands on the last day of a
                // shorter month.
                neu = neu.AddMonths(turnus);
                retstr = MibelixProcs.ConvDate2Hbci(neu);
            }
            return retstr;
        }

        /// <summary>
        /// SammelAutoText()
        /// 
        /// An allen VWZ-Zeilen des aktuellen bzw. ausgewählten Sammelauftrags wird Parser.AutoText ausgeführt
        ///
        /// </summary>
        /// <param name="SammelID">Sammelauftrag</param>
        static void SammelAutoText(int SammelID)
        {
            // Replaces every purpose text of the batch's entries with the result of
            // Parser.AutoText.Get; errors are only logged, so a failure leaves the texts partly or
            // not at all changed.
            Log.Add("SammelAutoText  SammelID = " + SammelID.ToString());
            try
            {
                Db.RecordSet rs = new Db.RecordSet("SELECT * FROM SammelEinzel WHERE SammelID = "
                                                     + System.Convert.ToString(SammelID), Global.Db);
                // With no entries the record set stays open and is not closed.
                if (!rs.EOF)
                {
                    rs.MoveFirst();
                    while (!rs.EOF)
                    {
                        rs.SetValue("VWZ", Parser.AutoText.Get(rs.GetValue("VWZ")));
                        rs.MoveNext();
                    }
                    // Update is called once after the loop, on the row the cursor is on when the
                    // loop ends.
                    rs.Update();
                    rs.Close();
                }
            }
            catch (Exception e)
            {
                Log.Add("SammelAutoText: Exception = " + e);
            }
        }

        /// <summary>
        /// doNewSammelAuftrag()
        /// <summary>
        /// <remarks>15.05.01</remarks>
        /// <param name="SammelID">SammelAuftrag, welcher aufgelöst wird</param>
        /// <param name="EinzelIDs">durch Tab getrennte Liste der einzelnen Einzelaufträge</param>
        /// <returns>ID des neuen Sammelauftrages, 0 wenn kein Fehlersammelauftrag vorhanden ist</returns>
        public static int doNewSammelAuftrag(int SammelID, string EinzelIDs)
        {
            // Splits a batch: a new header named after the old one with "_Fehler" is created, the
            // listed entries are moved to it, and the counts and totals of both headers are
            // computed again.
            Db.RecordSet rsOld = new Db.RecordSet();
            Db.RecordSet rsEinzel = new Db.RecordSet();
            bool bOK;
            int SammelNew = 0;
            rsOld.Open("select * from Sammelaufträge where ID = " + SammelID.ToString(), Global.Db);
            if (rsOld.State() == (int)Db.DDParam.adStateOpen & !rsOld.EOF)
            {
                rsOld.MoveFirst();
                // The filter ID = 0 opens the header table with no rows, only for the insert.
                rsEinzel.Open("select * from Sammelaufträge where ID = 0", Global.Db);
                rsEinzel.AddNew();
                SammelNew = clsDb.FindLastID("Sammelaufträge") + 1;
                rsEinzel.SetLong("ID", SammelNew);
                rsEinzel.SetLong("KontoID", rsOld.GetLong("KontoID"));
                rsEinzel.SetLong("Status", 0);
                rsEinzel.SetValue("Kennung", rsOld.GetValue("Kennung"));
                // Copies the header fields, including NextTermin and Flags, which
                // SammelCopyAuftrag does not copy, but not Sequenz, XML or GläubigerID.
                rsEinzel.SetValue("NextTermin", rsOld.GetValue("NextTermin"));
                rsEinzel.SetLong("Turnus", rsOld.GetLong("turnus"));
                rsEinzel.SetValue("Name", rsOld.GetValue("Name") + "_Fehler");
                rsEinzel.SetLong("Anzahl", rsOld.GetLong("Anzahl"));
                rsEinzel.SetValue("Währung", rsOld.GetValue("Währung"));
                rsEinzel.SetValue("Betrag", rsOld.GetValue("Betrag"));
                rsEinzel.SetValue("AusfDatum", rsOld.GetValue("AusfDatum"));
                rsEinzel.SetValue("RefNr", rsOld.GetValue("RefNr"));
                rsEinzel.SetValue("Datum", MibelixProcs.TodayHbci());      // Erstellung Vorlage
                rsEinzel.SetLong("Flags", rsOld.GetLong("Flags"));
                rsEinzel.Update();
                rsEinzel.Close();
                rsOld.Close();
                bOK = true;
            }
            else
                bOK = false;

            if (!bOK)
            {
                MibelixOption.MsgBox("Der Sammelauftrag konnte nicht gefunden werden", "Send_clsSammel doNewSammelAuftrag");
                // A missing header returns -1 and creates nothing.
                return -1;
            }
            else
            {
                // EinzelIDs in ein Array umwandeln
                string[] IDString = EinzelIDs.Split('\t');

                // Dazugehörigen Einzelaufträge zum Sammelauftrag hinzufügen
                if (rsOld.State() == (int)Db.DDParam.adStateOpen)
                    rsOld.Close();

                for (var i = 0; i < IDString.Length; i++)
                {
                    // Empty and non-numeric items are skipped, so a bad item does not stop the
                    // other entries from moving.
                    if (IDString[i] != "" && int.TryParse(IDString[i], out int EinzelID))
                    {
                        rsOld.Open("select * from SammelEinzel where ID = " + EinzelID.ToString(), Global.Db);
                        // An ID with no SammelEinzel row is passed over; the entry is not checked
                        // to belong to the old batch.
                        if (!rsOld.EOF)
                        {
                            rsOld.SetLong("SammelID", SammelNew);
                            rsOld.Update();
                        }
                        rsOld.Close();

                    }
                }
                // Both headers are recounted, so Anzahl and Betrag match the entries now under
                // each of them.
                UpdateSammelDetails(SammelID);
                UpdateSammelDetails(SammelNew);

                return SammelNew;
            }
        }

        /// <summary>
        /// GetErrorIDs()
        /// <summary>
        private static string GetErrorIDs(int SammelID, string EinzelNr, out int Anzahl, out double betrag)
        {
            // Turns a colon-separated list of entry positions into the tab-separated ID list that
            // doNewSammelAuftrag reads; positions start at 1 and follow the entries in ID order.
            int i;
            string[] Nr;
            string IDs = "";
            Anzahl = 0;
            betrag = 0;

            Nr = EinzelNr.Split(':');
            Db.RecordSet rsEinzel = new Db.RecordSet("select * from SammelEinzel where SammelID = " + SammelID.ToString() + " ORDER BY ID", Global.Db);
            // i is the position of the current entry, one-based. With EinzelNr "2:4" and five
            // entries, the second and fourth entries match, giving "ID2\tID4\t", Anzahl 2 and the
            // sum of their two amounts.
            i = 1;
            if (rsEinzel.State() == (int)Db.DDParam.adStateOpen && !rsEinzel.EOF)
            {
                rsEinzel.MoveFirst();
                while (!rsEinzel.EOF)
                {
                    for (var j = 0; j < Nr.Length; j++)
                    {
                        // The break stops at the first match, so a position given twice in
                        // EinzelNr is counted once.
                        if (i == MibelixProcs.StringToInt(Nr[j]))
                        {
                            IDs = IDs + rsEinzel.GetLong("ID") + "\t";
                            Anzahl = Anzahl + 1;
                            betrag = betrag + MibelixProcs.BetragWert(rsEinzel.GetValue("Betrag"));
                            break;
                        }
                    }
                    i = i + 1;
                    rsEinzel.MoveNext();
                }
            }
            rsEinzel.Close();
            return IDs;
        }

        /// <summary>
        /// UpdateSammelDetails()
        /// <summary>
        public static void UpdateSammelDetails(int ID)
        {
            // Recomputes the header's Anzahl and Betrag from its entries; a missing header is
            // passed over with no message.
            int Anzahl;
            double BetrSumme;
            Db.RecordSet rsSammel = new Db.RecordSet("SELECT * FROM Sammelaufträge WHERE ID =" + ID.ToString(), Global.Db);
            if (rsSammel.State() == (int)Db.DDParam.adStateOpen && !rsSammel.EOF)
            {
                rsSammel.MoveFirst();
                BetrSumme = GetSammelBetrag(ID, out Anzahl);
                rsSammel.SetLong("Anzahl", Anzahl);
                // The total is formatted as an amount string before it is stored, the same text
                // form in which Betrag is read elsewhere.
                rsSammel.SetValue("Betrag", MibelixProcs.FormatBetrag(MibelixProcs.Betrag2String(BetrSumme)));
                rsSammel.Update();
            }
            rsSammel.Close();
            rsSammel = null;
        }

        /// <summary>
        /// GetSammelBetrag()
        /// <summary>
        public static double GetSammelBetrag(int ID, out int Anzahl)
        {
            // Sums the entry amounts of a batch and returns the count through Anzahl; with no
            // entries both are 0.
            double BetrSumme = 0;
            Anzahl = 0;
            Db.RecordSet rsEinzel = new Db.RecordSet("SELECT * FROM SammelEinzel WHERE SammelID =" + ID.ToString(), Global.Db);
            // The loop starts at the record set's current row as opened, with no MoveFirst.
            while (!rsEinzel.EOF)
            {
                BetrSumme += MibelixProcs.BetragWert(rsEinzel.GetValue("Betrag"));
                Anzahl = Anzahl + 1;
                rsEinzel.MoveNext();
            }
            rsEinzel.Close();
            rsEinzel = null;
            return BetrSumme;
        }

        /// <summary>
        /// AuftragEinfügen()
        /// <summary>
        /// <remarks>15.05.01</remarks>
        /// <param name="SammelID">Sammelauftragsdatensatz-ID</param>
        /// <param name="Status">Status der in die Aufträge-Datenbasis geschrieben werden soll</param>
        public static void AuftragEinfügen(int SammelID, int Status)
        {
            // Adds one Aufträge row for a batch header so the batch can be sent as an order; the
            // row keeps the link in SammelID.
            Db.RecordSet rsSammel = new Db.RecordSet("SELECT * FROM Sammelaufträge WHERE ID = " + SammelID.ToString(), Global.Db);
            rsSammel.MoveFirst();
            Db.RecordSet rsAuftrag = new Db.RecordSet("select * from Aufträge where ID = 0", Global.Db);
            rsAuftrag.AddNew();
            // The new order ID is one above the highest existing ID in Aufträge.
            rsAuftrag.SetLong("ID", clsDb.FindLastID("Aufträge") + 1);
            rsAuftrag.SetLong("Status", Status);
            rsAuftrag.SetLong("KontoID", rsSammel.GetLong("KontoID"));
            rsAuftrag.SetValue("Betrag", rsSammel.GetValue("Betrag"));
            rsAuftrag.SetValue("Währung", rsSammel.GetValue("Währung"));
            rsAuftrag.SetValue("Kennung", rsSammel.GetValue("Kennung"));
            rsAuftrag.SetValue("Name", rsSammel.GetValue("Name"));
            // The order's Turnus takes the header's entry count, as HbGVSammelauftrag and
            // AuftragAktualisieren also read it.
            rsAuftrag.SetLong("Turnus", rsSammel.GetLong("Anzahl"));
            rsAuftrag.SetLong("SammelID", rsSammel.GetLong("ID"));
            rsAuftrag.SetValue("Datum", MibelixProcs.TodayHbci());
            rsAuftrag.SetValue("Zeit", MibelixProcs.NowHbci());
            rsAuftrag.Update();
            rsAuftrag.Close();
            rsSammel.Close();
        }

        /// <summary>
        /// AuftragAktualisieren()
        /// <summary>
        public static void AuftragAktualisieren(Db.RecordSet rsAuftr)
        {
            // Copies Betrag and the entry count from the batch header into the given order row,
            // for example after UpdateSammelDetails changed them.
            Db.RecordSet rsSammel = new Db.RecordSet("SELECT * FROM SammelAufträge WHERE id = " + rsAuftr.GetLong("SammelID"), Global.Db);
            if (!rsSammel.EOF)
            {
                rsSammel.MoveFirst();
                // The order row is updated only when it is on a record; if the header or the order
                // row is missing, nothing is written.
                if (!rsAuftr.EOF)
                {
                    rsAuftr.SetValue("Betrag", rsSammel.GetValue("Betrag"));
                    rsAuftr.SetLong("Turnus", rsSammel.GetLong("Anzahl"));
                    rsAuftr.Update();
                }
            }
            rsSammel.Close();
        }

        /// <summary>
        /// KennungIsSEPASammel()
        /// <summary>
        /// <remarks>22.09.2008</remarks>
        /// <param name="Kennung">Auftragskennung</param>
        /// <returns>True, wenn Auftragskennung ein SEPA-Sammelauftrag ist</returns>
        public static bool KennungIsSEPASammel(string Kennung)
        {
            // Returns true for five SEPA batch codes; SammelNachSend uses it to decide which
            // recurring batches are copied.
            switch (Kennung)
            {
                case "HKCCM":
                case "HKCME":
                case "HKDME":
                case "HKBME":
                case "HKDMC":
                    {
                        return true;
                    }
                default:
                    {
                        return false;
                    }
            }
        }

        /// <summary>
        /// Ends the MultiPay round for one batch ID: each payment in Zahlungen that was linked to
        /// it is released, given its next due date and, if no further run falls within its end
        /// date, flagged FLAG_MP_OLD.
        /// </summary>
        public static void MultiPayNachSend(int SammelID)
        {
            Log.Add("MultiPayNachSend: Start");
            using (Db.RecordSet rs = new Db.RecordSet(@"Select * from Zahlungen where SammelID = " + SammelID.ToString(), Global.Db))
            {
                // The reference date comes from the first row's Zuletzt column and is used for all
                // rows; with no rows it stays at the current time.
                DateTime Zuletzt = DateTime.Now;
                rs.MoveFirst();
                if (!rs.EOF)
                    Zuletzt = MibelixProcs.ConvHbci2Date(rs.GetValue("Zuletzt"));
                Log.Add("MultiPayNachSend: RecordCount = " + rs.RecordCount.ToString());
                Log.Add("MultiPayNachSend: Zuletzt = " + MibelixProcs.ConvDate2String(Zuletzt));
                while (!rs.EOF)
                {
                    // Setting SammelID to 0 releases the payment from this batch for every row,
                    // whatever its Turnus.
                    rs.SetLong("SammelID", 0);
                    if (rs.GetLong("Turnus") != 0)
                    {
                        // The next date follows NextTermin forward by the Turnus until it lies
                        // after Zuletzt, as computed in GetNextZahlungTermin.
                        DateTime dnew = GetNextZahlungTermin(MibelixProcs.ConvHbci2Date(rs.GetValue("NextTermin")),
                                                             rs.GetLong("Turnus"), Zuletzt);
                        rs.SetValue("NextTermin", MibelixProcs.ConvDate2Hbci(dnew));
                        string sv = rs.GetValue("Letztmals");
                        
                        // unterjährige Ausfuehrung wird abgelegt
                        if (sv is not null && sv.Length == 8)
                        {
                            DateTime dOld = MibelixProcs.ConvHbci2Date(sv);
                            // The DateTime.MinValue check keeps a date that did not convert from
                            // counting as an end date.
                            if (dnew > dOld && dOld > DateTime.MinValue)
                            {
                                Log.Add("Historie: nächste - " + dnew.ToShortDateString() + ", letzte - " + dOld.ToShortDateString() + ", as string '" + rs.GetValue("Letztmals") + "'");
                                rs.SetLong("Flags", FLAG_MP_OLD);
                            }
                        }

                    }
                    else
                    {
                        Log.Add("Historie: Turnus = 0 ");
                        // A payment with Turnus 0 has no further run, so it is flagged at once.
                        rs.SetLong("Flags", FLAG_MP_OLD);
                    }
                    rs.MoveNext();
                }
                // Update is called once after the loop, on the row the cursor is on when the loop
                // ends.
                rs.Update();
            }
        }
        /// <summary>
        /// liefert automatisch den nächsten Termin, 
        /// wid von MultiPayNachSend() benutzt.
        /// </summary>
        /// <param name="dAkt">Fälligkeitstag des MultiPay-Datensatzes</param>
        /// <param name="iTurnus">Turnus des MultiPay-Datensatzes</param>
        /// <param name="dVon">Datum der letzten Bankanfrage für MultiPay</param>
        private static DateTime GetNextZahlungTermin(DateTime dAkt, int iTurnus, DateTime dVon)
        {
            // Moves a due date forward in whole Turnus steps until it is past dVon. Turnus 1 to 6,
            // 9 and 12 step by that many months; 13, 26 and 52 step by 28, 14 and 7 days.
            bool bRepeat = true;
            DateTime dRueck = dAkt;
            // A due date already after dVon is returned unchanged, without any step.
            if (dRueck > dVon)
            {
                return dRueck;
            }
            // dLetzter is the result; it only changes once a step passes dVon, so for Turnus 0 and
            // -1 the current time is returned.
            DateTime dLetzter = DateTime.Now;
            while (bRepeat)
            {
                switch (iTurnus)
                {
                    case -1:
                    case 0:
                        break;
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 9:
                    case 12:
                        // For example, a due date 10 days before dVon with Turnus 1 moves one
                        // month ahead and is returned after the first step.
                        dRueck = dRueck.AddMonths(iTurnus);
                        break;
                    case 13:
                        dRueck = dRueck.AddDays(28);
                        break;
                    case 26:
                        dRueck = dRueck.AddDays(14);
                        break;
                    case 52:
                        // With Turnus 52, a due date 10 days before dVon goes to 3 days before,
                        // then to 4 days after, and that date is returned.
                        dRueck = dRueck.AddDays(7);
                        break;
                    default:
                        // Ein anderer Turnus hat keinen nächsten Termin: bisher lief die Schleife
                        // hier endlos, weil dRueck nie nach dVon kam.
                        return dVon;
                }
                if (iTurnus > 0)
                {
                    // A step that lands exactly on dVon repeats, so the returned date is always
                    // strictly after dVon.
                    if (dRueck <= dVon)
                        bRepeat = true;
                    else
                    {
                        bRepeat = false;
                        dLetzter = dRueck;
                    }
                }
                else
                    bRepeat = false;
            }
            return dLetzter;
        }
    }
}
