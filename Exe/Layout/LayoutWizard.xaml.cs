using System;
using System.IO;
using System.Windows;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Serialize;

namespace Mibelix.Syleno.Exe.Layout
{
    /// <summary>
    /// Wählt das Farb-Layout des Benutzers: eines der Layouts aller Benutzer (Layouts\*.ac9) oder
    /// das eigene (EigenesLayout.ac9 neben der Optionendatei), dessen Farben der Benutzer selbst
    /// setzt. Result ist wahr, wenn das Layout übernommen wurde.
    /// </summary>
    public partial class LayoutWizard : Window
    {
        public const string EIGENES_LAYOUT = "EigenesLayout";

        private readonly pageLayoutWahl mWahl = new pageLayoutWahl();
        private readonly pageLayoutFarben mFarben = new pageLayoutFarben();

        public bool Result { get; private set; }

        public LayoutWizard()
        {
            InitializeComponent();
            mWahl.Init(mFarben);
            wiz.AddPage("Layout wählen", mWahl, "");
            wiz.AddPage("Farben", mFarben, "Übernehmen");
        }

        private void wiz_BtnCloseClicked(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Ein Layout aller Benutzer liest SetLayout; das eigene schreibt WriteColors neben die
        /// Optionendatei, wo SetLayout und die Anmeldung es lesen.
        /// </summary>
        private void wiz_BtnFinishClicked(object sender, EventArgs e)
        {
            MibelixSerializer ser = MibelixOption.Serializer;
            string sLayout = mWahl.Layout;
            if (sLayout == EIGENES_LAYOUT)
            {
                ser.CurUser.Option.Setting.Layout = EIGENES_LAYOUT;
                ser.Colors = mFarben.Farben;
                ser.WriteColors(Path.GetDirectoryName(ser.AppData) + Path.DirectorySeparatorChar);
            }
            else
            {
                // Ohne Datei gelten die Standardfarben, nicht die des bisherigen Layouts.
                ser.Colors = new MibelixColors();
                ser.SetLayout(sLayout);
            }
            ser.Write();
            Result = true;
            wiz.CloseAllPages();
            Close();
        }
    }
}
