/*
 * Runs one administrative online-banking job (the Modus) for the bank in Global.BankId.
 * DoHbciAdmin first resolves the mode, from the code in AdminGV if one is set. It then looks up or
 * builds the bank record and calls one Send method. Most Send methods fill a fresh MibelixZugang
 * from the bank record and create the matching dialog class. They attach the shared Dlg_ShowInfo,
 * Dlg_SocketFehler and Dlg_Finished handlers, call Send, and treat any dialog status at or above
 * Warning as success. Results travel through static fields that keep their values between runs:
 * Result, the shared Zugang, and bTABName/sTABName. CheckTANMediumBez and CheckTANMediumBezNeu are
 * separate entry points. They fetch TAN media through Global.Hb.SendAdmin and store the chosen
 * name in the bank record.
 */
using System;
using System.Data;
using System.IO;
using System.Windows;

using Mibelix.Syleno.Db;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Send.Neu;
namespace Mibelix.Syleno.Send
{
    public static class MibelixHbciAdmin
    {
        /// Verschiedene Admin-Modi, mit denen der Online- Zugang aufgerufen werden kann
        public enum AdminModus
        {
            /// <summary>
            /// None opens no dialog, but DoHbciAdmin still writes the log to the database and
            /// closes the connection window for it.
            /// </summary>
            None,
            BankSchluesselAbruf,
            BausparDetails,
            BPDAnonymHolen,
            Parameter,
            PinAenderung,
            PinSperren,
            PinSperreAufheben,
            Profilwechsel,
            SchluesselSperren,
            Synchronisierung,
            TanBezeichnung,
            TanMedien,
            TanGenSync
        }

        /// <summary>
        /// Static and never reset by this class, so a mode stays set after a run and is used again
        /// by the next call unless AdminGV overrides it.
        /// </summary>
        public static AdminModus Modus = AdminModus.None;
        /// <summary>
        /// A business-transaction code such as "HKPAE". Any five-character value is normalised by
        /// ModusZuGV, and an empty string leaves Modus untouched.
        /// </summary>
        public static string AdminGV = "";
        public static bool bTABName = false;     // true falls die aktuelle Sitzung TAN-Mediumbezeichnungen_
        // abruft (vom Einrichtungsassistenten aus.);
        public static string sTABName = "";      // TAN- Medien- Bezeichnung ( = Ergebnisname hkObject)
        /// <summary>
        /// When non-empty, SendHKTSY does not ask for the card number and passes this value to the
        /// HKTSY dialog.
        /// </summary>
        public static string TSYCardNr = "";
        /// <summary>
        /// Cleared at the start of DoHbciAdmin. It is then set by the return value of the chosen
        /// Send method, or, for methods without a return value, only by Dlg_Finished.
        /// DoProfilWechsel, DoHKISA and the CheckTANMediumBez methods also set it to true on
        /// success.
        /// </summary>
        public static bool Result = false;
        /// <summary>
        /// Shared access data: SendPinAenderung replaces it with a new instance, while SendAnonym
        /// reuses whatever instance it currently holds.
        /// </summary>
        public static Mibelix.Syleno.Hbci.MibelixZugang Zugang = new Mibelix.Syleno.Hbci.MibelixZugang();  // nur laden

        /// <summary>
        /// Set to true when DoHbciAdmin starts; nothing in this class sets it back to false.
        /// </summary>
        public static bool IsAdmin { get; set; } = false;

