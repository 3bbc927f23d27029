/*
 * Creates a new bank access in the database and then runs the first set-up with the bank. Leaving
 * the bank code field looks up the bank name for display. The set-up button checks the input,
 * creates the record with clsHbSubs.LegeZugangAn and passes the new id to
 * MibelixSend.HbciFirstInit. If that fails, the user chooses whether to keep the record. Result
 * tells the caller whether the set-up succeeded.
 */
using System.Windows;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Exe;
using Mibelix.Syleno.Hbci;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Send
{
    /// <summary>
    /// Einrichtung eines neuen Bankzugangs: Bankleitzahl (Name und Adresse aus dem
    /// Bankleitzahlen-Verzeichnis), Anmeldename, Kunden-ID; danach die Ersteinrichtung mit
    /// der Bank (MibelixSend.HbciFirstInit: Synchronisierung, TAN-Verfahren, Konten aus den UPD).
    /// Result: der Zugang ist eingerichtet.
    /// </summary>
    public partial class frmZugangNeu : Window
    {
        private readonly Connection mDb;

        public bool Result { get; private set; }

        public frmZugangNeu(Connection db)
        {
            mDb = db;
            InitializeComponent();
        }

        private void txtBLZ_LostFocus(object sender, RoutedEventArgs e)
        {
            // An empty name from the lookup is shown as "not in the directory"; this is only a
            // hint and does not block the set-up.
            string name = clsHbSubs.BankName(txtBLZ.Text.Trim());
            tbBank.Text = name != "" ? name : "Bankleitzahl nicht im Verzeichnis";
        }

        private void cmdEinrichten_Click(object sender, RoutedEventArgs e)
        {
            string blz = txtBLZ.Text.Trim();
            // Only the length of the bank code is checked, not its digits, and the customer id may
            // be empty.
            if (blz.Length != 8 || txtBenutzer.Text.Trim() == "")
            {
                MibelixOption.MsgBox("Bitte geben Sie die Bankleitzahl (8 Stellen) und den Anmeldenamen ein.", "Neuer Bankzugang");
                return;
            }
            int bankId = clsHbSubs.LegeZugangAn(mDb, blz, txtBenutzer.Text.Trim(), txtKunde.Text.Trim());
            // A returned id of 0 means no record was created, so there is nothing to set up or
            // delete.
            if (bankId == 0)
            {
                MibelixOption.MsgBox("Für die Bankleitzahl " + blz + " ist keine PIN/TAN-Adresse bekannt.", "Neuer Bankzugang");
                return;
            }
            Log.Add("frmZugangNeu: Zugang " + bankId + " für " + blz + " angelegt");
            MibelixSend send = new MibelixSend();
            Result = send.HbciFirstInit(bankId, mDb, this, false, false, out HbElementTyp falsch);
            // The question is asked only after a failed set-up, because the && short-circuits.
            // Answering Yes keeps the BankDaten row so the set-up can be repeated later.
            if (!Result && MibelixOption.MsgBox("Die Einrichtung des Zugangs ist nicht gelungen. Möchten Sie die eingegebenen Zugangsdaten behalten, "
                + "um die Einrichtung später zu wiederholen?", "Neuer Bankzugang", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                // The record created above is removed by its id through the parameter @p0.
                mDb.Execute("DELETE FROM BankDaten WHERE ID = @p0", bankId);
            }
            // Once a record has been created, the window closes whether or not the set-up
            // succeeded; Result carries the outcome.
            Close();
        }

        private void cmdAbbrechen_Click(object sender, RoutedEventArgs e)
        {
            Result = false;
            Close();
        }
    }
}
