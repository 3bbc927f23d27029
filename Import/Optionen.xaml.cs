/*
 * Shows the options for statement and payment imports and writes the data that was read when the
 * page is left. OnLoad switches the panels by import kind. Plausi stores the rule-matching flag
 * and, unless a saved import is being edited, calls Write with a confirmation prompt. Write takes
 * the account from the Konto page and hands payments or statements to clsImport, and
 * Vorschau.Write also calls it without a prompt. Errors go to Global.gsInfo and then to the log or
 * a message box.
 */
using System;
using System.Windows;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Import
{
    /// <summary>
    /// Seite Optionen der Umsätze und Zahlungen; Write schreibt sie in die Datenbank.
    /// </summary>
    public partial class Optionen : MibelixWizardPage
    {
        public Optionen()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Zeigt die Optionen der Importart mit den Werten des (gespeicherten) Imports.
        /// </summary>
        public void ShowOptions()
        {
            bool bZahl = Global.gImport == Global.eImport.Zahlung;
            spZahl.Visibility = bZahl ? Visibility.Visible : Visibility.Collapsed;
            spUms.Visibility = bZahl ? Visibility.Collapsed : Visibility.Visible;
            chkRegel.IsChecked = Global.gbRegelAbgleich;
            // The execution date defaults to tomorrow only when none is set, so a date chosen
            // earlier stays when the page is shown again.
            if (dtAm.SelectedDate == null) dtAm.SelectedDate = DateTime.Today.AddDays(1);
        }

        public override bool OnLoad()
        {
            ShowOptions();
            return true;
        }

        public override bool Plausi()
        {
            Global.gbRegelAbgleich = chkRegel.IsChecked == true;
            // While a saved import is being edited only its settings are kept, so nothing is
            // written and the page passes.
            return Global.gbChangeGespImport || Write(true);
        }

        /// <summary>
        /// Schreibt die gelesenen Umsätze in das gewählte Konto oder legt die Zahlungen als
        /// offene Aufträge an; mit bFragen erst nach Rückfrage. Umsätze aus MT940, die Vorschau.Write
        /// schon in die Konten der Datei schrieb, bleiben.
        /// </summary>
        public bool Write(bool bFragen)
        {
            try
            {
                int KontoID = Global.gfrmImport.k.GetKontoID("", "");
                if (Global.gImport == Global.eImport.Zahlung)
                {
                    // gAuftraege holds transfers at [0] and direct debits at [1], and the prompt
                    // counts both.
                    int n = Global.gAuftraege[0].Count + Global.gAuftraege[1].Count;
                    if (bFragen && MessageBox.Show(n.ToString() + " Zahlungen als offene Aufträge anlegen?", "Import", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        return false;
                    // Falls back to tomorrow if the date picker is empty, the same default
                    // ShowOptions sets.
                    DateTime dAm = dtAm.SelectedDate ?? DateTime.Today.AddDays(1);
                    clsImport.SchreibeAuftraege(Global.gDB, KontoID, Global.gbAutoKonto, rbSammel.IsChecked == true, rbLas.IsChecked == true,
                        cbTyp.SelectedIndex, MibelixProcs.ConvDate2Hbci(dAm), Global.gfrmImport.d.txtCopy.Text, Global.gfrmImport.d.Dateien());
                }
                else
                {
                    // Vorschau.Write already wrote MT940 statements using the accounts named in
                    // the file; only when it set gbOptionRemoved because one of those accounts is
                    // missing do they go to the chosen account here.
                    if (Global.gFormat == Global.eFormat.MT940 && Global.gbAutoKonto && !Global.gbOptionRemoved) return true;
                    // KontoID 0 means no row is selected on the Konto page.
                    if (KontoID == 0)
                    {
                        Meldung("Nicht jedes Konto der Datei steht im Programm: bitte wählen Sie das Konto.");
                        return false;
                    }
                    if (bFragen && MessageBox.Show(Global.gUmsaetze.Count.ToString() + " Umsätze importieren?", "Import", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        return false;
                    // Passes false, where Vorschau.Write passes true for MT940 statements whose
                    // accounts come from the file.
                    clsImport.SchreibeUmsaetze(Global.gDB, KontoID, false);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the clsImport calls ends here, so the page stays open and the
                // message is recorded.
                Meldung("Der Import ist fehlgeschlagen:" + Environment.NewLine + ex.Message);
                return false;
            }
            return true;
        }

        private static void Meldung(string sText)
        {
            Global.gsInfo = sText;
            // An auto import runs without a window, so the message goes to the log instead of a
            // box.
            if (Global.IsAutoImport) Log.Add("Import: " + sText);
            else MessageBox.Show(sText, "Import", MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }
    }
}
