using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Mibelix.Syleno.Controls;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Auswertung
{
    /// <summary>
    /// Eine Zeile der Tabellen der Auswertungsseite: ihre Texte, fett für Summen und
    /// Überschriften, dahinter die Zeile des Ergebnisses oder ein Umsatz.
    /// </summary>
    public class AuswGridZeile
    {
        public string[] Werte { get; set; }
        public bool Fett { get; set; }
        public AuswZeile Zeile { get; set; }
        public AuswUmsatz Umsatz { get; set; }
    }

    /// <summary>
    /// Eine geöffnete Auswertung auf der Seite Auswertungen: oben die Grafik, darunter die
    /// Tabelle und, für die gewählte Zelle, die Umsätze dahinter (Details). Bei den Varianten mit
    /// Buchungen listet die Tabelle selbst die Umsätze.
    /// </summary>
    public partial class MibelixAuswPage : UserControl
    {
        public delegate void AuswertungChangedEventHandler(int Index, string ToolTip);
        public delegate void ShowUmsDetailsEventHandler(int Row, int Rows, int ID);
        public delegate void SplitterDragCompletedEventHandler(double dH);

        /// <summary>Die Auswertung wurde neu gerechnet; ToolTip ist ihre Überschrift.</summary>
        public event AuswertungChangedEventHandler AuswertungChanged;
        /// <summary>Der Umsatz ID (Zeile Row von Rows der Liste) soll im Detailfenster erscheinen.</summary>
        public event ShowUmsDetailsEventHandler ShowUmsDetails;
        public event SplitterDragCompletedEventHandler SplitterDragCompleted;

        private readonly MibelixChart mChart;
        private AuswTabelle mDaten;
        private AuswData mAusw;
        private readonly int mIndex;
        private MibelixKonten mKonten;
        private MibelixKategorien mKategorien;
        private Connection mDB;
        private bool mbImage = false;
        /// <summary>Die Umsätze der Liste, in der Row und ID zählen: Details oder die Buchungen der Tabelle.</summary>
        private List<AuswUmsatz> mUms = new List<AuswUmsatz>();

        public MibelixAuswPage(MibelixChart chart, AuswTabelle data, AuswData aData, int Index, MibelixKonten konten, MibelixKategorien kats, AuswChartDaten chartData)
        {
            InitializeComponent();
            mChart = chart;
            mDaten = data;
            mAusw = aData;
            mIndex = Index;
            mKonten = konten;
            mKategorien = kats;
            mChart.SetDaten(chartData);
            ccChart.Content = mChart;
            Refresh();
            FillTabelle();
        }

        #region Eigenschaften
        public MibelixChart Chart
        {
            get { return mChart; }
        }

        public AuswData AuswertungData
        {
            get { return mAusw; }
        }

        public Connection DB
        {
            get { return mDB; }
            set
            {
                mDB = value;
                Global.gDB = value;
            }
        }

        /// <summary>
        /// Die Umsätze der gewählten Zelle werden gezeigt.
        /// </summary>
        public bool Details
        {
            get { return colDetails.Width.Value > 0; }
        }

        /// <summary>Die Höhe der Grafik.</summary>
        public double SplitterPos
        {
            get { return rowChart.ActualHeight > 0 ? rowChart.ActualHeight : rowChart.Height.Value; }
            set { rowChart.Height = new GridLength(value); }
        }

        /// <summary>Der gewählte Umsatz: seine Zeile, die Zahl der Zeilen, seine ID in Umsätze.</summary>
        public int Row
        {
            get { return mUms.IndexOf(AktUmsatz()); }
        }

        public int Rows
        {
            get { return mUms.Count; }
        }

        public int ID
        {
            get { return AktUmsatz() == null ? 0 : AktUmsatz().UmsID; }
        }
        #endregion

        #region Methoden
        /// <summary>
        /// Wahr, wenn zuletzt die Grafik angeklickt wurde: dann wird sie gedruckt.
        /// </summary>
        public bool IsImage()
        {
            return mbImage;
        }

        /// <summary>
        /// Druckt die Grafik mit der Überschrift sTitel auf eine Seite.
        /// </summary>
        public void DruckImage(string sTitel)
        {
            PrintDialog pd = new PrintDialog();
            if (pd.ShowDialog() != true) return;

            RenderTargetBitmap bmp = new RenderTargetBitmap((int)Math.Max(mChart.ActualWidth, 1), (int)Math.Max(mChart.ActualHeight, 1), 96, 96, PixelFormats.Pbgra32);
            bmp.Render(mChart);
            StackPanel sp = new StackPanel { Margin = new Thickness(40) };
            sp.Children.Add(new TextBlock { Text = sTitel, FontSize = 16, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 12) });
            sp.Children.Add(new Image { Source = bmp, Stretch = Stretch.Uniform, MaxWidth = pd.PrintableAreaWidth - 80 });
            sp.Measure(new Size(pd.PrintableAreaWidth, pd.PrintableAreaHeight));
            sp.Arrange(new Rect(new Point(0, 0), sp.DesiredSize));
            pd.PrintVisual(sp, sTitel);
        }

        /// <summary>
        /// Zeigt das Menü der Seite an der Maus.
        /// </summary>
        public void ShowPopup(ContextMenu menu)
        {
            menu.PlacementTarget = this;
            menu.IsOpen = true;
        }

        /// <summary>
        /// Wählt die erste Zelle der Tabelle; ihre Umsätze erscheinen in den Details.
        /// </summary>
        public void ShowDetailsTopCell()
        {
            if (mDaten.AnzeigeUms || dgWerte.Items.Count == 0 || dgWerte.Columns.Count < 2) return;
            dgWerte.CurrentCell = new DataGridCellInfo(dgWerte.Items[0], dgWerte.Columns[1]);
            dgWerte.SelectedCells.Clear();
            dgWerte.SelectedCells.Add(dgWerte.CurrentCell);
        }

        /// <summary>
        /// Schrift und Grafik neu, nach einer Änderung des Aussehens.
        /// </summary>
        public void Refresh()
        {
            dgWerte.FontFamily = AldaTraettings.FONT_FAMILY;
            dgWerte.FontSize = AldaTraettings.FONT_SIZE_GRID;
            dgDetails.FontFamily = AldaTraettings.FONT_FAMILY;
            dgDetails.FontSize = AldaTraettings.FONT_SIZE_GRID;
            mChart.Zeichne();
        }

        /// <summary>
        /// Übernimmt die im Assistenten geänderte Auswertung: Aussehen und Reihen der Grafik
        /// chart, das Ergebnis data.
        /// </summary>
        public void UpdateAuswertung(AuswData aData, MibelixChart chart, AuswTabelle data)
        {
            mAusw = aData;
            mDaten = data;
            mChart.SetLookAndFeel(chart.LookAndFeel(aData));
            mChart.SetDaten(chart.Daten);
            FillTabelle();
            AuswertungChanged?.Invoke(mIndex, aData.VariantenString);
        }

        /// <summary>
        /// Rechnet die Auswertung mit den Daten der Datenbank neu.
        /// </summary>
        public void ReloadAuswertung()
        {
            Global.gDB = mDB;
            mKonten = new MibelixKonten(mDB);
            mKategorien = new MibelixKategorien(mDB);
            Global.gKonten = mKonten;
            Global.gKategorien = mKategorien;
            Global.gAusw = mAusw;
            if (!Global.Auswerten())
            {
                MessageBox.Show("In diesem Zeitraum gibt es keine Umsätze!", "Auswertung", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            mDaten = Global.gErgebnis;
            mChart.SetDaten(mDaten.ChartDaten(mAusw.NurSumme));
            FillTabelle();
            AuswertungChanged?.Invoke(mIndex, mAusw.VariantenString);
        }

        /// <summary>
        /// Gibt dem gewählten Umsatz ein anderes Auswertungsdatum und rechnet neu.
        /// </summary>
        public void VerschiebenUms()
        {
            AuswUmsatz u = AktUmsatz();
            if (u == null) return;
            string s = MibelixOption.InputBox("Auf welches Datum (TT.MM.JJJJ) soll der Umsatz in den Auswertungen fallen?",
                "Umsatz verschieben", MibelixProcs.ConvHbci2DateString(u.Datum));
            if (string.IsNullOrEmpty(s)) return;
            DateTime d;
            if (!DateTime.TryParse(s, CultureInfo.GetCultureInfo("de-DE"), DateTimeStyles.None, out d))
            {
                MessageBox.Show("'" + s + "' ist kein Datum.", "Umsatz verschieben", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            mDB.Execute("UPDATE Umsätze SET AuswDatum = @p0 WHERE ID = @p1", MibelixProcs.ConvDate2Hbci(d), u.UmsID);
            ReloadAuswertung();
        }

        /// <summary>
        /// Wählt den Umsatz vor (up) oder nach dem gewählten; nRow und iID werden seine.
        /// </summary>
        public void SelectUms(bool up, ref int nRow, ref int iID)
        {
            int i = Row + (up ? -1 : 1);
            if (i < 0 || i >= mUms.Count) i = Row;
            if (i < 0) return;
            AuswUmsatz u = mUms[i];
            DataGrid dg = Details ? dgDetails : dgWerte;
            foreach (AuswGridZeile z in dg.Items)
            {
                if (z.Umsatz != u) continue;
                if (dg.SelectionUnit == DataGridSelectionUnit.FullRow) dg.SelectedItem = z;
                else
                {
                    dg.SelectedCells.Clear();
                    dg.SelectedCells.Add(new DataGridCellInfo(z, dg.Columns[0]));
                }
                dg.ScrollIntoView(z);
            }
            nRow = i;
            iID = u.UmsID;
        }

        /// <summary>
        /// Speichert die Tabelle als CSV-Datei.
        /// </summary>
        public void ExportCSV()
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.Filter = "CSV-Dateien (*.csv)|*.csv";
            dlg.FileName = (mAusw.Name.Length > 0 ? mAusw.Name : "Auswertung") + ".csv";
            if (dlg.ShowDialog() != true) return;
            File.WriteAllText(dlg.FileName, mDaten.AlsCsv(), new UTF8Encoding(true));
        }

        /// <summary>
        /// Gibt der Reihe der gewählten Zeile (ohne Wahl der ersten) eine Farbe.
        /// </summary>
        public void ShowColors()
        {
            int iReihe = 0;
            AuswGridZeile z = AktZeile();
            if (z != null && z.Zeile != null)
                iReihe = Math.Max(mChart.Daten.Reihen.FindIndex(r => r.Name == z.Zeile.Name.Trim()), 0);
            Color c = mChart.GetFarbe(iReihe);
            using (System.Windows.Forms.ColorDialog dlg = new System.Windows.Forms.ColorDialog())
            {
                dlg.Color = System.Drawing.Color.FromArgb(c.R, c.G, c.B);
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                mChart.SetFarbe(iReihe, Color.FromRgb(dlg.Color.R, dlg.Color.G, dlg.Color.B));
            }
        }

        /// <summary>
        /// Menü der Tabelle: "tabanpassen" blendet Spalten ein und aus, "tabsuche" sucht einen
        /// Text in den Zeilen.
        /// </summary>
        public void TabAnpassen(string MenuKey)
        {
            if (MenuKey == "tabanpassen")
            {
                ContextMenu menu = new ContextMenu();
                for (int i = 1; i < dgWerte.Columns.Count; i++)
                {
                    DataGridColumn col = dgWerte.Columns[i];
                    MenuItem mi = new MenuItem { Header = col.Header, IsCheckable = true, IsChecked = col.Visibility == Visibility.Visible };
                    mi.Click += (s, e) => col.Visibility = mi.IsChecked ? Visibility.Visible : Visibility.Collapsed;
                    menu.Items.Add(mi);
                }
                ShowPopup(menu);
            }
            else if (MenuKey == "tabsuche")
            {
                string s = MibelixOption.InputBox("Welchen Text suchen Sie?", "Suche in der Tabelle");
                if (string.IsNullOrEmpty(s)) return;
                foreach (AuswGridZeile z in dgWerte.Items)
                {
                    if (!Array.Exists(z.Werte, w => w != null && w.IndexOf(s, StringComparison.CurrentCultureIgnoreCase) >= 0)) continue;
                    dgWerte.SelectedCells.Clear();
                    dgWerte.SelectedCells.Add(new DataGridCellInfo(z, dgWerte.Columns[0]));
                    dgWerte.ScrollIntoView(z);
                    return;
                }
                MessageBox.Show("'" + s + "' kommt in der Tabelle nicht vor.", "Suche in der Tabelle", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        #endregion

        #region Tabellen
        /// <summary>
        /// Füllt die Tabelle aus dem Ergebnis; die Details schließen sich.
        /// </summary>
        private void FillTabelle()
        {
            List<AuswUmsatz> lUms = new List<AuswUmsatz>();
            List<string[]> lText = mDaten.Text(lUms);
            List<AuswGridZeile> lZeilen = new List<AuswGridZeile>();
            int iZeile = 0;
            for (int i = 0; i < lText.Count; i++)
            {
                AuswGridZeile z = new AuswGridZeile { Werte = lText[i], Umsatz = lUms[i] };
                if (mDaten.AnzeigeUms) z.Fett = lUms[i] == null;
                else
                {
                    z.Zeile = mDaten.Zeilen[iZeile++];
                    z.Fett = z.Zeile.IsSumme || (mDaten.HauptKatSumme && z.Zeile.Ebene == 0 && mDaten.Zeilen.Exists(x => x.Ebene > 0));
                }
                lZeilen.Add(z);
            }

            Spalten(dgWerte, mDaten.Kopf(), mDaten.AnzeigeUms ? 1 : mDaten.Kopf().Count - 1);
            dgWerte.ItemsSource = lZeilen;
            mUms = mDaten.AnzeigeUms ? lUms.FindAll(u => u != null) : new List<AuswUmsatz>();
            ZeigeDetails(null);
        }

        /// <summary>
        /// Die Spalten aus den Überschriften; die letzten iBetraege zeigen Beträge (rechtsbündig).
        /// </summary>
        private static void Spalten(DataGrid dg, List<string> lKopf, int iBetraege)
        {
            dg.Columns.Clear();
            Style rechts = new Style(typeof(TextBlock));
            rechts.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
            for (int i = 0; i < lKopf.Count; i++)
            {
                DataGridTextColumn col = new DataGridTextColumn();
                col.Header = lKopf[i];
                col.Binding = new Binding("Werte[" + i.ToString() + "]");
                if (i >= lKopf.Count - iBetraege) col.ElementStyle = rechts;
                dg.Columns.Add(col);
            }
            Style fett = new Style(typeof(DataGridRow));
            DataTrigger t = new DataTrigger { Binding = new Binding("Fett"), Value = true };
            t.Setters.Add(new Setter(Control.FontWeightProperty, FontWeights.Bold));
            fett.Triggers.Add(t);
            dg.RowStyle = fett;
        }

        /// <summary>
        /// Zeigt die Umsätze hinter einer Zelle neben der Tabelle, ohne sie (null) schließen die Details.
        /// </summary>
        private void ZeigeDetails(List<AuswUmsatz> lUms)
        {
            if (lUms == null || lUms.Count == 0)
            {
                colDetails.Width = new GridLength(0);
                dgDetails.ItemsSource = null;
                if (!mDaten.AnzeigeUms) mUms = new List<AuswUmsatz>();
                return;
            }
            List<string> lKopf = new List<string> { "Datum", "Konto", "Name", "Verwendungszweck", "Kategorie" };
            if (mAusw.Notizen) lKopf.Add("Notiz");
            lKopf.Add("Betrag");
            List<AuswGridZeile> lZeilen = new List<AuswGridZeile>();
            foreach (AuswUmsatz u in lUms)
            {
                KontoDaten k = mKonten == null ? null : mKonten.ItemByID(u.KontoID);
                List<string> s = new List<string> { MibelixProcs.ConvHbci2DateString(u.Datum), k == null ? "" : k.ToString(), u.Name, u.Vwz,
                    mKategorien == null ? "" : mKategorien.FullName(u.Kategorie) };
                if (mAusw.Notizen) s.Add(u.Notiz);
                s.Add(MibelixProcs.FormatBetragOut(u.Betrag));
                lZeilen.Add(new AuswGridZeile { Werte = s.ToArray(), Umsatz = u });
            }
            Spalten(dgDetails, lKopf, 1);
            dgDetails.ItemsSource = lZeilen;
            colDetails.Width = new GridLength(2, GridUnitType.Star);
            mUms = new List<AuswUmsatz>(lUms);
        }

        private AuswGridZeile AktZeile()
        {
            if (dgWerte.SelectedCells.Count == 0) return null;
            return dgWerte.SelectedCells[0].Item as AuswGridZeile;
        }

        private AuswUmsatz AktUmsatz()
        {
            if (Details)
            {
                AuswGridZeile z = dgDetails.SelectedItem as AuswGridZeile;
                return z == null ? null : z.Umsatz;
            }
            AuswGridZeile zw = AktZeile();
            return zw == null ? null : zw.Umsatz;
        }
        #endregion

        #region Events
        /// <summary>
        /// Die Zelle einer Zeile zeigt die Umsätze ihres Zeitraums, der Name und die Summen alle.
        /// </summary>
        private void dgWerte_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            if (mDaten.AnzeigeUms) return;
            AuswGridZeile z = AktZeile();
            if (z == null || z.Zeile == null) return;
            int iSpalte = dgWerte.Columns.IndexOf(dgWerte.SelectedCells[0].Column) - 1;
            if (iSpalte < 0 || iSpalte >= mDaten.Spalten.Count) ZeigeDetails(z.Zeile.Umsaetze);
            else ZeigeDetails(z.Zeile.Umsaetze.FindAll(u => u.Spalte == iSpalte));
        }

        private void dgWerte_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (mDaten.AnzeigeUms && AktUmsatz() != null) ShowUmsDetails?.Invoke(Row, Rows, ID);
        }

        private void dgDetails_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (AktUmsatz() != null) ShowUmsDetails?.Invoke(Row, Rows, ID);
        }

        private void ccChart_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            mbImage = true;
        }

        private void dg_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            mbImage = false;
        }

        private void GridSplitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            SplitterDragCompleted?.Invoke(rowChart.ActualHeight);
        }
        #endregion
    }
}
