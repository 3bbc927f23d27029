/*
 * Manages the evaluation page, where tab 0 of tcAusw lists the saved evaluations from the Daten
 * table in grdGespAusw and every other tab shows one open evaluation. Each open evaluation has
 * three parts kept at matching positions: a button in spTB at index i, a tab at tcAusw index i,
 * and its AuswData in the shared list clsAuswertung.gListAusw at index i - 1.
 * clsAuswertung.gAktAusw holds the current tab index and mAktAuswData its data, so both must be
 * updated whenever a tab is added, selected or closed. Opening runs through AddAuswertung,
 * AddAuswertungToList, AddAuswertungToToolBar and AddAuswertungToTabControl. Saving runs through
 * Save into SaveLoadedAuswertung or SaveNewAuswertung and ends in SaveAuswertung, which also
 * stores the splitter position in the record's Flag column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Mibelix.Syleno.Auswertung;
using Mibelix.Syleno.Controls;
using Mibelix.Syleno.Db;
using Mibelix.Syleno.Exe.Pages;
using Mibelix.Syleno.Exe.Forms;
using Mibelix.Syleno.Grids;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Print;
using Mibelix.Syleno.Procs;
using static Mibelix.Syleno.Option.MibelixOption;
using static Mibelix.Syleno.Auswertung.Global;

namespace Mibelix.Syleno.Exe.Pages { public partial class pageAuswertung : MibelixPageBase {

    /// <summary>
    /// Auswertung
    /// </summary>

    #region Declarations 

    private MibelixChart  mChart       = null;
    /// <summary>
    /// Data of the evaluation currently shown; btnGespAusw_Click, AddAuswertung and
    /// DeleteAuswertung set it to gListAusw[gAktAusw - 1] so it matches the selected tab.
    /// </summary>
    private AuswData  mAktAuswData = null;
    /// <summary>
    /// Background of btnGespAusw, captured in Init; SetButtonColor uses it as the colour of every
    /// unselected button, and new buttons use it as their border.
    /// </summary>
    private Brush     brushSB;
    /// <summary>
    /// Grid row of the heading "Grafik auf der Übersichtsseite"; stays -1 until
    /// ZeigeGespAuswertungen meets a start evaluation, and DetailsGridLoaded paints that row grey.
    /// </summary>
    private int       mStartAuswertungRow = -1;
    /// <summary>
    /// Flips on every LinkClicked call, so only the first, third, fifth and later odd calls run an
    /// action.
    /// </summary>
    private bool      mbLinkClicked = false;
    /// <summary>
    /// Typ value of the Daten rows for the evaluations of the last session; SaveSitzung and
    /// SaveAuswertungenThisSitzung delete them, and LoadAuswertungLastSitzung loads one evaluation
    /// per row.
    /// </summary>
    private const    int DAT_TYP_SITZUNG_AUSW = 997;
    /// <summary>
    /// True only while DeleteAuswertung asks whether to save first; SaveAuswertung then leaves the
    /// button text and IsDirty alone because that tab is about to be removed.
    /// </summary>
    private bool      mbDelete = false;
    /// <summary>
    /// Name of the evaluation before EditAuswertung() opened its dialog; SaveLoadedAuswertung looks
    /// it up when the current name has no record, then clears it.
    /// </summary>
    private string    mName = "";
    /// <summary>
    /// Makes the Loaded handler restore the last session only once; Clear resets it so the next
    /// Loaded event restores again.
    /// </summary>
    private bool      mSitzungLoaded = false;
    /// <summary>
    /// Splitter position given to the next tab that is created; AddAuswertungToTabControl applies
    /// it only when it is above 0. Neu resets it to 0, while loading or editing a stored evaluation
    /// takes it from clsAuswertung.GetSplitterPos.
    /// </summary>
    private double    mSplitterPos = 0;


    #endregion

    #region Constructor

    public pageAuswertung() {

        // The controls are always built; they are only initialised while no evaluation is open,
        // otherwise only the stored tab index is selected.
        InitializeComponent();
        if (clsAuswertung.gListAusw.Count == 0) {
            Init();
            Global.pageAusw = this;
        }
        else tcAusw.SelectedIndex = clsAuswertung.gAktAusw;

    }


    #endregion

    #region Methods

    /// <summary>
    /// Hands the current User.Db to every open evaluation page; the `as` cast yields null for a tab
    /// that holds no MibelixAuswPage, and such tabs are skipped.
    /// </summary>
    public override void Aktualisiere() {

        foreach (TabItem ti in tcAusw.Items) {

            var page = ti.Content as MibelixAuswPage;

            if (page != null) page.DB = User.Db;

        }

    }

    // ubergibt Print-Request and MibelixGrid, das ben?igt wird
    public override void Drucken() {

        // Tab 0 prints the saved-evaluations grid in landscape with a fixed title; any other tab
        // prints the evaluation at gAktAusw.
        if (tcAusw.SelectedIndex == 0) {

            var printOpt = clsDruck.WähleDruckBereich(DruckModus.QUERFORMAT, grdGespAusw);

            if (!printOpt.Result) return;

            string [] sFooter = clsDruck.GetFooter();
            grdGespAusw.Druck(printOpt, new string[] { "Gespeicherte Auswertungen" }, null, sFooter, null );

        }
        else { 

            var ti   = (TabItem) tcAusw.Items[clsAuswertung.gAktAusw];
            var page = (MibelixAuswPage) ti.Content;

            // Image pages print straight away under the header title, without a print-range
            // dialog.
            if (page.IsImage()) {

              page.DruckImage(auswertung.ItemByKey("header").Title);

            }
            else {

                DruckOptionen printOpt = null;

                // The details view prints its details grid. Buchungen and Empfänger variants pass
                // KatGrid to the range dialog, and other variants open the dialog with no grid.
                if (page.Details) printOpt = clsDruck.WähleDruckBereich(DruckModus.QUERFORMAT, page.DetailsGrid);
                else {

                    if (mAktAuswData.Variante != eVariante.MIBELIX_BUCHUNGEN && mAktAuswData.Variante != eVariante.MIBELIX_EMPFAENGER
                       )
                    printOpt = clsDruck.WähleDruckBereich(DruckModus.QUERFORMAT);
                    else printOpt = clsDruck.WähleDruckBereich(DruckModus.QUERFORMAT, page.KatGrid);

                }

                // A false Result from the range dialog returns without printing.
                if (!printOpt.Result) return;

                string[] sFooter = clsDruck.GetFooter();
                page.Drucken(printOpt, sFooter);
            }

        }
    }

    public override void KontoChanged() {

    }

    /// <summary>
    /// Never blocks closing of the page.
    /// </summary>
    public override bool PageClosing() {

        return true;
    }

    public override void RefreshLayout() {

        // The bottom toolbar takes over the page background so it follows layout changes.
        tbUnten.Background = Background;
        grdGespAusw.Refresh();

        // Starts at 1 because tab 0 holds the grid and not an MibelixAuswPage.
        for (var i = 1; i < tcAusw.Items.Count; i++) {
            var ti   = (TabItem) tcAusw.Items[i];
            var page = (MibelixAuswPage)ti.Content;

            page.Refresh();
        }

    }

    /// <summary>
    /// Resets the page to the grid tab only: empties the shared list, removes every evaluation
    /// button and tab, and refills the grid. Any exception is swallowed (see the comment at the
    /// end).
    /// </summary>
    public void Clear() {

        try {

            clsAuswertung.gListAusw = new List<AuswData>();
            clsAuswertung.gAktAusw  = 0;

            if (spTB.Children.Count > 2) {

                // Walks backwards from Count - 2 to 1 so indices stay valid and the first and last
                // children of spTB are kept; with 5 children it removes 3, 2 and 1, leaving 2.
                for (var i = spTB.Children.Count - 2; i > 0; i--) {

                    spTB.Children.RemoveAt(i);
                }

            }

            // -1 marks that no evaluation tab is current; btnGespAusw_Click or AddAuswertung sets
            // a real index again.
            clsAuswertung.gAktAusw = -1;
            mAktAuswData = null;
            clsAuswertung.gListAusw.Clear();

            // Removes tabs from the end down to 1; tab 0, the grid, stays.
            for (var i = tcAusw.Items.Count - 1; i > 0; i--) {
                tcAusw.Items.RemoveAt(i);
            }

            ZeigeGespAuswertungen();

            mSitzungLoaded = false;

        } catch { /* needed if App closingdirectly after start */}
    }


    /// <summary>
    /// Runs only from the constructor while no evaluation is open, so the grid handlers are
    /// attached once per page built that way.
    /// </summary>
    public void Init() {

        brushSB = btnGespAusw.Background;
        btnGespAusw.BorderBrush = brushSB;
        
        clsAuswertung.gAusCol      = new List<string>();
        clsAuswertung.gAusName     = new List<string>();
        clsAuswertung.gGeladeneAusw = new List<string>();
        grdGespAusw.GridLoaded += new MibelixDataGrid.GridLoadedEventHandler(DetailsGridLoaded);
        grdGespAusw.LinkClicked += new MibelixDataGrid.GridLinkClickEventHandler(grdGespAusw_LinkClicked);
        grdGespAusw.GridAfterEdit  += new MibelixDataGrid.GridAfterEditEventHandler(grdAfterEdit);

        auswertung.Init(sp);
        FillToolBar();
        // Saving stays disabled until an evaluation tab is selected or added.
        tbUnten.Button("save").IsEnabled = false;

        ZeigeGespAuswertungen();
        // Highlights button 0, the grid button, because the grid tab is shown first.
        SetButtonColor(0);

    }

    /// <summary>
    /// With the session option on, the open evaluations are recorded; otherwise the session rows
    /// are deleted. Emptying gListAusw and Global.pageAusw afterwards makes the next constructor
    /// run Init again.
    /// </summary>
    public void SaveSitzung() {

        if (MibelixOption.Flag.AuswSitzungSave) SaveAuswertungenThisSitzung();
        else User.Db.Execute("Delete from Daten where Typ = " + DAT_TYP_SITZUNG_AUSW);

        clsAuswertung.gListAusw = new List<AuswData>();
        Global.pageAusw = null;
    }

    public void ReloadDatabase() {

        // graphische Oberfläche behalten  aber neue Datenbank reinreichen
        for (int i = 0; i < clsAuswertung.gListAusw.Count; i++) {

            // Tab 0 holds the saved-evaluations grid, so gListAusw[i] sits in tab i + 1.
            var ti   = (TabItem)tcAusw.Items[i + 1];
            var page = (MibelixAuswPage)ti.Content;
            if (page != null) {

                page.DB = User.Db;
            }


        }

    }

    /// <summary>
    /// Doubles every single quote so a name can go into a quoted SQL literal; null becomes "".
    /// Example: O'Neil becomes O''Neil.
    /// </summary>
    private static string SqlText(string sText) {

        return (sText ?? "").Replace("'", "''");

    }

    #region GespAuswertungen
        private void grdGespAusw_GridClicked(int Row, int ID) {
            // The row data is the record ID, positive for standard and negative for start
            // evaluations; rows without row data give 0 and disable change and delete.
            bool bEditable = Math.Abs(ID) > 0;

            tbUnten.Button("change").IsEnabled = bEditable;
            tbUnten.Button("delete").IsEnabled = bEditable;

        }

        private void grdGespAusw_GridDblClicked(int Row, int ID) {

            // Only positive IDs open, so a double-click on a start evaluation (negative ID) does
            // nothing.
            if (ID > 0) LoadAuswertung(ID);

        } 

        private void grdGespAusw_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent) {
            ShowPopup(key, clickEvent);
        }

        private void grdGespAusw_LinkClicked(int row, int col, int ID, string action) {

            if (mbLinkClicked) {

                mbLinkClicked = false;

            }
            else {

                mbLinkClicked = true;

                // Math.Abs lets the link columns open or edit start evaluations as well as
                // standard ones.
                switch (action) {

                    case "Öffnen":
                        LoadAuswertung(Math.Abs(ID));
                        break;
                    case "Ändern":
                        EditAuswertung (Math.Abs(ID));
                        break;

                }
            }
        }

        /// <summary>
        /// Commits a rename typed into column 0. Any Daten row with the new title blocks it, and
        /// the old title is then written back into the cell.
        /// </summary>
        private void grdAfterEdit(int row, int col, string sNewName) {

            bool NameExists = false;

            // The title check covers every Typ in Daten, not only evaluation records.
            using (var rs = new RecordSet("Select * from Daten where Titel = '" + SqlText(sNewName) + "'", User.Db)) {

                rs.MoveFirst();

                if (!rs.EOF) {
                    MessageBox.Show("Eine Auswertung mit dem Namen '" + sNewName + "' existiert bereits. ", 
                        "Auswertung umbenennen", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    NameExists = true;
                }
            }

            // Name in RecordSet setzen; start evaluations carry a negative row ID.
            int id = Math.Abs(grdGespAusw.GetRowData(row));

            using (var rs = new RecordSet("Select * from Daten where ID = " + id, User.Db)) {

                rs.MoveFirst();

                if (!rs.EOF) {

                    // On a name clash the stored title is restored into the grid cell and nothing
                    // is written.
                    if (NameExists) {
                        grdGespAusw.SetText(row, 0, rs.GetValue("Titel"));
                        return;
                    };

                    var auswertung = rs.GetValue("Daten");

                    // Daten holds fields separated by '\0' with the name first; only that field
                    // and the Titel column change, and an empty Daten leaves the record untouched.
                    if (!string.IsNullOrEmpty(auswertung)) {

                        string[] str = auswertung.Split('\0');

                        str[0] = sNewName;
                        rs.SetValue("Daten", string.Join("\0", str));
                        rs.SetValue("Titel", sNewName);
                        rs.Update();
                    }
                }

            }

        }

        /// <summary>
        /// Andere Auswertungen anzeigen/ Öffnen
        /// </summary>
        private void btnGespAusw_Click(object sender, RoutedEventArgs e) {

            // A null sender (as passed by DeleteAuswertung) keeps iTag at 0, so the grid tab is
            // shown.
            short iTag = 0;

            if (sender != null) {

                MibelixButton button = (MibelixButton)sender;
                if (button == null) return;

                // Tag is an int when the button is created and a string after RetagButtons;
                // ToString and TryParse read both, and a failed parse leaves 0 (grid).
                Int16.TryParse(button.Tag.ToString(), out iTag);
            }

            // Grid view: change and delete are re-enabled from the current grid row, and closing
            // is hidden.
            if (iTag < 1) {

                tcAusw.SelectedIndex = 0;

                auswertung.ItemByKey("header").Title = "Gespeicherte Auswertungen";

                tbUnten.Button("delete").Visibility = Visibility.Visible;
                tbUnten.Button("cancel").Visibility = Visibility.Collapsed;
                tbUnten.Button("save").IsEnabled = false;
                grdGespAusw_GridClicked(grdGespAusw.Row, grdGespAusw.GetRowData(grdGespAusw.Row));
            }
            else {

                // The button's tag equals its tab index, and that tab's data sits at
                // gListAusw[iTag - 1].
                clsAuswertung.gAktAusw = iTag;

                tcAusw.SelectedIndex = iTag;
                // The header shows the button's tooltip, which holds the variant text of that
                // evaluation.
                auswertung.ItemByKey("header").Title = (spTB.Children[iTag] as MibelixButton).ToolTip.ToString();
                mAktAuswData = clsAuswertung.gListAusw[clsAuswertung.gAktAusw - 1];
                tbUnten.Button("delete").Visibility = Visibility.Collapsed;
                tbUnten.Button("cancel").Visibility = Visibility.Visible;
                tbUnten.Button("save").IsEnabled = true;
                tbUnten.Button("change").IsEnabled = true;
                tbUnten.Button("delete").IsEnabled = true;
            }
            SetButtonColor(iTag);

        }
        #endregion

        private void btnAdd_Click(object sender, RoutedEventArgs e) {

            Neu();
        }

        #region tbUnten

        private void tbUnten_Click(string key) {

            switch (key) {

                case "neu":
                    Neu();
                    break;
                case "change":

                    // The timer is stopped while the edit dialog is open and restarted afterwards.
                    clsTimer.Stop();  // hatte ewig mir wurscht gedauert

                    // On the grid tab the selected stored record is edited and opened; on an
                    // evaluation tab the open evaluation is edited in place.
                    if (tcAusw.SelectedIndex == 0) {

                        var id = Math.Abs(grdGespAusw.GetRowData(grdGespAusw.Row));
                        EditAuswertung (id);
                    }
                    else EditAuswertung ();

                    clsTimer.Start();
                    break;
                case "save":
                    Save();
                    break;
                case "delete":
                    Delete();
                    break;
                case "cancel":
                    // "cancel" is the Schließen button; Delete(true) closes the tab without a
                    // confirmation when the evaluation is neither changed nor loaded.
                    Delete(true);
                    break;
                case "zusatz":
                    break;
            }

        }

        /// <summary>
        /// bGesp selects the menu for the saved-evaluations grid or for an evaluation tab, and
        /// bGrid selects whether the menu is attached to the grid or page or to the bottom toolbar.
        /// </summary>
        private void ShowPopup(string key, MibelixContextMenu.PopupClickEvent clickEvent, bool bGrid = true, bool bGesp = true, bool Details = false) {

            var aMenu          = new MibelixContextMenu(clickEvent);
            // On an evaluation tab CanBeStartAuswertung always returns true, because it then
            // checks an empty string.
            bool bStartAllowed = CanBeStartAuswertung(bGesp);

            if (bGesp) {

                bool bMultiSelect = grdGespAusw.SelectedRows.Count > 1;

                aMenu.AddMenu("Öffnen", "load", !bMultiSelect);
                aMenu.AddMenu("Löschen", "delete");
                aMenu.AddMenu("Umbenennen", "rename", !bMultiSelect);

                // A positive row data value marks a standard evaluation, which can become a start
                // one if its name allows; every other row is offered the change back to standard.
                if (grdGespAusw.GetRowData(grdGespAusw.Row) > 0 & bStartAllowed) 
                     aMenu.AddMenu("In Startauswertung umwandeln", "saveStart", !bMultiSelect);
                else aMenu.AddMenu("In Standardauswertung umwandeln", "saveStandard", !bMultiSelect);

                if (bGrid) grdGespAusw.CtxMenu = aMenu.GetContextMenu;
                else tbUnten.SetContextMenu(aMenu.GetContextMenu);
            }
            else {

                aMenu.AddMenu("Neue Auswertung", "new");
                if (clsAuswertung.gListAusw.Count > 0) aMenu.AddMenu("Auswertung speichern", "save");
                if (bStartAllowed) aMenu.AddMenu("Als Startauswertung speichern", "saveStart");
                if (tcAusw.SelectedIndex == 0 ) aMenu.AddMenu("Auswertung laden", "load2");

                // With evaluations open, a "close" submenu gets one entry per evaluation button,
                // keyed "close_" plus the button index, which PopupClick turns back into a tab
                // index.
                if (spTB.Children.Count > 2) {
                    aMenu.AddSeparator();

                    var mi = aMenu.AddMenu("Auswertung schließen", "close");

                    for (int i = 1; i < spTB.Children.Count - 1; i++) {

                        MibelixButton btn = (MibelixButton)spTB.Children[i];
                        aMenu.AddMenu(mi, btn.Content.ToString(), "close_" + i ); 
                    }

               }
                aMenu.AddSeparator();

                // Details comes from a page popup; otherwise the detail and move entries are
                // offered only for Buchungen, Empfänger and Umsätze variants.
                if (Details) {

                    aMenu.AddMenu("Umsatz-Details", "details");
                    aMenu.AddSeparator();
                    aMenu.AddMenu("Umsatz verschieben", "verschieben");
                    aMenu.AddSeparator();

                }
                else if (!bGesp) {

                    // Reads mAktAuswData, so an evaluation must be current when this menu is
                    // built.
                    if (mAktAuswData.Variante == eVariante.MIBELIX_BUCHUNGEN || mAktAuswData.Variante == eVariante.MIBELIX_EMPFAENGER
                        || mAktAuswData.Variante == eVariante.MIBELIX_UMSAETZE) {

                        aMenu.AddMenu("Umsatz-Details", "details");
                        aMenu.AddSeparator();
                        aMenu.AddMenu("Umsatz verschieben", "verschieben");
                        aMenu.AddSeparator();
                    }
                }

                aMenu.AddMenu("Tabelle als csv exportieren", "csv");
                aMenu.AddSeparator();

                if (MibelixOption.IsAllowed(mibelixFunctions.AuswProfi, false)) {

                    aMenu.AddMenu("Grafikfarbe zuordnen", "farbe");
                    aMenu.AddSeparator();
                }

                aMenu.AddMenu("Drucken", "druck");

                // In grid mode the menu is handed to the current evaluation page, which shows it
                // itself.
                if (bGrid) {

                    var ti   = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
                    var page = (MibelixAuswPage)ti.Content;
                    bool bShow = page.IsImage();

                    page.ShowPopup(aMenu.GetContextMenu);

                } else tbUnten.SetContextMenu(aMenu.GetContextMenu);

            }

        }

        /// <summary>
        /// Routes menu keys from grid, toolbar, page and chart popups; "saveStart" calls
        /// Save(false) so the record is saved as a start evaluation.
        /// </summary>
        private void PopupClick(string key) {

            switch (key) {

                case "load":
                    LoadAuswertung(Math.Abs(grdGespAusw.GetRowData(grdGespAusw.Row)));
                    break;
                case "delete":
                    Delete();
                    break;
                case "rename":
                    Rename();
                    break;

                case "saveStart":
                    Save(false);
                    break;
                case "saveStandard":
                    Save();
                    break;


                case "new":
                    Neu();
                    break;
                case "save":
                    Save();
                    break;
                case "load2":
                    Reload();
                    break;
                case "druck":
                    Drucken();
                    break;
                case "csv":
                    ExportCSV();
                    break;
                case "farbe":
                    ShowColors();
                    break;
                case "details":
                    ShowUmsDetails();
                    break;
                case "verschieben":
                    Verschieben();
                    break;

                default:

                    // Keys "close_N" close tab N; for example "close_3" gives Substring(6) = "3"
                    // and closes tab 3.
                    if (key.IndexOf("close_") > -1) {

                        int id = 0;

                        if (int.TryParse (key.Substring(6), out id)) {

                            DeleteAuswertung (id);

                        }
                    }

                    break;

            }

        }

        /// <summary>
        /// Stores the new splitter position of the current evaluation in the Flag column of its
        /// record, only when the evaluation is stored (ID &gt; 0) and some evaluation is open.
        /// </summary>
        private void SplitterDragCompleted (double dH) {

            if (clsAuswertung.gListAusw.Count < 1) return;

            AuswData aData = clsAuswertung.gListAusw[clsAuswertung.gAktAusw - 1];

            if (aData.ID > 0) {

                TabItem ti   = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
                var page = (MibelixAuswPage)ti.Content;

                if (page != null) {

                    // Convert.ToInt32 rounds to the nearest integer with halves to even, so 150.5
                    // is stored as 150 and 151.5 as 152.
                    int nFlag = Convert.ToInt32(dH);
                    User.Db.Execute("update Daten set Flag = " + nFlag + " where ID = " + aData.ID);

                }

            }

        }

    #endregion

    #region Toolbar 

    private void FillToolBar() {

        tbUnten.Add("_Neu", "neu", "neu_auftrag");
        tbUnten.Add("_Ändern", "change", "Edit");
        tbUnten.Add("_Speichern", "save", "speichern");
        tbUnten.Add("_Löschen", "delete");

        tbUnten.Add("Schließen", "cancel");
        tbUnten.AddPopup("_Mehr...", "zusatz");

        // The close button stays hidden until an evaluation tab is opened.
        tbUnten.Button("cancel").Visibility = Visibility.Collapsed;
    }

    private void tbUnten_Popup(string key, MibelixContextMenu.PopupClickEvent clickEvent) {
        
       // bGrid false attaches the menu to the toolbar; on tab 0 the saved-evaluations menu is
       // built.
       ShowPopup(key, clickEvent, false, tcAusw.SelectedIndex == 0);

    }

    #endregion

    #region Details Grid

    void DetailsGridLoaded() {

        // Runs after the grid loads, because the row colour can only be set once the rows exist.
        if (mStartAuswertungRow > -1) grdGespAusw.SetRowBackgroundColor(mStartAuswertungRow, Brushes.LightGray, true );

    }

        #endregion

    #region Auswertungen 
        /// <summary>
        /// Fills grdGespAusw from the Daten records of both evaluation types, sorted by Typ and
        /// then Titel. Any exception stops filling silently and leaves the rows written so far.
        /// </summary>
        private void ZeigeGespAuswertungen() {

            try {
                int    iRow = 0;
                string sDaten = "";
                string sDatenUpper = "";
                bool   bFirst = true;
                bool   bStartAus = false;


                grdGespAusw.Init(MibelixGridBase.eModus.Auswertung);

                string sSql = "SELECT * FROM Daten WHERE Typ = " + (int)EDatenTyp.AuswertungLocal
                            + " or Typ = " + (int)EDatenTyp.StartAuswertungLocal
                            + " order by Typ, Titel";


                using (RecordSet rs = new RecordSet(sSql, User.Db)) {

                    rs.MoveFirst();
                    while (!rs.EOF) {

                        sDaten = rs.GetValue("Daten");
                        sDatenUpper = sDaten.ToUpper();

                        if (!string.IsNullOrEmpty(sDaten)) {

                            // The upper-case copy is split but not read afterwards.
                            string[] sAuswStr      = sDaten.Split('\0');
                            string [] sAuswStrUpper = sDatenUpper.Split('\0');

                            // Records with 10 or fewer '\0'-separated fields are skipped, because
                            // fields up to index 10 are read below.
                            if (sAuswStr.Length > 10) {

                                if (bFirst) {
                                    grdGespAusw.Rows = iRow + 1;

                                    // Before a start evaluation a blank row (column 7 "1") and the
                                    // heading row (column 7 "2") are added; neither gets row data.
                                    if (rs.GetLong("Typ") == (int)EDatenTyp.StartAuswertungLocal && !bStartAus) {

                                        grdGespAusw.SetText(iRow, 0, ""); // zeile als grafische Kennzeichnung der neuen Reihe
                                        grdGespAusw.SetText(iRow, 7, "1");

                                        iRow++;
                                        grdGespAusw.Rows = iRow + 1;
                                        grdGespAusw.SetText(iRow, 0, "Grafik auf der Übersichtsseite");
                                        grdGespAusw.SetText(iRow, 7, "2");

                                        mStartAuswertungRow = iRow;

                                        iRow++;
                                        grdGespAusw.Rows = iRow + 1;
                                    }

                                }

                                // Field 0 is the name, 2 the variant, 3 the summary, 9, 4 and 5
                                // the period and 10 the account; clsAuswertung turns each into
                                // display text.
                                grdGespAusw.SetText(iRow, 0, sAuswStr[0]);
                                grdGespAusw.SetText(iRow, 1, "öffnen");
                                grdGespAusw.SetText(iRow, 2, "ändern");
                                grdGespAusw.SetText(iRow, 3, clsAuswertung.GetKonto(sAuswStr[10]));
                                grdGespAusw.SetText(iRow, 4, clsAuswertung.GetVariant(sAuswStr[2]));
                                grdGespAusw.SetText(iRow, 5, clsAuswertung.GetZusammenfassung(sAuswStr[3]));
                                grdGespAusw.SetText(iRow, 6, clsAuswertung.GetZeitraum(sAuswStr[9], sAuswStr[4], sAuswStr[5]));

                                // Start evaluations get marker "3" and a negated ID, standard ones
                                // marker "0" and the plain ID; callers use the sign to tell them
                                // apart and Math.Abs to get the record.
                                if (rs.GetLong("Typ") == (int)EDatenTyp.StartAuswertungLocal) {

                                    grdGespAusw.SetText(iRow, 7, "3");
                                    grdGespAusw.SetRowData(iRow, -rs.GetLong("ID"));
                                }
                                else {

                                    grdGespAusw.SetText(iRow, 7, "0");
                                    grdGespAusw.SetRowData(iRow, rs.GetLong("ID"));
                                }


                                iRow++;
                            }
                        }

                        rs.MoveNext();
                    }
                }
                // Hands the filled rows to the grid and selects row 0.
                grdGespAusw.SetItemSource(false);
                grdGespAusw.Row = 0;
            }
            catch {

            }
        }

        #endregion

        #region clsAuswertung 

    /// <summary>
    /// Shows the dialog for a new evaluation and opens it in a new tab on OK. The timer stays
    /// stopped while the dialog is open.
    /// </summary>
    private void Neu() {

        try {

            clsTimer.Stop();

            MibelixAuswertung ausw = new MibelixAuswertung(User.Db, User.Konten);
            ausw.ShowDialog();

            bool bOk = ausw.Result;

            if (bOk) {

                // A new evaluation has no stored splitter position, so the tab keeps its default.
                mSplitterPos = 0;
                AddAuswertung(ausw);

                tbUnten.Button("delete").Visibility = Visibility.Collapsed;
                tbUnten.Button("cancel").Visibility = Visibility.Visible;
            }

            ausw.Close();

        }

        catch {
            // bei leerer Datenbank gibt es eine Exception wenn man neu anlegen drückt
            // aber die vorhandene Datenbank nicht neu lädt

        }

        clsTimer.Start();
    }

    private void AddAuswertung(MibelixAuswertung ausw) {

        mChart = ausw.GetChart();
        mAktAuswData = ausw.AuswertungData;

        if (string.IsNullOrEmpty(mAktAuswData.VariantenString)) mAktAuswData.VariantenString = ausw.AuswertungData.VariantenString;

        // AddAuswertungToList returns a 1-based tab index; for an evaluation that is already open
        // it returns the existing tab and adds nothing.
        clsAuswertung.gAktAusw = AddAuswertungToList(ausw);
        // Re-read from the list so that, for an already-open evaluation, the existing data becomes
        // current rather than the dialog's copy.
        mAktAuswData = clsAuswertung.gListAusw[clsAuswertung.gAktAusw - 1];

        tcAusw.SelectedIndex = clsAuswertung.gAktAusw;
        auswertung.ItemByKey("header").Title = ausw.AuswertungData.VariantenString;
        tbUnten.Button("save").IsEnabled = true;

    }

    private void AddAuswertungToToolBar(MibelixAuswertung ausw, int Index) {

        MibelixButton btn = new MibelixButton();
        btn.Content = ausw.AuswertungData.Name;
        btn.ToolTip = ausw.AuswertungData.VariantenString;
        btn.Margin  = new Thickness(1, 0, 0, 0);
        btn.BorderThickness = new Thickness(0, 0, 0, 0);
        btn.Height = 25;
        btn.Width = 160;
        // The tag is the tab index that btnGespAusw_Click selects.
        btn.Tag = Index;
        btn.Style = (Style)FindResource("AuswertungSelectedStyle");
        btn.Click += new RoutedEventHandler(btnGespAusw_Click);

        btn.BorderBrush = brushSB;

        // The button goes in at the same index as its tab, keeping buttons and tabs aligned.
        spTB.Children.Insert(Index, btn);
        ResizeButtons();

        AddAuswertungToTabControl(ausw, Index);
        SetButtonColor(Index);

    }

    /// <summary>
    /// Searches the open evaluations for one with the same VariantenString and AuswahlIDs and
    /// returns its 1-based index; otherwise it appends the data and creates button and tab at Count
    /// + 1.
    /// </summary>
    private int AddAuswertungToList(MibelixAuswertung ausw) {

        int i = 0;

        foreach (AuswData aData in clsAuswertung.gListAusw) {
            i++;

            // Example: with two evaluations open, a third that matches the second returns 2 and
            // only the header changes.
            if (aData.VariantenString == ausw.AuswertungData.VariantenString) {
                if (aData.AuswahlIDs == ausw.AuswertungData.AuswahlIDs) {

                    auswertung.ItemByKey("header").Title = (spTB.Children[i] as MibelixButton).ToolTip.ToString();

                    return i;

                }

            }

        }

        // hier neu
        i++;

        // und der Name ist leer
        if (string.IsNullOrEmpty(ausw.AuswertungData.Name.Trim())) 
            ausw.AuswertungData.Name = "Neue Auswertung " + i;

        // A new evaluation with an empty name got "Neue Auswertung " plus its index above, e.g.
        // "Neue Auswertung 3" as third open evaluation.
        mChart = ausw.GetChart();
        clsAuswertung.gListAusw.Add(ausw.AuswertungData);

        AddAuswertungToToolBar(ausw, i);   // hinzu zu toolbar

        return i;
    }

    private void AddAuswertungToTabControl(MibelixAuswertung ausw, int Index) {

        var newTab = new TabItem();

        // The page keeps Index so its AuswertungChanged event can name the button whose tooltip to
        // update.
        var page = new MibelixAuswPage (mChart, ausw.Data, ausw.AuswertungData, Index, User.Konten, User.Kategorien, ausw.GetChartData);
        page.DB = User.Db;

        page.ShowDetailsTopCell();

        // Page and chart events feed back into this page: tooltip updates, detail views, popups,
        // menu clicks and splitter storage.
        page.AuswertungChanged    += new MibelixAuswPage.AuswertungChangedEventHandler(AuswertungChanged);
        page.ShowUmsDetails       += new MibelixAuswPage.ShowUmsDetailsEventHandler(ShowUmsDetails);
        page.Popup                += new MibelixAuswPage.PopupDel(ShowAuswertungPopup);
        page.PopupClick           += new MibelixAuswPage.PopupClickEvent(PopupClick);
        page.SplitterDragCompleted+= new MibelixAuswPage.SplitterDragCompletedEventHandler(SplitterDragCompleted);

        page.Chart.ChartPopup      += new MibelixChart.ChartPopupDel(ShowAuswertungPopup);
        page.Chart.ChartPopupClick += new MibelixChart.ChartPopupClickEvent(PopupClick);

        // Only a stored position above 0 overrides the page's default splitter.
        if (mSplitterPos > 0) page.SplitterPos = mSplitterPos;

        newTab.Content = page;
        tcAusw.Items.Insert(Index, newTab);
    }

    /// <summary>
    /// Highlights the button at tag with a white background and a border and resets the rest; the
    /// last child of spTB is never touched.
    /// </summary>
    private void SetButtonColor(int tag) {

        for (int i = 0; i < spTB.Children.Count - 1; i++) {

            MibelixButton button = spTB.Children[i] as MibelixButton;

            /// only for CA1062 warning
            if (button != null) {

                if (i == tag) {

                    button.Background = Brushes.White;
                    button.BorderThickness = new Thickness(1);

                }
                else {
                    button.Background = brushSB;
                    button.BorderThickness = new Thickness(0,0,0,0);

                }

            }

        }

    }

    private void ResizeButtons() {

        // Free width is the panel width minus 190, shared by the tab count, which includes the
        // grid tab.
        double width = sp.ActualWidth - 190;

        int Buttons = tcAusw.Items.Count;

        // Widths are only reduced here; example: ActualWidth 790 gives 600, and 4 tabs give 150 <
        // 160, so every evaluation button becomes 150 wide, while 3 tabs give 200 and nothing
        // changes.
        if (width / Buttons < 160) {

            var buttonWidth = width / Buttons;

            for (var i = 1; i < spTB.Children.Count - 1; i++) {

                MibelixButton btn = (MibelixButton)spTB.Children[i];
                btn.Width = buttonWidth;

            }

        }

    }

    void AuswertungChanged(int Index, string ToolTip) {

        // Index is the position the page received when it was created.
        Button btn = (Button)spTB.Children[Index];
        btn.ToolTip = ToolTip;

    }

    private void Verschieben() {

        TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
        var page = (MibelixAuswPage)ti.Content;

        page.VerschiebenUms();

    }

    /// <summary>
    /// Takes the current row, the row count and the record ID from the page and opens the detail
    /// form with MoveDetails as its navigation callback.
    /// </summary>
    private void ShowUmsDetails() {

        TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
        var page = (MibelixAuswPage)ti.Content;

        int nRow  = page.Row;
        int nID   = page.ID;
        int nRows = page.Rows;

        ShowUmsDetails(nRow, nRows, nID);

    }

    private void ShowUmsDetails(int Row, int Rows, int ID) {

        clsForms.ShowUmsDetails(new frmUmsDetails.DelegateMove(MoveDetails), ID, Row, Rows);

    }

    void ShowAuswertungPopup(MibelixContextMenu.PopupClickEvent clickEvent, bool Details) {

       ShowPopup("", clickEvent, true, false, Details);

    }

    /// <summary>
    /// Called by the detail form to step up or down; the page selects the next row and reports its
    /// row in pos and its ID as the return value.
    /// </summary>
    private int MoveDetails(bool up, out int pos) {

        int iID = 0;
        int nRow = 0;

        TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
        var page = (MibelixAuswPage)ti.Content;

        page.SelectUms(up, ref nRow, ref iID);

        pos = nRow;

        return iID;

    }

    private void Rename() {

        // Opens column 0 for editing; grdAfterEdit stores the new name when editing ends.
        grdGespAusw.BeginEdit(grdGespAusw.Row, 0);

    }

    /// <summary>
    /// Tab 0 deletes stored records; any other tab is closed, and bClose marks a close from the
    /// Schließen button.
    /// </summary>
    private void Delete(bool bClose = false) {

        if (tcAusw.SelectedIndex == 0) {

            DeleteGespAuswertung();

        }
        else {

            DeleteAuswertung(0, bClose);

        }

    }

    private void DeleteGespAuswertung() {

        // Each entry of SelectedRows is used as a record ID, with the sign of start evaluations
        // dropped before deleting.
        var rows = grdGespAusw.SelectedRows;

        if (rows.Count < 1) return;

        int row       = grdGespAusw.Row;
        // One row names the evaluation in the question, several give their count, e.g. "3
        // markierten Auswertungen".
        string sName  = rows.Count > 1 ? rows.Count + " markierten Auswertungen" : "Auswertung mit Name '" + grdGespAusw.GetText(row, 0) + "'";

        if (MessageBox.Show("Möchten Sie die " + sName + " wirklich löschen?",
                "Gespeicherte Auswertung löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {

            foreach (int id in rows) User.Db.Execute("Delete from Daten where ID = " + Math.Abs(id));
            ZeigeGespAuswertungen();

        }

    }

    /// <summary>
    /// ID &gt; 0 is a tab index from the close submenu; otherwise the current tab is closed.
    /// </summary>
    private void DeleteAuswertung(int ID = 0, bool bClose = false) {
        
        int iTag = tcAusw.SelectedIndex;

        if (ID > 0) iTag = ID;

        bool bOk = false;

        mAktAuswData = clsAuswertung.gListAusw[iTag - 1];

        // Changed data asks whether to save first (Yes saves and closes only if saving succeeds,
        // No closes); loaded unchanged data closes without asking; otherwise a confirmation is
        // asked unless bClose is set.
        if (mAktAuswData.IsDirty) {

            mbDelete = true;
            if (MessageBox.Show("Ihre Änderungen gehen verloren. Möchten Sie die Auswertung zunächst speichern?",
                "Auswertung löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) bOk = Save();
            else bOk = true;

        }
        else if (mAktAuswData.IsLoaded) bOk = true;
        else if (!bClose) {

            MibelixButton btn = spTB.Children[iTag] as MibelixButton;
            string sKey = btn.Content.ToString();

            if (MessageBox.Show("Möchten Sie die Auswertung '" + sKey + "' wirklich löschen?",
                "Auswertung löschen", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) bOk = true;
        }
        else if (bClose) bOk = true;

        mbDelete = false;

        if (bOk) {

            // Button, list entry and tab are removed at the same position (list one lower) so the
            // three stay aligned.
            spTB.Children.RemoveAt(iTag);
            clsAuswertung.gListAusw.RemoveAt(iTag - 1);
       
            tcAusw.Items.RemoveAt(iTag);

            // If evaluations remain, the first one is selected and the buttons are retagged so
            // tags match positions again.
            if (tcAusw.Items.Count > 1) {

                clsAuswertung.gAktAusw = 1;
                tcAusw.SelectedIndex = 1;
                mAktAuswData = clsAuswertung.gListAusw[0];
                RetagButtons();
            }
            else {
                // With none left, the grid view is shown as if the grid button had been clicked.
                btnGespAusw_Click(null, null);
                tbUnten.Button("delete").Visibility = Visibility.Visible;
                tbUnten.Button("cancel").Visibility = Visibility.Collapsed;
                auswertung.ItemByKey("header").Title = "";
            }

        }

    }

    /// <summary>
    /// Example: closing tab 2 of grid, A, B and C moves C's button to index 2, and its tag becomes
    /// "2" here.
    /// </summary>
    private void RetagButtons() {

        for (int i = 0; i < spTB.Children.Count - 1; i++) {

            MibelixButton btn = spTB.Children[i] as MibelixButton;
            btn.Tag = i.ToString();

        }

    }

    private void Reload() {

        TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
        var page = (MibelixAuswPage)ti.Content;

        page.ReloadAuswertung();

    }

    private void ExportCSV() {

        if (tcAusw.SelectedIndex == 0) grdGespAusw.ExportCSV(false);
        else {

            TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
            var page = (MibelixAuswPage)ti.Content;

            page.ExportCSV();

        }

    }

    private void ShowColors() {

        TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
        var page = (MibelixAuswPage)ti.Content;

        page.ShowColors();

    }

    /// <summary>
    /// Saves the chart's look in GraphSettings as nine ';'-separated fields.
    /// </summary>
    private void GetChartLookAndFeel() {

        TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
        var page = (MibelixAuswPage)ti.Content;

        MibelixChart chart = page.Chart;
        mAktAuswData = page.AuswertungData;

        // Example: chart type 2 in colour with legend, no labels, NurSumme and NoSaldo off gives
        // "0;1;2;1;1;0;0;0;0"; the colour field is "0" for black-and-white.
        mAktAuswData.GraphSettings = "0;1;" + chart.ChartTypeAsInt + ";" + (chart.BlackAndWhite ? "0" : "1") + ";" + (chart.ShowLegend ? "1" : "0") + ";"
               + (chart.ShowLabels ? "1" : "0") + ";0;" + (mAktAuswData.NurSumme ? "1" : "0") + ";" + (mAktAuswData.NoSaldo ? "1" : "0");

    }

    private bool  Save(bool bStandard = true) {

        // On the grid tab only the Typ of the selected stored record changes; that path always
        // reports success.
        if (tcAusw.SelectedIndex == 0) {

            ChangeStartAuswertungFlag();
            SaveStartAuswertung(!bStandard);
            return true;

        }

        // Only an evaluation tab has a chart whose look is saved with it.
        GetChartLookAndFeel();
        // A loaded evaluation offers overwrite or new name, while a new one goes through
        // SaveNewAuswertung.
        if (mAktAuswData.IsLoaded) {
            
            return SaveLoadedAuswertung(!bStandard);
        }
        else { 
            bool bSaved = SaveNewAuswertung (!bStandard);
            if (bSaved) mAktAuswData.IsDirty = false;
            return bSaved;
        }

    }

    /// <summary>
    /// A name in grid column 0 containing Kategorien, Buchungen, Empfänger or Umsätze rules out a
    /// start evaluation; for example "Umsätze Miete" returns false.
    /// </summary>
    private bool CanBeStartAuswertung(bool bGesp) {

        string sType = "";

        if (bGesp) {

            int row = grdGespAusw.Row;
            sType = grdGespAusw.GetText(row, 0);

        }
        else { 
            // aktuelle Variante
        }

        if (sType.IndexOf("Kategorien") > -1) return false;
        else if (sType.IndexOf("Buchungen") > -1) return false;
        else if (sType.IndexOf("Empfänger") > -1) return false;
        else if (sType.IndexOf("Umsätze") > -1) return false;

        return true;

    }

    private void SaveStartAuswertung (bool bStart) {

        // The heading rows have no row data and give 0, so nothing changes for them.
        int id = Math.Abs(grdGespAusw.GetRowData(grdGespAusw.Row));

        if (id > 0) {

            using (var rs = new RecordSet("SELECT * FROM Daten WHERE ID = " + id, User.Db)) {

                rs.MoveFirst();

                if (!rs.EOF) {

                    // Switches the stored record between start and standard type; the grid is then
                    // rebuilt so the sign and heading follow.
                    if (bStart) rs.SetLong("Typ", (int)EDatenTyp.StartAuswertungLocal);
                    else rs.SetLong("Typ", (int)EDatenTyp.AuswertungLocal);

                    rs.Update();
                    
                    User.DataChanged = true;
                }

                ZeigeGespAuswertungen();
            }

        }

    }

    private bool SaveLoadedAuswertung (bool bStart) {

        // With bCheckStart false the lookup covers both types and ignores bStart.
        int Result = AuswertungExists(mAktAuswData.Name, bStart, false);

        // If the current name has no record and the data has no ID, the name before the last edit
        // (mName) is tried.
        if (Result < 1 & mAktAuswData.ID < 1) { 

            if (!string.IsNullOrEmpty(mName)) 
                Result = AuswertungExists(mName, bStart, false); 

            if (Result < 0) {

                MessageBox.Show("Konnte die gespeicherte Auswertung nicht ermitteln!", 
                    "Auswertung speichern", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                return false;
            }

        }

        mName = "";

        // Takes the found record ID so saving overwrites that record.
        if (mAktAuswData.ID < 1) mAktAuswData.ID = Result; // Beim Ändern von einem Dialog vorher

        var frm  = new frmAuswSave();

        frm.ShowDialog();

        // Closing the save dialog without confirming saves nothing.
        if (frm.DialogResult.Value == false) {
            return false;
        }

        // Option 0 keeps the current name and overwrites; any other option asks for a new name.
        bool bOverwrite = (frm.Option == 0);

        string sName = "";

        if (bOverwrite) {
            sName = mAktAuswData.Name;
        }
        else {
            sName = GetAuswertungName(ref bOverwrite);
            if (string.IsNullOrEmpty(sName)) return false;
        }

        return SaveAuswertung(bStart, sName);

    }

    /// <summary>
    /// A start evaluation keeps its current name without a prompt; a standard one asks for a name,
    /// and an empty answer cancels.
    /// </summary>
    private bool SaveNewAuswertung (bool bStart) { 
            bool bOverwrite = false;
            string sName    = mAktAuswData.Name;

            if (!mAktAuswData.IsLoaded) { 

               if (bStart) {

                   int id = AuswertungExists(mAktAuswData.Name, true, true);

                   bOverwrite = id > 0;

               }
               else { 

                   sName = GetAuswertungName(ref bOverwrite);
                   if (string.IsNullOrEmpty(sName)) return false;                  
               }

            }

            return SaveAuswertung(bStart, sName);

    }

    private void ChangeStartAuswertungFlag() {

        using (var rs = new RecordSet("select * from Daten where Typ = " + (int)EDatenTyp.StartAuswertungLocal, User.Db)) {

            rs.MoveFirst();

            while (!rs.EOF) {

                // Sets Typ to AuswertungLocal on each start record it walks and calls Update once
                // after the loop.
                rs.SetLong("Typ", (long)EDatenTyp.AuswertungLocal);
                rs.MoveNext();
            }

            rs.Update();

        }
    }

    private bool SaveAuswertung(bool bStart, string sName) {

        // Constructing MibelixAuswertung with data, type and name performs the save; Result
        // reports success.
        MibelixAuswertung ausw = new MibelixAuswertung(mAktAuswData, bStart, sName);

        bool bOk = ausw.Result;
        ausw.Close();

        if (bOk) {

            int nID = ausw.Auswertung.ID;

            if (nID > 0) {

                TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
                var page = (MibelixAuswPage)ti.Content;

                if (page != null) {

                    // The splitter position of the current tab is written to the Flag column of
                    // the saved record, rounded as in SplitterDragCompleted.
                    int nFlag = Convert.ToInt32(page.SplitterPos);
                    if (nID > 0) {

                        User.Db.Execute("update Daten set Flag = " + nFlag + " where ID = " + nID);
                        User.DataChanged = true;
                    }

                }

            }

            auswertung.ItemByKey("header").Title = ausw.AuswertungData.VariantenString;
            ZeigeGespAuswertungen();

            // While DeleteAuswertung is asking (mbDelete), the tab is about to go, so its button
            // and dirty flag are left alone.
            if (!mbDelete) {

                (spTB.Children[clsAuswertung.gAktAusw] as MibelixButton).Content = sName;
                mAktAuswData.IsDirty = false;
            }
        }

        return bOk;

    }

    private string GetAuswertungName(ref bool bOverwrite) {

        // Returns "" when the input is empty or an overwrite is declined; callers treat "" as
        // cancel.
        string sName = InputBox("Auswertung speichern", "Wie möchten Sie diese Auswertung nennen?", mAktAuswData.Name);
        if (string.IsNullOrEmpty(sName)) return "";
        else {

            int Result = AuswertungExists(sName, false, false);
            
            if (Result > 0) {

                if (MessageBox.Show("Eine Auswertung mit dem Namen " + sName + " existiert bereits.\r\nMöchten Sie diese überschreiben? ", 
                "Auswertung speichern", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return "";
            }

            bOverwrite = true;
            // The ID of the existing record (to overwrite) or 0 (for a new one) goes into the data
            // before saving.
            mAktAuswData.ID = Result;

            return sName;
        }

    }

    /// <summary>
    /// Returns the ID of the first Daten row whose Titel equals sName, or 0. With bCheckStart only
    /// the type chosen by bStart counts; example: "Miete" stored as start gives 0 for (false, true)
    /// and its ID for (false, false).
    /// </summary>
    private int AuswertungExists(string sName, bool bStart, bool bCheckStart) {

        StringBuilder sb = new StringBuilder("Select * from Daten where Titel = '" + SqlText(sName) + "'");
        int nID = 0;

        if (bCheckStart) {
            if (bStart) sb.Append(" and Typ = " + (int)EDatenTyp.StartAuswertungLocal);
            else sb.Append(" and Typ = " + (int)EDatenTyp.AuswertungLocal);
        }
        else {
            sb.Append(" and (Typ = " + (int)EDatenTyp.StartAuswertungLocal + " or Typ = " + (int)EDatenTyp.AuswertungLocal + ")");
        }
        using (var rs = new RecordSet(sb.ToString(), User.Db)) {

            rs.MoveFirst();

            if (!rs.EOF) nID = rs.GetLong("ID");

        }

        return nID;

    }

    private void LoadAuswertung(int ID, bool verbose = true) {

        try {

            // The constructor loads the stored record; Result is false when the evaluation yields
            // no data.
            MibelixAuswertung ausw = new MibelixAuswertung(User.Db, ID);

            bool bOk = ausw.Result;

            // Marking it loaded and unchanged makes Save use SaveLoadedAuswertung and lets closing
            // skip the confirmation; verbose false (session restore) suppresses the message on
            // failure.
            if (bOk) {

               mSplitterPos = clsAuswertung.GetSplitterPos (ID);
               ausw.AuswertungData.IsDirty = false;
               ausw.AuswertungData.IsLoaded = true;

               AddAuswertung(ausw);

               tbUnten.Button("delete").Visibility = Visibility.Collapsed;
               tbUnten.Button("cancel").Visibility = Visibility.Visible;

            }
            else if (verbose) MessageBox.Show("In diesem Zeitraum gibt es keine Umsätze!", "Lade Auswertung",
                MessageBoxButton.OK, MessageBoxImage.Exclamation);

            ausw.Close();

        }

        catch (Exception ex) {

            MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "LoadAuswertung", MessageBoxButton.OK, MessageBoxImage.Error);

        }
    }

    private void EditAuswertung (int ID) {
    
        try { 

            using (var rs = new RecordSet("Select * from daten where ID = " + ID, User.Db)) {

                rs.MoveFirst();

                if (!rs.EOF) {

                    // Reads the raw '\0'-separated Daten string and opens the edit dialog on it;
                    // an unknown ID does nothing.
                    string sAusw = rs.GetValue("Daten");

                    MibelixAuswertung ausw = new MibelixAuswertung(User.Db, sAusw, ID);

                    ausw.ShowDialog();
                    bool bOk = ausw.Result;

                    if (bOk) {

                        mSplitterPos = clsAuswertung.GetSplitterPos(ID);
                        ausw.AuswertungData.IsDirty = false;
                        ausw.AuswertungData.IsLoaded = true;

                        // The edited name is also written into the current grid row before the
                        // evaluation opens as a tab.
                        grdGespAusw.SetText(grdGespAusw.Row, 0, ausw.AuswertungData.Name);
                        AddAuswertung(ausw);

                        tbUnten.Button("delete").Visibility = Visibility.Collapsed;
                        tbUnten.Button("cancel").Visibility = Visibility.Visible;

                        ausw.DoClose();

                    }

                }

            }
        }

        catch (Exception ex) {

            MessageBox.Show(clsSammel.MB_FEHLER + ex.ToString(), "ChangeAuswertung", MessageBoxButton.OK, MessageBoxImage.Error);

        }
    }

    private void EditAuswertung () {

        if (mAktAuswData == null) return;

        // wenn der User den Titel in der Maske ändert steht er noch hier drin deswegen als member
        mName = mAktAuswData.Name;

        MibelixAuswertung ausw = new MibelixAuswertung (mAktAuswData, User.Db);

        ausw.ShowDialog();

        bool bOk = ausw.Result;

        if (bOk) {

            // Changes made in the dialog are marked dirty so closing asks to save; the page is
            // updated in place and keeps its tab.
            ausw.AuswertungData.IsDirty = true;
            mAktAuswData = ausw.AuswertungData;
            mChart = ausw.GetChart();

            TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
            var page = (MibelixAuswPage)ti.Content;

            page.UpdateAuswertung(mAktAuswData, ausw.GetChart(), ausw.Data);

            ausw.Close();

            (spTB.Children[clsAuswertung.gAktAusw] as MibelixButton).Content = mAktAuswData.Name;
        }
    }

    private void SaveAuswertungenThisSitzung () {

        // erstmal löschen
        User.Db.Execute("Delete from Daten where Typ = " + DAT_TYP_SITZUNG_AUSW);

        int Index = 1; // startet bei 1, 0 ist Grid

        foreach (var ausw in clsAuswertung.gListAusw) {

            MibelixAuswertung aAuswertung = new MibelixAuswertung(ausw);
            int nID = ausw.ID;
            // Only stored evaluations (ID > 0) get their splitter position written; Index follows
            // the tab of each list entry.
            if (nID > 0) {

                TabItem ti = (TabItem)tcAusw.Items[Index];
                var page = (MibelixAuswPage)ti.Content;

                if (page != null) {

                    int nFlag = Convert.ToInt32(page.SplitterPos);
                    if (nID > 0) {

                        User.Db.Execute("update Daten set Flag = " + nFlag + " where ID = " + nID);
                    }

                }

            }

            Index++;
        }

    }

    private void LoadAuswertungLastSitzung() {

        using (var rs = new RecordSet("select * from Daten where Typ = " + DAT_TYP_SITZUNG_AUSW, User.Db)) {

            rs.MoveFirst();

            while (!rs.EOF) {

                // Each session row's own ID is loaded with verbose off, so empty periods show no
                // message.
                LoadAuswertung(rs.GetLong("ID"), false);

                rs.MoveNext();
            }

        }

    }

    #endregion

    #endregion

    #region EventHdl

    private void MibelixPageBase_Unloaded(object sender, RoutedEventArgs e) {

        // Nicht abspeichern wir loggen ja auch nicht aus. 
        // Und vor allem speichern wir dass viel zu früh und es gibt
        // eine ganze Reihe Situationen wo die Auswertung bei App-Start/Ende
        // ohne Fehler geladen wird, ohne daß dieser Event kommt

    }

    private void MibelixPageBase_Loaded(object sender, RoutedEventArgs e) {

        // Restores the last session once; Clear resets the flag.
        if (mSitzungLoaded) return;

        if (MibelixOption.Flag.AuswSitzungSave) {

            LoadAuswertungLastSitzung();       
        }

        mSitzungLoaded = true;

    }

    private void auswertung_MenuClick(string ItemKey, string MenuKey) {
        // key: unterpunkt ändern, csv, schließen
        // item: auswertung, preisrunde, andere

        if (tcAusw.SelectedIndex == 0) {
            // On the grid tab only "tabanpassen" and "tabsuche" act on the grid; on other tabs the
            // menu key goes to the page.
            if (MenuKey == "tabanpassen") grdGespAusw.ZeigeOptions(true);
            else if (MenuKey == "tabsuche") grdGespAusw.Search();
        }
        else {

            TabItem ti = (TabItem)tcAusw.Items[clsAuswertung.gAktAusw];
            var page = (MibelixAuswPage)ti.Content;

            page.TabAnpassen(MenuKey);

        }


    }

    private void auswertung_MenuOpen(string key, ref ContextMenu conMenu) {

        if (tcAusw.SelectedIndex > 0 && mAktAuswData!=null) {

            // On an evaluation tab whose variant is neither Buchungen nor Empfänger, the "Tabelle
            // anpassen ..." entry is hidden.
            if (mAktAuswData.Variante != eVariante.MIBELIX_BUCHUNGEN &&
                (mAktAuswData.Variante != eVariante.MIBELIX_EMPFAENGER )) {

                // Walks the menu from the end and stops at the first entry with that header.
                for (var i = conMenu.Items.Count - 1; i > -1; i--) {

                    MenuItem item = conMenu.Items[i] as MenuItem;

                    if (item.Header.ToString() == "Tabelle anpassen ...") {
                        item.Visibility = Visibility.Collapsed;
                        break;
                    }
                }

                return;
            }

        }

    }

    #endregion

} }
