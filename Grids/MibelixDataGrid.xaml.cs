/*
 * Shows records in a WPF DataGrid (aGrid), building its columns from a saved GridTable layout and
 * binding rows to a DataTable whose column types depend on column names and on the current eModus.
 * Setup goes through the private Init, then Init(eModus), Init(DataTable, bool) or Fill, which
 * call LoadColumns and SetColumns to create the typed and styled DataGridColumns before mTable is
 * filled. Once the row containers exist, ItemContainerChange bolds rows, disables unsorted rows,
 * hooks column-width tracking, places cb and raises GridLoaded. Mouse, keyboard, sort, edit and
 * drag handlers turn grid actions into this class's events, sharing state in fields such as mRow,
 * mID, mEditRow, mEditCol, mbEdit and bAfterSorted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Mibelix.Syleno.Controls;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Serialize;
using System.Data;
using Drawing = System.Drawing;
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Collections.ObjectModel;
using Mibelix.Syleno.WpfControls;
using Mibelix.Syleno.Print;



namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Interaktionslogik für DataGrid.xaml
    /// </summary>
    public partial class MibelixDataGrid : MibelixGridBase
    {
        /// <summary>
        /// Double-click and click handlers receive the current mRow and mID at the moment the event
        /// is raised, so both must already be set by the row selection logic before the event
        /// fires.
        /// </summary>
        public delegate void GridDoubleClickEventHandler(int Row, int ID);
        public event GridDoubleClickEventHandler GridDblClicked;
        public delegate void GridClickEventHandler(int Row, int ID);
        public event GridClickEventHandler GridClicked;
        /// <summary>
        /// Handlers may set Cancel to true. In aGrid_SelectionChanged this marks the event handled
        /// and skips GridClicked. In aGrid_PreviewMouseLeftButtonDown it also suppresses
        /// GridClicked, and there GridClicked is raised only when PreviewGridClicked has a
        /// subscriber.
        /// </summary>
        public delegate void PreviewGridClickEventHandler(int Row, int ID, ref bool Cancel);
        public event PreviewGridClickEventHandler PreviewGridClicked;
        /// <summary>
        /// DoCheckBoxEvent raises this with isChecked equal to the negation of the state it read
        /// before toggling, so handlers get the new state of the clicked box.
        /// </summary>
        public delegate void GridCheckBoxEventHandler(int row, int col, int ID, bool isChecked);
        public event GridCheckBoxEventHandler GridChecked;
        /// <summary>
        /// The action argument is the header text of the clicked column, taken from
        /// aGrid.CurrentCell in aGrid_PreviewMouseLeftButtonUp.
        /// </summary>
        public delegate void GridLinkClickEventHandler(int row, int col, int ID, string action);
        public event GridLinkClickEventHandler LinkClicked;
        /// <summary>
        /// NewText comes from the editing TextBox, either when the cell edit ends or when the text
        /// box loses focus while mbEdit is still set.
        /// </summary>
        public delegate void GridAfterEditEventHandler(int row, int col, string NewText);
        public event GridAfterEditEventHandler GridAfterEdit;
        /// <summary>
        /// OldText is mEditTextOld, which depends on the mode: the current column in
        /// Ausw_Gespeichert and Depot2, column 1 in Details, and otherwise whatever an earlier edit
        /// left in it.
        /// </summary>
        public delegate void GridBeforeEditEventHandler(int row, int col, string OldText);
        public event GridBeforeEditEventHandler GridBeforeEdit;
        /// <summary>
        /// Raised from aGrid_Sorting with the column's display index, its header text and the
        /// direction that mbColSortAsc holds after the click.
        /// </summary>
        public delegate void GridSortingEventHandler(int col, string colName, bool Ascending);
        public event GridSortingEventHandler GridSorting;
        /// <summary>
        /// Raised by OnSorted in SammelEinzel and MultiPay modes, after the grid has applied the
        /// new sort.
        /// </summary>
        public delegate void GridSortedEventHandler();
        public event GridSortedEventHandler GridSorted;
        public delegate void GridLoadedEventHandler();
        public event GridLoadedEventHandler GridLoaded;
        /// <summary>
        /// Raised with mRow from grdKat_GridClicked and with the Row property from SelectEntry,
        /// each time carrying the chosen category ID.
        /// </summary>
        public delegate void KategorieChangedEventHandler(int Row, int KatID);
        public event KategorieChangedEventHandler KategorieChanged;
        public delegate void ComboBoxSelectionChangedEventHandler(int row, int col, int ID);
        public event ComboBoxSelectionChangedEventHandler CBSelectionChanged;
        /// <summary>
        /// Raised by ColumnWidthPropertyChanged with the resized column's display index when the
        /// key is Depot2 and no cb column exists.
        /// </summary>
        public delegate void ColumnWidthChangedEventHandler(int col);
        public event ColumnWidthChangedEventHandler ColumnWidthChanged;
        public delegate void GridSizeChangedEventHandler();
        public event GridSizeChangedEventHandler GridSizeChanged;
        /// <summary>
        /// Receives the moved column's new display index and lColumns after ReorderTableColumns has
        /// run.
        /// </summary>
        public delegate void ColumnReorderedEventHandler(int col,List<GridColumn> lC);
        public event ColumnReorderedEventHandler ColumnReordered;
        /// <summary>
        /// Carries ScrollChangedEventArgs.HorizontalChange and is only raised once the control has
        /// been loaded.
        /// </summary>
        public delegate void GridHorizontalScrollEventHandler(double scroll);
        public event GridHorizontalScrollEventHandler GridHorizontalScroll;
        /// <summary>
        /// RowDrag and RowDrop are visual row indexes. IDDrag and IDDrop are the RowData values of
        /// those rows.
        /// </summary>
        public delegate void DataGridDragDropHandler(int RowDrag, int RowDrop,int IDDrag,int IDDrop);
        public event DataGridDragDropHandler AfterDragDrop;
        /// <summary>
        /// Matches the signature of DragEventArgs.GetPosition and MouseButtonEventArgs.GetPosition,
        /// so GetCurrentRowIndex can locate the row under the mouse both when a drag starts and
        /// when it drops.
        /// </summary>
        public delegate System.Windows.Point GetDDPosition(IInputElement element);
        /// <summary>
        /// When this has a subscriber, right clicks and GridPopupClick pass it a menu key plus a
        /// callback that forwards the picked key to PopupClick. Without a subscriber, a right click
        /// falls back to ShowPopup.
        /// </summary>
        public delegate void PopupDel(string key,MibelixContextMenu.PopupClickEvent clickEvent);
        public event PopupDel Popup;

        /// <summary>
        /// Init subscribes GridPopupClick to this event. A picked menu key therefore raises
        /// PopupClick, which calls Popup again with that key and reopens the control's ContextMenu.
        /// </summary>
        public delegate void PopupClickEvent(string key);
        public event PopupClickEvent PopupClick;

        /// <summary>
        /// Layout last loaded by Init(eModus). aGrid_Sorting writes the chosen sort column and
        /// direction into it.
        /// </summary>
        Serialize.GridTable _gt;

        /// <summary>
        /// Set by SetColumns when a column whose name contains Kategorie is bound through
        /// KategorieConverter. Fill then loads the category list and finds the category column.
        /// </summary>
        bool mKat = false;
        /// <summary>
        /// True when SetColumns met a combo-box typed column in Kontenverwaltung or MultiPay mode.
        /// That column is built as a text column and cb is positioned over the selected row
        /// instead, which also turns row virtualization off.
        /// </summary>
        bool mbCBCol = false;
        /// <summary>
        /// Display index of the column that cb sits over. It starts at -1 and is set by SetColumns
        /// only for the modes where cb is used.
        /// </summary>
        int CBCol = -1;
        /// <summary>
        /// Set by the Loaded handler. Until then, size changes do not resize columns and scroll
        /// changes are ignored.
        /// </summary>
        bool mbLoaded = false;
        /// <summary>
        /// Set in aGrid_Sorting for some modes so that OnSorted replaces the sort descriptions;
        /// ItemContainerChange also reads it to skip showing cb right after such a sort.
        /// </summary>
        bool bAfterSorted = false;
        bool _mChart = false;//true bei Diagramm in Auswertungsgrid
        /// <summary>
        /// Row index where a drag started in aGrid_PreviewMouseLeftButtonDown; -1 when the mouse
        /// was not over a row.
        /// </summary>
        int mDDRow = -1;
        /// <summary>
        /// Set to false after a drag started by aGrid_PreviewMouseLeftButtonDown and back to true
        /// by aGrid_Drop. While false in cb mode, aGrid_SelectionChanged starts a drag of the
        /// selected item.
        /// </summary>
        bool bDropped = true;
        int mDDID = -1; //ID des gezogenen Zeils
        /// <summary>
        /// Header height produced by the last doubling in SetColumns. NaN compares unequal to every
        /// value, so the first SendListe build always doubles the header.
        /// </summary>
        double mDoubledHeaderHeight = double.NaN;

        #region Events

        /// <summary>
        /// Only runs the shared Init; columns and data come later from Init(eModus) or Fill.
        /// </summary>
        public MibelixDataGrid()
        {

            Init();

        }
        /// <summary>
        /// Builds the column set for sKey from its saved layout without loading any rows.
        /// </summary>
        public MibelixDataGrid(string sKey)
        {

            Init();
            mTop = 0;
            mLeft = 0;
            mKey = sKey;

            // The column set is given by a saved layout, so AutoGenerateColumns is turned off
            // here.
            aGrid.AutoGenerateColumns = false;
            // When no layout is returned, SetColumns is skipped and aGrid keeps whatever columns
            // Init left.
            GridTable gt = LoadColumns();
            if (gt != null)
            {
                mKat = false;
                SetColumns(gt);

            }
            // With row virtualization off, WPF generates a container for every row, so cells of
            // rows outside the viewport can still be found by index when cb is placed.
            if (mbCBCol)
                aGrid.EnableRowVirtualization = false;

            
            var scrollViewer = FindVisualChild<ScrollViewer>(aGrid);

        }

        /// <summary>
        /// Runs the shared Init and then Fill, so columns and rows are ready right after
        /// construction.
        /// </summary>
        public MibelixDataGrid(string sKey, RecordSet rs)
        {

            Init();
            Fill(sKey, rs);
        }

        /// <summary>
        /// The context menu is assigned before Fill so it is present as soon as rows are shown.
        /// </summary>
        public MibelixDataGrid(string sKey, RecordSet rs, System.Windows.Controls.ContextMenu ctxm)
        {

            Init();
            aGrid.ContextMenu = ctxm;
            Fill(sKey, rs);
        }

        //  Grid für Auswertungsgrafik
        public void Init(DataTable dt, bool Chart = false)
        {

            // Removing the handler before adding it keeps GridPopupClick subscribed once, however
            // often Init is called, because delegate removal matches on target and method.
            PopupClick -= new PopupClickEvent(GridPopupClick);
            PopupClick += new PopupClickEvent(GridPopupClick);
            // mbInit set to true makes SetColumns bind each column to its own name and use the
            // header as SortMemberPath.
            mbFormatGrid = true;
            mbInit = true;
            mTable = new DataTable();
            SetGridLookAndFeel();
            aGrid.EnableRowVirtualization = true;
            aGrid.IsReadOnly = true;
            // Evaluation grids are read-only and the user cannot sort them by clicking headers.
            aGrid.CanUserSortColumns = false;
            aGrid.DataContext = SetColors();
            _mChart = Chart;

            lColumns = new List<GridColumn>();
            GridColumn col;

            #region Columns definieren
            // Column 0 is the label column: centered, string typed in mTable and DATE typed in
            // chart mode. Every later column is right aligned, Comma typed and decimal in mTable.
            // For columns Datum, A, B, the result is Datum centered and A and B right aligned,
            // each 100 pixels wide.
            for (int j = 0; j < dt.Columns.Count; j++)
            {

                col = new GridColumn();
                // Every column gets the same flag value, which SetColumns decodes through
                // ColumnFlags.
                col.Flag = 41;
                if (j > 0)
                {
                    col.Type = (int)ColumnTypes.Comma;
                    col.Align = (int)eHorizontalAlignment.Right;
                }
                else
                {
                    if (_mChart)
                        col.Type = (int)ColumnTypes.DATE;

                    col.Align = (int)eHorizontalAlignment.Center;
                }

                col.Index = j;
                col.Name = dt.Columns[j].ColumnName;
                col.Width = 100;
                col.WidthUnit = DataGridLengthUnitType.Pixel;
                // Binding to the column name ties each grid column to the DataTable column of the
                // same name created below.
                col.Binding = col.Name;

                lColumns.Add(col);
            }
            GridTable tab = new GridTable();

            // In chart mode mGridTable is rebuilt from these columns with mTableInd -1, and the
            // layout sorts ascending by the column named Datum.
            if (Chart)
            {
                mGridTable = new GridTable();
                mGridTable.Columns = lColumns;
                mGridTable.SortCol = "";
                mGridTable.SortDirection = "Ascending";
                mTableInd = -1;

                tab.SortCol = "Datum";
                tab.SortDirection = SORT_ASC;
                tab.Columns = lColumns;
            }
            else
            {

                // Without a previous sort column the layout is built with SORT_NONE as its sort
                // column. Otherwise the header and direction of mCol carry over into the new
                // layout.
                if (mCol == null)
                {
                    tab.SortCol = SORT_NONE;
                    tab.Columns = lColumns;
                }

                else
                {
                    tab.SortCol = mCol.Header.ToString();
                    tab.SortDirection = mbColSortAsc ? SORT_ASC : SORT_DSC;
                    tab.Columns = lColumns;
                }
            }
            #endregion


            // SetColumns replaces lColumns with a new list ordered by Index, so columns added to
            // lColumns after this call get no DataGridColumn.
            SetColumns(tab);

            AddRowDataColumn(true);

            // The mTable types follow the same rule as the grid columns: index 0 is text, every
            // other index is decimal, so value columns sort numerically.
            foreach (GridColumn gridColumn in lColumns)
            {
                switch (gridColumn.Index)
                {
                    case 0:
                        mTable.Columns.Add(gridColumn.Name, typeof(String));
                        break;

                    default:
                        mTable.Columns.Add(gridColumn.Name, typeof(decimal));

                        break;


                }

            }

            // RowNumber and RowData exist in mTable and lColumns but, being added after
            // SetColumns, are not shown as grid columns.
            mTable.Columns.Add("RowNumber", typeof(String));

            GridColumn colNr = new GridColumn();
            colNr.Name = "RowNumber";
            lColumns.Add(colNr);


            mTable.Columns.Add("RowData", typeof(String));

            GridColumn colData = new GridColumn();
            colData.Name = "RowData";
            lColumns.Add(colData);

            //alle border entfernen
            aGrid.GridLinesVisibility = DataGridGridLinesVisibility.None;

            aGrid.DataContext = SetColors();
            // Overriding both system highlight keys in this control's resources makes selected
            // rows use ZeileMarkiert whether or not the grid has keyboard focus.
            this.Resources[System.Windows.SystemColors.HighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
            this.Resources[System.Windows.SystemColors.InactiveSelectionHighlightBrushKey] = Global.grdCustom.ZeileMarkiert;



        }

        /// <summary>
        /// Sets the static MibelixDruck.Columns to this grid's column list before the lookup, so
        /// GetAlignment answers for whichever grid called last.
        /// </summary>
        public Mibelix.Syleno.Print.eHorizontalAlignment Alignment(string sHeader)
        {

            Mibelix.Syleno.Print.MibelixDruck.Columns = lColumns;

            return Mibelix.Syleno.Print.MibelixDruck.GetAlignment(sHeader);

        }

        public void ShowCB(bool bVis)
        {
            // true shows cb and false collapses it, so it takes no layout space.
            cb.Visibility = bVis == true ? Visibility.Visible : Visibility.Collapsed;
        }
        public void ScrollBarVisibility(bool bVis)
        {

            // true lets the horizontal scroll bar appear when needed (Auto); false hides it while
            // content can still scroll.
            aGrid.HorizontalScrollBarVisibility = bVis == true
                ? System.Windows.Controls.ScrollBarVisibility.Auto
                : System.Windows.Controls.ScrollBarVisibility.Hidden;
        }

        /// <summary>
        /// ItemContainerChange unsubscribes itself after the first completed generation, so callers
        /// use this to re-arm it before the next rebinding.
        /// </summary>
        public void SetItemContainerEvent(bool bSet)
        {
            if (bSet)
                aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
            else
                aGrid.ItemContainerGenerator.StatusChanged -= new EventHandler(ItemContainerChange);
        }



        #endregion Events

        #region Properties
        /// <summary>
        /// Returns the live list, so changes made by callers affect later lookups by index and
        /// name.
        /// </summary>
        public List<GridColumn> ColumnList
        {
            get { return lColumns; }
        }
        /// <summary>
        /// The setter maps the value through GetColIndex, builds the sum panel and adds Exop_Sum to
        /// grd. SumColumn is the column whose values ShowSums adds up, and -1 turns sums off in
        /// aGrid_SelectionChanged.
        /// </summary>
        public int SummeSpalte
        {
            get { return SumColumn; }
            set
            {
                SumColumn = GetColIndex(value);
                AddExpandableSum();
                grd.Children.Add(Exop_Sum);

            }
        }

        /// <summary>
        /// Same as SummeSpalte, but the sum column is looked up by column name.
        /// </summary>
        public string SummeSpalteName
        {

            set
            {
                SumColumn = GetColIndexByName(value);
                AddExpandableSum();
                grd.Children.Add(Exop_Sum);
            }

        }

        public void CollapseOptions()
        {
            Exop_Sum.CollapseOptions();
        }

        /// <summary>
        /// Forwarded to the sum panel only when Exop_Sum exists.
        /// </summary>
        public Mibelix.Syleno.Option.MibelixOption.mibelixPages Page
        {
            set
            {
                if (Exop_Sum != null)
                    Exop_Sum.Page = value;
            }
        }

        #endregion Properties

        #region InitGrid

        /// <summary>
        /// Switches the grid to a mode: it resets selection-related state, rebuilds columns only
        /// when the mode key changed, creates typed mTable columns, then applies sort and widths.
        /// No rows are loaded here.
        /// </summary>
        public void Init(MibelixGridBase.eModus mod)
        {
            // Details and DepotDetails keep the shared Global.CBItems list; every other mode
            // starts with an empty list, which ShowComboBox searches per row.
            if (mod != eModus.Details && mod != eModus.DepotDetails)
                Global.CBItems = new ObservableCollection<CBColumnItems>();

            cb.Visibility = Visibility.Collapsed;

            if (Exop_Sum != null)
                Exop_Sum.CollapseOptions();


            // Removing before adding keeps exactly one GridPopupClick subscription across repeated
            // Init calls.
            PopupClick -= new PopupClickEvent(GridPopupClick);
            PopupClick += new PopupClickEvent(GridPopupClick);
            // Global.gModus is also read by aGrid_Sorting to decide whether OnSorted must rewrite
            // the sort.
            Global.gModus = mod;
            mModus = mod;
            if (mModus == eModus.Kontenverwaltung)
                mCBSort = cb;

            // True for any mode whose name contains Planung_, for example
            // Planung_Geplante_Zahlung.
            Global.gPlanung = mod.ToString().Contains("Planung_");

            mbInit = true;
            mTable = new DataTable();
            aGrid.EnableColumnVirtualization = true;



            SetGridLookAndFeel();

            // An existing binding is cleared before mTable is replaced, so the grid does not keep
            // showing rows of the old table.
            if (aGrid.ItemsSource != null)
            {
                Clear();
                aGrid.ItemsSource = null;
            }

            mGrid = aGrid;
            aGrid.DataContext = SetColors();

            // DepotDetails shares the Details key and layout, while mModus keeps DepotDetails. For
            // example, mModus DepotDetails gives mKey Details.
            if (mod == eModus.DepotDetails)
                mod = eModus.Details;
            // b is true when the stored key differs from the bare mode name. For the modes that
            // get the suffix below, the stored key never equals the bare name, so their columns
            // are rebuilt on every call.
            bool b = mKey != mod.ToString();
            mKey = mod.ToString();

            switch (mod)
            {

                case eModus.Auf_Offen_Alle:
                case eModus.Auf_Offen_Einzel_Ueb:
                case eModus.Auf_Offen_Termin_Ändern:
                case eModus.Ausw_Gespeichert:
                case eModus.RechteUser:
                case eModus.Sendeprotokolle:
                case eModus.SendKontoNeu:
                case eModus.SendListe:
                case eModus.SendBestandLast:
                case eModus.Start_UmsVorschau:
                case eModus.UmsVorschau:
                case eModus.Zahlungsverkehr:
                case eModus.Zahl_Lastschriften:

                    // The listed modes get a key with the suffix 2, for example Sendeprotokolle
                    // becomes Sendeprotokolle2, so they use a key distinct from the bare mode
                    // name.
                    mKey += "2";
                    break;

                default:
                    break;

            }



            mTop = 0;
            mLeft = 0;
            // The previous record set is closed because Init(eModus) starts the grid without data.
            if (mRS != null)
                mRS.Close();

            // Columns are rebuilt only when the key changed; otherwise the existing
            // DataGridColumns and lColumns are reused. Without a layout the method returns early,
            // so no generation handler is hooked and mTable gets no columns.
            if (b)
            {
                aGrid.Columns.Clear();
                GridTable gt = LoadColumns();
                if (gt != null)
                {


                    // In SammelSplitten the first column named Turnus is switched to CMB type
                    // before building, so SetColumns creates it through AddComboBoxColumn.
                    if (mod == eModus.SammelSplitten)
                    {
                        foreach (GridColumn g in gt.Columns)
                        {
                            if (g.Name == "Turnus")
                            {
                                g.Type = (int)ColumnTypes.CMB;
                                break;
                            }
                        }
                    }
                    mKat = false;
                    SetColumns(gt);

                    _gt = gt;
                }
                else
                    return;

                // Runs only after a rebuild, so the row data column is added once per new column
                // set.
                AddRowDataColumn(mModus == eModus.DepotChart);



            }

            // ItemContainerChange removes itself after each completed generation, so it is
            // subscribed again for the rows about to be bound.
            aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);

            if (mbCBCol)
                aGrid.EnableRowVirtualization = false;

            // Planung_Geplante_Zahlung also turns row virtualization off, so every row container
            // is generated.
            if (mod == eModus.Planung_Geplante_Zahlung)
                aGrid.EnableRowVirtualization = false;


            if (mod == eModus.Kontenverwaltung)
            {

                // A first column that has not been laid out yet has ActualWidth 0 and gets the
                // short header. ColumnWidthPropertyChanged switches between Sort. and Sortierung
                // at the same 65 limit later.
                if (aGrid.Columns[0].ActualWidth < 65)
                    aGrid.Columns[0].Header = "Sort.";

            }

            #region Datatable
            // mTable column types follow the column names. Listed numeric names become decimal, so
            // they sort by value; "+" becomes bool for a check box; every other name becomes
            // string. For example Betrag is decimal and Name is string.
            foreach (GridColumn gc in lColumns)
            {

                switch (gc.Name)
                {
                    case "Auszug":
                    case "Nr":
                    case "Betrag":
                    case "Soll":
                    case "SortKey":
                    case "LfdNr":
                    case "haben":
                    case "Kurspreis":
                    case "Kaufkurs":
                    case "Kaufwert":
                    case "Kurs":
                    case "Anzahl":
                    case "Aufträge":
                    case "Differenz absolut":
                    case "Differenz in %":
                    case "Performanz (%)":

                        mTable.Columns.Add(gc.Name, typeof(decimal));
                        break;
                    // In Kontenverwaltung Saldo is a string column; every other mode keeps it
                    // decimal.
                    case "Saldo":
                        if (mod == eModus.Kontenverwaltung)
                            mTable.Columns.Add(gc.Name, typeof(string));
                        else
                            mTable.Columns.Add(gc.Name, typeof(decimal));

                        break;
                    case "+":
                        mTable.Columns.Add(gc.Name, typeof(bool));
                        break;

                    default:
                        mTable.Columns.Add(gc.Name, typeof(string));
                        break;
                }

            }


            // When columns were not rebuilt, lColumns already holds RowNumber from an earlier call
            // and the loop above added it to mTable. The check avoids a duplicate DataTable
            // column, which would throw DuplicateNameException, and a second GridColumn.
            if (mTable.Columns.IndexOf("RowNumber") < 0)
            {
                mTable.Columns.Add("RowNumber", typeof(String));

                GridColumn colNr = new GridColumn();
                colNr.Name = "RowNumber";
                lColumns.Add(colNr);
            }

            // Same guard for RowData, which drag-drop, OnSorted and other lookups read per row.
            if (mTable.Columns.IndexOf("RowData") < 0)
            {

                mTable.Columns.Add("RowData", typeof(String));

                GridColumn colData = new GridColumn();
                colData.Name = "RowData";
                lColumns.Add(colData);
            }
            #endregion

            // Auf_Offen_Alle and Start_UmsVorschau keep the row order of the data as it is; every
            // other mode applies the saved sort column.
            switch (mModus)
            {

                case eModus.Auf_Offen_Alle:
                case eModus.Start_UmsVorschau:
                    break;
                default:
                    SetSortColumn();
                    break;
            }


            AdjustColumWidths();



            // Details shows no header; every other mode does.
            ShowHeader = mod != eModus.Details;


            aGrid.DataContext = SetColors();
            this.Resources[System.Windows.SystemColors.HighlightBrushKey] =



                Global.grdCustom.ZeileMarkiert;

            this.Resources[System.Windows.SystemColors.InactiveSelectionHighlightBrushKey] =

                   Global.grdCustom.ZeileMarkiert;


        }
        #endregion InitGrid

        #region HandleGridEvents
        /// <summary>
        /// Shared by all constructors. InitializeComponent must come first because aGrid, cb, grd
        /// and the other named elements exist only after it.
        /// </summary>
        private void Init()
        {

            InitializeComponent();
            lstRowData = new List<clsRowData>();
            mGridTyp = eGridTyp.DataGrid;
            mGrid = aGrid;
            PopupClick += new PopupClickEvent(GridPopupClick);
            aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
            SetGridLookAndFeel();
            // cb's height is set from SetRowHeight so that it matches a grid row.
            cb.Height = SetRowHeight();

            // OnSorted runs after each sort of aGrid and can replace the sort descriptions the
            // grid applied.
            aGrid.Sorted += new EventHandler<ValueEventArgs<DataGridColumn>>(OnSorted);



            aGrid.DataContext = SetColors();
            this.Resources[System.Windows.SystemColors.HighlightBrushKey] =



                Global.grdCustom.ZeileMarkiert;

            this.Resources[System.Windows.SystemColors.InactiveSelectionHighlightBrushKey] =

                   Global.grdCustom.ZeileMarkiert;

            // The sum panel is created and placed in grd at construction, so later Page and
            // CollapseOptions calls find Exop_Sum.
            AddExpandableSum();
            grd.Children.Add(Exop_Sum);

        }
        /// <summary>
        /// Adjusts the sort after the grid has sorted: some keys get fixed secondary sort keys, and
        /// when bAfterSorted is set the direction is forced to descending.
        /// </summary>
        private void OnSorted(object sender, ValueEventArgs<DataGridColumn> valueEventArgs)
        {

            // Sorting regenerates the row containers, so ItemContainerChange is re-armed to apply
            // bold rows, disabled rows and the cb position again.
            if (mModus == eModus.Kontenverwaltung || 
                mModus == eModus.MultiPay)
            {

                aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
            }

            // The length check protects Substring(0, 8), which throws for keys shorter than eight
            // characters.
            if (mKey.Length > 7)
            {

                // For Auf_Sent keys sorted by Datum, RowData is added as a second key in the same
                // direction, so rows with equal dates are ordered by RowData. All column arrows
                // are then cleared and only mCol shows the direction.
                if (mKey.Substring(0, 8) == "Auf_Sent" && msColSort == "Datum")
                {
                    mGrid.Items.SortDescriptions.Clear();


                    ListSortDirection l = mbColSortAsc ? ListSortDirection.Ascending : ListSortDirection.Descending;

                    SortDescription sOrder = new SortDescription(mCol.SortMemberPath, l);
                    mGrid.Items.SortDescriptions.Add(sOrder);

                    SortDescription sRowData = new SortDescription("RowData", l);
                    mGrid.Items.SortDescriptions.Add(sRowData);

                    foreach (DataGridColumn col in mGrid.Columns)
                    {
                        col.SortDirection = null;
                    }
                    mCol.SortDirection = l;
                    bAfterSorted = false;
                    return;
                }
                else if (mKey.IndexOf(eModus.Ausw_Gespeichert.ToString()) == 0)
                {
                    mGrid.Items.SortDescriptions.Clear();

                    ListSortDirection l = mbColSortAsc ? ListSortDirection.Ascending : ListSortDirection.Descending;

                    SortDescription sOrder = new SortDescription(mCol.SortMemberPath, l);
                    SortDescription sSortKey = new SortDescription("SortKey", ListSortDirection.Ascending);

                    mGrid.Items.SortDescriptions.Add(sSortKey);
                    mGrid.Items.SortDescriptions.Add(sOrder);

                    foreach (DataGridColumn col in mGrid.Columns)
                    {
                        col.SortDirection = null;
                    }
                    mCol.SortDirection = l;
                    bAfterSorted = false;
                    return;
                }

            }

            // Whatever direction the user picked is replaced by descending on mCol, with Auszug
            // descending as the second key, and the flag is cleared so the next sort is left
            // alone.
            if (bAfterSorted)
            {
                mGrid.Items.SortDescriptions.Clear();

                SortDescription sOrder = new SortDescription(mCol.SortMemberPath, ListSortDirection.Descending);
                mGrid.Items.SortDescriptions.Add(sOrder);

                SortDescription sOrder2 = new SortDescription("Auszug", ListSortDirection.Descending);
                mGrid.Items.SortDescriptions.Add(sOrder2);

                foreach (DataGridColumn col in mGrid.Columns)
                {
                    col.SortDirection = null;
                }
                mCol.SortDirection = ListSortDirection.Descending;
                bAfterSorted = false;
            }

            // Sammelüberweiso Einzelansicht
            if (mModus == eModus.SammelEinzel || mModus == eModus.MultiPay)
            {

                // Copying the delegate to a local before the null check keeps a concurrent
                // unsubscribe from causing a null call.
                GridSortedEventHandler localGridSorted = GridSorted;

                if (localGridSorted != null)
                {

                    localGridSorted();
                }


            }

        }
        /// <summary>
        /// Called through the ActualWidth descriptor hooked in ItemContainerChange, once for every
        /// width change of every column. It records which column is resizing so that the mouse-up
        /// handler can save the layout.
        /// </summary>
        private void ColumnWidthPropertyChanged(object sender, EventArgs e)
        {
            // The flag stays set until mouse-up or a grid size change, so the whole drag counts as
            // one resize.
            _IsResizingColumn = true;
            DataGridTextColumn col = sender as DataGridTextColumn;
            if (col != null)
            {

                _ResizedColumnHeader = col.Header.ToString();
                _ResizedColumnIndex = col.DisplayIndex;


                // In Kontenverwaltung the first column's header follows its width: at 60 pixels it
                // reads Sort., and at 120 it reads Sortierung.
                if (mKey == eModus.Kontenverwaltung.ToString())
                {

                    if (col.DisplayIndex == 0)
                    {

                        if (col.ActualWidth < 65)
                            col.Header = "Sort.";
                        else
                            col.Header = "Sortierung";
                    }

                }
            }

            // Combobox skalieren falls vorhanden
            if (!mbCBCol && mKey != eModus.Depot2.ToString())
                return;

            if (mbCBCol)
            {
                // If sender is not a DataGridTextColumn, col is null here. In that case the column
                // is skipped, since the combo box column is a text column.
                if (col != null && col.DisplayIndex == CBCol)
                {
                    cb.Width = col.ActualWidth;
                }
            }
            else
            {

                // For Depot2 without a cb column, the resized column's display index is forwarded
                // to ColumnWidthChanged.
                ColumnWidthChangedEventHandler Evt = ColumnWidthChanged;

                if (Evt != null)
                {
                    Evt(((DataGridColumn)sender).DisplayIndex);
                }
            }





        }

        /// <summary>
        /// Sets the shared Global.gKat list. grdKat is initialised only when initGrid is true, so
        /// callers can swap the list without rebuilding the picker.
        /// </summary>
        public void InitKategorieGrid(MibelixKategorien kats, bool initGrid = true)
        {
            Global.gKat = kats;
            if (initGrid)
                grdKat.Init(kats, eKategorieModus.Auswahl, true, false);
        }
        void GridPopupClick(string Key)
        {
            // Without a Popup subscriber the click is dropped. Otherwise the subscriber gets the
            // key and a callback, and the control's ContextMenu is reopened if one is set.
            if (Popup != null)
            {
                Popup(Key, new MibelixContextMenu.PopupClickEvent(MibelixGrid_PopupClick));
                if (this.ContextMenu != null)
                    this.ContextMenu.IsOpen = true;

            }
        }
        private void MibelixGrid_PopupClick(string key)
        {



            // Routes a key chosen in a context menu built by a Popup subscriber back out through
            // PopupClick.
            if (PopupClick != null)
                PopupClick(key);

        }

        /// <summary>
        /// Datagrid wurde geladen nach dem Datasouce angezeigt wird
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ItemContainerChange(object sender, EventArgs e)
        {


            // Runs on every generator status change but acts only once the containers exist,
            // because bolding, disabling and cell lookups need real DataGridRow objects. It then
            // unsubscribes itself until someone re-arms it.
            if (aGrid.ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
                return;


            aGrid.ItemContainerGenerator.StatusChanged -= new EventHandler(ItemContainerChange);


            if (mbBold)
            {
                //Zeilen fett machen
                foreach (int a in lstBoldRows)
                {

                    // lstBoldRows holds row indexes that SetBold makes bold.
                    this.SetBold(a, true, false);


                }


            }

            //Unsortierte Zeilen deaktiveren
            if (lstUnsortedRows.Count > 0)
            {

                // Rows listed in lstUnsortedRows are disabled, so they cannot be selected or
                // edited; indexes without a generated container are skipped.
                foreach (int i in lstUnsortedRows)
                {

                    DataGridRow ri = GetRowItem(i);
                    if (ri != null)
                        ri.IsEnabled = false;


                }
            }

            // Removing before adding leaves each column with exactly one width handler even though
            // this method runs after every generation; descriptor removal matches a new delegate
            // with the same target and method.
            var dpd = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
            foreach (var column in aGrid.Columns)
            {

                dpd.RemoveValueChanged(column, new EventHandler(ColumnWidthPropertyChanged));
                dpd.AddValueChanged(column, new EventHandler(ColumnWidthPropertyChanged));

            }

            if (mbCBCol)
            {
                // Because && binds tighter than ||, cb is shown in Kontenverwaltung when not right
                // after a sort, or in MultiPay when cb is already visible. In every other case
                // bAfterSorted is cleared.
                if (!bAfterSorted && mModus == eModus.Kontenverwaltung
                    || (mModus == eModus.MultiPay && cb.Visibility == Visibility.Visible))
                    ShowComboBox();
                else
                    bAfterSorted = false;
            }

            GridLoadedEventHandler local = GridLoaded;

            if (local != null)
            {
                local();
            }

            // The widths are adjusted again once the rows exist, for the modes listed in
            // AdjustColumWidths.
            AdjustColumWidths();


        }



        #endregion HandleGridEvents

        #region HandleUIProperties
        /// <summary>
        /// Spalten und Grids aufbauen und Records füllen
        /// </summary>
        /// <param name="sKey"></param>
        /// <param name="rs"></param>
        public void Fill(string sKey, RecordSet rs)
        {
            // Rebuilds columns only when sKey differs from the current key, replaces the record
            // set and binds its DataTable. Errors are shown in a message box instead of being
            // thrown to the caller.
            try
            {

                // mbInit false keeps each column's saved Binding in SetColumns instead of binding
                // by name.
                mbInit = false;
                mTop = 0;
                mLeft = 0;
                // Comparing with the old key before overwriting it decides whether the layout must
                // be reloaded. A repeated Fill with the same key only swaps the data.
                bool bColChange = mKey != sKey;
                mKey = sKey;

                // Spalten aufbauen
                if (bColChange)
                {
                    GridTable gt = LoadColumns();
                    if (gt != null)
                    {
                        mKat = false;
                        SetColumns(gt);

                    }
                    else
                        return;
                }
                // A cb column needs containers for every row, so row virtualization is switched
                // off.
                if (mbCBCol)
                    aGrid.EnableRowVirtualization = false;


                //Record öffnen
                try
                {
                    // The previous record set is closed before it is replaced; an error from Close
                    // is ignored so the refill still goes ahead.
                    if (mRS != null)
                        mRS.Close();
                }
                catch { }

                mRS = rs;

                //Grid leeren
                Global.gLfdNummer = 0;
                // Unbinding before the table is replaced keeps the grid from showing rows of the
                // old table in between.
                aGrid.ItemsSource = null;
                mTable = new DataTable();



                foreach (DataColumn c in mRS.DataSource().Columns)
                {
                    switch (c.Caption)
                    {
                        case "Auszug":
                        case "Betrag":
                        case "Saldo":
                        case "SaldoNach":
                        case "SaldoVor":
                        case "Kurspreis":
                        case "Anzahl":
                            mTable.Columns.Add(c.Caption, typeof(decimal));
                            break;
                        default:
                            mTable.Columns.Add(c.Caption, typeof(string));
                            break;
                    }

                }

                // The grid binds the record set's own DataTable as mTable.
                mTable = mRS.DataSource();

                SetItemSource(false);

                // The saved sort is applied only after a column rebuild; a plain refill keeps
                // whatever the user sorted by.
                if (bColChange)
                    SetSortColumn();

                // Kategorie gefunden?
                if (mKat)
                {
                    if (bColChange)
                    {
                        Global.gKat = new MibelixKategorien(mRS.Conn, true, true);
                        grdKat.Init(Global.gKat, eKategorieModus.Auswahl, true, false);
                        grdKat.Width = 400;
                        // mKatCol is set to the position of the DataTable column captioned
                        // Kategorie, or stays 0 when there is none. This overrides the grid index
                        // SetColumns recorded.
                        mKatCol = 0;

                        for (int j = 0; j < mTable.Columns.Count; j++)
                        {
                            if (mTable.Columns[j].Caption == "Kategorie")
                            {
                                mKatCol = j;
                                break;
                            }

                        }
                    }
                }



            }
            catch (Exception ex)
            {

                MessageBox.Show(FEHLER + ex.ToString(), "MibelixDataGrid:Fill", MessageBoxButton.OK, MessageBoxImage.Error);
            }

        }
        /// <summary>
        /// Returns the Rows property as text.
        /// </summary>
        private string LfdNummer()
        {

            return Rows.ToString();
        }
        /// <summary>
        /// DataGrid Spalten erstellen
        /// </summary>
        /// <param name="gt"></param>
        private void SetColumns(GridTable gt)
        {

            // Rebuilds aGrid.Columns from the layout: it resets cb state, takes the sort settings,
            // orders and renumbers the columns, then creates one DataGridColumn per entry with
            // converters and styles matching its type, name and the mode.
            try
            {

                _Resized = false;
                mbCBCol = false;
                int iCount = 0;
                ColumnTypes typen = new ColumnTypes();
                ColumnFlags flags = new ColumnFlags();
                bool bestAlignment = true;
                bool bSort = true;
                double dWidth = aGrid.ActualWidth;

                try
                {
                    aGrid.Columns.Clear();
                }
                catch
                {
                    aGrid.Columns.Clear();
                }

                // Start_UmsVorschau never stretches its last column; every other mode follows the
                // layout's ExtendLastCol.
                if (mModus == eModus.Start_UmsVorschau)
                    mbExtendLastCol = false;
                else
                    mbExtendLastCol = gt.ExtendLastCol;


                // Sorting is offered only when the layout has a direction other than SORT_NONE or
                // empty. Otherwise bSort is false and no column can be sorted by the user.
                if (gt.SortDirection != SORT_NONE && !string.IsNullOrEmpty(gt.SortDirection))
                {
                    msColSort = gt.SortCol;
                    mbColSortAsc = gt.SortDirection == SORT_ASC;
                }
                else
                    bSort = false;

                // Both fields first refer to the layout's own list. lColumns is replaced by a new
                // list ordered by Index, while lColumnsUnsorted keeps the layout's order; the
                // GridColumn objects are shared, so the renumbering below shows in both.
                lColumns = gt.Columns;
                lColumnsUnsorted = lColumns;




                // The options panel is created and placed in grd each time columns are built.
                AddExpandableOption();
                grd.Children.Add(Exop);

                // neu sortieren falls ändern in GridTable geändert wurde
                List<GridColumn> x
                  = (from gc in lColumns
                     orderby gc.Index
                     select gc).ToList();

                lColumns = x;

                // In Empfänger the last column gets a fixed pixel width and the last column is not
                // stretched.
                if (mModus == eModus.Empfänger)
                {
                    mbExtendLastCol = false;
                    lColumns[lColumns.Count - 1].WidthUnit = DataGridLengthUnitType.Pixel;

                }

                // Renumbering turns indexes such as 0, 2, 5 into 0, 1, 2, so the DisplayIndex set
                // on each text column matches the position at which it is added.
                int iIndex = 0;
                foreach (GridColumn gc in lColumns)
                {
                    gc.Index = iIndex++;
                }

                // mCol is cleared and set again below only if a built column's header equals
                // msColSort.
                mCol = null;

                if (mModus == eModus.SendListe && mGrid.ColumnHeaderHeight != mDoubledHeaderHeight)
                {
                    // Doubles the current header height. A height that was already doubled here
                    // is kept, so a rebuild in SendListe does not double it again.
                    mGrid.ColumnHeaderHeight = 2 * mGrid.ColumnHeaderHeight;
                    mDoubledHeaderHeight = mGrid.ColumnHeaderHeight;

                }


                //Style schon hier setzen für Ausrichtung
                aGrid.ColumnHeaderStyle = MibelixStyles.GridHeaderStyle(aGrid);


                foreach (GridColumn gc in lColumns)
                {
                    bestAlignment = true;


                    // With mbInit set each column binds to its own name; otherwise the saved
                    // Binding path is kept.
                    gc.Binding = mbInit ? gc.Name : gc.Binding;


                    typen = new ColumnTypes(gc.Type);
                    flags = new ColumnFlags(gc.Flag);


                    // Check box and image columns are built by their own helpers. Every other type
                    // becomes a DataGridTextColumn, except combo-box columns outside the cb modes.
                    if (typen.CHK)
                    {
                        AddCheckBoxColumn(gc, flags, bSort);
                    }
                    else if (typen.Img)
                    {
                        AddImageColumn(gc, flags, bSort);
                    }
                    else
                    {
                        if (typen.ComboBox)
                        {


                            // In Kontenverwaltung and MultiPay the combo column stays a text
                            // column, and cb, sized to a pixel width or 100 for other units, is
                            // laid over the selected row.
                            if (mModus == eModus.Kontenverwaltung
                                || mModus == eModus.MultiPay)
                            {
                                mbCBCol = true;
                                CBCol = gc.Index;
                                gc.Align = (int)eHorizontalAlignment.Left;

                                cb.Width = gc.WidthUnit == DataGridLengthUnitType.Pixel ? gc.Width : 100;
                            }
                            else
                            {
                                // continue skips the text column code, so no DataGridTextColumn is
                                // created for this entry.
                                AddComboBoxColumn(gc, flags.Visible, bSort);
                                continue;
                            }

                        }
                        DataGridTextColumn dgcn = new DataGridTextColumn();
                        dgcn.Header = gc.Name;
                        dgcn.HeaderStyle = MibelixStyles.DataGridHeaderStyle(aGrid, gc.Align, true);

                        // A width of 0 becomes 100 in the saved unit. A NaN width becomes 100
                        // pixels, or 1 star for other units. For example, Width NaN with unit Star
                        // gives 1*.
                        if (!double.IsNaN(gc.Width))
                        {
                            if (gc.Width == 0)
                                gc.Width = 100;

                            if (flags.Visible)
                            {

                                if (gc.WidthUnit == DataGridLengthUnitType.Star)
                                    dgcn.Width = new DataGridLength(gc.Width, gc.WidthUnit);
                                else
                                {
                                    dgcn.Width = new DataGridLength(gc.Width, gc.WidthUnit);
                                }

                            }
                            else

                                dgcn.Width = new DataGridLength(gc.Width, gc.WidthUnit);



                        }
                        else
                        {
                            if (gc.WidthUnit == DataGridLengthUnitType.Pixel)
                                dgcn.Width = new DataGridLength(100, gc.WidthUnit);
                            else
                                dgcn.Width = new DataGridLength(1, gc.WidthUnit);
                        }


                        dgcn.DisplayIndex = gc.Index;


                        // Date columns use AuftragDateTimeFormatConverter when the key starts with
                        // Auf_, and DateTimeFormatConverter in every other case.
                        if (typen.Date)
                        {
                            dgcn.MinWidth = dMinWidthDatum;
                            Binding bin = new Binding(gc.Binding);
                            if (mKey.IndexOf("Auf_") == 0)
                                bin.Converter = new AuftragDateTimeFormatConverter();
                            else
                                bin.Converter = new DateTimeFormatConverter();

                            dgcn.Binding = bin;
                        }
                        else if (typen.Betrag)
                        {
                            dgcn.MinWidth = dMinWidthBetrag;
                            Binding bin = new Binding(gc.Binding);
                            if (gc.Name == "Soll")
                            {
                                bin.Converter = new SollFormatConverter();

                                dgcn.Binding = bin;
                                dgcn.CellStyle = MibelixStyles.GetDataGridCellStyle(aGrid, bin, gc.Binding, gc.Align);
                            }
                            else if (gc.Name == "Haben")
                            {
                                bin.Converter = new HabenFormatConverter();

                                dgcn.Binding = bin;
                                dgcn.CellStyle = MibelixStyles.GetDataGridCellStyle(aGrid, bin, gc.Binding, gc.Align);
                            }
                            else
                            {
                                if (mModus == eModus.DepotChart)
                                {

                                    // In DepotChart, names containing Performanz use
                                    // PerformanceFormatConverter; every other amount column uses
                                    // BetragFormatConverter.
                                    if (gc.Name.IndexOf("Performanz") < 0)
                                        bin.Converter = new BetragFormatConverter();
                                    else
                                        bin.Converter = new PerformanceFormatConverter();



                                }
                                else if (mModus == eModus.Depot2 || mModus == eModus.DepotDetails
                                  || mModus == eModus.DepotSums)
                                    bin.Converter = new DepotBetragFormatConverter();
                                else if (mModus == eModus.DepotOrderbuch)
                                    bin.Converter = new DepotOrderBetragFormatConverter();
                                else
                                    bin.Converter = new BetragFormatConverter();

                                dgcn.Binding = bin;
                                dgcn.CellStyle = MibelixStyles.GetDataGridCellStyle(aGrid, bin, gc.Binding, gc.Align);
                                dgcn.ElementStyle = MibelixStyles.StandardElementStyle();

                            }
                            bestAlignment = false;

                        }
                        else if (gc.Name.IndexOf("IBAN") > -1)
                        {
                            Binding bin = new Binding(gc.Binding);
                            bin.Converter = new IBANFormatConverter();
                            dgcn.Binding = bin;
                        }
                        else if (gc.Name.IndexOf("Kategorie") > -1 && mKey != eModus.Auswertung_Details.ToString())
                        {
                            dgcn.MinWidth = dMinWidthColumn;
                            Binding bin = new Binding(gc.Binding);
                            bin.Converter = new KategorieConverter();

                            dgcn.Binding = bin;
                            mKatCol = gc.Index;
                            mKat = true;
                        }
                        else if (typen.Kto)
                        {
                            dgcn.MinWidth = dMinWidthColumn;
                            Binding bin = new Binding(gc.Binding);
                            bin.Converter = new KontoIDToNameConverter();
                            dgcn.Binding = bin;

                        }
                        else if (typen.SammelTyp)
                        {
                            dgcn.MinWidth = dMinWidthColumn;
                            Binding bin = new Binding(gc.Binding);
                            bin.Converter = new SammelKennungToTypConverter();
                            dgcn.Binding = bin;

                        }
                        else if (typen.Turnus)
                        {
                            dgcn.MinWidth = dMinWidthColumn;
                            Binding bin = new Binding(gc.Binding);
                            bin.Converter = new TurnusConverter();
                            dgcn.Binding = bin;
                        }
                        else if (typen.Sequenz)
                        {

                            Binding bin = new Binding(gc.Binding);
                            bin.Converter = new SequenzConverter();
                            dgcn.Binding = bin;


                        }
                        else if (typen.Markierung)
                        {

                            //Spalte wird nie gezeigt(Hilfsspalte zum einfärben von Gridzeilen)
                            Binding bin = new Binding(gc.Binding);

                            bin = new Binding(gc.Binding);
                            dgcn.Binding = bin;
                            dgcn.ElementStyle = MibelixStyles.GetHGDataGridCellColorStyle(aGrid, gc.Binding, mKey);
                            bestAlignment = false;
                        }
                        else if (gc.Name.IndexOf("Differenz") > -1 )
                        {

                            Binding bin = new Binding(gc.Binding);
                            dgcn.Binding = bin;

                            dgcn.CellStyle = MibelixStyles.GetDepotGridCellStyle(aGrid, bin, gc.Binding, gc.Align);
                            dgcn.ElementStyle = MibelixStyles.StandardElementStyle();

                            bestAlignment = false;

                        }
                        else if (gc.Name.IndexOf("VWZ") > -1 || gc.Name.IndexOf("Verwendungszweck") > -1)
                        {
                            dgcn.MinWidth = dMinWidthColumn;
                            dgcn.Binding = new Binding(gc.Binding);
                        }

                        else
                            dgcn.Binding = new Binding(gc.Binding);



                        // IsHyperlinkColumn treats a column as a link when the first setter of its
                        // ElementStyle targets TextDecorations, which is how underlined columns
                        // are recognised on click.
                        if (typen.Underline)
                            dgcn.ElementStyle = MibelixStyles.DataGridUnderlineStyle(gc.Align);
                        else if (bestAlignment)
                        {

                            Style s;
                            s = new Style(typeof(DataGridCell));
                            s.BasedOn = this.TryFindResource("DataGridCellStyle") as Style;

                            switch (gc.Align)
                            {
                                case (int)eHorizontalAlignment.Left:

                                    s.Setters.Add(new Setter(TextBlock.TextAlignmentProperty,
                                                              TextAlignment.Left));
                                    break;
                                case (int)eHorizontalAlignment.Right:
                                    s.Setters.Add(new Setter(TextBlock.TextAlignmentProperty,
                                                                   TextAlignment.Right));
                                    break;
                                case (int)eHorizontalAlignment.Center:
                                    s.Setters.Add(new Setter(TextBlock.TextAlignmentProperty,
                                                                   TextAlignment.Center));
                                    break;

                            }



                            s.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(3, 3, 3, 3)));

                            dgcn.CellStyle = s;


                            Style sElement = new Style(typeof(TextBlock));
                            sElement.Setters.Add(new Setter(TextBlock.TextTrimmingProperty,
                                                                              TextTrimming.CharacterEllipsis));
                            sElement.Setters.Add(new Setter(TextBlock.MarginProperty,
                                                                              new Thickness(3, 0, 3, 0)));
                            dgcn.ElementStyle = sElement;

                        }
                        else if (mbInit && typen.Betrag)
                            dgcn.HeaderStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty,
                                                                    TextAlignment.Right));


                        // Invisible columns stay in Columns, marked Hidden, so display indexes
                        // still match the lColumns indexes.
                        dgcn.Visibility = flags.Visible ? Visibility.Visible : Visibility.Hidden;

                        if (mbInit)
                            dgcn.SortMemberPath = dgcn.Header.ToString();

                        dgcn.CanUserSort = bSort;

                        // Any editable column makes the whole grid editable; this method never
                        // sets the grid back to read-only.
                        dgcn.IsReadOnly = !flags.Edit;
                        if (!dgcn.IsReadOnly)
                            aGrid.IsReadOnly = false;

                        dgcn.CanUserReorder = !flags.CannotReorder;
                        dgcn.CanUserResize = !flags.CannotResize;





                        aGrid.Columns.Add(dgcn);
                        iCount++;

                        // The column whose header matches the saved sort column becomes mCol,
                        // which OnSorted and the drag logic use.
                        if (dgcn.Header.ToString() == msColSort)
                            mCol = dgcn;

                    }
                }

                // Outside UmsVorschau, the last visible column keeps its number but switches to
                // star units. With every other column in pixels, a last column of 150 pixels
                // becomes 150* and takes all remaining width.
                if (mModus != eModus.UmsVorschau)
                {

                    if (mbExtendLastCol)
                    {
                        for (int i = aGrid.Columns.Count - 1; i > -1; i--)
                        {
                            if (aGrid.Columns[i].Visibility == Visibility.Visible)
                            {
                                aGrid.Columns[i].Width = new DataGridLength(aGrid.Columns[i].Width.Value, DataGridLengthUnitType.Star);
                                break;
                            }
                        }

                    }

                }


            }
            catch (Exception ex)
            {
                MessageBox.Show(FEHLER + ex.ToString(), "MibelixDataGrid:SetColumns", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }

        /// <summary>
        /// Editmodus starten
        /// </summary>
        /// <param name="row"></param>
        /// <param name="col"></param>
        public void BeginEdit(int row, int col)
        {

            // col is mapped through GetColIndex before it indexes aGrid.Columns, and row must be a
            // valid index into aGrid.Items. DataGrid_Edit then starts the edit as if triggered
            // from the UI.
            col = GetColIndex(col);
            aGrid.CurrentCell = new DataGridCellInfo(aGrid.Items[row], aGrid.Columns[col]);
            aGrid.CurrentColumn = aGrid.Columns[col];
            DataGrid_Edit(null, null);
        }
        public void BeginEdit(int row, string colName)
        {
            // Looks the column up by name and hands the index to BeginEdit(int, int), which maps
            // it again through GetColIndex.
            int col = GetColIndexByName(colName);
            BeginEdit(row, col);
        }
        private void aGrid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {


            // The edit position is recorded before any early return, so mbEdit is set even for
            // rows that return without raising GridBeforeEdit.
            mbEdit = true;
            mEditRow = mRow;
            mEditCol = aGrid.CurrentColumn.DisplayIndex;

            if (mModus == eModus.Ausw_Gespeichert || mModus == eModus.Depot2)
            {
                // Rows with RowData 0 in these modes return before the old text is stored and
                // before GridBeforeEdit is raised.
                if (GetRowData(mRow) == 0)
                    return;

                mEditTextOld = GetText(mRow, aGrid.CurrentColumn.DisplayIndex);
            }
            else if (mModus == eModus.Depot2)
            {
                if (GetRowData(mRow) < 1)
                    return;

                mEditTextOld = GetText(mRow, aGrid.CurrentColumn.DisplayIndex);
            }
            else if (mModus == eModus.Details ||
                mModus == eModus.DepotDetails)
            {
                // In Details and DepotDetails, the old text always comes from column 1, whatever
                // column is being edited.
                mEditTextOld = GetText(mRow, 1);

            }

            GridBeforeEditEventHandler localBeforeEdit = GridBeforeEdit;

            if (localBeforeEdit != null)
            {
                localBeforeEdit(mEditRow, mEditCol, mEditTextOld);
            }
        }
        private void DataGrid_Edit(object sender, RoutedEventArgs e)
        {

            // Starts an edit only on a current column that is editable. In Ausw_Gespeichert and
            // Depot2, rows with RowData below 1 are skipped.
            if (aGrid.CurrentColumn != null)
            {
                if (!aGrid.CurrentColumn.IsReadOnly)
                {
                    if (mModus == eModus.Ausw_Gespeichert || mModus == eModus.Depot2)
                    {

                        if (GetRowData(mRow) < 1)
                            return;
                        mEditTextOld = GetText(mRow, aGrid.CurrentColumn.DisplayIndex);
                    }
                    else if (mModus == eModus.Details)
                    {
                        mEditTextOld = GetText(mRow, 1);

                    }


                    // BeginEdit runs before the position fields are set, and GridBeforeEdit is
                    // raised last, with the old text read above.
                    aGrid.BeginEdit();
                    mEditRow = mRow;
                    mEditCol = aGrid.CurrentColumn.DisplayIndex;
                    mbEdit = true;

                    GridBeforeEditEventHandler localBeforeEdit = GridBeforeEdit;

                    if (localBeforeEdit != null)
                    {
                        localBeforeEdit(mEditRow, mEditCol, mEditTextOld);
                    }

                }
            }




        }
        /// <summary>
        /// Editieren einer Grid Textbox
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void aGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Works only while an edit started by this control is open. Check box columns and
            // unchanged text end without any event.
            if (!mbEdit)
                return;

            if (e.Column.GetType() == typeof(DataGridCheckBoxColumn))
                return;

            // For text columns the editing element is a TextBox, and its text becomes the new
            // value.
            TextBox t = e.EditingElement as TextBox;

            mEditText = t.Text;

            if (mEditTextOld == mEditText)
                return;

            //keine Wertänderung nichts zu tun
            if (mModus == eModus.Depot2)
            {
                // For Anzahl and Kurspreis in Depot2, old and new text are compared as amounts
                // through MibelixProcs.BetragWert, so formatting-only changes end the edit without
                // an event.
                switch (e.Column.Header.ToString())
                {

                    case "Anzahl":
                    case "Kurspreis":
                        {


                            if (MibelixProcs.BetragWert(mEditTextOld) == MibelixProcs.BetragWert(mEditText))
                                return;
                        }
                        break;
                }
            }

            if (mModus == eModus.Ausw_Gespeichert)
            {
                // Ausw_Gespeichert names must be unique: every other row's text in the edited
                // column is compared. On a match the user is warned, column 0 of the row is reset
                // and the edit is cancelled.
                for (int i = 0; i < mTable.Rows.Count; i++)
                {

                    if (mRow == i)
                        continue;

                    if (GetText(i, mEditCol) == mEditText)
                    {
                        MessageBox.Show("Eine Auswertung mit dem Namen '" + mEditText + "' existiert bereits!", "Auswertung umbenennen", MessageBoxButton.OK, MessageBoxImage.Warning);// falscher input
                        SetText(mRow, 0, mEditTextOld);
                        e.Cancel = true;
                        return;

                    }
                }
            }

            // Depot2 does not write the new text into the table here; every other mode stores it
            // before GridAfterEdit.
            if (mModus != eModus.Depot2)
                SetText(mEditRow, mEditCol, mEditText);

            mbEdit = false;
            // The edited column is read-only while GridAfterEdit handlers run, and editable again
            // afterwards.
            mGrid.Columns[mEditCol].IsReadOnly = true;


            GridAfterEditEventHandler localAfterEdit = GridAfterEdit;

            if (localAfterEdit != null)
            {
                localAfterEdit(mEditRow, mEditCol, mEditText);
            }
            mGrid.Columns[mEditCol].IsReadOnly = false;

        }
        private void MibelixGridBase_LostFocus(object sender, RoutedEventArgs e)
        {

            // When the editing text box loses focus, GridAfterEdit is raised with its current
            // text if that differs from the old text. mbEdit is reset, so further focus losses
            // do not repeat this.
            if (!mbEdit)
                return;

            // Only focus losses from a TextBox count. Clearing mbEdit before the text comparison
            // means an unchanged text also ends the edit.
            TextBox t = e.OriginalSource as TextBox;
            if (t == null)
                return;

            mbEdit = false;
            if (t.Text == mEditTextOld)
                return;
            mEditText = t.Text;

            GridAfterEditEventHandler localAfterEdit = GridAfterEdit;

            if (localAfterEdit != null)
            {
                localAfterEdit(mEditRow, mEditCol, mEditText);
            }


            // Marking the event handled stops it from bubbling past this control once
            // GridAfterEdit has been raised.
            e.Handled = true;




        }
        private void aGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {


            // While MinRowHeight is below 1, header clicks do not sort.
            if (aGrid.MinRowHeight < 1)
            {

                e.Handled = true;
                return; //Grids sizeation must be changed
            }

            // The selected item is kept so it can be scrolled back into view after the rows are
            // reordered.
            object curRow = aGrid.SelectedItem;



            // cb is hidden because its position belongs to a row that moves when the sort order
            // changes.
            cb.Visibility = Visibility.Collapsed;
            msColSort = e.Column.Header.ToString();


            // Sortierrichtung holen
            if (e.Column.SortDirection.HasValue)
                mbColSortAsc = e.Column.SortDirection.Value != ListSortDirection.Ascending;
            else
                mbColSortAsc = true;



            // Headers containing Sort sort through the SortKey column instead of their own
            // binding.
            if (msColSort.IndexOf("Sort") > -1)
            {

                e.Column.SortMemberPath = "SortKey";
            }


            e.Handled = false;

            mCol = e.Column;
            // The new sort is written into _gt, and in Kontenverwaltung and MultiPay also into
            // mGridTable and the user's saved tables when mTableInd is 0 or more.
            if (_gt != null)
            {
                _gt.SortCol = msColSort;
                _gt.SortDirection = mbColSortAsc ? "Ascending" : "Descending";
            }

            // GridTable neu schreiben
            if (mModus == eModus.Kontenverwaltung
                || mModus == eModus.MultiPay)
            {
                mGridTable.SortCol = msColSort;
                mGridTable.SortDirection = mbColSortAsc ? SORT_ASC : SORT_DSC;

                if (mTableInd > -1)
                    Serialiser.CurUser.Grid.Tables[mTableInd] = mGridTable;

            }





            // Kontoauszug sorted by Jahr descending, Kontenverwaltung, MultiPay and
            // Ausw_Gespeichert set bAfterSorted, so OnSorted rewrites the sort descriptions.
            if (mKey == eModus.Kontoauszug.ToString() && e.Column.Header.ToString() == "Jahr" && !mbColSortAsc)
            {
                bAfterSorted = true; // nach absteigender Jahr Sortierung absteigender Monat Umkehrung Ein
            }
            else if (Global.gModus == eModus.Kontenverwaltung
                || Global.gModus == eModus.MultiPay)
            {
                bAfterSorted = true;// Wie absteigender Jahr an =>floatvalue erfolgt die Sortierung von 100 zu 1000 Reihenfolge Deaktivieren durch umkehrung
            }
            else if (mModus == eModus.Ausw_Gespeichert)
            {
                bAfterSorted = true;
            }

            if (curRow != null)
                aGrid.ScrollIntoView(curRow);

            GridSortingEventHandler localGridSorting = GridSorting;

            if (localGridSorting != null)
            {
                localGridSorting(e.Column.DisplayIndex, msColSort, mbColSortAsc);
            }


        }

        /// <summary>
        /// Depot detail and chart grids keep their widths on resize. Other grids refit columns only
        /// after Loaded, then clear the column-resize tracking so a size change is not saved as a
        /// user column resize.
        /// </summary>
        private void aGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (mModus == eModus.DepotDetails)
                return;

            if (mModus == eModus.DepotChart)
                return;


            //Resize nur wenn Dokument geladen wurde
            if (mbLoaded)
                ResizeColumns(false, false);

            _IsResizingColumn = false;
            _ResizedColumnHeader = "";
            _ResizedColumnIndex = -1;


            GridSizeChangedEventHandler localGridSizeChanged = GridSizeChanged;
            if (localGridSizeChanged != null)
            {
                localGridSizeChanged();
            }

            e.Handled = false;
        }

        /// <summary>
        /// Toggles the check box of the current row in a way that depends on the mode, then raises
        /// GridChecked with the new state.
        /// </summary>
        private void DoCheckBoxEvent()
        {

            // Check box handling is skipped in an empty grid.
            if (aGrid.Items.Count > 0)
            {
                bool b = true;

                // Kontenmedien behaves like a radio group: column 0 becomes True in the clicked
                // row and False in all others. With three rows and row 1 clicked, the values
                // become False, True, False.
                if (mKey == eModus.Kontenmedien.ToString())
                {
                    b = GetText(mRow, 0) == true.ToString();

                    //Nur eine Checkbox kann gewählt werden
                    for (int i = 0; i < aGrid.Items.Count; i++)
                    {

                        if (i == mRow)
                            SetText(i, 0, true.ToString());
                        else
                            SetText(i, 0, false.ToString());
                    }



                }
                else if (mKey == eModus.DepotChart.ToString())
                {
                    // DepotChart reads the bool in the first item of the row and writes its
                    // negation into the check column. Without a generated container, b stays true,
                    // so GridChecked reports false.
                    DataGridRow row = (DataGridRow)mGrid.ItemContainerGenerator.ContainerFromIndex(mRow);
                    DataRowView rv = null;

                    if (row != null)
                    {

                        rv = row.Item as DataRowView;
                        b = (bool)rv.Row.ItemArray[0];
                        SetBool(mRow, mCHKCol, !b);
                    }

                }
                else if (mKey == eModus.SammelSplittenEinzel.ToString())
                {

                    // SammelSplittenEinzel toggles its check column the same way, from the bool in
                    // the first item of the row.
                    DataGridRow row = (DataGridRow)mGrid.ItemContainerGenerator.ContainerFromIndex(mRow);
                    DataRowView rv = null;

                    if (row != null)
                    {

                        rv = row.Item as DataRowView;
                        b = (bool)rv.Row.ItemArray[0];
                        SetBool(mRow, mCHKCol, !b);
                    }



                }
                else if (mModus == eModus.SendListe)
                {

                    // SendListe reads column 0 as text and writes the negation into the check
                    // column.
                    b = GetText(mRow, 0) == true.ToString();
                    SetBool(mRow, mCHKCol, !b);

                }
                else

                    b = GetText(mRow, 0) == true.ToString();


                GridCheckBoxEventHandler localGridChecked = GridChecked;
                if (localGridChecked != null)
                {

                    localGridChecked(mRow, mCHKCol, mID, !b);
                }
            }
        }

        /// <summary>
        /// Event, wenn das Grid horiziontal verschoben wird
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void aGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {

            // Scroll events before Loaded are ignored; afterwards cb follows the scrolled rows.
            if (!mbLoaded)
                return;

            if (mbCBCol)
                ShowComboBox();

            GridHorizontalScrollEventHandler localHScroll = GridHorizontalScroll;

            if (localHScroll != null)
            {
                localHScroll(e.HorizontalChange);
            }

        }


        private void aGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {

            // A right click on the header opens the column chooser. Elsewhere the row under the
            // mouse is selected and a context menu is shown.
            if (IsGridHeaderClicked(e))
            {
                ShowPopupColumns();
            }
            else
            {

                if (mIsColumContextMenuOpen)
                    mIsColumContextMenuOpen = false;

                // Zeile mit rechter Maustaste markieren
                DataGridRow row = ItemsControl.ContainerFromElement((DataGrid)sender, e.OriginalSource as DependencyObject) as DataGridRow;
                // The row under the mouse replaces a single selection or fills an empty one; a
                // selection of several rows is kept so that menu commands apply to all of them.
                if (row != null && aGrid.SelectedItems.Count == 1)
                {
                    if (row.Item != aGrid.SelectedItem)
                    {

                        aGrid.SelectedItem = row.Item;
                    }


                }
                else if (row != null && aGrid.SelectedItems.Count == 0)

                    aGrid.SelectedItem = row.Item;


                // A Popup subscriber gets an empty key and builds the menu itself; without one,
                // ShowPopup shows the built-in copy menu.
                if (Popup != null)
                {
                    Popup("", new MibelixContextMenu.PopupClickEvent(MibelixGrid_PopupClick));
                }
                else
                    ShowPopup();



            }

        }

        /// <summary>
        /// Anwender hat im grid gedoppelklickt 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void aGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double clicks outside a data row, for example on the header, raise nothing.
            if (!IsRow(sender, e.OriginalSource as DependencyObject))
                return;

            GridDoubleClickEventHandler localDouble = GridDblClicked;
            if (localDouble != null)
            {
                localDouble(mRow, mID);
            }
        }

        private void aGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A left click on a row outside the category column hides the category picker and ends
            // the edit flag.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!IsRow(sender, e.OriginalSource as DependencyObject))
                    return;

                if (!IsKatColumn())
                {
                    spKat.Visibility = Visibility.Hidden;
                    mbEdit = false;
                }
            }
        }

        private void aGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {


        }

        private void aGrid_PreviewKeyUp(object sender, KeyEventArgs e)
        {


        }

        private void aGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes not coming from a row are passed on untouched.
            if (!IsRowSelChanged(sender, e.OriginalSource as DependencyObject))
            {

                e.Handled = false;
                return;
            }


            if (mbCBCol)
            {
                // After a drag started from mouse-down without a drop, the selected item is
                // dragged again, and the selection is reset to mRow when the drop takes effect.
                if (!bDropped)
                {
                    DragDropEffects effects = DragDropEffects.Move;
                    if (DragDrop.DoDragDrop(mGrid, mGrid.SelectedItem, effects) != DragDropEffects.None)
                    {
                        mGrid.SelectedItem = mGrid.Items[mRow];
                    }
                }
                ShowComboBox();
            }

            if (IsKatColumn())
            {
                ShowKategorie();

            }
            else
            {

                spKat.Visibility = Visibility.Hidden;
                mbEdit = false;

                // With several rows selected and a sum column set, the sum panel shows totals.
                // With one row it is collapsed again.
                if (mGrid.SelectedItems.Count > 1)
                {
                    // zusätzliche Summenzeile einfügen
                    if (SumColumn > -1)
                    {

                        ShowSums();

                    }

                }
                else
                {

                    if (SumColumn > -1)
                    {
                        bExop_SumsMargin = true;
                        Exop_Sum.CollapseOptions();

                    }



                }
                bool Cancel = false;
                if (PreviewGridClicked != null)
                {
                    PreviewGridClicked(mRow, mID, ref Cancel);
                    if (Cancel)
                    {
                        e.Handled = Cancel;
                        return;
                    }
                }


                // SelectedRowIDs is refreshed before GridClicked, so handlers can read the IDs of
                // all selected rows.
                SelectedRowIDs = new List<int>();
                SelectedRowIDs = SelectedRows;

                GridClickEventHandler localClickHandler = GridClicked;
                if (localClickHandler != null)
                {
                    localClickHandler(mRow, mID);
                }

            }
        }
        private void aGrid_Drop(object sender, DragEventArgs e)
        {

            // A drop counts only when drops are allowed, it lands on a row different from the
            // start row and a start row exists. AfterDragDrop then gets both indexes and both
            // RowData IDs.
            if (mAllowDrop)
            {
                bDropped = true;

                if (!IsRow(sender, e.OriginalSource as DependencyObject))
                    return;



                int rowDrop = GetCurrentRowIndex(e.GetPosition);

                if (rowDrop == mDDRow)
                    return;
                if (mDDRow < 0)
                    return;



                int rid = GetRowData(rowDrop);

                DataGridDragDropHandler Evt = AfterDragDrop;
                if (Evt != null)
                {
                    Evt(mDDRow, rowDrop,mDDID,rid);
                }

            }



        }
        private void aGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {


            // The parent of the clicked element tells whether the click landed in a cell, row,
            // header or content presenter; other targets are ignored.
            DependencyObject i = VisualTreeHelper.GetParent
                         ((DependencyObject)e.OriginalSource);


            if (i is DataGridCell ||
                i is System.Windows.Controls.DataGridRow
                || i is DataGridColumnHeader || i is ContentPresenter)
            {
                // In Depot2 any such click starts editing when the grid is editable.
                if (mModus == eModus.Depot2)
                {
                    if (!aGrid.IsReadOnly)
                        aGrid.BeginEdit();
                }

                // Only the first matching case is handled: check box toggle, category picker, link
                // event, then cb placement.
                if (IsCheckBoxColumn())
                {
                    if (!IsRow(sender, e.OriginalSource as DependencyObject))
                        return;

                    DoCheckBoxEvent();
                    e.Handled = false;

                }
                else if (IsKatColumn() && spKat.Visibility != Visibility.Visible)
                {

                    ShowKategorie();

                }

                //Für Hyperlinks

                else if (IsHyperlinkColumn(sender, e.OriginalSource as DependencyObject))
                {

                    GridLinkClickEventHandler localLinkClickHandler = LinkClicked;

                    if (localLinkClickHandler != null)
                    {
                        // The cast to DataGridTextColumn throws for any other column type. dp is
                        // the same column and is used for the event.
                        DataGridTextColumn d = (DataGridTextColumn)aGrid.CurrentCell.Column;
                        DataGridColumn dp = aGrid.CurrentCell.Column;

                        if (dp == null)
                            return;

                        localLinkClickHandler(mRow, dp.DisplayIndex, mID,
                                     dp.Header.ToString());
                        e.Handled = true;
                    }
                }

                else if (mbCBCol)
                {

                    // In cb mode cb is placed when the clicked header contains Sort, or for the
                    // MultiPay key even without a current column.
                    DataGridColumn dc = aGrid.CurrentCell.Column;

                    if (dc != null)
                    {

                        if (dc.Header.ToString().IndexOf("Sort") > -1 || mKey == eModus.MultiPay.ToString())
                            ShowComboBox();
                    }
                    else if (mKey == eModus.MultiPay.ToString())
                        ShowComboBox();
                    return;
                }


            }

        }
        private void aGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {


            // The category picker is closed at every left press. GridClicked is raised here only
            // after PreviewGridClicked had a subscriber that did not cancel.
            spKat.Visibility = Visibility.Hidden;

            bool Cancel = false;

            if (PreviewGridClicked != null)
            {
                PreviewGridClicked(mRow, mID, ref Cancel);
                if (!Cancel)
                {
                    GridClickEventHandler localClickHandler = GridClicked;
                    if (localClickHandler != null)
                    {
                        localClickHandler(mRow, mID);
                    }
                }
            }



            if (mAllowDrop)
            {

                // A drag may start only when the sort column is the first displayed column and
                // sorted ascending, so row order matches that column.
                if (mCol == null)
                    return;

                if (mCol.DisplayIndex > 0)
                    return;
                if (!mbColSortAsc)
                    return;

                mDDRow = GetCurrentRowIndex(e.GetPosition);
                if (mDDRow < 0)
                    return;

                DragDropEffects effects = DragDropEffects.Move;



                // Without a selection the pressed row is selected first, so a drag always carries
                // a selected row.
                if (mGrid.SelectedItem == null)
                {
                    mRow = mDDRow;
                    mGrid.SelectedItem = mGrid.Items[mRow];
                }
                if (mGrid.SelectedItem != null)
                {
                    mDDID = GetRowData(mDDRow);
                    // DoDragDrop blocks until the drop completes or is cancelled; the RowData of
                    // the dragged row is stored first, so aGrid_Drop can report it.
                    if (DragDrop.DoDragDrop(mGrid, mGrid.Items[mDDRow], effects) != DragDropEffects.None)
                    {
                        mGrid.SelectedItem = mGrid.Items[mRow];
                    }
                }


                // Cleared after the drag so that aGrid_Drop, which sets it true, shows whether a
                // drop happened.
                bDropped = false;
            }


        }

        //Col Order geändert
        private void aGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            // The table columns are reordered first, so ColumnReordered handlers see lColumns in
            // the new order.
            ReorderTableColumns(e, CBCol);

            ColumnReorderedEventHandler localReorder = ColumnReordered;
            if (localReorder != null)
            {
                localReorder(e.Column.DisplayIndex, lColumns);
            }
        }


        /// <summary>
        /// Walks rows from the top until the mouse point lies inside one. It stops early at a row
        /// with no container or at a row the point lies above, returning -1. With rows 20 high and
        /// the point 45 below the first row's top, rows 0 and 1 are passed and row 2 is returned.
        /// </summary>
        private int GetCurrentRowIndex(GetDDPosition pos)
        {
            int curIndex = -1;
            bool? insertedAfter;
            insertedAfter = null;
            for (int i = 0; i < mTable.Rows.Count; ++i)
            {
                DataGridRow itm = GetRowItem(i);
                if (null == itm)
                {
                    break;
                }
                insertedAfter = GetMouseTargetRow(itm, pos);
                if (!insertedAfter.HasValue)
                {
                    break;
                }
                if (insertedAfter == true)
                {
                    curIndex = i;
                    break;
                }

            }
            return curIndex;
        }

        /// <summary>
        /// Returns null until the generator has created the containers, and for indexes whose row
        /// has no container.
        /// </summary>
        private DataGridRow GetRowItem(int index)
        {
            if (mGrid.ItemContainerGenerator.Status
                != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
                return null;

            return mGrid.ItemContainerGenerator.
                ContainerFromIndex(index) as DataGridRow;
        }

        private bool? GetMouseTargetRow(Visual theTarget, GetDDPosition position)
        {
            // The point is taken relative to the row itself. Inside its bounds gives true. Above
            // its bottom edge but outside gives null, which stops the search. Below the row gives
            // false, so the search moves on to the next row.
            Rect rect = VisualTreeHelper.GetDescendantBounds(theTarget);
            Point point = position((IInputElement)theTarget);
            if (rect.Contains(point))
                return true;

            if (rect.BottomRight.Y > point.Y)
                return null;

            return false;

        }

        /// <summary>
        /// Only the Budgetlauf_Umsatz and UmsVorschau keys have an editable category column. When
        /// the current column's header is Kategorie, mKategorie is taken from the cell text, and
        /// non-numeric text gives 0 through int.TryParse.
        /// </summary>
        private bool IsKatColumn()
        {

            if (mKey == eModus.Budgetlauf_Umsatz.ToString())
            {

                DataGridColumn dc = aGrid.CurrentCell.Column;

                if (dc != null)
                {
                    if (dc.Header.ToString() == "Kategorie")
                    {
                        int i;
                        // Budgetlauf_Umsatz reads the row through the Row property, while
                        // UmsVorschau uses mRow.
                        string s = GetText(Row, dc.DisplayIndex);
                        int.TryParse(s, out i);
                        mKategorie = i;
                        return true;
                    }

                }
                return false;
            }
            else if (mKey == eModus.UmsVorschau.ToString())
            {
                DataGridColumn dc = aGrid.CurrentCell.Column;

                if (dc != null)
                {
                    if (dc.Header.ToString() == "Kategorie")
                    {
                        int i;
                        string s = GetText(mRow, dc.DisplayIndex);
                        int.TryParse(s, out i);
                        mKategorie = i;
                        return true;
                    }

                }


        

            }


            return false;
        }
        private bool IsComboBoxColumn()
        {

            // True when the current column's display index equals CBCol; false without a current
            // column.
            DataGridColumn dc = aGrid.CurrentCell.Column;

            if (dc != null)
                return CBCol == dc.DisplayIndex;

            else return false;

        }
        /// <summary>
        /// Prüfung ob Link geklickt wurde
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eSource"></param>
        /// <returns></returns>
        private bool IsHyperlinkColumn(object sender, DependencyObject eSource)
        {
            try
            {

                // A current column that is not a DataGridTextColumn, or a style without setters,
                // throws inside the try and yields false.
                DataGridTextColumn dgtc = (DataGridTextColumn)aGrid.CurrentCell.Column;

                if (dgtc != null)
                {

                    Setter s = (Setter)dgtc.ElementStyle.Setters[0];

                    return s.Property == TextBlock.TextDecorationsProperty;
                }
            }
            catch { }

            return false;
        }
        /// <summary>
        /// Summe einer oder mehreren markierter Zeilen kalkulieren
        /// </summary>
        public void ShowSums()
        {

            // Splits the amounts of the selected rows into incoming and outgoing totals. For
            // amounts 100, -30 and -20, dEin is 100, dAus becomes 50 and dSaldo 50, shown as 3
            // markierte Zeilen.
            int iRowCount = 0;
            double dEin = 0;
            double dAus = 0;
            double dSaldo = 0;
            double dBetrag = 0;

            string sOption;

            foreach (DataRowView pr in mGrid.SelectedItems)
            {
                // The value is read by position SumColumn from the row's ItemArray, so SumColumn
                // must be a DataTable column index.
                dBetrag = MibelixProcs.BetragWert(pr.Row.ItemArray[SumColumn].ToString());

                if (dBetrag < 0)
                    dAus += dBetrag;
                else
                    dEin += dBetrag;

                iRowCount++;


            }

            sOption = iRowCount.ToString() + " markierte Zeilen";

            dAus = Math.Abs(dAus);
            dSaldo = dEin - dAus;

            ShowExpandableSums(sOption, dEin, dAus, dSaldo);



        }
        /// <summary>
        /// Combobox Container Editor einstellen und Inhalt wählen
        /// </summary>
        public void ShowComboBox()
        {

            // cb is not placed for an empty grid, with row details showing or with several rows
            // selected.
            if (aGrid.Items.Count < 1)
                return;
            if (aGrid.RowDetailsVisibilityMode == DataGridRowDetailsVisibilityMode.Visible)
                return;
            if (aGrid.SelectedItems.Count > 1)
                return;

            DataGridCell dg = GetCell(aGrid, mRow, CBCol);


            Point p = this.PointToScreen(new Point(0, 0));
            if (dg != null)
            {
                GetPosition();

                if (mModus == eModus.Kontenverwaltung
                    || mModus == eModus.MultiPay)
                {
                    // In these modes the offset is the cell's screen Y divided by dpi, minus mTop,
                    // minus 26. With dpi 1, the control at 200 (mTop 174) and the cell at 300, the
                    // margin becomes 100, the cell's distance from the control's top.
                    double dY = dg.PointToScreen(new Point(0, 0)).Y;

                    dY = dY / Global.dpi - mTop - 26;


                    cb.Margin = new Thickness(1, dY, 0, 0);
                }
                else
                {
                    // Other modes compute the offset from the row index times MinRowHeight,
                    // relative to the control's own screen position.
                    double dY = (p.Y / Global.dpi) - mTop + (mRow * mGrid.MinRowHeight) + (1);

                    cb.Margin = new Thickness(1, dY, 0, 0);

                }
            }
            else
            {
                // When GetCell finds no cell, the current cell is moved to the cb column of the
                // selected item and that cell is used.
                if (mRow < 0)
                    return;

                aGrid.CurrentCell = new DataGridCellInfo(aGrid.SelectedItem, aGrid.Columns[CBCol]);

                dg = DataGridExtensions.GetCurrentDataGridCell(aGrid);

                if (dg != null)
                {
                    GetPosition();

                    p = dg.PointToScreen(new Point(0, 0));

                    cb.Margin = new Thickness(1, (p.Y / Global.dpi) - mTop - mGrid.MinRowHeight + 1, 0, 0);
                }
                else
                    cb.Margin = new Thickness(1, (p.Y / Global.dpi) - mGrid.MinRowHeight + 1, 0, 0);

            }


            // The entry for mRow in Global.CBItems supplies cb's items. The item whose text equals
            // column 0 is selected, and the text 0 selects the entry named inaktiv.
            foreach (CBColumnItems cbCol in Global.CBItems)
            {
                if (cbCol.Row == mRow)
                {
                    // Turning the flag off keeps cb_SelectionChanged from writing back while
                    // ItemsSource and SelectedItem are set here.
                    mDoCBSelectChanged = false; //ItemSource wird zweimal ausgeführt
                    cb.ItemsSource = cbCol.Items;


                    string s = GetText(mRow, 0).Trim(); //Wert von Kontoart


                    if (s == "0")
                    {
                        foreach (CBItem kp in cbCol.Items)
                        {
                            if (kp.Text == "inaktiv")
                            {
                                cb.SelectedItem = kp;
                                break;
                            }
                        }

                    }
                    else
                    {
                        foreach (CBItem kp in cbCol.Items)
                        {
                            if (kp.Text == s)
                            {
                                cb.SelectedItem = kp;
                                break;
                            }
                        }
                    }

                    break;
                }
            }

            mDoCBSelectChanged = true;
            // cb stays hidden while its top margin is less than one row height, for example when
            // the row has been scrolled above the visible area.
            cb.Visibility = cb.Margin.Top < mGrid.MinRowHeight ? Visibility.Collapsed : Visibility.Visible;
        }

        void ShowKategorie(bool bPopup=false)
        {
            // From the popup path the category cell is found by mRow and mKatCol; otherwise the
            // grid's current cell is used.
            if (bPopup)
            {
                mDGC = GetCell(aGrid, mRow, mKatCol);

            }
            else
                mDGC = DataGridExtensions.GetCurrentDataGridCell(aGrid);


            GetPosition();


            Point p = mDGC.PointToScreen(new Point(0, 0));

            //hinter Rand verschwindet KatGrid
            if (mBottom - p.Y > aGrid.ActualHeight / 2)
            {

                spKat.Margin = new Thickness(p.X - mLeft, p.Y - mTop, 0, 20);
                popUp.Placement = PlacementMode.Bottom;
            }
            else
            {
                spKat.Margin = new Thickness(p.X - mLeft, 30, 0, mBottom - p.Y);
                popUp.Placement = PlacementMode.Top;
            }

            spKat.Visibility = Visibility.Visible;

            // A known category is preselected in grdKat. For an unknown ID nothing is selected and
            // mbHideKat is set.
            KategorieDaten d = Global.gKat.ItemById(mKategorie);

            if (d != null)
            {

                grdKat.SelectKategorie(d.ID);
            }
            else
                mbHideKat = true; //Grid verstecken da nur ein Eintrag


        }
        /// <summary>
        /// Sets the edit state and makes the grid editable before showing the picker, so the chosen
        /// category can be written into the cell.
        /// </summary>
        private void KatZuweisen(bool bPopup = false)
        {

            mbEdit = true;
            mbHideKat = false;
            aGrid.IsReadOnly = false;


            ShowKategorie(bPopup);

        }
        /// <summary>
        /// Searches the tree depth-first. The node with the ID is selected and becomes mKategorie,
        /// and iteration over a node's children stops once a child subtree reports a match.
        /// </summary>
        private bool IsKatSelected(clsTreeView cls, int IDSelect)
        {
            if (cls.dKat.ID == IDSelect)
            {
                cls.IsSelected = true;
                mKategorie = IDSelect;
                return true;
            }

            foreach (clsTreeView c in cls.Children)
            {
                if (IsKatSelected(c, IDSelect))
                    break;

            }

            return false;


        }

        /// <summary>
        /// Position des Grids feststellen
        /// zur Zuordnung von Popupgröße
        /// </summary>
        void GetPosition()
        {

            // Converts the control's screen position by Global.dpi. mTop is the top minus 26, and
            // mBottom adds the 26 back with ActualHeight. A top at 200 with height 300 and dpi 1
            // gives mTop 174 and mBottom 500.
            Point p = this.PointToScreen(new Point(0, 0));


            mTop = (p.Y / Global.dpi) - 26;
            mLeft = p.X / Global.dpi;
            mBottom = this.ActualHeight + mTop + 26;

        }
        /// <summary>
        /// Kategorie aus dem Popup übernehmen
        /// </summary>
        /// <param name="Row"></param>
        /// <param name="ID"></param>
        private void grdKat_GridClicked(int Row, int ID)
        {
            // KategorieChanged is raised before the ID is written into the category cell, so
            // handlers still see the old cell value.
            mKategorie = ID;
            KategorieChangedEventHandler Evt = KategorieChanged;

            if (Evt != null)
            {
                Evt(mRow, ID);
            }
            SetText(mRow, mKatCol, ID.ToString());
            spKat.Visibility = Visibility.Hidden;
            mbHideKat = true;
        }
        /// <summary>
        /// Eintrag in Kategorien wählen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lstPopup_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ShowNewKat();

        }
        /// <summary>
        /// Popup zur Neueingabe einblenden
        /// </summary>
        private void ShowNewKat()
        {
            // Takes the list's selected entry, then hides both the entry list and the picker.
            bool b = false;
            SelectEntry(ref b);
            lstPopup.Visibility = Visibility.Hidden;
            spKat.Visibility = Visibility.Hidden;


        }
        /// <summary>
        /// Eintrag für Kategorie erstellen
        /// </summary>
        /// <param name="FocusHandled"></param>
        private void SelectEntry(ref bool FocusHandled)
        {

            // Applies the selected list entry: the category ID is reported with the Row property,
            // the popup closes, the edit flag is cleared and the grid is made editable.
            Entry item = (Entry)lstPopup.SelectedItem;

            if (item != null)
            {

                mKategorie = item.KatId;

                KategorieChangedEventHandler Evt = KategorieChanged;

                if (Evt != null)
                {
                    Evt(Row, mKategorie);
                }

                popUp.IsOpen = false;

                mbEdit = false;


                mGrid.IsReadOnly = false;


            }
        }
        private void MibelixGridBase_Unloaded(object sender, RoutedEventArgs e)
        {

            // The layout is saved only when both row and column headers are visible.
            if (aGrid.HeadersVisibility == DataGridHeadersVisibility.All)
                SaveColumns();
        }

        private void MibelixGridBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Marks the control as loaded, which enables resizing and scroll handling. Columns are
            // refit here except in Details and DepotChart.
            mbLoaded = true;

            if (mModus != eModus.Details && mModus != eModus.DepotChart)
                ResizeColumns(false, false);
        }

        private void cb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only user selections reach this point, because ShowComboBox clears
            // mDoCBSelectChanged while filling cb. The item's text goes into the cb column of mRow
            // and its ID is reported.
            if (mDoCBSelectChanged)
            {
                CBItem cItem = cb.SelectedItem as CBItem;
                SetText(mRow, CBCol, cItem.Text);

                ComboBoxSelectionChangedEventHandler localColChanged = CBSelectionChanged;

                if (localColChanged != null)
                {

                    localColChanged(mRow, CBCol, cItem.ID);
                }




            }

        }



        private void aGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            // Keeps the DataTable column order in step with the display order after a column
            // moves.
            ReorderDataTable(e);
        }

        private void MibelixGridBase_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A column resize ends with the mouse button release, and only then is the layout
            // saved, once per resize.
            if (_IsResizingColumn)
            {


                Save();


                _IsResizingColumn = false;
                _ResizedColumnHeader = "";
                _ResizedColumnIndex = -1;
            }
        }

        private void MibelixGridBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete is swallowed in Kontenverwaltung. Elsewhere, when no cell is being edited, it
            // runs OnHotKeyDelete instead of reaching the grid.
            if (e.Key == Key.Delete)
            {

                if (mKey == eModus.Kontenverwaltung.ToString())
                {
                    e.Handled = true;
                    return;

                }

                if (!mbEdit)
                {
                    OnHotKeyDelete();
                    e.Handled = true;

                }


            }
            else if (mbEdit)
            {

                // Escape during an edit clears the edit flag, so a following focus loss raises no
                // GridAfterEdit.
                if (e.Key == Key.Escape)
                {
                    mbEdit = false;
                    e.Handled = true;


                }
            }

            // The result of DoPreviewKeyDown overwrites e.Handled, so the earlier true values hold
            // only when it also returns true.
            e.Handled = DoPreviewKeyDown(sender, e);

        }

        private void ShowPopup()
        {

            // Needs a selected row. It shows a menu with a single entry whose key strgc copies the
            // current cell.
            if (aGrid.SelectedItems.Count < 1)
                return;

            MibelixContextMenu acm = new MibelixContextMenu(new MibelixContextMenu.PopupClickEvent(Popup_Clicked));



            acm.AddMenu("Inhalt des aktuellen Felds kopieren", "strgc", "Strg+C");

            aGrid.ContextMenu = acm.GetContextMenu;

            aGrid.ContextMenu.IsOpen = true;

        }

        private void Popup_Clicked(string key)
        {
            // An empty key is ignored, and strgc copies the current field through STRGC.
            if (key == "")
                return;

            switch (key)
            {

                case "strgc":
                    STRGC("");
                    break;

            }

        }
        private void AdjustColumWidths()
        {

            // Only these modes refit their columns here; all others keep the widths from their
            // layout.
            switch (mModus)
            {
                case eModus.Auf_Offen_Alle:
                case eModus.Auf_Offen_Einzel_Ueb:
                case eModus.Auf_Offen_Termin_Ändern:
                case eModus.Start_UmsVorschau:
                case eModus.UmsVorschau:



                    ResizeColumns(false, false);
                    break;

            }
        }
        #endregion HandleUIProperties


    }
}
