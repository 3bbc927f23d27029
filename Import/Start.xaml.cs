using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Import
{
    /// <summary>
    /// Erste Seite des Import-Assistenten: die Art des Imports oder ein gespeicherter Import.
    /// </summary>
    public partial class Start : MibelixWizardPage
    {
        public Start()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Der Weg zu den gespeicherten Importen ist nur offen, wenn es welche gibt.
        /// </summary>
        public void EnableGespImport(bool bEnable)
        {
            rbGesp.IsEnabled = bEnable;
            if (!bEnable && rbGesp.IsChecked == true) rbUms.IsChecked = true;
        }

        public bool IsGespImport
        {
            get { return rbGesp.IsChecked == true; }
        }

        /// <summary>
        /// Übernimmt die Art und baut die folgenden Seiten für sie.
        /// </summary>
        public override bool Plausi()
        {
            if (rbZahlungen.IsChecked == true) Global.gImport = Global.eImport.Zahlung;
            else if (rbEmpf.IsChecked == true) Global.gImport = Global.eImport.Empfänger;
            else if (rbMandat.IsChecked == true) Global.gImport = Global.eImport.Mandat;
            else if (rbKat.IsChecked == true) Global.gImport = Global.eImport.Kategorien;
            else if (rbOPOS.IsChecked == true) Global.gImport = Global.eImport.OPOS;
            else if (rbDepot.IsChecked == true) Global.gImport = Global.eImport.Depot;
            else if (rbDepotUms.IsChecked == true) Global.gImport = Global.eImport.DepotUms;
            else if (rbUms.IsChecked == true) Global.gImport = Global.eImport.Umsätze;
            Global.gfrmImport.SetImport();
            return true;
        }
    }
}
