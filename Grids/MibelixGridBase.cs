using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Serialization;
using Microsoft.Win32;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Print;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Serialize;

namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Gemeinsame Grundlage der Tabellen (MibelixDataGrid, MibelixKontoGrid, MibelixUmsGrid_Detail):
    /// das gespeicherte Spaltenlayout (Serialiser.CurUser.Grid.Tables, beim ersten Mal aus
    /// FixData\Options.aop9), Zeilen und Zellen einer DataTable-Tabelle, Spalten ein-/ausblenden,
    /// Sortierung, Summen der markierten Zeilen, Drucken, CSV-Export und Suche.
    /// Die abgeleitete Tabelle setzt mGrid auf ihr DataGrid.
    /// </summary>
    public class MibelixGridBase : UserControl
    {
        public const string FEHLER = "Es ist ein Fehler aufgetreten:\r\n\r\n";
        public const string SORT_ASC = "Ascending";
        public const string SORT_DSC = "Descending";
        public const string SORT_NONE = "None";
        private const string ROWDATA = "RowData";
        private const string ROWNUMBER = "RowNumber";

        #region Typen
        /// <summary>
        /// Die Layouts der Tabelle; der Name ist der Schlüssel des gespeicherten Spaltenlayouts.
        /// M_Append, M_Edit und M_ReadOnly sind Bits, die sich kombinieren lassen.
        /// </summary>
        public enum eModus
        {
            Standard = 0,
            Umsatz,
            Konto_Übersicht,
            Auf_Offen_Alle,
            Auf_Offen_Einzel_Ueb,
            Auf_Offen_Termin_Ändern,
            Ausw_Gespeichert,
            Auswertung,
            Auswertung_Details,
            BestandsLastabruf,
            Budgetlauf_Umsatz,
            Depot2,
            DepotChart,
            DepotDetails,
            DepotOrderbuch,
            DepotSums,
            Details,
            Empfänger,
            Kontenmedien,
            Kontenverwaltung,
            Kontoauszug,
            ListeAuswahl,
            MultiPay,
            NeueKonten,
            Planung_Geplante_Zahlung,
            RechteUser,
            SammelEinzel,
            SammelSplitten,
            SammelSplittenEinzel,
            SendBestandLast,
            SendKontoNeu,
            SendListe,
            Sendeprotokolle,
            Start_UmsVorschau,
            UmsVorschau,
            Zahl_Lastschriften,
            Zahlungsverkehr,
            M_Append = 0x1000,
            M_Edit = 0x2000,
            M_ReadOnly = 0x4000
        }

        public enum eGridTyp
        {
            DataGrid,
            KontoGrid,
            UmsGrid_Detail
        }

        /// <summary>
        /// Wie das Kategorien-Popup (MibelixHierarchieGrid) benutzt wird: Auswahl einer Kategorie
        /// oder Bearbeiten der Liste.
        /// </summary>
        public enum eKategorieModus
        {
            Auswahl,
            Bearbeiten
        }

        /// <summary>
        /// Die Ecke, an der das Details-Popup seinen Pfeil zeigt.
        /// </summary>
        public enum enOrientation
        {
            MoveTopLeft,
            MoveTopRight,
            MoveBottomLeft,
            MoveBottomRight
        }

        /// <summary>
        /// Bits in Umsätze.EditStatus.
        /// </summary>
        public enum enumEditStatus
        {
            Split = 2,
            /// <summary>Zum Umsatz gibt es Zusatzzeilen aus einer anderen Quelle (UmsZusatz.Typ 2).</summary>
            ZusatzExtern = 4
        }

        public delegate void GridClickEventHandler(int Row, int ID);
        public delegate void GridDoubleClickEventHandler(int Row, int ID);
        public delegate void GridPopupClickEventHandler(string key, List<int> IDs);
        public delegate void RefreshUnreadEventHandler();
        public delegate void RefreshSumsEventHandler();
        public delegate void RefreshKategorienEventHandler();
        #endregion

        #region Felder
        protected DataGrid mGrid;
        protected DataTable mTable = new DataTable();
        protected RecordSet mRS;
        protected Connection mDB;
        protected List<GridColumn> lColumns = new List<GridColumn>();
        protected List<GridColumn> lColumnsUnsorted = new List<GridColumn>();
        protected GridTable mGridTable;
        protected int mTableInd = -1;
        protected string mKey = "";
        protected eModus mModus;
        protected eGridTyp mGridTyp;
        protected DataGridColumn mCol;
        protected bool mbColSortAsc = true;
        protected string msColSort = "";

        protected int mRow = -1;
        protected int mID;
        protected int mEditRow = -1;
        protected int mEditCol = -1;
        protected string mEditText = "";
        protected string mEditTextOld = "";
        protected bool mbEdit;
        protected bool mbInit;
        protected bool mbFormatGrid;
        protected bool mbExtendLastCol;
        protected bool mbHideKat = true;
        protected int mKatCol = -1;
        protected int mKategorie;
        protected DataGridCell mDGC;
        protected double mTop;
        protected double mLeft;
        protected double mBottom;
        protected bool mIsColumContextMenuOpen;
        protected string mKontoWaehrung = "";
        protected int mAnzDetailRows;
        protected bool mColExpanded;
        protected bool mDoMarkAsRead = true;
        protected bool mDoUmsSelChanged = true;
        protected bool mDoCBSelectChanged = true;
        protected ComboBox mCBSort;
        protected int mCHKCol = -1;
        protected bool mAllowDrop;
        protected bool mbBold;
        protected List<int> lstBoldRows = new List<int>();
        protected List<int> lstUnsortedRows = new List<int>();
        protected List<clsRowData> lstRowData = new List<clsRowData>();
        /// <summary>Spalte der Beträge, die bei mehreren markierten Zeilen summiert werden; -1 keine.</summary>
        protected int SumColumn = -1;
        protected string sLogPath = "";

        protected bool _Resized;
        protected bool _IsResizingColumn;
        protected string _ResizedColumnHeader = "";
        protected int _ResizedColumnIndex = -1;
        protected bool bDoResize;
        protected bool bExop_DetailsMargin = true;
        protected bool bExop_SumsMargin = true;
        protected bool bUmsHScrollbar;
        protected double dMinWidthBetrag = 80;
        protected double dMinWidthDatum = 75;
        protected double dMinWidthColumn = 50;

        protected frmSuche _frmSuche;
        protected bool bSucheOpen;
        private int mSucheRow;

        protected ExpandableOptions Exop;
        protected ExpandableSums Exop_Sum;
        protected ExpandableOptions_Konto Exop_Konto;
        protected ExpandableOptions_Ums Exop_Ums;
        protected ExpandableDetails_Ums Exop_Ums_Details;

        private List<KontoDaten> mKontolisteIntern = new List<KontoDaten>();
        private MibelixSerializer mSerialiser;
        #endregion

        #region Eigenschaften
        /// <summary>
        /// Die Konten, die die Tabelle zeigt oder zur Auswahl anbietet; die Spalten mit einer
        /// Konto-ID zeigen deren Namen (KontoIDToNameConverter).
        /// </summary>
        protected List<KontoDaten> mKontoliste
        {
            get { return mKontolisteIntern; }
            set
            {
                mKontolisteIntern = value ?? new List<KontoDaten>();
                Global.Konten = mKontolisteIntern;
            }
        }

        /// <summary>
        /// Die Konten der Seite, die die Tabelle zeigt (z.B. die Konten des Benutzers auf der
        /// Umsatzseite).
        /// </summary>
        public List<KontoDaten> Kontoliste
        {
            get { return mKontoliste; }
            set { mKontoliste = value; }
        }

        /// <summary>
        /// Die Optionen des angemeldeten Benutzers (Spaltenlayouts, Schalter).
        /// </summary>
        protected MibelixSerializer Serialiser
        {
            get { return mSerialiser ?? MibelixOption.Serializer; }
            set { mSerialiser = value; }
        }

        /// <summary>
        /// Die Datenbank, in die die Tabelle Änderungen schreibt.
        /// </summary>
        protected Connection SQLConnection
        {
            get { return mDB; }
            set { mDB = value; }
        }

        /// <summary>
        /// Die Symbole der Konten (Kontentabelle).
        /// </summary>
        protected MibelixImages Images { get; set; }

        /// <summary>
        /// Die markierte Zeile; -1 ohne Markierung. Setzen markiert die Zeile und zeigt sie.
        /// </summary>
        public int Row
        {
            get
            {
                if (mGrid == null) return mRow;
                return mGrid.SelectedIndex > -1 ? mGrid.SelectedIndex : mRow;
            }
            set
            {
                mRow = value;
                if (mGrid == null || value < 0 || value >= mGrid.Items.Count) return;
                mGrid.SelectedIndex = value;
                mID = GetRowData(value);
                mGrid.ScrollIntoView(mGrid.Items[value]);
            }
        }

        /// <summary>
        /// Anzahl der Zeilen. Setzen fügt leere Zeilen an oder entfernt die letzten.
        /// </summary>
        public int Rows
        {
            get
            {
                if (mGrid != null && mGrid.ItemsSource != null && !(mGrid.ItemsSource is DataView)) return mGrid.Items.Count;
                return mTable.Rows.Count;
            }
            set
            {
                while (mTable.Rows.Count < value)
                {
                    DataRow r = mTable.NewRow();
                    if (mTable.Columns.Contains(ROWNUMBER)) r[ROWNUMBER] = mTable.Rows.Count.ToString();
                    mTable.Rows.Add(r);
                }
                while (mTable.Rows.Count > value && value >= 0)
                    mTable.Rows.RemoveAt(mTable.Rows.Count - 1);
            }
        }

        /// <summary>Höhe einer Zeile.</summary>
        public double RowHeight
        {
            get { return mGrid == null || double.IsNaN(mGrid.RowHeight) ? 0 : mGrid.RowHeight; }
        }

        /// <summary>
        /// Die Zeilennummern der markierten Zeilen (Umsätze: ihre RowNumber).
        /// </summary>
        public List<int> SelectedRowNumbers
        {
            get
            {
                List<int> list = new List<int>();
                if (mGrid == null) return list;
                foreach (object o in mGrid.SelectedItems)
                {
                    MibelixUmsatz ums = o as MibelixUmsatz;
                    if (ums != null) list.Add(ums.RowNumber);
                    else list.Add(mGrid.Items.IndexOf(o));
                }
                return list;
            }
        }

        /// <summary>
        /// Die Daten (IDs) der markierten Zeilen, in der Reihenfolge der Markierung.
        /// </summary>
        public virtual List<int> SelectedRows
        {
            get
            {
                List<int> list = new List<int>();
                if (mGrid == null) return list;
                foreach (object o in mGrid.SelectedItems)
                    list.Add(GetItemID(o));
                return list;
            }
        }

        /// <summary>Die IDs der Zeilen, die beim letzten Klick markiert waren.</summary>
        public List<int> SelectedRowIDs { get; set; } = new List<int>();

        /// <summary>Ob die Spaltenköpfe gezeigt werden.</summary>
        public bool ShowHeader
        {
            get { return mGrid != null && mGrid.HeadersVisibility == DataGridHeadersVisibility.All; }
            set
            {
                if (mGrid != null)
                    mGrid.HeadersVisibility = value ? DataGridHeadersVisibility.All : DataGridHeadersVisibility.None;
            }
        }

        /// <summary>Ein eigenes Kontextmenü des Aufrufers für die Zeilen.</summary>
        public ContextMenu CtxMenu
        {
            get { return mGrid == null ? null : mGrid.ContextMenu; }
            set
            {
                if (mGrid == null) return;
                mGrid.ContextMenu = value;
                if (value != null) value.IsOpen = true;
            }
        }
        #endregion

        #region Layout laden und speichern
        /// <summary>
        /// Das gespeicherte Spaltenlayout zu mKey. Fehlt es beim Benutzer, wird die Vorgabe aus
        /// der Vorlage der Optionendatei übernommen. Null, wenn es keines gibt.
        /// </summary>
        protected GridTable LoadColumns()
        {
            List<GridTable> tables = Serialiser.CurUser.Grid.Tables;
            mTableInd = tables.FindIndex(t => t.Key == mKey);
            if (mTableInd < 0)
            {
                GridTable fix = LoadFixColumns(mKey);
                if (fix == null)
                {
                    mGridTable = null;
                    return null;
                }
                tables.Add(fix);
                mTableInd = tables.Count - 1;
            }
            mGridTable = tables[mTableInd];
            if (mGridTable.Columns == null) mGridTable.Columns = new List<GridColumn>();
            return mGridTable;
        }

        /// <summary>
        /// Das Layout sKey aus der Vorlage (FixData\Options.aop9), oder null.
        /// </summary>
        private GridTable LoadFixColumns(string sKey)
        {
            string sFix = Serialiser.FixData;
            if (string.IsNullOrEmpty(sFix)) sFix = MibelixOption.Paths.FixData + "Options.aop9";
            if (!File.Exists(sFix)) return null;
            try
            {
                using (StreamReader read = new StreamReader(sFix, System.Text.Encoding.UTF8))
                {
                    CurrentUser fix = (CurrentUser)new XmlSerializer(typeof(CurrentUser)).Deserialize(read);
                    return fix.Grid.Table(sKey);
                }
            }
            catch (Exception ex)
            {
                Log.Error("MibelixGridBase.LoadColumns", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Übernimmt Breite und Position der Spalten aus der Tabelle in das Layout des Benutzers
        /// (im Speicher; geschrieben wird es mit den Optionen).
        /// </summary>
        protected void Save()
        {
            if (mGrid == null || mGridTable == null || lColumns == null) return;
            foreach (DataGridColumn dc in mGrid.Columns)
            {
                GridColumn gc = FindGridColumn(dc);
                if (gc == null) continue;
                if (dc.Width.IsStar)
                {
                    gc.Width = dc.Width.Value;
                    gc.WidthUnit = DataGridLengthUnitType.Star;
                }
                else if (dc.ActualWidth > 0)
                {
                    gc.Width = Math.Round(dc.ActualWidth);
                    gc.WidthUnit = DataGridLengthUnitType.Pixel;
                }
                gc.Index = dc.DisplayIndex;
            }
            mGridTable.Columns = lColumns;
            if (!string.IsNullOrEmpty(msColSort))
            {
                mGridTable.SortCol = msColSort;
                if (mGridTable.SortDirection != SORT_NONE && !string.IsNullOrEmpty(mGridTable.SortDirection))
                    mGridTable.SortDirection = mbColSortAsc ? SORT_ASC : SORT_DSC;
            }
            List<GridTable> tables = Serialiser.CurUser.Grid.Tables;
            if (mTableInd > -1 && mTableInd < tables.Count) tables[mTableInd] = mGridTable;
        }

        /// <summary>
        /// Save und die Optionen des Benutzers schreiben.
        /// </summary>
        protected void SaveColumns()
        {
            Save();
            try
            {
                Serialiser.Write();
            }
            catch (Exception ex)
            {
                Log.Error("MibelixGridBase.SaveColumns", ex.Message);
            }
        }

        /// <summary>
        /// Die Layoutspalte einer Tabellenspalte: über die Überschrift, sonst über den Feldnamen.
        /// </summary>
        protected GridColumn FindGridColumn(DataGridColumn dc)
        {
            string sHeader = dc.Header as string;
            foreach (GridColumn gc in lColumns)
            {
                if (sHeader != null && gc.Name == sHeader) return gc;
            }
            foreach (GridColumn gc in lColumns)
            {
                if (!string.IsNullOrEmpty(dc.SortMemberPath) && gc.Binding == dc.SortMemberPath) return gc;
            }
            return null;
        }

        /// <summary>
        /// Überträgt Sichtbarkeit, Breite und Position der Layoutspalten auf die Tabelle (nach dem
        /// Ändern im Layout-Fenster).
        /// </summary>
        protected void ShowColumns()
        {
            if (mGrid == null) return;
            foreach (DataGridColumn dc in mGrid.Columns)
            {
                GridColumn gc = FindGridColumn(dc);
                if (gc == null) continue;
                ColumnFlags flags = new ColumnFlags(gc.Flag);
                dc.Visibility = flags.Visible ? Visibility.Visible : Visibility.Hidden;
                if (!double.IsNaN(gc.Width) && gc.Width > 0)
                    dc.Width = new DataGridLength(gc.Width, gc.WidthUnit);
                if (gc.Index > -1 && gc.Index < mGrid.Columns.Count)
                    dc.DisplayIndex = gc.Index;
            }
        }

        protected void ShowUmsColumns()
        {
            ShowColumns();
        }

        protected void ShowColumnsKonto()
        {
            ShowColumns();
        }

        /// <summary>
        /// Sortiert nach msColSort in der Richtung mbColSortAsc.
        /// </summary>
        protected void SetSortColumn()
        {
            if (mGrid == null || string.IsNullOrEmpty(msColSort) || msColSort == SORT_NONE) return;
            DataGridColumn col = null;
            foreach (DataGridColumn dc in mGrid.Columns)
            {
                if (dc.Header is string && (string)dc.Header == msColSort)
                {
                    col = dc;
                    break;
                }
            }
            if (col == null || string.IsNullOrEmpty(col.SortMemberPath)) return;
            ListSortDirection dir = mbColSortAsc ? ListSortDirection.Ascending : ListSortDirection.Descending;
            try
            {
                mGrid.Items.SortDescriptions.Clear();
                mGrid.Items.SortDescriptions.Add(new SortDescription(col.SortMemberPath, dir));
            }
            catch (Exception ex)
            {
                Log.Error("MibelixGridBase.SetSortColumn", ex.Message);
                return;
            }
            foreach (DataGridColumn dc in mGrid.Columns) dc.SortDirection = null;
            col.SortDirection = dir;
            mCol = col;
        }
        #endregion

        #region Aussehen
        /// <summary>
        /// Schrift, Linien und Auswahlverhalten wie in allen Tabellen.
        /// </summary>
        protected void SetGridLookAndFeel()
        {
            if (mGrid == null) return;
            mGrid.FontSize = Global.grdCustom.FontSize;
            mGrid.GridLinesVisibility = DataGridGridLinesVisibility.Horizontal;
            mGrid.HorizontalGridLinesBrush = new SolidColorBrush(Color.FromRgb(0xE3, 0xE8, 0xEE));
            mGrid.SelectionUnit = DataGridSelectionUnit.FullRow;
            mGrid.HeadersVisibility = DataGridHeadersVisibility.All;
            mGrid.RowHeaderWidth = 0;
            mGrid.CanUserAddRows = false;
            mGrid.CanUserDeleteRows = false;
            mGrid.Background = Brushes.White;
        }

        /// <summary>
        /// Die Farben und die Schrift der Tabelle für den DataContext des DataGrids.
        /// </summary>
        protected GridCustom SetColors()
        {
            return Global.grdCustom;
        }

        /// <summary>
        /// Die Zeilenhöhe zur Schriftgröße, z.B. 23 bei 12 Punkt.
        /// </summary>
        protected double SetRowHeight()
        {
            return Math.Round(Global.grdCustom.FontSize * 1.5 + 5);
        }

        /// <summary>
        /// Verteilt die Breite: was frei bleibt, bekommt die letzte sichtbare Spalte (bzw. bei
        /// bAlle alle sichtbaren anteilig); mit bEinpassen wird ein zu breites Layout über die
        /// Spalte Verwendungszweck (sonst die breiteste) eingepasst. True, wenn alle sichtbaren
        /// Spalten ohne Bildlaufleiste Platz haben.
        /// </summary>
        protected bool ResizeColumns(bool bAlle, bool bEinpassen)
        {
            if (mGrid == null || mGrid.ActualWidth <= 0) return false;
            double dFrei = mGrid.ActualWidth - SystemParameters.VerticalScrollBarWidth - 4;
            List<DataGridColumn> sichtbar = mGrid.Columns.Where(c => c.Visibility == Visibility.Visible)
                .OrderBy(c => c.DisplayIndex).ToList();
            if (sichtbar.Count == 0) return true;
            if (sichtbar.Any(c => c.Width.IsStar)) return true;

            double dSumme = sichtbar.Sum(c => c.ActualWidth > 0 ? c.ActualWidth : c.Width.DisplayValue);
            double dDiff = dFrei - dSumme;
            if (dDiff > 1)
            {
                if (bAlle)
                {
                    List<DataGridColumn> breit = sichtbar.Where(c => c.CanUserResize).ToList();
                    if (breit.Count == 0) breit = sichtbar;
                    foreach (DataGridColumn c in breit)
                        c.Width = new DataGridLength(c.ActualWidth + dDiff / breit.Count);
                }
                else
                {
                    DataGridColumn last = sichtbar[sichtbar.Count - 1];
                    last.Width = new DataGridLength(last.ActualWidth + dDiff);
                }
                return true;
            }
            if (dDiff < -1 && bEinpassen)
            {
                DataGridColumn c = sichtbar.FirstOrDefault(x => (x.Header as string) == "Verwendungszweck")
                    ?? sichtbar.OrderByDescending(x => x.ActualWidth).First();
                double dNeu = Math.Max(c.MinWidth > 0 ? c.MinWidth : dMinWidthColumn, c.ActualWidth + dDiff);
                c.Width = new DataGridLength(dNeu);
                dDiff += c.ActualWidth - dNeu;
            }
            return dDiff >= -1;
        }

        /// <summary>
        /// Hintergrund einer Zeile; mit bInaktiv grau geschrieben, mit bFett fett. Die Zeile muss
        /// erzeugt sein (nach dem Laden der Tabelle).
        /// </summary>
        public void SetRowBackgroundColor(int row, Brush brush, bool bInaktiv, bool bFett = false)
        {
            DataGridRow r = GetRowContainer(row);
            if (r == null) return;
            r.Background = brush;
            if (bInaktiv) r.Foreground = Brushes.Gray;
            if (bFett) r.FontWeight = FontWeights.Bold;
        }

        /// <summary>
        /// Zeile fett oder normal; mit bMerken gilt das auch nach neuem Aufbau der Zeilen.
        /// </summary>
        public void SetBold(int row, bool bBold, bool bMerken)
        {
            if (bMerken)
            {
                if (bBold && !lstBoldRows.Contains(row)) lstBoldRows.Add(row);
                if (!bBold) lstBoldRows.Remove(row);
                mbBold = lstBoldRows.Count > 0;
            }
            DataGridRow r = GetRowContainer(row);
            if (r != null) r.FontWeight = bBold ? FontWeights.Bold : FontWeights.Normal;
        }

        private DataGridRow GetRowContainer(int row)
        {
            if (mGrid == null || row < 0 || row >= mGrid.Items.Count) return null;
            return mGrid.ItemContainerGenerator.ContainerFromIndex(row) as DataGridRow;
        }

        /// <summary>
        /// Eine Hinweiszeile, wenn die Tabelle leer ist.
        /// </summary>
        protected void InsertInfoRow()
        {
            if (mGrid == null) return;
            Konten konten = mGrid.ItemsSource as Konten;
            if (konten != null)
            {
                clsKonto info = new clsKonto();
                info.Kontoname = "Es sind keine Konten vorhanden.";
                info.ShowCheck = Visibility.Collapsed;
                info.ShowAkt = Visibility.Collapsed;
                info.ShowAbruf = Visibility.Collapsed;
                info.ShowAbrufIcon = Visibility.Collapsed;
                konten.Add(info);
                return;
            }
            if (mTable.Columns.Count > 0)
            {
                Rows = 1;
                SetText(0, 0, "Keine Daten vorhanden.");
            }
        }

        /// <summary>
        /// Zeigt die Zeilendetails eines Umsatzes, wenn er aufgeklappt ist und Details hat.
        /// </summary>
        protected void SetDetails(MibelixUmsatz ums)
        {
            if (mGrid == null || ums == null) return;
            DataGridRow r = mGrid.ItemContainerGenerator.ContainerFromItem(ums) as DataGridRow;
            if (r == null) return;
            bool bShow = ums.IsExpanded && ums.CanExpand && (ums.ShowDetails || ums.ShowDetailsExtended || ums.IsSplit);
            r.DetailsVisibility = bShow ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region Zeilen und Zellen (DataTable)
        /// <summary>
        /// Die Zeile row in der angezeigten Reihenfolge (nach dem Binden), sonst der Tabelle.
        /// </summary>
        private DataRow GetDataRow(int row)
        {
            DataView dv = mGrid == null ? null : mGrid.ItemsSource as DataView;
            if (dv != null && row > -1 && row < mGrid.Items.Count)
            {
                DataRowView rv = mGrid.Items[row] as DataRowView;
                if (rv != null) return rv.Row;
            }
            if (row < 0 || row >= mTable.Rows.Count) return null;
            return mTable.Rows[row];
        }

        /// <summary>
        /// Schreibt den Text in die Zelle; Betrags- und Ja/Nein-Spalten bekommen den Wert.
        /// </summary>
        public void SetText(int row, int col, string text)
        {
            DataRow r = GetDataRow(row);
            if (r == null || col < 0 || col >= mTable.Columns.Count) return;
            DataColumn dc = mTable.Columns[col];
            r[col] = ToColumnValue(dc, text);
        }

        private static object ToColumnValue(DataColumn dc, string text)
        {
            if (dc.DataType == typeof(string)) return text ?? "";
            if (string.IsNullOrEmpty(text)) return DBNull.Value;
            if (dc.DataType == typeof(decimal)) return (decimal)MibelixProcs.BetragWert(text);
            if (dc.DataType == typeof(double)) return MibelixProcs.BetragWert(text);
            if (dc.DataType == typeof(bool))
            {
                bool b;
                return bool.TryParse(text, out b) ? (object)b : text == "1";
            }
            return Convert.ChangeType(text, dc.DataType, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Der Text der Zelle; Beträge als "1234,56", leere Zellen als "".
        /// </summary>
        public string GetText(int row, int col)
        {
            DataRow r = GetDataRow(row);
            if (r == null || col < 0 || col >= mTable.Columns.Count) return "";
            object o = r[col];
            if (o == null || o == DBNull.Value) return "";
            if (o is decimal) return MibelixProcs.Betrag2String((double)(decimal)o);
            if (o is double) return MibelixProcs.Betrag2String((double)o);
            return o.ToString();
        }

        public void SetBool(int row, int col, bool bWert)
        {
            SetText(row, col, bWert.ToString());
        }

        /// <summary>
        /// Merkt zur Zeile einen Wert (meist die ID ihres Datensatzes).
        /// </summary>
        public virtual void SetRowData(int row, int data)
        {
            if (!mTable.Columns.Contains(ROWDATA)) mTable.Columns.Add(ROWDATA, typeof(string));
            DataRow r = GetDataRow(row);
            if (r == null) return;
            r[ROWDATA] = data.ToString();
            lstRowData.RemoveAll(d => d.Row == row);
            lstRowData.Add(new clsRowData { Row = row, Data = data });
        }

        /// <summary>
        /// Der mit SetRowData gemerkte Wert der Zeile, 0 ohne.
        /// </summary>
        public virtual int GetRowData(int row)
        {
            if (mGrid != null && row > -1 && row < mGrid.Items.Count && !(mGrid.ItemsSource is DataView))
                return GetItemID(mGrid.Items[row]);
            DataRow r = GetDataRow(row);
            if (r == null || !mTable.Columns.Contains(ROWDATA)) return 0;
            return MibelixProcs.StringToInt(r[ROWDATA] == DBNull.Value ? "" : r[ROWDATA].ToString());
        }

        /// <summary>
        /// Die ID hinter einer Zeile: RowData, Umsatz- oder Konto-ID.
        /// </summary>
        protected int GetItemID(object item)
        {
            DataRowView rv = item as DataRowView;
            if (rv != null)
            {
                if (!rv.Row.Table.Columns.Contains(ROWDATA)) return 0;
                object o = rv.Row[ROWDATA];
                return o == DBNull.Value ? 0 : MibelixProcs.StringToInt(o.ToString());
            }
            MibelixUmsatz ums = item as MibelixUmsatz;
            if (ums != null) return ums.ID;
            clsKonto konto = item as clsKonto;
            if (konto != null) return konto.ID;
            return 0;
        }

        /// <summary>
        /// Markiert die Zeile mit der ID (SetRowData).
        /// </summary>
        public virtual void SelectRowWithID(int ID)
        {
            if (mGrid == null) return;
            for (int i = 0; i < mGrid.Items.Count; i++)
            {
                if (GetItemID(mGrid.Items[i]) == ID)
                {
                    Row = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Bindet die Zeilen an die Tabelle; mit bAuswahlHalten bleibt die markierte Zeile markiert.
        /// </summary>
        public void SetItemSource(bool bAuswahlHalten)
        {
            if (mGrid == null) return;
            int row = mGrid.SelectedIndex;
            mGrid.ItemsSource = mTable.DefaultView;
            SetSortColumn();
            if (bAuswahlHalten && row > -1 && row < mGrid.Items.Count) mGrid.SelectedIndex = row;
        }

        /// <summary>
        /// Entfernt alle Zeilen.
        /// </summary>
        protected void Clear()
        {
            mTable.Rows.Clear();
            lstRowData.Clear();
            lstBoldRows.Clear();
            lstUnsortedRows.Clear();
            mbBold = false;
            mRow = -1;
            mID = 0;
        }

        /// <summary>
        /// Zeichnet die Zeilen neu (nach Änderungen an ihren Daten).
        /// </summary>
        public void Refresh()
        {
            if (mGrid == null) return;
            mGrid.Items.Refresh();
        }

        /// <summary>
        /// Die Spalte der Tabelle (Index in Columns), die an Position col steht.
        /// </summary>
        protected int GetColIndex(int col)
        {
            if (mGrid == null) return col;
            for (int i = 0; i < mGrid.Columns.Count; i++)
            {
                if (mGrid.Columns[i].DisplayIndex == col) return i;
            }
            return col;
        }

        /// <summary>
        /// Die Spalte mit der Überschrift sName (wie GetColIndex), -1 ohne.
        /// </summary>
        protected int GetColIndexByName(string sName)
        {
            if (mGrid == null) return -1;
            foreach (DataGridColumn dc in mGrid.Columns)
            {
                if ((dc.Header as string) == sName) return GetColIndex(dc.DisplayIndex);
            }
            return -1;
        }

        /// <summary>
        /// Nach dem Verschieben einer Spalte: die Spalte der DataTable rückt an dieselbe Position,
        /// damit Zellen weiter über die angezeigte Position gelesen werden.
        /// </summary>
        protected void ReorderDataTable(DataGridColumnEventArgs e)
        {
            if (e == null || e.Column == null) return;
            string sFeld = GetBindingPath(e.Column);
            if (string.IsNullOrEmpty(sFeld) || !mTable.Columns.Contains(sFeld)) return;
            int pos = e.Column.DisplayIndex;
            if (pos < 0 || pos >= mTable.Columns.Count) return;
            mTable.Columns[sFeld].SetOrdinal(pos);
        }

        /// <summary>
        /// Nach dem Verschieben durch den Benutzer: die Positionen kommen ins Layout. Die Spalte
        /// iFest (die Spalte der schwebenden Auswahlliste) bleibt an ihrer Position.
        /// </summary>
        protected void ReorderTableColumns(DataGridColumnEventArgs e, int iFest)
        {
            if (mGrid == null) return;
            if (iFest > -1 && iFest < mGrid.Columns.Count)
            {
                GridColumn gcFest = FindGridColumn(mGrid.Columns[iFest]);
                if (gcFest != null && mGrid.Columns[iFest].DisplayIndex != gcFest.Index
                    && gcFest.Index > -1 && gcFest.Index < mGrid.Columns.Count)
                    mGrid.Columns[iFest].DisplayIndex = gcFest.Index;
            }
            foreach (DataGridColumn dc in mGrid.Columns)
            {
                GridColumn gc = FindGridColumn(dc);
                if (gc != null) gc.Index = dc.DisplayIndex;
            }
            Save();
        }

        private static string GetBindingPath(DataGridColumn dc)
        {
            DataGridBoundColumn bc = dc as DataGridBoundColumn;
            Binding b = bc == null ? null : bc.Binding as Binding;
            if (b != null && b.Path != null) return b.Path.Path;
            return dc.SortMemberPath;
        }

        /// <summary>
        /// Ob die aktuelle Zelle in einer Spalte mit Kontrollkästchen liegt.
        /// </summary>
        protected bool IsCheckBoxColumn()
        {
            return mGrid != null && mGrid.CurrentCell.Column is DataGridCheckBoxColumn;
        }
        #endregion

        #region Spalten anlegen
        protected void AddCheckBoxColumn(GridColumn gc, ColumnFlags flags, bool bSort)
        {
            DataGridCheckBoxColumn col = new DataGridCheckBoxColumn();
            col.Header = gc.Name;
            col.Binding = new Binding(gc.Binding) { Mode = BindingMode.OneWay };
            col.Width = new DataGridLength(double.IsNaN(gc.Width) || gc.Width <= 0 ? 30 : gc.Width, gc.WidthUnit);
            col.DisplayIndex = gc.Index;
            col.Visibility = flags.Visible ? Visibility.Visible : Visibility.Hidden;
            col.CanUserSort = bSort;
            col.CanUserResize = !flags.CannotResize;
            col.CanUserReorder = !flags.CannotReorder;
            col.IsReadOnly = true;
            mCHKCol = gc.Index;
            mGrid.Columns.Add(col);
        }

        protected void AddImageColumn(GridColumn gc, ColumnFlags flags, bool bSort)
        {
            DataGridTemplateColumn col = new DataGridTemplateColumn();
            col.Header = gc.Name;
            FrameworkElementFactory img = new FrameworkElementFactory(typeof(Image));
            img.SetBinding(Image.SourceProperty, new Binding(gc.Binding));
            img.SetValue(Image.StretchProperty, Stretch.None);
            col.CellTemplate = new DataTemplate { VisualTree = img };
            col.Width = new DataGridLength(double.IsNaN(gc.Width) || gc.Width <= 0 ? 30 : gc.Width, gc.WidthUnit);
            col.DisplayIndex = gc.Index;
            col.Visibility = flags.Visible ? Visibility.Visible : Visibility.Hidden;
            col.SortMemberPath = gc.Binding;
            col.CanUserSort = bSort;
            col.CanUserResize = !flags.CannotResize;
            col.CanUserReorder = !flags.CannotReorder;
            mGrid.Columns.Add(col);
        }

        /// <summary>
        /// Eine Spalte mit Auswahlliste; die Einträge sind die der Zeilen (Global.CBItems).
        /// </summary>
        protected void AddComboBoxColumn(GridColumn gc, bool bVisible, bool bSort)
        {
            DataGridComboBoxColumn col = new DataGridComboBoxColumn();
            col.Header = gc.Name;
            List<string> items = new List<string>();
            foreach (CBColumnItems ci in Global.CBItems)
            {
                foreach (CBItem i in ci.Items)
                    if (!items.Contains(i.Text)) items.Add(i.Text);
            }
            col.ItemsSource = items;
            col.SelectedItemBinding = new Binding(gc.Binding);
            col.Width = new DataGridLength(double.IsNaN(gc.Width) || gc.Width <= 0 ? 100 : gc.Width, gc.WidthUnit);
            col.DisplayIndex = gc.Index;
            col.Visibility = bVisible ? Visibility.Visible : Visibility.Hidden;
            col.SortMemberPath = gc.Binding;
            col.CanUserSort = bSort;
            mGrid.IsReadOnly = false;
            mGrid.Columns.Add(col);
        }

        /// <summary>
        /// Unsichtbare Spalten für den gemerkten Zeilenwert (und mit bRowNumber die Zeilennummer),
        /// nach denen sortiert werden kann.
        /// </summary>
        protected void AddRowDataColumn(bool bRowNumber)
        {
            AddHiddenColumn(ROWDATA);
            if (bRowNumber) AddHiddenColumn(ROWNUMBER);
        }

        private void AddHiddenColumn(string sName)
        {
            foreach (DataGridColumn dc in mGrid.Columns)
                if ((dc.Header as string) == sName) return;
            DataGridTextColumn col = new DataGridTextColumn();
            col.Header = sName;
            col.Binding = new Binding(sName);
            col.SortMemberPath = sName;
            col.Visibility = Visibility.Collapsed;
            col.IsReadOnly = true;
            mGrid.Columns.Add(col);
        }
        #endregion

        #region Maus und Tastatur
        /// <summary>
        /// Ob der Klick in einer Zeile lag; merkt dann Zeile und ID.
        /// </summary>
        protected bool IsRow(object sender, DependencyObject source)
        {
            DataGrid grid = sender as DataGrid ?? mGrid;
            if (grid == null || source == null) return false;
            DataGridRow row = ItemsControl.ContainerFromElement(grid, source) as DataGridRow;
            if (row == null) return false;
            SetRowAndID(row.Item, row.GetIndex());
            return true;
        }

        /// <summary>
        /// Ob die Auswahl eine Zeile getroffen hat (SelectionChanged); merkt dann Zeile und ID.
        /// </summary>
        protected bool IsRowSelChanged(object sender, DependencyObject source)
        {
            DataGrid grid = sender as DataGrid ?? mGrid;
            if (grid == null) return false;
            // Events of combo boxes or other controls inside a row bubble up as well.
            if (source != null && !(source is DataGrid)) return false;
            if (grid.SelectedItem == null) return false;
            SetRowAndID(grid.SelectedItem, grid.SelectedIndex);
            return true;
        }

        private void SetRowAndID(object item, int index)
        {
            MibelixUmsatz ums = item as MibelixUmsatz;
            mRow = ums != null ? ums.RowNumber : index;
            mID = GetItemID(item);
        }

        /// <summary>
        /// Ob mit der rechten Maustaste ein Spaltenkopf getroffen wurde.
        /// </summary>
        protected bool IsGridHeaderClicked(MouseButtonEventArgs e)
        {
            DependencyObject dep = e.OriginalSource as DependencyObject;
            while (dep != null && !(dep is DataGridRow))
            {
                if (dep is DataGridColumnHeader) return true;
                dep = dep is Visual ? VisualTreeHelper.GetParent(dep) : LogicalTreeHelper.GetParent(dep);
            }
            return false;
        }

        /// <summary>
        /// Die Zelle in Zeile row und Spalte col (Index in Columns); null, wenn die Zeile nicht
        /// erzeugt ist.
        /// </summary>
        protected DataGridCell GetCell(DataGrid grid, int row, int col)
        {
            if (grid == null || row < 0 || row >= grid.Items.Count || col < 0 || col >= grid.Columns.Count) return null;
            DataGridRow r = grid.ItemContainerGenerator.ContainerFromIndex(row) as DataGridRow;
            if (r == null)
            {
                grid.ScrollIntoView(grid.Items[row]);
                grid.UpdateLayout();
                r = grid.ItemContainerGenerator.ContainerFromIndex(row) as DataGridRow;
                if (r == null) return null;
            }
            DataGridCellsPresenter p = FindVisualChild<DataGridCellsPresenter>(r);
            if (p == null)
            {
                r.ApplyTemplate();
                p = FindVisualChild<DataGridCellsPresenter>(r);
                if (p == null) return null;
            }
            DataGridCell cell = p.ItemContainerGenerator.ContainerFromIndex(col) as DataGridCell;
            if (cell == null)
            {
                grid.ScrollIntoView(r.Item, grid.Columns[col]);
                cell = p.ItemContainerGenerator.ContainerFromIndex(col) as DataGridCell;
            }
            return cell;
        }

        public static T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            if (obj == null) return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child is T) return (T)child;
                T found = FindVisualChild<T>(child);
                if (found != null) return found;
            }
            return null;
        }

        /// <summary>
        /// Kopiert sText in die Zwischenablage; ohne Text den Inhalt der aktuellen Zelle.
        /// </summary>
        protected void STRGC(string sText)
        {
            if (string.IsNullOrEmpty(sText)) sText = GetCurrentCellText();
            if (string.IsNullOrEmpty(sText)) return;
            MibelixProcs.SetClipboardText(sText);
        }

        private string GetCurrentCellText()
        {
            if (mGrid == null) return "";
            DataGridCell cell = mGrid.GetCurrentDataGridCell();
            if (cell == null) return "";
            TextBlock tb = cell.Content as TextBlock ?? FindVisualChild<TextBlock>(cell);
            if (tb != null) return tb.Text;
            TextBox tx = cell.Content as TextBox;
            return tx == null ? "" : tx.Text;
        }

        /// <summary>
        /// Die Tasten aller Tabellen: Strg+C kopiert die Zelle, Strg+F sucht, F3 sucht weiter.
        /// True, wenn die Taste erledigt ist.
        /// </summary>
        protected bool DoPreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool bStrg = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            if (bStrg && e.Key == Key.C && !mbEdit)
            {
                STRGC("");
                return true;
            }
            if (mGridTyp == eGridTyp.DataGrid)
            {
                if (bStrg && e.Key == Key.F)
                {
                    Search();
                    return true;
                }
                if (e.Key == Key.F3 && bSucheOpen && _frmSuche != null)
                {
                    _frmSuche.Weitersuchen();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Entf: der Eintrag "Löschen" des Kontextmenüs der Tabelle, wenn es einen gibt.
        /// </summary>
        protected void OnHotKeyDelete()
        {
            if (mGrid == null || mGrid.ContextMenu == null || mGrid.SelectedItems.Count < 1) return;
            foreach (object o in mGrid.ContextMenu.Items)
            {
                MenuItem mi = o as MenuItem;
                string key = mi == null ? null : mi.Tag as string;
                if (mi != null && mi.IsEnabled && (key == "delete" || key == "Löschen"))
                {
                    mi.RaiseEvent(new RoutedEventArgs(MenuItem.ClickEvent));
                    return;
                }
            }
        }
        #endregion

        #region Spalten-Menü und Layout-Fenster
        /// <summary>
        /// Menü über den Spaltenköpfen: jede Spalte ein- oder ausblenden.
        /// </summary>
        protected void ShowPopupColumns()
        {
            if (mGrid == null || lColumns == null) return;
            ContextMenu cm = new ContextMenu();
            foreach (GridColumn gc in lColumns.OrderBy(c => c.Index))
            {
                if (string.IsNullOrEmpty(gc.Name) || gc.Name == ROWDATA || gc.Name == ROWNUMBER) continue;
                if (gc.Binding == "Expand" || gc.Binding == "Flags") continue;
                MenuItem mi = new MenuItem();
                mi.Header = gc.Name;
                mi.IsCheckable = true;
                mi.IsChecked = new ColumnFlags(gc.Flag).Visible;
                mi.StaysOpenOnClick = true;
                mi.Tag = gc;
                mi.Click += ColumnMenu_Click;
                cm.Items.Add(mi);
            }
            cm.Closed += (s, e) => mIsColumContextMenuOpen = false;
            mGrid.ContextMenu = cm;
            cm.IsOpen = true;
            mIsColumContextMenuOpen = true;
        }

        private void ColumnMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            GridColumn gc = (GridColumn)mi.Tag;
            if (mi.IsChecked) gc.Flag |= ColumnFlags.VISIBLE;
            else gc.Flag &= ~ColumnFlags.VISIBLE;
            foreach (DataGridColumn dc in mGrid.Columns)
            {
                if (FindGridColumn(dc) == gc)
                    dc.Visibility = mi.IsChecked ? Visibility.Visible : Visibility.Hidden;
            }
            ResizeColumns(false, false);
            Save();
        }

        /// <summary>
        /// Das Layout-Fenster der Tabelle (Spalten); bNeu baut seine Spaltenliste neu auf.
        /// </summary>
        public virtual void ZeigeOptions(bool bNeu = true, double dHeight = 0)
        {
            Panel p = Content as Panel;
            if (Exop == null || bNeu)
            {
                if (p != null && Exop != null) p.Children.Remove(Exop);
                AddExpandableOption();
            }
            if (p != null && !p.Children.Contains(Exop)) p.Children.Add(Exop);
            Exop.ExpandOptions(dHeight);
        }

        /// <summary>
        /// Das Layout-Fenster der Umsätze; bNurSpalten ohne die Anzeige-Optionen, mit bPayPal
        /// auch die Spalte Gebühr.
        /// </summary>
        protected void ZeigeOptionsUms(bool bNurSpalten, bool bPayPal)
        {
            if (Exop_Ums == null) return;
            Exop_Ums.ShowPayPal = bPayPal;
            Exop_Ums.NurSpalten = bNurSpalten;
            Exop_Ums.ExpandOptions(0);
        }

        protected void ZeigeOptionsKonto(double dHeight)
        {
            if (Exop_Konto == null) return;
            Exop_Konto.ExpandOptions(dHeight);
        }

        /// <summary>
        /// Das Layout-Fenster einer Tabelle der Art MibelixDataGrid.
        /// </summary>
        protected void AddExpandableOption()
        {
            Exop = new ExpandableOptions(lColumns, Global.grdCustom);
            Exop.Height = 30;
            Exop.Width = 30;
            Exop.Cursor = Cursors.Hand;
            Exop.HorizontalAlignment = HorizontalAlignment.Right;
            Exop.VerticalAlignment = VerticalAlignment.Top;
            Exop.BtnOkClicked += OnGridOKClick;
        }

        private void OnGridOKClick(object sender, EventArgs e)
        {
            if (!Exop.OK) return;
            lColumns = Exop.Spalten;
            ShowColumns();
            ResizeColumns(false, false);
            SaveColumns();
        }

        /// <summary>
        /// Das Feld mit den Summen der markierten Zeilen.
        /// </summary>
        protected void AddExpandableSum()
        {
            Exop_Sum = new ExpandableSums();
            Exop_Sum.HorizontalAlignment = HorizontalAlignment.Right;
            Exop_Sum.VerticalAlignment = VerticalAlignment.Bottom;
            Exop_Sum.Margin = new Thickness(0, 0, SystemParameters.VerticalScrollBarWidth + 2, SystemParameters.HorizontalScrollBarHeight + 2);
        }

        /// <summary>
        /// Zeigt Einnahmen, Ausgaben und Saldo der markierten Zeilen.
        /// </summary>
        protected void ShowExpandableSums(string sText, double dEin, double dAus, double dSaldo)
        {
            if (Exop_Sum == null) return;
            if (bExop_SumsMargin)
                Exop_Sum.Margin = new Thickness(0, 0, SystemParameters.VerticalScrollBarWidth + 2, SystemParameters.HorizontalScrollBarHeight + 2);
            bExop_SumsMargin = false;
            Exop_Sum.Show(sText, dEin, dAus, dSaldo, mKontoWaehrung);
        }
        #endregion

        #region Drucken, Export, Suche
        /// <summary>
        /// Druckoptionen: welche Spalten wie breit gedruckt werden, Hoch- oder Querformat.
        /// </summary>
        public virtual bool ZeigeDruckOptions(ref bool Hochformat)
        {
            frmDruck frm = new frmDruck(Hochformat, lColumns, mGrid.ActualWidth);
            if (mGrid.SelectedItem is DataRowView) frm.Data = ((DataRowView)mGrid.SelectedItem).Row;
            frm.ShowDialog();
            if (frm.DialogResult != true) return false;
            Hochformat = frm.Hochformat;
            lColumns = frm.Spalten;
            if (mGridTable != null) mGridTable.Columns = lColumns;
            Save();
            return true;
        }

        /// <summary>
        /// Druckt die Tabelle (alle oder die markierten Zeilen, opt.Bereich).
        /// </summary>
        public virtual void Druck(DruckOptionen opt, string[] Header, string[] BlockHeader, string[] Footer, string[] sSumme)
        {
            MibelixDruck.DruckTabelle(mGrid, opt, lColumns, BlockHeader, Header, Footer, sSumme);
        }

        /// <summary>
        /// Schreibt die sichtbaren Spalten (mit bMarkierte nur die markierten Zeilen) als CSV-Datei
        /// mit Semikolon; der Ordner wird als ExCSVPath gemerkt.
        /// </summary>
        public bool ExportCSV(bool bMarkierte)
        {
            string sPath = Serialiser.CurUser.Option.Setting.ExCSVPath;
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.DefaultExt = ".csv";
            dlg.Filter = "CSV Dateien (*.csv)|*.csv|Alle Dateien (*.*)|*.*";
            if (!string.IsNullOrEmpty(sPath) && Directory.Exists(sPath)) dlg.InitialDirectory = sPath;
            if (dlg.ShowDialog() != true) return false;
            try
            {
                File.WriteAllLines(dlg.FileName, GetCSVZeilen(bMarkierte), System.Text.Encoding.Default);
            }
            catch (Exception ex)
            {
                MessageBox.Show(FEHLER + ex.Message, "Export in CSV Format", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            Serialiser.CurUser.Option.Setting.ExCSVPath = Path.GetDirectoryName(dlg.FileName);
            MessageBox.Show("Die Datei '" + dlg.FileName + "' wurde erfolgreich erstellt.", "CSV Export", MessageBoxButton.OK, MessageBoxImage.Information);
            return true;
        }

        private List<string> GetCSVZeilen(bool bMarkierte)
        {
            List<DataGridColumn> cols = mGrid.Columns.Where(c => c.Visibility == Visibility.Visible && c.Header is string)
                .OrderBy(c => c.DisplayIndex).ToList();
            List<string> zeilen = new List<string>();
            zeilen.Add(string.Join(";", cols.Select(c => (string)c.Header)));
            System.Collections.IEnumerable items = bMarkierte ? (System.Collections.IEnumerable)mGrid.SelectedItems : mGrid.Items;
            foreach (object o in items)
            {
                DataRowView rv = o as DataRowView;
                if (rv == null) continue;
                List<string> felder = new List<string>();
                foreach (DataGridColumn dc in cols)
                {
                    string sFeld = GetBindingPath(dc);
                    object v = !string.IsNullOrEmpty(sFeld) && rv.Row.Table.Columns.Contains(sFeld) ? rv.Row[sFeld] : null;
                    string s = v == null || v == DBNull.Value ? "" : (v is decimal ? MibelixProcs.FormatBetragOut((double)(decimal)v) : v.ToString());
                    felder.Add(s.Replace(";", ",").Replace("\r", " ").Replace("\n", " "));
                }
                zeilen.Add(string.Join(";", felder));
            }
            return zeilen;
        }

        /// <summary>
        /// Suchen-Fenster über den Texten der Zeilen (Strg+F, weiter mit F3).
        /// </summary>
        public void Search()
        {
            mSucheRow = 0;
            _frmSuche = new frmSuche(new frmSuche.CallbackDelegate(CallBackSuche));
            bSucheOpen = true;
            _frmSuche.Show();
        }

        /// <summary>
        /// Sucht sText ab der Zeile nach dem letzten Fund in allen Zellen und markiert die Zeile.
        /// </summary>
        private bool CallBackSuche(bool CaseSensitive, string Text, bool FromStart)
        {
            if (Text == Global.EXIT_SUCHE)
            {
                bSucheOpen = false;
                _frmSuche = null;
                return false;
            }
            if (FromStart) mSucheRow = 0;
            StringComparison cmp = CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            for (int i = mSucheRow; i < mGrid.Items.Count; i++)
            {
                DataRowView rv = mGrid.Items[i] as DataRowView;
                if (rv == null) continue;
                foreach (object v in rv.Row.ItemArray)
                {
                    if (v != null && v != DBNull.Value && v.ToString().IndexOf(Text, cmp) > -1)
                    {
                        mSucheRow = i + 1;
                        Row = i;
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion
    }
}
