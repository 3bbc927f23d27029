using System.Windows.Controls;

namespace Mibelix.Syleno.Controls
{
    public class MibelixGroupBox : GroupBox
    {
        public MibelixGroupBox()
            : base()
        {
            this.FontSize = AldaTraettings.FONT_SIZE;
            this.FontFamily = AldaTraettings.FONT_FAMILY;
            this.Foreground = AldaTraettings.Foreground;
        }
    }
}
