// Plain stand-in for the EBICS library Subsembly.EBICS, not the library itself: the set-up of a
// new bank contact. The form asks for the bank's URL and host ID, the customer (partner) and
// subscriber (user) IDs the bank gave, and the PIN of the new key file; then the keys are made,
// sent to the bank (INI, HIA), and the bank's keys fetched (HPB) and, once the user has compared
// their hashes, accepted.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Subsembly.EBICS.Admin;

namespace Subsembly.EBICS
{
    /// <summary>The folder where the contacts' key files go.</summary>
    public interface IEbicsContactFolder
    {
        string FolderPath { get; }
    }

    public class EbicsWizard
    {
        public const int SchluesselLaenge = 2048;

        private readonly IEbicsContactFolder mFolder;
        private readonly EbicsContact[] mContacts;
        private readonly EbicsTransportWin32 mTransport;
        private readonly StringBuilder mTrace = new StringBuilder();

        public EbicsWizard(IEbicsContactFolder folder, EbicsContact[] contacts, EbicsTransportWin32 transport)
        {
            mFolder = folder;
            mContacts = contacts ?? new EbicsContact[0];
            mTransport = transport ?? new EbicsTransportWin32();
        }

        /// <summary>What was sent and answered, order by order.</summary>
        public string TraceText
        {
            get { return mTrace.ToString(); }
        }

        /// <summary>Why the last set-up failed.</summary>
        public string Fehler { get; private set; } = "";

        /// <summary>Shows the set-up form; the new contact, or null when the user cancels.</summary>
        public EbicsContact NewContact(IWin32Window owner, EbicsContact vorlage, string title)
        {
            using Form frm = new Form { Text = title, FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false,
                StartPosition = FormStartPosition.CenterParent, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Padding = new Padding(10) };
            TableLayoutPanel tbl = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill };
            TextBox Feld(string text, string wert, bool pin = false)
            {
                tbl.Controls.Add(new Label { Text = text, AutoSize = true, Anchor = AnchorStyles.Left });
                TextBox t = new TextBox { Text = wert ?? "", Width = 320, UseSystemPasswordChar = pin };
                tbl.Controls.Add(t);
                return t;
            }
            TextBox txtName = Feld("Bezeichnung", vorlage?.ContactName);
            TextBox txtUrl = Feld("URL der Bank", vorlage?.Url);
            TextBox txtHost = Feld("Host-ID", vorlage?.HostID);
            TextBox txtPartner = Feld("Kunden-ID", vorlage?.PartnerID);
            TextBox txtUser = Feld("Teilnehmer-ID", vorlage?.UserID);
            TextBox txtPin = Feld("PIN der neuen Schlüsseldatei", "", true);
            TextBox txtPin2 = Feld("PIN wiederholen", "", true);
            Button cmdOk = new Button { Text = "Einrichten", DialogResult = DialogResult.OK, AutoSize = true };
            Button cmdAbbruch = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel, AutoSize = true };
            FlowLayoutPanel knoepfe = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
            knoepfe.Controls.AddRange(new Control[] { cmdAbbruch, cmdOk });
            tbl.Controls.Add(knoepfe);
            tbl.SetColumnSpan(knoepfe, 2);
            frm.Controls.Add(tbl);
            frm.AcceptButton = cmdOk;
            frm.CancelButton = cmdAbbruch;

