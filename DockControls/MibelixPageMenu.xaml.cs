/*
 * Builds a vertical menu of clickable items in spMenu for the payment page (ZAHLUNG) or the orders
 * page (AUFTRAG), and re-raises each item's click as one Click event carrying the item key.
 * AddItems rebuilds the list only when Page or Offline differ from the values it last built for,
 * and it leaves out entries whose feature MibelixOption.IsAllowed rejects. After each rebuild and
 * on every size change, Resize spreads the height over the items, switches the scrollbar, swaps
 * single-line and two-line texts for three payment entries and picks a font size from the width.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.DockControls {
    public partial class MibelixPageMenu : UserControl {
        private const int MIN_SIZE = 35;

        public delegate void ClickDel(string key);
        /// <summary>
        /// Raised with the clicked item's key before the menu updates its own selection.
        /// </summary>
        public event ClickDel Click;

        /// <summary>
        /// Page requested by the caller; setting it alone does not rebuild the items.
        /// </summary>
        private MibelixOption.mibelixPages mPage = MibelixOption.mibelixPages.START;
        private MibelixOption.mibelixPages mPageColor = MibelixOption.mibelixPages.START;
        /// <summary>
        /// Page and offline flag the current items were built for. Both start equal to the
        /// requested values, so the default START/online combination never builds anything.
        /// </summary>
        private MibelixOption.mibelixPages mPageLoaded = MibelixOption.mibelixPages.START;
        private bool mOfflineLoaded = false;
        private bool mOffline = false;
        private string mSelected = "";
        private int mFontSize = 12;
        public MibelixPageMenu() {
            try {
                this.InitializeComponent();
            }
            catch (Exception ex) {
                System.Windows.MessageBox.Show(ex.Message, "Konstruktor");
            }

        }
        /// <summary>
        /// Every item's click is routed here by AddItem. On the AUFTRAG page the clicked item is
        /// not marked as selected, so those entries act as plain commands.
        /// </summary>
        private void Menu_Click(string key, MibelixOption.mibelixPages page) {
            if (Click != null) Click(key);
            if (this.mPage != MibelixOption.mibelixPages.AUFTRAG) {
                this.Selected = key;
            }
        }

        public MibelixOption.mibelixPages Page {
            get {
                return this.mPage;
            }
            // A new page only shows after AddItems runs again, through Refresh, the Offline setter
            // or the Loaded event.
            set {
                this.mPage = value;
            }
        }
        /// <summary>
        /// Changes only the first item with a matching key; an unknown key changes nothing.
        /// </summary>
        public void ItemEnabled(string key, bool isEnabled) {
            foreach (MibelixMenuItem item in this.spMenu.Children) {
                if (item.Key == key) {
                    item.IsEnabled = isEnabled;
                    break;
                }
            }
        }
        public bool Offline {
            get {
                return this.mOffline;
            }
            // Setting the flag rebuilds at once, but AddItems returns early when neither Page nor
            // Offline has changed since the last build.
            set {
                this.mOffline = value;
                this.AddItems();
            }
        }
        /// <summary>
        /// Reads both menu colours from the stored colour settings before rebuilding, so a colour
        /// change takes effect even when the items stay the same.
        /// </summary>
        public void Refresh() {
            this.Background = MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.SyleNoColors.eColors.MenuBackground);
            this.Foreground = MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.SyleNoColors.eColors.MenuText);
            this.AddItems();
        }
        public string Selected {
            get {
                return this.mSelected;
            }
            // Selects every item whose key matches and deselects the others. A key that no item
            // has leaves the menu with no selection. Items created by a later rebuild are not
            // selected by this value.
            set {
                foreach (MibelixMenuItem item in this.spMenu.Children) {
                    if (item.Key == value) {
                        item.IsSelected = true;
                    }
                    else if (item.IsSelected) {
                        item.IsSelected = false;
                    }
                }
                this.mSelected = value;
            }
        }
        /// <summary>
        /// Private size applied to the menu items, separate from the control's inherited FontSize;
        /// every assignment is copied to each current item.
        /// </summary>
        private int FontSize {
            get {
                return this.mFontSize;
            }
            set {
                this.mFontSize = value;
                this.SetFontSize();
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e) {
            this.Resize(e.NewSize.Height, e.NewSize.Width);
        }

        private void SetFontSize() {
            foreach (MibelixMenuItem item in spMenu.Children) {
                item.FontSize = this.mFontSize;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            this.AddItems();
        }

        private void AddItems() {
            // Skipping the rebuild when nothing changed keeps the current items and their
            // selection and enabled state.
            if (mPage == mPageLoaded && mOffline == mOfflineLoaded) { return; }
            this.mPageLoaded = this.mPage;
            this.mOfflineLoaded = this.mOffline;
            // Pages other than ZAHLUNG and AUFTRAG end up with an empty menu.
            this.spMenu.Children.Clear();

            if(mPage == MibelixOption.mibelixPages.ZAHLUNG) {
                this.mPageColor = MibelixOption.mibelixPages.ZAHLUNG;
                // Offline mode offers only the three manual booking entries and needs no
                // permission check.
                if (this.mOffline) {
                    AddItem("Auszahlung", "OffAus");
                    AddItem("Einzahlung", "OffEin");
                    AddItem("Umbuchung", "OffUmb");
                }
                else {
                    AddItem("Überweisung", "Ueb");
                    // Optional entries are added only when the matching function is allowed, so
                    // the item count, and with it the item height, depends on those options.
                    if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.ZahlungRTUeberweisung)) AddItem("Echtzeitüberweisung", "Echt");
                    AddItem("Dauerauftrag", "DA");
                    AddItem("Terminüberweisung", "TU");
                    if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.ZahlungUmbuchung)) AddItem("Umbuchung", "Umb");
                    if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.ZahlungSWIFT)) AddItem("Auslandsüberweisung", "Aus");
                    if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.ZahlungLastschrift)) AddItem("Lastschrift", "Last");
                }
            }
            else if(mPage == MibelixOption.mibelixPages.AUFTRAG) {
                this.mPageColor = MibelixOption.mibelixPages.AUFTRAG;
                AddItem("Einzelaufträge", "Einzel");
                AddItem("Neue Zahlung", "ZahlungNeu");
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AuftragRechnungen)) AddItem("Fällige Rechnungen", "Rechnung");
                if (MibelixOption.IsAllowed(MibelixOption.mibelixFunctions.AuftragWiederkehrendeZahlung)) AddItem("Wiederkehrende Zahlungen", "MultiPay");
                AddItem("Terminaufträge", "Termin");
                AddItem("Sammelaufträge", "Sammel");
                AddItem("Datei importieren", "Import");
            }
      
            // The new items get their height and font size from the current size right away
            // instead of waiting for the next SizeChanged.
            this.Resize(this.ActualHeight, this.ActualWidth);
        }
        private void AddItem(string text, string key) {
            MibelixMenuItem item = new MibelixMenuItem();
            item.Text = text;
            item.Key = key;
            // Items take the colour page set by the last ZAHLUNG or AUFTRAG build.
            item.Page = this.mPageColor;
            item.Click += new MibelixMenuItem.ClickDel(this.Menu_Click);
            
            this.spMenu.Children.Add(item);
        }
        /// <summary>
        /// Sets one height for all items, then text wrapping and font size, from the height and
        /// width of the control.
        /// </summary>
        private void Resize(double newHeight, double newWidth) {
            bool size1 = false;
            bool size2 = false;

            int iAnzahl = this.spMenu.Children.Count;

            int iMin = 30;
            int iMax = 80;
            if (mPage == MibelixOption.mibelixPages.AUFTRAG) iMin = 44;

            // Three pixels go to the panel and two to each item. For example, height 403 with 5
            // items gives 400 / 5 - 2 = 78, and 20 items give 18, which is raised to 30. With no
            // items the quotient is infinite and is clamped to 80, with no item to size.
            double nuHoehe = (newHeight - 3f) / iAnzahl - 2f;
            // Items below the minimum keep the minimum height and the scrollbar is shown.
            // Otherwise the scrollbar is hidden and the height is capped at 80.
            if (nuHoehe < iMin) {
                nuHoehe = iMin;
                this.svScroller.VerticalScrollBarVisibility = ScrollBarVisibility.Visible;
            }
            else {
                this.svScroller.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                if (nuHoehe > iMax) nuHoehe = iMax;
            }
            int iBreite = 100;
            if (mPage == MibelixOption.mibelixPages.ZAHLUNG) {
                // On the payment page, narrower than 170 with items taller than 40 selects the
                // two-line texts and lowers the font thresholds to a base of 50. Narrow with low
                // items leaves the texts as they are.
                if (newWidth < 170f) {
                    if (nuHoehe > 40f) {
                        size1 = true;
                        iBreite -= 50;
                    }
                }
                else {
                    size2 = true;
                }
            }
            else {
                // On other pages size1 or size2 is still set, but none of their keys match the
                // three long payment labels, so no text changes.
                iBreite = 80;
                if (newWidth < 180f) {
                    size1 = true;
                }
                else {
                    size2 = true;
                }
            }
            foreach (MibelixMenuItem item in spMenu.Children) {
                item.Height = nuHoehe;
                if (size1) {
                    switch (item.Key) {
                        case "TU":
                            item.Text = "Termin-" + Environment.NewLine + "überweisung";
                            break;
                        case "Echt":
                            item.Text = "Echtzeit-" + Environment.NewLine + "überweisung";
                            break;
                        case "Aus":
                            item.Text = "Auslands-" + Environment.NewLine + "überweisung";
                            break;
                    }
                }
                else if (size2) {
                    switch (item.Key) {
                        case "TU":
                            item.Text = "Terminüberweisung";
                            break;
                        case "Echt":
                            item.Text = "Echtzeitüberweisung";
                            break;
                        case "Aus":
                            item.Text = "Auslandsüberweisung";
                            break;
                    }
                }

            }//next
            // Font size grows in steps of 20 pixels above the base width. For example, a payment
            // menu 150 wide with items 38 high keeps base 100 and gets size 14 (150 < 160).
            if (newWidth < iBreite) {
                this.FontSize = 8;
            }
            else if (newWidth < iBreite + 20) {
                this.FontSize = 10;
            }
            else if (newWidth < iBreite + 40) {
                this.FontSize = 12;
            }
            else if (newWidth < iBreite + 60) {
                this.FontSize = 14;
            }
            else if (this.FontSize < 16) {
                this.FontSize = 16;
            }
        }
    }
}
