// Plain stand-in for the EBICS library Subsembly.EBICS, not the library itself: changes the PIN
// of a contact's key file (old PIN, new PIN twice); nothing goes to the bank.
using System.IO;
using System.Windows.Forms;

namespace Subsembly.EBICS
{
    public class EbicsChangePasswordForm : Form
    {
        private readonly TextBox txtAlt = new TextBox { Width = 220, UseSystemPasswordChar = true };
        private readonly TextBox txtNeu = new TextBox { Width = 220, UseSystemPasswordChar = true };
        private readonly TextBox txtNeu2 = new TextBox { Width = 220, UseSystemPasswordChar = true };

        private EbicsChangePasswordForm(string title)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(10);
            TableLayoutPanel tbl = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill };
            tbl.Controls.Add(new Label { Text = "Bisherige PIN", AutoSize = true, Anchor = AnchorStyles.Left });
            tbl.Controls.Add(txtAlt);
            tbl.Controls.Add(new Label { Text = "Neue PIN", AutoSize = true, Anchor = AnchorStyles.Left });
            tbl.Controls.Add(txtNeu);
            tbl.Controls.Add(new Label { Text = "Neue PIN wiederholen", AutoSize = true, Anchor = AnchorStyles.Left });
            tbl.Controls.Add(txtNeu2);
            Button cmdOk = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cmdAbbruch = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel };
            FlowLayoutPanel knoepfe = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Fill };
            knoepfe.Controls.AddRange(new Control[] { cmdAbbruch, cmdOk });
            tbl.Controls.Add(knoepfe);
            tbl.SetColumnSpan(knoepfe, 2);
            Controls.Add(tbl);
            AcceptButton = cmdOk;
            CancelButton = cmdAbbruch;
        }

        /// <summary>Asks for the PINs and writes the key file under the new one; false when cancelled.</summary>
        public static bool ChangePassword(IWin32Window owner, string title, EbicsContact contact)
        {
            if (contact == null || !File.Exists(contact.KeyFilePath))
            {
                MessageBox.Show(owner, "Die Schlüsseldatei des Zugangs wurde nicht gefunden.", title);
                return false;
            }
            using EbicsChangePasswordForm frm = new EbicsChangePasswordForm(title);
            while (frm.ShowDialog(owner) == DialogResult.OK)
            {
                if (frm.txtNeu.Text.Length < 5 || frm.txtNeu.Text != frm.txtNeu2.Text)
                {
                    MessageBox.Show(frm, "Die neue PIN muss mindestens 5 Zeichen haben und zweimal gleich eingegeben werden.", title);
                    continue;
                }
                EbicsKeyFile keys = EbicsKeyFile.Open(contact.KeyFilePath, frm.txtAlt.Text);
                if (keys == null)
                {
                    MessageBox.Show(frm, "Die bisherige PIN ist falsch.", title);
                    continue;
                }
                keys.ChangePin(frm.txtNeu.Text);
                keys.Release();
                return true;
            }
            return false;
        }
    }
}
