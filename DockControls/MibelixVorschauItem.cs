using System.Windows;
using System.Windows.Media;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.DockControls
{
    /// <summary>
    /// Element der Vorschau im Dialog "Übersichtsseite anpassen": Titel in der Farbe der Seite
    /// und ein Platzhalter, ohne Knöpfe.
    /// </summary>
    public class MibelixVorschauItem : MibelixDockItemBase
    {
        public MibelixVorschauItem()
        {
            IsPreview = true;
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(1);
        }

        public MibelixOption.mibelixPages Page { get; set; }

        public override void Refresh()
        {
            base.Refresh();
            bdKopf.Background = MibelixOption.GetPageColor(Page);
        }
    }
}
