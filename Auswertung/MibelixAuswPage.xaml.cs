using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Grids;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Print;
using Mibelix.Syleno.Procs;

namespace Mibelix.Syleno.Auswertung
{
    /// <summary>
    /// Eine geöffnete Auswertung auf der Seite Auswertungen: oben die Grafik, darunter die
    /// Tabelle (KatGrid) und, für die gewählte Zelle, die Umsätze dahinter (DetailsGrid). Bei den
    /// Varianten mit Buchungen listet KatGrid selbst die Umsätze, unter jeder Kategorie oder jedem
    /// Empfänger.
    /// </summary>
    public partial class MibelixAuswPage : UserControl
    {
        public delegate void AuswertungChangedEventHandler(int Index, string ToolTip);
        public delegate void ShowUmsDetailsEventHandler(int Row, int Rows, int ID);
        public delegate void PopupDel(MibelixContextMenu.PopupClickEvent clickEvent, bool Details);
        public delegate void PopupClickEvent(string key);
        public delegate void SplitterDragCompletedEventHandler(double dH);

        /// <summary>Die Auswertung wurde neu gerechnet; ToolTip ist ihre Überschrift.</summary>
        public event AuswertungChangedEventHandler AuswertungChanged;
        /// <summary>Der Umsatz ID (Zeile Row von Rows der Tabelle) soll im Detailfenster erscheinen.</summary>
        public event ShowUmsDetailsEventHandler ShowUmsDetails;
        /// <summary>Rechtsklick in eine Tabelle: der Empfänger baut das Menü (Details: in den Umsätzen).</summary>
        public event PopupDel Popup;
        /// <summary>Ein Eintrag dieses Menüs wurde gewählt.</summary>
        public event PopupClickEvent PopupClick;
        public event SplitterDragCompletedEventHandler SplitterDragCompleted;

        private readonly MibelixChart mChart;
        private AuswTabelle mDaten;
        private AuswData mAusw;
        private readonly int mIndex;
        private MibelixKonten mKonten;
        private MibelixKategorien mKategorien;
        private Connection mDB;
        private bool mbImage = false;
        /// <summary>Die Umsätze der Tabellen nach ihrer ID (RowData der Zeilen).</summary>
        private readonly Dictionary<int, AuswUmsatz> mUms = new Dictionary<int, AuswUmsatz>();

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

            KatGrid.GridClicked += KatGrid_GridClicked;
            KatGrid.GridDblClicked += Grid_GridDblClicked;
            DetailsGrid.GridDblClicked += Grid_GridDblClicked;
            KatGrid.Popup += (key, clickEvent) => Popup?.Invoke(new MibelixContextMenu.PopupClickEvent(Menu_Click), false);
            DetailsGrid.Popup += (key, clickEvent) => Popup?.Invoke(new MibelixContextMenu.PopupClickEvent(Menu_Click), true);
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
            get { return UmsGrid().Row; }
        }

        public int Rows
        {
            get { return UmsGrid().Rows; }
        }

