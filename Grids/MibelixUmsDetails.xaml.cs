using System.Windows.Controls;

namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Die Details einer Umsatzzeile (DataContext ist der MibelixUmsatz): weitere Zeilen von Name
    /// und Verwendungszweck, die Teile einer Splitbuchung, oder der Hinweis einer leeren Liste.
    /// </summary>
    public partial class MibelixUmsDetails : UserControl
    {
        public MibelixUmsDetails()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Folgt dem waagrechten Bildlauf der Tabelle.
        /// </summary>
        public void SetScrollBar(double hOffset)
        {
            svDetails.ScrollToHorizontalOffset(hOffset);
        }
    }
}
