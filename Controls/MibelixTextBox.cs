/*
 * Defines two TextBox subclasses that take their font family from MibelixControlSettings and are
 * centred vertically: the general one uses the standard size and a style based on the
 * "TextBoxStyle" resource, while the grid one uses the grid size and no style.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Syleno.Controls
{
    public class MibelixTextBox : TextBox
    {
        public MibelixTextBox()
            : base()
        {
            this.FontSize = MibelixControlSettings.FONT_SIZE;
            this.FontFamily = MibelixControlSettings.FONT_FAMILY ;
            // Centres both the box within its layout slot and the text within the box.
            this.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            this.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            this.IsTabStop = true;

            // Style based on "TextBoxStyle"; without the resource the default TextBox look
            // applies.
            Style style = new Style();
            style.TargetType = typeof(TextBox);
            style.BasedOn = this.TryFindResource("TextBoxStyle") as Style;
            this.Style = style;
        }
    }

    /// <summary>
    /// Grid size font and no shared style, for cells inside grids.
    /// </summary>
    public class MibelixGridTextBox : TextBox
    {
        public MibelixGridTextBox()
            : base()
        {
            // FONT_SIZE_GRID instead of FONT_SIZE, so grid cells can have a different size from
            // form fields.
            this.FontSize = MibelixControlSettings.FONT_SIZE_GRID;
            this.FontFamily = MibelixControlSettings.FONT_FAMILY;
            this.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            this.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            this.IsTabStop = true;
        }
    }
}
