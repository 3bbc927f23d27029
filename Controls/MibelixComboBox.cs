/*
 * Combo box that copies the shared font from MibelixControlSettings when constructed, centres
 * content vertically and is a tab stop, keeping its default text colour.
 */
using System.Windows.Controls;

namespace Mibelix.Syleno.Controls
{
    public class MibelixComboBox : ComboBox
    {
        public MibelixComboBox()
            : base()
        {
            this.FontSize = MibelixControlSettings.FONT_SIZE;
            this.FontFamily = MibelixControlSettings.FONT_FAMILY;
            this.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            this.IsTabStop = true;
        }
    }
}
