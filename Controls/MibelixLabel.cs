using System.Windows.Controls;

namespace Mibelix.Syleno.Controls
{
    public class MibelixLabel : Label
    {
        public MibelixLabel()
            : base()
        {
            this.FontSize = MibelixControlSettings.FONT_SIZE;
            this.FontFamily = MibelixControlSettings.FONT_FAMILY;
            this.Foreground = MibelixControlSettings.Foreground;
            this.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            // Starts with empty text, not null: callers read Content.ToString() before they
            // set a caption (MibelixRegelEdit's condition combo on construction).
            this.Content = "";
        }
    }
}
