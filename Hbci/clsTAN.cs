/*
 * Builds the HKTAN segments of the two-step TAN flow and evaluates the bank's HITAN reply.
 * MakeHKTAN4 creates the process-4 segment sent with an order. WerteAusHITAN reads the challenge,
 * order reference and process from HITAN, then reports a decoupled status, skips the TAN, or
 * prompts the dialog for a TAN by the procedure's mode. On success it stores the process-2 segment
 * from MakeHKTAN2 on the order. State lives in static fields, so every dialog in the process
 * shares it.
 */
using System;
using Mibelix.Syleno.Procs;

using Log    = Mibelix.Syleno.Procs.Log;

namespace Mibelix.Syleno.Hbci
{
    internal static class clsTAN
    {
        // Für ZKA-TAN-Generator.
        // Wird verwendet für Unterscheidung zwischen manueller und Challenge-abhängiger TAN-Eingabe
        const string ZKA_TAN_OPT = "HHDOPT1";

        /// <summary>
        /// DecoupledStatusHITAN counts the release as given only when DecoupledStatus is true and
        /// DecoupledNotFree is false.
        /// </summary>
        public static bool           DecoupledStatus   = false;
        public static bool           DecoupledNotFree  = false;
        // Damit wird die Auftragsreferenz aus der ersten Nachricht beim Response zur zweiten Nachricht (TAN-Nachricht) geleistet
        public static string         AuftragsReferenz = "";

        /// <summary>
        /// With no procedure, a plain HKTAN built from the BPD is returned instead of null.
        /// Otherwise GetHKTANVersion never yields below 6, so the version-6 block is entered, and
        /// fields beyond the process number are set only when bpd.NeedSCAHKTAN6orHigher.
        /// </summary>
        public static MibelixSegment MakeHKTAN4(MibelixBPD bpd, string SegKennung, MibelixTANVerfahren TANVerfahren, MibelixZugang zugang)
        {
            if (TANVerfahren == null)
            {
                Log.Add("FEHLER: Kein aktives TAN-Verfahren gesetzt !!!!!!!");
                return new MibelixSegment("HKTAN", bpd);
            }

            int Version = GetHKTANVersion(bpd, TANVerfahren);

            MibelixSegment HKTANSeg = new MibelixSegment("HKTAN", Version);

            // Process 4 goes with the order itself, while MakeHKTAN2 later sends process 2 with
            // the reference from the bank's reply.
            HKTANSeg.SetValue(Elements.TAN_Prozess, 4);

            if (Version >= 6)
            {
                if (bpd.NeedSCAHKTAN6orHigher)
                {
                    HKTANSeg.SetValue(Elements.GeschaeftsvorfallCode, SegKennung);

                    // The medium name is sent only when more than one medium is active and the
                    // procedure requires the name. Otherwise a procedure with Prozess 1 gets the
                    // fixed extra values and single step "N", and any other procedure gets only
                    // the business-case code.
                    if (TANVerfahren.AnzAktTANMedien > 1 && TANVerfahren.BezTANMediumErf)
                    {
                        // sonst gibt es Fehler 9075
                        HKTANSeg.SetValue(Elements.Bezeichnung_des_TAN_Mediums, Globals.EntwerteString(zugang.TanMediumBezeichnung));
                    }
                    else if (TANVerfahren.Prozess == 1)
                    { 
                        // Fehler  9210
                        HKTANSeg.SetValue(Elements.Zusatzwerte                , "@4@0000");

                        HKTANSeg.SetValue(Elements.Einzelschritt, "N");
                    }
                }
            }

            return HKTANSeg;
        }


        // Segmentversion aus dem TAN-Verfahren, sonst aus der BPD, mindestens 6
        private static int GetHKTANVersion(MibelixBPD bpd, MibelixTANVerfahren verfahren)
        {
            // SegmentVersion 0 with MaxTANVersion 7 gives 7, SegmentVersion 0 with MaxTANVersion 5
            // gives 6, and SegmentVersion 4 gives 6 without consulting the BPD.
            int version = verfahren.SegmentVersion;
            if (version < 1) version = bpd.MaxTANVersion;
            if (version < 6) version = 6;
            return version;
        }


        // 2. Teil eines TAN-Nachrichtenpaares bei manuellem TanVerfahren
        // Die AuftragsReferenz ist im Response zum ersten Schritt enthalten
        public static MibelixSegment MakeHKTAN2(MibelixHbciAuftrag auftr, string auftragsReferenz, int HKTANVersion)
        {
            // Client sendet mit HKTAN-Segment aktuelle Auftragsreferenz an Kreditinstitut,
            //  so das beide Seiten wissen, welche Transaktion freigegeben werden soll.
            MibelixSegment HKTANSeg = new MibelixSegment("HKTAN", HKTANVersion);
            HKTANSeg.SetValue(Elements.TAN_Prozess, 2);
            HKTANSeg.SetValue(Elements.Auftragsreferenz, auftragsReferenz);
            HKTANSeg.SetValue(Elements.Einzelschritt, "N");

            // The segment is stored on the order as well as returned; WerteAusHITAN discards the
            // return value, so auftr.TanSegment is where it ends up.
            auftr.TanSegment = HKTANSeg;

            return HKTANSeg;
        }