        public static void DoHbciAdmin()
        {
            bool bAnonym = false;
            IsAdmin = true;
            Log.Add("DoHbciAdmin: Start BankID = " + Global.BankId.ToString());
            // Ein Auftrag nach Geschäftsvorfall (AdminGV, z.B. HKPAE) bestimmt den Modus; ohne dies
            // lief der zuletzt gesetzte Modus.
            if (AdminGV != "") Modus = ModusZuGV(AdminGV);

            // If the bank list has no entry for the id, an otherwise empty clsBank carrying only
            // that id is used instead.
            clsBank Bank = Global.BankSend.ItemByid(Global.BankId);

            if (Bank == null)
            {
                Log.Add("DoHbciAdmin: Bank = null");
                Bank = new clsBank();
                Bank.BankID = Global.BankId; // macht dann auch nur bei Anonymbetrieb Sinn
            }

            Log.Add("DoHbciAdmin:  " + Modus.ToString());
            // Flags are reset before dispatch so that Dlg_Finished and the connection window see a
            // fresh run. Global.Connected stays true until the end of this method.
            Global.SendFinished = false;
            Result = false;
            Global.Connected = true;

            switch (Modus)
            {
                case AdminModus.None:
                    break;
                // Each case that calls a bool-returning method overwrites whatever Dlg_Finished
                // put into Result during that call.
                case AdminModus.BankSchluesselAbruf:
                    Result = SendGetBankKeys(Bank);
                    break;
                case AdminModus.BausparDetails:
                    break;
                case AdminModus.BPDAnonymHolen:
                    bAnonym = true;
                    SendAnonym(Bank);
                    break;
                case AdminModus.Parameter:
                    Result = SendParamsAktualisieren(Bank);
                    break;
                case AdminModus.PinAenderung:
                    Result = SendPinAenderung(Bank);
                    break;
                case AdminModus.PinSperren:
                    break;
                case AdminModus.PinSperreAufheben:
                    break;
                case AdminModus.Profilwechsel:
                    // The profile change takes its data from the current order in
                    // Global.Hb.Auftrag, not from the bank record looked up above.
                    DoProfilWechsel(Global.BankId, Global.Hb.Auftrag.Daten);
                    break;
                case AdminModus.SchluesselSperren:
                    SendSchluesselSperren(Bank);
                    break;
                case AdminModus.Synchronisierung:
                    SendSync(Bank);
                    break;
                case AdminModus.TanBezeichnung:
                    // TanBezeichnung and TanMedien both run the same HKTAB retrieval with the
                    // access data built from Bank (firstInit false).
                    SendHKTAB(Bank, false, null);
                    break;
                case AdminModus.TanMedien:
                    SendHKTAB(Bank, false, null);
                    break;
                case AdminModus.TanGenSync:
                    SendHKTSY(Bank);
                    break;
            }
            // After dispatch, only PinSperren produces an extra action entry; every other mode
            // falls through to the empty default.
            switch (Modus)
            {
                case AdminModus.PinSperren:
                    Log.Aktion("PIN sperren");
                    break;
                case AdminModus.PinSperreAufheben:
                    break;
                case AdminModus.Profilwechsel:
                case AdminModus.SchluesselSperren:
                case AdminModus.None:
                case AdminModus.BausparDetails:
                default:
                    break;
            }
            // The anonymous BPD retrieval is the only path that skips writing the log to the
            // database.
            if (!bAnonym)
                clsDb.WriteLogToDb();
            Global.Connected = false;
            // SendFinished is set before DoClose so the window sees a finished run. Dlg_Finished
            // may already have called DoClose once during the dialog.
            if (Global.frmConn != null)
            {
                Log.Aktion("Sendevorgang beendet");
                Log.Status("");
                Global.SendFinished = true;

                Global.frmConn.DoClose();
            }
        }

        /// <summary>Der Modus zum Geschäftsvorfall eines Verwaltungsauftrags (AdminGV).</summary>
        private static AdminModus ModusZuGV(string gv)
        {
            // Any five-character code has its first two letters replaced by "HK". For example,
            // "DKTAB" becomes "HKTAB" and maps to TanMedien, and "HIPAE" becomes "HKPAE" and maps
            // to PinAenderung. Codes of other lengths are compared unchanged.
            switch (gv.Length == 5 ? "HK" + gv.Substring(2) : gv)
            {
                case "HKPAE": return AdminModus.PinAenderung;
                case "HKSYN": return AdminModus.Synchronisierung;
                case "HKTAB": return AdminModus.TanMedien;
                case "HKTSY": return AdminModus.TanGenSync;
                case "HKSSP": return AdminModus.SchluesselSperren;
                case "HKISA": return AdminModus.BankSchluesselAbruf;
                case "HKSAK": return AdminModus.Profilwechsel;
                case "HKVVB": return AdminModus.Parameter;
            }
            // An unknown code returns the current Modus, so the previously set mode runs.
            return Modus;
        }

        /// <summary>
        /// Kennung is passed by ref because the check can rewrite it to the variant the bank
        /// allows, which the caller must then use.
        /// </summary>
        private static bool CheckGVAllowed(ref string Kennung)
        {
            // HKISA and HKSAK pass without loading any BPD.
            if (Kennung == "HKISA" | Kennung == "HKSAK") // diese sind immer erlaubt
                return true;

            Mibelix.Syleno.Hbci.MibelixBPD Bpd = new Mibelix.Syleno.Hbci.MibelixBPD();
            // Uses the BLZ and HBCI version of the kernel user (Global.Hb.User), not those of a
            // clsBank record.
            Bpd.Load(Global.Hb.User.BLZOnline, Global.Hb.User.HbciVersion, MibelixOption.GetSetting(MibelixOption.mibelixSettings.AS_BPDPfad), false, false);

            bool result = Bpd.GVs.IsAllowed(Kennung);

            if (!result)
            {
                // versuche andere Version
                string sK = "D" + Kennung.Substring(1);
                // For example, if "HKPAE" is not listed but "DKPAE" is, the check succeeds and
                // Kennung becomes "DKPAE".
                result = Bpd.GVs.IsAllowed(sK);
                if (result)
                    Kennung = sK;
            }
            Bpd = null;
            return result;
        }

