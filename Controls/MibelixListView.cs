/*
 * A ListView that, on construction, takes its font size and family from MibelixControlSettings and
 * becomes a keyboard tab stop.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Syleno.Controls
{
    public class MibelixListView : ListView
    {
        public MibelixListView()
        {
            // These are local values, so they override font settings from styles and inherited
            // fonts.
            FontSize = MibelixControlSettings.FONT_SIZE;
            FontFamily = MibelixControlSettings.FONT_FAMILY;
            IsTabStop = true;
        }

    }
}
