using System.Windows.Controls;

namespace Mibelix.Syleno.Controls
{
    public class MibelixButton : Button
    {
        public MibelixButton()
            : base()
        {
            // Shared font from AldaTraettings; width, margin and style are left to the caller.
            this.FontSize = AldaTraettings.FONT_SIZE;
            this.FontFamily = AldaTraettings.FONT_FAMILY;
            this.IsTabStop = true;
        }
    }
}
