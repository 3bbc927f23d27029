using System.Windows;
using System.Windows.Media;

namespace Mibelix.Syleno.Controls
{
    /// <summary>
    /// The fonts and the text colour every Mibelix control takes in its constructor; the program's
    /// start and the analysis read and set them here.
    /// </summary>
    public static class MibelixControlSettings
    {
        public static FontFamily FONT_FAMILY = new FontFamily("Segoe UI");
        public static double FONT_SIZE = 12;
        /// <summary>
        /// Font size of text inside grids; the user's option GridFontSize sets it at login.
        /// </summary>
        public static double FONT_SIZE_GRID = 12;
        public static Brush Foreground = SystemColors.ControlTextBrush;

        /// <summary>
        /// Grid controls made from now on use this size; 0 (no option stored) keeps the current
        /// one, since WPF refuses a font size of 0.
        /// </summary>
        public static void SetGridFontSize(int iSize)
        {
            if (iSize > 0) FONT_SIZE_GRID = iSize;
        }
    }
}
