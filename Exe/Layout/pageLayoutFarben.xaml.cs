/*
 * Shows the colour values of a layout as a list of Zeile rows and lets the user edit them.
 * pageLayoutWahl.Plausi calls Zeige with a layout name and whether it may be changed. Zeige takes
 * the colours from the current settings or from a .ac9 XML file and builds one row per eColors
 * value. The colour button edits a row through a WinForms colour dialog, and Farben packs the rows
 * back into a MibelixColors object that the wizard saves.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Serialize;
using Mibelix.Syleno.Wizard;

namespace Mibelix.Syleno.Exe.Layout
{
    /// <summary>
    /// Die Farben eines Layouts; beim eigenen Layout wählt der Benutzer sie (Wert "#AARRGGBB").
    /// </summary>
    public partial class pageLayoutFarben : MibelixWizardPage
    {
        /// <summary>
        /// One colour of the layout. Any change raises notifications for both Wert and Pinsel, so
        /// the bound text and the colour swatch update together.
        /// </summary>
        public class Zeile : INotifyPropertyChanged
        {
            private string mWert = "";

            public event PropertyChangedEventHandler PropertyChanged;

            public SyleNoColors.eColors Typ { get; set; }
            public string Titel { get; set; }
            public bool Aenderbar { get; set; }

            /// <summary>
            /// The setter accepts only strings that ColorConverter can parse. An invalid entry
            /// keeps the previous value but still raises PropertyChanged, so bindings read the kept
            /// value again.
            /// </summary>
            public string Wert
            {
                get { return mWert; }
                set
                {
                    try
                    {
                        ColorConverter.ConvertFromString(value);
                        mWert = value;
                    }
                    catch (FormatException)
                    {
                    }
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Wert"));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Pinsel"));
                }
            }

            /// <summary>
            /// A new brush is created from mWert on every read.
            /// </summary>
            public Brush Pinsel
            {
                get { return new SolidColorBrush((Color)ColorConverter.ConvertFromString(mWert)); }
            }
        }

        /// <summary>
        /// Captions are indexed by the numeric value of eColors, so the enum values must fall
        /// within 0..6 and follow this order.
        /// </summary>
        private static readonly string[] TITEL = { "Hintergrund", "Dialoge", "Menü", "Menü-Text", "Markierung", "Kacheln", "Fenster" };

        private List<Zeile> mZeilen = new List<Zeile>();

        public pageLayoutFarben()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Zeigt die Farben von sLayout: die eigenen sind die aktuellen, wenn das eigene Layout
        /// schon gilt, sonst die der gespeicherten Datei.
        /// </summary>
        public void Zeige(string sLayout, bool bAenderbar)
        {
            SyleNoColors farben;
            // The layout currently in use shows its live colours. The own layout is read from the
            // file next to the options file, and every other layout from the shared Layouts
            // folder.
            if (sLayout == MibelixOption.Setting.Layout) farben = MibelixOption.Serializer.Colors.Farben;
            else if (bAenderbar) farben = LeseLayout(Path.Combine(Path.GetDirectoryName(MibelixOption.Serializer.AppData), sLayout + ".ac9"));
            else farben = LeseLayout(MibelixOption.Paths.Layouts + sLayout + ".ac9");
            // LeseLayout returns null only for unreadable XML; in that case the colours currently
            // in use are shown.
            if (farben == null) farben = MibelixOption.Serializer.Colors.Farben;

            tbInfo.Text = bAenderbar ? "Wählen Sie die Farben Ihres eigenen Layouts (z.B. #FF2B5797) und klicken Sie auf Übernehmen."
                                     : "Das Layout '" + sLayout + "' hat diese Farben. Klicken Sie auf Übernehmen.";
            mZeilen = new List<Zeile>();
            // One row per enum value, in enum order; Farben later writes the rows in the same
            // order.
            foreach (SyleNoColors.eColors typ in Enum.GetValues(typeof(SyleNoColors.eColors)))
            {
                Zeile z = new Zeile { Typ = typ, Titel = TITEL[(int)typ], Aenderbar = bAenderbar };
                // Wert is set through the property so that values from the file also go through
                // the parse check.
                z.Wert = farben.GetColorValue(typ);
                mZeilen.Add(z);
            }
            icFarben.ItemsSource = mZeilen;
        }

        private static SyleNoColors LeseLayout(string sDatei)
        {
            // A missing file gives a new, empty SyleNoColors rather than null, so Zeige does not
            // fall back to the current colours in that case.
            if (!File.Exists(sDatei)) return new SyleNoColors();
            try
            {
                // XmlSerializer reports malformed XML as InvalidOperationException, which is the
                // only case mapped to null; IO errors are not caught here.
                using (StreamReader read = new StreamReader(sDatei, System.Text.Encoding.UTF8))
                {
                    return ((MibelixColors)new XmlSerializer(typeof(MibelixColors)).Deserialize(read)).Farben;
                }
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        /// <summary>
        /// Die gewählten Farben als Layout.
        /// </summary>
        public MibelixColors Farben
        {
            get
            {
                // A new object is built from the current rows on each access, so later edits do
                // not appear in a result taken earlier.
                MibelixColors c = new MibelixColors();
                foreach (Zeile z in mZeilen) c.Farben.Farbe.Add(new SyleNoColor { Typ = z.Typ, Wert = z.Wert });
                return c;
            }
        }

        private void btnFarbe_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag must hold its Zeile; otherwise the cast throws.
            Zeile z = (Zeile)((FrameworkElement)sender).Tag;
            Color c = (Color)ColorConverter.ConvertFromString(z.Wert);
            using (System.Windows.Forms.ColorDialog dlg = new System.Windows.Forms.ColorDialog())
            {
                // The WPF colour is converted to System.Drawing so the WinForms dialog starts on
                // the current value.
                dlg.Color = System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
                dlg.FullOpen = true;
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                // Alpha is forced to FF, so a colour chosen here is always opaque. For example,
                // R=43, G=87, B=151 gives "#FF2B5797".
                z.Wert = string.Format("#FF{0:X2}{1:X2}{2:X2}", dlg.Color.R, dlg.Color.G, dlg.Color.B);
            }
        }
    }
}
