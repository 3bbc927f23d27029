/*
 * Plain data record for one sub-page: MibelixMenuItem.AddSubItem fills it, CheckSelectSubItem
 * updates IsSelected, and ShowPopup copies its values into a popup entry each time the popup
 * opens.
 */
using System.Windows.Media;

namespace Mibelix.Syleno.DockControls
{
    /// <summary>
    /// Unterseite eines Menüeintrags
    /// </summary>
    public class MibelixSubItem
    {
        public string Text
        {
            get;
            set;
        }

        public Brush Background
        {
            get;
            set;
        }

        public Mibelix.Syleno.Option.MibelixOption.mibelixPages Page
        {
            get;
            set;
        }

        public bool Bold
        {
            get;
            set;
        }

        public bool IsSelected
        {
            get;
            set;
        }

        public MibelixSubItem()
        {
        }
    }
}
