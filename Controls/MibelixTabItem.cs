/*
 * Gives each tab item the font from MibelixControlSettings and makes it a tab stop for keyboard
 * navigation.
 */
namespace Mibelix.Syleno.Controls
{
    public class MibelixTabItem : System.Windows.Controls.TabItem
    {
        public MibelixTabItem()
            : base()
        {
            // Same shared font as the tab control.
            this.FontSize = MibelixControlSettings.FONT_SIZE;
            this.FontFamily = MibelixControlSettings.FONT_FAMILY;
            this.IsTabStop = true;
        } 
    }
}
