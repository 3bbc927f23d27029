/*
 * Page whose font size and family come from the shared MibelixControlSettings.
 */
using System.Windows.Controls;
using Mibelix.Syleno.Controls;

namespace Mibelix.Syleno.Controls
{
    public class MibelixPage :Page
    {
        public MibelixPage()
            : base()
        {
            FontSize = MibelixControlSettings.FONT_SIZE;
            FontFamily = MibelixControlSettings.FONT_FAMILY;

        }
    }
}
