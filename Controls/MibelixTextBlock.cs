/*
 * Text blocks sharing font settings from MibelixControlSettings. MibelixGridTextBlock uses the
 * grid font size and sets no style, colour or background.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace Mibelix.Syleno.Controls
{
    public class MibelixTextBlock : TextBlock
    {
        public MibelixTextBlock()
            : base()
        {
            FontSize = MibelixControlSettings.FONT_SIZE;
            FontFamily = MibelixControlSettings.FONT_FAMILY;

            // A new style based on the TextBlockStyle resource, when one is found, is applied.
            // Foreground is set after it, and a local value overrides style setters.
            Style style = new Style();
            style.TargetType = typeof(TextBlock);
            style.BasedOn = this.TryFindResource("TextBlockStyle") as Style;
            this.Style = style;
            Foreground = MibelixControlSettings.Foreground;
            this.Background = Brushes.Transparent;

        }
    }

    public class MibelixGridTextBlock : TextBlock
    {
        public MibelixGridTextBlock()
            : base()
        {
            // Only size and family are set; everything else keeps the TextBlock defaults.
            FontSize = MibelixControlSettings.FONT_SIZE_GRID;
            FontFamily = MibelixControlSettings.FONT_FAMILY;
        }
    }

    /// <summary>
    /// Like MibelixTextBlock but leaves Foreground to the style or inheritance.
    /// </summary>
    public class MibelixAuswertungTextBlock : TextBlock
    {
        public MibelixAuswertungTextBlock() : base()
        {
            FontSize = MibelixControlSettings.FONT_SIZE;
            FontFamily = MibelixControlSettings.FONT_FAMILY;

            Style style = new Style();
            style.TargetType = typeof(TextBlock);
            style.BasedOn = this.TryFindResource("TextBlockStyle") as Style;
            this.Style = style;

            this.Background = Brushes.Transparent;
        }
    }
}
