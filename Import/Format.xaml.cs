using System.Collections.Generic;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Import
{
    /// <summary>
    /// Seite Format: die Formate, die eine Importart liest; gespeichert als "Nummer\0Name".
    /// </summary>
    public partial class Format : MibelixWizardPage
    {
        public Format()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Umsätze aus CSV, QIF, MT940, OFX und CAMT, Zahlungen aus SEPA-XML und CSV, die übrigen
        /// aus CSV; das erste ist gewählt.
        /// </summary>
        public void SetFormate(Global.eImport art)
        {
            List<Global.eFormat> l = new List<Global.eFormat>();
            if (art == Global.eImport.Umsätze)
                l.AddRange(new[] { Global.eFormat.CSV, Global.eFormat.MT940, Global.eFormat.CAMT, Global.eFormat.QIF, Global.eFormat.OFX });
            else if (art == Global.eImport.Zahlung)
                l.AddRange(new[] { Global.eFormat.XML, Global.eFormat.CSV });
            else
                l.Add(Global.eFormat.CSV);
            lstFormat.ItemsSource = l;
            SetFormat(((int)l[0]).ToString());
        }

        /// <summary>
        /// Wählt das Format, dessen Nummer vor dem '\0' steht; die Einstellung für den
        /// Dateinamen folgt ihm.
        /// </summary>
        public void SetFormat(string sFormat)
        {
            Global.gFormat = (Global.eFormat)MibelixProcs.StringToInt(sFormat.Split('\0')[0]);
            lstFormat.SelectedItem = Global.gFormat;
            switch (Global.gFormat)
            {
                case Global.eFormat.MT940: Global.gSylenoPathFlag = MibelixOption.mibelixSettings.ImMT940File; break;
                case Global.eFormat.CAMT: Global.gSylenoPathFlag = MibelixOption.mibelixSettings.ImCAMTFile; break;
                // QIF und OFX teilen sich die Einstellung (Dateien aus anderen Finanzprogrammen)
                case Global.eFormat.QIF:
                case Global.eFormat.OFX: Global.gSylenoPathFlag = MibelixOption.mibelixSettings.ImQIFFile; break;
                case Global.eFormat.XML: Global.gSylenoPathFlag = MibelixOption.mibelixSettings.ImXMLFile; break;
                default: Global.gSylenoPathFlag = MibelixOption.mibelixSettings.ImCSVFile; break;
            }
        }

        public string GetFormat()
        {
            return ((int)Global.gFormat).ToString() + "\0" + Global.gFormat.ToString();
        }

        public override bool Plausi()
        {
            if (lstFormat.SelectedItem == null) return false;
            SetFormat(((int)(Global.eFormat)lstFormat.SelectedItem).ToString());
            return true;
        }
    }
}
