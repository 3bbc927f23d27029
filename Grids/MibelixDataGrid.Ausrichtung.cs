/*
 * Translates aGrid's WPF HorizontalAlignment and VerticalAlignment to and from the grid's own
 * enums, so the placement can be read and set as HorAlign and VerAlign. Each getter and setter is
 * a switch with Stretch as the fallback, so the four WPF values and the four enum members map one
 * to one, and each named member reads back as it was set.
 */
using System.Windows;

namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Lage der Tabelle in ihrem Platz (HorAlign/VerAlign in XAML), z.B. links oben statt
    /// gestreckt.
    /// </summary>
    public partial class MibelixDataGrid : MibelixGridBase
    {
        public enum eHAlign
        {
            Stretch,
            Left,
            Center,
            Right
        }

        /// <summary>
        /// Up and Down stand for WPF's Top and Bottom.
        /// </summary>
        public enum eVAlign
        {
            Stretch,
            Up,
            Center,
            Down
        }

        public eHAlign HorAlign
        {
            get
            {
                switch (aGrid.HorizontalAlignment)
                {
                    case HorizontalAlignment.Left: return eHAlign.Left;
                    case HorizontalAlignment.Center: return eHAlign.Center;
                    case HorizontalAlignment.Right: return eHAlign.Right;
                    // Only HorizontalAlignment.Stretch is left here, so Stretch maps to itself.
                    default: return eHAlign.Stretch;
                }
            }
            set
            {
                switch (value)
                {
                    case eHAlign.Left: aGrid.HorizontalAlignment = HorizontalAlignment.Left; break;
                    case eHAlign.Center: aGrid.HorizontalAlignment = HorizontalAlignment.Center; break;
                    case eHAlign.Right: aGrid.HorizontalAlignment = HorizontalAlignment.Right; break;
                    // Stretch and any value outside the named members, such as a cast number, fall
                    // back to Stretch.
                    default: aGrid.HorizontalAlignment = HorizontalAlignment.Stretch; break;
                }
            }
        }

        public eVAlign VerAlign
        {
            get
            {
                switch (aGrid.VerticalAlignment)
                {
                    case VerticalAlignment.Top: return eVAlign.Up;
                    case VerticalAlignment.Center: return eVAlign.Center;
                    case VerticalAlignment.Bottom: return eVAlign.Down;
                    // Only VerticalAlignment.Stretch reaches this branch.
                    default: return eVAlign.Stretch;
                }
            }
            set
            {
                switch (value)
                {
                    case eVAlign.Up: aGrid.VerticalAlignment = VerticalAlignment.Top; break;
                    case eVAlign.Center: aGrid.VerticalAlignment = VerticalAlignment.Center; break;
                    case eVAlign.Down: aGrid.VerticalAlignment = VerticalAlignment.Bottom; break;
                    // As in HorAlign, anything other than Up, Center or Down becomes Stretch.
                    default: aGrid.VerticalAlignment = VerticalAlignment.Stretch; break;
                }
            }
        }
    }
}
