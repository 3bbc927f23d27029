/*
 * Edits, for CSV files, the clsProfil that maps each field to a column, together with the
 * separator, the count of header lines and the date format; a saved profile can be picked from
 * cbProfil. OnLoad keeps the current profile if its type matches the import type. Otherwise it
 * starts a new one and, unless mbAllocateFields is set, guesses the columns from the first line of
 * Global.gDateiname. Zeigen copies the profile into the controls, and Plausi copies them back,
 * saves the profile into Global.ProfilID and then calls Datei.Parse, which reads Profil. Other
 * formats skip the mapping and are parsed directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Syleno.Parser;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Import
{
    /// <summary>
    /// Seite Felder: die Zuordnung der CSV-Spalten zu den Feldern (clsProfil), gespeichert, damit
    /// ein gespeicherter Import sie wieder findet. Andere Formate brauchen keine; die Seite liest
    /// beim Weitergehen die Datei.
    /// </summary>
    public partial class Felder : MibelixWizardPage
    {
        /// <summary>
        /// Eine Zeile der Zuordnung.
        /// </summary>
        public class clsFeld
        {
            public string Feld { get; set; }
            /// <summary>
            /// The column is counted from 1, and 0 means no column, as lblInfo tells the user and
            /// Zuordnen stores it.
            /// </summary>
            public int Spalte { get; set; }
        }

        /// <summary>
        /// This flag is true while OnLoad fills cbProfil, so cbProfil_SelectionChanged ignores the
        /// selection changes made by the code.
        /// </summary>
        private bool mbFuellen;

        /// <summary>Die Zuordnung, mit der eine CSV-Datei gelesen wird.</summary>
        public clsProfil Profil { get; private set; }

        public Felder()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Nimmt die gespeicherte Zuordnung sID; ohne (0) gilt die Reihenfolge der Felder. false,
        /// wenn es sie nicht mehr gibt.
        /// </summary>
        public bool SetProfile(string sID)
        {
            int id = MibelixProcs.StringToInt(sID);
            // Both are cleared first, so a failed or empty ID leaves no earlier mapping behind; an
            // ID of 0 or less counts as success without a profile.
            Global.ProfilID = 0;
            Profil = null;
            if (id <= 0) return true;
            Profil = clsProfil.Laden(Global.gDB, id);
            if (Profil == null)
            {
                string s = "Die Feldzuordnung des gespeicherten Imports gibt es nicht mehr.";
                if (Global.IsAutoImport) Log.Add("Import: " + s);
                else MessageBox.Show(s, "Import", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            Global.ProfilID = id;
            return true;
        }

        public override bool OnLoad()
        {
            bool bCsv = Global.gFormat == Global.eFormat.CSV;
            spProfil.Visibility = bCsv ? Visibility.Visible : Visibility.Collapsed;
            grdFelder.Visibility = spProfil.Visibility;
            lblInfo.Text = bCsv ? "In welcher Spalte der CSV-Datei steht welches Feld? (1 = erste Spalte, 0 = keine)"
                                : "Das Format " + Global.gFormat.ToString() + " braucht keine Zuordnung der Felder. Mit 'Weiter' wird die Datei gelesen.";
            if (!bCsv) return true;
            // A profile set by SetProfile or left from an earlier visit is kept as long as it
            // belongs to the same import type.
            if (Profil == null || Profil.Art != Global.gImport)
            {
                Profil = new clsProfil(Global.gImport);
                Profil.Name = "Import " + Global.gImport.ToString();
                if (!Import.mbAllocateFields) Zuordnen();
            }
            mbFuellen = true;
            List<KeyValuePair<int, string>> l = clsProfil.Liste(Global.gDB, Global.gImport);
            // Key 0 "(neu)" stays at index 0. The loop starts at 1 and selects the entry whose key
            // equals Profil.ID, so with no match "(neu)" remains selected.
            l.Insert(0, new KeyValuePair<int, string>(0, "(neu)"));
            cbProfil.ItemsSource = l;
            cbProfil.DisplayMemberPath = "Value";
            cbProfil.SelectedIndex = 0;
            for (int i = 1; i < l.Count; i++)
            {
                if (l[i].Key == Profil.ID) cbProfil.SelectedIndex = i;
            }
            mbFuellen = false;
            Zeigen();
            return true;
        }

        /// <summary>
        /// Ordnet die Felder den Spalten zu, deren Überschrift (erste Zeile der Datei) sie nennt.
        /// </summary>
        private void Zuordnen()
        {
            // Without the file, the new profile keeps its defaults and no columns are guessed.
            if (!File.Exists(Global.gDateiname)) return;
            string sKopf;
            using (StreamReader sr = new StreamReader(Global.gDateiname, true))
            {
                sKopf = sr.ReadLine() ?? "";
            }
            // Semicolon wins over tab, and tab over comma. For example, "Datum;Betrag,EUR" gives
            // ';'.
            Profil.Trenner = sKopf.Contains(";") ? ';' : (sKopf.Contains("\t") ? '\t' : ',');
            List<string[]> lKopf = new MibelixCSV(sKopf, Profil.Trenner, 0).Zeilen;
            string[] aKopf = lKopf.Count > 0 ? lKopf[0] : new string[0];
            foreach (string sFeld in clsProfil.Felder(Global.gImport))
            {
                for (int i = 0; i < aKopf.Length; i++)
                {
                    // A header and a field match when either one contains the other, ignoring
                    // case, and empty headers are skipped. For example, header "Buchungsdatum"
                    // matches field "Datum", and the third column found this way is stored as 3.
                    // Only the first matching column counts.
                    if (aKopf[i] != "" && (aKopf[i].IndexOf(sFeld, StringComparison.OrdinalIgnoreCase) >= 0 || sFeld.IndexOf(aKopf[i], StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        Profil.Spalten[sFeld] = i + 1;
                        break;
                    }
                }
            }
        }

        private void Zeigen()
        {
            txtProfilName.Text = Profil.Name;
            // A tab is shown as "TAB", and Plausi turns "TAB" back into '\t'.
            txtTrenner.Text = Profil.Trenner == '\t' ? "TAB" : Profil.Trenner.ToString();
            txtKopf.Text = Profil.Kopfzeilen.ToString();
            txtDatum.Text = Profil.Datumsformat;
            List<clsFeld> l = new List<clsFeld>();
            foreach (string sFeld in clsProfil.Felder(Global.gImport))
            {
                int i;
                // TryGetValue leaves i at 0 for an unmapped field, so the field shows as having no
                // column.
                Profil.Spalten.TryGetValue(sFeld, out i);
                l.Add(new clsFeld { Feld = sFeld, Spalte = i });
            }
            grdFelder.ItemsSource = l;
        }

        private void cbProfil_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (mbFuellen || cbProfil.SelectedItem == null) return;
            // Choosing "(neu)" keeps the settings on screen and only sets the profile's ID to 0.
            if (cbProfil.SelectedIndex == 0)
            {
                Profil.ID = 0;
                return;
            }
            clsProfil p = clsProfil.Laden(Global.gDB, ((KeyValuePair<int, string>)cbProfil.SelectedItem).Key);
            // If the saved profile can no longer be loaded, the current one stays.
            if (p == null) return;
            Profil = p;
            Zeigen();
        }

        /// <summary>
        /// Speichert die Zuordnung (die gewählte oder eine neue) und liest die Datei.
        /// </summary>
        public override bool Plausi()
        {
            // For any format other than CSV, no profile applies, so ProfilID is 0 and the file is
            // read at once.
            if (Global.gFormat != Global.eFormat.CSV)
            {
                Global.ProfilID = 0;
                return Global.gfrmImport.d.Parse();
            }
            // This commits an edit still open in a cell, so the typed column reaches the clsFeld
            // list read below.
            grdFelder.CommitEdit(DataGridEditingUnit.Row, true);
            Profil.Name = txtProfilName.Text.Trim() != "" ? txtProfilName.Text.Trim() : "Import " + Global.gImport.ToString();
            // An empty box falls back to ';', and "TAB" becomes a tab; otherwise only the first
            // character counts.
            Profil.Trenner = txtTrenner.Text == "TAB" ? '\t' : (txtTrenner.Text.Length > 0 ? txtTrenner.Text[0] : ';');
            Profil.Kopfzeilen = MibelixProcs.StringToInt(txtKopf.Text);
            // An empty date format becomes "dd.MM.yyyy".
            Profil.Datumsformat = txtDatum.Text.Trim() != "" ? txtDatum.Text.Trim() : "dd.MM.yyyy";
            foreach (clsFeld f in (List<clsFeld>)grdFelder.ItemsSource) Profil.Spalten[f.Feld] = f.Spalte;
            // The ID returned by Speichern becomes Global.ProfilID. Parse then reads fe.Profil.
            Global.ProfilID = Profil.Speichern(Global.gDB);
            return Global.gfrmImport.d.Parse();
        }
    }
}