            while (frm.ShowDialog(owner) == DialogResult.OK)
            {
                if (txtPin.Text.Length < 5 || txtPin.Text != txtPin2.Text)
                {
                    MessageBox.Show(frm, "Die PIN muss mindestens 5 Zeichen haben und zweimal gleich eingegeben werden.", title);
                    continue;
                }
                EbicsContact daten = new EbicsContact { ContactName = txtName.Text.Trim(), Url = txtUrl.Text.Trim(), HostID = txtHost.Text.Trim(),
                    PartnerID = txtPartner.Text.Trim(), UserID = txtUser.Text.Trim() };
                Cursor.Current = Cursors.WaitCursor;
                EbicsContact contact = Einrichten(daten, txtPin.Text, hpb => MessageBox.Show(frm,
                    "Bitte vergleichen Sie die Hashwerte der Bankschlüssel mit denen, die Ihre Bank Ihnen mitgeteilt hat:" + Environment.NewLine + Environment.NewLine
                    + "Authentifikation (X002): " + hpb.AuthenticationPubKeyInfo.Hash + Environment.NewLine + Environment.NewLine
                    + "Verschlüsselung (E002): " + hpb.EncryptionPubKeyInfo.Hash + Environment.NewLine + Environment.NewLine
                    + "Stimmen sie überein?", title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes);
                Cursor.Current = Cursors.Default;
                if (contact != null)
                {
                    return contact;
                }
                MessageBox.Show(frm, "Die Einrichtung ist fehlgeschlagen: " + Fehler, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return null;
        }

        /// <summary>
        /// Sets up the contact from its bank data: a new key file (PIN) in the contact folder,
        /// INI and HIA to the bank, then HPB; the bank's keys are accepted when bankschluesselPruefen
        /// says they are right. Null, with Fehler, when the data is incomplete or the bank refused
        /// the keys; the new key file is then removed.
        /// </summary>
        public EbicsContact Einrichten(EbicsContact daten, string pin, Func<EbicsOrderHPB, bool> bankschluesselPruefen)
        {
            Fehler = "";
            if (new[] { daten.Url, daten.HostID, daten.PartnerID, daten.UserID }.Any(string.IsNullOrEmpty))
            {
                Fehler = "URL, Host-ID, Kunden-ID und Teilnehmer-ID müssen angegeben sein.";
                return null;
            }
            if (mContacts.Any(c => c.HostID == daten.HostID && c.PartnerID == daten.PartnerID && c.UserID == daten.UserID))
            {
                Fehler = "Diesen Zugang gibt es schon.";
                return null;
            }
            if (daten.ContactName == "") daten.ContactName = daten.HostID;
            daten.SecurityMediumType = EbicsSecurityMediumType.A005;
            daten.KeyFilePath = Path.Combine(mFolder.FolderPath, daten.PartnerID + "_" + daten.UserID + ".key");
            if (File.Exists(daten.KeyFilePath))
            {
                Fehler = "Die Schlüsseldatei " + daten.KeyFilePath + " gibt es schon.";
                return null;
            }

            EbicsKeyFile keys = EbicsKeyFile.Create(daten.KeyFilePath, pin, SchluesselLaenge);
            try
            {
                EbicsOrder ini = new EbicsOrder("INI") { OrderData = EbicsContact.Bytes(new XElement("PubKeys", keys.PubKey("A005").ToXml())) };
                EbicsOrder hia = new EbicsOrder("HIA") { OrderData = EbicsContact.Bytes(new XElement("PubKeys", keys.PubKey("X002").ToXml(), keys.PubKey("E002").ToXml())) };
                foreach (EbicsOrder order in new[] { ini, hia })
                {
                    daten.Send(order, keys, mTransport);
                    mTrace.Append(order.TransactionTraceText);
                    if (!order.Success)
                    {
                        Fehler = order.OrderType + ": " + order.TechnicalReturnCode + " " + order.BusinessReturnCode;
                        keys.Release();
                        File.Delete(daten.KeyFilePath);
                        return null;
                    }
                }

                // The bank may not have activated the subscriber yet; the keys are then fetched later.
                EbicsOrderHPB hpb = daten.DownloadBankKeys(keys, mTransport);
                mTrace.Append(hpb.TransactionTraceText);
                if (hpb.Success && bankschluesselPruefen(hpb))
                {
                    EbicsAdmin.AcceptBankKeys(daten, hpb.AuthenticationPubKeyInfo, hpb.EncryptionPubKeyInfo);
                }
                return daten;
            }
            finally
            {
                keys.Release();
            }
        }
    }
}
