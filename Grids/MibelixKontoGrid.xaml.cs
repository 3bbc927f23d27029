/*
 * Shows a list of bank accounts in a WPF DataGrid, with a subtotal row after each account group
 * and a final grand-total row, and turns clicks, keys and context-menu choices into GridClicked
 * and GridDblClicked events that carry a string key and an ID. Initialise stores the KontoDaten
 * list, and Fill loads the saved column layout and calls AddKonten, which rebuilds the shared
 * _konten row collection from mKontoliste. Sorting, grouping, visibility and exchange-rate dialogs
 * reorder or reload mKontoliste, call AddKonten again and then call ResizeAktualisieren to reapply
 * the width-dependent labels. Ticking the sum or auto-retrieval checkboxes writes bit 4 or bit 32
 * of the account flags to mKontoliste and to the Konten table, and the totals are recomputed in
 * place. Preview-down handlers set flags such as bInvokeEvent, bAbruf and bShowPopup, and the
 * preview-up handler reads those flags to decide which event to raise, so the order of these mouse
 * events matters.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Windows.Input;
using System.Linq;
using System.Data;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;

using Mibelix.Syleno.Option;
using Mibelix.Syleno.Serialize;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Print;

namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Interaktionslogik für MibelixKontoGrid.xaml
    /// </summary>
    public partial class MibelixKontoGrid : MibelixGridBase
    {
        /// <summary>
        /// Brush taken from the resource KontoGridHeaderBackgroundBrush; ItemContainerChange paints
        /// subtotal rows and the last row with it, and it is null if the resource cannot be found.
        /// </summary>
        private Brush backbrush;

        /// <summary>
        /// Width handed to every row's SaldoWidth. ColumnWidthPropertyChanged sets it to the Saldo
        /// column width minus 50, SetSaldoWidth derives it from the largest balance, and AddKonten
        /// and AddSumme copy it into each new row.
        /// </summary>
        private double mSaldoWidth = 0;
        /// <summary>
        /// Read by the left mouse-up handler: when it is true and bFirstChange is false, that
        /// mouse-up resets every column's MinWidth to 1 instead of raising a click event. Fill
        /// clears it.
        /// </summary>
        private bool bGridResized = false;
        /// <summary>
        /// Stays true until the first mouse-up that reaches the final branch of the left mouse-up
        /// handler, so the MinWidth reset can only happen after that.
        /// </summary>
        private bool bFirstChange = true;
        /// <summary>
        /// Snapshot of the SaldoAbrufDatum option taken in Fill; AddKonten uses it to show the
        /// retrieval timestamp instead of the balance timestamp when the account has one.
        /// </summary>
        private bool mbSaldoDatum = false;

        /// <summary>
        /// Each AddSumme call overwrites this with its row's Saldo. AddKonten adds the grand total
        /// last, so after a rebuild it holds the grand total, formatted by double.ToString.
        /// </summary>
        private string msBetragGesamt = "";
        /// <summary>
        /// When set, the next GetKey call returns an empty key and ID 0 and clears the flag, which
        /// suppresses the event for that one click.
        /// </summary>
        private bool bHandled = false;
        /// <summary>
        /// Cleared by the checkbox and retrieval-text press handlers so that the following left
        /// mouse-up is not taken as a plain row click; the mouse-up handler sets it back to true.
        /// </summary>
        private bool bInvokeEvent = true;
        /// <summary>
        /// Set when a grid text block is pressed; the next left mouse-up shows the action menu if
        /// the current column is Aktionen and then clears the flag.
        /// </summary>
        private bool bShowPopup = false;
        /// <summary>
        /// Must be false for a click in the Aktualisieren column to raise "ums" in the mouse-up
        /// handler; the code here only resets it.
        /// </summary>
        private bool bImageClicked = false;
        /// <summary>
        /// Set when the retrieval text of a totals row is pressed. While it is set, selection
        /// changes are ignored, and the next mouse-up raises a marked-accounts retrieval and clears
        /// it.
        /// </summary>
        private bool bAbruf = false;
        /// <summary>
        /// Set by every selection change that is not a retrieval press; the mouse-up handler
        /// consumes it to raise the event for the newly selected row.
        /// </summary>
        private bool bSelectionChanged = false;
        /// <summary>
        /// Option values captured when the options panel opens: index 0 is SaldoAbrufDatum and
        /// index 1 is AnzKontenIcon. OnKontoOKClick compares index 0 against the current value.
        /// </summary>
        private List<bool> bOptions = new List<bool>();
        /// <summary>
        /// Armed by Up or Down in aGrid_PreviewKeyDown, so the next selection change raises the
        /// row's event at once, because keyboard navigation is followed by no mouse-up.
        /// </summary>
        private bool _doInvokeKeyDown = false;

        /// <summary>
        /// Keys passed to GridClicked for retrievals. GetKey sends ABRUF_GRUPPE with the group
        /// number and ABRUF_ALLE with ID 0; the mouse-up handler sends the MARK variants with the
        /// group number or -1.
        /// </summary>
        private const string ABRUF_GRUPPE = "abrufgruppe";
        private const string ABRUF_GRUPPE_MARK = "abrufgruppemarkierte";
        private const string ABRUF_ALLE = "abrufalle";
        private const string ABRUF_ALLE_MARK = "abrufallemarkierte";

        /// <summary>
        /// One-shot guard: ItemContainerChange colours the totals rows the first time containers
        /// are generated while rows exist, then clears this so later regenerations are not
        /// recoloured.
        /// </summary>
        private bool mbUpdateContainer = true;
        /// <summary>
        /// Set after any successful column-width change, so that the layout is saved once on the
        /// next left mouse-up rather than on every width notification during a drag.
        /// </summary>
        private bool bSaveColums = false;
        /// <summary>
        /// Row collection shown by the grid, obtained from the XAML resource "konten". AddKonten
        /// clears and refills it, and the other handlers read aGrid.Items as these clsKonto rows.
        /// </summary>
        private Konten _konten;
        /// <summary>
        /// Text for the "copy current field" menu entry, taken from the right-clicked cell: the
        /// account name in the Konto column, the displayed balance in the Saldo column, empty
        /// otherwise.
        /// </summary>
        private string msSchnellSuche = "";
        /// <summary>
        /// Toggle state for the Konto, Stand and Saldo columns in that order. A 0 means the next
        /// click sorts descending and a 1 means it sorts ascending.
        /// </summary>
        private List<int> iSort = new List<int> { 0, 0, 0 };
        /// <summary>
        /// Grouping needs both the licensed function and the user flag; AddKonten recomputes this
        /// on every rebuild, so option changes take effect on the next rebuild.
        /// </summary>
        private bool bGruppeAllowed = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.KontenGruppieren) && MibelixOption.Flag.KontenGruppieren;
        /// <summary>
        /// When set, AddKonten keeps the order left in mKontoliste by aGrid_Sorting instead of
        /// re-sorting the list by group.
        /// </summary>
        private bool _mSorting = false;
        /// <summary>
        /// Index in _konten where the next search starts; CallBackKonten moves it past each hit and
        /// resets it to 0 when FromStart is set.
        /// </summary>
        private int mSucheRow = 0;

        #region Events
        /// <summary>
        /// The key names the action (for example "ums", "konto", "abruf" or a retrieval key), and
        /// the ID is usually an account ID but is the group number or -1 for group and all-account
        /// retrievals.
        /// </summary>
        public delegate void GridDoubleClickEventHandler(string key, int ID);
        public event GridDoubleClickEventHandler GridDblClicked;

        public delegate void GridClickEventHandler(string key, int ID);
        public event GridClickEventHandler GridClicked;
        #endregion Events

        #region Initialization
        /// <summary>
        /// Konstruktor
        /// </summary>
        public MibelixKontoGrid()
        {
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// Fill relies on this having run, because AddKonten walks mKontoliste. Empty Saldo and
        /// SaldoStand fields are defaulted here before any rows are built.
        /// </summary>
        public void Initialise(List<KontoDaten> kd, MibelixImages Img, Connection conn)
        {
            mKontoliste = kd;
            CheckKontoListe();
            Images = Img;
            SQLConnection = conn;
        }

        /// <summary>
        /// Fills empty balance and balance-date strings with "0,00" and "0", so AddKonten's
        /// currency check (which needs a non-empty Saldo) and the Stand and Saldo sorts always find
        /// a value.
        /// </summary>
        private void CheckKontoListe()
        {
            foreach (KontoDaten d in mKontoliste)
            {
                if (string.IsNullOrEmpty(d.Saldo)) d.Saldo = "0,00";
                if (string.IsNullOrEmpty(d.SaldoStand)) d.SaldoStand = "0";
            }
        }

        /// <summary>
        /// Event, wenn es zu einem Absturz kommt.
        /// </summary>
        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Shows the full exception text and marks it handled, so the dispatcher carries on
            // instead of ending the application.
            string msg = MibelixGridBase.FEHLER + e.Exception.ToString();
            MessageBox.Show(msg, "MibelixKontoGrid", MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        }

        /// <summary>
        /// Initialisiert das Grid.
        /// </summary>
        private void Init()
        {
            // mGrid must point at aGrid before the base-class look-and-feel call and before any
            // code that uses mGrid.
            mGridTyp = eGridTyp.KontoGrid;
            mGrid = aGrid;
            InitializeComponent();
            SetGridLookAndFeel();

            aGrid.DataContext = SetColors();
            mKey = eModus.Konto_Übersicht.ToString() + "2";
            

            // The row collection is the same Konten instance the XAML declares as a resource, so
            // filling it here updates what the grid displays.
            _konten = (Konten)this.FindResource("konten");

            // ItemContainerChange runs whenever row containers are generated, which is the
            // earliest point at which the totals rows can be given their background.
            aGrid.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerChange);
            backbrush = TryFindResource("KontoGridHeaderBackgroundBrush") as Brush;

            // Both the focused and the unfocused selection brush are replaced, so a selected row
            // keeps the custom colour when the grid loses keyboard focus.
            Resources[System.Windows.SystemColors.HighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
            Resources[System.Windows.SystemColors.InactiveSelectionHighlightBrushKey] = Global.grdCustom.ZeileMarkiert;
        }
        /// <summary>
        /// Die Tabelle drucken.
        /// </summary>
        /// <param name="Header"></param>
        /// <param name="BlockHeader"></param>
        /// <param name="Footer"></param>
        public void Druck(DruckOptionen opt, string[] Header, string[] BlockHeader, string[] Footer, string[] sSumme)
        {
            // The user's KontenGruppiertDrucken flag chooses between a grouped printout and a flat
            // one; both receive the same rows, column list and header and footer texts.
            if (Serialiser.CurUser.Option.Flag.KontenGruppiertDrucken) MibelixDruck.DruckKontenGruppiert(mGrid, opt, _konten, lColumns, BlockHeader, Header, Footer, sSumme);
            else MibelixDruck.DruckKonten(mGrid, opt, _konten, lColumns, BlockHeader, Header, Footer, sSumme);
        }

        private void ItemContainerChange(object sender, EventArgs e)
        {
            // After the first successful colouring this returns at once, so rows are coloured only
            // once per control.
            if (!mbUpdateContainer) return;
            if (aGrid.ItemContainerGenerator.Status != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
            }
            else
                if (_konten.Count > 0)
                {
                    // Paints every subtotal row; the grand total is painted separately below
                    // because it is not flagged as a subtotal.
                    for (int i = 0; i < aGrid.Items.Count; i++)
                    {
                        clsKonto cls = (clsKonto)aGrid.Items[i];
                        if (cls.isZWSumme) SetRowBackgroundColor(i, backbrush, false, false);
                    }
                    // The last row of _konten is the grand total, because AddKonten always adds it
                    // last.
                    SetRowBackgroundColor(_konten.Count - 1, backbrush, false, false);
                    mbUpdateContainer = false;
                }
        }


        /// <summary>
        /// Event: "Die Größe der Spaltnbreite wurden geänder"
        /// </summary>
        private void ColumnWidthPropertyChanged(object sender, EventArgs e)
        {
            try
            {
                DataGridColumn dataGridColumn = (DataGridColumn)sender;
                // DisplayValue is the width actually rendered, so star-sized and auto-sized
                // columns also give a usable number here.
                double w = dataGridColumn.Width.DisplayValue;

                // Both the default and the narrow case use a left margin of 5, and that margin is
                // copied onto every row.
                if (dataGridColumn.Header.ToString() == "Konto")
                {
                    Thickness th = new Thickness(5, 0, 0, 0);
                    if (w < 190)
                    {
                        th = new Thickness(5, 0, 0, 0);
                    }

                    foreach (clsKonto cls in _konten)
                    {
                        cls.MarginKTO = th;
                    }
                }
                        else if (dataGridColumn.SortMemberPath == "Saldo")
                        {
                            // Example: a Saldo column 150 wide sets the header grid to 150 and
                            // gives each row a SaldoWidth of 100.
                            grdSaldoHeader.Width = w;
                            mSaldoWidth = w - 50;
                            foreach (clsKonto cls in _konten) //Werte auch im Grid aktualisieren
                            {
                                cls.SaldoWidth = mSaldoWidth;
                            }
                        }
                        else if (dataGridColumn.SortMemberPath.ToString() == "Aktualisieren")
                        {
                            // The last row is the grand total, whose labels serve as the reference
                            // for the other rows. If _konten is empty, this index throws, the
                            // catch below swallows it, and bSaveColums stays unset.
                            clsKonto ctv = _konten[_konten.Count - 1];
                            // Splits the column 40/30/30 between retrieval text, selected-accounts
                            // text and image. Example: w = 200 gives 80, 60 and 60; below 150 the
                            // image is dropped, so w = 120 gives 60 and 60 and an image width of
                            // 0.
                            double dAbruf = w * 0.4;
                            double dGew = w * 0.3;
                            double dImg = dGew;

                            if (w < 150)
                            {
                                dImg = 0;
                                dAbruf = w * 0.5;
                                dGew = dAbruf;
                            }

                            if (w < 150)
                            {
                                txtAkt.Text = "Abrufen";
                            }
                            else txtAkt.Text = "Konten abrufen";

                            // Short or long labels for account rows and subtotal rows, switching
                            // at a width of 150.
                            string sKonto = w < 150 ? "Abruf" : "Konto abrufen";
                            string sGruppe = w < 150 ? "Abruf" : "Gruppe abrufen";

                            // Three label lengths for the grand total. Example: w = 200 is not
                            // above 210 but is above 150, so it shows "Alle abrufen".
                            if (w > 210) ctv.Abruf = "Alle Konten abrufen";
                            else
                                if (w > 150) ctv.Abruf = "Alle abrufen";
                                else ctv.Abruf = "Alle";

                            // Four label lengths for the selected-accounts text. Example: w = 200
                            // is above 195, so it is "Nur gewählte"; w = 150 gives "Gewählte".
                            if (w > 310) ctv.GewKontenAbr = "Nur gewählte Konten";
                            else
                                if (w > 195) ctv.GewKontenAbr = "Nur gewählte";
                                else if (w > 140) ctv.GewKontenAbr = "Gewählte";
                                else ctv.GewKontenAbr = "Gew.";

                            //aktualisieren
                            foreach (clsKonto cls in _konten)
                            {
                                // Every row receives the same three widths, so the columns inside
                                // the cell template line up across rows.
                                cls.GewKontenAbrWidth = dGew;
                                cls.WidthABR = dAbruf;
                                cls.ImageAKTWidth = dImg;
                                // Subtotal rows use the group label and copy the grand total's
                                // selected-accounts text; the grand total row is found by name and
                                // keeps its own label; every other row gets the account label.
                                if (cls.isZWSumme)
                                {
                                    cls.Abruf = sGruppe;
                                    cls.GewKontenAbr = ctv.GewKontenAbr;
                                }
                                else
                                    if (cls.Kontoname == "Gesamtsaldo")
                                        cls.Abruf = ctv.Abruf;
                                    else
                                        cls.Abruf = sKonto;
                            }

                            // Keeps the header grid above the column as wide as the column itself.
                            grdAktualisierenHeader.Width = w;
                        }
                        else
                            if (dataGridColumn.Header.ToString() == "Aktionen")
                            {
                            }

                // Only reached when no exception occurred; the save itself is deferred to the next
                // left mouse-up.
                bSaveColums = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// The row argument is not used: the ID is written to the selected row, and any failure,
        /// such as no selection (index -1), is ignored.
        /// </summary>
        public override void SetRowData(int row, int data)
        {
            try
            {
                clsKonto cls = (clsKonto)aGrid.Items[aGrid.SelectedIndex];
                cls.ID = Convert.ToInt32(data);
            }
            catch { }
        }

        #endregion Initialization

        #region ExpandableOptions
        /// <summary>
        /// Builds the small options button placed in the top-right corner of the grid; its OK
        /// button leads to OnKontoOKClick.
        /// </summary>
        private void AddExpandableOptionKonto()
        {
            Exop_Konto = new ExpandableOptions_Konto(lColumns, Global.grdCustom);
            Exop_Konto.Margin = new Thickness(0, 0, 0, 0);
            Exop_Konto.Height = 30;
            Exop_Konto.Width = 30;
            Exop_Konto.Cursor = System.Windows.Input.Cursors.Hand;
            Exop_Konto.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            Exop_Konto.VerticalAlignment = VerticalAlignment.Top;
            Exop_Konto.BtnOkClicked += new EventHandler(OnKontoOKClick);
        }

        private void OnKontoOKClick(object sender, EventArgs e)
        {
            // Applies the chosen columns only when the panel was confirmed, writes them into the
            // user's grid table and relays out the columns.
            if (Exop_Konto.OK)
            {
                lColumns = Exop_Konto.Spalten;
                mGridTable.Columns = lColumns;
                Serialiser.CurUser.Grid.Tables[mTableInd] = mGridTable;

                ShowColumnsKonto();
                ResizeColumns(false,false);
            }
            // Relies on ZeigeOptions having filled bOptions first. A full refill happens only if
            // the date-source option changed, because that option decides which timestamp
            // AddKonten puts into Stand and Uhrzeit.
            if (MibelixOption.Flag.SaldoAbrufDatum != bOptions[0]) Fill();

            // Options are written even when the panel was not confirmed with OK.
            MibelixOption.Serializer.Write();
        }
        #endregion ExpandableOptions


        public override bool ZeigeDruckOptions(ref bool Hochformat)
        {
            try
            {
                // The dialog receives the current column list and the grid's width, and the first
                // row is passed to it as a sample account.
                frmDruck frmDr = new frmDruck(Hochformat, lColumns, mGrid.ActualWidth);
                frmDr.IsKonto = true;
                frmDr.Konto = _konten[0];
                frmDr.ShowDialog();
                // On OK, the chosen orientation is returned through the ref parameter and the
                // chosen columns are stored in the user's grid table. Cancel, or any exception
                // (shown as a warning), returns false.
                if ((bool)frmDr.DialogResult)
                {
                    Hochformat = frmDr.Hochformat;
                    lColumns = frmDr.Spalten;
                    mGridTable.Columns = lColumns;
                    Serialiser.CurUser.Grid.Tables[mTableInd] = mGridTable;
                    return true;
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.ToString(), "Konto: ZeigeDruckOptions: Catch", MessageBoxButton.OK, MessageBoxImage.Warning); }
            return false;
        }

        public override void ZeigeOptions(bool bNeu = true, double dHeight = 0)
        {
            // Takes a fresh snapshot of the options before the panel opens, so OnKontoOKClick can
            // tell which of them changed.
            bOptions = new List<bool>();
            bOptions.Add(MibelixOption.Flag.SaldoAbrufDatum);
            bOptions.Add(MibelixOption.Flag.AnzKontenIcon);

            ZeigeOptionsKonto(dHeight);
        }

        /// <summary>
        /// Returns the selected row's ID and ignores the row argument; with no selection the index
        /// lookup throws and 0 is returned.
        /// </summary>
        public override int GetRowData(int row)
        {
            try
            {
                clsKonto cls = (clsKonto)aGrid.Items[aGrid.SelectedIndex];
                return cls.ID;
            }
            catch { return 0; }
        }
        /// <summary>
        /// Selects the first row whose ID matches. Totals rows can match too if their ID equals the
        /// given value, and if there is no match the selection is left unchanged.
        /// </summary>
        public override void SelectRowWithID(int ID)
        {
            foreach (clsKonto konto in aGrid.Items)
            {
                if (konto.ID == ID)
                {
                    aGrid.SelectedItem = konto;
                    break;
                }
            }
        }

        /// <summary>
        /// Grand total as text, valid after AddKonten has run (see msBetragGesamt).
        /// </summary>
        public string GesamtBetrag
        {
            get
            {
                return msBetragGesamt;
            }
        }

        #region Set/Fill
        /// <summary>
        /// Nothing is shown when no column layout can be loaded; otherwise columns are applied
        /// first, so that ResizeAktualisieren finds the Aktualisieren column when it runs after the
        /// rows are built.
        /// </summary>
        public void Fill()
        {
            try
            {
                // Taken before AddKonten, which reads it for every row.
                mbSaldoDatum = MibelixOption.Flag.SaldoAbrufDatum;
                Global.gModus = eModus.Konto_Übersicht;
                GridTable gt = LoadColumns();
                if (gt != null)
                {
                    SetColumns(gt);
                }
                else return;

                // Builds all rows, including the subtotal and grand-total rows.
                AddKonten();

                // The rows are new objects, so the width-dependent labels and widths must be
                // applied again.
                ResizeAktualisieren();
                // An empty grid gets an information row from the base class; otherwise row details
                // are collapsed.
                if (aGrid.Items.Count < 1)
                {
                    InsertInfoRow();
                }
                else
                {
                    mGrid.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Collapsed;
                }
                // Forces the grid to reread the row properties that were changed directly on the
                // objects.
                aGrid.Items.Refresh();
                bGridResized = false;
            }
            catch(Exception ex)
            {
                MessageBox.Show(MibelixGridBase.FEHLER + ex.ToString(), "MibelixKontoGrid:Fill", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Rebuilds _konten from mKontoliste in list order. Hidden accounts are skipped, a subtotal
        /// row is inserted each time the group changes when grouping is on, and a grand-total row
        /// is always appended last. Balances with the sum flag clear add to both the group subtotal
        /// and the grand total, and foreign currencies are converted with the stored rate. Any
        /// exception is shown in a message box, and the rows built up to that point stay in
        /// _konten.
        /// </summary>
        public void AddKonten()
        {
            try
            {
                bool isAllowed = false;
                bool isUmsAllowed = false;
                int gruppe = -1;
                int zeilen = 0;
                int gruppeSort = 0;
                int iKontoIndex = 0;

                int iCntKonten = 0;
                int iCntAutoAbruf = 0;
                int iCntAbrufbar = 0;

                double dZwSaldo = 0;
                double dGeSaldo = 0;

                bool allAutoAbruf = true;
                bool allSum = true;
                bool bZWSumme = false;

                Visibility visi = System.Windows.Visibility.Visible;

                // Re-read on every rebuild, so a change of licence or option takes effect here.
                bGruppeAllowed = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.KontenGruppieren) && MibelixOption.Flag.KontenGruppieren;

                // Group names are reloaded so that subtotal rows can show current names.
                KontoGruppen.Fill(mDB, false);
                _konten.Clear();
                // Outside a header sort the list is ordered by group. OrderBy is stable, so
                // accounts keep their relative order inside each group.
                if (!_mSorting)
                {
                    if (bGruppeAllowed)
                    {
                        List<KontoDaten> list = mKontoliste.OrderBy(si => si.Gruppe).ToList();
                        mKontoliste = list;
                    }
                }
                foreach (KontoDaten ks in mKontoliste)
                {
                    // Accounts with flag bit 1 set are skipped entirely and get no row, but
                    // iKontoIndex still advances so cls.Index keeps pointing at the account's position
                    // in mKontoliste.
                    if ((ks.KontoFlags & frmKontoSichtbar.FLAG_UNSICHTBAR) == 0)
                    {
                        
                        if (bGruppeAllowed)
                        {
                            // A group change closes the previous group. Example: groups 1, 1, 2.
                            // The two group-1 accounts get GruppeSort 0; on the first group-2
                            // account the counter becomes 1 for the group-1 subtotal and then 2
                            // for that account.
                            if (gruppe != -1 && gruppe != ks.Gruppe)
                            {
                                gruppeSort++;
                                AddSumme(dZwSaldo, true, gruppe, gruppeSort);
                                dZwSaldo = 0;
                                bZWSumme = true;
                                gruppeSort++;
                            }

                            // Without grouping every row belongs to group 0 and no subtotal rows
                            // are created.
                            gruppe = ks.Gruppe;
                        }
                        else
                            gruppe = 0;

                        // KONTOUMSATZ decides whether the balance may be shown and summed;
                        // UMSATZBESTELLEN decides whether the account can be retrieved.
                        isAllowed = MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.KONTOUMSATZ, ks.KontoID);
                        isUmsAllowed = MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.UMSATZBESTELLEN, ks.KontoID);
                        clsKonto cls = new clsKonto();
                        cls.ID = ks.KontoID;
                        cls.Aktion = "Auswahl Aktionen";
                        cls.Kontoname = ks.KontoName;

                        // Without the balance right the row shows Global.BETRAG_NO_SHOW, has a
                        // balance of 0 and is never counted in any total.
                        if (isAllowed)
                        {
                            // The currency is kept only when a balance string exists; Initialise
                            // and the dialog reloads run CheckKontoListe first, which leaves Saldo
                            // non-empty.
                            cls.Währung = ks.Saldo != "" ? ks.KontoWährung : "";
                            // Any three-letter code other than EUR is converted. Example: if
                            // BetragWert gives 100 for "100,00" USD and the stored rate is 0.9,
                            // Saldo is 90 while SaldoShow stays "100,00 USD".
                            if (cls.Währung != "EUR" && cls.Währung.Length == 3)
                            {
                                double dKurs = Serialiser.Kurs(cls.Währung);
                                // With no rate stored, the rate 1 is used, so the foreign amount
                                // is counted unconverted.
                                if (dKurs == 0) dKurs = 1;
                                cls.Saldo = Procs.MibelixProcs.BetragWert(ks.Saldo) * dKurs;
                                cls.SaldoShow = ks.Saldo + " " + cls.Währung;
                            }
                            else
                            {
                                cls.Saldo = Procs.MibelixProcs.BetragWert(ks.Saldo);
                                cls.SaldoShow = ks.Saldo + " " + cls.Währung;
                            }
                        }
                        else
                        {
                            cls.Saldo = 0;
                            cls.SaldoShow = Global.BETRAG_NO_SHOW;
                            cls.Währung = "";
                        }
                        // Computed from the converted value, which for a converted account has the
                        // same sign as the original amount.
                        cls.IsSaldoNegative = cls.Saldo < 0;

                        // With the date option on, the retrieval timestamp is shown when one
                        // exists; otherwise the balance timestamp is used.
                        if (mbSaldoDatum && ks.SaldoAbruf != "")
                        {
                            cls.Stand = ks.SaldoAbruf;
                            cls.Uhrzeit = ks.SaldoAbrufZeit;
                        }
                        else
                        {
                            cls.Stand = ks.SaldoStand;
                            cls.Uhrzeit = ks.SaldoZeit;
                        }

                        cls.Icon = ks.Icon;
                        cls.ShowIcon = visi;
                        // Bit 4 of the account flags excludes the account from the totals; an
                        // account without the balance right is never summed.
                        cls.isSumme = isAllowed && (ks.KontoFlags & 4) == 0;
                        
                        // Counts go into the current group's subtotal, the grand total and the
                        // count used for the select-all checkbox.
                        if (cls.isSumme && isAllowed)
                        {
                            dZwSaldo += cls.Saldo;
                            dGeSaldo += cls.Saldo;
                            iCntKonten++;
                        }


                        

                        // Bit 32 of the account flags switches automatic retrieval off, and it can
                        // only be on when the account may be retrieved at all.
                        cls.AutoAbruf = isUmsAllowed && (ks.KontoFlags & 32) == 0;
                        // Accounts without the retrieval right, and fixed-term deposit, reserve
                        // and building-savings accounts, get no checkbox, no retrieval icon and no
                        // label, and they do not count as retrievable.
                        if (!isUmsAllowed || ks.KontoTyp == mibelixKontoTyp.Festgeld || ks.KontoTyp == mibelixKontoTyp.Rücklage || ks.KontoTyp == mibelixKontoTyp.Bausparvertrag)
                        {
                            cls.Abruf = "";
                            cls.ShowCheck = System.Windows.Visibility.Hidden;
                            cls.ShowAbrufIcon = System.Windows.Visibility.Hidden;
                            cls.ShowAbruf = System.Windows.Visibility.Hidden;
                            cls.KontoToolTip = null;
                            cls.SaldoToolTip = null;
                        }
                        else
                        {
                            cls.Abruf = "Konto abrufen";
                            cls.ShowCheck = System.Windows.Visibility.Visible;
                            cls.ShowAbrufIcon = System.Windows.Visibility.Visible;
                            cls.ShowAbruf = System.Windows.Visibility.Hidden;
                            // Counts the retrievable accounts and, among them, those with
                            // auto-retrieval on, so the select-all checkbox can be set below.
                            iCntAbrufbar++;
                            if (cls.AutoAbruf) iCntAutoAbruf++;
                        }
                        cls.IsOnlineKonto = ks.IsOnlineKonto;
                        cls.Typ = ks.KontoTyp;
                        // Column widths are copied in at creation; ResizeAktualisieren overwrites
                        // the retrieval widths later.
                        cls.SaldoWidth = mSaldoWidth;
                        cls.GewKontenWidth = 90;
                        cls.Gruppe = gruppe; 
                        // Accounts of a group share the number given to the group after its
                        // preceding subtotal, which keeps each subtotal sorted between its group
                        // and the next one.
                        cls.GruppeSort = gruppeSort;
                        cls.Flag = ks.KontoFlags;
                        cls.Index = iKontoIndex;
                        cls.IBAN = ks.IBAN;
                        cls.BIC = ks.BIC;

                        cls.Bold = System.Windows.FontWeights.Regular;
                        cls.AktualisierenBold = System.Windows.FontWeights.Regular;
                        cls.ShowAkt = System.Windows.Visibility.Visible;
                        cls.Gesamtsumme = System.Windows.Visibility.Collapsed;
                        cls.GewKonten = "";
                        // Row counts only visible accounts, unlike Index, which counts every entry
                        // of mKontoliste.
                        cls.Row = zeilen;
                        cls.IsLastSumme = System.Windows.Visibility.Hidden;
                        _konten.Add(cls);

                        // These two flags stay false once any row fails the test; they are
                        // computed here but not read later in this method.
                        if (allSum && !cls.isSumme) allSum = false;
                        if (allAutoAbruf && !cls.AutoAbruf) allAutoAbruf = false;

                        zeilen++;
                    }
                    iKontoIndex++;
                }

                // The total compares against the whole list, hidden accounts included, so the
                // select-all sum box is ticked only if every listed account is summed and visible.
                // This code only ever ticks it; otherwise it keeps its previous state.
                if (iCntKonten == mKontoliste.Count)
                {
                    chkSaldoAll.IsChecked = true;
                }
                // Ticks auto-retrieval for all when every retrievable account has it on, which
                // includes the case of no retrievable accounts (0 == 0).
                if (iCntAutoAbruf == iCntAbrufbar)
                {
                    chkAutoAbrufAll.IsChecked = true;
                }
                // The last group's subtotal is added only if at least one group change happened,
                // so a list with a single group shows no subtotal row. Continuing the 1, 1, 2
                // example, it gets GruppeSort 3.
                if (bZWSumme && bGruppeAllowed) AddSumme(dZwSaldo, true, gruppe, gruppeSort = gruppeSort + 1);

                gruppeSort++;
                // The grand total row takes the last group number and the next sort number, which
                // is 4 in the example.
                AddSumme(dGeSaldo, false, gruppe, gruppeSort);
                


            }
            catch (Exception ex)
            {
                MessageBox.Show(MibelixGridBase.FEHLER + ex.ToString(), "MibelixKontoGrid:AddKonten", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Creates a subtotal row (named after the group) or the grand-total row, always labelled
        /// EUR with the given amount, bold, with no checkbox, and with a visible retrieval text. It
        /// is added at the end of _konten, so callers must call it in display order.
        /// </summary>
        private void AddSumme(double dBetrag, bool bZwischensumme, int Gruppe, int GruppeSort)
        {

            clsKonto cls = new clsKonto();
            if (bZwischensumme)
            {
                // Falls back to a plain label when the group number is unknown to KontoGruppen.
                Mibelix.Syleno.Controls.clsGruppe grp = KontoGruppen.ItemByNr(Gruppe);
                if (grp != null) cls.Kontoname = "Zwischensaldo: " + grp.Name;
                else cls.Kontoname = "Zwischensaldo ";
                cls.Aktion = "";
                cls.Abruf = "Gruppe Konten";
                cls.IsLastSumme = System.Windows.Visibility.Hidden;
                cls.AktualisierenBold = System.Windows.FontWeights.Regular;
            }
            else
            {
                cls.Kontoname = "Gesamtsaldo";
                cls.Aktion = "";
                cls.Abruf = "Alle Konten";
                cls.IsLastSumme = System.Windows.Visibility.Visible;
                cls.AktualisierenBold = System.Windows.FontWeights.Bold;
            }
            
            cls.Saldo = dBetrag;
            cls.Währung = "EUR";
            // Totals are formatted with FormatBetragOut, because the amounts are sums of already
            // converted values.
            cls.SaldoShow = Procs.MibelixProcs.FormatBetragOut(dBetrag) + " " + cls.Währung;
            cls.IsSaldoNegative = cls.Saldo < 0;

            cls.Icon = "Summe";
            cls.AutoAbruf = false;
            cls.ShowCheck = System.Windows.Visibility.Hidden;
            // Exactly one of the two flags is set, and other code uses them to tell subtotal rows
            // from the grand total.
            cls.isZWSumme = bZwischensumme;
            cls.isGesSumme = !bZwischensumme;
            cls.Bold = System.Windows.FontWeights.Bold;
            cls.Gruppe = Gruppe;
            cls.GruppeSort = GruppeSort;
            cls.Gesamtsumme = System.Windows.Visibility.Visible;
            cls.ShowAkt = System.Windows.Visibility.Collapsed;
            cls.ShowCheck = System.Windows.Visibility.Collapsed;
            cls.ShowAbruf = System.Windows.Visibility.Visible;
            cls.ShowAbrufIcon = System.Windows.Visibility.Hidden;
            cls.GewKonten = "Gewählte Konten";
            cls.KontoToolTip = null;
            cls.SaldoToolTip = null;
            if (bZwischensumme)
            {
                cls.AbrufToolTip = "Klicken Sie hier, um alle Konten dieser Gruppe abzurufen";
                cls.AlleGewAbrufToolTip = "Klicken Sie hier, um alle angewählten Konten dieser Gruppe abzurufen";
            }
            else
                cls.AbrufToolTip = "Klicken Sie hier, um alle Konten abzurufen";

            // Every call overwrites the stored total, so only the last call, the grand total,
            // remains visible through GesamtBetrag.
            msBetragGesamt = cls.Saldo.ToString();
            cls.SaldoWidth = mSaldoWidth;
            _konten.Add(cls);
        }

        /// <summary>
        /// Recomputes the subtotal of the row's group and the grand total after a sum checkbox
        /// changed, working directly on the row objects; any exception is ignored.
        /// </summary>
        private void UpdateGruppeZwischensumme(clsKonto cls)
        {
            try
            {
                int gruppe = cls.Gruppe;
                double dBetrag = 0;
                int i = 0;
                // First pass: sums the summed accounts of the same group. Without grouping every
                // row is group 0, so this is the sum of all summed accounts.
                for (i = 0; i < aGrid.Items.Count; i++)
                {

                    cls = (clsKonto)aGrid.Items[i];
                    if (gruppe == cls.Gruppe)
                    {
                        if (cls.isSumme) dBetrag += cls.Saldo;
                    }
                }
                // Second pass: writes the sum into the first subtotal row of that group; without
                // grouping no such row exists and nothing is written.
                for (i = 0; i < aGrid.Items.Count; i++)
                {

                    cls = (clsKonto)aGrid.Items[i];
                    if (gruppe == cls.Gruppe)
                    {
                        if (cls.isZWSumme)
                        {
                            cls.Saldo = dBetrag;
                            cls.SaldoShow = dBetrag.ToString() + " " + cls.Währung;
                            break;
                                
                        }
                    }
                }
                    dBetrag = 0;
                // The grand total is summed again over all rows flagged isSumme.
                foreach (clsKonto c in aGrid.Items)
                {
                    if (c.isSumme) dBetrag += c.Saldo;
                }
                // The grand total is the last item, so its balance, text and sign are replaced,
                // and Refresh redraws the changed values.
                cls = (clsKonto)aGrid.Items[aGrid.Items.Count - 1];
                cls.Saldo = dBetrag;
                cls.SaldoShow = dBetrag.ToString() + " " + cls.Währung;
                cls.IsSaldoNegative = cls.Saldo < 0;
                aGrid.Items.Refresh();
            }
            catch { }
           
        }
        /// <summary>
        /// Bestimmt die Sortierung der Spalten und 
        /// weist den einzelnen Spalten die Werte zu.
        /// </summary>
        private void SetColumns(GridTable gt)
        {
            try
            {
                bool show = false;
                // Layout values restored from the saved table: whether the last column fills the
                // rest of the width, the sort column and the sort direction.
                mbExtendLastCol = gt.ExtendLastCol;
                msColSort = gt.SortCol;
                mbColSortAsc = gt.SortDirection == SORT_ASC;
                lColumns = gt.Columns;
                int iCol = 0;

                mTable = new DataTable();
                // Descriptor for ActualWidth, used to get ColumnWidthPropertyChanged called when a
                // column is resized.
                PropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(DataGridColumn.ActualWidthProperty, typeof(DataGridColumn));
                AddExpandableOptionKonto();

                grd.Children.Add(Exop_Konto);
                // The saved columns are handled in their saved display order.
                List<GridColumn> list = lColumns.OrderBy(si => si.Index).ToList();
                lColumns = list;
                

                // Cleared so that only a column whose header matches the saved sort column is
                // remembered.
                mCol = null;
                aGrid.ColumnHeaderStyle = MibelixStyles.GridHeaderStyle(aGrid);
                foreach (GridColumn gc in lColumns)
                {
                    //Sichtbarkeit der Spalte
                    show = ((gc.Flag & ColumnFlags.VISIBLE) == ColumnFlags.VISIBLE);
                    
                    // Every saved column also gets a string column in mTable, named after its
                    // binding.
                    mTable.Columns.Add(gc.Binding, typeof(String));

                    //Spaltenbreite setzen
                    foreach (DataGridColumn dc in aGrid.Columns)
                    {
                        // A saved column is linked to the grid column whose SortMemberPath equals
                        // its binding.
                        descriptor.AddValueChanged(dc, ColumnWidthPropertyChanged);

                        dc.HeaderStyle = MibelixStyles.DataGridHeaderStyle(aGrid,2, true);
                        iCol = 0;
                        
                        if (dc.SortMemberPath == gc.Binding)
                        {
                            // Date and time columns get the minimum width dMinWidthDatum.
                            if (dc.SortMemberPath == "Stand" || dc.SortMemberPath == "Uhrzeit") dc.MinWidth = dMinWidthDatum;
                            // The saved index becomes the display position, so the reordering is
                            // restored.
                            dc.DisplayIndex = gc.Index;
                            // A column without the VISIBLE flag is hidden, and it keeps its place
                            // in the layout.
                            dc.Visibility = show ? Visibility.Visible : System.Windows.Visibility.Hidden;

                            if (mbExtendLastCol && iCol == lColumns.Count() - 1) //Die letzte Spalte bekommt Restbreite
                            {
                                dc.Width = new DataGridLength(gc.Width, DataGridLengthUnitType.Star);
                            }
                            else
                            {
                                dc.Width = new DataGridLength(gc.Width, gc.WidthUnit);
                            }
                            // Remembers the grid column whose header text equals the saved sort
                            // column name.
                            if (dc.Header.ToString() == msColSort) mCol = dc;
                            break;
                        }
                        iCol++;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(MibelixGridBase.FEHLER + ex.ToString(), "MibelixKontoGrid:SetColumns", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Picks a balance width from the largest absolute balance in the grid, scaled by the font
        /// size relative to 12. Example: a largest balance of 25,000 gives 70 and, at font size 14,
        /// 70 × 14 / 12 ≈ 81.7, which every row then receives.
        /// </summary>
        private void SetSaldoWidth()
        {
            double dwMax = 0;
            double dFontsize;
            foreach (clsKonto ctv in aGrid.Items)
            {
                if (dwMax < Math.Abs(ctv.Saldo)) dwMax = Math.Abs(ctv.Saldo);
            }
            dFontsize = Global.grdCustom.FontSize / 12;
            if (dwMax > 1000000) mSaldoWidth = 90;
            else
                if (dwMax > 100000) mSaldoWidth = 80;
                else
                    if (dwMax > 10000) mSaldoWidth = 70;
                    else
                        if (dwMax > 1000) mSaldoWidth = 60;
                        else mSaldoWidth = 50;
            mSaldoWidth = mSaldoWidth * dFontsize;
            foreach (clsKonto ctv in aGrid.Items)
            {
                ctv.SaldoWidth = mSaldoWidth;
            }
        }
        #endregion Set/Fill

        #region EventHandling
        /// <summary>
        /// Replaces the DataGrid's own sorting: the account list is reordered and the rows are
        /// rebuilt, so subtotals and the grand total stay in their places. Inside groups only the
        /// accounts are sorted.
        /// </summary>
        private void aGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // This direction is computed from the column's state, but the three handled columns
            // below overwrite it, and other columns use it for nothing.
            ListSortDirection? sortDirection = e.Column.SortDirection;
            if (sortDirection == null)
                sortDirection = ListSortDirection.Ascending;
            else if (sortDirection == ListSortDirection.Ascending)
                sortDirection = ListSortDirection.Descending;
            else
                sortDirection = ListSortDirection.Ascending;

            if (e.Column.Header.ToString() == "Konto")
            {
                // Alternates through iSort: the first click on Konto sorts descending and stores
                // 1, and the next click sorts ascending and stores 0.
                sortDirection = iSort[0] == 0 ? ListSortDirection.Descending : ListSortDirection.Ascending;
                iSort[0] = sortDirection == ListSortDirection.Ascending ? 0 : 1;
                if (bGruppeAllowed)
                {
                    if (sortDirection == ListSortDirection.Ascending)
                    {

                        // With grouping, the group stays the primary key, so accounts only move
                        // within their group.
                        List<KontoDaten> list = mKontoliste.OrderBy(si => si.Gruppe).ThenBy(si => si.KontoName).ToList();
                        mKontoliste = list;
                    }
                    else
                    {
                        List<KontoDaten> list = mKontoliste.OrderBy(si => si.Gruppe).ThenByDescending(si => si.KontoName).ToList();
                        mKontoliste = list;
                    }
                }
                else
                {
                    if (sortDirection == ListSortDirection.Ascending)
                    {
                        List<KontoDaten> list = mKontoliste.OrderBy(si => si.KontoName).ToList();
                        mKontoliste = list;
                    }
                    else
                    {

                        List<KontoDaten> list = mKontoliste.OrderByDescending(si => si.KontoName).ToList();
                        mKontoliste = list;
                    }
                }
            }
            else if (e.Column.Header.ToString() == "Stand")
            {
                sortDirection = iSort[1] == 0 ? ListSortDirection.Descending : ListSortDirection.Ascending;
                iSort[1] = sortDirection == ListSortDirection.Ascending ? 0 : 1;
                if (bGruppeAllowed)
                {
                    if (sortDirection == ListSortDirection.Ascending)
                    {
                        // The date value is read with Decimal.Parse under the current culture; a
                        // value it cannot read throws out of this handler.
                        List<KontoDaten> list = mKontoliste.OrderBy(si => si.Gruppe).ThenBy(si => Decimal.Parse(si.SaldoStand)).ToList();
                        mKontoliste = list;
                    }
                    else
                    {
                        List<KontoDaten> list = mKontoliste.OrderBy(si => si.Gruppe).ThenByDescending(si => Decimal.Parse(si.SaldoStand)).ToList();
                        mKontoliste = list;
                    }
                }
                else
                {
                    if (sortDirection == ListSortDirection.Ascending)
                    {
                        List<KontoDaten> list = mKontoliste.OrderBy(si => Decimal.Parse(si.SaldoStand)).ToList();
                        mKontoliste = list;
                    }
                    else
                    {
                       List<KontoDaten> list = mKontoliste.OrderByDescending(si => Decimal.Parse(si.SaldoStand)).ToList();
                       mKontoliste = list;
                    }
                }
            }
            else if (e.Column.Header.ToString() == "Saldo")
            {
                sortDirection = iSort[2] == 0 ? ListSortDirection.Descending : ListSortDirection.Ascending;
                iSort[2] = sortDirection == ListSortDirection.Ascending ? 0 : 1;
                if (bGruppeAllowed)
                {
                    if (sortDirection == ListSortDirection.Ascending)
                    {
                        // Sorts by the stored balance string read as a number, not by the
                        // converted value shown in the totals.
                        List<KontoDaten> list = mKontoliste.OrderBy(si => si.Gruppe).ThenBy(si => Decimal.Parse(si.Saldo)).ToList();
                        mKontoliste = list;
                    }
                    else
                    {
                        List<KontoDaten> list = mKontoliste.OrderBy(si => si.Gruppe).ThenByDescending(si => Decimal.Parse(si.Saldo)).ToList();
                        mKontoliste = list;
                    }
                }
                else
                {
                    if (sortDirection == ListSortDirection.Ascending)
                    {
                        List<KontoDaten> list = mKontoliste.OrderBy(si => Decimal.Parse(si.Saldo)).ToList();
                        mKontoliste = list;
                    }
                    else
                    {
                        List<KontoDaten> list = mKontoliste.OrderByDescending(si => Decimal.Parse(si.Saldo)).ToList();
                        mKontoliste = list;
                    }
                }
            }
            // Tells AddKonten to keep this order rather than re-sorting by group.
            _mSorting = true;
            AddKonten();
            ResizeAktualisieren();
            // Marking the event handled stops the DataGrid from sorting the rebuilt rows a second
            // time.
            e.Handled = true;
        }

        /// <summary>
        /// Fehlt beim Startup die Abruf-Spalte muss alle Objecte im Grid entsprechend aktualisiert werden.
        /// </summary>
        private void ResizeAktualisieren()
        {
            // Runs the width handler for the Aktualisieren column so that freshly built rows get
            // their retrieval labels and widths; if the column is missing nothing happens.
            foreach (DataGridColumn dc in aGrid.Columns)
            {
                if (dc.SortMemberPath.ToString() == "Aktualisieren")
                {
                    ColumnWidthPropertyChanged(dc, null);
                    break;
                }
            }
        }
        /// <summary>
        /// Decides what a left click meant from the flags set by the preview-down handlers: a
        /// pending column save, the action menu, a checkbox press to swallow, a column-width reset,
        /// a link-like click, a selection change or a marked-account retrieval. Most branches raise
        /// one GridClicked event and then reapply the retrieval labels.
        /// </summary>
        private void aGrid_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Saves the column layout once after a resize; the resize itself only sets the flag.
            if (bSaveColums)
            {
                SaveColumns();
                bSaveColums = false;
            }

            // Any previous context menu is dropped, so a new one only appears when ShowPopup
            // builds it.
            aGrid.ContextMenu = null;
            // The action menu opens only when a text block was pressed in the Aktionen column; the
            // row's key from GetKey is not used, and "ums" is raised with the ID GetKey returned.
            if (aGrid.CurrentCell.Column != null && bShowPopup)
            {
                bShowPopup = false;
                if (aGrid.CurrentCell.Column.Header.ToString() == "Aktionen")
                {
                    ShowPopup();
                    // Clicks outside any row, such as on empty space or a header, raise nothing.
                    if (!IsKtoRow(sender, e.OriginalSource as DependencyObject)) return;
                    int row;
                    string sKey = GetKey(out row);
                    GridClicked?.Invoke("ums", row);
                    ResizeAktualisieren();
                    return;
                }
            }
            
            // A checkbox press clears bInvokeEvent without setting bAbruf, so its mouse-up lands
            // here, is swallowed and rearms the flag.
            if (!bInvokeEvent && !bAbruf) //ist false, wenn auf aktualisieren geklickt
            {
                bInvokeEvent = true;
                return;
            }
            else
                if (bGridResized && !bFirstChange)
                {
                    // MinWidth is lowered to 1 for every column so that columns can be narrowed
                    // freely afterwards.
                    foreach (DataGridColumn dataGridColumn in aGrid.Columns)
                    {
                        dataGridColumn.MinWidth = 1;
                    }
                    bGridResized = false;
                }
                else
                {

                    // Any later mouse-up can reach the MinWidth reset branch from now on.
                    bGridResized = false;
                    bFirstChange = false;

                    // Reads the Windows Forms cursor; a non-default cursor, for example a hand
                    // over a link-like text, makes the click raise the key GetKey finds for the
                    // current cell.
                    if (bInvokeEvent && System.Windows.Forms.Cursor.Current != System.Windows.Forms.Cursors.Default)
                    {
                        if (!IsKtoRow(sender, e.OriginalSource as DependencyObject)) return;
                        int row;
                        string sKey = GetKey(out row);

                        if (sKey != "")
                        {
                            GridClicked?.Invoke(sKey, row);
                            ResizeAktualisieren();
                        }
                        return;
                    }
                    else
                        if (bSelectionChanged)
                        {
                            // The selection flag is consumed by this mouse-up whether or not an
                            // event follows.
                            bSelectionChanged = false;
                            if (!IsKtoRow(sender, e.OriginalSource as DependencyObject)) return;

                            if (aGrid.CurrentCell.Column != null)
                            {
                                // A click in the Aktualisieren column that is not on the
                                // hand-cursor text or the image opens the account's transactions.
                                if (aGrid.CurrentCell.Column.Header.ToString() == "Aktualisieren" && System.Windows.Forms.Cursor.Current != System.Windows.Forms.Cursors.Hand && !bImageClicked)
                                {
                                    bImageClicked = false;
                                    clsKonto clstmp = (clsKonto)aGrid.Items[aGrid.SelectedIndex];
                                    GridClicked?.Invoke("ums", clstmp.ID);
                                    ResizeAktualisieren();
                                    bInvokeEvent = true;
                                    return;
                                }
                                // Clicks in the Aktion column raise nothing here.
                                if (aGrid.CurrentCell.Column.Header.ToString() == "Aktion")
                                {
                                    return;
                                }
                            }
                            // Otherwise the key depends on the current column, as worked out in
                            // GetKey.
                            bImageClicked = false;
                            int row;
                            string sKey = GetKey(out row);

                            if (sKey != "")
                            {
                                GridClicked?.Invoke(sKey, row);
                                ResizeAktualisieren();
                            }
                        }
                        else
                            if (bAbruf)
                            {
                                // A press on a totals row's retrieval text: on a subtotal row it
                                // asks for the marked accounts of that group, and on the grand
                                // total for all marked accounts (ID -1).
                                bAbruf = false;
                                clsKonto cls = (clsKonto)aGrid.Items[aGrid.SelectedIndex];
                                if (cls.isZWSumme)
                                {
                                    GridClicked?.Invoke(ABRUF_GRUPPE_MARK, cls.Gruppe);
                                }
                                else
                                {
                                    GridClicked?.Invoke(ABRUF_ALLE_MARK, -1);
                                }
                                bInvokeEvent = true;
                                ResizeAktualisieren();
                                return;
                            }
                            else
                            {
                                bInvokeEvent = true;
                            }
                    // Whatever branch ran, the next click starts with events enabled again.
                    bInvokeEvent = true;
                }
        }

        /// <summary>
        /// A right click on a row opens the row menu and raises "ums" for that row; a right click
        /// below all rows shows no menu.
        /// </summary>
        private void aGrid_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
             // Maps the clicked element back to the row that contains it, or to null.
             var g = ItemsControl.ContainerFromElement((DataGrid)sender, e.OriginalSource as DependencyObject) as DataGridRow;
                if (g == null)
                {
                // Click occured below all rows 
                aGrid.ContextMenu = null;
                return;
                }
                
                // The row was already selected by the right button-down handler, so ShowPopup
                // builds the menu for the clicked row.
                ShowPopup();

            if (!IsKtoRow(sender, e.OriginalSource as DependencyObject)) return;
            int row;
            string sKey = GetKey(out row);
            GridClicked?.Invoke("ums", row);
            ResizeAktualisieren();
        }

        /// <summary>
        /// A right press on a column header opens the column menu; a right press on a row selects
        /// that row and records the cell text for the copy menu entry.
        /// </summary>
        private void aGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The press source is recognised by the type name of the header border element.
            if( e.OriginalSource.ToString() == "Microsoft.Windows.Themes.DataGridHeaderBorder")
            {
                ShowPopupColumns();
            }
            else
            {
                // Closes the column menu state first, so a header menu and a row menu are not both
                // considered open.
                if (mIsColumContextMenuOpen) mIsColumContextMenuOpen = false;
                var row = ItemsControl.ContainerFromElement((DataGrid)sender, e.OriginalSource as DependencyObject) as DataGridRow;
                if (row == null) return;



                //Rechtsclick der Zelle
                //Hier wird der Inhalt für die Schnellsuche ermittelt.
                var dep = (DependencyObject)e.OriginalSource;
                // Walks up the visual tree from the clicked element until it reaches the cell, or
                // null if there is none.
                while ((dep != null) && !(dep is DataGridCell))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }

                if (dep is DataGridCell)
                {
                    DataGridCell cellObject = dep as DataGridCell;
                    DataGridColumn column = cellObject.Column;
                    if (row != null)
                    {
                        clsKonto cls = (clsKonto)row.Item;
                        // Only the Konto and Saldo columns provide copyable text; any other column
                        // empties it.
                        switch (column.SortMemberPath)
                        {
                            case "Konto":
                                msSchnellSuche =  cls.Kontoname;
                                break;
                            case "Saldo":
                                msSchnellSuche = cls.SaldoShow;
                                break;
                            default:
                                msSchnellSuche = "";
                                break;
                        }
                    }
                }
                // Selecting here is what lets ShowPopup and GetKey, which read the selection, act
                // on the clicked row.
                aGrid.SelectedItem = row.Item;
            }

        }

        /// <summary>
        /// Double clicks outside a row are swallowed before the DataGrid handles them.
        /// </summary>
        private void aGrid_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!IsKtoRow(sender, e.OriginalSource as DependencyObject))
            {
                e.Handled = true;
            }
        }
        
        /// <summary>
        /// Only a double click in the Konto column raises GridDblClicked, and then with key "konto"
        /// and the row's ID.
        /// </summary>
        private void aGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!IsKtoRow(sender, e.OriginalSource as DependencyObject))
            {
                e.Handled = true;
                return;
            }
            
            DataGridColumn dc = aGrid.CurrentCell.Column;
            if (dc != null)
            {
                if (dc.SortMemberPath == "Konto" )
                {
                    clsKonto cls = (clsKonto)aGrid.Items[aGrid.SelectedIndex];
                    if (cls != null)
                    {
                        GridDblClicked?.Invoke("konto", cls.ID);
                       
                    }
                }
            }
        }

        private void DataGridColumnHeader_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Übergibt den gewählten Links-Klick in den Exop_GridGrid_Konto_...
        /// Menüs.
        /// </summary>
        /// <param name="Key"></param>
        private void Popup_Clicked(string Key)
        {
            // iban and bic copy the selected row's value and end here; gruppe, sichtbar, Kurs and
            // strgc are handled inside this control; export is raised with any ID, including 0;
            // all other keys need a selected row whose ID is not 0.
            if (Key == "") return;
            int iID = 0;
            // Without a selected row the ID stays 0, which blocks the keys that need an account.
            if (aGrid.SelectedIndex > -1)
            {
                clsKonto cls = (clsKonto)aGrid.Items[aGrid.SelectedIndex];


                iID = cls.ID;
                if (Key == "iban" || Key == "bic")
                {
                    if (Key == "iban") MibelixProcs.SetClipboardText(cls.IBAN);
                    else MibelixProcs.SetClipboardText(cls.BIC);
                    return;

                }
            }
            
                if (Key == "gruppe")
                {
                    KontenGruppieren();
                }
                else
                    if (Key == "sichtbar")
                    {
                        SetSichtbareKonten();
                    }
                    else
                        if (Key == "Kurs")
                        {
                            SetUmrechnungsKurs();
                        }
                        else
                            if (Key == "strgc")
                            {
                                STRGC(msSchnellSuche);
                            } else
                                if (Key == "export")
                            {
                                GridClicked?.Invoke(Key, iID);
                            }    
                                else
                                if (Key != "" && iID != 0)
                                    GridClicked?.Invoke(Key, iID);
        }


        /// <summary>
        /// A press on a totals row's retrieval text: disables the plain click, marks a retrieval
        /// and drops any pending selection event, so the mouse-up takes the bAbruf branch.
        /// </summary>
        private void MibelixTextBlock_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            bInvokeEvent = false;
            bAbruf = true;
            bSelectionChanged = false;
        }

        /// <summary>
        /// Applies the select-all state to every row that shows a checkbox, which excludes
        /// non-retrievable accounts and the totals rows, and writes bit 32 for each of them.
        /// </summary>
        private void chkAutoAbrufAll_Click(object sender, RoutedEventArgs e)
        {
            bool chk = chkAutoAbrufAll.IsChecked.Value;
            foreach (clsKonto c in _konten)
            {
                if (c.ShowCheck == Visibility.Visible)
                {
                    c.AutoAbruf = chk;
                    UpdateKontoFlag(32, chk, c);
                }
            }
        }

        /// <summary>
        /// Toggles the box itself and marks the event handled, so the CheckBox does not receive the
        /// press and toggle a second time; bInvokeEvent makes the following mouse-up be ignored.
        /// </summary>
        private void chkAutoAbruf_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                bInvokeEvent = false;
                CheckBox chk = (CheckBox)sender;
                if (chk == null) return;
                chk.IsChecked = !chk.IsChecked;
                // A null state, which a three-state box can produce, is treated as unchecked.
                if (chk.IsChecked == null) chk.IsChecked = false;
                clsKonto cls = (clsKonto)chk.DataContext;
                // Checked means auto-retrieval on, which clears bit 32 in UpdateKontoFlag.
                UpdateKontoFlag(32, (bool)chk.IsChecked, cls);
                // The row value is flipped rather than copied from the box, so it relies on the
                // box and the row having been in step before the press.
                cls.AutoAbruf = !cls.AutoAbruf;
                e.Handled = true;

                // Unticking one account also unticks the select-all box; ticking one never ticks
                // it.
                if (!(bool)chk.IsChecked) chkAutoAbrufAll.IsChecked = false;

            }
            catch { }
        }

        private void chkAutoAbruf_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Returns true when the event source lies inside a data row, and as a side effect stores
        /// the current selection index in mRow; any failure counts as not a row.
        /// </summary>
        private bool IsKtoRow(object sender, DependencyObject eSource )
        {
            try
            {
                DataGridRow row = ItemsControl.ContainerFromElement((DataGrid)sender, eSource as DependencyObject) as DataGridRow;
                if (row == null) return false;
                mRow = mGrid.SelectedIndex;
            }
            catch
            {
                return false;
            }
            return true;
 
        }

        /// <summary>
        /// Applies the select-all sum state to every real account with the balance right, writes
        /// bit 4 and recomputes the totals after each account.
        /// </summary>
        private void chkSaldoAll_Click(object sender, RoutedEventArgs e)
        {
            bool chk = chkSaldoAll.IsChecked.Value;
            try
            {
                foreach (clsKonto c in _konten)
                {
                    // Subtotal and grand-total rows are skipped, because they carry no account
                    // flags.
                    if (!c.isGesSumme && !c.isZWSumme)
                    {
                        if (MibelixOption.Rechte.HasRight(MibelixOption.mibelixRights.KONTOUMSATZ, c.ID))
                        {
                            c.isSumme = chk;
                            UpdateKontoFlag(4, c.isSumme, c);
                            UpdateGruppeZwischensumme(c);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Same pattern as the auto-retrieval checkbox: toggles the box manually, writes bit 4
        /// (checked clears it), flips the row's sum flag, recomputes the totals and marks the press
        /// handled.
        /// </summary>
        private void chkIsSumme_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bInvokeEvent = false;
            CheckBox chk = (CheckBox)sender;
            if (chk == null) return;
            
            chk.IsChecked = !chk.IsChecked;
            if (chk.IsChecked == null) chk.IsChecked = false;
            try
            {
                clsKonto cls = (clsKonto)chk.DataContext;
                UpdateKontoFlag(4, (bool)chk.IsChecked, cls);
                cls.isSumme = !cls.isSumme;
                UpdateGruppeZwischensumme(cls);
            }
            catch { }

            // Unticking one account also unticks the select-all sum box.
            if (!(bool)chk.IsChecked) chkSaldoAll.IsChecked = false;
            e.Handled = true;
        }

        public bool KontenGruppieren()
        {
            // The second argument presumably lets IsAllowed report the missing function; without
            // the function the dialog is not opened and false is returned.
            if(!MibelixOption.IsAllowed( MibelixOption.mibelixFunctions.KontenGruppieren, true)) return false;

            // The current row is remembered so that the same account can be reselected after the
            // rebuild.
            clsKonto clsAkt = (clsKonto)aGrid.SelectedItem;

            frmKontoGruppe dlg = new frmKontoGruppe(mKontoliste, mDB, new frmKontoGruppe.CallbackDelegate(AddGruppen));
            dlg.ShowDialog();
            if ((bool)dlg.DialogResult)
            {
                // After a confirmed dialog, the account list is reloaded from the database and
                // defaulted, the rows are rebuilt and the labels reapplied.
                MibelixKonten Kt = new MibelixKonten(mDB);
                mKontoliste = Kt.Items;
                CheckKontoListe();
                AddKonten();
                ResizeAktualisieren();
                if (clsAkt != null) SelectRowWithID(clsAkt.ID);
                return true;
            }
            return false;
        }
        private void AddGruppen()
        {
        }
        /// <summary>
        /// Sichtbare Konten auswählen
        /// </summary>
        public void SetSichtbareKonten()
        {
            // Same reload-and-reselect sequence as KontenGruppieren, after the visibility dialog;
            // the dialog changes which accounts carry the hidden flag.
            clsKonto clsAkt = (clsKonto)aGrid.SelectedItem;

            frmKontoSichtbar dlg = new frmKontoSichtbar(mKontoliste, mDB);
            dlg.ShowDialog();
            if ((bool)dlg.DialogResult)
            {
                MibelixKonten Kt = new MibelixKonten(mDB);
                mKontoliste = Kt.Items;
                CheckKontoListe();
                AddKonten();
                ResizeAktualisieren();
                if (clsAkt != null) SelectRowWithID(clsAkt.ID);
            }
        }

        /// <summary>
        /// Opens the rate dialog for the selected row's currency; on OK the rows are rebuilt so
        /// that AddKonten converts with the new rate.
        /// </summary>
        private void SetUmrechnungsKurs()
        {
            clsKonto cls = (clsKonto)aGrid.SelectedItem;
            if (cls == null) return;
            frmUmrechnung dlg = new frmUmrechnung(cls.Währung);
            dlg.ShowDialog();
            if ((bool)dlg.DialogResult)
            {
                AddKonten();
                ResizeAktualisieren();
                SelectRowWithID(cls.ID);
            }
        }


        #endregion EventHandling

        #region Popup
        /// <summary>
        /// Maps the current cell to an event key and ID: Konto gives "ums" with the account ID, the
        /// retrieval columns give a group, all-account or single-account retrieval key, and any
        /// other column gives "konto". It returns an empty key when the click is suppressed, when
        /// there is no current column, or when the row has no visible retrieval element.
        /// </summary>
        private string GetKey(out int ID)
        {
            // A pending suppression is consumed here and wins over the cell.
            if (bHandled)
            {
                bHandled = false;
                ID = 0;
                return "";
            }
            string key = "";
            ID = 0;
            // With no current cell column no key can be formed.
            if (aGrid.CurrentCell.Column==null) return key;
            DataGridColumn dc = aGrid.CurrentCell.Column;
            clsKonto cls;
            switch (dc.SortMemberPath)
            {
                case "Konto":
                    key = "ums";
                    cls = (clsKonto) aGrid.Items[aGrid.SelectedIndex];
                    ID = cls.ID;
                    break;
                case "Abruf":
                case "Aktualisieren":
                    cls = (clsKonto)aGrid.Items[aGrid.SelectedIndex];
                    // Rows whose retrieval icon and text are both hidden, such as non-retrievable
                    // accounts, produce no retrieval.
                    if (cls.ShowAbrufIcon != System.Windows.Visibility.Visible && cls.ShowAbruf != System.Windows.Visibility.Visible) return "";
                    // A subtotal row asks for its whole group, with the group number as the ID.
                    if (cls.isZWSumme)
                    {
                        key = ABRUF_GRUPPE;
                        ID = cls.Gruppe;
                    }
                    else
                        if (cls.ID < 1)
                        {
                            // Rows with an ID below 1 ask for all accounts, but only when the
                            // Windows Forms cursor is not the default one, that is when the
                            // link-like text was hit.
                            if (System.Windows.Forms.Cursor.Current != System.Windows.Forms.Cursors.Default)
                            {
                                key = ABRUF_ALLE;
                                ID = 0;
                            }
                        }
                        else
                        {
                            // An account with an empty retrieval label gives an empty key but
                            // still returns its ID.
                            if (cls.Abruf != "") key = "abruf";
                            ID = cls.ID;
                        }
                    break;
                // Every other column opens the account with key "konto".
                default:
                    cls = (clsKonto)aGrid.Items[aGrid.SelectedIndex];
                    key = "konto";
                    ID = cls.ID;
                    break;
            }
            bHandled = false;
            return key;
        }



        /// <summary>
        /// Builds a fresh context menu for the selected row and opens it at once; with no selection
        /// nothing happens. Each entry's key is handed to Popup_Clicked.
        /// </summary>
        private void ShowPopup()
        {
             clsKonto R = (clsKonto)aGrid.SelectedItem;

             if (R != null)
             {
                 MibelixContextMenu mCM = new MibelixContextMenu(new MibelixContextMenu.PopupClickEvent(Popup_Clicked));

                 // The first entry names what the account holds: a depot for depot and fixed-term
                 // accounts, invoices for reserve accounts, transactions otherwise.
                 if (R.Typ == mibelixKontoTyp.Depot || R.Typ == mibelixKontoTyp.Festgeld) mCM.AddMenu("Depot anzeigen", "umsanzeigen");
                 else
                    if (R.Typ == mibelixKontoTyp.Rücklage) mCM.AddMenu("Rechnungen anzeigen", "umsanzeigen");
                    else
                        mCM.AddMenu("Umsätze anzeigen", "umsanzeigen");

                // Online accounts other than financing without repayment and depots get a payment
                // entry; building-savings accounts that do not take that branch get deposit and
                // withdrawal entries instead.
                if (R.IsOnlineKonto && R.Typ != mibelixKontoTyp.BaufinanzierungOhneTilgung && !(R.Typ == mibelixKontoTyp.Depot))
                 {
                     mCM.AddMenu("Zahlung erstellen", "zahlung");
                 }
                 else
                     if (R.Typ == mibelixKontoTyp.Bausparvertrag)
                     {
                         mCM.AddMenu("Einzahlung erstellen", "Einz");
                         mCM.AddMenu("Auszahlung erstellen", "Ausz");
                     }
                 if (R.IsOnlineKonto) mCM.AddMenu("Konto-Abfrage einstellen", "abfrage");
                 // The rate entry appears under the same rule AddKonten uses for converting: any
                 // three-letter currency other than EUR.
                 if (R.Währung != "EUR" && R.Währung.Length == 3)
                 {
                     mCM.AddSeparator();
                     mCM.AddMenu("Umrechnungskurs eingeben", "Kurs");
                 }
                 mCM.AddSeparator();
                 mCM.AddMenu("Inhalt des aktuellen Felds kopieren", "strgc", "Strg+C");

                 mCM.AddSeparator();

                 // The grouping entry is always added, and the flag decides whether it is usable.
                 bool isGruppeAllowed = MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.KontenGruppieren);
                 mCM.AddMenu("IBAN in Zwischenablage kopieren", "iban");
                 mCM.AddMenu("BIC in Zwischenablage kopieren", "bic");
                 mCM.AddSeparator();
                 
                 mCM.AddMenu("Kontenverwaltung", "verwalt");
                 mCM.AddMenu("Sichtbare Konten wählen", "sichtbar");
                 mCM.AddMenu("Konten gruppieren (ab Business-Version)", "gruppe", isGruppeAllowed);
                 mCM.AddSeparator();
                 mCM.AddMenu("Tabelle als csv exportieren", "export");
                 // Attaching the menu to the grid and opening it shows it without waiting for the
                 // DataGrid's own right-click handling.
                 aGrid.ContextMenu = mCM.GetContextMenu;
                 aGrid.ContextMenu.IsOpen = true;

             }

        }

        /// <summary>
        /// Stores one account flag bit in the list entry, in the row and in the Konten table. bAdd
        /// true means the option is on, which clears the bit; bAdd false sets it. The mask (2
        /// &lt;&lt; 23) - 1 - iFlag equals 16777215 - iFlag, so it keeps the low 24 bits except
        /// iFlag. Example: flags 37 with iFlag 4 and bAdd true gives 33; flags 33 with bAdd false
        /// gives 37.
        /// </summary>
        private void UpdateKontoFlag(int iFlag, bool bAdd, clsKonto cls)
        {
            int ID = cls.ID;
            int iInd = cls.Flag;
            if (!bAdd) iInd |= iFlag;
            else
                iInd &= (2 << 23) - 1 - iFlag;
            
            // cls.Index is the account's position in mKontoliste at the last rebuild, so the list
            // entry and the row stay in step.
            mKontoliste[cls.Index].KontoFlags = iInd;
            cls.Flag = iInd;
            // The statement is built from two integers, the new flags and the account ID.
            mDB.Execute("Update Konten set Flags = " + iInd + " where ID = " + ID);
        }
        #endregion Popup

        /// <summary>
        /// The column layout is also saved when the control is unloaded, not only after a resize
        /// click.
        /// </summary>
        private void MibelixGridBase_Unloaded(object sender, RoutedEventArgs e)
        {
            SaveColumns();
        }

        /// <summary>
        /// A selection change during a retrieval press is ignored; otherwise it is recorded for the
        /// mouse-up, and after arrow-key navigation the row's event is raised immediately.
        /// </summary>
        private void aGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (bAbruf) return;
            bSelectionChanged = true;
            if (_doInvokeKeyDown)
            {
                int row;
                string sKey = GetKey(out row);
                if (sKey != "") GridClicked?.Invoke(sKey, row);
                _doInvokeKeyDown = false;
            }
        }

        #region Suchen/Export
        /// <summary>
        /// Opens the search dialog, which calls CallBackKonten for each search step.
        /// </summary>
        public void SearchKonten()
        {
            frmSuche dlg = new frmSuche(new frmSuche.CallbackDelegate(CallBackKonten));
            dlg.ShowDialog();
        }
        /// <summary>
        /// Searches account names from mSucheRow onward and selects, scrolls to and focuses the
        /// first hit. Totals rows are searched too. Example: rows "Giro", "Spar", "Giro 2" and the
        /// text "giro": the first call hits row 0 and sets the start to 1, the next call hits row 2
        /// and sets it to 3, and a third call returns false until FromStart resets it.
        /// </summary>
        public bool CallBackKonten(bool CaseSensitive, string Text, bool FromStart)
        {
            if (FromStart)
            {
                mSucheRow = 0;
            }

            // The exit text from the dialog closes the search state and ends the search.
            if (Text == Global.EXIT_SUCHE)
            {
                bSucheOpen = false;
                _frmSuche = null;
                return false;
            }

            // Case-insensitive search upper-cases both the search text and each name before
            // comparing.
            if (!CaseSensitive) Text = Text.ToUpper();

            int cnt = _konten.Count;
            string sKonto = "";
            var cls = new clsKonto();
            
            for (var i = mSucheRow; i < cnt; i++)
            {
                cls = _konten[i];
                sKonto = CaseSensitive ? cls.Kontoname : cls.Kontoname.ToUpper();

                if (sKonto.IndexOf(Text) > -1)
                {
                    mSucheRow = i + 1;
                    object v = mGrid.Items[i];
                    mGrid.SelectedItem = cls;
                    mGrid.ScrollIntoView(v);
                    // Moves keyboard focus on from the found row's container, so that further keys
                    // act on the grid.
                    DataGridRow dataGridRow = (DataGridRow)mGrid.ItemContainerGenerator.ContainerFromIndex(i);
                    dataGridRow.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Asks for a target file, starting in the last export folder, confirms overwriting, writes
        /// the rows and remembers the folder after a successful export. Cancel and a refused
        /// overwrite return false, and an exception is shown and returns false.
        /// </summary>
        public bool ExportCSV()
        {
            try
            {
                string sPath = "";
                Serialiser = MibelixOption.Serializer;
                if (Serialiser != null) sPath = Serialiser.CurUser.Option.Setting.ExCSVPath;

                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.DefaultExt = ".csv";
                saveFileDialog.Filter = "CSV Dateien (*.csv)|*.csv|Alle Dateien (*.*)|*.*";

                if (sPath.Length > 0) saveFileDialog.InitialDirectory = sPath;
                // An empty or missing folder falls back to the process's current directory.
                if (!System.IO.Directory.Exists(saveFileDialog.InitialDirectory))
                    saveFileDialog.InitialDirectory = System.IO.Directory.GetCurrentDirectory();

                saveFileDialog.CheckFileExists = false;

                if (saveFileDialog.ShowDialog() != true)
                {
                    return false;
                }
                // The dialog is set not to require an existing file, so an overwrite is confirmed
                // here.
                if (System.IO.File.Exists(saveFileDialog.FileName))
                {
                    if (MessageBox.Show("Die Datei '" + saveFileDialog.FileName + "' existiert bereits!\r\nSoll Sie überschrieben werden?", "Export", MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                        MessageBoxResult.No) return false;
                }

                bool wasExported = SaveGridToFile(saveFileDialog.FileName);

                if (wasExported)
                {
                    MessageBox.Show("Die Datei '" + saveFileDialog.FileName + "' wurde erfolgreich erstellt.", "CSV Export", MessageBoxButton.OK, MessageBoxImage.Information);
                    // The folder is stored only after a successful write, so the next export
                    // starts there.
                    if (Serialiser != null) Serialiser.CurUser.Option.Setting.ExCSVPath = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(MibelixGridBase.FEHLER + ex.ToString(), "Export in CSV Format", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes one semicolon-separated line per row, totals rows included, in the system's
        /// default ANSI encoding, and overwrites any existing file. Errors are shown and return
        /// false.
        /// </summary>
        private bool SaveGridToFile(string sFilename)
        {
            string line = "";
            try
            {
                System.IO.StreamWriter w = new System.IO.StreamWriter(sFilename, false, System.Text.Encoding.Default);
                if (w == null) return false;

                // The header names four fields, and each data line fills the same four positions.
                w.WriteLine("Konto;Stand;Saldo;Währung");
                foreach (clsKonto cls in _konten)
                {
                    line = cls.Kontoname + ";";
                    line = line + MibelixProcs.ConvHbci2DateString(cls.Stand) + ";";
                    // A hidden balance leaves the balance and currency fields empty, so the line
                    // still has four fields.
                    if (cls.SaldoShow == Global.BETRAG_NO_SHOW)
                    {
                        line += ";;";
                    }
                    else
                    {
                        // The converted value used for the totals is written here, so a foreign
                        // account with a stored rate is labelled with EUR.
                        line = line + MibelixProcs.FormatBetragOut(cls.Saldo) + ";";
                        line += (cls.Währung != "EUR" && cls.Währung.Length == 3 && Serialiser.Kurs(cls.Währung) != 0) ? "EUR" : cls.Währung;
                    }
                    w.WriteLine(line);
                }
                w.Close();

            }
            catch (Exception ex)
            {
                MessageBox.Show(MibelixGridBase.FEHLER + ex.ToString(), "SaveKontenToFile", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }
        #endregion Suchen/Export

        /// <summary>
        /// Delete triggers the base class's delete action, and the base key handling then decides
        /// whether the key counts as handled.
        /// </summary>
        private void MibelixGridBase_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Delete) OnHotKeyDelete();
            if (DoPreviewKeyDown(sender, e))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// mRow is the index stored by the last IsKtoRow call; the menu opens for any row before
        /// the last one, so the grand-total row gets no menu from its image.
        /// </summary>
        private void MibelixImage_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (mRow < aGrid.Items.Count - 1)
            {
                ShowPopup();
                if (!IsKtoRow(sender, e.OriginalSource as DependencyObject)) return;
                int row;
                string sKey = GetKey(out row);
                GridClicked?.Invoke("ums", row);
                ResizeAktualisieren();
            }
        }

        /// <summary>
        /// Only acts when the last stored row index is the grand-total row.
        /// </summary>
        private void txtSaldo_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (mRow == aGrid.Items.Count - 1)
            {
                // The sender is an MibelixGridTextBlock, so this cast to TextBox gives null unless
                // that type derives from TextBox.
                TextBox txt = sender as TextBox;
                if (txt != null) txt.SelectAll();
            }
        }
       
        private void aGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Marks that the next left mouse-up came from a press on a grid text block, which is the
        /// condition for opening the action menu.
        /// </summary>
        private void MibelixGridTextBlock_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bShowPopup = true;
        }

        /// <summary>
        /// Ctrl+F opens the search, F3 continues an open search, and Up or Down arms the selection
        /// handler to raise the new row's event.
        /// </summary>
        private void aGrid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyboardDevice.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || e.KeyboardDevice.IsKeyDown(System.Windows.Input.Key.RightCtrl))
            {
                switch (e.Key)
                {
                    case Key.F:
                        {
                            SearchKonten();
                            break;
                        }

                    default:
                        break;
                }
            }
            else
                if (e.Key == Key.F3)
                {
                    // F3 continues only while a search dialog is open.
                    if (bSucheOpen && _frmSuche != null)
                    {
                        _frmSuche.Weitersuchen();
                    }
                }
            else
                    if (e.Key == Key.Down || e.Key == Key.Up)
                    {
                        _doInvokeKeyDown = true;
                    }
        }
       
    }
}
