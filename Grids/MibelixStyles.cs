using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Die Styles der Tabellen, im Code gebaut: Spaltenköpfe, Ausrichtung der Zellen (Align 0
    /// links, 1 rechts, 2 zentriert), rote negative Beträge, Verknüpfungen und farbige Zeilen.
    /// Die Styles der App (DataGridCellStyle …) sind ihre Grundlage, wo es sie gibt.
    /// </summary>
    public static class MibelixStyles
    {
        private static HorizontalAlignment Ausrichtung(int align)
        {
            switch (align)
            {
                case 1: return HorizontalAlignment.Right;
                case 2: return HorizontalAlignment.Center;
                default: return HorizontalAlignment.Left;
            }
        }

        private static TextAlignment TextAusrichtung(int align)
        {
            switch (align)
            {
                case 1: return TextAlignment.Right;
                case 2: return TextAlignment.Center;
                default: return TextAlignment.Left;
            }
        }

        /// <summary>
        /// Die Spaltenköpfe einer Tabelle: Schrift der Tabelle, fett, mit Trennlinie.
        /// </summary>
        public static Style GridHeaderStyle(DataGrid grd)
        {
            Style s = new Style(typeof(DataGridColumnHeader));
            s.Setters.Add(new Setter(Control.FontSizeProperty, Global.grdCustom.FontSize));
            s.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.SemiBold));
            s.Setters.Add(new Setter(Control.BackgroundProperty, new SolidColorBrush(Color.FromRgb(0xEE, 0xF2, 0xF7))));
            s.Setters.Add(new Setter(Control.BorderBrushProperty, new SolidColorBrush(Color.FromRgb(0xC8, 0xD0, 0xDA))));
            s.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 1, 1)));
            s.Setters.Add(new Setter(FrameworkElement.MinHeightProperty, grd.ColumnHeaderHeight > 0 ? grd.ColumnHeaderHeight : 25.0));
            return s;
        }

        /// <summary>
        /// Der Kopf einer Spalte mit ihrer Ausrichtung; bText mit Innenabstand für Überschriften.
        /// Eine linksbündige Symbolspalte (0, false) bekommt keine eigenen Setter, so dass ein
        /// angehängter Setter (der Klick der Umsatztabelle) der erste bleibt.
        /// </summary>
        public static Style DataGridHeaderStyle(DataGrid grd, int align, bool bText)
        {
            Style s = new Style(typeof(DataGridColumnHeader));
            if (grd.ColumnHeaderStyle != null) s.BasedOn = grd.ColumnHeaderStyle;
            if (align != 0) s.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, Ausrichtung(align)));
            if (bText) s.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(4, 2, 4, 2)));
            return s;
        }

        /// <summary>
        /// Die Textzeile einer Zelle mit Ausrichtung und Auslassungspunkten (ElementStyle).
        /// </summary>
        public static Style StandardDataGridCellStyle(DataGrid grd, int align)
        {
            Style s = new Style(typeof(TextBlock));
            s.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAusrichtung(align)));
            s.Setters.Add(new Setter(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis));
            s.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(3, 0, 3, 0)));
            return s;
        }

        /// <summary>
        /// Die Textzeile einer Betragszelle: rechtsbündig.
        /// </summary>
        public static Style StandardElementStyle()
        {
            Style s = new Style(typeof(TextBlock));
            s.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
            s.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(3, 0, 3, 0)));
            return s;
        }

        /// <summary>
        /// Eine Betragszelle: ausgerichtet, negative Werte des Feldes sBinding rot.
        /// </summary>
        public static Style GetDataGridCellStyle(DataGrid grd, Binding bin, string sBinding, int align)
        {
            Style s = new Style(typeof(DataGridCell));
            Style basis = grd.TryFindResource("DataGridCellStyle") as Style;
            if (basis != null) s.BasedOn = basis;
            s.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAusrichtung(align == 0 ? 1 : align)));
            DataTrigger t = new DataTrigger();
            t.Binding = new Binding(sBinding) { Converter = new NegativConverter() };
            t.Value = true;
            t.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.Red));
            s.Triggers.Add(t);
            return s;
        }

        /// <summary>
        /// Eine Zelle im Depot: Gewinne grün, Verluste rot.
        /// </summary>
        public static Style GetDepotGridCellStyle(DataGrid grd, Binding bin, string sBinding, int align)
        {
            Style s = GetDataGridCellStyle(grd, bin, sBinding, align);
            s.Setters.Add(new Setter(Control.ForegroundProperty, Brushes.DarkGreen));
            return s;
        }

        /// <summary>
        /// Die Hilfsspalte einer farbigen Zeile: der Wert der Zelle färbt die ganze Zeile. In den
        /// Auswertungen (sKey Auswertung…) ist er die Art der Zeile (1 neue Reihe, 2 Grafik,
        /// 3 Startauswertung), sonst eine Farbe (0xBBGGRR).
        /// </summary>
        public static Style GetHGDataGridCellColorStyle(DataGrid grd, string sBinding, string sKey)
        {
            Style s = new Style(typeof(TextBlock));
            bool bAusw = sKey.StartsWith("Ausw");
            s.Setters.Add(new EventSetter(FrameworkElement.LoadedEvent, new RoutedEventHandler((o, e) =>
            {
                TextBlock tb = (TextBlock)o;
                DependencyObject dep = tb;
                while (dep != null && !(dep is DataGridRow)) dep = VisualTreeHelper.GetParent(dep);
                DataGridRow row = dep as DataGridRow;
                if (row == null) return;
                row.Background = bAusw ? AuswertungFarbe(tb.Text) : (Brush)new MarkierungFarbeConverter().Convert(tb.Text, typeof(Brush), null, null);
            })));
            return s;
        }

        private static Brush AuswertungFarbe(string sArt)
        {
            switch (sArt)
            {
                case "1": return new SolidColorBrush(Color.FromRgb(0xEE, 0xF2, 0xF7));
                case "2": return new SolidColorBrush(Color.FromRgb(0xF3, 0xF6, 0xFA));
                case "3": return Brushes.WhiteSmoke;
                default: return Brushes.White;
            }
        }

        /// <summary>
        /// Eine Verknüpfung: unterstrichen, blau, Handzeiger. Die Unterstreichung ist der erste
        /// Setter, daran erkennt die Tabelle die Spalte.
        /// </summary>
        public static Style DataGridUnderlineStyle(int align)
        {
            Style s = new Style(typeof(TextBlock));
            s.Setters.Add(new Setter(TextBlock.TextDecorationsProperty, TextDecorations.Underline));
            s.Setters.Add(new Setter(TextBlock.ForegroundProperty, Brushes.Blue));
            s.Setters.Add(new Setter(FrameworkElement.CursorProperty, Cursors.Hand));
            s.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAusrichtung(align)));
            s.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(3, 0, 3, 0)));
            return s;
        }
    }
}
