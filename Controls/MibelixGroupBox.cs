/*
 * Group box that copies the shared font and text colour from MibelixControlSettings once, when it
 * is constructed.
 */
using System.Windows.Controls;

namespace Mibelix.Syleno.Controls
{
    public class MibelixGroupBox : GroupBox
    {
        public MibelixGroupBox()
            : base()
        {
            this.FontSize = MibelixControlSettings.FONT_SIZE;
            this.FontFamily = MibelixControlSettings.FONT_FAMILY;
            this.Foreground = MibelixControlSettings.Foreground;
        }
    }
}
