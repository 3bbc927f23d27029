using System.Windows.Controls;
using Mibelix.Syleno.Controls;

namespace Mibelix.Syleno.WpfControls
{
    /// <summary>
    /// Single-line input field with the shared font, e.g. the condition text of a rule row.
    /// </summary>
    public class MibelixText : TextBox
    {
        public MibelixText()
            : base()
        {
            this.FontSize = MibelixControlSettings.FONT_SIZE;
            this.FontFamily = MibelixControlSettings.FONT_FAMILY;
            this.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            this.IsTabStop = true;
        }
    }
}
