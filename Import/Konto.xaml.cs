using System.Collections.Generic;
using System.Windows;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Import
{
    /// <summary>
    /// Seite Konto: das Konto, in das die Umsätze, Aufträge, Offenen Posten oder Depotdaten gehen.
    /// </summary>
    public partial class Konto : MibelixWizardPage
    {
        public Konto()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Die Depotkonten (bDepot) oder die übrigen Konten; die Auswahl bleibt, wenn das Konto
        /// wieder dabei ist.
        /// </summary>
        public void FillKontoGrid(bool bDepot)
        {
            int id = GetKontoID("", "");
            List<KontoDaten> l = new List<KontoDaten>();
            foreach (KontoDaten k in new MibelixKonten(Global.gDB).Items)
            {
                if ((k.KontoTyp == mibelixKontoTyp.Depot) == bDepot) l.Add(k);
            }
            grdKonten.ItemsSource = l;
            SetKonto(id.ToString(), chkAutoKonto.IsChecked == true ? "1" : "0");
        }

        /// <summary>
        /// Wählt das Konto sKontoID; sAutoKonto "1" nimmt das Konto aus der Datei.
        /// </summary>
        public void SetKonto(string sKontoID, string sAutoKonto)
        {
            int id = MibelixProcs.StringToInt(sKontoID);
            grdKonten.SelectedItem = null;
            if (grdKonten.ItemsSource != null)
            {
                foreach (KontoDaten k in grdKonten.ItemsSource)
                {
                    if (k.KontoID == id) grdKonten.SelectedItem = k;
                }
            }
            Global.gbAutoKonto = sAutoKonto == "1";
            chkAutoKonto.IsChecked = Global.gbAutoKonto;
        }

        /// <summary>
        /// Ohne Angaben das gewählte Konto (0 ohne Auswahl), sonst das Konto mit dieser
        /// Kontonummer oder IBAN (und BLZ).
        /// </summary>
        public int GetKontoID(string sKontoNr, string sBLZ)
        {
            if (sKontoNr != "") return clsImport.SucheKonto(Global.gDB, sKontoNr, sBLZ);
            KontoDaten k = grdKonten.SelectedItem as KontoDaten;
            return k != null ? k.KontoID : 0;
        }

        /// <summary>
        /// Die Kontenzuordnung aus der Datei gibt es für Umsätze aus MT940 und Zahlungen aus XML.
        /// </summary>
        public override bool OnLoad()
        {
            chkAutoKonto.Visibility = Global.gImport == Global.eImport.Umsätze || Global.gImport == Global.eImport.Zahlung ? Visibility.Visible : Visibility.Collapsed;
            return true;
        }

        public override bool Plausi()
        {
            Global.gbAutoKonto = chkAutoKonto.IsChecked == true && chkAutoKonto.Visibility == Visibility.Visible;
            if (GetKontoID("", "") == 0 && !Global.gbAutoKonto)
            {
                MessageBox.Show("Bitte wählen Sie ein Konto.", "Import", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            return true;
        }
    }
}
