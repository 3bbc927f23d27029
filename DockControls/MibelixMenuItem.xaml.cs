/*
 * Side-menu entry that raises Click with a key and a page and can show a popup listing its
 * sub-pages. Sub-pages are kept as MibelixSubItem records in mChildren; each time the popup opens,
 * ShowPopup builds fresh MibelixSubMenuItem controls from them and routes their clicks through
 * item_Click back into Click. How the popup opens depends on the FunkMouseOver setting: hovering
 * (0), clicking the entry (1) or clicking the arrow image (2). Closing goes through a 100 ms timer
 * started on mouse leave, which hides the popup unless the pointer has moved into it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Mibelix.Syleno.DockControls
{
    public partial class MibelixMenuItem : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// The key is Key, or Text when Key is empty, for clicks on the entry itself, and an empty
        /// string for clicks on a sub-page.
        /// </summary>
        public delegate void ClickDel(string key, Mibelix.Syleno.Option.MibelixOption.mibelixPages page);
        public event ClickDel Click;
        private List<MibelixSubItem> mChildren = new List<MibelixSubItem>();
        private bool mIsSelected = false;
        private bool mIsSubSelected = false;
        private Brush mBackground = Brushes.DarkGray;
        private Brush mSelBackground = Brushes.Black;
        private Mibelix.Syleno.Option.MibelixOption.mibelixPages mPage;
        private bool mMouseInPopup = false;
        private bool mKeepPopupOpen = false;
        private int mFontSize = 12;
        private bool mBold = false;
        /// <summary>
        /// Values match the FunkMouseOver setting that the mouse handlers compare against.
        /// </summary>
        private enum eMouseOver : int { Automatisch = 0, Klick = 1, Pfeil = 2 };
        /// <summary>
        /// Rebuilt on every ShowPopup; its enter and leave events drive mMouseInPopup.
        /// </summary>
        Border borderPopup = null ;

        PopupAdorner _infoPopup;
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why timer_Elapsed
        /// goes through the dispatcher before touching the popup.
        /// </summary>
        System.Timers.Timer mTimer;

        double xOffset = 0;
        double yOffset = 2;

        public MibelixMenuItem()
        {
            InitializeComponent();
            // mPage still has its default value here, so this is the color for that page, not for
            // one set later through Page.
            mSelBackground = Mibelix.Syleno.Option.MibelixOption.GetPageColor(mPage);

            mTimer = new System.Timers.Timer();
            mTimer.Interval = 100; // 0.1 sec
            mTimer.Elapsed += timer_Elapsed;
        }

        /// <summary>
        /// Fügt eine Unterseite hinzu
        /// </summary>
        public void AddSubItem(Mibelix.Syleno.Option.MibelixOption.mibelixPages page)
        {
            MibelixSubItem item = new MibelixSubItem();
            item.Text = Mibelix.Syleno.Option.MibelixOption.GetPageTitle(page);
            item.Background = Mibelix.Syleno.Option.MibelixOption.GetPageColor(page );
            item.Page = page;
            mChildren.Add(item);
            // The arrow image signals there is something to open; Clear hides it again while
            // keeping its layout space.
            imgOpen.Visibility = Visibility.Visible ;
        }

        /// <summary>
        /// Gibt eine Liste der Children zurück
        /// </summary>
        public List<MibelixSubItem> Children 
        {
            get{
                return mChildren;
            }
        }

        public void Clear()
        {
            mChildren.Clear();
            imgOpen.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Gibt die Defaultseite des Menü´s zurück
        /// </summary>
        public Mibelix.Syleno.Option.MibelixOption.mibelixPages Page
        {
            get { return mPage; }
            set { 
                mPage = value;

                // Entries without a page get no margin around their name.
                if (value == Mibelix.Syleno.Option.MibelixOption.mibelixPages.UNBEKANNT )
                {
                    tbName.Margin = new Thickness(0);
                }

            }
        }

        /// <summary>
        /// Gibt die Hintergrundfarbe für alle Anderen zurück
        /// </summary>
        public Brush MyBackground
        {
            get { return Mibelix.Syleno.Option.MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.SyleNoColors.eColors.WindowBackground); }
            set { mBackground = Mibelix.Syleno.Option.MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.SyleNoColors.eColors.WindowBackground); }
        }

        /// <summary>
        /// Gibt die Hintergrundfarbe für selektiertes zurück
        /// </summary>
        public Brush SelBackground
        {
            get
            {
                // Entries without a page use the theme highlight; otherwise the selection color is
                // the page's own color.
                if (mPage == Mibelix.Syleno.Option.MibelixOption.mibelixPages.UNBEKANNT)
                    return Mibelix.Syleno.Option.MibelixOption.Serializer.Colors.Farben.GetColor(Serialize.SyleNoColors.eColors.Highlight);
                else
                    return Mibelix.Syleno.Option.MibelixOption.GetPageColor(mPage);
            }
        }

        public bool Bold
        {
            get { return mBold; }
            set {
                mBold = value;
                if (value == true)
                    tbName.FontWeight = FontWeights.Bold;
                else
                    tbName.FontWeight = FontWeights.Normal;
            }
        }

        /// <summary>
        /// Marks the child whose Page matches as selected and deselects every other, then sets this
        /// entry's selection to whether any child matched. Example: with children A and B and page
        /// B, B is selected, A cleared, and IsSubSelected and IsSelected become true; with a page
        /// not among the children, IsSelected false also clears IsSubSelected through its setter.
        /// </summary>
        public void CheckSelectSubItem(Mibelix.Syleno.Option.MibelixOption.mibelixPages page)
        {
            Boolean check = false;

            foreach (MibelixSubItem sub in mChildren)
            {
                if (sub.Page == page)
                {
                    check = true;
                    this.IsSubSelected = true;
                    sub.IsSelected = true;
                }
                else if (sub.IsSelected)
                {
                    sub.IsSelected = false;
                }
            }

            IsSelected = check;
        }

        public int FontSize
        {
            get { return mFontSize; }
            set {
                mFontSize = value;
                tbName.FontSize = value;
            }
        }

        /// <summary>
        /// Selektiert
        /// </summary>
        public bool IsSelected
        {
            get { return mIsSelected; }
            set { 
                mIsSelected = value;
                // bord.Tag holds the state as the string "1" or "0"; deselecting also resets the
                // sub-selection, which moves the arrow back to the right.
                if (value)
                {
                    // Selektiert
                    bord.Tag = "1";
                }
                else
                {
                    bord.Tag = "0";
                    // Subselektion auch aufheben
                    this.IsSubSelected = false;
                }
            }
        }

        /// <summary>
        /// Gibt zurück oder setzt ob die Subseite ausgewählt ist
        /// </summary>
        public bool IsSubSelected
        {
            get { return mIsSubSelected; }
            set { 
                mIsSubSelected = value;
                // The arrow image sits on the left while a sub-page is selected and on the right
                // otherwise.
                if (value)
                {
                    imgOpen.HorizontalAlignment = HorizontalAlignment.Left ;
                }
                else
                {
                    imgOpen.HorizontalAlignment = HorizontalAlignment.Right ;
                }
            }
        }

        public bool PopupVisible
        {
            get;
            set;
        }

        /// <summary>
        /// Liefert einen MibelixSubMenuItem 
        /// </summary>
        public MibelixSubItem SubMenuItem(Mibelix.Syleno.Option.MibelixOption.mibelixPages page)
        {
            // Returns the first child with the given page, or null when none matches.
            foreach (MibelixSubItem item in mChildren)
            {
                if (item.Page == page)
                {
                    return item;
                }
            }

            return null;
        }

        public String Text
        {
            get { return tbName.Text; }
            set { tbName.Text = value; }
        }

        public Double Pos
        {
            get;
            set;
        }

        public String Key
        {
            get;
            set;
        }

        #region event handler

        /// <summary>
        /// Eventhandler für MouseDown
        /// - öffnet das Popup, wenn die Einstellung "Klick" gewählt ist und Childelemente vorhanden sind
        /// - sonst wird der Click-Event ausgelöst, sofern nicht zuvor ein Subitem geklickt wurde
        /// </summary>
        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // In click mode an entry with children only opens its popup and raises no Click;
            // entries without children still raise Click.
            if (Mibelix.Syleno.Option.MibelixOption.Setting.FunkMouseOver == ( int) eMouseOver.Klick   &&  mChildren.Count > 0) 
            {
                ShowPopup();
            }

            else if (Click != null )
            {
                // item_Click sets this flag, so the next mouse-down here after a sub-page click
                // only clears it and raises nothing.
                if (mSubItemClicked)
                {
                    mSubItemClicked = false;
                }
                else
                {
                    string key = Key;
                    // Example: with Key unset and Text "Start" the event is raised as
                    // Click("Start", mPage).
                    if (String.IsNullOrEmpty(key)) key = Text;
                    Click(key, mPage);
                }
            }
        }

        private void UserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Hover mode (0) opens the popup on entry, but only while it is closed, so entering
            // again does not rebuild an open popup.
            if (popUp.IsOpen == false && Mibelix.Syleno.Option.MibelixOption.Setting.FunkMouseOver == 0)
            {
                ShowPopup();
            }
        }

        private bool mPopupShown = false;

        private void ShowPopup()
        {
            // Entries without children never open a popup, in any mode.
            if (mChildren.Count == 0)
                return;

            // The popup is placed to the right of this entry and 3 units lower.
            popUp.PlacementTarget = this;
            popUp.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            popUp.HorizontalOffset = 0 ;
            popUp.VerticalOffset = 3 ;

            // A new border and panel replace the previous popup content each time, so the list
            // always reflects mChildren and their current IsSelected flags.
            borderPopup = new Border();
            borderPopup.Background = Brushes.White;
            borderPopup.MouseLeave+=border_MouseLeave ;
            borderPopup.MouseEnter +=border_MouseEnter ;
            borderPopup.BorderThickness = new Thickness (1);
            borderPopup.BorderBrush = Brushes.Gray;
            borderPopup.CornerRadius = new CornerRadius(6);

            popUp.Child = borderPopup;


            StackPanel sp = new StackPanel();
            sp.Width =220;
            borderPopup.Child  = sp;
            sp.Children.Clear();

            foreach (MibelixSubItem sub in mChildren)
            {
                MibelixSubMenuItem cur = new MibelixSubMenuItem();
                cur.Text = sub.Text;
                cur.SelBackground = sub.Background;
                cur.Page = sub.Page;
                cur.IsSelected = sub.IsSelected;

                if (sub.Bold)
                {
                    cur.FontWeight = FontWeights.Bold;
                }
              
                // Anpassung Subitem Menüdicke
                if ( ActualHeight >14 && ActualHeight <40)
                { 
                    cur.Height = ActualHeight;

                    if (ActualHeight >20)
                    {
                        cur.Margin = new Thickness (2);
                        sp.Margin = new Thickness (4);
                        cur.FontSize = 14;
                    }
                    else
                    {
                        cur.Margin = new Thickness(1);
                        sp.Margin = new Thickness(2);
                        cur.FontSize = 12;
                    }
                }
                else
                { 
                    cur.Height = 32 ;                    // 24 + 2* 4
                    cur.Margin = new Thickness(4);
                    sp.Margin  = new Thickness(6);
                    cur.FontSize = 16;
                }


             // Each generated control reports its page through item_Click.
             cur.Click += item_Click;
                sp.Children.Add(cur);
                cur = null;
            }

            popUp.Height = sp.Height ;
            // The popup takes the panel's fixed width of 220.
            popUp.Width = sp.Width  ;
            popUp.IsOpen = true;
            mPopupShown = true;
        }

        private void item_Click (Mibelix.Syleno.Option.MibelixOption.mibelixPages page)
        {
            // Without a subscriber nothing happens and the popup stays open; otherwise the flag is
            // set before Click is raised with an empty key, then the popup closes.
            if (Click != null)
            {
                mSubItemClicked = true;
                Click("", page);
                HidePopup();
            }
        }

        private void HidePopup()
        {
            popUp.IsOpen  = false;
        }

        private void border_MouseEnter (object sender, MouseEventArgs e)
        {
            mMouseInPopup = true;
            Console.WriteLine("border_MouseEnter");
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            Console.WriteLine("UserControl_MouseLeave");
            // Leaving the entry starts the 100 ms close delay; the popup survives it only if the
            // pointer reaches the popup border within that time.
            mKeepPopupOpen = false;
            mTimer.Start();
        }

        private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            mTimer.Stop();
            // Stopped first so it fires once per start; HidePopup must run on the UI thread that
            // owns the popup, hence Dispatcher.Invoke.
            if (!mMouseInPopup && !mKeepPopupOpen)
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(HidePopup));
        }


        private void border_MouseLeave (object sender, MouseEventArgs e)
        {
            // Leaving the popup clears the flag and starts the same close delay as leaving the
            // entry.
            mMouseInPopup = false;
            mTimer.Start();
        }

        private bool mSubItemClicked = false;

        #endregion

        private void imgOpen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Arrow mode (2) opens the popup from the arrow image; marking the event handled keeps
            // it from bubbling to UserControl_MouseLeftButtonDown, so the entry's own Click is not
            // raised.
            if (Mibelix.Syleno.Option.MibelixOption.Setting.FunkMouseOver == ( int) eMouseOver.Pfeil )
            {
              ShowPopup();
             e.Handled = true;
            }
        }

    }
}
