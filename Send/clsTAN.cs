/*
 * Collects TANs for the request being sent. Each GetTAN entry point splits a challenge string in
 * its own format and picks the request number. It then calls ShowTANWindow, which fills a modal
 * frmTAN with the bank's matching TAN procedure and a copy of the order data. The entered TAN
 * comes back through the out parameter and is stored on the request; ShowTANWindow also puts it on
 * the order data. ConvertOpticToChipTANUSB lets the optical path hand off to the chip-card reader
 * path, and the decoupled callbacks reach the window made by the last ShowTANWindow call through a
 * static field.
 */
using Mibelix.Syleno.Option;
using System;
using System.Windows;
using MibelixHbParser9;
using TorroTo;
using Mibelix.Syleno.Parser;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Hbci;

namespace Mibelix.Syleno.Send
{
    /// <summary>
    /// Every member is static and shares the frm field, so only one TAN window is tracked at a
    /// time.
    /// </summary>
    static class clsTAN
    {

        /// <summary>
        /// Set by each ShowTANWindow call and never cleared; DecoupledStatusCallback dereferences
        /// it, so that callback relies on a window having been created first.
        /// </summary>
        static frmTAN frm;

        public static bool ShowTANWindow(int ReqNr, frmTAN.eModus TanModus, out string TAN, string Text = "", string ChallengeHHD = "", string CardNr = "")
        {
            // Assigned before the try, so the out value is never null on any return path; the
            // callers' TAN != "" checks depend on this.
            TAN = "";
            try
            {
                int BankId = Global.BankId;
                clsRequestDaten Request = Global.Hb.Request[ReqNr];
                MibelixHbSegment9.clsBPD BankParam = Global.Hb.Parameter.BPD();
                MibelixHbSegment9.clsTANVerfahren oTan = null;
                MibelixHbParser9.clsAuftragsDaten AuftrDaten = Request.get_AuftragDaten();

                Log.Add("ShowTANWindow: Start");
                Log.Add("ShowTANWindow: TANModus = " + TanModus.ToString());
                Log.Add("ShowTANWindow: ChallengeHHD=" + ChallengeHHD);
                Log.Add("ShowTANWindow: Text=" + Text);
                Log.Add("ShowTANWindow: CardNr=" + CardNr);

                Log.Add("ShowTANWindow: new frmTAN(false)");
                frm = new frmTAN(false);
                frm.BankID = BankId;
                frm.Challenge = "";

                frm.Challenge = Text;

                frm.CardNr = CardNr;

                Log.Add("ShowTANWindow: find TANVerfahren");

                // BPD TAN procedures are indexed from 1 to TANVerfahrenCount inclusive, and the
                // first whose Verfahren equals the user's chosen procedure wins. With no match
                // oTan stays null and the form keeps its own ChaText and TANMaxLen.
                for (int i = 1; i <= BankParam.TANVerfahrenCount(); i += 1)
                {
                    if (BankParam.TANVerfahren(i).Verfahren == Global.Hb.User.TANVerfahren)
                    {
                        oTan = BankParam.TANVerfahren(i);
                        break;
                    }
                }

                if (oTan != null)
                {
                    frm.ChaText = oTan.Text;
                    frm.TANMaxLen = oTan.TANMaxLen;
                }

                frm.ChaHHD = ChallengeHHD;
                frm.Modus = TanModus;

                Log.Add("ShowTANWindow: GetAuftragsDaten");

                frm.AuftrDaten = GetAuftragsDaten(AuftrDaten);

                Log.Add("ShowTANWindow: .Show");

                frm.ShowDialog();

                // The TAN itself is never logged, only *** when one was entered.
                Log.Add("ShowTANWindow: Result = " + frm.Result.ToString() + " / TAN = " + (string.IsNullOrEmpty(frm.TAN) ? "" : "***"));
                // Decoupled mode has no TAN to enter, so the dialog result is returned directly
                // and neither the out TAN nor the order data is touched.
                if (TanModus == frmTAN.eModus.Decoupled)
                {
                    Log.Add(" ShowTANWindow: Decoupled");
                    return frm.Result;
                }
                // Success needs both a positive dialog result and a non-empty TAN; a cancelled
                // dialog and a confirmed empty field both end at return false.
                if ((frm.Result && frm.TAN != ""))
                {
                    Log.Add("ShowTANWindow: SetTAN");
                    // The TAN is written onto the order data as well as returned, so callers that
                    // also store it on Request hold it in two places.
                    AuftrDaten.TAN = frm.TAN;
                    TAN = frm.TAN;

                    // Only orders with the identifier HKTSY ask for an extra ATC. An empty answer
                    // leaves TextSchlStr as it was, and the result is true either way.
                    if (AuftrDaten.Kennung == "HKTSY")
                    {
                        string sATC = MibelixOption.InputBox("Bitte geben Sie den ATC ein. Wie Sie diesen auslesen entnehmen Sie bitte der Bedienungsanleitung Ihres TAN-Generators",
                                HbciSegmente.GetSegmentText(AuftrDaten.Kennung));
                        if (sATC != "")
                        {                           
                            Log.Add("  ShowTANWindow ATC = " + sATC);
                            AuftrDaten.TextSchlStr = sATC;
                        }                    
                    }

                    Log.Add("ShowTANWindow Return true");
                    return true;
                }
                Log.Add("ShowTANWindow Return false");
                return false;
            }
            catch (Exception ex)
            {
                // Any exception from the lookups above or from the dialog is logged, shown to the
                // user and reported as false.
                Log.Add("ShowTANWindow old: " + ex.ToString());
                MessageBox.Show(ex.ToString(), "TAN-Fenster anzeigen (VB)");
                return false;
            }
        }