        /// <summary>
        /// Collects the card data, ATC and TAN through input boxes, then sends them in an HKTSY
        /// dialog. Any empty answer, such as a cancelled box, ends the method without contacting
        /// the bank, and Result is then left as DoHbciAdmin set it.
        /// </summary>
        private static void SendHKTSY(clsBank Bank)
        {
            Log.Add("DoHbciAdmin: HKTSY");
            string CardNr = "", CardFoNr = "", ATC, Code;

            Mibelix.Syleno.Hbci.MibelixBPD Bpd = new Mibelix.Syleno.Hbci.MibelixBPD();
            // Loads the BPD for the bank record's own BLZ and version, because the card-number
            // requirements come from the HKTSY parameters.
            Bpd.Load(Bank.BLZ, Bank.HBCIVersion, MibelixOption.GetSetting(MibelixOption.mibelixSettings.AS_BPDPfad), false, false);

            string sModus = HbciSegmente.GetSegmentText("HKTSY");

            Log.Aktion(sModus);
            // The card number is asked for only when none was preset in TSYCardNr and the bank's
            // HKTSY parameter says "J".
            if (TSYCardNr == "")
            {
                if (Bpd.GetValue("HKTSY", Hbci.Elements.HE_HKTSY_Parameter, SubElements.SE_KartenNrErf) == "J")
                {
                    CardNr = MibelixOption.InputBox("Bitte geben Sie die Karten-Nummer ein", sModus, false);
                    if (CardNr == "") return;
                }
            }
            // The card sequence number is asked for whenever the bank requires it, even if
            // TSYCardNr is preset.
            if (Bpd.GetValue("HKTSY", Hbci.Elements.HE_HKTSY_Parameter, SubElements.SE_KartenFoNrErf) == "J")
            {
                CardFoNr = MibelixOption.InputBox("Bitte geben Sie die Karten-Folgenummer ein", sModus, false);
                if (CardFoNr == "") return;
            }
            ATC = MibelixOption.InputBox("Bitte geben Sie den ATC ein. Wie Sie diesen auslesen entnehmen Sie bitte der Bedienungsanleitung Ihres TAN-Generators", sModus, false);
            if (ATC == "") return;
            Code = MibelixOption.InputBox("Bitte geben Sie die zugehörige TAN ein", sModus, false);
            if (Code == "") return;

            Mibelix.Syleno.Hbci.MibelixZugang Zugang = new Mibelix.Syleno.Hbci.MibelixZugang();
            // If the access data cannot be built, nothing is sent and no message is shown.
            if (clsDbNeu.HbSetZugangByID(Zugang,Bank, true))
            {
                Mibelix.Syleno.Hbci.MibelixDialogHKTSY Dlg = new Mibelix.Syleno.Hbci.MibelixDialogHKTSY(Zugang);
                // Die Kartendaten, ATC und TAN gehen an den Dialog (sie wurden nur abgefragt).
                Dlg.KartenNummer = TSYCardNr != "" ? TSYCardNr : CardNr;
                Dlg.KartenFolgeNummer = CardFoNr;
                Dlg.ATC = ATC;
                Dlg.TAN = Code;

                Dlg.ShowInfo += new MibelixDialogBase.ShowInfoEventHandler(Dlg_ShowInfo);
                Dlg.SocketFehler += new MibelixDialogBase.SocketFehlerEventHandler(Dlg_SocketFehler);
                Dlg.Finished += new MibelixDialogBase.FinishedEventHandler(Dlg_Finished);
                Dlg.Send();
            }
        }

        /// <summary>
        /// Sends the profile change through the kernel's SendAdmin. On success it stores key length
        /// and card number, and for disk media it rotates the key files.
        /// </summary>
        private static void DoProfilWechsel(long BankID, MibelixHbParser9.clsAuftragsDaten Daten)
        {
            HbSecModus iSecModus;
            string CardNr = "";

            Log.Add("Starte Profilwechsel");
            Log.Aktion("Profilwechsel");

            // The target profile number travels to the kernel in the TextSchl field of the order
            // data.
            Daten.TextSchl = (int)Global.NeuesProfil;
            Log.Add("Hb.SendAdmin(ProfilWechsel)");
            // Daten is passed by ref, so the fields read afterwards, such as Turnus, are the ones
            // the kernel returns.
            if (Global.Hb.SendAdmin(TorroTo.HbSendeModus.Profilwechsel, ref Daten))
            {
                Log.Add("Hb.SendProfilwechsel erfolgreich");
                Result = true;
                if (Global.Hb.User.Medium == TorroTo.HbMedium.HB_CHIP)
                {
                    Log.Add("neue CardNr = " + Global.ProfilCardNr);
                    CardNr = Global.ProfilCardNr;
                }
                // Turnus is converted with StringToInt and handed on as the key length, together
                // with the card number, which stays empty for non-chip media.
                clsFirstInit.WriteKeyLen(Procs.MibelixProcs.StringToInt(Daten.Turnus), CardNr, (int)Global.NeuesProfil);
                if (Global.Hb.User.Medium == TorroTo.HbMedium.HB_DISK)
                {
                    Log.Add("Dateien umbenennen");
                    // An existing ".old" file is deleted first because File.Move throws when the
                    // destination already exists.
                    if (File.Exists(Global.Hb.User.DiskFileName + ".old"))
                    {
                        Log.Add(".old-Datei existierte -> wird überschrieben");
                        File.Delete(Global.Hb.User.DiskFileName + ".old");
                    }
                    // The current key file becomes ".old", then the ".neu" file takes its name.
                    // The order matters because the second move needs the original name to be
                    // free.
                    File.Move(Global.Hb.User.DiskFileName, Global.Hb.User.DiskFileName + ".old");
                    File.Move(Global.Hb.User.DiskFileName + ".neu", Global.Hb.User.DiskFileName);

                }
            }
            else
            {
                Log.Add("HbSend.SendProfilwechsel = False !!!");
                Global.Hb.Fehler.Show();
            }
            Log.Add("Profilwechsel beendet");

        }

