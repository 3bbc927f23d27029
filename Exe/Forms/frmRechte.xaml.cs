/*
 * Lets a restricted user change their password and, once the database password has been given,
 * their rights per account. EditUser loads the stored password and rights text through
 * clsBenutzerRechte, turns the text into one set of account IDs per right, and shows the window
 * modally. The list of rights is rebuilt for each chosen account from Recht objects that edit
 * those sets directly. OK writes the password and the rights back as text and reloads the rights
 * in effect.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Exe.Forms
{
    /// <summary>
    /// Passwort und Rechte eines eingeschränkten Benutzers (Tabelle Benutzer, siehe
    /// clsBenutzerRechte). Das Passwort ändert der Benutzer selbst; die Rechte nur, wer das
    /// Passwort der Datenbank kennt. Danach gelten die neuen Rechte (MibelixOption.Rechte).
    /// </summary>
    public partial class frmRechte : Window
    {
        /// <summary>
        /// Ein Recht für das gewählte Konto (0 = alle Konten).
        /// </summary>
        public class Recht
        {
            /// <summary>
            /// The set is the same instance held in mRechte, so changing Erlaubt changes what
            /// btnOK_Click saves.
            /// </summary>
            private readonly HashSet<int> mKonten;
            private readonly int mKontoID;

            public Recht(string sTitel, HashSet<int> konten, int iKontoID)
            {
                Titel = sTitel;
                mKonten = konten;
                mKontoID = iKontoID;
            }

            public string Titel { get; private set; }

            public bool Erlaubt
            {
                // A right counts as granted for the chosen account only if that account's ID is in
                // the set; choosing "(alle Konten)" looks up 0.
                get { return mKonten.Contains(mKontoID); }
                set
                {
                    if (value) mKonten.Add(mKontoID);
                    else mKonten.Remove(mKontoID);
                }
            }
        }

        /// <summary>
        /// Defines which rights are offered and their labels; EditUser makes sure each of these
        /// keys has a set in mRechte.
        /// </summary>
        private static readonly Dictionary<MibelixOption.mibelixRights, string> TITEL = new Dictionary<MibelixOption.mibelixRights, string>
        {
            { MibelixOption.mibelixRights.KONTOUMSATZ, "Umsätze ansehen" },
            { MibelixOption.mibelixRights.UMSATZBESTELLEN, "Umsätze bestellen" },
            { MibelixOption.mibelixRights.ListSaldo, "Salden in Listen" },
            { MibelixOption.mibelixRights.ListUmsatz, "Umsätze in Listen" },
            { MibelixOption.mibelixRights.SenderHis, "Gesendete Aufträge" },
            { MibelixOption.mibelixRights.SenderState, "Offene Aufträge senden" },
            { MibelixOption.mibelixRights.ShowKontoStand, "Kontostand anzeigen" },
            { MibelixOption.mibelixRights.SplitBuchung, "Splitbuchungen" },
            { MibelixOption.mibelixRights.UmsSuche, "Umsätze suchen" },
            { MibelixOption.mibelixRights.knAuftrNeu, "Aufträge anlegen" },
            { MibelixOption.mibelixRights.knPlanLoes, "Daueraufträge und Planungen" },
            { MibelixOption.mibelixRights.knSaldo, "Saldo" },
            { MibelixOption.mibelixRights.mibelixRightAbruf, "Abruf bei der Bank" },
            { MibelixOption.mibelixRights.mibelixRightEinzelAuftrag, "Einzelaufträge" },
            { MibelixOption.mibelixRights.mibelixRightManueller, "Manuelle Buchungen" }
        };

        private readonly Connection mDB = User.Db;
        private string mName = "";
        /// <summary>
        /// Maps each right to the account IDs it is granted for, with 0 standing for all accounts.
        /// </summary>
        private Dictionary<MibelixOption.mibelixRights, HashSet<int>> mRechte;
        private bool mbGespeichert;

        public frmRechte()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Zeigt den Eintrag von sName; wahr, wenn er gespeichert wurde.
        /// </summary>
        public bool EditUser(string sName)
        {
            mName = sName ?? "";
            string sPwd, sRechte;
            clsBenutzerRechte.Laden(mDB, mName, out sPwd, out sRechte);
            mRechte = clsBenutzerRechte.Lesen(sRechte);
            foreach (MibelixOption.mibelixRights r in TITEL.Keys)
            {
                // Rights missing from the stored text get an empty set, so the lookup by key in
                // lstKonten_SelectionChanged finds every key and toggling can add to it.
                if (!mRechte.ContainsKey(r)) mRechte[r] = new HashSet<int>();
            }
            tbName.Text = mName;
            txtPwd.Password = sPwd;
            txtPwd2.Password = sPwd;

            List<KeyValuePair<int, string>> l = new List<KeyValuePair<int, string>>();
            l.Add(new KeyValuePair<int, string>(0, "(alle Konten)"));
            foreach (KontoDaten k in new MibelixKonten(mDB).Items) l.Add(new KeyValuePair<int, string>(k.KontoID, k.ToString()));
            lstKonten.ItemsSource = l;
            // Selecting the first entry builds the list of rights for all accounts before the
            // dialog shows.
            lstKonten.SelectedIndex = 0;

            // Blocks until the window closes; mbGespeichert is set only in btnOK_Click.
            ShowDialog();
            return mbGespeichert;
        }

        private void lstKonten_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedValue is read as the account ID; no selection counts as 0, meaning all
            // accounts.
            int iKontoID = lstKonten.SelectedValue == null ? 0 : (int)lstKonten.SelectedValue;
            List<Recht> l = new List<Recht>();
            foreach (KeyValuePair<MibelixOption.mibelixRights, string> t in TITEL) l.Add(new Recht(t.Value, mRechte[t.Key], iKontoID));
            icRechte.ItemsSource = l;
        }

        private void btnRechte_Click(object sender, RoutedEventArgs e)
        {
            string sDbPwd;
            using (RecordSet rs = new RecordSet("SELECT Passwort FROM Optionen", mDB))
            {
                // With no options row the password is empty, and an empty database password skips
                // the prompt.
                sDbPwd = rs.EOF ? "" : rs.GetValue("Passwort");
            }
            if (sDbPwd.Length > 0 && MibelixOption.InputBox("Bitte geben Sie das Passwort der Datenbank ein:", Title, true) != sDbPwd)
            {
                MibelixOption.MsgBox("Das Passwort ist falsch.", Title);
                return;
            }
            // Unlocks the list of rights and disables the button, so the password is asked for at
            // most once per dialog.
            icRechte.IsEnabled = true;
            btnRechte.IsEnabled = false;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (txtPwd.Password != txtPwd2.Password)
            {
                MibelixOption.MsgBox("Die beiden Passwörter stimmen nicht überein.", Title);
                return;
            }
            // Password and rights are written together; if the rights were not unlocked, their
            // text is the one loaded in EditUser.
            clsBenutzerRechte.Speichern(mDB, mName, txtPwd.Password, clsBenutzerRechte.Text(mRechte));
            // Reloads the rights in effect from what was just stored.
            MibelixOption.Rechte.Laden(mDB, mName);
            mbGespeichert = true;
            Close();
        }
    }
}