        public static void GetTAN2Schritt(string Challenge)
        {
            int ReqNr;
            string sTAN;
            // When the user's TANProzess is 1 the TAN belongs to the request after the last one
            // sent, otherwise to that last-sent request; e.g. RequestSendNr() 4 gives ReqNr 5 or
            // 4. The same choice is repeated in each entry point except the decoupled one.
            if (Global.Hb.User.TANProzess == 1)
                ReqNr = Global.Hb.RequestSendNr() + 1;
            else
                ReqNr = Global.Hb.RequestSendNr();

            ShowTANWindow(ReqNr, frmTAN.eModus.Zweischritt, out sTAN,Challenge, "", "");
            // Stores whatever came back, which is an empty string when the dialog was cancelled.
            Global.Hb.Request[ReqNr].TAN = sTAN;
        }

        public static void GetTANOptic(string Challenge)
        {
            Log.Add(" GetTANOptic: BankFlags = " + Global.BankFlags.ToString());
            // When the bank is flagged NoOptik, the challenge first goes to the chip-card reader
            // path; the optical window opens only if that returns no TAN.
            if ((Global.BankFlags & (int)BankFlagsEnum.NoOptik) == (int)BankFlagsEnum.NoOptik)
            {
                if (ConvertOpticToChipTANUSB(Challenge)) 
                {
                    Log.Add(" erfolgreich -> return");
                    return;
                }
                Log.Add(" nicht erfolgreich -> Optische Anzeige");
            }

            int ReqNr;
            string TAN;
            string sCardNr = "";
            // The challenge is NUL-separated: part 0 is the text, part 1 the HHD data and an
            // optional part 2 the card number. E.g. "T\0H\0C" shows text T, HHD H and card C,
            // while a challenge without any NUL yields one part and no window.
            string[] sArr = Challenge.Split('\0');
            Log.Add(" sArr.Length = " + sArr.Length.ToString());
            if (sArr.Length > 1)
            {
                if (Global.Hb.User.TANProzess == 1)
                    ReqNr = Global.Hb.RequestSendNr() + 1;
                else
                    ReqNr = Global.Hb.RequestSendNr();
                if (sArr.Length > 2)
                {
                    sCardNr = sArr[2];
                    Log.Add("CardNr = " + sCardNr);
                }
                ShowTANWindow(ReqNr, frmTAN.eModus.Optic, out TAN, sArr[0], sArr[1], sCardNr);
                Global.Hb.Request[ReqNr].TAN = TAN;
            }
            else
            {
                Log.Add("GetTANOptic: sArr < 2");
            }
        }

