/*
 * Brings stored bank and account data up to date after a bank dialog has delivered account
 * parameters (UPD), bank parameters (BPD) and the allowed TAN procedures. CheckParamUpdate is the
 * entry point. It runs NeueUPD to add or refresh account rows and opens the new-account window
 * when rows were added, then writes changed BPD data into the bank row and, for PIN/TAN access,
 * calls CheckTANVerf. NeueUPD first adjusts duplicate entries with CheckDoubleKto. It then relies
 * on SucheKonto or SucheKontoMitTyp leaving the account recordset on the matching row, so the
 * field writes that follow go to that row.
 */
using System;
using System.Linq;
using System.Windows;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Send.Neu;

namespace Mibelix.Syleno.Send
   {
   static class clsParamsNeu
      {
      public static void CheckParamUpdate(MibelixDialogBase dlg, clsBank bank, bool bFirstInit = false)
         {
         // Adding a new medium skips only the account update; the BPD and TAN steps below still
         // run.
         if(!Global.HbciAddMedium)
            {
            if(dlg.Upd.Changed)
               {
               // During first initialisation, a UPD with any accounts sets NeueKonten, even if
               // none of them turns out to be new.
               if(dlg.Upd.Konten.Count > 0)
                  {
                  if(clsFirstInit.IsInit)
                     {
                     clsFirstInit.NeueKonten = true;
                     }
                  }
               int flags = 0;
               // With no bank, flags stay 0. Further down, the bank rows are then not read or
               // written.
               if(bank != null)
                  flags = bank.Flags;
               // The new-account window opens only when NeueUPD reports at least one added row;
               // refreshing existing rows alone does not open it.
               if(NeueUPD(dlg))
                  {
                  zeigeNeueKonten(flags, dlg);
                  }
               }
            }
         RecordSet rsBank = new RecordSet();
         // The BPD is written when it changed or when the stored GVs field is still empty, and
         // only with a positive BPD version; a version of 0 or less leaves the row untouched.
         if(bank != null && clsDb.SucheBankByID(bank.BankID,rsBank))
            {
            string GVs = rsBank.GetValue("GVs");
            if(dlg.Bpd.Changed || GVs == "")
               {
               if(dlg.Bpd.BPDVersion > 0)
                  {
                  Log.Add("Neue BPD in DB schreiben: " + dlg.Bpd.BPDVersion.ToString());
                  rsBank.SetLong("BPDVersion", dlg.Bpd.BPDVersion);
                  rsBank.SetValue("GVs", dlg.Bpd.GVs.ToString());
                  rsBank.Update();
                  }
               }
            rsBank.Close();
            }
         else if(bank != null)
            {
            Log.Add("CheckParamUpdate: Bank not found! " + bank.BankID.ToString());
            }

         // CheckTANVerf receives this method's bFirstInit, which is always false at that call, so
         // its first-init branches are not taken on this path.
         if(!bFirstInit)
            {
            if(dlg.Zugang.IsPinTan && bank != null)
               {
               CheckTANVerf(dlg.Zugang, dlg.Bpd, bank, bFirstInit);
               }
            }
         }
      //_______________________________________________________ NeueUPD _______________________________|

      public static bool NeueUPD(MibelixDialogBase dlg)
         {
         try
            {
            string BLZ;
            string Konto;
            string Währung;
            string UnterKonto;
            bool bAdd;
            string GVs;
            bool bBankOk;
            int LastID;
            bool bChanged = false;

            Log.Add("---Neue UPD---");

            bAdd = true;
            // Adding accounts is allowed in first initialisation and admin mode; otherwise bit
            // value 8 of Global.BankFlags decides. Flags 12 give 12 & 8 = 8 and block adding,
            // while flags 4 give 0 and allow it.
            if(clsFirstInit.IsInit || MibelixHbciAdmin.IsAdmin)
               {
               bAdd = true;  // immer
               }
            else
               {
               if((Global.BankFlags & 8) == 0)
                  bAdd = true;  // nur neue Konten,  im nichtAdmin-Mode
               else
                  bAdd = false;
               }
            Log.Add("  Neue Konten hinzufügen = " + bAdd.ToString());

            // Must run before the loop, because it may clear subaccount values that CheckKontoNew
            // then compares.
            CheckDoubleKto(dlg.Upd);

            // IDs for new rows continue from the highest stored ID. With LastID 41, two new
            // accounts get IDs 42 and 43, and Nr is set to the same value.
            LastID = clsDb.FindLastID("Konten");
            RecordSet rsBank = new RecordSet();  // um für neue Konten die Bank-ID abzuändern
            // One recordset over all accounts is reused for every UPD entry; the searches move its
            // cursor, and the writes below act on the row it points to.
            RecordSet rsKonten = new RecordSet("SELECT * FROM Konten", Global.Db);
            foreach(MibelixUPDKonto konto in dlg.Upd.Konten)
               {
               Konto = konto.Nummer;
               BLZ = konto.BLZ;
               Währung = konto.Waehrung;
               UnterKonto = konto.Unterkonto;
               if(dlg.Zugang.BLZ == "12030000")   // DKB
                  {
                  UnterKonto = "";     // wird von DKB im UPD immer falsch mitgeliefert
                  }


               GVs = ""; // nicht übermittelbare Konten (Faktoringkonten etc) können GVs mit 0 Längen bekommen. Deshalb zunächst auf "" belassen
               GVs = konto.GVs.ToString();

               // bBankOk is false only when the account exists under another access, and then
               // nothing is written for it.
               bool bKontoNeu = CheckKontoNew(rsKonten, BLZ, Konto, Währung, UnterKonto, konto.Produktbezeichnung, out  bBankOk);
               // An account that would be new but may not be added is only logged; no account or
               // bank field is changed for it.
               if(bKontoNeu && !bAdd)
                  {
                  Log.AddWithoutDate("Konto wäre neu (nicht hinzugefügt):");
                  LogKonto(Konto, BLZ, UnterKonto, Währung, konto.Produktbezeichnung, konto.IBAN);
                  }
               else if(bBankOk)
                  {
                  // The UPD version goes into the bank row of Global.BankId for each account that
                  // passes, and rsBank.Update further down saves it.
                  if(clsDb.SucheBankByID(Global.BankId, rsBank))
                     {
                     rsBank.SetLong("UPDVersion", dlg.Upd.UPDVersion);
                     }
                  if(bKontoNeu)
                     {
                     bChanged = true;
                     Log.AddWithoutDate("Konto neu:");
                     LogKonto(Konto, BLZ, UnterKonto, Währung, konto.Produktbezeichnung, konto.IBAN);
                     rsKonten.AddNew();
                     // LastID is raised before use, so after the loop it holds the ID of the last
                     // row added.
                     LastID++;
                     rsKonten.SetLong("ID", LastID);
                     rsKonten.SetLong("OnlineKonto", -1);
                     rsKonten.SetValue("KontoNummer", Konto);
                     rsKonten.SetValue("BLZ_Konto", BLZ);
                     rsKonten.SetLong("Nr", LastID);
                     rsKonten.SetValue("KontoName", "");
                     rsKonten.SetValue("UnterKonto", UnterKonto);
                     rsKonten.SetValue("IBAN", "");
                     rsKonten.SetValue("BIC", "");
                     // Stores the new ID on the UPD entry itself, so the dialog object later
                     // handed to the new-account window carries it.
                     konto.KontoID = LastID;
                     rsKonten.SetLong("KontoTyp", 1);
                     // These are the base retrieval flags for a new account, extended by the
                     // allowed transaction codes. With HKCDB but not HKCSB, for example, the value
                     // is Journal | Transfer plus darfSammler.
                     int nAbruf = consts.USEQ_Journal | consts.USEQ_Transfer;
                     if(GVs.Contains("HKCDB")) nAbruf += (int)clsGVCode.darfSammler;
                     if(GVs.Contains("HKCSB")) nAbruf += (int)clsGVCode.darfDauerauftrag;
                     rsKonten.SetLong("Abruf", nAbruf);
                     if(GVs.Contains("HKWPD"))
                        {
                        if(GVs.Contains("HKKAZ") || GVs.Contains("HKCAZ"))  //  v5.9 sonst funktioniert der DkLas-Versand nicht
                           {                                                 //  und ist auch sonst wenig sinnvoll
                           rsKonten.SetLong("KontoTyp", 5);                  //  Depot mit Kredit
                           rsKonten.SetLong("Abruf", nAbruf + (int)clsGVCode.darfLasten);
                           }
                        else
                           {
                           // Unlike the credit case, the depot-only case replaces Abruf with
                           // darfLasten alone, which drops the journal and transfer bits set
                           // above.
                           rsKonten.SetLong("KontoTyp", (int)HBCIDepotKonto.DepotTyp);                  //  reines Depot
                           rsKonten.SetLong("Abruf", (int)clsGVCode.darfLasten);
                           }
                        }
                     else if(GVs.Contains("DKBUM"))
                        {
                        rsKonten.SetLong("KontoTyp", 128);  // DKB-Umsatzkonto  (konform zur XML-Datei! bedeutet "Verrechnungskonto")
                        }
                     // The bank ID comes from the bank row found above, and this account's
                     // customer ID is written to that bank row.
                     rsKonten.SetLong("BankID", rsBank.GetLong("ID"));
                     rsBank.SetValue("KundenID", konto.KundenID);
                     }
                  else
                     {
                     Log.AddWithoutDate("Konto bei diesem Zugang bereits vorhanden: KontoID = " + rsKonten.GetLong("ID"));
                     LogKonto(Konto, BLZ, UnterKonto, Währung, konto.Produktbezeichnung, konto.IBAN);
                     }

                  // These fields are written for new and existing accounts alike, so a repeated
                  // UPD refreshes the current row; holder names are joined with a tab character.
                  rsKonten.SetValue("Name", konto.Kontoinhaber.GetAll((char)9));  // v5.7 Inhaber1 + inhaber 2
                  rsKonten.SetValue("KontoWährung", konto.Waehrung);
                  rsKonten.SetValue("KundenID", konto.KundenID);
                  rsKonten.SetValue("Kontoproduktbezeichnung", konto.Produktbezeichnung);
                  rsKonten.SetValue("GVs", GVs);
                  // Only the first 100 characters go to the log, while the full string is stored.
                  if(GVs.Length > 100) Log.AddWithoutDate("   GVs=" + GVs.Substring(0, 100) + "..");
                  else Log.AddWithoutDate("   GVs=" + GVs);

                  // IBAN and BIC overwrite stored values only when the UPD carries a non-blank
                  // value, so an empty entry does not wipe them.
                  if (!string.IsNullOrWhiteSpace(konto.IBAN))
                      rsKonten.SetValue("IBAN", konto.IBAN);
                  if (!string.IsNullOrWhiteSpace(konto.BIC))
                      rsKonten.SetValue("BIC", konto.BIC);

                  rsKonten.SetBool("NurErlaubteGVs", dlg.Upd.NurErlaubteGVs);

                  // The bank row is saved and closed for every account; the next account looks it
                  // up again with SucheBankByID.
                  rsBank.Update();
                  rsBank.Close();
                  }
               else
                  {
                  Log.AddWithoutDate("Konto existiert bei anderem Zugang: KontoID = " + rsKonten.GetLong("ID"));
                  LogKonto(Konto, BLZ, UnterKonto, Währung, konto.Produktbezeichnung, konto.IBAN);
                  }
               }// for loop
            // Account rows are saved once, after the loop.
            rsKonten.Update();
            rsKonten.Close();

            return bChanged;

            }
         catch(Exception e)
            {
            // On any error the method returns false, so CheckParamUpdate does not open the
            // new-account window.
            Log.Add("Send.HbNeueUPD: " + e);
            // Warnung (not MsgBox): NeueUPD names no WPF type and runs without WPF (tests).
            MibelixOption.Warnung("Fehler beim Lesen der Konto-Daten:" + Environment.NewLine + e.Message, "Send.HbNeueUPD");
            return false;
            }
         }
      //_______________________________________________________ LogKonto _______________________________|

      private static void LogKonto(string nummer, string blz, string unterkto, string waehrung, string typ, string iban)
      {
         Log.AddWithoutDate(nummer + " / " + typ);
         Log.AddWithoutDate("   BLZ: " + blz + " / Unterkonto: " + unterkto + "  / Währung: " + waehrung + " / IBAN = " + iban);
      }

      //_______________________________________________________ CheckKontoNew _______________________________|

      private static bool CheckKontoNew(RecordSet rsKonten, string BLZ, string Konto, string Währung, string UnterKonto, string produkt, out  bool bBankOk)
      {
         // For this BLZ the match uses account number and product name instead of currency,
         // subaccount and bank ID, and the account always counts as belonging to the current
         // access.
         if (BLZ == "70033100") // Baader Bank
         {
            Log.Add("Baader Bank - zusätzlich Kontoart prüfen, statt UnterKonto");
            Log.Add("Konto-Typ = " + produkt);
            bBankOk = true;
            if (SucheKontoMitTyp(rsKonten, BLZ, Konto, produkt))
            {
               Log.Add("Konto existiert mit Typ: " + produkt);
               return false;  // NICHT neu
            }
            else
            {
               Log.Add("Konto existiert nicht mit Typ: " + produkt);
               return true;  // NEU !
            }
         }

         // Searches first under the current access; if that fails, a search with bank ID 0 finds
         // the account under any access.
         if (SucheKonto(rsKonten, BLZ, Konto, Währung, UnterKonto, Global.BankId))
         {
            bBankOk = true;
            return false; // nicht neu, unter dieser Bank
         }
         else
         {
            // BankID 0 makes SucheKonto skip the bank comparison, so a hit here means the account
            // is stored under a different access.
            if (SucheKonto(rsKonten, BLZ, Konto, Währung, UnterKonto, 0))
            {
               bBankOk = false;
               return false; // nicht neu, aber bei anderem Zugang
            }
            else
            {
               bBankOk = true;
               return true;
            }
         }
      }

      //____________________________________________________++ SucheKonto ++____________|

      static private bool SucheKonto(RecordSet rsKonten, string BLZ, string Konto, string Währung = "", string UnterKonto = "", int BankID = 0)
      {

         string KtoNummer;
         string waehr;
         string unterKonto;
         int bankID = 0;

         // Account numbers are compared after left-padding with zeros to 10 characters, so "12345"
         // and "0000012345" match; longer numbers are compared as they are.
         KtoNummer = Konto.PadLeft(10, '0');

         if (!(rsKonten.BOF & rsKonten.EOF))
         {
            rsKonten.MoveFirst();
            while (!rsKonten.EOF)
            {
               if (rsKonten.GetValue("BLZ_Konto") == BLZ &
                  rsKonten.GetValue("KontoNummer").PadLeft(10, '0') == KtoNummer)
               {
                  waehr = "";
                  waehr = rsKonten.GetValue("KontoWährung");

                  unterKonto = "";
                  unterKonto = rsKonten.GetValue("UnterKonto");

                  // With BankID 0 the local bankID stays 0, so the bank part of the check below
                  // always passes.
                  if (BankID != 0)
                     bankID = rsKonten.GetLong("BankID");

                  // On a match the method returns without moving on, leaving the recordset on the
                  // found row for the caller's writes; with no match the cursor ends at EOF.
                  if (waehr == Währung & unterKonto == UnterKonto & bankID == BankID)
                  {
                     return true;
                  }

               }
               rsKonten.MoveNext();
            }
         }
         return false;
      }
      //____________________________________________________++ SucheKonto ++____________|

      static private bool SucheKontoMitTyp(RecordSet rsKonten, string BLZ, string Konto, string produkt)
      {

         string KtoNummer;

         KtoNummer = Konto.PadLeft(10, '0');

         if (!(rsKonten.BOF & rsKonten.EOF))
         {
            rsKonten.MoveFirst();
            while (!rsKonten.EOF)
            {
               if (rsKonten.GetValue("BLZ_Konto") == BLZ &
                  rsKonten.GetValue("KontoNummer").PadLeft(10, '0') == KtoNummer)
               {
                  // Matches on BLZ, padded number and product name only; currency and subaccount
                  // are not checked.
                  if (produkt == rsKonten.GetValue("Kontoproduktbezeichnung") )
                  {
                     return true;
                  }
               }
               rsKonten.MoveNext();
            }
         }
         return false;
      }

      //_______________________________________________________ CheckDoubleKto _______________________________|

      private static void CheckDoubleKto(MibelixUPD upd)
      {
         // v9.0.0:   WORKAROUND wegen falschem Unterkonto beim UPD der DkbSammelClearing

         // Wenn ein Konto 2x vorkommt (vorliegend wegen unterschiedlicher Gvs)
         // bei einem der Konten den UnterKontot auf "" setzen
         try
         {
            // A single entry cannot have a duplicate, so the pairwise check needs at least two.
            if (upd.Konten.Count > 1)
            {
               string BLZ;
               string Konto;
               string Währung;
               string UnterKonto;
               int nPos;

               // Compares each entry with every later one. For an identical pair, the subaccount
               // is cleared on each entry that allows HKWPD but neither HKKAZ nor HKCAZ, and such
               // an entry is then searched with an empty subaccount.
               for (nPos = 0; nPos < upd.Konten.Count; nPos++)
               {
                  MibelixUPDKonto konto = upd.Konten[nPos];
                  Konto = konto.Nummer;
                  BLZ = konto.BLZ;
                  Währung = konto.Waehrung;
                  // The inner loop keeps comparing against this copied value, even after
                  // konto.Unterkonto has been cleared.
                  UnterKonto = konto.Unterkonto;
                  for (int i = nPos + 1; i < upd.Konten.Count; i++)
                     {
                     MibelixUPDKonto konto2 = upd.Konten[i];
                     if (Konto == konto2.Nummer &&
                        BLZ == konto2.BLZ &&
                        Währung == konto2.Waehrung &&
                        UnterKonto == konto2.Unterkonto)  // erst jetzt ist es das identische Konto!
                        {
                        Log.Add("!Neue UPD : identisches Konto: " + BLZ + "/" + Konto + "/" + UnterKonto);
                        if (konto.GVs.IsAllowed("HKWPD"))
                           {
                           if (!konto.GVs.IsAllowed("HKKAZ") && !konto.GVs.IsAllowed("HKCAZ"))
                              {
                              konto.Unterkonto = "";  // falsches Unterkonto der DKB bei v9.0.0 korrigieren
                              Log.Add("!Neue UPD : UnterKonto = ''");
                              }
                           }
                        if (konto2.GVs.IsAllowed("HKWPD"))
                           {
                           if (!konto2.GVs.IsAllowed("HKKAZ") && !konto2.GVs.IsAllowed("HKCAZ"))
                              {
                              konto2.Unterkonto = "";   // falsches Unterkonto der DKB bei v9.0.0 korrigieren
                              Log.Add("!Neue UPD : UnterKonto = ''");
                              }
                           }
                        }
                     }
                  }
               }
            }
         catch(Exception e)
            {
            // Errors are logged and shown as a warning, and NeueUPD then goes on with the list as
            // it stands.
            Log.Add("CheckDoubleKto: " + e.ToString());
            MibelixOption.Warnung("Fehler beim Prüfen der Konto-Daten:" + Environment.NewLine + e.Message, "Send.CheckDoubleKto");
            }
         }

      public static void zeigeNeueKonten(int bankFlags, MibelixDialogBase dlg)
      {
         // Die vollständigeren Neu-Fenster: Send.frmKontoNeu (alter Kern) ginge hier vor using Send.Neu.
         Neu.frmKontoNeu f1 = new Neu.frmKontoNeu(bankFlags, dlg);
         // ShowDialog blocks until the window closes, and its result is not used here.
         f1.ShowDialog();

      }

      // _______________________________________________________ CheckTANVerf _______________________________|

      public static bool CheckTANVerf(MibelixZugang zugang, MibelixBPD bpd, clsBank bank, bool bFirstInit)
      {
         //   Siehe Dialoge/Initialisierung/Dialog_Initialisierungdialog.pdf
         //    1. Kundensystem muss im ersten HKSYN-Auftrag immer TAN-Prozess 'S' in HKVVB angeben.
         //    2. In der Antwort müssen dann die unterstützten und zugelassenen Sicherheitsverfahren mit den zugehörigen
         //       Parametern mit PIN-/TAN-spezifischen Codes durch mindestens ein HIRMS mit Rückmelde­code 3920 und mindestens
         //       ein HIPINS Segment übermittelt werden

         // Rückgabe:   Ergebnis der TAN-Verfahren-Auswahl
         //
         bool bResult = false;

         // An empty allowed list changes no setting. Only in first initialisation does the user
         // get a message, and its text depends on the bank name.
         if (zugang.TanVerfErlaubt == "")
            {
            Log.Add("CheckTANVerf: Erlaubt = leer");
            if (bFirstInit)
               {
               Log.Out("keine TAN-Verfahren verfügbar");
               if (bank.BankName.ToLower().Contains("sparda"))
                  {
                  MessageBox.Show("Die Sparda-Bank hat für Ihren Zugang keine erlaubten TAN-Verfahren übermittelt. Bitte beachten Sie, dass die Sparda-Bank das SecuraApp-Verfahren nur über die Homepage unterstützt. Per HBCI/FinTS können Sie nur chipTAN nutzen. Bitte prüfen Sie, ob chipTAN für Ihren Zugang aktiviert ist.", "Keine TAN-Verfahren", MessageBoxButton.OK, MessageBoxImage.Warning);
                  }
               else
                  {
                  MessageBox.Show("Ihr Institut hat für Ihren Zugang keine erlaubten TAN-Verfahren übermittelt. Bitte melden Sie sich auf der Homepage des Instituts für das Banking mit gleicher Anmeldekennung an und prüfen Sie, ob dort ein TAN-Verfahren verfügbar ist.", "Keine TAN-Verfahren", MessageBoxButton.OK, MessageBoxImage.Warning);
                  }
               }
            }
         else
            {
            bool bSepa = false;
            // The length test decides whether the user picks a procedure in the dialog or the
            // fallback below is set without asking.
            if(zugang.TanVerfErlaubt.Length > 6)
               {
               // es gibt mehr als ein zulässiges Verfahren.
               // In diesem Fall soll der Benutzer wählen können.
               bSepa = true;
               }
            // Fallback: "999" if it is listed, otherwise the first three characters of the allowed
            // list.
            string sSinnvoll;
            if(zugang.TanVerfErlaubt.Contains("999"))
               sSinnvoll = "999";
            else
               sSinnvoll = zugang.TanVerfErlaubt.Substring(0, 3);
            // In first initialisation the user always chooses in the dialog, however many
            // procedures are allowed.
            if(bFirstInit)
               {
               Log.Add("CheckTANVerf: FirstInit = true");
               bResult = GetTANVerf(zugang, bpd, bank, true);
               Log.Out("GetTANVerf Result = " + bResult.ToString());
               Log.Out("neues TAN-Verfahren: " + zugang.TANVerfahren);
               Log.Out("TAN-Medium-Bezeichnung: " + zugang.TanMediumBezeichnung);
               }
            else if(zugang.TANVerfahren == "")
               {
               // nur wenn bisher noch kein TAN-Verfahren gesetzt wurde.
               if(bSepa)
                  {
                  bResult = GetTANVerf(zugang, bpd, bank);
                  }
               else
                  {
                  // A single allowed procedure is set without asking, and the message appears only
                  // when the code set is not "999".
                  zugang.TANVerfahren = sSinnvoll;
                  if(sSinnvoll != "999")
                     {
                     if(!bFirstInit)
                        {
                        string sName = zugang.BankName;
                        if(sName.Length > 60)
                           {
                           sName = sName.Substring(0, 60);
                           }
                        MibelixOption.MsgBox("Das TAN-Verfahren wurde automatisch umgestellt, da das bisherige Verfahren nicht (mehr) zulässig ist."
                           + Environment.NewLine + "Sie können die Aufträge nun nochmal mit dem neuen TAN-Verfahren versenden, wenn diese wegen des ungültigen TAN-Verfahrens abgelehnt wurden.", sName);
                        }
                     }
                  }
               Log.Out("neues TAN-Verfahren: " + zugang.TANVerfahren);
               }
            else if(!zugang.TanVerfErlaubt.Contains(zugang.TANVerfahren))
               {
               // das aktuelle TAN-Verfahren ist zwar schon irgendwann mal gesetzt worden
               // hat sich aber evt. geändert. Sicherstellen, das aktuelle Verfahren besteht noch
               if(bSepa)
                  {
                  bResult = GetTANVerf(zugang, bpd, bank);
                  }
               else
                  {
                  // On this path the message is shown for every automatic change, including "999".
                  zugang.TANVerfahren = sSinnvoll;
                  string sName = zugang.BankName;
                  if(sName.Length > 60)
                     {
                     sName = sName.Substring(0, 60);
                     }
                  MibelixOption.MsgBox("Das TAN-Verfahren wurde automatisch umgestellt, da das bisherige Verfahren nicht (mehr) zulässig ist."
                     + Environment.NewLine + "Sie können die Aufträge nun nochmal mit dem neuen TAN-Verfahren versenden, wenn diese wegen des ungültigen TAN-Verfahrens abgelehnt wurden.", sName);
                  }
               Log.Out("neues TAN-Verfahren: " + zugang.TANVerfahren);
               }
            // Compares with the cached values on the bank object, so the database is written only
            // when something differs; the cache is updated after the write, so the next call finds
            // no difference.
            if(zugang.TanVerfErlaubt != bank.TANVerfErl
               || zugang.TANVerfahren != bank.TANVerf
               || zugang.TanMediumBezeichnung != bank.TANMedBez)
               {
               RecordSet rsBank = new RecordSet();
               // The row is looked up by Global.BankId, not by bank.BankID.
               if(clsDb.SucheBankByID(Global.BankId, rsBank))
                  {
                  Log.Add("CheckTANVerf: TAN-MediumBez speichern: " + zugang.TanMediumBezeichnung);
                  rsBank.SetValue("TANMediumBez", zugang.TanMediumBezeichnung);
                  rsBank.SetValue("TANVerfErlaubt", zugang.TanVerfErlaubt);
                  rsBank.SetValue("TANVerfahren", zugang.TANVerfahren);
                  rsBank.Update();
                  rsBank.Close();
                  bank.TANVerfErl = zugang.TanVerfErlaubt;
                  bank.TANVerf = zugang.TANVerfahren;
                  bank.TANMedBez = zugang.TanMediumBezeichnung;
                  }
               else
                  {
                  Log.Add("CheckParamUpdate: sucheBank NOT found");
                  }
               }
            }
         // bResult is true only when a selection dialog was shown and returned true; the automatic
         // and unchanged paths return false.
         return bResult;
         }

      //_______________________________________________________ GetTANVerf _______________________________|

      private static bool GetTANVerf(MibelixZugang zugang, MibelixBPD bpd, clsBank bank, bool firstInit = false)
      {
         // Blocks until the user closes the TAN selection window, and its Result is passed back as
         // the outcome.
         Neu.frmTANVerf f1 = new Neu.frmTANVerf(bpd, zugang, bank, firstInit);
         f1.ShowDialog();

         return f1.Result;
         }

   }
   }
