/*
 * Drives the preview of the start page layout: it keeps a list of preview items built from the
 * stored dock bars and arranges them through the base page's grid methods. LoadLayout creates the
 * items, and AddControlsToItems moves supplied controls into them. Preset layouts, the user's own
 * template or the stored layout then set each item's position, side, height and open or hidden
 * state. CreateGrid turns the current item states into columns and rows. SaveAsLayout writes the
 * item states and the chosen data grids, months and column widths back to the serializer and
 * settings. SetzeGrid chooses what each of the two data grids (Daten1, Daten2) shows and titles
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Documents;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Procs;
using Mibelix.Syleno.Serialize;

namespace Mibelix.Syleno.DockControls {
    internal class MibelixStartVorschau : MibelixStartSeite {
        private const int MARGIN = 0;

        /// <summary>
        /// Running order number handed out by the preset layouts; SetLayout resets it to 0, so the
        /// order of calls in a preset sets each shown item's Pos.
        /// </summary>
        private int pos = 0;
        /// <summary>
        /// Preview items in the order of the stored dock bars; AddControlsToItems relies on this
        /// order to pair controls with items.
        /// </summary>
        private List<MibelixVorschauItem> VorschauItems = new List<MibelixVorschauItem>();
        /// <summary>
        /// Only ever holds its initial NICHTS here and is copied to every item as its Page.
        /// </summary>
        private MibelixOption.mibelixPages mPage = MibelixOption.mibelixPages.NICHTS;

         private List<System.Windows.FrameworkElement> mControls = new List<System.Windows.FrameworkElement>();
        /// <summary>
        /// Numeric codes of what the two data grids show, mapped to titles in SetzeGrid.
        /// </summary>
        public int AnzeigeGrid1 = 0;
        public int AnzeigeGrid2 = 0;
        /// <summary>
        /// Month span for code 5 of each grid; set through SetzeGrid and saved by SaveAsLayout.
        /// </summary>
        public int Monate1 = 3;
        public int Monate2 = 3;

        public MibelixStartVorschau() {
            try {
                InitializeComponent();
                IsPreview = true;
                // The grid choices are stored as strings in the settings; SaveAsLayout writes them
                // back with ToString.
                AnzeigeGrid1 = MibelixProcs.StringToInt(MibelixOption.Setting.StartGrid1);
                AnzeigeGrid2 = MibelixProcs.StringToInt(MibelixOption.Setting.StartGrid2);
            }
            catch (Exception ex) {
                System.Windows.MessageBox.Show(ex.Message, "Konstruktor");
            }
        }
     
        public void LoadLayout() {
            try {
                // Clearing first means every call replaces the items, so controls attached to
                // earlier items are no longer in the list.
                VorschauItems.Clear();
                Clear();
                List<DockBar> bars = MibelixOption.Serializer.DockBars(Key); // Collectionbarn aus der XML-Datei holen.
                // On null the item list stays empty, and later ItemByKey lookups return null.
                if (bars == null) {
                    System.Windows.MessageBox.Show("Serializer.Dockbars für " + Key + " gibt NULL zurück.", "Dockbar.LoadLayout");
                    return;
                }
                foreach (var db in bars) {
                    MibelixVorschauItem item = new MibelixVorschauItem {
                        Key = db.Key,
                        Title = db.Titel,
                        Pos = db.Pos,
                        Align = (DockAlign)db.Align,
                        State = (DockState)db.State,
                        ElementHeight = db.Height,
                        CanResize = db.CanResize,
                        CanClose = db.CanClose,
                        CanMinimize = db.CanMinimize,
                        ShowOption = db.ShowOption,
                        Page = this.mPage,
                        Margin = new System.Windows.Thickness(MARGIN, MARGIN, MARGIN, MARGIN)
                    };
                    // Set inside the loop, so the column widths are only taken from the settings
                    // when at least one bar exists.
                    this.BreiteColumn1 = MibelixOption.Setting.StartBreiteLinks;
                    this.BreiteColumn2 = MibelixOption.Setting.StartBreiteColumn2;

                    VorschauItems.Add(item);
                }
            }
            catch (Exception ex) {
                System.Windows.MessageBox.Show(ex.ToString(), "LoadLayout");
            }
        }

        /// <summary>
        /// Applies the user's own saved template over the existing items and rebuilds the grid,
        /// returning whether a template was found. A null list or an empty first title counts as no
        /// template. An empty list makes bars[0] throw, which the catch turns into a message box
        /// and false.
        /// </summary>
        public bool EigeneVorlage() {
            try {
                List<DockBar> bars = MibelixOption.Serializer.DockBars("UebersichtEigeneVorlage"); // Collectionbarn aus der XML-Datei holen.
                if (bars == null || string.IsNullOrEmpty(bars[0].Titel)) {
                    return false;
                }
                foreach (var db in bars) {
                    // Bars whose key has no loaded item are passed on as null and skipped by
                    // SetItemBySerializer.
                    MibelixVorschauItem item = this.ItemByKey(db.Key);
                    this.SetItemBySerializer(item, db);
                }
                // The grid codes are set directly, not through SetzeGrid, so the Daten1 and Daten2
                // titles keep their current text.
                this.AnzeigeGrid1 = MibelixOption.Setting.StartEigeneVorlageGrid1;
                this.AnzeigeGrid2 = MibelixOption.Setting.StartEigeneVorlageGrid2;
                this.BreiteColumn1 = MibelixOption.Setting.StartEigeneVorlBreiteCol1;
                this.BreiteColumn2 = MibelixOption.Setting.StartEigeneVorlBreiteCol2;
                this.CreateGrid();
                return true;
            }
            catch (Exception ex) {
                System.Windows.MessageBox.Show(ex.ToString(), "EigeneVorlage");
                return false;
            }
        }
        /// <summary>
        /// Applies a preset layout by key, starting from 50/50 column widths and a fresh position
        /// counter. An unknown key only shows a message, but the grid is still rebuilt with the
        /// reset widths and unchanged items.
        /// </summary>
        public void SetLayout(string key) {
            // Items is the base page's collection, separate from VorschauItems.
            foreach(var item in Items) {
                item.IsPreview = true;
            }
            this.pos = 0;
            this.BreiteColumn1 = 50;
            this.BreiteColumn2 = 50;

            switch (key) {
                case "standard":
                    this.SetLayoutStandard();
                    break;
                case "11":
                    this.SetLayout_11();
                    break;
                case "12":
                    this.SetLayout_12();
                    break;
                case "21":
                    this.SetLayout_21();
                    break;
                case "22":
                    this.SetLayout_22();
                    break;
                case "23":
                    this.SetLayout_23();
                    break;
                case "24":
                    this.SetLayout_24();
                    break;
                case "31":
                    this.SetLayout_31();
                    break;
                case "32":
                    this.SetLayout_32();
                    break;
                case "33":
                    this.SetLayout_33();
                    break;
                default:
                    System.Windows.MessageBox.Show("Dieses Layout wird noch nicht unterstützt.");
                    break;

            }

            // Presets only change item properties; nothing appears changed until this rebuild.
            CreateGrid();

        }

        /// <summary>
        /// Each preset names all six keys (Konten, Grafik, Zahlung, Daten1, Daten2, Hinweise),
        /// opening or hiding each one, so no visibility from the previous layout survives.
        /// </summary>
        private void SetLayoutStandard() {
            pSetzeElement("Konten", DockAlign.Left, 10);
            pSetzeElement("Grafik", DockAlign.Left, 10);
            pSetzeElement("Zahlung", DockAlign.Right, 10);
            pSetzeElement("Daten1", DockAlign.Right, 10);
            // Sets Daten1 to code 0 with 3 months, which titles it "Aktuellste Umsätze".
            this.SetzeGrid(1, 0, 3);
            pSetzeElement("Daten2", false);
            pSetzeElement("Hinweise", false);
        }
        private void SetLayout_11() {
            pSetzeElement("Konten", DockAlign.Top, 10);
            pSetzeElement("Zahlung", DockAlign.Top, 10);
            pSetzeElement("Daten1", DockAlign.Bottom, 10);
            this.SetzeGrid(1, 0, 3);
            pSetzeElement("Grafik", false);
            pSetzeElement("Daten2", false);
            pSetzeElement("Hinweise", false);
        }
        private void SetLayout_12() {
            pSetzeElement("Konten", DockAlign.Top);
            pSetzeElement("Daten1", DockAlign.Top);
            this.SetzeGrid(1, 0, 3);
            pSetzeElement("Daten2", DockAlign.Bottom);
            this.SetzeGrid(2, 3, 3);

            pSetzeElement("Grafik", false);
            pSetzeElement("Zahlung", false);
            pSetzeElement("Hinweise", false);
        }
        private void SetLayout_21() {
            pSetzeElement("Konten", DockAlign.Left);
            pSetzeElement("Daten1", DockAlign.Left);
            this.SetzeGrid(1, 0, 3);
            pSetzeElement("Daten2", DockAlign.Right);
            this.SetzeGrid(2, 3, 3);

            pSetzeElement("Grafik", false);
            pSetzeElement("Zahlung", false);
            pSetzeElement("Hinweise", false);
        }
        private void SetLayout_22() {
            pSetzeElement("Konten", DockAlign.Top);
            pSetzeElement("Grafik", DockAlign.Left);
            pSetzeElement("Zahlung", DockAlign.Left);
            pSetzeElement("Daten1", DockAlign.Right);
            this.SetzeGrid(1, 0, 3);
            pSetzeElement("Daten2", DockAlign.Right);
            // Daten2 shows code 2, the revenue preview.
            this.SetzeGrid(2, 2, 3);
            pSetzeElement("Hinweise", false);
        }
        private void SetLayout_23() {
            pSetzeElement("Konten", DockAlign.Left);
            pSetzeElement("Zahlung", DockAlign.Left);
            pSetzeElement("Grafik", DockAlign.Left);
            pSetzeElement("Daten1", DockAlign.Right);
            this.SetzeGrid(1, 0, 3);
            pSetzeElement("Daten2", false);
            pSetzeElement("Hinweise", false);

            // Overrides the 50/50 default from SetLayout, since this preset runs before the widths
            // would be used by CreateGrid.
            this.BreiteColumn1 = 66;
            this.BreiteColumn2 = 34;

        }
        private void SetLayout_24() {
            pSetzeElement("Konten", DockAlign.Left);
            pSetzeElement("Grafik", DockAlign.Left);
            pSetzeElement("Zahlung", DockAlign.Left);
            pSetzeElement("Daten1", DockAlign.Right);
            // In this preset both data grids and Hinweise are open, so all six items are shown.
            this.SetzeGrid(1, 5, 3);
            pSetzeElement("Daten2", DockAlign.Right);
            this.SetzeGrid(2, 2, 3);
            pSetzeElement("Hinweise", DockAlign.Right);
        }
        /// <summary>
        /// Daten2 in Column3 makes CreateGrid build three columns.
        /// </summary>
        private void SetLayout_31() {
            pSetzeElement("Konten", DockAlign.Left);
            pSetzeElement("Zahlung", DockAlign.Left);
            pSetzeElement("Grafik", DockAlign.Left);
            pSetzeElement("Daten1", DockAlign.Right);
            this.SetzeGrid(1, 0, 3);
            pSetzeElement("Daten2", DockAlign.Column3);
            this.SetzeGrid(2, 3, 3);
            pSetzeElement("Hinweise", false);
        }
        /// <summary>
        /// Gives positions Konten 1, Grafik 2, Daten1 3, Zahlung 4, Daten2 5, Hinweise 6, with
        /// Grafik, Zahlung and Hinweise at height 5 and the rest at 10.
        /// </summary>
        private void SetLayout_32() {
            pSetzeElement("Konten", DockAlign.Left);
            pSetzeElement("Grafik", DockAlign.Left, 5);
            pSetzeElement("Daten1", DockAlign.Right);
            this.SetzeGrid(1, 0, 3);

            pSetzeElement("Zahlung", DockAlign.Right, 5);
            pSetzeElement("Daten2", DockAlign.Column3);
            this.SetzeGrid(2, 3, 3);
            pSetzeElement("Hinweise", DockAlign.Column3, 5);

        }
        private void SetLayout_33() {
            pSetzeElement("Konten", DockAlign.Left);
            pSetzeElement("Grafik", DockAlign.Left, 5);
            pSetzeElement("Daten1", DockAlign.Right);
            this.SetzeGrid(1, 3, 3);

            pSetzeElement("Zahlung", DockAlign.Right, 5);
            pSetzeElement("Daten2", DockAlign.Column3);
            this.SetzeGrid(2, 0, 3);
            pSetzeElement("Hinweise", false);


        }
        /// <summary>
        /// Ein Element einstellen.
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="align"></param>
        /// <param name="hoehe"></param>
        private void pSetzeElement(string Key, DockAlign align, int hoehe = 10) {
            // A missing key only shows a message and does not use up a position number, so the
            // following items move up by one.
            MibelixVorschauItem item = this.ItemByKey(Key);
            if (item == null) {
                System.Windows.MessageBox.Show("Element " + Key + " nicht gefunden", "StartAnpasen.SetzeElement");
                return;
            }
            // Incremented before use, so the first item of a preset gets Pos 1.
            pos++;

            item.Pos = pos;
            item.Align = align;
            item.ElementHeight = hoehe;
            // Any element placed by a preset is opened, whatever its state was before.
            item.State = DockState.Open;
        }
        private MibelixVorschauItem ItemByKey(string key) {
            // Returns the first item with the key, or null when none matches.
            return (from el in this.VorschauItems where el.Key == key select el).FirstOrDefault();
        }
        private void pSetzeElementSerializer(MibelixVorschauItem item) {
            // Reads the bar under the fixed name "Uebersicht", not under the page's Key.
            DockBar db = MibelixOption.Serializer.DockBar("Uebersicht", item.Key); // Collectionbar aus der XML-Datei holen.
            if (db == null) {
                System.Windows.MessageBox.Show("Element " + item.Key + " nicht gefunden", "StartAnpasen.SetzeElement");
                return;
            }

            // Copies only position, side, height and state; the other bar fields keep their
            // values.
            db.Pos = item.Pos;
            db.Align = (int)item.Align;
            db.Height = item.ElementHeight;
            db.State = (int)item.State;
        }
        public void SaveAsLayout() {
            foreach (MibelixVorschauItem item in VorschauItems) {
                this.pSetzeElementSerializer(item);
            }
            // Grid codes are stored as strings, to match how the constructor reads them back.
            MibelixOption.Setting.StartGrid1 = this.AnzeigeGrid1.ToString();
            MibelixOption.Setting.StartGrid2 = this.AnzeigeGrid2.ToString();
            MibelixOption.Setting.StartMonate1 = this.Monate1;
            MibelixOption.Setting.StartMonate2 = this.Monate2;
            MibelixOption.Setting.StartBreiteLinks = this.BreiteColumn1;
            MibelixOption.Setting.StartBreiteColumn2 = this.BreiteColumn2;
        }
        /// <summary>
        /// Sichtbarkeit eines Elements steuern
        /// </summary>
        /// <param name="key"></param>
        /// <param name="visible"></param>
        private void pSetzeElement(string key, bool visible) {
            // Only switches between Hidden and Open. Showing an item whose state is neither keeps
            // that state, and position and side are left as they are.
            MibelixDockItemBase item = this.ItemByKey(key);
            if (item == null) {
                System.Windows.MessageBox.Show("Element " + key + " nicht gefunden", "StartAnpasen.ElementSichtbar");
                return;
            }
            if (item.State == DockState.Hidden) {
                if (visible) item.State = DockState.Open;
            }
            else {
                if (!visible) item.State = DockState.Hidden;
            }
        }

        /// <summary>
        /// Order matters: the items must exist before controls can be moved into them, and the grid
        /// is built before the data grids are titled. SetzeGrid needs Daten1 and Daten2 to have
        /// been loaded, since it dereferences their lookup. The month spans are reset to 3 here.
        /// </summary>
        public void Init(StackPanel sp) {
            this.LoadLayout();
            this.AddControlsToItems(sp);
            this.CreateGrid();
            this.LoadFinished = true;
            this.SetzeGrid(1, this.AnzeigeGrid1, 3);
            this.SetzeGrid(2, this.AnzeigeGrid2, 3);
        }
        /// <summary>
        /// Decides the column count from the open items, then adds open items as rows sorted by
        /// side and position, renumbering Pos along the way.
        /// </summary>
        public override void CreateGrid() {
            try {
                this.Clear();
                this.Columns = 1;

                // Left or Right needs at least two columns; the first open Column3 item fixes
                // three and ends the scan. For example, preset 31 gives three columns and preset
                // 11, with only Top and Bottom, gives one.
                foreach (MibelixVorschauItem item in VorschauItems) {
                    if (item.State == DockState.Open) {
                        if (item.Align == DockAlign.Left | item.Align == DockAlign.Right) {
                            if (this.Columns == 1) this.Columns = 2;
                        }
                        else if (item.Align == DockAlign.Column3) {
                            this.Columns = 3;
                            break;
                        }
                    }
                }
                this.CreateColumns(this.Columns);

                // Sorting uses the DockAlign values' order, so all items of one side are added
                // together.
                var newList = VorschauItems.OrderBy(el => el.Align).ThenBy(el => el.Pos).ToList();
                int iNr = 0;
                int iNrRight = 0;
                int iNrColumn3 = 0;
                mRowsLeft = 0;
                mRowsTop = 0;
                mRowsBottom = 0;
                foreach (MibelixVorschauItem item in newList) {
                    iNr++;
                    // Every item, hidden ones included, is renumbered from 1, so positions stay
                    // gapless after each rebuild.
                    item.Pos = iNr;
                    if (item.State == DockState.Hidden) continue;

                    this.AddRow(item);
                    this.AddElement(item);

                    // Row counts per side are kept in the base page's fields for Top, Left and
                    // Bottom. Right and Column3 are counted only locally, and any side not listed
                    // counts as Bottom.
                    if (item.Align == DockAlign.Top) {
                        mRowsTop++;
                    }
                    else if (item.Align == DockAlign.Left) {
                        mRowsLeft++;
                    }
                    else if (item.Align == DockAlign.Right) {
                        iNrRight++;
                    }
                    else if (item.Align == DockAlign.Column3) {
                        iNrColumn3++;
                    }
                    else {
                        mRowsBottom++;
                    }

                }
            }
            catch (Exception ex) {
                System.Windows.MessageBox.Show(ex.Message, "CreateGrid");
            }
        }


        /// <summary>
        /// Die in der UI von MainWindow geladenen Steuerelemente werden den Items zugewiesen.
        /// </summary>
        /// <param name="sp"></param>
        public void AddControlsToItems(StackPanel sp) {
            // Pairs controls with items by order: the first child of the panel goes to the first
            // item, and so on. It stops when either runs out, leaving extra children in the panel.
            try {
                int iNr = 0;
                while (sp.Children.Count > 0 && iNr < this.VorschauItems.Count) {
                    System.Windows.FrameworkElement el = (System.Windows.FrameworkElement)sp.Children[0];
                    MibelixVorschauItem item = VorschauItems[iNr];
                    // Detached from the panel first because a WPF element can have only one
                    // parent.
                    sp.Children.Remove(el);
                    item.AddControl(el);
                    iNr++;
                }
            }
            catch (Exception ex) {
                System.Windows.MessageBox.Show(ex.Message, "AddControlsToItems");
            }
        }


        /// <summary>
        /// Changes the height only for an open item that allows resizing; unknown keys are ignored.
        /// </summary>
        private void dock_Resize(string Key, int newSize) {
            MibelixVorschauItem item = this.ItemByKey(Key);
            if (item == null) return;
            if (item.State == DockState.Open) {
                if (item.CanResize) item.ElementHeight = newSize;
            }
        }

        /// <summary>
        /// Like LoadLayout, but updates the existing items in place, so their attached controls are
        /// kept. It then rebuilds the grid with the stored column widths.
        /// </summary>
        public void ReLoadLayout() {
            try {
                List<DockBar> bars = MibelixOption.Serializer.DockBars(Key); // Collectionbarn aus der XML-Datei holen.
                if (bars == null) {
                    System.Windows.MessageBox.Show("Serializer.Dockbars für " + Key + " gibt NULL zurück.", "Dockbar.LoadLayout");
                    return;
                }
                foreach (var db in bars) {
                    MibelixVorschauItem item = this.ItemByKey(db.Key);
                    this.SetItemBySerializer(item, db);
                    
                }
    

                this.BreiteColumn1 = MibelixOption.Setting.StartBreiteLinks;
                this.BreiteColumn2 = MibelixOption.Setting.StartBreiteColumn2;
                this.CreateGrid();
            }
            catch (Exception ex) {
                System.Windows.MessageBox.Show(ex.ToString(), "ReLoadLayout");
            }
        }

        /// <summary>
        /// Copies the stored bar values onto an existing item; key and title are not taken from the
        /// bar, and a null item is ignored.
        /// </summary>
        private void SetItemBySerializer(MibelixVorschauItem item, DockBar dock) {
            if (item != null) {
                item.Pos = dock.Pos;
                item.Align = (DockAlign)dock.Align;
                item.State = (DockState)dock.State;
                item.ElementHeight = dock.Height;
                item.CanResize = dock.CanResize;
                item.CanClose = dock.CanClose;
                item.CanMinimize = dock.CanMinimize;
                item.ShowOption = dock.ShowOption;
                item.DoRefresh = false;

            }
            item = null;
        }
        /// <summary>
        /// Titles one data grid by its display code and records the code and month span. nr 1
        /// targets Daten1 and any other value targets Daten2. For example, SetzeGrid(2, 5, 6) sets
        /// the Daten2 title to "Umsätze der letzten 6 Monate", AnzeigeGrid2 to 5 and Monate2 to 6.
        /// </summary>
        public void SetzeGrid(int nr, int anzeige, int monate = 3) {
            string title = "";
            // Codes outside 0 to 7 leave the title empty; only code 5 uses the month count.
            switch (anzeige) {
                case 0: title = "Aktuellste Umsätze"; break;
                case 3: title = "Offene Aufträge"; break;
                case 4: title = "Unbekannte Lastschriften"; break;
                case 6: title = "Daueraufträge"; break;
                case 7: title = "Terminüberweisungen"; break;
                case 2: title = "Umsatzvorschau"; break;
                case 5: title = "Umsätze der letzten " + monate.ToString() + " Monate"; break;
                case 1: title = "Ungelesene Umsätze"; break;

            }
            if (nr == 1) {
                ItemByKey("Daten1").Title = title;
                this.AnzeigeGrid1 = anzeige;
                this.Monate1 = monate;
            }
            else {
                ItemByKey("Daten2").Title = title;
                this.AnzeigeGrid2 = anzeige;
                this.Monate2 = monate;
            }
        }
    }
}   