        public static void GetTANPhoto(string Challenge)
        {
            Log.Add(" GetTANPhoto: Start, Len Challenge = " + Challenge.Length.ToString());
            int ReqNr;
            string ChaHHD, Text;
            // Only the first NUL splits text from HHD data, so any further NULs stay inside
            // ChaHHD. A position of 0 (empty text) or -1 (no NUL) ends the method with no window
            // and no TAN stored.
            int pos = Challenge.IndexOf('\0');
            if (pos > 0)
            {
                Text = Challenge.Substring(0, pos);
                ChaHHD = Challenge.Substring(pos+1);
            }
            else
            {
                Log.Add(" x = " + pos.ToString());
                return;
            }

            Log.Add(" ChText: " + Text);
            Log.Add(" ChHHD: >" + ChaHHD + "<");

            if (Global.Hb.User.TANProzess == 1)
                ReqNr = Global.Hb.RequestSendNr() + 1;
            else
                ReqNr = Global.Hb.RequestSendNr();

            string TAN;
            // An empty HHD part, as in "abc\0", shows the whole challenge as text. Only the branch
            // with HHD data writes the TAN to the request.
            if (string.IsNullOrEmpty(ChaHHD))
            {
                Log.Add(" kein Challenge HHD");
                ShowTANWindow(ReqNr, frmTAN.eModus.Photo, out TAN, Challenge, "", "");
            }
            else
            {
                ShowTANWindow(ReqNr, frmTAN.eModus.Photo, out TAN, Text, ChaHHD, "");
                Global.Hb.Request[ReqNr].TAN = TAN;
            }

        }

        public static void GetTANQR(string Challenge)
        {
            Log.Add(" GetTANQR: Start, Len Challenge = " + Challenge.Length.ToString());

            int ReqNr;
            string ChaHHD, sText;
            int pos = Challenge.IndexOf('\0');
            Log.Add(" Challenge: " + Challenge);
            Log.Add(" x = " + pos.ToString());
            sText = Challenge.Substring(0, pos);
            ChaHHD = Challenge.Substring(pos + 1);

            Log.Add(" Len ChHHD = " + ChaHHD.Length.ToString());
            // Only the first 20 characters of the QR data are logged; its full length is logged on
            // the line above.
            Log.Add(" ChHHD = " + MibelixProcs.Left(ChaHHD, 20));

            if (Global.Hb.User.TANProzess == 1)
                ReqNr = Global.Hb.RequestSendNr() + 1;
            else
                ReqNr = Global.Hb.RequestSendNr();

            string TAN;
            // As in GetTANPhoto, an empty data part shows the full challenge as text and stores no
            // TAN on the request.
            if (string.IsNullOrEmpty(ChaHHD))
            {
                Log.Add(" kein Challenge HHD");
                ShowTANWindow(ReqNr, frmTAN.eModus.QR, out TAN, Challenge, "", "");
            }
            else
            {
                ShowTANWindow(ReqNr, frmTAN.eModus.QR, out TAN, sText, ChaHHD, "");
                Log.Add(" Len TAN = " + TAN.Length.ToString());
                Global.Hb.Request[ReqNr].TAN = TAN;
            }
        }