        /*
         * HBCI_V2.2_FinTS_3.0_Sicherheitsverfahren_HBCI_Rel_20141128_final_version.pdf
         * B.4.  Besondere Elementeigenschaften
         * 
         * B.4.4.  Liste der Challenge-Parameter für das Zwei-Schritt-Verfahren – Element
         * 
         * Seite 105:
         * 
         * "Hinweis: Da bei einer Terminüberweisung der Challenge in der Folgenachricht
         *  erzeugt wird, ist in der initialen Nachricht das gesamte Challenge-Element
         *  vollständig ausgefüllt (beginnend mit „HHD“ über „1.3“ bis zum eigentlichen Binärdokument
         *  im Element Code 49).
         *  
         *  Dabei ist das Element Kurztext mit "nochallenge" zu füllen"
         *  
         *  a) bedeutet:
         *  wenn  
         *     MibelixSegment.Version >= 6   und  TAN_Prozess = 2
         *  dann muss Prüfung auf "nochallenge" genommen werden !!!!!!
         */
        public static void WerteAusHITAN(MibelixSegment seg, MibelixHbciAuftrag auftr, MibelixTANVerfahren tv, MibelixDialogBase dlg)
        {
            // Process "S" goes to the decoupled status check and returns. Otherwise, an empty
            // challenge only logs, and "nochallenge" clears HasTanToSend for transaction orders.
            // Any other challenge sets HasTanToSend, prompts by mode, and then needs a non-empty
            // auftr.TAN, or the send is aborted with status Error.
            Log.Add("WerteAusHITAN: Start");
            Log.Info("HITAN auswerten. Seg-Version: " + seg.Version.ToString());

            string challenge  = seg.GetValue(Elements.Challenge);
            string tanMediumBezeichnung = seg.GetValue(Elements.Bezeichnung_des_TAN_Mediums);

            // Stored in the static field before any branch, so even the decoupled path replaces
            // the previous reference, possibly with an empty one.
            AuftragsReferenz  = seg.GetValue(Elements.Auftragsreferenz);


            string prozess = seg.GetValue(Elements.TAN_Prozess);
            Log.Add("WerteAusHITAN: Challenge      : " + challenge);
            Log.Add("WerteAusHITAN: TAN-Medium-Bez.: " + tanMediumBezeichnung);
            Log.Add("WerteAusHITAN: Auftragsref    : " + AuftragsReferenz);
            Log.Add("WerteAusHITAN: TAN-Prozess    : " + prozess);

            if (prozess == "S")
            {
                DecoupledStatusHITAN(seg, dlg);
                return;
            }

            // A reference with this six-letter prefix and process "4" gets a fixed prompt text in
            // place of the bank's challenge, so it is never treated as empty or "nochallenge".
            if (MibelixProcs.Left(AuftragsReferenz, 6) == "BAADER" && (seg.GetValue(Elements.TAN_Prozess) == "4"))
            {
                Log.Info("Spezialfall Baader Bank");
                Log.Add("HITAN: BAADER");
                challenge = "Bitte geben Sie die übermittelte TAN ein";
            }

            // With no challenge the order is left as is: HasTanToSend keeps its earlier value and
            // no HKTAN2 is built.
            if (challenge == "")
            {
                Log.Info("HITAN: kein Challenge");
            }
            else if (challenge == "nochallenge")
            {
                Log.Info("HITAN: NoChallenge");
                Log.Add("HITAN: NoChallenge");

                // Only transaction orders skip the TAN; for other order types "nochallenge" leaves
                // HasTanToSend unchanged.
                if (auftr.Typ == MibelixAuftragsTyp.Transaktion)
                {
                    Log.Add("HITAN: NoChallenge: Transaktion");
                    if (auftr.HasTanToSend == true)
                    {
                        auftr.HasTanToSend = false;
                        Log.Info("TAN-Anfrage überspringen");
                        Log.Add("HITAN: NoChallenge: SkipTAN");
                    }
                }
            }
            else
            {
                auftr.HasTanToSend = true;

                Log.Info("HITAN: Challenge " + MibelixProcs.Left(challenge, 40));

                Log.Add("HITAN: TechID  " + tv.TechID);
                Log.Add("HITAN: ZKAVerf " + tv.ZKAVerfahren);
                // The manual test comes first, so a manual procedure with this option uses the
                // Zweischritt prompt, with the challenge as third argument, whatever its Modus.
                if (tv.TechID == "Manuell" && tv.ZKAVerfahren == ZKA_TAN_OPT)
                {

                    Log.Add("  Manuelles Verfahren");
                    dlg.GetTAN(MibelixDialogBase.MibelixTANTyp.Zweischritt, "", challenge, "", null);

                }
                else if(tv.Modus == MibelixTANVerfahren.eModus.decoupled)
                {
                    // No TAN is sent in decoupled mode. The method returns before the empty-TAN
                    // check below, and a prompt result other than "ok" aborts the send.
                    auftr.HasTanToSend = false;
                    if (GetTANDecoupled(seg, dlg, challenge, AuftragsReferenz) == true)
                        Log.AddWithDate("WerteAusHITAN: GetTANDecoupled = True");
                    else
                    {
                        Log.AddWithDate("WerteAusHITAN: GetTANDecoupled = False");
                        dlg.DoAbortSend("TAN-Eingabe Decoupled");
                    }
                    return;
                }
                else if (tv.Modus == MibelixTANVerfahren.eModus.optisch)
                {
                    Log.Info("optisches TAN-Verfahren Seg-Ver " + seg.Version.ToString());
                    Log.Add("optisches TAN-Verfahren Seg-Ver " + seg.Version.ToString());
                    var d = seg.GetBinaryString(Elements.Challenge);

                    Log.Info("ChallengeHHD: " + d);
                    dlg.GetTAN(MibelixDialogBase.MibelixTANTyp.Optic, challenge, d, tanMediumBezeichnung, null);
                }
                else if (tv.Modus == MibelixTANVerfahren.eModus.photo)
                {
                    Log.Info("photoTAN-Verfahren Seg-Ver " + seg.Version.ToString());
                    Log.Add("photoTAN-Verfahren Seg-Ver " + seg.Version.ToString());
                    GetTanGrafik(seg, dlg, MibelixDialogBase.MibelixTANTyp.Photo, challenge);
                }
                else if (tv.Modus == MibelixTANVerfahren.eModus.chipUSB)
                {
                    Log.Add("chipTAN-USB-Verfahren Seg-Ver " + seg.Version.ToString());
                    Log.Info("chipTAN-USB-Verfahren Seg-Ver " + seg.Version.ToString());
                    var d = seg.GetBinaryString(Elements.Challenge);
                    Log.Add("  ChHHD: " + d);
                    dlg.GetTAN(MibelixDialogBase.MibelixTANTyp.Usb, challenge, d, tanMediumBezeichnung, null);
                }
                else if (tv.Modus == MibelixTANVerfahren.eModus.chipQR)
                {
                    Log.Info("chipTAN QR Verfahren Seg-Ver " + seg.Version.ToString());
                    GetTanGrafik(seg, dlg, MibelixDialogBase.MibelixTANTyp.QR, challenge);
                }
                else
                {
                    Log.Add("WerteAusHITAN: Else GetTAN Zweischritt");
                    dlg.GetTAN(MibelixDialogBase.MibelixTANTyp.Zweischritt, challenge, "", "", null);
                }

                // Reached by every prompting mode except decoupled. If auftr.TAN is still empty,
                // for example because the photo image could not be parsed and no prompt was shown,
                // the send is aborted, marked finished and the order set to Error.
                if (string.IsNullOrEmpty(auftr.TAN))
                {
                    Log.Info("keine TAN eingegeben");
                    Log.Info("Sendevorgang wird abgebrochen: MakeHKTAN2");

                    dlg.Error.Zugang = dlg.Zugang;
                    dlg.Error.AddError("Benutzer-Abbruch", 0);
                    dlg.DoAbortSend("Keine TAN eingegeben / Abbruch bei WerteAusHITAN");

                    dlg.SendData.SendFinished = true;
                    auftr.Status = MibelixHbciStatus.Error;
                }
                else
                {
                    // The HKTAN2 takes its version from the received HITAN segment.
                    MakeHKTAN2(auftr, AuftragsReferenz, seg.Version);
                }
            }
        }



