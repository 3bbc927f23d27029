using System.Collections.Generic;
using System.IO;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Exe.Layout
{
    /// <summary>
    /// Die Layouts zur Wahl: Standard, die Dateien in Layouts und das eigene Layout.
    /// </summary>
    public partial class pageLayoutWahl : MibelixWizardPage
    {
        private pageLayoutFarben mFarben;

        public pageLayoutWahl()
        {
            InitializeComponent();
            List<KeyValuePair<string, string>> l = new List<KeyValuePair<string, string>>();
            l.Add(new KeyValuePair<string, string>("Standard", "Standard"));
            if (Directory.Exists(MibelixOption.Paths.Layouts))
            {
                foreach (string f in Directory.GetFiles(MibelixOption.Paths.Layouts, "*.ac9"))
                {
                    string s = Path.GetFileNameWithoutExtension(f);
                    if (s != "Standard" && s != LayoutWizard.EIGENES_LAYOUT) l.Add(new KeyValuePair<string, string>(s, s));
                }
            }
            l.Add(new KeyValuePair<string, string>(LayoutWizard.EIGENES_LAYOUT, "Eigenes Layout"));
            lstLayouts.ItemsSource = l;
            lstLayouts.SelectedValue = MibelixOption.Setting.Layout;
            if (lstLayouts.SelectedIndex < 0) lstLayouts.SelectedIndex = 0;
        }

        public void Init(pageLayoutFarben farben)
        {
            mFarben = farben;
        }

        /// <summary>
        /// Der Name des gewählten Layouts (Dateiname ohne .ac9).
        /// </summary>
        public string Layout
        {
            get { return (string)lstLayouts.SelectedValue; }
        }

        /// <summary>
        /// Die Farbseite zeigt die Farben des gewählten Layouts; ändern lassen sich nur die eigenen.
        /// </summary>
        public override bool Plausi()
        {
            mFarben.Zeige(Layout, Layout == LayoutWizard.EIGENES_LAYOUT);
            return true;
        }
    }
}
