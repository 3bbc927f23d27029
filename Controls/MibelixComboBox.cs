using System.Windows.Controls;

namespace Mibelix.Syleno.Controls
{
    public class MibelixComboBox : ComboBox
    {
        public MibelixComboBox()
            : base()
        {
            this.FontSize = AldaTraettings.FONT_SIZE;
            this.FontFamily = AldaTraettings.FONT_FAMILY;
            this.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            this.IsTabStop = true;
        }
    }
}