        public int ID
        {
            get { return UmsGrid().GetRowData(UmsGrid().Row); }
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
        /// Druckt die Umsätze (Details) oder die Tabelle.
        /// </summary>
        public void Drucken(DruckOptionen opt, string[] sFooter)
        {
            string[] sHeader = new[] { (mAusw.Name.Length > 0 ? mAusw.Name + ": " : "") + mAusw.VariantenString };
            (Details ? DetailsGrid : KatGrid).Druck(opt, sHeader, null, sFooter, null);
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
        /// Wählt die erste Zeile der Tabelle; die Umsätze ihres ersten Zeitraums erscheinen in den
        /// Details.
        /// </summary>
        public void ShowDetailsTopCell()
        {
            if (mDaten.AnzeigeUms || mDaten.Stand || mDaten.Zeilen.Count == 0) return;
            KatGrid.Row = 0;
            ZeigeDetails(mDaten.Zeilen[0].Umsaetze.FindAll(u => u.Spalte == 0));
        }

        /// <summary>
        /// Tabellen und Grafik neu, nach einer Änderung des Aussehens.
        /// </summary>
        public void Refresh()
        {
            KatGrid.Refresh();
            DetailsGrid.Refresh();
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
            AuswUmsatz u;
            if (!mUms.TryGetValue(ID, out u)) return;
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
        /// Wählt den Umsatz vor (up) oder nach dem gewählten, über die Zeilen der Kategorien
        /// hinweg; nRow und iID werden seine.
        /// </summary>
        public void SelectUms(bool up, ref int nRow, ref int iID)
        {
            MibelixDataGrid grd = UmsGrid();
            int i = grd.Row;
            do i += up ? -1 : 1;
            while (i >= 0 && i < grd.Rows && grd.GetRowData(i) == 0);
            if (i < 0 || i >= grd.Rows) i = grd.Row;
            grd.Row = i;
            nRow = i;
            iID = grd.GetRowData(i);
        }

        /// <summary>
        /// Speichert die Tabelle als CSV-Datei.
        /// </summary>
        public void ExportCSV()
        {
            KatGrid.ExportCSV(false);
        }

        /// <summary>
        /// Gibt der Reihe der gewählten Zeile (ohne Wahl der ersten) eine Farbe.
        /// </summary>
        public void ShowColors()
        {
            int iReihe = 0;
            if (!mDaten.AnzeigeUms && KatGrid.Row > -1 && KatGrid.Row < mDaten.Zeilen.Count)
                iReihe = Math.Max(mChart.Daten.Reihen.FindIndex(r => r.Name == mDaten.Zeilen[KatGrid.Row].Name), 0);
            Color c = mChart.GetFarbe(iReihe);
            using (System.Windows.Forms.ColorDialog dlg = new System.Windows.Forms.ColorDialog())
            {
                dlg.Color = System.Drawing.Color.FromArgb(c.R, c.G, c.B);
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                mChart.SetFarbe(iReihe, Color.FromRgb(dlg.Color.R, dlg.Color.G, dlg.Color.B));
            }
        }

        /// <summary>
        /// Menü der Tabelle: "tabanpassen" zeigt ihre Spalten zur Wahl, "tabsuche" sucht in ihr.
        /// </summary>
        public void TabAnpassen(string MenuKey)
        {
            if (MenuKey == "tabanpassen") KatGrid.ZeigeOptions(true);
            else if (MenuKey == "tabsuche") KatGrid.Search();
        }
        #endregion

        #region Tabellen
        /// <summary>
        /// Füllt die Tabelle aus dem Ergebnis: die Zahlen je Zeitraum, oder bei den Varianten mit
        /// Buchungen die Umsätze unter jeder Zeile. Die Details schließen sich.
        /// </summary>
        private void FillTabelle()
        {
            mUms.Clear();
            if (mDaten.AnzeigeUms)
            {
                int n = 0;
                foreach (AuswZeile z in mDaten.Zeilen) n += 1 + z.Umsaetze.Count;
                KatGrid.Init(MibelixGridBase.eModus.Auswertung_Details);
                KatGrid.Rows = n;
                int r = 0;
                foreach (AuswZeile z in mDaten.Zeilen)
                {
                    Setze(KatGrid, r, "Name", z.Name);
                    Setze(KatGrid, r, "Betrag", MibelixProcs.Betrag2String(z.Summe));
                    KatGrid.SetBold(r++, true, true);
                    foreach (AuswUmsatz u in z.Umsaetze) Umsatzzeile(KatGrid, r++, u);
                }
            }
            else
            {
                List<string> lKopf = mDaten.Kopf();
                DataTable dt = new DataTable();
                foreach (string s in lKopf) dt.Columns.Add(s);
                KatGrid.Init(dt);
                KatGrid.Rows = mDaten.Zeilen.Count;
                for (int r = 0; r < mDaten.Zeilen.Count; r++)
                {
                    AuswZeile z = mDaten.Zeilen[r];
                    KatGrid.SetText(r, 0, new string(' ', z.Ebene * 4) + z.Name);
                    List<double> lWerte = mDaten.Werte(z);
                    for (int i = 0; i < lWerte.Count; i++) KatGrid.SetText(r, i + 1, MibelixProcs.Betrag2String(lWerte[i]));
                    if (z.IsSumme || (mDaten.HauptKatSumme && z.Ebene == 0 && mDaten.Zeilen.Exists(x => x.Ebene > 0)))
                        KatGrid.SetBold(r, true, true);
                }
            }
            KatGrid.SetItemSource(false);
            ZeigeDetails(null);
        }

        /// <summary>
        /// Zeigt die Umsätze hinter einer Zelle neben der Tabelle; ohne Umsätze schließen die
        /// Details.
        /// </summary>
        private void ZeigeDetails(List<AuswUmsatz> lUms)
        {
            if (lUms == null || lUms.Count == 0)
            {
                colDetails.Width = new GridLength(0);
                return;
            }
            DetailsGrid.Init(MibelixGridBase.eModus.Auswertung_Details);
            DetailsGrid.Rows = lUms.Count;
            for (int r = 0; r < lUms.Count; r++) Umsatzzeile(DetailsGrid, r, lUms[r]);
            DetailsGrid.SetItemSource(false);
            colDetails.Width = new GridLength(2, GridUnitType.Star);
        }

        /// <summary>
        /// Ein Umsatz als Zeile r; ihre Zeilendaten sind seine ID in Umsätze.
        /// </summary>
        private void Umsatzzeile(MibelixDataGrid grd, int r, AuswUmsatz u)
        {
            KontoDaten k = mKonten == null ? null : mKonten.ItemByID(u.KontoID);
            Setze(grd, r, "Datum", u.Datum);
            Setze(grd, r, "Konto", k == null ? "" : k.ToString());
            Setze(grd, r, "Name", u.Name);
            Setze(grd, r, "Verwendungszweck", u.Vwz);
            Setze(grd, r, "Kategorie", mKategorien == null ? "" : mKategorien.FullName(u.Kategorie));
            if (mAusw.Notizen) Setze(grd, r, "Notiz", u.Notiz);
            Setze(grd, r, "Betrag", MibelixProcs.Betrag2String(u.Betrag));
            grd.SetRowData(r, u.UmsID);
            if (!mUms.ContainsKey(u.UmsID)) mUms[u.UmsID] = u;
        }

        /// <summary>
        /// Schreibt in die Spalte namens sSpalte der Tabelle.
        /// </summary>
        private static void Setze(MibelixDataGrid grd, int r, string sSpalte, string sText)
        {
            int i = grd.ColumnList.FindIndex(c => c.Name == sSpalte);
            if (i > -1) grd.SetText(r, i, sText);
        }

        /// <summary>
        /// Die Tabelle, deren Umsätze gewählt werden: die Details oder die Buchungen der Tabelle.
        /// </summary>
        private MibelixDataGrid UmsGrid()
        {
            return Details ? DetailsGrid : KatGrid;
        }
        #endregion

        #region Events
        /// <summary>
        /// Eine Zelle einer Zeile zeigt die Umsätze ihres Zeitraums, der Name und die Summen alle.
        /// </summary>
        private void KatGrid_GridClicked(int Row, int ID)
        {
            if (mDaten.AnzeigeUms || Row < 0 || Row >= mDaten.Zeilen.Count) return;
            AuswZeile z = mDaten.Zeilen[Row];
            DataGridColumn col = KatGrid.aGrid.CurrentColumn;
            int iSpalte = col == null ? -1 : mDaten.Spalten.IndexOf(Convert.ToString(col.Header));
            ZeigeDetails(iSpalte < 0 ? z.Umsaetze : z.Umsaetze.FindAll(u => u.Spalte == iSpalte));
        }

        private void Grid_GridDblClicked(int Row, int ID)
        {
            if (ID > 0) ShowUmsDetails?.Invoke(this.Row, Rows, this.ID);
        }

        private void Menu_Click(string key)
        {
            PopupClick?.Invoke(key);
        }

        private void ccChart_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            mbImage = true;
        }

        private void grd_PreviewMouseDown(object sender, MouseButtonEventArgs e)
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
