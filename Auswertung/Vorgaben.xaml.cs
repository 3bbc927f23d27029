/*
 * Wizard page for how an evaluation is presented. OnLoad copies the settings in Global.gAusw into
 * the controls, and Plausi writes the controls back into the same object. The chart options travel
 * as the semicolon-separated GraphSettings string: OnLoad reads its parts 2 to 5, and Plausi
 * rebuilds the string through MibelixChart.LookAndFeel. SetColumns fills the column choice and can
 * be called again later to switch between comparison and other variants.
 */
using System.Windows;
using System.Windows.Controls;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Auswertung
{
    /// <summary>
    /// Seite Darstellung des Assistenten: die Spalten (Zeiträume), die Grafik und was die
    /// Tabelle zeigt.
    /// </summary>
    public partial class Vorgaben : MibelixWizardPage
    {
        public Vorgaben()
        {
            InitializeComponent();
            // The page starts with the non-comparison list, so the entry for value 0 is offered
            // until SetColumns(true) is called.
            SetColumns(false);
        }

        /// <summary>
        /// Die Spalten zur Wahl: ein Vergleich braucht mehrere Zeiträume, die anderen Varianten
        /// können auch den ganzen Zeitraum in einer Spalte zeigen.
        /// </summary>
        public void SetColumns(bool bVergleich)
        {
            cboDarstellung.Items.Clear();
            // With bVergleich the loop starts at 1, so value 0 is left out of the list; every
            // value up to and including Monat is added.
            for (int i = bVergleich ? 1 : 0; i <= (int)Global.eDarstellung.Monat; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = clsAuswertung.GetZusammenfassung(i.ToString());
                // The Tag keeps the enum value so that Plausi can read the choice back without
                // parsing the text.
                item.Tag = (Global.eDarstellung)i;
                cboDarstellung.Items.Add(item);
                if (Global.gAusw != null && Global.gAusw.Darstellung == (Global.eDarstellung)i) cboDarstellung.SelectedItem = item;
            }
            // If gAusw is null or its Darstellung is not in the list, the last entry (Monat) is
            // selected.
            if (cboDarstellung.SelectedIndex < 0) cboDarstellung.SelectedIndex = cboDarstellung.Items.Count - 1;
        }

        public override bool OnLoad()
        {
            AuswData a = Global.gAusw;
            string[] s = a.GraphSettings.Split(';');
            bool bKat = a.Variante == Global.eVariante.Ein || a.Variante == Global.eVariante.Aus;
            // A string with fewer than six parts gets defaults; part 2 (chart type) defaults to 2
            // for Ein or Aus and to 0 otherwise.
            if (s.Length < 6) s = new[] { "0", "1", bKat ? "2" : "0", "1", "1", "0" };
            cboGrafik.SelectedIndex = s[2].StringToInt();
            // Part 3 is stored inverted: "0" means black and white is checked.
            chkSW.IsChecked = s[3] == "0";
            chkLegende.IsChecked = s[4] == "1";
            chkBeschriftung.IsChecked = s[5] == "1";
            chkNurSumme.IsChecked = a.NurSumme;
            chkNull.IsChecked = a.NullAnzeigen;
            chkHauptKat.IsChecked = a.HauptKatSumme;
            chkNotizen.IsChecked = a.Notizen;
            chkNoSaldo.IsChecked = a.NoSaldo;

            // bKat is widened only after the chart default above, so the category comparison
            // variants show the main-category option but keep chart default 0.
            bKat = bKat || a.Variante == Global.eVariante.KategorieVergleich || a.Variante == Global.eVariante.KategorieUmsätze;
            chkHauptKat.Visibility = bKat ? Visibility.Visible : Visibility.Collapsed;
            chkNotizen.Visibility = a.AnzeigeUms ? Visibility.Visible : Visibility.Collapsed;
            cboDarstellung.IsEnabled = !a.AnzeigeUms;
            return true;
        }

        public override bool Plausi()
        {
            AuswData a = Global.gAusw;
            ComboBoxItem item = cboDarstellung.SelectedItem as ComboBoxItem;
            if (item != null) a.Darstellung = (Global.eDarstellung)item.Tag;
            a.NurSumme = chkNurSumme.IsChecked.Value;
            a.NullAnzeigen = chkNull.IsChecked.Value;
            a.HauptKatSumme = chkHauptKat.IsChecked.Value;
            a.Notizen = chkNotizen.IsChecked.Value;
            // NoSaldo is stored only for EinAus; for any other variant it becomes false whatever
            // the checkbox shows.
            a.NoSaldo = chkNoSaldo.IsChecked.Value && a.Variante == Global.eVariante.EinAus;

            MibelixChart chart = new MibelixChart();
            chart.ChartTypeAsInt = cboGrafik.SelectedIndex;
            chart.BlackAndWhite = chkSW.IsChecked.Value;
            chart.ShowLegend = chkLegende.IsChecked.Value;
            chart.ShowLabels = chkBeschriftung.IsChecked.Value;
            a.GraphSettings = chart.LookAndFeel(a);
            return true;
        }
    }
}
