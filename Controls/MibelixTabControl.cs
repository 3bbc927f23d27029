namespace Mibelix.Syleno.Controls
{
    public class MibelixTabControl : System.Windows.Controls.TabControl
    {

        public MibelixTabControl() : base ()
        {
            // Font from AldaTraettings, so tabs match the other controls.
            this.FontSize = AldaTraettings.FONT_SIZE ;
            this.FontFamily = AldaTraettings.FONT_FAMILY ;
            this.IsTabStop = true;
        }
    }
}
