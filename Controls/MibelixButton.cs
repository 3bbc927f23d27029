using System.Windows.Controls;

namespace Mibelix.Syleno.Controls
{
    public class MibelixButton : Button
    {
        public MibelixButton()
            : base()
        {
            // Shared font from MibelixControlSettings; width, margin and style are left to the caller.
            this.FontSize = MibelixControlSettings.FONT_SIZE;
            this.FontFamily = MibelixControlSettings.FONT_FAMILY;
            this.IsTabStop = true;
        }
    }
}
