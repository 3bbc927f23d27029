namespace Mibelix.Syleno.Controls
{
    public class MibelixTabControl : System.Windows.Controls.TabControl
    {

        public MibelixTabControl() : base ()
        {
            // Font from MibelixControlSettings, so tabs match the other controls.
            this.FontSize = MibelixControlSettings.FONT_SIZE ;
            this.FontFamily = MibelixControlSettings.FONT_FAMILY ;
            this.IsTabStop = true;
        }
    }
}
