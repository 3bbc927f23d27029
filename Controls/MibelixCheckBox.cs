/*
 * Check box that copies the shared font and text colour from MibelixControlSettings once, in its
 * constructor, so later changes there reach only new instances.
 */
using System.Windows.Controls;

namespace Mibelix.Syleno.Controls
{
    public class MibelixCheckBox : CheckBox
    {
        public MibelixCheckBox()
            : base()
        {
            // Same font and text colour as the radio buttons.
            this.FontSize = MibelixControlSettings.FONT_SIZE;
            this.FontFamily = MibelixControlSettings.FONT_FAMILY;
            this.Foreground = MibelixControlSettings.Foreground;
            this.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            this.IsTabStop = true;
        }
    }
}
