/*
 * Shows rows of the Umsätze table in a WPF DataGrid, keeping the displayed list _umsaetze and a
 * complete list _umsaetzeKomplett that Filter can search in memory. Refresh and the database
 * branch of Filter fill the list from a RecordSet. Both then hook ItemContainerChange, which runs
 * once the row containers exist: it scrolls to the selection, watches column widths and resizes
 * the columns. RefreshRow rereads one row and puts it back at the same position in both lists.
 * Druck builds the print list _druckumsaetze or prints _umsaetze directly. Totals and colours are
 * shared through Global fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

using Mibelix.Syleno.Db;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Print;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Controls;

namespace Mibelix.Syleno.Grids
{
    ///	<summary>
    ///	Interaktionslogik für MibelixUmsGrid_Detail.xaml
    ///	</summary>
    public partial class MibelixUmsGrid_Detail : MibelixGridBase
    {
        #region Variables
        private MibelixUmsatz umsKat = new MibelixUmsatz();
        private RowDefinitionCollection rdc;
        /// <summary>
        /// Edit state used by FinishEditing: the cell being edited, its column and the row object.
        /// </summary>
        private DataGridCellInfo editCellInfo;
        private DataGridColumn editColumn;
        private MibelixUmsatz editUms;
        /// <summary>
        /// Set in Init from the XAML resource "umsaetze", so the grid's binding and this code work
        /// on the same instance until the UmsList setter replaces the reference.
        /// </summary>
        private Umsaetze _umsaetze;
        /// <summary>
        /// Read through DruckUms; it stays null until one of the print paths assigns it.
        /// </summary>
        private Umsaetze _druckumsaetze;

        private int mGesUms = 0;
        private bool mbBasis = false;
        private bool mbUmsReadManual = false;
        /// <summary>
        /// True only when the user's multi-line flag is set and details are shown either in the
        /// grid or in extended form; Init and Refresh compute it the same way.
        /// </summary>
        private bool mbMehrzeilig = false;
        private bool mbArchiv = false;
        private bool mbOfflineKonto = false;
        private bool mbPayPalKonto = false;
        private bool mbPayPalKonto_old = false;
        private bool mPayPalShort = false;
        private bool mbShoNoUms = false;
        private MibelixBereich mBereich = null;
        private int mKontoID = 0;
        private int _KatID = 0;
        private bool mbSuche = false;
        private MibelixUmsSuche mSuche = new MibelixUmsSuche();
        private int LastSuchKonto = 0;
        private bool LastSuchGruppe = false;
        private bool mKostenstelleFilled = false;
        private int mKostenstelle = 0;
        private bool mHasKostenstelle = false;
        private string mSuchHeader = "";
        private bool mCancelLoad = false;
        private bool mbLoaded = false;
        private bool mDetailsclicked = false;
        private RecordSet mRSZusatz = new RecordSet();
        private string mSQLUms = "";
        private string sKategorie = "";
        private int OldKategorie = 0;
        private string OldKatName = "";
        private string OldKatFullName = "";
        /// <summary>
        /// Combined with the UmsDruckAbsteigend option in UmsList and Druck: when the option is
        /// set, the value is inverted before use.
        /// </summary>
        private bool UmsAbsteigend = false;
        private bool mbCancelEdit = false;
        private string UmsRootPath = "";
        private Visibility visKontoColumnVisibility = Visibility.Collapsed;
        private bool bAcceptKat = true;
        private bool bFoundKat = true;
        private bool mKeyUp = false;
        private bool mKeyDown = false;
        private int UmsCount = 0;
        private bool mbUmsVWZKurz = false;
        private bool mbUmsNameKurz = false;
        private bool bRenewColumnVisibility = false;
        private bool bRenewColumnWidths = false;
        private double DetailsWidth = 0;
        private bool bUmsShowDetails = false;
        private bool bUmsShowDetailsPopup = false;
        private bool bUmsShowDetailsExtended = false;
        private int UmsZeilen = 0;
        private bool mbAutoRegel = false;
        /// <summary>
        /// Positional option flags filled by ZeigeOptions; the index of each entry identifies the
        /// flag.
        /// </summary>
        private List<int> lMark = new List<int>();
        private bool bDoFilter = false;
        private bool mbCanExpand = false;
        private string msSchnellSucheAlle = "";
        private string msSchnellSuche = "";
        private List<string> lNotizen = new List<string>();
        private int iExport = 0;
        List<Boolean> bOptions = new List<bool>();
        private List<int> lDesignIndex = new List<int>();
        /// <summary>
        /// Searched by Filter when the new search keeps the period, account and group; RefreshRow
        /// swaps refreshed rows into it so that it matches _umsaetze.
        /// </summary>
        private List<MibelixUmsatz> _umsaetzeKomplett = new List<MibelixUmsatz>();
        #endregion

        #region Event definitions

        public event GridDoubleClickEventHandler GridDblClicked;
        public event GridClickEventHandler GridClicked;
        public event GridPopupClickEventHandler PopupClicked;
        public event RefreshUnreadEventHandler RefreshUnread;
        /// <summary>
        /// Raised by Filter after it has selected the first hit, so that the owner can update its
        /// totals.
        /// </summary>
        public event RefreshSumsEventHandler RefreshSums;
        public event RefreshKategorienEventHandler RefreshKats;
        /// <summary>
        /// Nach einer Änderung der Umsätze in der Datenbank (Kategorie, Notiz, Kostenstelle,
        /// Markierung, Auswertung, Gegen- und Splitbuchungen, Löschen).
        /// </summary>
        public event Action DatenGeaendert;
        #endregion

        #region Mouse Events & Context Menu
        // Achtung: MouseRightButtonDown und MouseLeftButttonDown liefern falsche Koordinaten im SelectionChanged-Handler!

        private void DetailsMouseKlick(Object sender, MouseEventArgs args)
        {
            // Records that the last mouse press started inside the details control.
            mDetailsclicked = true;
        }

        private void DetailsMouseDoubleKlick(Object sender, MouseEventArgs args)
        {
            // The flag is cleared and the event is passed on to the grid's double-click handler.
            // The cast holds because the class handler is registered as a MouseButtonEventHandler.
            mDetailsclicked = false;
            aGrid_MouseDoubleClick(aGrid, (MouseButtonEventArgs)args);
        }

        public void ShowContextMenu()
        {
            // The true argument is passed straight to ShowPopup.
            ShowPopup(true);
        }
        #endregion

        #region Public Methods & Properties
        static MibelixUmsGrid_Detail()
        {
            // Registered once for the class; each click goes to the grid that holds the details
            // control. The final true also delivers events already marked as handled, so clicks
            // inside the details control still reach the grid.
            EventManager.RegisterClassHandler(typeof(MibelixUmsDetails), Control.PreviewMouseDownEvent, new MouseButtonEventHandler((s, e) => DetailsGrid(s)?.DetailsMouseKlick(s, e)), true);
            EventManager.RegisterClassHandler(typeof(MibelixUmsDetails), Control.PreviewMouseDoubleClickEvent, new MouseButtonEventHandler((s, e) => DetailsGrid(s)?.DetailsMouseDoubleKlick(s, e)), true);
        }

        private static MibelixUmsGrid_Detail DetailsGrid(object details)
        {
            // Walks up the visual tree from the details control to the nearest enclosing grid. It
            // returns null when the sender is not a DependencyObject or has no such ancestor, and
            // the ?. in the class handlers then skips the call.
            DependencyObject dep = details as DependencyObject;
            while (dep != null && !(dep is MibelixUmsGrid_Detail)) dep = VisualTreeHelper.GetParent(dep);
            return dep as MibelixUmsGrid_Detail;
        }

        public MibelixUmsGrid_Detail()
        {
            Init();
        }

        public Umsaetze UmsList
        {
            get
            {
                // A row height of zero yields a new empty list instead of the rows.
                if (aGrid.RowHeight == 0) return new Umsaetze();
                // bAsc is UmsAbsteigend flipped when the descending-print option is on. For
                // example, UmsAbsteigend false with the option on gives true, and the rows come
                // back reversed.
                bool bAsc = Option.MibelixOption.Flag.UmsDruckAbsteigend == true ? !UmsAbsteigend : UmsAbsteigend;
                if (bAsc)
                {
                    Umsaetze tmpUmsList = new Umsaetze();
                    tmpUmsList.Clear();
                    // Copies back to front into a new list; the list is new, but the row objects
                    // are the same ones.
                    for (int i = _umsaetze.Count - 1; i > -1; i--)
                    {
                        tmpUmsList.Add(_umsaetze[i]);
                    }
                    return tmpUmsList;
                }
                else
                    return _umsaetze;
            }
            set
            {
                _umsaetze = value;
            }
        }
        public Umsaetze DruckUms
        {
            get { return _druckumsaetze; }
        }

        public bool AutoRegel
        {
            get { return mbAutoRegel; }
        }

        public MibelixKategorien Kategorien
        {
            set
            {
                // Write-only: stores the categories globally and reinitialises the category picker
                // grdKat in selection mode.
                Global.gKat = value;
                grdKat.Init(Global.gKat, eKategorieModus.Auswahl, false, false);
            }
        }

        public bool ReloadColumns
        {
            set
            {
                // Only true acts: the grid key, grid table and column table are reset. Setting
                // false does nothing.
                if (value)
                {
                    mKey = "";
                    mGridTable = null;
                    mTable = new DataTable(); // clear columns
                }
            }
        }

        public void RefreshGrid()
        {
            MibelixUmsatz ums = aGrid.SelectedItem as MibelixUmsatz;
            if (ums != null)
            {
                // In popup mode the popup is hidden first, and then the details for the selected
                // row are shown again. Without a selection nothing happens.
                if (bUmsShowDetailsPopup && Exop_Ums_Details != null) Exop_Ums_Details.SetVisibility = Visibility.Hidden;
                ShowExpandableDetails(ums);
            }

        }

        public void Refresh()
        {
            // Options are reread here so that changes made since Init take effect on this reload.
            mbUmsReadManual = Serialiser.CurUser.Option.Flag.UmsReadManual;
            mbMehrzeilig = Serialiser.CurUser.Option.Flag.UmsMehrzeilig && (Option.MibelixOption.Flag.UmsShowDetailsInGrid || Option.MibelixOption.Flag.UmsShowDetailsExtended);
            // sonst wird in aGrid_MouseDoubleClick beim OnPreviewMouseDoubleClick nichts gemacht, Details sind ja ausgeschalten
            mbUmsVWZKurz = Serialiser.CurUser.Option.Flag.UmsVwzKurz;
            mbUmsNameKurz = Serialiser.CurUser.Option.Flag.UmsNameKurz;
            // The RecordSet is disposed when the block ends, after the fill.
            using (RecordSet rs = new RecordSet(mSQLUms, mDB))
            {
                // Hooked before the fill so that it runs when the containers for the new rows are
                // generated; ItemContainerChange removes itself afterwards.
                aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
                if (mbBasis)
                    FillBasisUms(mKey, rs);
                else
                    Fill(mKey, rs);
                aGrid.Focus();
                // Clears any wait cursor left over from the load.
                Mouse.OverrideCursor = null;
            }
        }

        public void RefreshRow()
        {
            try
            {
                // Reads the first selected ID. With no selection, SelectedRows[0] throws and the
                // empty catch ends the method without a message.
                RecordSet rs = new RecordSet("Select * from Umsätze where ID = " + SelectedRows[0].ToString(), mDB);
                try
                {
                    // da der Wert von mAnzDetailRows auch in SelectionChanged gesetzt wird ...
                    mAnzDetailRows = 0;
                    bool hasRight = false;
                    rs.MoveFirst();
                    // Selection-change handling is switched off while the row object is replaced,
                    // and switched back on before the new object is selected.
                    mDoUmsSelChanged = false;
                    int i = -1;
                    MibelixUmsatz ums = null;
                    if (!rs.EOF)
                    {
                        // The previous UmsZusatz recordset is closed before one for the row's
                        // account is opened, ordered by ID.
                        if (mRSZusatz != null) mRSZusatz.Close();
                        mRSZusatz = new RecordSet("select * from UmsZusatz where KontoID = " + rs.GetLong("KontoID").ToString() + " order by ID", mDB);

                        for (int j = 0; j < _umsaetze.Count; j++)
                        {
                            if (SelectedRows.Count < 1) { break; }
                            if (_umsaetze[j].ID == SelectedRows[0])
                            {
                                // The split-booking right is checked for the row's own account and
                                // passed to GetUms.
                                hasRight = Option.MibelixOption.Rechte.HasRight(Option.MibelixOption.mibelixRights.SplitBuchung, rs.GetLong("KontoID"));
                                ums = GetUms(rs, hasRight, false, false);
                                i = j;
                                ums.IsSelected = true;
                                // Expansion state and row number are copied from the old object,
                                // so the new one keeps its place and look.
                                ums.IsExpanded = _umsaetze[j].IsExpanded;
                                ums.VisIsExpanded = ums.IsExpanded ? Visibility.Visible : Visibility.Collapsed;
                                int tmpRow = _umsaetze[i].RowNumber;
                                ums.RowNumber = tmpRow;
                                // Remove followed by insert at index i puts the new object at the
                                // old position.
                                _umsaetze.RemoveAt(i);
                                _umsaetze.Insert(i, ums);
                                break;
                            }
                        }
                        // The complete list is updated only when the row was found in _umsaetze.
                        // It receives the same instance, so both lists share the refreshed object.
                        if (i > -1)
                        {
                            for (int j = 0; j < _umsaetzeKomplett.Count; j++)
                            {
                                if (SelectedRows.Count < 1) { break; }
                                if (_umsaetzeKomplett[j].ID == ums.ID)
                                {
                                    _umsaetzeKomplett.RemoveAt(j);
                                    _umsaetzeKomplett.Insert(j, _umsaetze[i]);
                                    break;
                                }
                            }
                        }
                    }
                    mDoUmsSelChanged = true;
                    // If the ID was not found, ums is still null and the selection is cleared.
                    aGrid.SelectedItem = ums;
                }
                finally { if (rs != null) rs.Dispose(); }
            }
            catch
            {
                ;
            }
        }
        /// <summary>
        /// Copies the display fields from ums into the existing object at index and sets RowNumber
        /// to index. The instance stays the same, so its selection and expansion flags are kept; ID
        /// is not copied.
        /// </summary>
        private void UpdateAfterDetails(int index, MibelixUmsatz ums)
        {
            _umsaetze[index].RowNumber = index;
            _umsaetze[index].Verwendungszweck = ums.Verwendungszweck;
            _umsaetze[index].Betrag = ums.Betrag;
            _umsaetze[index].BetragAsString = ums.BetragAsString;
            _umsaetze[index].Soll = ums.Soll;
            _umsaetze[index].Haben = ums.Haben;
            _umsaetze[index].Kontonummer = ums.Kontonummer;
            _umsaetze[index].BLZ_Konto = ums.BLZ_Konto;
            _umsaetze[index].Name = ums.Name;
            _umsaetze[index].FullName = ums.FullName;
            _umsaetze[index].Kategorie = ums.Kategorie;
            _umsaetze[index].KatFullName = ums.KatFullName;
            _umsaetze[index].KatName = ums.KatName;
            _umsaetze[index].Notiz = ums.Notiz;
            _umsaetze[index].Buchungsdatum = ums.Buchungsdatum;
            _umsaetze[index].BuchungsID = ums.BuchungsID;
            _umsaetze[index].Datei = ums.Datei;
            _umsaetze[index].Steuer = ums.Steuer;
        }
        public void RefreshKategorien()
        {
            // mGrid is the same object as aGrid (set in Init), so the zero-height check matches
            // the one in UmsList.
            if (mGrid.RowHeight == 0) return;

            using (RecordSet rs = new RecordSet(mSQLUms, mDB))
            {
                foreach (MibelixUmsatz ums in _umsaetze)
                {
                    // Each row rewinds the recordset and searches it by ID, so the work grows with
                    // the number of rows times the recordset size.
                    rs.MoveFirst();
                    rs.Find("ID", ums.ID.ToString());
                    if (!rs.EOF)
                    {
                        ums.Kategorie = rs.GetLong("Kategorie");
                        // Split rows keep their name. For other rows the name is replaced only
                        // when the category exists in Global.gKat; otherwise the old name stays.
                        if (!ums.IsSplit)
                        {
                            if (Global.gKat.ItemById(ums.Kategorie) != null)
                                ums.KatName = Global.gKat.NameByID(ums.Kategorie);
                        }
                    }
                }
            }
        }
        #endregion

        #region Private Methods
        public void FinishEditing()
        {
            // Acts only while an edit is open; any exception inside is ignored.
            if (mbEdit)
            {
                try
                {
                    editColumn.IsReadOnly = true;
                    var dgr = mGrid.ItemContainerGenerator.ContainerFromIndex(mEditRow) as DataGridRow;
                    FrameworkElement editingElement = editCellInfo.Column.GetCellContent(editCellInfo.Item);
                    DataGridCellEditEndingEventArgs editArgs = new DataGridCellEditEndingEventArgs(aGrid.Columns[mEditCol], dgr, editingElement, DataGridEditAction.Commit);
                    editColumn.IsReadOnly = false;
                }
                catch
                {
                    ;
                }
            }
        }

        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // The exception text, prefixed with FEHLER, is shown. Handled = true keeps the
            // dispatcher from ending the application.
            String msg = FEHLER + e.Exception.ToString();
            MessageBox.Show(msg, "MibelixUmsGrid_Detail", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        }

        public void Druck(DruckOptionen opt, string[] Header, string[] BlockHeader, string[] Footer, string[] sSumme)
        {
            // A row height under 5 ends the method without printing.
            if (aGrid.RowHeight < 5) return;
            bool bAsc = Option.MibelixOption.Flag.UmsDruckAbsteigend == true ? !UmsAbsteigend : UmsAbsteigend;

            // Range printing runs a fresh query for the account and period. Statement layout
            // (Auszug) always passes false for the direction, and other layouts follow the
            // descending-print option.
            if (opt.Bereich == DruckBereich.Bereich)
            {
                string sQuery = "";
                if (opt.Darstellung == DruckDarstellung.Auszug)
                    sQuery = GetRS(mKontoID, opt.Zeitraum, false, true);
                else
                    sQuery = GetRS(mKontoID, opt.Zeitraum, Option.MibelixOption.Flag.UmsDruckAbsteigend, true);
                using (RecordSet rs = new RecordSet(sQuery, mDB))
                {
                    if (mbBasis)
                        FillBasisUmsForDruck(mKey, rs);
                    else
                        FillForDruck(mKey, rs);
                    // An empty result ends the method. Only single-line output is printed here.
                    if (_druckumsaetze.Count == 0) return;
                    if (opt.Einzeilig)
                        MibelixDruck.DruckUms(mGrid, _druckumsaetze, null, opt, SelectedRowNumbers, lColumns, BlockHeader, Header, Footer, sSumme, false);
                }
            }
            else
            {
                // Multi-line printing of marked rows takes GetSortedUms and flags every returned
                // row as selected before copying it into the print list.
                if (!opt.Einzeilig && opt.Bereich == DruckBereich.Markierung)
                {
                    _druckumsaetze = new Umsaetze();
                    int anzahl = this._umsaetze.Count;
                    List<MibelixUmsatz> tmpums = GetSortedUms();
                    foreach (MibelixUmsatz u in tmpums)
                    {
                        u.IsSelected = true;
                        _druckumsaetze.Add(u);
                    }
                    if (opt.Darstellung == DruckDarstellung.Auszug)
                    {
                        // LINQ orderby is stable, so rows with the same BuchungsID keep their list
                        // order.
                        var query = from si in _druckumsaetze orderby si.BuchungsID select si;
                        List<MibelixUmsatz> sortiert = query.ToList();
                        _druckumsaetze = new Umsaetze();
                        foreach (MibelixUmsatz u in sortiert)
                        {
                            _druckumsaetze.Add(u);
                        }
                    }
                    else
                    {
                        var query = from si in _druckumsaetze orderby si.BuchungsID select si;
                        List<MibelixUmsatz> sortiert = query.ToList();
                    }
                }
                else
                {
                    // Statement layout outside range printing only builds _druckumsaetze sorted by
                    // BuchungsID; no print call happens here, and the list is readable through
                    // DruckUms.
                    if (opt.Darstellung == DruckDarstellung.Auszug)
                    {
                        var query = from si in this._umsaetze orderby si.BuchungsID select si;
                        List<MibelixUmsatz> sortiert = query.ToList();
                        _druckumsaetze = new Umsaetze();
                        foreach (MibelixUmsatz u in sortiert)
                        {
                            _druckumsaetze.Add(u);
                        }
                    }
                    else
                    {
                        // The print routine sees the marking through IsSelected. All flags are
                        // first cleared and then set for the grid's selected items; with 10 rows
                        // and 3 selected, 3 flags end up true.
                        if (opt.Bereich == DruckBereich.Markierung)
                        {
                            MibelixUmsatz ums = new MibelixUmsatz();
                            for (int i = 0; i < _umsaetze.Count; i++)
                            {
                                ums = mGrid.Items[i] as MibelixUmsatz;
                                ums.IsSelected = false;
                            }
                            foreach (MibelixUmsatz selUms in aGrid.SelectedItems)
                            {
                                selUms.IsSelected = true;
                            }
                        }
                        // The live list is printed together with mTable, in the direction given by
                        // bAsc.
                        MibelixDruck.DruckUms(mGrid, _umsaetze, mTable, opt, SelectedRowNumbers, lColumns, BlockHeader, Header, Footer, sSumme, bAsc);
                    }
                }
            }

        }
        public bool Archiv
        {
            get { return mbArchiv; }
            set { mbArchiv = value; }
        }
        public clsFarben Farben
        {
            get { return Global.gFarben; }
            set { Global.gFarben = value; }
        }
        public double Einnahmen
        {
            get { return Global.gEinnahmen; }
        }
        public double Ausgaben
        {
            // Returned as a positive value; a stored -120.5 reads as 120.5.
            get { return Math.Abs(Global.gAusgaben); }
        }
        public double EndSaldo
        {
            get { return Global.gEndSaldo; }
        }
        public int Rows
        {
            get { return _umsaetze.Count; }
        }
        public String Suche
        {
            get { return mSuche.Text; }
            set
            {
                mbSuche = true;
                mSuche = new MibelixUmsSuche();
                // The text is stored uppercase; a null value throws at ToString. The period and
                // account come from mBereich, which must be set, and the amount is reset to 0.
                mSuche.Text = value.ToString().ToUpper();
                mSuche.Bereich = mBereich.Bereich;
                mSuche.BereichNummer = mBereich.BereichNumber;
                mSuche.Konto = mKontoID;
                mSuche.Betrag = 0;
                mSuche.Von = mBereich.DatumVonAsDate;
                mSuche.Bis = mBereich.DatumBisAsDate;
                ResetImage();
                // A list holding only one empty row is left unfiltered.
                if (_umsaetze.Count == 1)
                {
                    MibelixUmsatz ums = _umsaetze[0] as MibelixUmsatz;
                    if (ums.IsEmpty) return;
                }
                FilterUms();
                // Columns are resized only when resizing is enabled and the visible columns fit
                // without a horizontal scrollbar.
                if (bDoResize && !bUmsHScrollbar) ResizeColumns(mbMehrzeilig, true);
            }
        }
        public string SuchHeader
        {
            get { return mSuchHeader; }
        }

        public Int32 BereichNummer
        {
            get { return mSuche.BereichNummer; }
        }

        public String BereichAsString
        {
            // Both dates are formatted as day.month.year with a four-digit year and joined by " -
            // ".
            get { return mSuche.Von.ToString("dd.MM.yyyy") + " - " + mSuche.Bis.ToString("dd.MM.yyyy"); }
        }

        public bool Filter(ref String Text)
        {
            spKat.Visibility = Visibility.Hidden;
            if (!String.IsNullOrEmpty(Text))
                mSuche.Text = Text;
            // The current search object is passed to the dialog; the dialog's result replaces it
            // only on OK.
            frmUmsFilter frm = new frmUmsFilter(mKontoliste, mSuche);
            frm.Db = mDB;
            frm.ShowDialog();
            if ((bool)frm.DialogResult)
            {
                bDoFilter = Option.MibelixOption.Flag.UmsDoFilter;
                ResetImage();
                // Text receives mSuche.Text before mSuche is replaced by frm.UmsSuche.
                Text = mSuche.Text;
                mSuche = frm.UmsSuche;
                mSuchHeader = frm.SuchHeader;
                CheckKontoColumnVisibility(true);
                // The in-memory path is taken when period and account match the current view, the
                // previous search used this account or none yet (0), and the group flag is
                // unchanged. The first search after loading therefore counts as a match.
                if (mSuche.Von == mBereich.DatumVonAsDate && mSuche.Bis == mBereich.DatumBisAsDate &&
                    mSuche.Konto == mKontoID && (LastSuchKonto == mKontoID || LastSuchKonto == 0) &&
                    mSuche.Gruppe == LastSuchGruppe)
                {
                    bool hasRight = Option.MibelixOption.Rechte.HasRight(Option.MibelixOption.mibelixRights.SplitBuchung, mKontoID);
                    _umsaetze.Clear();
                    mbSuche = true;
                    // The global totals are zeroed because FilterInUms adds up the hits again.
                    Global.gEinnahmen = 0;
                    Global.gAusgaben = 0;
                    Global.gEndSaldo = 0;
                    Mouse.OverrideCursor = Cursors.Wait;
                    int newRowNumber = 0;
                    for (int i = 0; i < _umsaetzeKomplett.Count; i++)
                    {
                        MibelixUmsatz u = _umsaetzeKomplett[i];
                        // The second argument decides whether the hits are summed, as in the
                        // database path; it is not the split right.
                        FilterInUms(u, true, ref newRowNumber);
                    }
                    Mouse.OverrideCursor = null;

                    // No hits shows a message and returns false; the wait cursor has already been
                    // cleared.
                    if (_umsaetze.Count == 0)
                    {
                        MessageBox.Show("Die Suche ergab kein Ergebnis.", "Suche", MessageBoxButton.OK, MessageBoxImage.Information);
                        return false;
                    }
                    aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
                }
                else
                {
                    // Any other search goes to the database through GetRSSuche, and _umsaetze is
                    // then checked for hits.
                    RecordSet rs = GetRSSuche(true);
                    if (_umsaetze.Count == 0)
                    {
                        MessageBox.Show("Die Suche ergab kein Ergebnis.", "Filter", MessageBoxButton.OK, MessageBoxImage.Information);
                        return false;
                    }

                    mbSuche = true;
                    // Row height is set again, and the area number is taken from the search
                    // without raising events.
                    mGrid.RowHeight = SetRowHeight();
                    mGrid.MinRowHeight = mGrid.RowHeight;
                    mBereich.BereichNumberNoEvents = mSuche.BereichNummer;
                    Mouse.OverrideCursor = Cursors.Wait;
                    aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
                    if (bDoResize && !bUmsHScrollbar) ResizeColumns(mbMehrzeilig, true);
                }
                if (_umsaetze.Count == 0)
                {
                    Mouse.OverrideCursor = null;
                    MessageBox.Show("Die Suche ergab kein Ergebnis.", "Suche", MessageBoxButton.OK, MessageBoxImage.Information);
                    return false;
                }
                else
                {
                    // The first hit is selected. The account and group are remembered for the
                    // comparison above, and totals are refreshed through RefreshSums.
                    aGrid.SelectedItem = _umsaetze[0];
                    _umsaetze[0].IsSelected = true;
                    mRow = 0;
                    LastSuchKonto = mSuche.Konto;
                    LastSuchGruppe = mSuche.Gruppe;
                    RefreshSums?.Invoke();
                    Mouse.OverrideCursor = null;
                    return true;
                }
            }
            else return false;
        }
        public void ToggleRead()
        {
            var ums = mGrid.SelectedItem as MibelixUmsatz;
            // IsRead 2 returns without change. Any other positive value passes true and 0 passes
            // false; with no selected row, the property access throws.
            if (ums.IsRead == 2) return;
            bool unread = ums.IsRead > 0;
            MarkAsRead(unread, false);
        }
        public void SetRead(bool isRead)
        {
            MarkAsRead(isRead, false);
        }
        public void UpdateUmsatz(bool RefillGrid)
        {
            // Only true acts: the grid is refilled with the current account, area, database, basis
            // flag and categories. The object selected before the fill is then passed to
            // SelectUmsatz.
            if (RefillGrid)
            {
                MibelixUmsatz ums = mGrid.SelectedItem as MibelixUmsatz;
                Fill(mKontoID, mBereich, mDB, mbBasis, Global.gKat);
                SelectUmsatz(ums);
            }
        }
        public void AddExpandableOptionUms()
        {
            // The available height is the grid height minus 30. The button is 30 by 30 at the top
            // right, OK clicks go to OnUmsOKClick, and the control is not added to the visual tree
            // here.
            Exop_Ums = new ExpandableOptions_Ums(lColumns, Global.grdCustom, aGrid.ActualHeight - 30);
            Exop_Ums.GridKey = mKey;
            Exop_Ums.Margin = new Thickness(0, 0, 0, 0);

            Exop_Ums.Height = 30;
            Exop_Ums.Width = 30;
            Exop_Ums.Cursor = Cursors.Hand;
            Exop_Ums.HorizontalAlignment = HorizontalAlignment.Right;
            Exop_Ums.VerticalAlignment = VerticalAlignment.Top;
            Exop_Ums.BtnOkClicked += new EventHandler(OnUmsOKClick);
        }
        private void AddExpandableDetails()
        {
            // Built like the options expander: 30 by 30 at the top right, with move clicks going
            // to OnMoveDetailsClick.
            Exop_Ums_Details = new ExpandableDetails_Ums();
            Exop_Ums_Details.Margin = new Thickness(0, 0, 0, 0);
            Exop_Ums_Details.Height = 30;
            Exop_Ums_Details.Width = 30;
            Exop_Ums_Details.Cursor = Cursors.Hand;
            Exop_Ums_Details.HorizontalAlignment = HorizontalAlignment.Right;
            Exop_Ums_Details.VerticalAlignment = VerticalAlignment.Top;
            Exop_Ums_Details.BtnMoveClicked += new EventHandler(OnMoveDetailsClick);
        }
        public void ZeigeOptions(double dHeight)
        {
            try
            {
                // Eleven flags in a fixed order. Inserting one shifts every later index, so the
                // order here has to match the index the consumer reads.
                bOptions = new List<bool>();
                bOptions.Add(Option.MibelixOption.Flag.UmsMehrzeilig);
                bOptions.Add(Option.MibelixOption.Flag.UmsShowMT942);
                bOptions.Add(Option.MibelixOption.Flag.UmsRegelAssAuto);
                bOptions.Add(Option.MibelixOption.Flag.UmsTooltip);
                bOptions.Add(Option.MibelixOption.Flag.UmsVwzKurz);
                bOptions.Add(Option.MibelixOption.Flag.UmsNameKurz);
                bOptions.Add(Option.MibelixOption.Flag.UmsShowDetailsPopup);
                bOptions.Add(Option.MibelixOption.Flag.UmsShowDetailsInGrid);
                bOptions.Add(Option.MibelixOption.Flag.UmsShowDetailsExtended);
                bOptions.Add(Option.MibelixOption.Serializer.CurUser.Option.Flag.UmsReadColor);
                bOptions.Add(Option.MibelixOption.Flag.UmsKatNurEinAusZeigen);

                ZeigeOptionsUms(false, mbPayPalKonto);
            }
            catch
            {
                // A message appears only when Flag is null; any other exception is ignored.
                if (Option.MibelixOption.Flag == null)
                {
                    MessageBox.Show("Ums: ZeigeOptions", "MibelixOption.Flag = null", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
        }

        private void Init()
        {
            // Must run first: the named elements and the "umsaetze" resource only exist after the
            // XAML is loaded.
            InitializeComponent();
            mGridTyp = eGridTyp.UmsGrid_Detail;
            mGrid = aGrid;
            Global.gModus = eModus.Umsatz;
            mModus = Global.gModus;
            _umsaetze = (Umsaetze)this.FindResource("umsaetze");
            Serialiser = Option.MibelixOption.Serializer;
            // The serializer is assigned on the line above and must be set before these reads.
            mbUmsReadManual = Serialiser.CurUser.Option.Flag.UmsReadManual;
            mbMehrzeilig = Serialiser.CurUser.Option.Flag.UmsMehrzeilig && (Option.MibelixOption.Flag.UmsShowDetailsInGrid || Option.MibelixOption.Flag.UmsShowDetailsExtended);
            // sonst wird in aGrid_MouseDoubleClick beim OnPreviewMouseDoubleClick nichts gemacht, Details sind ja ausgeschalten
            mbUmsVWZKurz = Serialiser.CurUser.Option.Flag.UmsVwzKurz;
            mbUmsNameKurz = Serialiser.CurUser.Option.Flag.UmsNameKurz;
            AddExpandableSum();

            grd.Children.Add(Exop_Sum);
            SetGridLookAndFeel();
            aGrid.DataContext = SetColors();
            bool iscapture = Option.MibelixOption.IsAllowed(Option.MibelixOption.mibelixFunctions.KategorieErfassen);

            rdc = this.grdBorder.RowDefinitions;

            sLogPath = Option.MibelixOption.GetSetting(Option.MibelixOption.mibelixSettings.LogPath) + @"Grid.log";
            // Without the right to capture categories, row definition 2 is removed and the
            // cost-centre panel is hidden.
            if (!iscapture)
            {
                this.grdBorder.RowDefinitions.RemoveAt(2);
                this.grdKostenstelle.Visibility = Visibility.Collapsed;
            }
            bUmsShowDetails = Serialiser.CurUser.Option.Flag.UmsShowDetailsInGrid;
            bUmsShowDetailsPopup = Serialiser.CurUser.Option.Flag.UmsShowDetailsPopup;
            bUmsShowDetailsExtended = Serialiser.CurUser.Option.Flag.UmsShowDetailsExtended;
            // The image column is visible only when details can expand in the grid or in extended
            // form.
            mbCanExpand = bUmsShowDetails || bUmsShowDetailsExtended;
            imgImageCol.Visibility = mbCanExpand ? Visibility.Visible : Visibility.Hidden;
            UmsZeilen = MibelixProcs.StringToInt(Serialiser.CurUser.Option.Setting.UmsZeilen);
            // neue DataGridRows werden sonst alle mit dem Trigger eingefärbt, damit scheint die Negieung Cell nicht zu funktionieren: <DataTrigger Binding="{Binding IsChanged}" Value ="False">, DataGridRows werden außerdem beim Sortieren neu aufgebaut! 28.07.14
            try
            {
                // The base cell style is chosen by the tooltip option, and the first setter of the
                // changed-row style is appended to it. If a resource is missing, the exception is
                // swallowed and the grid keeps its default cell style.
                Style s;
                if (Serialiser.CurUser.Option.Flag.UmsTooltip)
                    s = this.TryFindResource("DataGridUmsCellStyleTT") as Style;
                else
                    s = this.TryFindResource("DataGridUmsCellStyle") as Style;
                Style s2 = this.TryFindResource("DataGridCellChangedStyle") as Style;
                s.Setters.Add(s2.Setters[0]);
                aGrid.CellStyle = s;
            }
            catch
            {
            }
            // ReadColor / ChangedColor
            Global.scbUmsRead = Global.grdCustom.ZeileUngelesen;
            // Overriding both system highlight brushes in this control's resources makes selected
            // rows, active or inactive, use the configured colour.
            this.Resources[SystemColors.HighlightBrushKey] = (SolidColorBrush)Global.grdCustom.ZeileMarkiert;
            this.Resources[SystemColors.InactiveSelectionHighlightBrushKey] = (SolidColorBrush)Global.grdCustom.ZeileMarkiert;
        }
        private void ItemContainerChange(object sender, EventArgs e)
        {
            // Other generator states return and leave the handler subscribed until containers are
            // generated.
            if (!(aGrid.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)) return;
            try
            {
                aGrid.ScrollIntoView(aGrid.SelectedItem);
            }
            catch
            {
            }
            // In multi-line mode a click on the first column header is simulated with mColExpanded
            // false.
            if (mbMehrzeilig)
            {
                mColExpanded = false;
                ColumnHeader_Click(GetColumnHeaderFromColumn(aGrid, aGrid.Columns[0].Header), null);
            }
            // Removing a new delegate with the same target and method detaches the earlier
            // subscription, so the handler runs once per hook.
            aGrid.ItemContainerGenerator.StatusChanged -= new EventHandler(ItemContainerChange);

            var prop = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
            foreach (DataGridColumn column in aGrid.Columns)
            {
                // Every column reports changes to its actual width to ColumnWidthPropertyChanged.
                prop.AddValueChanged(column, ColumnWidthPropertyChanged);
            }
            // The automatic resize runs once per control instance, guarded by _Resized.
            if (!_Resized) ResizeColumns(false, false);
            _Resized = true;
        }
        private void ColumnWidthPropertyChanged(object sender, EventArgs e)
        {
            // Any column width change turns the horizontal scrollbar to automatic, saves the
            // layout and rechecks the total width.
            aGrid.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            Save();
            CheckGesWidthVisibleColumns();
        }
        private void CheckGesWidthVisibleColumns()
        {
            double w = 0;
            double d = aGrid.ActualWidth;
            foreach (DataGridColumn column in mGrid.Columns)
            {
                if (column.Visibility == Visibility.Visible)
                {
                    w += column.ActualWidth;
                }
            }
            // Visible columns of 200, 300 and 250 sum to 750; in a 700-wide grid that sets the
            // flag true, and Suche and Filter then skip ResizeColumns.
            bUmsHScrollbar = w > d;
        }
        #endregion
    }
}
