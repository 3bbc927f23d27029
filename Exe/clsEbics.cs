using System;
using System.Windows;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Exe.Forms;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Send;

namespace Mibelix.Syleno.Exe
{
    /// <summary>
    /// Enthält Prozeduren für EBICS
    /// </summary>
    public static class clsEbics
    {
        /// <summary>
        /// Diese Methoden gibt True zurück, wenn die EBICS-Kennung für das aktuelle Konto zulässig ist
        /// wenn die Funktion nicht zulässig ist, wird nach der Gegenprobe True bzw. False zurückgegeben
        /// </summary>
        public static bool EbicsGVErlaubt(string GV, bool bShow = true, int KontoID = 0)
        {

            // Die FinTS-Geschäftsvorfall-Nummer in EBICS-Kennung umwandeln
            //                                    GV = Geschäftsvorfall
            string EBICS;
            // Maps a FinTS order code to the EBICS order type checked against the account's
            // allowed list; several FinTS codes share one EBICS type (for example HKCCM, HKCCS,
            // HKCME and HKCSE all become CCT).
            switch (GV)
            {
                case "HKAUB":
                    EBICS = "AZV"; break;
                case "HKBME":
                    EBICS = "CDB"; break;
                case "HKCAZ":
                    EBICS = "C53"; break;
                case "HKCCM":
                    EBICS = "CCT"; break;
                case "HKCCS":
                    EBICS = "CCT"; break;
                case "HKCME":
                    EBICS = "CCT"; break;
                case "HKCSE":
                    EBICS = "CCT"; break;
                case "HKDMC":
                case "HKDSC":
                    EBICS = "CD1"; break;
                case "HKDME":
                    EBICS = "CDD"; break;
                case "HKDSE":
                    EBICS = "CDD"; break;
                case "HKIPZ":
                    EBICS = "CIP"; break;
                case "HKEKA":
                case "HKEKP":
                    EBICS = "BKA"; break;
                case "HKSUB":
                case "HKSLA":
                    EBICS = "IZV"; break;
                case "HKSLE":
                case "HKTSE":
                    EBICS = "IZV"; break;
                case "HKKAZ":
                    EBICS = "STA"; break;
                // Unknown codes pass through unchanged, so an EBICS type can be passed in directly
                // and checked as is.
                default:
                    EBICS = GV; break;
            }

            // Erlaubte Kennungen in String holen. Ist die Liste leer, ist alles erlaubt.
            string SOrders = "";
            // A KontoID of 0 means the currently active account.
            if (KontoID == 0) KontoID = User.AktivKontoId;
            // The account's list of allowed EBICS order types, trimmed so that a value of only
            // blanks counts as empty.
            SOrders = User.Konten.ItemByID(KontoID).EbicsOrders.Trim();

            if (SOrders.Length > 0)
            {// Liste ist nicht leer
                // A substring test, not a match against a parsed list: any occurrence of the
                // three-letter type anywhere in the list string counts as allowed.
                if (SOrders.Contains(EBICS))
                {  // Gewünschte Kennung ist zulässig
                    return true;
                }
            }
            else
            {
                // Alles kann gemacht werden
                return true;
            }

            // Messages ausgeben
            if (bShow)
                ZeigeNichtErlaubt("Der Geschäftsvorfall \"" + EbicsOrderText(EBICS) +
                    "\" kann für das aktuell gewählte EBICS-Konto nicht durchgeführt werden.");
            // Reached only when the list is non-empty and does not contain the type; the message
            // is shown only when bShow is set.
            return false;
        }

        private static void ZeigeNichtErlaubt(string sText)
        {
            MibelixOption.MsgBox(sText, Global.ProgrammName);
        }

        /// <summary>
        /// Returns the German display text for an EBICS order type, or an empty string for an
        /// unknown type, so the refusal message can show empty quotes.
        /// </summary>
        public static string EbicsOrderText(string Kennung)
        {
            switch (Kennung)
            {
                case "HKD": return "Kontodaten abrufen";
                case "AZV": return "Auslandsüberweisung";
                case "BKA": return "pdf-Auszug abrufen";
                case "C53": return "Umsätze abrufen CAMT";
                case "CCT": return "SEPA-Überweisung";
                case "CD1": return "SEPA-COR1-Lastschrift";
                case "CDB": return "SEPA-Firmen-Lastschrift";
                case "CDD": return "SEPA-Basis-Lastschrift";
                case "IZV": return "Inlandszahlung (DTAUS)";
                case "PTK": return "Protokolldatei abholen";
                case "STA": return "Umsätze abrufen";
            }
            return "";
        }

