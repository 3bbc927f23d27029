/*
 * Wizard page for the period of an evaluation. OnLoad fills the controls from Global.gAusw, and
 * Plausi validates them and writes them back. The range combo's index is the eBereich value minus
 * 1, and Frei means the free date pair is used.
 */
using System;
using System.Windows;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Auswertung
{
    /// <summary>
    /// Seite Zeitraum des Assistenten: ein Zeitraum vom heutigen Tag aus (rbBereich) oder von
    /// einem Datum bis zu einem anderen (rbVon).
    /// </summary>
    public partial class Zeitraum : MibelixWizardPage
    {
        public Zeitraum()
        {
            InitializeComponent();
            // GetZeitraum with empty dates returns the range names, one for each value 1 to
            // Letzte12Monate.
            for (int i = 1; i <= (int)Global.eBereich.Letzte12Monate; i++)
                cboBereich.Items.Add(clsAuswertung.GetZeitraum(i.ToString(), "", ""));
        }

        public override bool OnLoad()
        {
            AuswData a = Global.gAusw;
            rbVon.IsChecked = a.Bereich == Global.eBereich.Frei;
            rbBereich.IsChecked = a.Bereich != Global.eBereich.Frei;
            // For Frei the combo still preselects Letzte12Monate, so switching to rbBereich shows
            // a valid entry.
            cboBereich.SelectedIndex = a.Bereich == Global.eBereich.Frei ? (int)Global.eBereich.Letzte12Monate - 1 : (int)a.Bereich - 1;
            dpVon.SelectedDate = a.dVon;
            dpBis.SelectedDate = a.dBis;
            chkBisHeute.IsChecked = a.BisString == AuswData.BIS_HEUTE;
            chkAktMonat.IsChecked = a.AktMonth;
            return true;
        }

        public override bool Plausi()
        {
            AuswData a = Global.gAusw;
            a.Bereich = rbVon.IsChecked.Value ? Global.eBereich.Frei : (Global.eBereich)(cboBereich.SelectedIndex + 1);
            a.AktMonth = chkAktMonat.IsChecked.Value;
            a.BisString = chkBisHeute.IsChecked.Value ? AuswData.BIS_HEUTE : "";
            if (a.Bereich == Global.eBereich.Frei)
            {
                // A free range needs a start date, and it needs an end date unless "until today"
                // is checked.
                if (!dpVon.SelectedDate.HasValue || (!dpBis.SelectedDate.HasValue && a.BisString.Length == 0))
                {
                    MessageBox.Show("Bitte geben Sie den Zeitraum an.", "Auswertung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return false;
                }
                a.dVon = dpVon.SelectedDate.Value;
                // An empty end date with "until today" keeps the previous dBis.
                if (dpBis.SelectedDate.HasValue) a.dBis = dpBis.SelectedDate.Value;
            }
            // The order check runs after SetzeZeitraum, so it sees the dates that call leaves in
            // a.
            Global.SetzeZeitraum(a, DateTime.Today);
            if (a.dVon > a.dBis)
            {
                MessageBox.Show("Der Zeitraum endet vor seinem Beginn.", "Auswertung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            return true;
        }
    }
}
