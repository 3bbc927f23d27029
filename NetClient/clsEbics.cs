/*
 * Reads an EBICS access from BankDaten into an EbicsContact and then opens its key file.
 * EbicsLeseKontakt must run first: it copies the access's name and medium onto the clsBankDaten,
 * and EbicsGetSecMedium checks that medium. EbicsGetSecMedium also accepts the null that
 * EbicsLeseKontakt returns for an unknown ID. For the PIN, it tries the one stored in the row
 * first. After that, it asks again through FragePin's dialog until a PIN opens the file or the
 * user cancels.
 */
using System.IO;
using System.Windows.Forms;
using Mibelix.Syleno.Db;
using Subsembly.EBICS;

namespace Mibelix.Syleno.NetClient
{
    /// <summary>
    /// Liest einen EBICS-Zugang aus BankDaten und öffnet sein Sicherheitsmedium.
    /// </summary>
    public static class clsEbics
    {
        /// <summary>
        /// Der Zugang bank.BankID aus BankDaten, null wenn es ihn nicht gibt; setzt BankName und
        /// Medium von bank.
        /// </summary>
        public static EbicsContact EbicsLeseKontakt(clsBankDaten bank)
        {
            // The columns read here are the ones clsDb.EbicsSaveContactToDB writes. KundenID holds
            // the PartnerID and Benutzerkennung holds the UserID.
            using (RecordSet rs = new RecordSet("SELECT * FROM BankDaten WHERE ID = @p0", Global.DbConn, bank.BankID))
            {
                if (rs.EOF)
                {
                    Log.Add("  Zugang " + bank.BankID + " nicht gefunden");
                    return null;
                }
                EbicsContact contact = new EbicsContact();
                contact.ContactName = rs.GetValue("BankName");
                contact.Url = rs.GetValue("Kommunikationsadresse");
                contact.HostID = rs.GetValue("HostID");
                contact.PartnerID = rs.GetValue("KundenID");
                contact.UserID = rs.GetValue("Benutzerkennung");
                contact.KeyFilePath = rs.GetValue("SicherheitsDatei");
                // BankKey1 is the authentication key and BankKey2 the encryption key, the same
                // order the save uses.
                contact.BankAuthenticationPubKey = EbicsPubKeyInfo.Parse(rs.GetValue("BankKey1"));
                contact.BankEncryptionPubKey = EbicsPubKeyInfo.Parse(rs.GetValue("BankKey2"));
                bank.BankName = contact.ContactName;
                // Only the value 0 means Disk; any other value means Chip. The save writes 0 for
                // A005 and 1 for every other medium type.
                bank.Medium = rs.GetLong("Sicherheitsmedium") == 0 ? clsBankDaten.eMedium.Disk : clsBankDaten.eMedium.Chip;
                Log.Add("  Zugang " + contact.ContactName + ": Host " + contact.HostID + ", Kunde " + contact.PartnerID + ", Teilnehmer " + contact.UserID);
                return contact;
            }
        }

        /// <summary>
        /// Öffnet die Schlüsseldatei des Zugangs mit der in BankDaten.PIN hinterlegten PIN, sonst
        /// (oder wenn sie nicht passt) mit der, die der Benutzer eingibt; null ohne Datei, bei
        /// Chipkarte (gibt es hier nicht) oder wenn der Benutzer abbricht.
        /// </summary>
        public static IEbicsSecurityMedium EbicsGetSecMedium(EbicsContact contact, clsBankDaten bank)
        {
            // Passing the null contact through lets the caller chain both calls without checking
            // in between.
            if (contact == null)
            {
                return null;
            }
            // A chip card or a missing key file ends the call before any PIN is read or asked for.
            if (bank.Medium == clsBankDaten.eMedium.Chip || !File.Exists(contact.KeyFilePath))
            {
                Log.Add("  Schlüsseldatei nicht gefunden: " + contact.KeyFilePath);
                return null;
            }
            string pin = "";
            using (RecordSet rs = new RecordSet("SELECT PIN FROM BankDaten WHERE ID = @p0", Global.DbConn, bank.BankID))
            {
                // Without a row the PIN stays empty, which counts as "nothing stored".
                if (!rs.EOF) pin = rs.GetValue("PIN");
            }
            // An empty stored PIN is never tried, so the dialog opens without the "wrong" hint. A
            // stored PIN that fails (null result) starts the loop with the hint.
            EbicsKeyFile keys = pin == "" ? null : EbicsKeyFile.Open(contact.KeyFilePath, pin);
            bool bFalsch = pin != "";
            // The loop has no attempt limit; only a cancelled dialog ends it without keys.
            while (keys == null)
            {
                pin = FragePin(contact, bFalsch);
                if (pin == null)
                {
                    Log.Add("  PIN-Eingabe abgebrochen");
                    return null;
                }
                keys = EbicsKeyFile.Open(contact.KeyFilePath, pin);
                // From the second prompt on, the dialog always says the previous PIN was wrong.
                bFalsch = true;
            }
            return keys;
        }

        /// <summary>Fragt die PIN der Schlüsseldatei; null bei Abbruch.</summary>
        private static string FragePin(EbicsContact contact, bool bFalsch)
        {
            // The dialog is built in code and shown modally; the using disposes the form and its
            // controls. It is reached from the transfer thread, which frmConnection starts as STA.
            using (Form frm = new Form())
            {
                frm.Text = "EBICS: " + contact.ContactName;
                frm.FormBorderStyle = FormBorderStyle.FixedDialog;
                frm.StartPosition = FormStartPosition.CenterScreen;
                frm.MaximizeBox = false;
                frm.MinimizeBox = false;
                frm.AutoSize = true;
                frm.AutoSizeMode = AutoSizeMode.GrowAndShrink;
                frm.Padding = new Padding(10);
                FlowLayoutPanel pnl = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
                pnl.Controls.Add(new Label { AutoSize = true, Text = (bFalsch ? "Die PIN war falsch. " : "")
                    + "PIN der Schlüsseldatei für Teilnehmer " + contact.UserID + ":" });
                TextBox txtPin = new TextBox { Width = 260, UseSystemPasswordChar = true };
                pnl.Controls.Add(txtPin);
                Button cmdOk = new Button { Text = "OK", DialogResult = DialogResult.OK };
                Button cmdAbbruch = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel };
                FlowLayoutPanel knoepfe = new FlowLayoutPanel { AutoSize = true };
                knoepfe.Controls.AddRange(new Control[] { cmdOk, cmdAbbruch });
                pnl.Controls.Add(knoepfe);
                frm.Controls.Add(pnl);
                // Enter confirms and Escape cancels; each button's DialogResult closes the form.
                frm.AcceptButton = cmdOk;
                frm.CancelButton = cmdAbbruch;
                // OK returns the entered text, even an empty one. Cancel, Escape or the close box
                // all return null.
                return frm.ShowDialog() == DialogResult.OK ? txtPin.Text : null;
            }
        }
    }
}