        public static bool GetTANChipUSB(string Challenge)
        {

            string TAN;
            int ReqNr;
            string[] sArr;
            string TextSchlStr = "";
            string CardNr = "";
            string TurnCount = "";

            Log.Add(" GetTANChipUSB: Start, Len Challenge = " + Challenge.Length.ToString());
            Log.Add(" Challenge: " + Challenge);
            // Tab-separated parts are read in the order HHD data, card number, turn count. E.g.
            // "D\t123\t7" gives TextSchlStr D, CardNr 123 and TurnCount 7, while a string with no
            // tab is used whole as HHD data with an empty card number and count.
            sArr = Challenge.Split('\t');
            if (sArr.Length > 2) 
            {
                TurnCount = sArr[2];
                Log.Add("Text = " + TurnCount);
                CardNr = sArr[1];
                Log.Add("CardNr = " + CardNr);
                TextSchlStr = sArr[0];
                Log.Add("ChaHHD = " + TextSchlStr);
            }
            else if (sArr.Length > 1) {
                CardNr = sArr[1];
                Log.Add("CardNr = " + CardNr);
                TextSchlStr = sArr[0];
                Log.Add("ChaHHD = " + TextSchlStr);
            }
            else
            {
                TextSchlStr = Challenge;
            }

            if (Global.Hb.User.TANProzess == 1)
                ReqNr = Global.Hb.RequestSendNr() + 1;
            else
                ReqNr = Global.Hb.RequestSendNr();

            Log.Add("GetTANChipUSB: ReqNr = " + ReqNr.ToString());
            if (MibelixOption.Flag.ShowInsertMedium)
            {
                Log.Add("GetTANChipUSB: InsertMedium: Show");
                System.Windows.MessageBox.Show("Bitte stecken Sie Ihre Chipkarte für " + Global.Hb.User.BankName + " ins Lesegerät.", "Chipkarte", MessageBoxButton.OK);
            }

            // TurnCount goes in as the window text and TextSchlStr as its HHD challenge.
            ShowTANWindow(ReqNr, frmTAN.eModus.ChipUsb, out TAN, TurnCount, TextSchlStr, CardNr);
            Log.Add("GetTANChipUSB: TAN zurückgegeben = " + (string.IsNullOrEmpty(TAN) ? "" : "***"));
            Global.Hb.Request[ReqNr].TAN = TAN;

            // True only if a TAN was entered; ConvertOpticToChipTANUSB passes this on, and
            // GetTANOptic uses it to decide whether to fall back to the optical window.
            return TAN != "";
        }


        public static bool GetTANChipUSB_old(string Challenge)
        {
            string sTANMitCardNr;
            string TAN = "";
            int ReqNr;
            Log.Add("GetTANChipUSB: Challenge = " + MibelixProcs.Left(Challenge, 60));
            if (Global.Hb.User.TANProzess == 1)
                ReqNr = Global.Hb.RequestSendNr()+1;
            else
                ReqNr = Global.Hb.RequestSendNr();

            int CardNr;
            // The card number joined to the challenge is -1 for aufAbhol requests and otherwise
            // the request id; an id of 0 in admin mode is also turned into -1.
            if (Global.Hb.Request[ReqNr].Auftrag == eAuftragTyp.aufAbhol)
                CardNr = -1;
            else
                CardNr = Global.Hb.Request[ReqNr].RequestId;

            Log.Add("GetTANChipUSB: ReqID = " + Convert.ToString(CardNr));
            if ((CardNr == 0) && MibelixHbciAdmin.IsAdmin)
            {
                CardNr = -1;
                Log.Add("GetTANChipUSB: Admin-Auftrag: ReqID = " + CardNr.ToString());
            }

            sTANMitCardNr = Challenge + "\t" + CardNr.ToString();

            Log.Add("GetTANChipUSB: TAN zurückgegeben = " + TAN);
            Global.Hb.Request[ReqNr].TAN = TAN;
            Global.Hb.Request[ReqNr].get_AuftragDaten().TAN = TAN;
            return TAN != "";
        }

        public static bool ConvertOpticToChipTANUSB(string Challenge)
        {
            Log.Add(" ConvertOpticToChipTANUSB: Start");
            // Uses the same NUL layout as GetTANOptic, but only part 1, the HHD data, is passed
            // on.
            string[] sArr = Challenge.Split('\0');
            string sChallenge;
            Log.Add(" sArr.Length = " + sArr.Length.ToString());
            if (sArr.Length > 1) 
            {
                string sTurnCount = sArr[0];
                string sChHHD = sArr[1];
                Log.Add(" sChHHD = " + sChHHD);
                // For data starting with CHLGUC, the text from index 8 up to the first CHLGTEXT is
                // kept; e.g. CHLGTEXT at index 30 keeps Substring(8, 22). If CHLGTEXT is missing
                // or starts at index 8 or earlier, the whole data is used.
                if (MibelixProcs.Left(sChHHD,6) == "CHLGUC")
                {
                    int pos = sChHHD.IndexOf("CHLGTEXT");
                    if (pos > 8)
                    {
                        sChallenge = sChHHD.Substring(8, pos-8);
                    }
                    else
                    {
                        sChallenge = sChHHD;
                    }
                }
                else
                {
                    sChallenge = sChHHD;
                }
                // The passed string contains no tab, so GetTANChipUSB treats all of it as HHD data
                // with no card number or turn count.
                return GetTANChipUSB(sChallenge);
            }
            else
            {
                Log.Add("Length < 2");
                return false;
            }
        }