        /// <summary>
        /// Requests the bank keys through the kernel. With bDoValidate it validates them before
        /// reporting success; without it, success of the request alone returns true and Result is
        /// left unchanged.
        /// </summary>
        private static bool DoHKISA(MibelixHbParser9.clsAuftragsDaten Daten, bool bDoValidate)
        {
            Log.Aktion("Bankschlüssel aktualisieren");
            if (Global.Hb.SendAdmin(TorroTo.HbSendeModus.Bankkeyanforderung, ref Daten))
            {
                if (bDoValidate)
                {
                    // Clearing bit 0x0002 makes the following key validation run without that
                    // check flag. Because the mask is 0xFFFD, the AND also clears every bit above
                    // the low 16.
                    Global.Hb.User.Flags = Global.Hb.User.Flags & 0xFFFD;	// WithoutCheck
                    if (clsFirstInit.ValidateBankKey())
                    {
                        Result = true;
                        return true;
                    }
                    else
                        return false;

                }
                else
                {
                    return true;
                }
            }
            else
            {
                Global.Hb.Fehler.Show();
                return false;
            }
        }

        /// <summary>
        /// With firstInit the caller provides the access data and the log title is kept. Otherwise
        /// the data is built from Bank, and a failure only logs and returns.
        /// </summary>
        internal static void SendHKTAB(clsBank Bank, bool firstInit, Mibelix.Syleno.Hbci.MibelixZugang zugang)
        {
            Mibelix.Syleno.Hbci.MibelixDialogHKTAB Dlg;

            if (!firstInit)
                Log.Titel = "TAN-Medien abrufen";

            Log.Aktion("TAN-Medien abrufen");
            if (!firstInit)
            {
                zugang = new Mibelix.Syleno.Hbci.MibelixZugang();
                if (!clsDbNeu.HbSetZugangByID(zugang, Bank, true))
                {
                    Log.Add("SendHKTAN: HbSetZugangByID = false");
                    return;
                }

            }

            Dlg = new Mibelix.Syleno.Hbci.MibelixDialogHKTAB(zugang);
            Dlg.ShowInfo += new MibelixDialogBase.ShowInfoEventHandler(Dlg_ShowInfo);
            Dlg.SocketFehler += new MibelixDialogBase.SocketFehlerEventHandler(Dlg_SocketFehler);
            Dlg.Finished += new MibelixDialogBase.FinishedEventHandler(Dlg_Finished);
            Dlg.Send();

            // On success the media window receives the whole dialog so it can read the returned
            // media list. Otherwise the dialog's error is shown.
            if (Dlg.Status >= MibelixHbciStatus.Warning) // bank_error wird als warning behandelt
            {
                Neu.frmTANMedien frmTm = new Neu.frmTANMedien(Dlg); //! kein Indirekt, sonst wird kein Sync gemacht.
                frmTm.ShowDialog();
            }
            else
            {
                Dlg.Error.Show("TAN-Medien abrufen");
            }
        }

        /// <summary>
        /// Runs an anonymous dialog for fetching the BPD. The shared static Zugang is filled from
        /// the bank only when the bank id is non-zero, so with id 0 the instance keeps its previous
        /// content.
        /// </summary>
        private static void SendAnonym(clsBank Bank)
        {
            Log.Titel = "Anonymer Dialog";
            Log.Aktion("Anonymer Dialog");
            if (Bank.BankID != 0)
            {
                // The return value is ignored, and false is passed where the other Send methods
                // pass true.
                clsDbNeu.HbSetZugangByID(Zugang, Bank, false);

            }
            Mibelix.Syleno.Hbci.MibelixDialogAnonym Dlg = new MibelixDialogAnonym(Zugang);
            Dlg.ShowInfo += new MibelixDialogBase.ShowInfoEventHandler(Dlg_ShowInfo);
            Dlg.SocketFehler += new MibelixDialogBase.SocketFehlerEventHandler(Dlg_SocketFehler);
            Dlg.Finished += new MibelixDialogBase.FinishedEventHandler(Dlg_Finished);
            // Unlike most other dialogs here, this one also forwards Refresh events to the log and
            // can ask for a TAN through clsTANNeu.
            Dlg.Refresh += new MibelixDialogBase.RefreshEventHandler(Dlg_Refresh);
            Dlg.EnterTAN += new MibelixDialogBase.EnterTANEventHandler(clsTANNeu.DlgEnterTAN);
            Dlg.Send();
            // Only the Error status is reported; a Warning passes silently.
            if (Dlg.Status == MibelixHbciStatus.Error)
            {
                Dlg.Error.Show("Fehler bei anonymem Dialog:");
            }
        }

