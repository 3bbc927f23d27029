/*
 * Draws an evaluation's chart on a clipped Canvas from AuswChartDaten: bars or lines per series
 * across the period labels, or a pie built from the absolute series sums. SetDaten, SetFarbe and
 * every size change call Zeichne, which clears the canvas and rebuilds all shapes, so nothing
 * drawn survives between draws. SetLookAndFeel and the look properties do not redraw by
 * themselves; the next Zeichne picks them up. Colours come from per-series overrides first, then a
 * grey ramp or a fixed palette. A right-click raises ChartPopup with a callback that forwards the
 * chosen key through ChartPopupClick.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Input;
using Mibelix.Syleno.Controls;
using Mibelix.Syleno.Grids;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Auswertung
{
    /// <summary>
    /// Die Grafik einer Auswertung, mit WPF-Formen gezeichnet: Balken oder Linien je Reihe über
    /// die Zeiträume, oder ein Kreis aus den Summen der Reihen; wahlweise mit Legende, Werten
    /// an den Balken und Punkten und in Graustufen. Ein Rechtsklick fragt nach dem Menü (ChartPopup).
    /// </summary>
    public class MibelixChart : UserControl
    {
        public enum eChartTyp { Balken = 0, Linien = 1, Kreis = 2 }

        public delegate void ChartPopupDel(MibelixContextMenu.PopupClickEvent clickEvent, bool Details);
        public delegate void ChartPopupClickEvent(string key);
        /// <summary>Rechtsklick in die Grafik: der Empfänger baut das Menü.</summary>
        public event ChartPopupDel ChartPopup;
        /// <summary>Ein Eintrag dieses Menüs wurde gewählt.</summary>
        public event ChartPopupClickEvent ChartPopupClick;

        /// <summary>
        /// Indexed by series number modulo its length, so the eleventh series reuses the first
        /// colour; used only when BlackAndWhite is off and no override exists.
        /// </summary>
        private static readonly Color[] FARBEN =
        {
            Color.FromRgb(0x1f, 0x77, 0xb4), Color.FromRgb(0xff, 0x7f, 0x0e), Color.FromRgb(0x2c, 0xa0, 0x2c),
            Color.FromRgb(0xd6, 0x27, 0x28), Color.FromRgb(0x94, 0x67, 0xbd), Color.FromRgb(0x8c, 0x56, 0x4b),
            Color.FromRgb(0xe3, 0x77, 0xc2), Color.FromRgb(0x7f, 0x7f, 0x7f), Color.FromRgb(0xbc, 0xbd, 0x22),
            Color.FromRgb(0x17, 0xbe, 0xcf)
        };
        /// <summary>
        /// Layout widths in device-independent pixels: RAND is the outer margin, ACHSE the strip
        /// left of the plot holding the right-aligned y labels, LEGENDE the strip on the right kept
        /// for the legend.
        /// </summary>
        private const double RAND = 10;
        private const double ACHSE = 70;
        private const double LEGENDE = 170;

        private readonly Canvas mCanvas = new Canvas();
        private AuswChartDaten mDaten = new AuswChartDaten();
        /// <summary>
        /// Keyed by series index, not name, and SetDaten does not clear it, so after new data an
        /// override stays with whichever series now sits at that index.
        /// </summary>
        private readonly Dictionary<int, Color> mFarben = new Dictionary<int, Color>();

        public MibelixChart()
        {
            Background = Brushes.White;
            mCanvas.ClipToBounds = true;
            Content = mCanvas;
            // The layout depends on ActualWidth and ActualHeight, so each resize redraws; before
            // the first layout both are 0 and Zeichne draws nothing.
            SizeChanged += (s, e) => Zeichne();
            MouseRightButtonUp += MibelixChart_MouseRightButtonUp;
        }

        #region Eigenschaften
        public eChartTyp ChartTyp { get; set; } = eChartTyp.Balken;

        public int ChartTypeAsInt
        {
            get { return (int)ChartTyp; }
            // Out-of-range numbers fall back to Balken instead of failing; 7 gives Balken.
            set { ChartTyp = Enum.IsDefined(typeof(eChartTyp), value) ? (eChartTyp)value : eChartTyp.Balken; }
        }

        public bool BlackAndWhite { get; set; }
        public bool ShowLegend { get; set; } = true;
        public bool ShowLabels { get; set; }

        public AuswChartDaten Daten
        {
            get { return mDaten; }
        }
        #endregion

        #region Methoden
        /// <summary>
        /// Zeichnet die Reihen neu.
        /// </summary>
        public void SetDaten(AuswChartDaten daten)
        {
            mDaten = daten ?? new AuswChartDaten();
            Zeichne();
        }

        /// <summary>
        /// Übernimmt das Aussehen aus GraphSettings ("0;1;Typ;Farbe;Legende;Beschriftung;…").
        /// </summary>
        public void SetLookAndFeel(string sSettings)
        {
            string[] s = (sSettings ?? "").Split(';');
            // A null or short string leaves all four settings unchanged; fields 0, 1 and those
            // after 5 are ignored here.
            if (s.Length < 6) return;
            ChartTypeAsInt = s[2].StringToInt();
            // Only exactly "0" switches to greys; fields 4 and 5 turn on only for exactly "1".
            BlackAndWhite = s[3] == "0";
            ShowLegend = s[4] == "1";
            ShowLabels = s[5] == "1";
        }

        /// <summary>
        /// Das Aussehen als GraphSettings der Auswertung a.
        /// </summary>
        public string LookAndFeel(AuswData a)
        {
            // Fields 0, 1 and 6 are written as constants, and NurSumme and NoSaldo of a go into
            // fields 7 and 8, which SetLookAndFeel does not read back.
            return "0;1;" + ChartTypeAsInt + ";" + (BlackAndWhite ? "0" : "1") + ";" + (ShowLegend ? "1" : "0") + ";"
                + (ShowLabels ? "1" : "0") + ";0;" + (a.NurSumme ? "1" : "0") + ";" + (a.NoSaldo ? "1" : "0");
        }

        /// <summary>
        /// Gibt Reihe iReihe eine eigene Farbe.
        /// </summary>
        public void SetFarbe(int iReihe, Color farbe)
        {
            mFarben[iReihe] = farbe;
            Zeichne();
        }

        public Color GetFarbe(int iReihe)
        {
            Color c;
            if (mFarben.TryGetValue(iReihe, out c)) return c;
            if (BlackAndWhite)
            {
                // Greys stay between 40 and 219: series 0 gives 40, 1 gives 87, 2 gives 134, 3
                // gives 181, and 4 wraps to 40 + 188 % 180 = 48.
                byte b = (byte)(40 + (iReihe * 47) % 180);
                return Color.FromRgb(b, b, b);
            }
            return FARBEN[iReihe % FARBEN.Length];
        }

        public void Zeichne()
        {
            mCanvas.Children.Clear();
            double w = ActualWidth, h = ActualHeight;
            // The canvas is cleared first, so a chart that is too small or has no series ends up
            // empty rather than stale.
            if (w < 50 || h < 50 || mDaten.Reihen.Count == 0) return;

            double dLegende = ShowLegend ? LEGENDE : 0;
            // The legend starts RAND inside the reserved strip, and the plot or pie gets only the
            // width left of it.
            if (ShowLegend) ZeichneLegende(w - dLegende + RAND);
            if (ChartTyp == eChartTyp.Kreis) ZeichneKreis(w - dLegende, h);
            else ZeichneAchsen(w - dLegende, h);
        }
        #endregion

        #region Zeichnen
        private Brush Pinsel(int iReihe)
        {
            return new SolidColorBrush(GetFarbe(iReihe));
        }

        private TextBlock Text(string s, double x, double y)
        {
            TextBlock tb = new TextBlock();
            tb.Text = s;
            tb.FontFamily = MibelixControlSettings.FONT_FAMILY;
            tb.FontSize = MibelixControlSettings.FONT_SIZE - 1;
            tb.Foreground = Brushes.Black;
            Canvas.SetLeft(tb, x);
            Canvas.SetTop(tb, y);
            mCanvas.Children.Add(tb);
            return tb;
        }

        private void ZeichneLegende(double x)
        {
            for (int i = 0; i < mDaten.Reihen.Count; i++)
            {
                Rectangle r = new Rectangle { Width = 12, Height = 12, Fill = Pinsel(i) };
                Canvas.SetLeft(r, x);
                // Rows are 18 pixels apart and the square sits 2 pixels lower to line up with its
                // text; with many series the rows run past the bottom and are cut off by
                // ClipToBounds.
                Canvas.SetTop(r, RAND + i * 18 + 2);
                mCanvas.Children.Add(r);
                Text(mDaten.Reihen[i].Name, x + 18, RAND + i * 18);
            }
        }

        /// <summary>
        /// Balken oder Linien: y-Achse mit fünf Teilungen von Minimum (höchstens 0) bis Maximum
        /// (mindestens 0), x-Achse mit den Zeiträumen.
        /// </summary>
        private void ZeichneAchsen(double w, double h)
        {
            int nSp = mDaten.Beschriftungen.Count;
            // Starting both bounds at 0 keeps zero in range: values 20 and 80 give 0 to 80, values
            // -30 and 50 give -30 to 50.
            double dMin = 0, dMax = 0;
            foreach (AuswReihe r in mDaten.Reihen)
                foreach (double d in r.Werte)
                {
                    dMin = Math.Min(dMin, d);
                    dMax = Math.Max(dMax, d);
                }
            // An all-zero chart would divide by zero in Y, so the range is widened to 1.
            if (dMax - dMin < 0.01) dMax = dMin + 1;

            double x0 = ACHSE, x1 = w - RAND, y0 = RAND, y1 = h - 30;
            // Maps a value to a canvas y, with dMin at y1 (30 pixels above the bottom, room for
            // period labels) and dMax at y0.
            Func<double, double> Y = d => y1 - (d - dMin) / (dMax - dMin) * (y1 - y0);

            for (int i = 0; i <= 5; i++)
            {
                // Six equally spaced gridlines; a range of 0 to 80 gives 0, 16, 32, 48, 64 and 80.
                double d = dMin + (dMax - dMin) * i / 5;
                mCanvas.Children.Add(new Line { X1 = x0, X2 = x1, Y1 = Y(d), Y2 = Y(d), Stroke = Brushes.LightGray, StrokeThickness = 1 });
                TextBlock tb = Text(MibelixProcs.FormatBetragOut(d), 0, Y(d) - 8);
                tb.Width = ACHSE - 5;
                tb.TextAlignment = TextAlignment.Right;
            }
            // Because the range always contains 0, this black zero line always falls inside the
            // plot.
            mCanvas.Children.Add(new Line { X1 = x0, X2 = x1, Y1 = Y(0), Y2 = Y(0), Stroke = Brushes.Black, StrokeThickness = 1 });

            // With no period labels the width is the whole plot and no labels, points or bars are
            // drawn, since both loops stop at nSp.
            double dSpalte = (x1 - x0) / Math.Max(nSp, 1);
            for (int i = 0; i < nSp; i++)
            {
                TextBlock tb = Text(mDaten.Beschriftungen[i], x0 + i * dSpalte, y1 + 5);
                tb.Width = dSpalte;
                tb.TextAlignment = TextAlignment.Center;
            }

            int nR = mDaten.Reihen.Count;
            for (int r = 0; r < nR; r++)
            {
                AuswReihe reihe = mDaten.Reihen[r];
                Polyline linie = new Polyline { Stroke = Pinsel(r), StrokeThickness = 2 };
                // Values past the number of labels are not drawn.
                for (int i = 0; i < nSp && i < reihe.Werte.Length; i++)
                {
                    double d = reihe.Werte[i];
                    if (ChartTyp == eChartTyp.Linien)
                    {
                        double x = x0 + (i + 0.5) * dSpalte;
                        linie.Points.Add(new Point(x, Y(d)));
                        Ellipse p = new Ellipse { Width = 6, Height = 6, Fill = Pinsel(r) };
                        Canvas.SetLeft(p, x - 3);
                        Canvas.SetTop(p, Y(d) - 3);
                        mCanvas.Children.Add(p);
                        if (ShowLabels) Text(MibelixProcs.FormatBetragOut(d), x + 4, Y(d) - 16);
                    }
                    else
                    {
                        // The series share 80 % of a column with 10 % padding on each side: a
                        // 100-pixel column with 4 series gives 20-pixel bars, the third starting
                        // 50 pixels into the column.
                        double dBreite = dSpalte * 0.8 / nR;
                        double x = x0 + i * dSpalte + dSpalte * 0.1 + r * dBreite;
                        // Height is measured from the zero line and the top is the higher of the
                        // two points, so negative values hang below the line.
                        Rectangle b = new Rectangle { Width = Math.Max(dBreite - 1, 1), Height = Math.Abs(Y(d) - Y(0)), Fill = Pinsel(r) };
                        b.ToolTip = reihe.Name + ": " + MibelixProcs.FormatBetragOut(d);
                        Canvas.SetLeft(b, x);
                        Canvas.SetTop(b, Math.Min(Y(d), Y(0)));
                        mCanvas.Children.Add(b);
                        if (ShowLabels) Text(MibelixProcs.FormatBetragOut(d), x, Math.Min(Y(d), Y(0)) - 16);
                    }
                }
                // Added after the series' dots and labels, so the line is drawn over them; for
                // bars the polyline stays unused.
                if (ChartTyp == eChartTyp.Linien) mCanvas.Children.Add(linie);
            }
        }

        /// <summary>
        /// Ein Kreis aus den Beträgen der Summen der Reihen; Reihen ohne Summe fehlen.
        /// </summary>
        private void ZeichneKreis(double w, double h)
        {
            double dGesamt = 0;
            // Absolute sums, so a negative series counts by its size; a total below 0.005 draws no
            // pie at all.
            foreach (AuswReihe r in mDaten.Reihen) dGesamt += Math.Abs(r.Summe);
            if (dGesamt < 0.005) return;

            double dRadius = Math.Min(w, h) / 2 - 2 * RAND;
            Point m = new Point(w / 2, h / 2);
            // Starts at the top; since canvas y grows downward, increasing angles move clockwise,
            // matching SweepDirection.Clockwise.
            double dWinkel = -Math.PI / 2;
            for (int r = 0; r < mDaten.Reihen.Count; r++)
            {
                double dAnteil = Math.Abs(mDaten.Reihen[r].Summe) / dGesamt;
                // A series with a zero sum gets no slice but keeps its index, so later slices keep
                // the same colours as in the legend.
                if (dAnteil <= 0) continue;
                double dEnde = dWinkel + dAnteil * 2 * Math.PI;
                Shape s;
                // An arc whose end meets its start cannot describe a full turn, so a share of at
                // least 0.9999 is drawn as a whole ellipse.
                if (dAnteil >= 0.9999)
                {
                    s = new Ellipse { Width = 2 * dRadius, Height = 2 * dRadius };
                    Canvas.SetLeft(s, m.X - dRadius);
                    Canvas.SetTop(s, m.Y - dRadius);
                }
                else
                {
                    PathFigure f = new PathFigure { StartPoint = m, IsClosed = true };
                    f.Segments.Add(new LineSegment(Punkt(m, dRadius, dWinkel), true));
                    // The large-arc flag is set above half a turn so the arc takes the long way
                    // round.
                    f.Segments.Add(new ArcSegment(Punkt(m, dRadius, dEnde), new Size(dRadius, dRadius), 0, dAnteil > 0.5, SweepDirection.Clockwise, true));
                    PathGeometry g = new PathGeometry();
                    g.Figures.Add(f);
                    s = new Path { Data = g };
                }
                s.Fill = Pinsel(r);
                s.Stroke = Brushes.White;
                s.ToolTip = mDaten.Reihen[r].Name + ": " + MibelixProcs.FormatBetragOut(mDaten.Reihen[r].Summe);
                mCanvas.Children.Add(s);
                if (ShowLabels)
                {
                    // The label sits at 65 % of the radius on the slice's middle angle; a share of
                    // 0.25 reads "25.0 %".
                    Point p = Punkt(m, dRadius * 0.65, (dWinkel + dEnde) / 2);
                    Text((dAnteil * 100).ToString("0.0") + " %", p.X - 15, p.Y - 8);
                }
                dWinkel = dEnde;
            }
        }

        private static Point Punkt(Point m, double r, double dWinkel)
        {
            // Converts an angle in radians and a radius around m into canvas coordinates.
            return new Point(m.X + r * Math.Cos(dWinkel), m.Y + r * Math.Sin(dWinkel));
        }
        #endregion

        #region Events
        private void MibelixChart_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Without a subscriber the event stays unhandled and keeps routing; with one, Handled
            // stops it here.
            if (ChartPopup == null) return;
            ChartPopup(new MibelixContextMenu.PopupClickEvent(Menu_Click), false);
            e.Handled = true;
        }

        private void Menu_Click(string key)
        {
            ChartPopupClick?.Invoke(key);
        }
        #endregion
    }
}
