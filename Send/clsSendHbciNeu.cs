/*
 * Prompts the user to insert a chip card or a removable security-file medium for a bank access,
 * and turns one database order row into a MibelixAuftrag ready to send. InsertMedium returns
 * nothing; it only logs and may show a system-modal message box, based on the access's mode,
 * medium, PIN and the drive type of the security file. FillSepaEinzelAuftrag looks up the account
 * by ID in Global.Konten and copies its data through FillAuftragsKonto. It then fills the common
 * fields from the record set and adds fields chosen by the order code (Kennung), checking a
 * MibelixOption permission for most code groups. Refused orders and any exception both yield null,
 * so callers must check the result.
 */
using System;
using System.Windows;
using System.IO;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Parser;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Db;

namespace Mibelix.Syleno.Send
{
    static class clsSendHbciNeu
    {
        public static void InsertMedium(MibelixZugang zugang)
        {
            // DDV mode returns at once, so no prompt is ever shown for it.
            if (zugang.Modus == HbSecModus.DDV)
            {
                return;
            }

            if (zugang.Medium == HbMedium.Chipkarte)
            {
                Log.Add("InsertMedium: Chipkarte");

                // With an empty PIN, the card prompt appears only when the reader option
                // UseSecurePIN is true; with any PIN set, the same prompt is always shown.
                if (zugang.PIN == "")
                {
                    if (MibelixOption.Serializer.AllUsers.Reader.UseSecurePIN())
                    {
                        Log.Add("InsertMedium: Show");

                        MibelixOption.MsgBox(
                            "Bitte stecken Sie Ihre Chipkarte für " + zugang.BankName + " ins Lesegerät.",
                            "Chipkarte",
                            MessageBoxButton.OK,
                            MibelixOption.mibelixFlags.MB_OK | MibelixOption.mibelixFlags.MB_DEFBUTTON1 | MibelixOption.mibelixFlags.MB_SYSTEMMODAL | MibelixOption.mibelixFlags.MB_USEICONINFORMATION);
                    }
                }
                else
                {
                    Log.Add("InsertMedium: Show");

                    MibelixOption.MsgBox(
                        "Bitte stecken Sie Ihre Chipkarte für " + zugang.BankName + " ins Lesegerät.",
                        "Chipkarte",
                        MessageBoxButton.OK,
                        MibelixOption.mibelixFlags.MB_OK | MibelixOption.mibelixFlags.MB_DEFBUTTON1 | MibelixOption.mibelixFlags.MB_SYSTEMMODAL | MibelixOption.mibelixFlags.MB_USEICONINFORMATION);
                }
            }
            else
            {
                // For a non-card medium nothing happens when the PIN is empty; the drive check
                // below runs only when a PIN is present.
                if (zugang.PIN != "")
                {
                    // A path starting with two backslashes is UNC and has no drive letter to
                    // inspect, so it is only logged and no prompt is shown.
                    if (zugang.Sicherheitsdatei.StartsWith(@"\\"))
                    {
                        Log.Add("InsertMedium: UNC-Pfad");
                    }
                    else
                    {
                        // An invalid or empty path makes GetDirectoryRoot or DriveInfo throw; the
                        // exception is logged and swallowed, so the caller continues without a
                        // prompt. Example: "E:\keys\bank.key" gives root "E:\", and the message
                        // appears only if E: reports Removable.
                        try
                        {
                            DriveInfo drive = new DriveInfo(Directory.GetDirectoryRoot(zugang.Sicherheitsdatei));
                            if (drive.DriveType == DriveType.Removable)
                            {
                                Log.Add("InsertMedium: Show");

                                MibelixOption.MsgBox(
                                    "Bitte legen Sie den Datenträger mit Ihrer Sicherheitsdatei " +
                                        zugang.Sicherheitsdatei + " für " + zugang.BankName + " ein.", "Sicherheitsdatei",
                                        MessageBoxButton.OK,
                                        MibelixOption.mibelixFlags.MB_OK | MibelixOption.mibelixFlags.MB_DEFBUTTON1 | MibelixOption.mibelixFlags.MB_SYSTEMMODAL | MibelixOption.mibelixFlags.MB_USEICONINFORMATION);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Add("InsertMedium: " + ex.Message);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Copies six account fields onto an existing MibelixKonto in place; kto must already be
        /// allocated, as Auftrag.Konto is when called below.
        /// </summary>
        public static void FillAuftragsKonto(MibelixKonto kto, KontoDaten konto)
        {
            kto.Name = konto.KontoName;
            kto.Nummer = konto.KontoNummer;
            kto.BLZ = konto.BLZ_Konto;
            kto.Unterkonto = konto.UnterKonto;
            kto.IBAN = konto.IBAN;
            kto.BIC = konto.BIC;
        }


        internal static MibelixAuftrag FillSepaEinzelAuftrag(clsBank Bank, int KontoID, RecordSet rsAufträge)
        {
            try
            {
                MibelixAuftrag Auftrag = new MibelixAuftrag();
                KontoDaten konto;

                // If the lookup yields null, the konto.Inhaber access below throws, and the catch
                // at the end shows the message and returns null.
                konto = Global.Konten.ItemByID(KontoID);
                string Kennung = rsAufträge.GetValue("Kennung");

                Auftrag.Kennung = Kennung;
                Auftrag.Name = konto.Inhaber;
                FillAuftragsKonto(Auftrag.Konto, konto);

                // Name keeps the raw holder text, while AuftragGeber has tabs turned into spaces
                // and is trimmed, e.g. "A\tB " becomes "A B".
                Auftrag.AuftragGeber = konto.Inhaber.Replace('\t', ' ').Trim();

                Auftrag.GegenKonto.Nummer = rsAufträge.GetValue("EmpfKonto");
                Auftrag.GegenKonto.BLZ = rsAufträge.GetValue("EmpfBLZ");
                Auftrag.Betrag.Wert = rsAufträge.GetValue("Betrag");
                Auftrag.Betrag.Waehrung = rsAufträge.GetValue("Währung");
                Auftrag.Empfaenger = rsAufträge.GetValue("Name");

                // HKAUB, HKSTP and HKAUP leave TextSchl and PurposeCode unset; every other code
                // copies the same TextSchl column into both fields.
                if ((Kennung == "HKAUB") || (Kennung == "HKSTP"))
                {
                    // NOP
                }
                else if (Kennung == "HKAUP")
                {
                }
                else
                {
                    Auftrag.TextSchl = rsAufträge.GetValue("TextSchl");
                    Auftrag.PurposeCode = rsAufträge.GetValue("TextSchl");
                }

                Auftrag.EndToEndID = rsAufträge.GetValue("EndToEndId");
                string vwz = rsAufträge.GetValue("VWZ");
                // AutoText takes the text by ref; only its return value is stored as
                // Verwendungszweck.
                Auftrag.Verwendungszweck = Global.Hb.Parser.AutoText(ref vwz);

                // Adds fields per order code; a code not listed here keeps only the common fields
                // and is returned as filled so far.
                switch (Kennung)
                {
                    //--------------------------------------

                    case "HKUMB":
                        // If the account does not allow HKUMB, the order is sent as DKURK when
                        // that is allowed; only Auftrag.Kennung changes, the local Kennung stays
                        // "HKUMB". If neither is allowed, a message is shown and null is returned.
                        if (konto.GVErlaubt("HKUMB") == false)
                        {
                            if (konto.GVErlaubt("DKURK"))
                                Auftrag.Kennung = "DKURK";
                            else
                            {
                                MibelixOption.MsgBox("Umbuchung wird nicht unterstützt!", "Send.HbGVAuftrag");
                                return null;
                            }
                        }
                        break;

                    //--------------------------------------

                    case "HKCML":
                    case "HKBML":
                    case "HKDML":
                        // Without the aoSchedule permission the order is dropped with null and
                        // nothing is logged here.
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.aoSchedule,false) == false)
                        {
                            return null;
                        }

                        Auftrag.AuftragsId = rsAufträge.GetValue("AuftragsID");
                        // The interval is read as a number and converted to text, so it is stored
                        // as digits, while the HKDSA group below copies the Turnus column as text
                        // directly.
                        Auftrag.Turnus = rsAufträge.GetLong("Turnus").ToString();
                        Auftrag.ErstmalsAusf = rsAufträge.GetValue("DatumVon");
                        Auftrag.AusfDatum = rsAufträge.GetValue("DatumBis");
                        break;

                    //--------------------------------------

                    case "HKCDE":
                    case "HKCDL":
                    case "HKCDN":
                        // The HKCDE, HKCDL and HKCDN group reads the same date and interval
                        // columns as the HKDDE group, but checks aoCollective instead of aoDebit.
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.aoCollective,false) == false)
                        {
                            return null;
                        }

                        Auftrag.AusfTag = rsAufträge.GetLong("AusfTag").ToString();
                        Auftrag.ErstmalsAusf = rsAufträge.GetValue("DatumVon");
                        Auftrag.ZeitEinheit = rsAufträge.GetValue("ZeitEinheit");
                        Auftrag.Turnus = rsAufträge.GetLong("turnus").ToString();
                        Auftrag.LetztmalsAusf = rsAufträge.GetValue("DatumBis");

                        // Only HKCDL and HKCDN copy the stored AuftragsID; HKCDE leaves it unset.
                        if (Kennung != "HKCDE")
                            Auftrag.AuftragsId = rsAufträge.GetValue("AuftragsID");
                        break;

                    //--------------------------------------

                    case "HKDDE":
                    case "HKDDL":
                    case "HKDDN":
                        // Each refused debit code logs a reason before returning null, unlike the
                        // HKCML group.
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.aoDebit,false) == false)
                        {
                            Log.Add("FillSEPA: Lastschrift nicht erlaubt");
                            return null;
                        }

                        Auftrag.AusfTag = rsAufträge.GetLong("AusfTag").ToString();
                        Auftrag.ErstmalsAusf = rsAufträge.GetValue("DatumVon");
                        Auftrag.ZeitEinheit = rsAufträge.GetValue("ZeitEinheit");
                        Auftrag.Turnus = rsAufträge.GetLong("turnus").ToString();
                        Auftrag.LetztmalsAusf = rsAufträge.GetValue("DatumBis");

                        // Only HKDDL and HKDDN carry AuftragsID; HKDDE leaves it unset.
                        if (Kennung != "HKDDE")
                        {
                            Auftrag.AuftragsId = rsAufträge.GetValue("AuftragsID");
                        }
                        break;

                    //--------------------------------------

                    case "HKDSA":
                    case "HKDSE":
                    case "HKDSL":
                    case "HKBSE":
                    case "HKDSC":
                    case "HKBSL":
                        // This group fills both AusfDatum and the interval fields, so each of its
                        // codes gets the same full set whether or not the columns hold values.
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.aoDebit,false) == false)
                        {
                            Log.Add("FillSEPA: Lastschrift nicht erlaubt");
                            return null;
                        }
                        Auftrag.AusfTag = rsAufträge.GetLong("AusfTag").ToString();
                        Auftrag.AusfDatum = rsAufträge.GetValue("AusfDatum");
                        Auftrag.ErstmalsAusf = rsAufträge.GetValue("DatumVon");
                        Auftrag.ZeitEinheit = rsAufträge.GetValue("ZeitEinheit");
                        Auftrag.Turnus = rsAufträge.GetValue("Turnus");
                        Auftrag.LetztmalsAusf = rsAufträge.GetValue("DatumBis");
                        // Parameter Mandatsreferenz: am zurückgegebenen Auftrag (stand am Auftrag des alten
                        // Kerns, so fehlte das Mandat in der SEPA-Nachricht).
                        string[] mandat = rsAufträge.GetValue("MandatsRef").Split('\t');
                        // The MandatsRef column holds tab-separated parts: reference, then
                        // DtOfSgntr, then SequenceTyp. Trailing parts that are missing leave those
                        // fields unset, e.g. "R1\tD\tS" fills all three while "R1" fills only
                        // Mandatsref.
                        Auftrag.Mandatsref = mandat[0];
                        if (mandat.Length > 1) Auftrag.DtOfSgntr = mandat[1];
                        if (mandat.Length > 2) Auftrag.SequenceTyp = mandat[2];
                        Auftrag.GläubigerID = rsAufträge.GetValue("GläubigerID");
                        // Every code in this group except HKDSE copies AuftragsID.
                        if (Kennung != "HKDSE")
                            Auftrag.AuftragsId = rsAufträge.GetValue("AuftragsID");
                        break;

                    //--------------------------------------

                    case "HKCSA":
                    case "HKCSE":
                    case "HKCSL":
                        // These codes are gated by aoCollective, the same permission as the HKCDE
                        // group, and the log text names them as scheduled orders.
                        if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.aoCollective,false) == false)
                        {
                            Log.Add("FillSEPA: Terminaufträge nicht erlaubt");
                            return null;
                        }
                        Auftrag.AusfDatum = rsAufträge.GetValue("AusfDatum");
                        // HKCSA and HKCSL carry AuftragsID; HKCSE sets only AusfDatum.
                        if (Kennung != "HKCSE")
                        {
                            Auftrag.AuftragsId = rsAufträge.GetValue("AuftragsID");
                        }
                        break;
                }

                // Reached only when no permission check or fallback refused the order.
                return Auftrag;
            }
            catch (Exception ex)
            {
                // Any exception shows its message and returns null, so a failed read looks the
                // same to the caller as a refused order.
                MessageBox.Show(ex.Message, "HbGVAuftrag");
                return null;
            }
        }
    }
}