        private static void Dlg_Refresh()
        {
            Log.Refresh();
        }

        /// <summary>
        /// Runs an HKSYN synchronisation. Only Completed earns the success message, so a Warning
        /// shows neither a success message nor an error, and Result comes only from Dlg_Finished.
        /// </summary>
        private static void SendSync(clsBank Bank)
        {
            Log.Titel = "Synchronisierung";
            Log.Aktion("Synchronisierung");

            Log.Add("DoHbciAdmin: Sync");
            Mibelix.Syleno.Hbci.MibelixZugang Zugang = new Mibelix.Syleno.Hbci.MibelixZugang();
            Log.Add("SendSync: SetZugang");
            if (clsDbNeu.HbSetZugangByID(Zugang, Bank, true))
            {
                MibelixDialogSync Dlg = new Mibelix.Syleno.Hbci.MibelixDialogSync(Zugang);

                Dlg.ShowInfo += new MibelixDialogBase.ShowInfoEventHandler(Dlg_ShowInfo);
                Dlg.SocketFehler += new MibelixDialogBase.SocketFehlerEventHandler(Dlg_SocketFehler);
                Dlg.Finished += new MibelixDialogBase.FinishedEventHandler(Dlg_Finished);
                Log.Add("SendSync: Send");
                Dlg.Send();
                Log.Add("SendSync: Dlg.Status = " + Dlg.Status.ToString());
                if (Dlg.Status == MibelixHbciStatus.Completed)
                {
                    MessageBox.Show("Die Synchronisierung wurde erfolgreich durchgeführt.", "Synchronisierung",MessageBoxButton.OK,MessageBoxImage.Asterisk);
                }
                else if (Dlg.Status == MibelixHbciStatus.Error)
                {
                    Dlg.Error.Show("Fehler bei der Synchronisierung:");
                }
            }
        }

