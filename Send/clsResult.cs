/*
 * Evaluates the bank's answers held in Global.Hb after a send and writes their results into the
 * database through RecordSet objects. HbAntwortAuswerten walks every request, counts successes,
 * passes each request and one shared Aufträge recordset to RequestAntwortAuswerten, and adds its
 * totals to Global.GesamtAuftr and Global.GesamtSuccess, which ZeigeGesamtMessage later
 * summarises. The Result* methods each take a request number and account ID, call a matching
 * Result method on Global.Hb for that request, then read the parsed values back from Global.Hb and
 * store them in tables such as Konto, OffeneUmsätze, Depot, DepotOrder, Bestand and
 * Zahlungsverkehr. Within each writer the parse call on Global.Hb must come before any read of its
 * properties.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Parser;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Db;
using TorroTo;
using MibelixHbParser9;
using MibelixHbSegment9;

namespace Mibelix.Syleno.Send
{
	// The data writers (ResultSAL/KAZ/CAZ/KKU/BUM/BAZ/WPD, CheckUmsSaldo, WriteUngebuchteUms) report
	// through MibelixOption.Warnung (log; a message box only with the UI) instead of MessageBox, so
	// they name no WPF type and run without WPF (tests).
	static partial class clsResult
	{
		/// <summary>
		/// Logs a summary of the totals added up over all HbAntwortAuswerten calls; it writes
		/// nothing while no order was counted. For example, 5 orders with 3 successes give the "nur
		/// 3 von 5" message.
		/// </summary>
		public static void ZeigeGesamtMessage()
		{
			if (Global.GesamtAuftr > 0)
			{
				Log.Out("_______________________________________________________");
				string message = "";
				// Three cases: every order succeeded, none did, or only some did. Singular wording
				// is used when exactly one order was counted.
				if (Global.GesamtAuftr == Global.GesamtSuccess)
				{
					if (Global.GesamtAuftr == 1)
						message = "Der Auftrag wurde erfolgreich ausgeführt!";
					else
						message = "Alle " + Global.GesamtAuftr.ToString() + " Aufträge wurden erfolgreich ausgeführt!";
				}
				else if (Global.GesamtSuccess == 0)
				{
					if (Global.GesamtAuftr == 1)
						message = "Der Auftrag konnte nicht ausgeführt werden!";
					else
						message = "Alle " + Global.GesamtAuftr.ToString() + " Aufträge konnten nicht ausgeführt werden!";
				}
				else
				{
					message = "Es wurden nur " + Global.GesamtSuccess.ToString() + " von " + Global.GesamtAuftr.ToString() + " Aufträgen erfolgreich ausgeführt.";
				}
				Log.Out(message);
			}
		}

		/// <summary>
		/// Returns the OR of all RequestAntwortAuswerten results. It returns false on the auto-sync
		/// path and on any exception. ErrorsToShow starts false and is set when fewer orders
		/// succeeded than were counted or a Freischaltung failed; RequestAntwortAuswerten may also
		/// set it through the ref argument.
		/// </summary>
		public static bool HbAntwortAuswerten(out bool ErrorsToShow, bool bShowMsg, int BankID, int BankNr = 1)
		{
			ErrorsToShow = false;
			try
			{
				int i;
				int NrOK = 0;
				string message;
				bool Flag2Set;
				RecordSet rsAufträge;
				bool Flag2SetReturn = false;

				Log.Add("___________________");
				Log.Add("Antworten auswerten");
				Flag2Set = false;

				// On these codes it returns before any request is evaluated, so the global totals
				// stay unchanged and the KIM, dialog-init and TAN checks at the end are skipped.
				if (Global.Hb.Fehler.Code == 9390 || Global.Hb.Fehler.Code == 9391)
				{
					// Fehlercode 9390 / 9391 bei sync: Fehler beim Synchronisieren. Segmentfolgenummer beim Synchronisieren der Dialoge nicht angegeben/zu hoch.
					// Der Fehler kann anscheinend einfach behoben werden, wenn die Synchronisation erneut durchgeführt wird.
					Log.Add("Fehler-Code 9390/9391 : Auto-Sync");
					Global.AutoSync(BankID);
					return Flag2SetReturn;
				}

				int RequestCount = Global.Hb.RequestCount();
				// Aufträge auswerten.
				rsAufträge = new RecordSet("SELECT * FROM Aufträge WHERE Typ = " + ((int)Global.TypeAuftrag).ToString(), Global.Db);
				// Requests are numbered from 1 to RequestCount inclusive. The Aufträge recordset
				// opened above holds all orders of the current type and is shared by every
				// evaluation in this loop, then updated and closed once after it.
				for (i = 1; i <= RequestCount; i++)
				{
					Log.Status("Antworten auswerten - " + i.ToString() + " von " + RequestCount.ToString());
					Log.Add("Antworten auswerten - " + i.ToString() + " von " + RequestCount.ToString());

					// Only requests with a positive RequestId are counted. HbWarning counts as a
					// success, and any other status, including HbSent, adds nothing to NrOK.
					if (Global.Hb.Request[i].RequestId > 0)
					{
						switch (Global.Hb.Request[i].Status)
						{
							case HbStatus.HbWarning:
							case HbStatus.HbSuccess:
								NrOK++;
								break;
							case HbStatus.HbSent:
								break;
						}
					}

					// The compound OR evaluates every request, including those with RequestId 0,
					// whatever the earlier results were.
					Flag2Set |= RequestAntwortAuswerten(i, rsAufträge, ref ErrorsToShow);
				}
				rsAufträge.Update();
				rsAufträge.Close();
				rsAufträge = null;

				// For a Freischaltung, the count is replaced by one order whose success comes from
				// clsFreischalt. Otherwise automatic orders are subtracted from the count, but
				// NrOK above also counted their successes. That is why the test below uses >=: 4
				// requests including 1 automatic one, all successful, give NrOK 4 and RequestCount
				// 3, which counts as full success.
				if (clsFreischalt.IsFreischaltung)
				{
					RequestCount = 1;
					if (clsFreischalt.Success)
						NrOK = 1;
					else
						ErrorsToShow = true;
				}
				else
				{
					RequestCount = Global.Hb.RequestCount() - Global.Hb.AutoAufträge();
				}
				Global.GesamtAuftr += RequestCount;
				Global.GesamtSuccess += NrOK;
				Flag2SetReturn = Flag2Set;

				if (RequestCount > 0)
				{
					if (NrOK >= RequestCount)
					{
						if (RequestCount == 1)
							message = "Der Auftrag wurde erfolgreich ausgeführt!";
						else
							message = "Alle " + RequestCount.ToString() + " Aufträge wurden erfolgreich ausgeführt!";
					}
					else
					{
						ErrorsToShow = true;

						if (NrOK == 0)
						{
							if (RequestCount == 1)
								message = "Der Auftrag konnte nicht ausgeführt werden!";
							else
								message = "Alle " + RequestCount.ToString() + " Aufträge konnten nicht ausgeführt werden!";
						}
						else
							message = "Es wurden nur " + NrOK.ToString() + " von " + RequestCount.ToString() + " Aufträgen erfolgreich ausgeführt.";
					}
					Log.Out(message);
					Log.Out(Global.Hb.Fehler.Text);
					// With no Flag2Set the box adds the bank's error text and a warning icon;
					// otherwise it shows only the summary. Either box appears only when bShowMsg
					// is true, while both lines are always logged.
					if (Flag2Set == false)
					{
						if (bShowMsg == true)
							MibelixOption.MsgBox(message + Environment.NewLine + Environment.NewLine +
							   Global.Hb.Fehler.Text, MessageBoxButton.OK, MessageBoxImage.Warning);
					}
					else
					{
						if (bShowMsg == true)
							MibelixOption.MsgBox(message);
					}

				}
				// These checks run on every evaluation that gets this far, even when no order was
				// counted.
				HbCheckKIM(BankID);
				CheckDlgInitRueckmeldungen(BankNr);
				// nach Freischaltung prüfen, ob TAN-Aufträge abgegeben werden dürfen
				CheckTANSync(BankNr);

				return Flag2SetReturn;
			}
			catch (Exception ex)
			{
				Log.Add("AntwortAuswerten: " + ex.ToString());
				// Any failure during evaluation ends here with false. The user is told to check
				// the transactions, because orders may already have been carried out by the bank.
				MessageBox.Show("Fehler beim Auswerten der Antworten des Instituts:\n" + ex.Message + 
					"\n\nBitte prüfen Sie über die Umsätze, ob ggf. die Aufträge ausgeführt wurden.",
					"AntwortAuswerten", MessageBoxButton.OK, MessageBoxImage.Error);
				return false;
			}
		}

		/// <summary>
		/// Writes the bank's answer to the order row with this ID. For example, text "X" with code
		/// 9050 stores "X (9050)", sets the error status and sets bit 0 in Flags. Codes below 9000
		/// only update ErrText. An ID of 0 or less is ignored, and an ID that is not found only
		/// logs EOF.
		/// </summary>
		static void SetzeAuftragsStatus(RecordSet rsAufträge, int ID, int code, string text)
		{
			Log.Add("SetzeAuftragsStatus");
			if (ID > 0)
			{
				rsAufträge.Find("ID", ID.ToString());
				if (rsAufträge.EOF)
				{
					Log.Add(" EOF");
				}
				else
				{
					rsAufträge.SetValue("ErrText", text + " (" + code.ToString() + ")");
					if (code >= 9000) 
					{
						rsAufträge.SetLong("Status", (int)SendContext.statError);
						// The OR keeps all other flag bits as they were.
						rsAufträge.SetLong("Flags", rsAufträge.GetLong("Flags") | 1);	// Bit 0 Error
					}
				}
			}
		}

		/// <summary>
		/// Stores the depot statement for the account. It uses MT535 data, or MT571 data when MT535
		/// is empty. When both are empty, the account's depot rows are deleted and a depot-type
		/// account gets a balance of 0,00 dated today. Exceptions are logged and reported, not
		/// rethrown.
		/// </summary>
		private static void ResultWPD(int ReqNr, int KontoID)
		{
			try
			{
				if (Global.Hb.Depot.ResultWPD(ReqNr) == true)
				{
					Log.Add("Depot.ResultWPD : True");

					string MT535 = Global.Hb.Depot.MT535;
					if (string.IsNullOrEmpty(MT535) == true)
					{
						Log.Add("MT535 leer");
						MT535 = Global.Hb.Depot.MT571;
						if (string.IsNullOrEmpty(MT535) == true)
						{
							Log.Add("MT571 auch leer");
						}
					}
					if (string.IsNullOrEmpty(MT535) == false)
					{
						Log.Add("Depot.WriteToDatabase");
						MibelixMT535 mt535 = new MibelixMT535(MT535);
						mt535.Depot.WriteToDatabase(KontoID, Global.Db);
						Log.AddParserLog();
					}
					else
					{
						Log.Add("MT-String leer");
						// Without any statement the old holdings of this account are removed, so
						// positions no longer reported by the bank do not remain.
						Global.Db.Execute("DELETE FROM Depot WHERE KontoID = " + KontoID.ToString());

						RecordSet rstKonto = new RecordSet();
						if (clsDb.SucheKontoByID(KontoID, rstKonto) == true)
						{
							Log.Add("Depot KontoSaldo aktualisieren");
							// Saldo in Konto setzen
							if (rstKonto.GetLong("KontoTyp") == (int)HBCIDepotKonto.DepotTyp)
							{
								rstKonto.SetValue("SaldoDatum", MibelixProcs.TodayHbci());
								rstKonto.SetValue("SaldoZeit", "");
								rstKonto.SetValue("Saldo", "0,00");
								rstKonto.Update();

							}
							else
							{
								Log.Add("KontoTyp nicht Depot: " + rstKonto.GetLong("KontoTyp").ToString());
							}
							rstKonto.Close();
						}
					}
				}
				else
				{
					Log.Add("Depot.ResultWPD : False");
				}

			}
			catch (Exception ex)
			{
				MibelixOption.Warnung(ex.Message, "ResultWPD");
				Log.Add("ResultWPD: Exception: " + ex);
			}
		}

		/// <summary>
		/// Saves the order through MibelixDepot.WriteOrderToDatabase under this ID. It then reopens
		/// the DepotOrder row with that ID to add the AuftragsID, Ordernummer and Status now held
		/// in Global.Hb.Depot. Nothing is written when ResultWPO returns false.
		/// </summary>
		private static void ResultWPO(int ID, int ReqNr, int KontoID, string MT502)
		{
			if (Global.Hb.Depot.ResultWPO(ReqNr) == true)
			{
				Log.Add("Depot.ResultWPO = true");

				MibelixDepot depot = new Mibelix.Syleno.Parser.MibelixDepot();
				depot.WriteOrderToDatabase(KontoID, "EUR", ID, true, MT502, Global.Db);

				RecordSet rstOrder = new RecordSet("SELECT * FROM DepotOrder where ID = " + ID.ToString(), Global.Db);

				if (rstOrder.State() == RecordSet.adStateOpen)
				{
					Log.Add("ResultWPO: AuftragsID = " + Global.Hb.Depot.AuftragsID);
					rstOrder.SetValue("AuftragsID", Global.Hb.Depot.AuftragsID);
					rstOrder.SetValue("Ordernummer", Global.Hb.Depot.Ordernummer);
					rstOrder.SetLong("Status", Global.Hb.Depot.Status);
					rstOrder.Update();
				}
			}
			else
			{
				Log.Add("Depot.ResultWPO = false");
			}
		}

		/// <summary>
		/// Shows security prices in a message box and writes nothing to the database. Each answer
		/// segment, counted from 1, becomes one line of the form name : exchange : last price.
		/// </summary>
		private static void ResultWPK(int ReqNr, int KontoID)
		{
			clsRequestDaten HbProc;
			// KontoID hierfür nicht benötigt
			Global.Hb.ResultRequestID(ReqNr);
			HbProc = Global.Hb.Request[ReqNr];

			// WKN ist wahrscheinlich nicht besonders übersichtlich, deshalb hier anders.
			if (HbProc.AntwortCount > 0)
			{
				string mess = "Wertpapier-Kurse:" + System.Environment.NewLine; ;
				for (int i = 1; i <= HbProc.AntwortCount; i++)
				{
					clsSegment curSegment = HbProc.get_Antwort(ref i);
					mess = mess + curSegment.get_Value(ref Elements.EL_WPBezeichnung, ref Elements.SE_Text) + " : " +
						curSegment.get_Value(ref Elements.EL_Boersenplatz, ref Elements.SE_Text) + " : " +
						curSegment.get_Value(ref Elements.EL_Letzterkurs, ref Elements.SE_Kurs) +
						System.Environment.NewLine;
				}
				Mibelix.Syleno.Option.MibelixOption.MsgBox(mess);
			}
		}

		/// <summary>
		/// Shows security master data in a message box, three lines per answer segment: name, type
		/// text and further info. Nothing is written to the database.
		/// </summary>
		private static void ResultWSD(int ReqNr, int KontoID)
		{
			clsRequestDaten HbProc;
			// KontoID hierfür nicht benötigt
			Global.Hb.ResultRequestID(ReqNr);
			HbProc = Global.Hb.Request[ReqNr];

			// WKN ist wahrscheinlich nicht besonders übersichtlich, deshalb hier anders.
			if (HbProc.AntwortCount > 0)
			{
				string mess = "Wertpapier-Stammdaten:" + System.Environment.NewLine; ;
				for (int i = 1; i <= HbProc.AntwortCount; i++)
				{
					clsSegment curSegment = HbProc.get_Antwort(ref i);
					mess = mess + curSegment.get_Value(ref Elements.EL_WPBezeichnung, ref Elements.SE_Text) +
						System.Environment.NewLine;
					mess = mess + curSegment.get_Value(ref Elements.EL_WPArttext, ref Elements.SE_Text) +
						System.Environment.NewLine;
					mess = mess + curSegment.get_Value(ref Elements.EL_Weitereinfo, ref Elements.SE_Text) +
						System.Environment.NewLine;
				}
				Mibelix.Syleno.Option.MibelixOption.MsgBox(mess);
			}
		}

		/// <summary>
		/// For each answer segment, opens the DepotOrder row whose ID equals the local id and
		/// copies the segment's AuftragsID and Ordernummer into it when the recordset is open.
		/// </summary>
		private static void ResultOAN(int ReqNr, int KontoID)
		{
			clsRequestDaten HbProc;
			RecordSet rstOrder;
			clsSegment curSegment;
			string mess;
			int id = 0;
			int i;
			// KontoID für Orderanzeige nicht benötigt
			Global.Hb.ResultRequestID(ReqNr);
			HbProc = Global.Hb.Request[ReqNr];

			if (HbProc.AntwortCount > 0)
			{
				mess = "Wertpapier-Orderanzeige:" + System.Environment.NewLine;
				for (i = 1; i <= HbProc.AntwortCount; i++)
				{
					curSegment = HbProc.get_Antwort(ref i);
					rstOrder = new RecordSet("SELECT * FROM DepotOrder where ID = " + id.ToString(), Global.Db);

					if (rstOrder.State() == RecordSet.adStateOpen)
					{
						rstOrder.SetValue("AuftragsID", curSegment.get_Value(ref Elements.EL_Auftragsid, ref Elements.SE_Text));
						rstOrder.SetValue("Ordernummer", curSegment.get_Value(ref Elements.EL_Ordernummer, ref Elements.SE_Text));
						rstOrder.Update();
						rstOrder.Close();
					}
				}
			}
		}

		/// <summary>
		/// Updates order status for the account. For each answer segment it scans the account's
		/// DepotOrder rows from the first and stops at the first row whose AuftragsID, or else
		/// Ordernummer, equals the segment's value. Empty values never match, so a segment with
		/// both empty, or with no matching row, changes nothing.
		/// </summary>
		private static void ResultWSO(int ReqNr, int KontoID)
		{
			clsRequestDaten HbProc;
			int i;
			Global.Hb.ResultRequestID(ReqNr);
			HbProc = Global.Hb.Request[ReqNr];

			if (HbProc.AntwortCount > 0)
			{
				RecordSet rstOrder = new RecordSet("SELECT * FROM DepotOrder where KontoID = " + KontoID.ToString(), Global.Db);

				if (rstOrder.State() == RecordSet.adStateOpen)
				{
					clsSegment curSegment;
					string AuftragsID;
					string Ordernummer;

					for (i = 1; i <= HbProc.AntwortCount; i++)
					{
						curSegment = HbProc.get_Antwort(ref i);
						AuftragsID = curSegment.get_Value(ref Elements.EL_Auftragsid, ref Elements.SE_Text);
						Ordernummer = curSegment.get_Value(ref Elements.EL_Ordernummer, ref Elements.SE_Text);

						// Each segment restarts the scan, because the previous scan left the
						// cursor on its match or at EOF.
						rstOrder.MoveFirst();

						while (rstOrder.EOF == false)
						{
							if (AuftragsID != "" && AuftragsID == rstOrder.GetValue("AuftragsID"))
								break;
							if (Ordernummer != "" && Ordernummer == rstOrder.GetValue("Ordernummer"))
								break;
							rstOrder.MoveNext();
						}
						if (rstOrder.EOF == false)
						{
							rstOrder.SetLong("Status", MibelixProcs.StringToInt(curSegment.get_Value(ref Elements.EL_Status,
								ref Elements.SE_Text)));
							rstOrder.Update();
						}
					}
					rstOrder.Close();
				}
				rstOrder = null;
			}
		}

		/// <summary>
		/// Stores booked transactions from MT940 and then pending ones from MT942. An empty MT940
		/// with a successful status only stamps UmsStand with today, so the account shows as up to
		/// date. Otherwise the MT940 is kept in Global.MT940Results under a positive AuftragsID,
		/// and any exception from Add is swallowed so the transactions are still written.
		/// </summary>
		private static void ResultKAZ(int ReqNr, int KontoID, HbStatus Status, int AuftragsID)
		{
			RecordSet rsKonto = new RecordSet();
			Log.Add("ResultKAZ");

			Global.Hb.Umsatz.Result(ReqNr);
			string mt940 = Global.Hb.Umsatz.MT940();
			if (string.IsNullOrEmpty(mt940) == true)
			{
				Log.Add("MT940 leer");
				if (Status == HbStatus.HbSuccess || Status == HbStatus.HbWarning)
				{
					if (clsDb.SucheKontoByID(KontoID, rsKonto) == true)
					{
						rsKonto.SetValue("UmsStand", MibelixProcs.TodayHbci());
						rsKonto.Update();
						rsKonto.Close();
					}
					else
					{
						MibelixOption.Warnung("Umsätze: Konto nicht gefunden: ID = " + KontoID.ToString(), "ResultKAZ");
					}
				}
			}
			else
			{
				if (AuftragsID > 0)
				{
					try
					{
						Global.MT940Results.Add(AuftragsID, Global.Hb.Umsatz.MT940());
					}
					catch
					{
					}
				}
				Log.Out("Umsätze auswerten");
				Log.Add("Parser.WriteToDB");
				MibelixWriteToDB.WriteToDatabase(KontoID, Global.Hb.Umsatz.MT940(), false, Global.Db, ParserCallback, "");
				Log.AddParserLog();
			}

			// WriteUngebuchteUms reads Umsatz.MT940() and parses it as MT942, so this call must
			// come after the booked data has been written and before that method runs.
			Global.Hb.Umsatz.Result942(ReqNr);
			WriteUngebuchteUms(Status, KontoID, false);
			Log.AddParserLog();
		}

		/// <summary>
		/// Only the text is used. It overwrites the last log row, so progress on a long parse stays
		/// on one line; Status and percent are ignored.
		/// </summary>
		public static void ParserCallback(int Status, double percent, string text)
		{
			// For large MT940:
			Log.SetTextLastRow(text);
		}

		/// <summary>
		/// Same flow as ResultKAZ for CAMT data. ResultCamt with true loads the booked entries and
		/// with false the unbooked ones. The empty case also runs CheckUmsSaldo before the account
		/// row is updated. Exceptions are logged and reported.
		/// </summary>
		private static void ResultCAZ(int ReqNr, int KontoID, HbStatus Status)
		{
			try
			{
				Log.Add("ResultCAZ");

				Global.Hb.Umsatz.ResultCamt(ReqNr, true);
				string mt940 = Global.Hb.Umsatz.MT940();
				if (string.IsNullOrEmpty(mt940) == true)
				{
					Log.Add("CAMT leer");
					if (Status == HbStatus.HbSuccess || Status == HbStatus.HbWarning)
					{
						RecordSet rsKonto = new RecordSet();
						if (clsDb.SucheKontoByID(KontoID, rsKonto) == true)
						{
							rsKonto.SetValue("UmsStand", MibelixProcs.TodayHbci());

							CheckUmsSaldo(rsKonto);
							rsKonto.Update();
							rsKonto.Close();
						}
						else
						{
							MibelixOption.Warnung("Umsätze: Konto nicht gefunden: ID = " + KontoID.ToString(), "ResultCAZ");
						}
					}
				}
				else
				{
					Log.Out("Umsätze auswerten");
					Log.Add("Parser.WritoToDB");
					MibelixWriteToDB.WriteToDatabase(KontoID, Global.Hb.Umsatz.MT940(), true, Global.Db, ParserCallback, "");
					Log.AddParserLog();
				}

				Log.Add("Hb.Umsatz.ResultCamt ungebucht");
				Global.Hb.Umsatz.ResultCamt(ReqNr, false);
				Log.Add("WriteUngebuchteUms");
				WriteUngebuchteUms(Status, KontoID, true);
				Log.AddParserLog();
			}
			catch(Exception e)
			{
				Log.Add("ResultCAZ: Exception = " + e.ToString());
				MibelixOption.Warnung(e.ToString(), "ResultCAZ");
			}
		}

		/// <summary>
		/// Takes the closing balance of the last entry in Global.Hb.Umsatz, which is indexed by
		/// Count. An account with no saldo takes it as it is. Otherwise it is taken only when it is
		/// non-empty and the stored SaldoDatum sorts before the entry's BuchungsDatum as a string,
		/// which gives date order only when both use the same fixed-width year-first form. The
		/// caller must call Update afterwards.
		/// </summary>
		private static void CheckUmsSaldo(RecordSet rsKonten)
		{
			try
			{
				clsUmsatzDaten z = Global.Hb.Umsatz[Global.Hb.Umsatz.Count];
				if (z != null)
				{
					if (rsKonten.GetValue("Saldo").Length > 0)
					{
						if (z.SchlussSaldo.get_Wert() != "")
						{
							if (string.Compare(rsKonten.GetValue("SaldoDatum"), z.BuchungsDatum) < 0)
							{
								rsKonten.SetValue("Saldo", z.SchlussSaldo.get_Wert());
								rsKonten.SetValue("SaldoDatum", z.BuchungsDatum);
							}
						}
					}
					else
					{
						rsKonten.SetValue("Saldo", z.SchlussSaldo.get_Wert());
						rsKonten.SetValue("SaldoDatum", z.BuchungsDatum);
					}
				}
			}
			catch(Exception ex)
			{
				MibelixOption.Warnung(ex.ToString(), "Send.CheckUmsSaldo");
			}
		}

		/// <summary>
		/// Stores pending transactions as OffeneUmsätze rows of type TypeOpenUmsatz. On success or
		/// warning the account's old rows of that type are deleted first, so the list is replaced;
		/// on failure the old rows stay and any parsed entries are added to them. CAMT data is
		/// parsed by MibelixCAMT and other data by MibelixMT942.
		/// </summary>
		private static void WriteUngebuchteUms(HbStatus Status, int KontoID, bool isCamt)
		{
			try
			{
				string mt942;
				List<MibelixUmsatz> Umsaetze;

				mt942 = Global.Hb.Umsatz.MT940();
				Log.Add("WriteUngebuchteUms: " + MibelixProcs.Left(mt942, 40));

				if (Status == HbStatus.HbSuccess || Status == HbStatus.HbWarning)
				{
					// Alte Buchungen bei Erfolg löschen:
					Log.Add("  Alte Einträge löschen");
					Global.Db.Execute("DELETE FROM OffeneUmsätze WHERE KontoID = " + KontoID.ToString() + " AND Typ = " + Global.TypeOpenUmsatz.ToString());
				}

				if (isCamt)
				{
					MibelixCAMT CAMT = new MibelixCAMT(mt942);
					Umsaetze = CAMT.Umsaetze;
				}
				else
				{
					MibelixMT942 mt942Parser = new MibelixMT942(mt942);
					Umsaetze = mt942Parser.Umsaetze;
				}
				Log.Add("  Count = " + Umsaetze.Count.ToString());
				if (Umsaetze.Count > 0)
				{
					RecordSet rstOffen = new RecordSet("SELECT * FROM OffeneUmsätze WHERE KontoID = " + KontoID.ToString(), Global.Db);
					// IDs continue after the highest existing one. For example, with last ID 17
					// and three entries that have an amount, the new rows get 18, 19 and 20; an
					// entry without an amount is skipped and uses no ID.
					int offeneUmsätzeID = clsDb.FindLastID("OffeneUmsätze");

					for (int i = 0; i < Umsaetze.Count; i++)
					{
						MibelixUmsatz mt942Ums = Umsaetze[i];
						if (string.IsNullOrEmpty(mt942Ums.Betrag.Wert) == false)
						{
							Log.Add(i.ToString() + ": " + mt942Ums.GegenKonto.Nummer + " / " + mt942Ums.Betrag.Wert + " / " + mt942Ums.Name.GetAll('\t'));
							rstOffen.AddNew();
							offeneUmsätzeID++;
							rstOffen.SetLong("ID", offeneUmsätzeID);
							rstOffen.SetLong("Typ", Global.TypeOpenUmsatz);
							rstOffen.SetLong("Status", 0);
							rstOffen.SetLong("KontoID", KontoID);
							// For CAMT the IBAN and BIC go into the KontoNummer and BLZ_Konto
							// columns; for MT942 the account number and bank code go there.
							if (isCamt)
							{
								rstOffen.SetValue("KontoNummer", mt942Ums.GegenKonto.IBAN);
								rstOffen.SetValue("BLZ_Konto", mt942Ums.GegenKonto.BIC);
							}
							else
							{
								rstOffen.SetValue("KontoNummer", mt942Ums.GegenKonto.Nummer);
								rstOffen.SetValue("BLZ_Konto", mt942Ums.GegenKonto.BLZ);
							}
							rstOffen.SetValue("Betrag", mt942Ums.Betrag.Wert);
							rstOffen.SetValue("Währung", mt942Ums.Betrag.Waehrung);
							rstOffen.SetValue("Name", mt942Ums.Name.GetAll('\t'));
							rstOffen.SetValue("VWZ", mt942Ums.VWZ.GetAll('\t'));
							rstOffen.SetValue("BuchungsDatum", mt942Ums.Buchungsdatum);
							rstOffen.SetValue("Wertstellungsdatum", mt942Ums.Wertstellungsdatum);
						}
					}
					rstOffen.Update();
					rstOffen.Close();
				}
			}
			catch (Exception ex)
			{
				MibelixOption.Warnung(ex.ToString(), "WriteUngebuchteUms");
			}
		}

		/// <summary>
		/// Stores card transactions. With none returned, a successful status only stamps UmsStand.
		/// With some, UmsStand and the balance from CheckUmsSaldo are saved before pWriteUmsToDb
		/// writes the entries with an empty balance value. A missing account gives a warning.
		/// </summary>
		private static void ResultKKU(int ReqNr, int KontoID, HbStatus Status)
		{
			RecordSet rsKonto = new RecordSet();

			Global.Hb.Umsatz.ResultKKU(ReqNr);

			if (clsDb.SucheKontoByID(KontoID, rsKonto) == true)
			{
				if (Global.Hb.Umsatz.Count == 0)
				{
					if (Status == HbStatus.HbSuccess || Status == HbStatus.HbWarning)
					{
						rsKonto.SetValue("UmsStand", MibelixProcs.TodayHbci());
						rsKonto.Update();
					}
				}
				else
				{
					rsKonto.SetValue("UmsStand", MibelixProcs.TodayHbci());
					CheckUmsSaldo(rsKonto);
					rsKonto.Update();
					rsKonto.Close();

					pWriteUmsToDb(KontoID, "");
				}
			}
			else MibelixOption.Warnung("Konto nicht gefunden: ID = " + KontoID.ToString(), "ResultKKU");
		}

		/// <summary>
		/// Runs only on success or warning. It stamps UmsStand, stores the parser's closing balance
		/// and date only when the balance is non-empty, and then passes that balance, which may be
		/// empty, to pWriteUmsToDb.
		/// </summary>
		private static void ResultBUM(int ReqNr, int KontoID, HbStatus Status)
		{
			RecordSet rsKonto = new RecordSet();
			string SaldoWert;
			string SaldoDatum;
			Log.Add(" ResultBUM: Start ");
			Global.Hb.Umsatz.ResultBUM(ReqNr);

			if (clsDb.SucheKontoByID(KontoID, rsKonto) == true)
			{
				Log.Add(" ResultBUM: Umsatz.Count = " + Global.Hb.Umsatz.Count.ToString());
				if (Status == HbStatus.HbSuccess || Status == HbStatus.HbWarning)
				{
					rsKonto.SetValue("UmsStand", MibelixProcs.TodayHbci());
					SaldoWert = Global.Hb.Parser.Umsatz.SchlussSaldo.get_Wert();
					SaldoDatum = Global.Hb.Parser.Umsatz.SchlussSaldo.get_Datum();
					Log.Add(" ResultBUM: SchlussSaldo = " + SaldoWert);
					Log.Add(" ResultBUM: SaldoDatum   = " + SaldoDatum);
					if (SaldoWert != "")
					{
						rsKonto.SetValue("Saldo", SaldoWert);
						rsKonto.SetValue("SaldoDatum", SaldoDatum);
					}
					rsKonto.Update();
					rsKonto.Close();
					Log.Add(" ResultBUM: WriteToDB ");
					pWriteUmsToDb(KontoID, SaldoWert);
				}
			}
			else MibelixOption.Warnung("Konto nicht gefunden: ID = " + KontoID.ToString(), "ResultBUM");
		}

		/// <summary>
		/// Plans the next statement fetch. A positive AuszugTurnus means that many days ahead: 7
		/// gives today plus 7. Zero or a negative value is a day of the month, clamped to 1..28 so
		/// it exists in every month. That day is used this month only if it is still ahead of
		/// today. For example, -15 on the 10th gives the 15th of this month, on the 20th or 15th
		/// the 15th of next month, and 0 always gives the 1st of next month.
		/// </summary>
		private static void AuszugSetNext(RecordSet rsAufträge, int KontoID)
		{
			// nur einmal für einen Tag oder ein Datum
			int i;
			if ((rsAufträge.GetLong("AusfTag") == 0) && (rsAufträge.GetValue("AusfDatum") == ""))
			{
				RecordSet rsKonto = new RecordSet();
				if (clsDb.SucheKontoByID(KontoID, rsKonto) == true)
				{
					rsKonto.SetValue("AuszugDatum", MibelixProcs.TodayHbci());

					Log.Add("   AuszugTurnus = " + rsKonto.GetLong("AuszugTurnus").ToString());
					DateTime dt;
					i = rsKonto.GetLong("AuszugTurnus");
					if (i > 0)
					{
						dt = DateTime.Today.AddDays(i);
					}
					else
					{
						i = Math.Abs(i);
						if (i < 1) i = 1;
						else if (i > 28) i = 28;
						if (i > DateTime.Today.Day)
							dt = DateTime.Today;
						else
							dt = DateTime.Today.AddMonths(1);
						dt = new DateTime(dt.Year, dt.Month, i);
					}
					Log.Add("   AuszugNext = " + Convert.ToString(dt));
					rsKonto.SetValue("AuszugNext", MibelixProcs.ConvDate2Hbci(dt));
					rsKonto.Update();
					rsKonto.Close();
				}
			}
		}

		/// <summary>
		/// Returns the configured statement folder. When that folder does not exist, it logs and
		/// shows the problem and returns the work path instead, without checking that the work path
		/// exists.
		/// </summary>
		private static string GetAuszugPfadRoot()
		{
			string sAuszugPfad;
			sAuszugPfad = MibelixOption.GetSetting(MibelixOption.mibelixSettings.waAuszugPfad);
			Log.Add(" Pfad: " + sAuszugPfad);
			if (System.IO.Directory.Exists(sAuszugPfad) == false)
			{
				Log.Out("Der Pfad " + sAuszugPfad + "für neue Kontoauszüge existiert nicht!");
				Log.Out("Auszug wird in " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.waWorkPfad) + " geschrieben.");
				MibelixOption.MsgBox("Der Pfad \n" + sAuszugPfad +
					"\nfür neue Kontoauszüge existiert nicht!" + 
					Environment.NewLine + "Auszug wird in " + MibelixOption.GetSetting(MibelixOption.mibelixSettings.waWorkPfad) + " geschrieben.",
						"ResultEKA/P: Kontoauszug schreiben");
				sAuszugPfad = MibelixOption.GetSetting(MibelixOption.mibelixSettings.waWorkPfad);
			}
			return sAuszugPfad;
		}

		/// <summary>
		/// With af_KontonrAsDir set, a subfolder named after the account number is used and created
		/// if missing, falling back to the root when it still does not exist. The result always
		/// ends in a backslash; for example, root "C:\A" and account "123" give "C:\A\123\".
		/// </summary>
		private static string GetAuszugPfad(string PfadRoot, string KontoNr)
		{
			string sPath;
			if (MibelixOption.GetFlag(MibelixOption.mibelixFlags.af_KontonrAsDir) == true)
			{
				if (PfadRoot.EndsWith("\\"))
				{
					sPath = PfadRoot + KontoNr + "\\";
				}
				else
				{
					sPath = PfadRoot + "\\" + KontoNr + "\\";
				}
				Log.Out(sPath);
				if (System.IO.Directory.Exists(sPath) == false)
				{
					System.IO.Directory.CreateDirectory(sPath);
					if (System.IO.Directory.Exists(sPath) == false)
					{
						Log.Out("### Pfad für Kontoauszug konnte nicht erstellt werden");
						sPath = PfadRoot;
					}
				}
			}
			else
			{
				sPath = PfadRoot;
			}

			if (sPath.EndsWith("\\") == false)
			{
				sPath = sPath + "\\";
			}
			return sPath;
		}

		/// <summary>
		/// Scans all statements of the account for the first row with this Jahr, compared as a
		/// string, and this number. It returns that row's ID, or 0 when none matches or the
		/// recordset did not open.
		/// </summary>
		private static int FindAuszug(string Jahr, int AuszugNr, int KontoID)
		{
			int ID = 0;	// Für dann einfügen

			RecordSet rsAuszüge = new RecordSet("SELECT * FROM Auszüge WHERE KontoID = " + KontoID.ToString(), Global.Db);

			if (rsAuszüge.State() == RecordSet.adStateOpen)
			{
				rsAuszüge.MoveFirst();
				while (rsAuszüge.EOF == false)
				{
					if (rsAuszüge.GetValue("Jahr") == Jahr && rsAuszüge.GetLong("Auszugsnummer") == AuszugNr)
					{
						ID = rsAuszüge.GetLong("ID");
						Log.Add("  FindAuszug: Auszug gefunden: " + ID.ToString());
						break;
					}
					rsAuszüge.MoveNext();
				}
				rsAuszüge.Close();
			}
			rsAuszüge = null;

			return ID;
		}

		/// <summary>
		/// Stores balance data from the answer segments. With one segment it is written without a
		/// check. With several, only a segment whose account number equals the number held for
		/// KontoID in Global.Konten is written. The balance, pending balance, credit line and
		/// available amount are formatted, and SaldoAbruf and SaldoStand record when the balance
		/// was fetched.
		/// </summary>
		static void ResultSAL(int ReqNr, int KontoID, HbStatus Status)
		{
			RecordSet rsKonto = new RecordSet();
			clsRequestDaten HbProc;
			clsSegment Segment;
			string KontoNummer;
			int i;
			Global.Hb.ResultRequestID(ReqNr);
			HbProc = Global.Hb.Request[ReqNr];
			Log.Add("ResultSAL: AntwortCount = " + Convert.ToString(HbProc.AntwortCount));
			if (HbProc.AntwortCount > 0)
			{
				if (clsDb.SucheKontoByID(KontoID, rsKonto) == true)
				{
					bool write2Db;
					for (i = 1; i <= HbProc.AntwortCount; i++)
					{
						Segment = HbProc.get_Antwort(ref i);
						KontoNummer = Segment.get_Value(ref Elements.EL_Konto, ref Elements.SE_Kontonummer);
						Log.Add("  SegKenn=" + Segment.Kennung + " " + KontoNummer);
						write2Db = true;
						if (HbProc.AntwortCount > 1)
						{
							KontoDaten kto = Global.Konten.ItemByID(KontoID);
							if (kto == null)
								Log.Add("  kto is nothing " + KontoID.ToString());
							else if (kto.KontoNummer == KontoNummer)
								Log.Add("  Konto gefunden ");
							else
							{
								Log.Add("  Konto nicht gefunden. HbProc.Konto = " + kto.KontoNummer);
								write2Db = false;
							}
						}
						if (write2Db)
						{
							Log.Add("  Saldo in DB schreiben ");
							rsKonto.SetValue("SaldoDatum", Segment.get_Value(ref Elements.EL_Saldo, ref Elements.SE_Datum));
							rsKonto.SetValue("SaldoZeit", Segment.get_Value(ref Elements.EL_Saldo, ref Elements.SE_Uhrzeit));
							rsKonto.SetValue("Saldo", GetSaldoWert(Segment.get_Value(ref Elements.EL_Saldo, ref Elements.SE_Shkennz),
									Segment.get_Value(ref Elements.EL_Saldo, ref Elements.SE_Wert)));
							rsKonto.SetValue("SaldoVorgemerkt",
									MibelixProcs.FormatBetrag(GetSaldoWert(Segment.get_Value(ref Elements.EL_SaldoVorgemerkt, ref Elements.SE_Shkennz),
									Segment.get_Value(ref Elements.EL_SaldoVorgemerkt, ref Elements.SE_Wert))));
							rsKonto.SetValue("Kreditlinie", MibelixProcs.FormatBetrag(Segment.get_Value(ref Elements.EL_Kreditlinie, ref Elements.SE_Wert)));
							rsKonto.SetValue("BetragVerfügbar",
								MibelixProcs.FormatBetrag(Segment.get_Value(ref Elements.EL_BetragVerfuegbar, ref Elements.SE_Wert)));

							rsKonto.SetValue("SaldoAbruf", MibelixProcs.TodayHbci());
							rsKonto.SetValue("SaldoStand", MibelixProcs.NowHbci());
							rsKonto.Update();
							rsKonto.Close();
						}
					}
				}
				else MibelixOption.Warnung("Saldo: Konto nicht gefunden: ID = " + KontoID.ToString(), "ResultSAL");
			}
		}

		/// <summary>
		/// Only the indicator "D" makes the value negative. For example, ("D", "12,50") becomes
		/// "-12,50" before FormatBetrag, and any other indicator keeps the value as it is.
		/// </summary>
		private static string GetSaldoWert(string shKennz, string Wert)
		{
			string ret;

			if (shKennz == "D") ret = "-" + Wert;
			else ret = Wert;
			return MibelixProcs.FormatBetrag(ret);
		}

		/// <summary>
		/// Copies an order into a new OffeneUmsätze row of Typ 0, with the next free ID and today
		/// as BuchungsDatum. BankLand is 280 for HKUEB and HKUMB or when the order has none, and
		/// otherwise the order's value. VWZ goes through AutoText.Get. If copying Notiz throws, the
		/// row is still saved without it.
		/// </summary>
		private static void AddToOffen(int KontoID, string Kennung, RecordSet rsAufträge)
		{
			// soll in Offenen Umsätzen gemerkt werden
			Log.Add("AddToOffen");
			RecordSet rsOffen = new RecordSet("SELECT * FROM OffeneUmsätze WHERE ID = 0", Global.Db);
			rsOffen.AddNew();
			rsOffen.SetLong("Typ", 0);
			rsOffen.SetLong("ID", clsDb.FindLastID("OffeneUmsätze") + 1);
			rsOffen.SetValue("BuchungsDatum", MibelixProcs.TodayHbci());
			rsOffen.SetLong("KontoID", KontoID);
			rsOffen.SetValue("KontoNummer", rsAufträge.GetValue("EmpfKonto"));
			rsOffen.SetValue("BLZ_Konto", rsAufträge.GetValue("EmpfBLZ"));
			if (Kennung == "HKUEB" | Kennung == "HKUMB")
				rsOffen.SetLong("BankLand", 280);
			else
			{
				if (rsAufträge.GetValue("BankLand") == "")
					rsOffen.SetLong("BankLand", 280);
				else
					rsOffen.SetLong("BankLand", MibelixProcs.StringToInt(rsAufträge.GetValue("BankLand")));
			}
			rsOffen.SetValue("Name", rsAufträge.GetValue("Name"));
			rsOffen.SetValue("VWZ", AutoText.Get(rsAufträge.GetValue("VWZ")));
			rsOffen.SetValue("Betrag", rsAufträge.GetValue("Betrag"));
			rsOffen.SetValue("Währung", rsAufträge.GetValue("Währung"));
			rsOffen.SetLong("Kategorie", rsAufträge.GetLong("KategorieID"));
			rsOffen.SetLong("AuftID", rsAufträge.GetLong("ID"));
			try
			{
				rsOffen.SetValue("Notiz", rsAufträge.GetValue("Notiz"));
			}
			catch (Exception)
			{
			}
			rsOffen.Update();
			rsOffen.Close();
		}

		/// <summary>
		/// Updates standing and scheduled orders after sending. The change kinds open the existing
		/// Bestand row by BestandID and set status 2. The create kinds add a row with the next ID,
		/// status 1 and the Kennung of the matching bank reply. Both then copy the order's fields
		/// and the AuftragsID from Global.Hb.Auftrag.Daten. The delete kinds mark an existing row
		/// as Geloescht; any other Kennung changes nothing.
		/// </summary>
		static void ResultBestand(string Kennung, RecordSet rsAufträge)
		{
			RecordSet rsBestand = new RecordSet();
			Log.Add("ResultBestand für " + Kennung);
			switch (Kennung)
			{
				case "HKCDE":
				case "HKCDN":
				case "HKCSE":
				case "HKCSA":
				case "HKDSE":
				case "HKDSA":
				case "HKBSE":
				case "HKDSC":
				case "HKCME":
				case "HKDME":
				case "HKBME":
				case "HKDMC":
					switch (Kennung)
					{
						case "HKCDN":
							rsBestand.Open("SELECT * FROM Bestand WHERE ID = " + rsAufträge.GetLong("BestandID"), Global.Db);
							rsBestand.SetLong("Status", 2);
							rsBestand.SetValue("Erstmals", rsAufträge.GetValue("DatumVon"));
							switch (rsAufträge.GetValue("ZeitEinheit"))
							{
								case "M":
									// For a monthly unit, the day comes from characters 6 and 7 of
									// DatumVon; for example, "xxxxxx15" gives 15. A weekly unit
									// uses HbciDayOfWeek, and any other unit leaves AusfTag
									// unchanged.
									rsBestand.SetLong("AusfTag", MibelixProcs.StringToInt(rsAufträge.GetValue("DatumVon").Substring(6, 2)));
									break;
								case "W":
									rsBestand.SetLong("AusfTag", MibelixProcs.HbciDayOfWeek(rsAufträge.GetValue("DatumVon")));
									break;
							}
							rsBestand.SetValue("ZeitEinheit", rsAufträge.GetValue("ZeitEinheit"));
							rsBestand.SetLong("Turnus", rsAufträge.GetLong("Turnus"));
							rsBestand.SetValue("Letztmals", rsAufträge.GetValue("DatumBis"));
							break;
						case "HKCSA":
						case "HKDSA":
							rsBestand.Open("SELECT * FROM Bestand WHERE ID = " + rsAufträge.GetLong("BestandID"), Global.Db);
							rsBestand.SetLong("Status", 2);
							rsBestand.SetValue("AusfDatum", rsAufträge.GetValue("AusfDatum"));
							break;
						case "HKCDE":
							rsBestand.Open("SELECT * FROM Bestand WHERE ID = 0", Global.Db);
							rsBestand.AddNew();
							rsBestand.SetLong("ID", clsDb.FindLastID("Bestand") + 1);
							rsBestand.SetLong("Typ", (int)BestandTypen.BT_CDBestellung);
							rsBestand.SetLong("Status", 1);	// HBCI Bestellung versendet
							rsBestand.SetValue("Kennung", "HICDB");
							rsBestand.SetValue("Erstmals", rsAufträge.GetValue("DatumVon"));
							rsBestand.SetValue("ZeitEinheit", rsAufträge.GetValue("ZeitEinheit"));
							rsBestand.SetLong("Turnus", rsAufträge.GetLong("Turnus"));
							rsBestand.SetValue("Letztmals", rsAufträge.GetValue("DatumBis"));
							break;
						case "HKCSE":
							rsBestand.Open("SELECT * FROM Bestand WHERE ID = 0", Global.Db);
							rsBestand.AddNew();
							rsBestand.SetLong("ID", clsDb.FindLastID("Bestand") + 1);
							rsBestand.SetLong("Typ", (int)BestandTypen.BT_CSBestellung);
							rsBestand.SetLong("Status", 1);	// HBCI Bestellung versendet
							rsBestand.SetValue("Kennung", "HICSB");
							rsBestand.SetValue("AusfDatum", rsAufträge.GetValue("AusfDatum"));
							break;
						case "HKDSE":
						case "HKBSE":
						case "HKDSC":
							rsBestand.Open("SELECT * FROM Bestand WHERE ID = 0", Global.Db);
							rsBestand.AddNew();
							rsBestand.SetLong("ID", clsDb.FindLastID("Bestand") + 1);
							rsBestand.SetLong("Typ", (int)BestandTypen.BT_DSBestellung);
							rsBestand.SetLong("Status", 1);	// HBCI Bestellung versendet
							rsBestand.SetValue("Kennung", "HIDSB");
							rsBestand.SetValue("AusfDatum", rsAufträge.GetValue("AusfDatum"));
							break;
						case "HKCME":
						case "HKDME":
						case "HKBME":
						case "HKDMC":
							rsBestand.Open("SELECT * FROM Bestand WHERE ID = 0", Global.Db);
							rsBestand.AddNew();
							rsBestand.SetLong("ID", clsDb.FindLastID("Bestand") + 1);
							rsBestand.SetLong("Typ", (int)BestandTypen.BT_Sammlastschrift);
							rsBestand.SetLong("Status", 1);	// HBCI Bestellung versendet
							if (Kennung == "HKCME")
								rsBestand.SetValue("Kennung", "HICMB");
							else
								rsBestand.SetValue("Kennung", "HIDMB");
							rsBestand.SetValue("AusfDatum", rsAufträge.GetValue("AusfDatum"));
							break;
					}
					rsBestand.SetLong("KontoID", rsAufträge.GetLong("KontoID"));
					rsBestand.SetValue("EmpfKonto", rsAufträge.GetValue("EmpfKonto"));
					rsBestand.SetValue("EmpfBLZ", rsAufträge.GetValue("EmpfBLZ"));
					rsBestand.SetValue("Name", rsAufträge.GetValue("Name"));
					rsBestand.SetValue("Betrag", rsAufträge.GetValue("Betrag"));
					rsBestand.SetValue("Währung", rsAufträge.GetValue("Währung"));
					rsBestand.SetValue("VWZ", rsAufträge.GetValue("VWZ"));
					rsBestand.SetLong("Kategorie", rsAufträge.GetLong("KategorieID"));

					rsBestand.SetValue("AuftragsID", Global.Hb.Auftrag.Daten.AuftragsId);
					Log.Add("AuftragsID = " + Global.Hb.Auftrag.Daten.AuftragsId);

					rsBestand.Update();
					break;

				case "HKCDL":
				case "HKCSL":
				case "HKDSL":
					rsBestand.Open("SELECT * FROM Bestand WHERE ID = " + rsAufträge.GetLong("BestandID"), Global.Db);
					if (rsBestand.EOF == false)
					{
						rsBestand.SetLong("Status", (int)BestandStatus.Geloescht);	// HBCI Löschung versendet
						rsBestand.Update();
					}
					break;
			}
			rsBestand.Close();
			rsBestand = null;
		}

		/// <summary>
		/// Runs only on success or warning. It parses the collective standing orders for the
		/// request and writes them under the reply Kennung built from the last three letters of the
		/// request Kennung.
		/// </summary>
		private static void ResultSepaSammelBestand(string Kennung, int ReqNr, int KontoID, HbStatus Status)
		{
			Log.Add("ResultSepaSammelBestand: Status = " + Convert.ToString(Status));
			if (Status == HbStatus.HbSuccess || Status == HbStatus.HbWarning)
			{
				Global.Hb.Bestand.ResultSammelBestand(ReqNr);
				Log.Add("ResultSepaSammelBestand: WriteBestandToDB");
				string Result = "HI" + MibelixProcs.Right(Kennung, 3);	// HKSLB/HKSUB --> HISLB/HISUB
				clsDb.WriteSammelBestandToDb(Result, KontoID);
			}
		}

		/// <summary>
		/// On success or warning it replaces all Zahlungsverkehr rows of the account. The old rows
		/// are deleted, then one row is added per entry, counted from 1, with Gutschrift or
		/// Lastschrift text and the file format in Flags. Exceptions are logged and reported.
		/// </summary>
		static void ResultBAZ(int ReqNr, int KontoID, HbStatus Status)
		{
			try
			{
				Log.Add("ResultBAZ: Status = " + Status.ToString());
				if (Status == HbStatus.HbSuccess || Status == HbStatus.HbWarning)
				{
					Log.Add("ResultBAZ: Hb.ResultBestand");
					Global.Hb.ZahlVerkehr.ResultBestand(ReqNr);
					Log.Add("ResultBAZ: Delete");
					Global.Db.Execute("DELETE FROM Zahlungsverkehr WHERE KontoID = " + KontoID.ToString());
					// The last ID is read after the delete, so IDs freed by the delete can be
					// given out again.
					int ID = clsDb.FindLastID("Zahlungsverkehr");
					Log.Add("ResultBAZ: Count = " + Global.Hb.ZahlVerkehr.Count.ToString());
					if (Global.Hb.ZahlVerkehr.Count > 0)
					{
						RecordSet rsZV = new RecordSet("SELECT * FROM Zahlungsverkehr WHERE ID = 0", Global.Db);
						for (int i = 1; i <= Global.Hb.ZahlVerkehr.Count; i++)
						{
							rsZV.AddNew();
							ID++;
							Log.Add(" " + i.ToString() + " " + ID.ToString() + " " + Global.Hb.ZahlVerkehr[i].AusfDatum + " " + Global.Hb.ZahlVerkehr[i].Betragssumme.get_Wert());
							rsZV.SetLong("ID", ID);
							rsZV.SetLong("KontoID", KontoID);
							rsZV.SetValue("AuftragsID", Global.Hb.ZahlVerkehr[i].AuftragsID);
							if (Global.Hb.ZahlVerkehr[i].Gutschrift)
							{
								rsZV.SetValue("GutLast", "Gutschrift");
								Log.Add("    Gutschrift");
							}
							else
							{
								rsZV.SetValue("GutLast", "Lastschrift");
								Log.Add("    Lastschrift");
							}
							rsZV.SetLong("Anzahl", Global.Hb.ZahlVerkehr[i].AnzahlSaetze);
							rsZV.SetValue("AusführungsDatum", Global.Hb.ZahlVerkehr[i].AusfDatum);
							rsZV.SetValue("Betrag", Global.Hb.ZahlVerkehr[i].Betragssumme.get_Wert());
							rsZV.SetLong("Flags", Global.Hb.ZahlVerkehr[i].DateiFormat);
							rsZV.SetValue("DateiID", Global.Hb.ZahlVerkehr[i].DateiID);
							rsZV.SetValue("Einreichername", Global.Hb.ZahlVerkehr[i].Einreichername);
							rsZV.SetValue("ErstellDatum", Global.Hb.ZahlVerkehr[i].ErstellDatum);
							rsZV.SetValue("ZusatzInfo", Global.Hb.ZahlVerkehr[i].ZusatzInfo);
							rsZV.SetValue("HashWert", Global.Hb.ZahlVerkehr[i].Hashwert);
							Log.Add("    DateiFormat = " + Global.Hb.ZahlVerkehr[i].DateiFormat.ToString());
							Log.Add("    Erstelldatum = " + Global.Hb.ZahlVerkehr[i].ErstellDatum);

						}
						rsZV.Update();
						rsZV.Close();
					}
				}
			}
			catch (Exception e)
			{
				Log.Add("Error: " + e.ToString());
				MibelixOption.Warnung(e.Message, "Result BAZ");
			}
		}

		/// <summary>
		/// On success or warning it parses the SEPA standing orders and writes them through
		/// clsDbNeu under HICDB; ResultCSB below does the same under HICSB.
		/// </summary>
		static void ResultCDB(int ReqNr, int KontoID, HbStatus Status)
		{
			Log.Add("ResultCDB: Status = " + Status.ToString());
			if (Status == HbStatus.HbSuccess || Status == HbStatus.HbWarning)
			{
				Global.Hb.Bestand.ResultSEPABestand(ReqNr);
				Log.Add("ResultCDB: WriteBestandToDB");
				clsDbNeu.WriteBestandToDb("HICDB", KontoID);
			}
		}

		static void ResultCSB(int ReqNr, int KontoID, HbStatus Status)
		{
			Log.Add("ResultCSB: Status = " + Status.ToString());
			if (Status == HbStatus.HbSuccess | Status == HbStatus.HbWarning)
			{
				Global.Hb.Bestand.ResultSEPABestand(ReqNr);
				Log.Add("ResultCSB: WriteBestandToDB");
				clsDbNeu.WriteBestandToDb("HICSB", KontoID);
			}
		}

		/// <summary>
		/// Same as ResultCDB, but it writes under HIDBS through clsDb.
		/// </summary>
		static void ResultDBS(int ReqNr, int KontoID, HbStatus Status)
		{
			Log.Add("ResultDBS: Status = " + Convert.ToString(Status));
			if (Status == HbStatus.HbSuccess || Status == HbStatus.HbWarning)
			{
				Global.Hb.Bestand.ResultSEPABestand(ReqNr);
				Log.Add("ResultDBS: WriteBestandToDB");
				clsDb.WriteBestandToDb("HIDBS", KontoID);
			}
		}

		/// <summary>
		/// Reads the Daten row of type TypeDaten. An empty value, a missing row or the word "root"
		/// gives the configured root path; any other value is returned as it is.
		/// </summary>
		public static string AuszugRootLesen()
		{
			string ret = "";
			RecordSet rsBestand = new RecordSet("SELECT * FROM Daten WHERE Typ = " + Global.TypeDaten.ToString(), Global.Db);
			if (rsBestand.EOF == false)
			{
				ret = rsBestand.GetValue("Daten");
				rsBestand.Close();
			}
			Log.Add("AuszugRootLesen: >" + ret + "<");
			if (ret == "" || ret == "root")
				return MibelixOption.GetSetting(MibelixOption.mibelixSettings.waRootPfad);
			else
				return ret;
		}

		/// <summary>
		/// On success or warning it parses the collective standing orders and writes them under the
		/// fixed Kennung HKSLA; ResultTSB below does the same with HKSUB.
		/// </summary>
		static void ResultSLB(int ReqNr, int KontoID, HbStatus Status)
		{
			if (Status == HbStatus.HbSuccess | Status == HbStatus.HbWarning)
			{
				Global.Hb.Bestand.ResultSammelBestand(ReqNr);
				clsDb.WriteSammelBestandToDb("HKSLA", KontoID);
			}
		}

		static void ResultTSB(int ReqNr, int KontoID, HbStatus Status)
		{
			if (Status == HbStatus.HbSuccess | Status == HbStatus.HbWarning)
			{
				Global.Hb.Bestand.ResultSammelBestand(ReqNr);
				clsDb.WriteSammelBestandToDb("HKSUB", KontoID);
			}
		}

	}
}