        /// <summary>
        /// ok is true only when DecoupledStatus is set and DecoupledNotFree is not, and the
        /// dialog's CheckDecoupledStatus receives that result. An exception is logged and not
        /// rethrown.
        /// </summary>
        private static void DecoupledStatusHITAN(MibelixSegment seg, MibelixDialogBase dlg)
        {
            try
            {
                bool ok = false;
                Log.AddWithDate("DecoupledStatusHITAN: Start");
                if (DecoupledStatus == true)
                {
                    if (DecoupledNotFree == false)
                    {
                        // Freigabe ist erteilt
                        Log.Add("DecoupledStatusHITAN: finished");
                        ok = true;
                    }
                }
                Log.Add("DecoupledStatusHITAN: DoCallback");
                dlg.CheckDecoupledStatus(ok);
            }
            catch (Exception ex)
            {
                Log.Error("DecoupledStatusHITAN", ex.ToString());
            }
        }



        /// <summary>
        /// Only the exact string "ok" from the decoupled prompt counts as success. Any other value,
        /// null or an exception gives false, which makes WerteAusHITAN abort the send.
        /// </summary>
        private static bool GetTANDecoupled(MibelixSegment seg, MibelixDialogBase dlg, string challenge, string auftragsReferenz)
        {
            try
            {
                Log.AddWithDate("GetTANDecoupled");
                string ret = 
                dlg.GetTAN(MibelixDialogBase.MibelixTANTyp.Decoupled, challenge, "", "", null);
                Log.AddWithDate("GetTANDecoupled: result = " + ret);
                if (ret == "ok")
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                Log.Error("GetTANDecoupled", ex.ToString());
                return false;
            }
        }