        public static void GetTAN_Decoupled(string Challenge, ref int retVal)
        {
            Log.Add(" GetTAN Decoupled: Start, Len Challenge = " + Challenge.Length.ToString());
            Log.Add(" Challenge: " + Challenge);

            // Unlike the other entry points, this one uses RequestSendNr() as is, regardless of
            // TANProzess.
            int ReqNr = Global.Hb.RequestSendNr();
            string sTAN;
            bool result = ShowTANWindow(ReqNr, frmTAN.eModus.Decoupled, out sTAN, Challenge, "", "");
            Log.Add(" GetTAN Decoupled: result = " + result.ToString());
            // retVal becomes 0 when the window reports success and 1 otherwise.
            if (result) {
                retVal = 0;
            }
            else {
                retVal = 1;
            }
        }

        public static void DecoupledStatusCallback(string Challenge, ref int retVal)
        {
            Log.Add(" DecoupledStatusCallback: Val=" + retVal.ToString());
            // retVal 0 calls DecoupledStatus on the window, and any other value calls
            // DecoupledFinished.
            if (retVal == 0)
            {
                frm.DecoupledStatus();
            }
            else
            {
                frm.DecoupledFinished();
            }
            Log.Add(" DecoupledStatusCallback: End");
        }

        public static bool DecoupledCheckStatusOnline()
        {
            Log.Add(" Decoupled Check Status: Start");
            // Opt and OrderRef are passed by ref, but whatever DecoupledCheckStatus writes to them
            // is discarded. Only the bool is returned, and it is false when no Hb instance exists.
            int Opt = 0;
            string OrderRef = "";
            if (Global.Hb != null)
            {
                return Global.Hb.DecoupledCheckStatus(ref Opt, ref OrderRef);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Copies the fields the TAN window displays into a new MibelixAuftrag. If any access
        /// throws, the error is logged and the partly filled object is still returned, so the
        /// dialog opens anyway.
        /// </summary>
        static MibelixAuftrag GetAuftragsDaten(clsAuftragsDaten AuftrDaten)
        {
            MibelixAuftrag myAuftr = new MibelixAuftrag();
            try
            {
                myAuftr.Konto.Name = AuftrDaten.Konto.KontoName;
                myAuftr.Konto.Nummer = AuftrDaten.Konto.Nummer;
                myAuftr.Konto.BLZ = AuftrDaten.Konto.BLZ;
                myAuftr.Kennung = AuftrDaten.Kennung;
                // get_Item takes its index by ref, so idx is reset to 1 before each call to read
                // entry 1 of each list.
                int idx = 1;
                myAuftr.Name = AuftrDaten.Name.get_Item(ref idx);
                idx = 1;
                myAuftr.Verwendungszweck = AuftrDaten.Vwz.get_Item(ref idx);
                idx = 1;
                myAuftr.Empfaenger = AuftrDaten.GegenName.get_Item(ref idx);
                myAuftr.GegenKonto.Nummer = AuftrDaten.GegenKonto.Nummer;
                myAuftr.GegenKonto.BLZ = AuftrDaten.GegenKonto.BLZ;
                myAuftr.GegenKonto.IBAN = AuftrDaten.GegenKonto.IBAN;
                myAuftr.GegenKonto.BIC = AuftrDaten.GegenKonto.BIC;
                myAuftr.Betrag.Waehrung = AuftrDaten.Betrag.get_Währung();
                myAuftr.Betrag.Wert = AuftrDaten.Betrag.get_Wert();
                myAuftr.Turnus = AuftrDaten.Turnus;
            }
            catch (Exception e)
            {
                Log.Add("clsTAN.GetAuftragsDaten: " + e.ToString());
            }
            return myAuftr;
        }
    }
}
