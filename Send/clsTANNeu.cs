/*
 * Asks the user for a TAN and returns it as a string, where an empty string means no TAN.
 * DlgEnterTAN picks a helper by TAN type. Each helper it reaches ends in ShowTANWindow or
 * ShowTANWindowGrafik. These build a window through Global.frmConn, fill it with the challenge
 * data, show it and read Result and TAN back. The window is kept in the static frm, and the
 * decoupled callbacks use it later, so one of the show methods must run before them. The bank ID
 * comes from Global.BankId, which the sending code sets beforehand.
 */
using System;
using System.Windows;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Parser;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Send
{
    internal static class clsTANNeu
    {
        /// <summary>
        /// Holds the most recent TAN window so the decoupled status callbacks can reach it. Those
        /// callbacks assume a window was opened before.
        /// </summary>
        private static frmTAN frm;
        /// <summary>
        /// Signature for a handler that checks online whether a decoupled approval is done.
        /// Handlers subscribe to the event below, and DecoupledCheckStatusOnline raises it.
        /// </summary>
        public delegate bool DecoupledCheckStatusOnlineDelegate();
        public static event DecoupledCheckStatusOnlineDelegate DecoupledCheckStatusEvent;

        /// <summary>
        /// Sends each TAN method to its dialog. Unknown types return an empty string, which callers
        /// treat as no TAN.
        /// </summary>
        public static string DlgEnterTAN(MibelixAuftrag daten, MibelixTANVerfahren tanVerf, MibelixDialogBase.MibelixTANTyp typ,
            string challenge, string challengeHHD, string cardNr, byte[] grafik)
        {
            // The types need different inputs. Decoupled uses only the challenge text. Optic and
            // Usb also take the card number. Photo and QR take the image. Zweischritt takes text
            // and HHD challenge only.
            switch (typ)
            {
                case MibelixDialogBase.MibelixTANTyp.Decoupled:
                    return GetTAN_Decoupled(daten, tanVerf, challenge);
                case MibelixDialogBase.MibelixTANTyp.Optic:
                    return GetTANOptic(daten, tanVerf, challenge, challengeHHD, cardNr);
                case MibelixDialogBase.MibelixTANTyp.Photo:
                    return GetTANPhoto(daten, tanVerf, challenge, challengeHHD, grafik);
                case MibelixDialogBase.MibelixTANTyp.QR:
                    return GetTANQR(daten, tanVerf, challenge, challengeHHD, grafik);
                case MibelixDialogBase.MibelixTANTyp.Usb:
                    return GetTANChipUSB(daten, tanVerf, challenge, challengeHHD, cardNr);
                case MibelixDialogBase.MibelixTANTyp.Zweischritt:
                    return GetTAN2Schritt(daten, tanVerf, challenge, challengeHHD);
                default:
                    return "";
            }
        }

        public static string ShowTANWindow(MibelixAuftrag Daten, MibelixTANVerfahren tanVerf, frmTAN.eModus TanModus, 
            string Text = "", string ChallengeHHD = "", string CardNr = "")
        {
            try
            {
                // The value is captured at call time. If the sending code has not yet set
                // Global.BankId for the current bank, the window gets whatever value it held
                // before.
                int BankID = Global.BankId;
                Log.Add(" ShowTANWindow: Start Neu");
                Log.Add(" ShowTANWindow: TANModus = " + TanModus.ToString());
                Log.Add(" ShowTANWindow: ChallengeHHD=" + ChallengeHHD);
                Log.Add(" ShowTANWindow: Text=" + Text);
                Log.Add(" ShowTANWindow: CardNr=" + CardNr);
                // Each call replaces frm, so the decoupled callbacks always talk to the most
                // recently created window. A null window makes the next assignment throw, and the
                // catch turns that into an empty string.
                frm = Global.frmConn.CreateTanWindow(true);
                frm.BankID = BankID;
                frm.Challenge = "";
                // Challenge is cleared first and then set, so the window sees the assignment even
                // when the text is unchanged.
                frm.Challenge = Text;
                frm.CardNr = CardNr;
                // Without a TAN method, ChaText and TANMaxLen keep the values the new window
                // starts with.
                if (tanVerf != null)
                {
                    frm.ChaText = tanVerf.Text;
                    frm.TANMaxLen = tanVerf.TANMaxLen;
                }
                frm.ChaHHD = ChallengeHHD;
                frm.Modus = TanModus;
                frm.AuftrDaten = Daten;
                Log.Add("  ShowTANWindow .Show");
                // Result and TAN are read from frm right after this call returns, so they reflect
                // the window's state at that point.
                Global.frmConn.ShowTanWindow(frm);
                // Only whether a TAN exists goes to the log, never the TAN itself.
                Log.Add("  Result = " + frm.Result.ToString() + " / TAN vorhanden = " + (!string.IsNullOrEmpty(frm.TAN)).ToString());
                // An empty string means the user cancelled or nothing was entered. Exceptions also
                // end in an empty string.
                if (frm.Result && frm.TAN != "")
                {
                    Log.Add(" ShowTANWindow: SetTAN");
                    // For HKTSY the ATC is also requested, but it is only logged and not returned.
                    if (Daten.Kennung == "HKTSY")
                    {
                        // The prompt's title is the readable text of the order's segment code.
                        string atc = MibelixOption.InputBox("Bitte geben Sie den ATC ein. Wie Sie diesen auslesen entnehmen Sie bitte der Bedienungsanleitung Ihres TAN-Generators", HbciSegmente.GetSegmentText(Daten.Kennung), false);
                        if (atc != "")
                        {
                            Log.Add("  ShowTANWindow ATC = " + atc);
                        }
                    }

                    Log.Add("  ShowTANWindow Return true");
                    return frm.TAN;
                }
                Log.Add("  ShowTANWindow Return false");
                return "";
            }
            catch (Exception e)
            {
                Log.Add("ShowTANWindow: " + e.ToString());
                return "";
            }
        }

        /// <summary>
        /// Same flow as ShowTANWindow, but it passes an image and no card number. It also checks
        /// for a null window explicitly instead of relying on the catch.
        /// </summary>
        public static string ShowTANWindowGrafik(MibelixAuftrag Daten, MibelixTANVerfahren tanVerf, frmTAN.eModus TanModus,
            string Text, string challengeHHD, byte[] Grafik)
        {
            try
            {
                int BankID = Global.BankId;
                Log.Add(" ShowTANWindowGrafik: Start Neu");
                Log.Add(" ShowTANWindow: TANModus = " + TanModus.ToString());
                Log.Add(" ShowTANWindow: Text=" + Text);
                // Grafik must be non-null here, otherwise the logging throws and the catch returns
                // an empty string.
                Log.Add(" ShowTANWindow: Grafik.Length=" + Grafik.Length.ToString());
                frm = Global.frmConn.CreateTanWindow(true);
                if(frm == null)
                {
                    Log.Add("TAN-Fenster = null");
                    return "";
                }
                frm.BankID = BankID;
                frm.Challenge = "";
                frm.Challenge = Text;
                frm.ChaHHD = challengeHHD;
                // The image is passed to the window as received.
                frm.Grafik = Grafik;
                if (tanVerf != null)
                {
                    frm.ChaText = tanVerf.Text;
                    frm.TANMaxLen = tanVerf.TANMaxLen;
                }
                frm.Modus = TanModus;
                frm.AuftrDaten = Daten;
                Log.Add("  ShowTANWindow .Show");
                Global.frmConn.ShowTanWindow(frm);
                Log.Add("  Result = " + frm.Result.ToString() + " / TAN vorhanden = " + (!string.IsNullOrEmpty(frm.TAN)).ToString());
                if (frm.Result && frm.TAN != "")
                {
                    Log.Add(" ShowTANWindow: SetTAN");
                    if (Daten.Kennung == "HKTSY")
                    {
                        string atc = MibelixOption.InputBox("Bitte geben Sie den ATC ein. Wie Sie diesen auslesen entnehmen Sie bitte der Bedienungsanleitung Ihres TAN-Generators", HbciSegmente.GetSegmentText(Daten.Kennung), false);
                        if (atc != "")
                        {
                            Log.Add("  ShowTANWindow ATC = " + atc);
                        }
                    }

                    Log.Add("  ShowTANWindow Return true");
                    return frm.TAN;
                }
                Log.Add("  ShowTANWindow Return false");
                return "";
            }
            catch(Exception e)
            {
                Log.Add("ShowTANWindowGrafik: " + e.ToString());
                return "";
            }
        }

        public static string GetTAN2Schritt(MibelixAuftrag daten, MibelixTANVerfahren tv, string text, string Challenge)
        {
            // The order text becomes the window's challenge text and Challenge becomes the HHD
            // challenge. No card number is passed.
            return ShowTANWindow(daten, tv, frmTAN.eModus.Zweischritt, text, Challenge);
        }

        public static string GetTANOptic(MibelixAuftrag daten, MibelixTANVerfahren tv, string text, string challenge, string cardNr)
        {
            // BankFlags is a bit set, so the test below masks out the NoOptik bit and ignores the
            // other flags.
            Log.Add(" GetTANOptic: BankFlags = " + Global.BankFlags.ToString());
            // With the NoOptik flag, an optical challenge is first sent to the chip card reader. A
            // result of three characters or fewer counts as failure and falls back to the optical
            // display.
            if ((Global.BankFlags & (int)BankFlagsEnum.NoOptik) == (int)BankFlagsEnum.NoOptik)
            {
                string sOut = ConvertOpticToChipTANUSB(daten, tv, text, challenge, cardNr);
                // For example, a six-character TAN is returned directly. An empty string from a
                // cancelled chip dialog leads on to the optical window, so the user can see two
                // windows in a row.
                if (sOut != null && sOut.Length > 3)
                {
                    Log.Add(" erfolgreich -> return");
                    return sOut;
                }
                Log.Add(" nicht erfolgreich -> Optische Anzeige");
            }
            // The card number is passed on, so the optical window can show it as well.
            return ShowTANWindow(daten, tv, frmTAN.eModus.Optic, text, challenge, cardNr);
        }

        public static string GetTANPhoto(MibelixAuftrag daten, MibelixTANVerfahren tv, string challenge, string challengeHHD, byte[] Grafik)
        {
            // Challenge.Length is read before any check, so a null challenge throws here. The same
            // holds in GetTANQR, GetTANChipUSB and GetTAN_Decoupled.
            Log.Add(" GetTANPhoto: Start, Len Challenge = " + challenge.Length.ToString());
            Log.Add(" ChText: " + challenge);
            // Without an image the challenge is shown as text only.
            if (Grafik == null || Grafik.Length == 0)
            {
                Log.Add(" kein Challenge HHD (keine Grafik)");
                // challengeHHD is still passed as the HHD challenge, even though no image exists.
                return ShowTANWindow(daten, tv, frmTAN.eModus.Photo, challenge, challengeHHD);
            }
            else
            {
                return ShowTANWindowGrafik(daten, tv, frmTAN.eModus.Photo, challenge, challengeHHD, Grafik);
            }
        }

        public static string GetTANQR(MibelixAuftrag daten, MibelixTANVerfahren tv, string Challenge, string challengeHHD, byte[] Grafik)
        {
            Log.Add(" GetTANQR: Start, Len Challenge = " + Challenge.Length.ToString());
            if (Grafik == null || Grafik.Length == 0)
            {
                Log.Add(" kein Challenge HHD");
                return ShowTANWindow(daten, tv, frmTAN.eModus.QR, Challenge, challengeHHD);
            }
            else
            {
                return ShowTANWindowGrafik(daten, tv, frmTAN.eModus.QR, Challenge, challengeHHD, Grafik);
            }
        }

        public static string GetTANChipUSB(MibelixAuftrag daten, MibelixTANVerfahren tv, string text, string Challenge, string cardNr)
        {
            Log.Add(" GetTANChipUSB: Start, Len Challenge = " + Challenge.Length.ToString());
            Log.Add(" Challenge: " + Challenge);
            // The reminder is optional, controlled by the ShowInsertMedium option, and it appears
            // before the TAN window opens.
            if (MibelixOption.Flag.ShowInsertMedium)
            {
                Log.Add("GetTANChipUSB: InsertMedium: Show");
                MessageBox.Show("Bitte stecken Sie Ihre Chipkarte für ins Lesegerät.", "Chipkarte", MessageBoxButton.OK);
            }
            string result = ShowTANWindow(daten, tv, frmTAN.eModus.ChipUsb, text, Challenge, cardNr);
            // Again only the presence of a TAN is logged, not its value.
            Log.Add("GetTANChipUSB: TAN zurückgegeben = " + (!string.IsNullOrEmpty(result)).ToString());
            return result;
        }

        [Obsolete("Nicht mehr Verwendet, ab 30.03.2020 neu ohne MsgCallback")]
        public static bool GetTANChipUSB_old(string Challenge)
        {
            string s = "";
            int nDialNr;
            string tanParameter;

            Log.Add("GetTANChipUSB: Challenge = " + MibelixProcs.Left(Challenge, 60));

            // With TANProzess 1 the request after the current send number is used. Any other value
            // uses the current one.
            if (Global.Hb.User.TANProzess == 1)
                nDialNr = Global.Hb.RequestSendNr() + 1; // Der Auftrag mit der TAN
            else
                nDialNr = Global.Hb.RequestSendNr(); //   TANProzess = 2

            int ReqID;
            // A pickup order (aufAbhol) gets ReqID -1. Any other order uses the request's own ID.
            if (Global.Hb.Request[nDialNr].Auftrag == TorroTo.eAuftragTyp.aufAbhol) ReqID = -1; else ReqID = Global.Hb.Request[nDialNr].RequestId;
            Log.Add("GetTANChipUSB: ReqID = " + Convert.ToString(ReqID));

            // Admin requests get -1 so that no TAN handling is triggered.
            if (ReqID == 0 && MibelixHbciAdmin.IsAdmin)
            {
                ReqID = -1; // Wenn Admin-Request, dann hier immer noch -1 rein, um kein TAN-Handling auszulösen (sonst fehlschlag bei ACHTUNG: TAN erforderlich
                Log.Add("GetTANChipUSB: Admin-Auftrag: ReqID = " + ReqID.ToString());
            }
            // Challenge and request ID are joined with a tab into one parameter string.
            tanParameter = Challenge + "\t" + ReqID.ToString();

            Log.Add("GetTANChipUSB: TAN zurückgegeben = " + s);

            // The result is stored both on the request and on its order data. The return value
            // tells whether it is non-empty.
            Global.Hb.Request[nDialNr].TAN = s;
            Global.Hb.Request[nDialNr].get_AuftragDaten().TAN = s;
            return s != "";
        }

        public static string ConvertOpticToChipTANUSB(MibelixAuftrag daten, MibelixTANVerfahren tv, string text, string challenge, string cardNr)
        {
            Log.Add(" ConvertOpticToChipTANUSB: Start");
            string part;
            // For challenges starting with "CHLGUC", the part between offset 8 and "CHLGTEXT" is
            // passed on. If the marker is missing or appears too early, the whole challenge is
            // used.
            if (Procs.MibelixProcs.Left(challenge, 6) == "CHLGUC")
            {
                // For example, "CHLGUC12ABCDCHLGTEXTxyz" has the marker at 12, so Substring(8, 4)
                // gives "ABCD". The two characters right after "CHLGUC" are skipped.
                int pos = challenge.IndexOf("CHLGTEXT");
                if (pos > 8)
                    part = challenge.Substring(8, pos - 8);
                else
                    part = challenge; // Sollte nicht passieren
            }
            else
                part = challenge;
            // The extracted part goes through GetTANChipUSB, so the insert-card reminder and the
            // ChipUsb window follow.
            return GetTANChipUSB(daten, tv, text, part, cardNr);
        }

        public static string GetTAN_Decoupled(MibelixAuftrag daten, MibelixTANVerfahren tv, string Challenge)
        {
            Log.Add(" GetTAN Decoupled: Start, Len Challenge = " + Challenge.Length.ToString());
            Log.Add(" Challenge: " + Challenge);
            // No HHD challenge or card number is given. While this window is open, frm points to
            // it, so DecoupledStatusCallback can update it.
            return ShowTANWindow(daten, tv, frmTAN.eModus.Decoupled, Challenge);
        }

        /// <summary>
        /// Pushes the status of the decoupled approval into the open TAN window. It assumes
        /// ShowTANWindow has already set frm.
        /// </summary>
        public static void DecoupledStatusCallback(bool finished)
        {
            Log.Add(" DecoupledStatusCB: Start finished = " + finished.ToString());
            if (finished)
            {
                // A finished approval is reported with DecoupledFinished. Any other call only
                // refreshes the status display through DecoupledStatus.
                frm.DecoupledFinished();
            }
            else
            {
                frm.DecoupledStatus();
            }
            Log.Add(" DecoupledStatusCB: End");

        }

        /// <summary>
        /// Returns false when no handler is subscribed. With several handlers, the result of the
        /// last one wins.
        /// </summary>
        public static bool DecoupledCheckStatusOnline()
        {
            Log.Add("DecoupledCheckStatusOnline: Start");
            if (DecoupledCheckStatusEvent != null)
            {
                // Raises the event synchronously. With several handlers, each one runs in turn.
                return DecoupledCheckStatusEvent();
            }
            else
            {
                Log.Add("DecoupledCheckStatusOnline: null");
                return false;
            }
        }
    }
}