        /// <summary>
        /// EBICS-Banken-PIN aktualisieren
        /// </summary>
        public static bool ChangePIN(int BankID)
        {
            // Nothing is changed unless the user confirms; a No answer returns false.
            if (MibelixOption.MsgBox("Möchten Sie die PIN Ihres Sicherheitsmediums ändern?", Global.ProgrammName,
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {              
                // Schlüssel-Version aktualisieren
                if (EbicsAdmin(EbicsAdm.ChangePIN, BankID))
                {
                    // The PIN is cleared only after the PIN change has succeeded, so a failed
                    // change leaves the stored PIN untouched.
                    RecordSet rs = new RecordSet();

                    if (clsDb.SucheBankByID(BankID, rs))
                    {
                        // Clears a stored PIN default, since the old PIN no longer fits after the
                        // change; the user is told to enter the new one if they want one stored.
                        if (rs.GetValue("PIN") != "")
                        {
                            rs.SetValue("PIN", "");
                            rs.Update();
                            MibelixOption.MsgBox("Die PIN-Vorgabe in der Datenbank wurde gelöscht. Falls Sie diese benötigen, geben Sie bitte hier auch die neue PIN ein.");
                        }
                        rs.Close();
                    }
                    // Returns true once the PIN change succeeded, even when the bank record was
                    // not found or had no stored PIN.
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// EBICS: INI-Brief drucken
        /// </summary>
        public static void PrintIniBrief(int BankID)
        {
            // The result is not used; success or failure is left to EbicsAdmin and the send
            // component.
            if (EbicsAdmin(EbicsAdm.PrintIni, BankID))
            {
            }
        }

        /// <summary>
        /// EBICS: Schlüssellänge aktualisieren
        /// </summary>
        public static void UpgradeKeys(int BankID)
        {
            // Uses MessageBox directly rather than MibelixOption.MsgBox, with its own caption.
            if (MessageBox.Show("Möchten Sie die Schlüssel-Länge erhöhen bzw. den Schlüssel aktualisieren?" + Environment.NewLine +
               "Dies ist in der Regel nur nötig, wenn Ihr Institut Sie dazu auffordert.",
               "EBICS: Schlüssel-Länge erhöhen", MessageBoxButton.YesNo) ==
              MessageBoxResult.Yes)
            {
                // Schlüssel-Länge aktualisieren
                if (EbicsAdmin(EbicsAdm.UpgradeKeys, BankID))
                {
                }
            }
        }

        /// <summary>
        /// EBICS-Verwaltungsauftrag ausführen
        /// </summary>
        public static bool EbicsAdmin(EbicsAdm modus, int BankID)
        {
            // Only the protocol request asks for a date range first; if that dialog is cancelled,
            // nothing is sent and false is returned.
            if (modus == EbicsAdm.Protokoll)
            {
                frmEbicsProtokoll frm = new frmEbicsProtokoll();
                frm.ShowDialog();
                if (frm.Result)
                {
                    MibelixSend send = new MibelixSend();
                    return send.EbicsAdmin(modus, BankID, User.Db, frm.VonDatum, frm.BisDatum);
                }
            }
            else
            {
                // All other admin modes are sent with empty from and to dates.
                MibelixSend send = new MibelixSend();
                return send.EbicsAdmin(modus, BankID, User.Db, "", "");
            }
            return false;
        }

        /// <summary>
        /// EBICS: Verteilte Elektronische Unterschrift
        /// </summary>
        public static void EbicsVEU(int BankID)
        {
            // Runs the distributed electronic signature for the given bank through the send
            // component, using the user's database.
            MibelixSend send = new MibelixSend();
            send.EbicsVEU(BankID, User.Db);
            send = null;
        }

    } // class

} // namespace