        /// <summary>
        /// The challenge is read as a string and as bytes: the string drives the MIME check and the
        /// bytes the image extraction. Both Base64 forms are only written to the log.
        /// </summary>
        private static void GetTanGrafik(MibelixSegment seg, MibelixDialogBase dlg, MibelixDialogBase.MibelixTANTyp typ, string challenge)
        {
            var chHHDStr = seg.GetBinaryString(Elements.Challenge);
            Log.Add("ChallengeHHD : " + MibelixProcs.Left(chHHDStr, 50));
            var chHHDArr = seg.GetBinaryBytes(Elements.Challenge);
            Log.Add("Länge Bin : " + chHHDArr.Length.ToString());
            Log.Add("Bytes : " + MibelixProcs.Left(BitConverter.ToString(chHHDArr), 60));
            Log.Add("Bytes End : " + MibelixProcs.Right(BitConverter.ToString(chHHDArr), 60));

            string grafikStr = Convert.ToBase64String(chHHDArr);
            Log.Add("Base64 komplett: " + grafikStr);

            // 6.8.5. Belegung der TAN-Eingabeview
            // Die PSD2-Implementierung sieht hier eine Abweichung vor. Im MIME-Type findet sich hier eine Längenangabe, welche nicht zwingend 10 oder 16 Byte lang sein muss.
            // Bspw. ergibt "image/webp" den Wert 10 in HEX. In darauffolgenden Byte beginnt der Binary-Teil.
            //U3f ist hier der Short mit der Länge eines MIME-Types plus dem einem "header" der ein zusätzliches führendes 16bit liegt

            if (chHHDStr.Length > 9 && chHHDArr.Length > 9)
            {
                // Assumed layout: byte 1 holds the MIME length, the MIME text starts at index 2,
                // then a two-byte big-endian image length, then the image. For "image/png" (length
                // 9), pos is 11, bytes 0x01 0x00 give 256, the image starts at 13, and the array
                // must be exactly 269 bytes.
                int LenMime = chHHDArr[1];
                Log.Add("  LenMime = " + LenMime.ToString());
                if (chHHDStr.Substring(2, 9) == "image/png")
                {
                    int LenPNG;
                    int pos = LenMime + 2;
                    LenPNG = (chHHDArr[pos] * 256) + chHHDArr[pos + 1];
                    Log.Add("  LenPNG = " + LenPNG.ToString());
                    pos += 2;
                    Log.Add("  pos = " + pos.ToString());
                    // A length that does not match the remaining bytes only logs, as does a MIME
                    // type other than image/png. GetTAN is not called then, so WerteAusHITAN
                    // aborts unless the order already has a TAN.
                    if (LenPNG == (chHHDArr.Length - pos))
                    {
                        byte[] png = new byte[LenPNG];
                        Array.Copy(chHHDArr, pos, png, 0, LenPNG);
                        Log.Add("Bytes Grafik : " + MibelixProcs.Left(BitConverter.ToString(png), 60));
                        grafikStr = Convert.ToBase64String(png);
                        Log.Add("Base64: Grafik: " + grafikStr);
                        Log.Add("Grafik as string Start = " + MibelixProcs.Left(BitConverter.ToString(png), 60));
                        Log.Add("Grafik as string End = " + MibelixProcs.Right(BitConverter.ToString(png), 60));
                        dlg.GetTAN(MibelixDialogBase.MibelixTANTyp.Photo, challenge, chHHDStr, "", png);
                    }
                    else Log.Add("  LenPNG falsch");
                }
                else Log.Add("  Mid(ChHHD..) = " + chHHDStr.Substring(3, 9));
            }
            else
            {
                // When either the string or the byte form has 9 or fewer elements, the challenge
                // goes to the photo prompt unparsed and without image bytes.
                dlg.GetTAN(MibelixDialogBase.MibelixTANTyp.Photo, challenge, chHHDStr, "", null);
            }
        }
    }
}