        /// <summary>
        /// Asks twice for the new PIN and, if both entries match, sends it in a PIN-change dialog.
        /// A cancelled entry, a mismatch or a failed access lookup returns false without contacting
        /// the bank.
        /// </summary>
        private static bool SendPinAenderung(clsBank Bank)
        {
            string NewPin;
            string NewPin2;
            Log.Titel = "Online PIN-Änderung";

            Log.Aktion("Online PIN-Änderung");
            Log.Add("DoHbciAdmin: SendPinAenderung");
            // Der Zugang der Klasse: nach der Änderung liest MibelixSend die neue PIN daraus.
            Zugang = new Mibelix.Syleno.Hbci.MibelixZugang();
            if (clsDbNeu.HbSetZugangByID(Zugang, Bank, true))
            {
                
                if (Global.GetNewPIN(Zugang,"Bitte geben Sie die neue PIN ein:", out NewPin))
                {
                    if (Global.GetNewPIN(Zugang,"Bitte geben Sie die neue PIN zur Kontrolle erneut ein:", out NewPin2))
                    {
                        // Comparing the two entries is the only confirmation step; nothing is sent
                        // on a mismatch.
                        if (NewPin == NewPin2)
                        {
                            Mibelix.Syleno.Hbci.MibelixDialogPinAendern Dlg = new Mibelix.Syleno.Hbci.MibelixDialogPinAendern(Zugang);

                            Dlg.ShowInfo += new MibelixDialogBase.ShowInfoEventHandler(Dlg_ShowInfo);
                            Dlg.SocketFehler += new MibelixDialogBase.SocketFehlerEventHandler(Dlg_SocketFehler);
                            Dlg.Finished += new MibelixDialogBase.FinishedEventHandler(Dlg_Finished);
                            Dlg.EnterTAN += new MibelixDialogBase.EnterTANEventHandler(clsTANNeu.DlgEnterTAN);
                            Dlg.Send(NewPin);
                            // Warning counts as success for both the message and the return value,
                            // so a bank warning still reports the PIN as changed.
                            if (Dlg.Status >= MibelixHbciStatus.Warning)
                            {
                                MessageBox.Show("Die PIN / das Passwort wurde erfolgreich geändert.", "PIN ändern",MessageBoxButton.OK,MessageBoxImage.Asterisk);
                            }
                            else if (Dlg.Status == MibelixHbciStatus.Error)
                            {
                                Dlg.Error.Show("Fehler beim Ändern der PIN:");
                            }
                            if (Dlg.Status >= MibelixHbciStatus.Warning)
                            {
                                return true;
                            }

                            // On failure, an invalid customer system id (element KundenID3076) is
                            // singled out in the log; the method still returns false.
                            if (Dlg.Error.ErrorElement == HbElementTyp.KundenID3076)
                            {
                                Log.Add("Kundensystem-ID ungültig");
                            }
                        }
                        else
                        {
                            MessageBox.Show("Die beiden eingegebenen PINs waren nicht identisch.", "PIN-Änderung");
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Sends HKSSP to lock the keys. As in SendSync, only Completed shows a success message and
        /// only Error shows the error window.
        /// </summary>
        private static void SendSchluesselSperren(clsBank Bank)
        {
            Mibelix.Syleno.Hbci.MibelixDialogSchluesselSperren Dlg;
            Log.Titel = "Schlüssel sperren";

            Log.Aktion("Schlüssel sperren");
            Log.Add("DoHbciAdmin: HKSSP");

            Mibelix.Syleno.Hbci.MibelixZugang Zugang = new Mibelix.Syleno.Hbci.MibelixZugang();
            Log.Add("Sperren: SetZugang");
            if (clsDbNeu.HbSetZugangByID(Zugang, Bank, true))
            {
                Dlg = new MibelixDialogSchluesselSperren(Zugang);

                Dlg.ShowInfo += new MibelixDialogBase.ShowInfoEventHandler(Dlg_ShowInfo);
                Dlg.SocketFehler += new MibelixDialogBase.SocketFehlerEventHandler(Dlg_SocketFehler);
                Dlg.Finished += new MibelixDialogBase.FinishedEventHandler(Dlg_Finished);
                Log.Add("Sperren: Send");
                Dlg.Send();
                Log.Add("Sperren: Dlg.Status = " + Dlg.Status.ToString());
                if (Dlg.Status == MibelixHbciStatus.Completed)
                {
                    MessageBox.Show("Die Schlüssel wurden erfolgreich gesperrt.", "Schlüssel sperren",MessageBoxButton.OK,MessageBoxImage.Asterisk);
                }
                else if (Dlg.Status == MibelixHbciStatus.Error)
                {
                    Dlg.Error.Show("Fehler beim Sperren der Schlüssel:");
                }
            }
        }

        /// <summary>
        /// Shared end handler of every dialog started here. It appends the dialog's HBCI log, sets
        /// Result from its status and closes the connection window. The cast throws if the sender
        /// is not a MibelixDialogBase; a null sender skips straight to closing the window.
        /// </summary>
        private static void Dlg_Finished(object dialog)
        {
            Mibelix.Syleno.Hbci.MibelixDialogBase Dlg = (Mibelix.Syleno.Hbci.MibelixDialogBase)dialog;

            if (Dlg != null)
            {
                Log.HbciLogAdd(Dlg.GetLog());
                if (Dlg.Status >= MibelixHbciStatus.Warning)
                {
                    Result = true;
                }
                else
                {
                    Result = false;
                }
            }
            if (Global.frmConn != null)
            {
                Global.frmConn.DoClose();
            }
        }

        /// <summary>
        /// The source argument is ignored; only the description reaches the status line.
        /// </summary>
        private static void Dlg_SocketFehler(string source, string description)
        {
            Log.Status("SocketFehler: " + description);
        }

        private static void Dlg_ShowInfo(string sInfo)
        {
            Log.Out(sInfo);
        }

        /// <summary>
        /// Applies only to TAN procedures numbered 900 or higher, read with StringToInt. It acts
        /// when the bank requires a medium name and either more than one medium is active or error
        /// 9955 was reported. After the user agrees, it fetches the media, shows the selection
        /// window and stores the chosen name.
        /// </summary>
        internal static void CheckTANMediumBez(clsBank Bank, bool bFehler9955)
        {
            if (MibelixProcs.StringToInt(Bank.TANVerf) >= 900)
            {
                Mibelix.Syleno.Hbci.MibelixBPD Bpd = new Mibelix.Syleno.Hbci.MibelixBPD();
                // The fourth Load argument is true here, unlike in CheckGVAllowed and SendHKTSY.
                Bpd.Load(Global.Hb.User.BLZOnline, Global.Hb.User.HbciVersion, MibelixOption.GetSetting(MibelixOption.mibelixSettings.AS_BPDPfad), true, false);
                Mibelix.Syleno.Hbci.MibelixTANVerfahren TanVerf = Bpd.TANVerfByNumber(Bank.TANVerf);
                if (TanVerf != null)
                {
                    Log.Add("CheckTANMediumBez: AnzMedien = " + TanVerf.AnzAktTANMedien.ToString() + " Erforderlich = " + TanVerf.BezTANMediumErf.ToString());
                    if (TanVerf.AnzAktTANMedien > 1 | bFehler9955)
                    {
                        if (TanVerf.BezTANMediumErf)
                        {
                            string sMedium;
                            // Only the wording changes: smsTAN procedures talk about a phone name,
                            // all others about a TAN medium name.
                            if (TanVerf.TechID == "smsTAN")
                                sMedium = "Telefonbezeichnung";
                            else
                                sMedium = "TAN-Medium-Bezeichnung";

                            // Either question ends the method on No before anything is sent.
                            if (bFehler9955)
                            {
                                Log.Add("CheckTANMediumBez: Fehler 9955");
                                if (MessageBox.Show("Ihre " + sMedium + " ist nicht mehr gültig.\nMöchten Sie die Liste der gültigen Bezeichnungen jetzt abrufen, um ggf. eine neue zu verwenden?",
                                    "Fehler 9955",
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Question) == MessageBoxResult.No)
                                {
                                    Log.Add("CheckTANMediumBez: nicht abrufen");
                                    return;
                                }
                            }
                            else
                            {
                                Log.Add("CheckTANMediumBez: " + sMedium + " fehlt");
                                if (MessageBox.Show("Für TAN-pflichtige Aufträge benötigen Sie bei " + Bank.BankName + " eine " + sMedium + Environment.NewLine + "Möchten Sie diese jetzt online abrufen?",
                                    sMedium + " fehlt",
                                    MessageBoxButton.YesNo,
                                    MessageBoxImage.Question) == MessageBoxResult.No)
                                {
                                    Log.Add("CheckTANMediumBez: nicht abrufen");
                                    return;
                                }
                            }

                            Log.Aktion("TAN-Medien abrufen");
                            MibelixHbParser9.clsAuftragsDaten Daten = new MibelixHbParser9.clsAuftragsDaten();
                            Daten.Name[1] = "TAN-Medien abrufen";
                            if (Global.Hb.SendAdmin(TorroTo.HbSendeModus.TANMedienanforderung, ref Daten))
                            {
                                Result = true;
                                bTABName = true;
                                // Die Medien aus dem Dialog, den der Kern dafür geführt hat (das Fenster braucht ihn).
                                frmTANMedien frm = new frmTANMedien(Global.Hb.Dialog);
                                frm.ShowDialog();
                                // sTABName is read after the window closes; an empty value means
                                // nothing is stored.
                                if (sTABName != "")
                                {
                                    RecordSet Rst = new RecordSet();
                                    // The name is written in three places: the Bank object, the
                                    // kernel user and the database field TANMediumBez. All three
                                    // are written only if the bank record is found.
                                    if (clsDb.SucheBankByID(Bank.BankID, Rst))
                                    {
                                        Bank.TANMedBez = sTABName;
                                        Global.Hb.User.TANMediumBez = sTABName;
                                        Rst.SetValue("TANMediumBez", sTABName);
                                        Rst.Update();
                                        Rst.Close();

                                    }
                                }
                                // Init takes its flag by ref, so a local variable is needed.
                                // Passing true makes the kernel start again with a bank dialog
                                // after the media change.
                                bool bDialog = true;
                                Global.Hb.Init(ref bDialog);
                            }
                            else
                            {
                                Global.Hb.Fehler.Show();

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as CheckTANMediumBez, except for two points. When no medium name is present,
        /// the user is only informed and the fetch always proceeds. Only the error-9955 case asks
        /// and can be declined.
        /// </summary>
        internal static void CheckTANMediumBezNeu(clsBank Bank, bool bFehler9955)
        {
            if (MibelixProcs.StringToInt(Bank.TANVerf) >= 900)
            {
                Mibelix.Syleno.Hbci.MibelixBPD Bpd = new Mibelix.Syleno.Hbci.MibelixBPD();
                Bpd.Load(Global.Hb.User.BLZOnline, Global.Hb.User.HbciVersion, MibelixOption.GetSetting(MibelixOption.mibelixSettings.AS_BPDPfad), true, false);
                Mibelix.Syleno.Hbci.MibelixTANVerfahren TanVerf = Bpd.TANVerfByNumber(Bank.TANVerf);
                if (TanVerf != null)
                {
                    if (TanVerf.AnzAktTANMedien > 1 | bFehler9955)
                    {
                        if (TanVerf.BezTANMediumErf)
                        {
                            string sMedium;
                            if (TanVerf.TechID == "smsTAN")
                                sMedium = "Telefonbezeichnung";
                            else
                                sMedium = "TAN-Medium-Bezeichnung";
                            if (bFehler9955)
                            {
                                if (MessageBox.Show("Ihre " + sMedium + " ist nicht mehr gültig.\nMöchten Sie die Liste der gültigen Bezeichnungen jetzt abrufen, um ggf. eine neue zu verwenden?", "Fehler 9955", MessageBoxButton.YesNo) == MessageBoxResult.No)
                                {
                                    return;
                                }
                            }
                            else
                            {
                                MibelixOption.MsgBox("Für TAN-pflichtige Aufträge benötigen Sie bei " + Bank.BankName + " eine " + sMedium + Environment.NewLine + "Diese wird nun online abgerufen.", sMedium + " fehlt");
                            }
                            Log.Aktion("TAN-Medien abrufen");
                            MibelixHbParser9.clsAuftragsDaten Daten = new MibelixHbParser9.clsAuftragsDaten();
                            Daten.Name[1] = "TAN-Medien abrufen";
                            if (Global.Hb.SendAdmin(TorroTo.HbSendeModus.TANMedienanforderung, ref Daten))
                            {
                                Result = true;
                                bTABName = true;
                                // Die Medien aus dem Dialog, den der Kern dafür geführt hat (das Fenster braucht ihn).
                                frmTANMedien frm = new frmTANMedien(Global.Hb.Dialog);
                                frm.ShowDialog();
                                if (sTABName != "")
                                {
                                    RecordSet Rst = new RecordSet();
                                    if (clsDb.SucheBankByID(Bank.BankID, Rst))
                                    {
                                        Bank.TANMedBez = sTABName;
                                        Global.Hb.User.TANMediumBez = sTABName;
                                        Rst.SetValue("TANMediumBez", sTABName);
                                        Rst.Update();
                                        Rst.Close();

                                    }
                                }
                                bool bDialog = true;
                                Global.Hb.Init(ref bDialog);
                            }
                            else
                            {
                                Global.Hb.Fehler.Show();

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes the bank parameters in a params dialog that may ask for a TAN, including
        /// decoupled approval. It then lets clsParamsNeu apply the new parameters before reporting
        /// the result.
        /// </summary>
        private static bool SendParamsAktualisieren(clsBank Bank)
        {
            Log.Titel = "Parameter aktualisieren";
            Log.Aktion("Parameter aktualisieren");
            Log.Add("SendParamsAktualisieren");
            Mibelix.Syleno.Hbci.MibelixZugang Zugang = new Mibelix.Syleno.Hbci.MibelixZugang();
            if (clsDbNeu.HbSetZugangByID(Zugang, Bank, true))
            {
                Mibelix.Syleno.Hbci.MibelixDialogParams Dlg = new MibelixDialogParams(Zugang);
                Dlg.ShowInfo += new MibelixDialogBase.ShowInfoEventHandler(Dlg_ShowInfo);
                Dlg.SocketFehler += new MibelixDialogBase.SocketFehlerEventHandler(Dlg_SocketFehler);
                Dlg.Finished += new MibelixDialogBase.FinishedEventHandler(Dlg_Finished);
                Dlg.EnterTAN += new MibelixDialogBase.EnterTANEventHandler(clsTANNeu.DlgEnterTAN);
                Dlg.DecoupledStatus += new MibelixDialogBase.DecoupledStatusEventHandler(clsTANNeu.DecoupledStatusCallback);
                // The dialog's status poll is attached to clsTANNeu's static event only for the
                // duration of Send. Removing it with a new delegate works because delegates
                // compare equal when they share target and method.
                clsTANNeu.DecoupledCheckStatusEvent += new clsTANNeu.DecoupledCheckStatusOnlineDelegate(Dlg.DecoupledSendStatusAbfrage);
                Dlg.Send();
                clsTANNeu.DecoupledCheckStatusEvent -= new clsTANNeu.DecoupledCheckStatusOnlineDelegate(Dlg.DecoupledSendStatusAbfrage);
                // The parameter update check runs whatever the dialog status, and before any
                // message is shown.
                clsParamsNeu.CheckParamUpdate(Dlg, Bank, false);

                if (Dlg.Status >= MibelixHbciStatus.Warning)
                {
                    MessageBox.Show("Der Online-Zugang wurde erfolgreich aktualisiert.", "Parameter aktualisieren", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                else if (Dlg.Status == MibelixHbciStatus.Error)
                {
                    Dlg.Error.Show("Fehler bei Parameter aktualisieren::");
                }
                if (Dlg.Status >= MibelixHbciStatus.Warning)
                {
                    return true;
                }

                if (Dlg.Error.ErrorElement == HbElementTyp.KundenID3076)
                {
                    Log.Add("Kundensystem-ID ungültig");
                }
            }
            return false;
        }

        /// <summary>
        /// Fetches the bank keys without any message box: only status and error count are logged.
        /// Any status at or above Warning returns true.
        /// </summary>
        private static bool SendGetBankKeys(clsBank Bank)
        {
            Log.Titel = "Bankschlüssel abrufen";
            Log.Aktion("Bankschlüssel abrufen");

            Log.Add("SendGetBankKeys: Start");
            Mibelix.Syleno.Hbci.MibelixZugang Zugang = new Mibelix.Syleno.Hbci.MibelixZugang();
            if (clsDbNeu.HbSetZugangByID(Zugang, Bank, true))
            {
                Mibelix.Syleno.Hbci.MibelixDialogBankKeys Dlg = new MibelixDialogBankKeys(Zugang);

                Dlg.ShowInfo += new MibelixDialogBase.ShowInfoEventHandler(Dlg_ShowInfo);
                Dlg.SocketFehler += new MibelixDialogBase.SocketFehlerEventHandler(Dlg_SocketFehler);
                Dlg.Finished += new MibelixDialogBase.FinishedEventHandler(Dlg_Finished);
                Dlg.Send();
                Log.Add("SendGetBankKeys: Status = " + Dlg.Status.ToString());
                Log.Add("SendGetBankKeys: Error.Count = " + Dlg.Error.Count.ToString());
                if (Dlg.Status >= MibelixHbciStatus.Warning)
                {
                    return true;
                }
            }
            return false;
        }

    }
}
