using System.Windows.Controls;

namespace Mibelix.Syleno.Controls
{
    public class MibelixCheckBox : CheckBox
    {
        public MibelixCheckBox()
            : base()
        {
            // Same font and text colour as the radio buttons.
            this.FontSize = AldaTraettings.FONT_SIZE;
            this.FontFamily = AldaTraettings.FONT_FAMILY;
            this.Foreground = AldaTraettings.Foreground;
            this.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            this.IsTabStop = true;
        }
    }
}
