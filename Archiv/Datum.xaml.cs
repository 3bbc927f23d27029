using System;
using System.Linq;
using System.Windows;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Archiv
{
    /// <summary>
    /// Bis wann archiviert wird (gDatumBis), ob die Daten die Datenbank verlassen (gEntfern) und
    /// ob vorher eine Sicherungskopie entsteht (gSichern). NewArchive und AddToArchive nehmen die
    /// Daten aller Konten bis zu diesem Datum; ins Archiv kommen dazu alle Konten (gKontoIDs) und
    /// ihre Zugänge (gBankIDs).
    /// </summary>
    public partial class Datum : MibelixWizardPage
    {
        public Datum()
        {
            InitializeComponent();
            dpDatum.SelectedDate = new DateTime(DateTime.Today.Year, 1, 1);
        }

        public override bool Plausi()
        {
            if (dpDatum.SelectedDate == null)
            {
                MessageBox.Show("Bitte wählen Sie ein Datum.", "Daten archivieren", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            Global.gDatumBis = dpDatum.SelectedDate.Value;
            Global.gKontoIDs = Global.gKonten.Items.Select(k => k.KontoID).ToList();
            Global.gBankIDs = Global.gKonten.Items.Select(k => k.BankID).Distinct().ToList();
            Global.gEntfern = chkEntfern.IsChecked == true;
            Global.gSichern = chkSichern.IsChecked == true;
            return true;
        }
    }
}
