/*
 * Radio button that takes its font, colours and content alignment from MibelixControlSettings and
 * has a transparent background.
 */
using System.Windows;

namespace Mibelix.Syleno.Controls
{
    public class MibelixRadioButton : System.Windows.Controls.RadioButton
    {
        public MibelixRadioButton()
            : base()
        {
            // Shared font, colours and style from MibelixControlSettings so all radio buttons look alike.
            this.FontSize = MibelixControlSettings.FONT_SIZE;
            this.FontFamily = MibelixControlSettings.FONT_FAMILY;
            this.IsTabStop = true;
            this.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            this.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
            this.Foreground = MibelixControlSettings.Foreground;
            this.Background = System.Windows.Media.Brushes.Transparent;
            this.BorderBrush = MibelixControlSettings.Foreground;

            // The local style only inherits from the RadioButtonStyle resource, if TryFindResource
            // finds one during construction. Otherwise BasedOn stays null and the style adds
            // nothing.
            Style style = new Style();
            style.TargetType = typeof(System.Windows.Controls.RadioButton);
            style.BasedOn = this.TryFindResource("RadioButtonStyle") as Style;
            this.Style = style;

            
        }
    }
}
