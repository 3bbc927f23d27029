/*
 * A modal window that asks for a PIN. The constructor stores the bank id, prompt text and medium,
 * and Window_Loaded fills the labels with fallbacks. OK accepts only a non-empty password and
 * copies it to PIN with Result true; Cancel clears both. Callers read Result and PIN after the
 * window has closed.
 */
using System.Windows;

namespace Mibelix.Syleno.Send
{
    /// <summary>
    /// PIN-Eingabe für einen Zugang oder ein Sicherheitsmedium: Text der Anfrage (oder die Fehlermeldung
    /// der Bank) und das Medium; Result und PIN nach dem Schließen.
    /// </summary>
    public partial class frmPIN : Window
    {
        private readonly int mBankId;
        private readonly string mText;
        private readonly string mMedium;

        public bool Result { get; private set; }
        public string PIN { get; private set; } = "";

        public frmPIN(int BankId, string Text, string Medium)
        {
            mBankId = BankId;
            // Null becomes "" so the comparisons with "" in Window_Loaded need no null checks.
            mText = Text ?? "";
            mMedium = Medium ?? "";
            InitializeComponent();
            // WPF throws if Owner is set to a window that has not been shown, hence the IsLoaded
            // check.
            if (Global.Owner != null && Global.Owner.IsLoaded) Owner = Global.Owner;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // A missing BankSend or an unknown id leaves bank null, and the title falls back to
            // "PIN-Eingabe".
            clsBank bank = Global.BankSend == null ? null : Global.BankSend.ItemByid(mBankId);
            tbBank.Text = bank == null || bank.BankName == "" ? "PIN-Eingabe" : bank.BankName;
            tbText.Text = mText != "" ? mText : "Bitte geben Sie die PIN ein:";
            tbMedium.Text = mMedium;
            pwdPIN.Focus();
        }

        private void cmdOk_Click(object sender, RoutedEventArgs e)
        {
            // An empty password keeps the window open and returns focus to the field.
            if (pwdPIN.Password == "")
            {
                pwdPIN.Focus();
                return;
            }
            PIN = pwdPIN.Password;
            Result = true;
            Close();
        }

        private void cmdCancel_Click(object sender, RoutedEventArgs e)
        {
            PIN = "";
            Result = false;
            Close();
        }
    }
}
