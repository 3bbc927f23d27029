using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Syleno.Option;
using Mibelix.Syleno.Serialize;

namespace Mibelix.Syleno.DockControls
{
    /// <summary>
    /// Ein Element einer Dockfläche: die Kopfzeile mit dem Titel (nur wenn es einen gibt) und
    /// darunter das Steuerelement. Lage, Höhe (ein Anteil an der Höhe seines Bereichs) und Zustand
    /// kommen aus der gespeicherten Dockleiste (DockBar).
    /// </summary>
    public class MibelixDockItemBase : UserControl
    {
        internal delegate void ItemDel(MibelixDockItemBase item);

        /// <summary>
        /// Der Zustand wurde geändert (nur mit DoRefresh); die Dockfläche baut sich neu auf.
        /// </summary>
        internal event ItemDel StateChanged;
        internal event MibelixStartBase.MenuClickDel MenuClick;
        internal event MibelixStartBase.MenuOpenDel MenuOpen;

        protected Border bdKopf;
        protected DockPanel dpKopf;
        private TextBlock tbTitel;
        private Border bdInhalt;
        private string mTitle = "";
        private DockState mState = DockState.Open;

        public MibelixDockItemBase()
        {
            Key = "";
            CanResize = true;
            CanClose = true;
            CanMinimize = true;
            DoRefresh = true;

            Grid grd = new Grid();
            grd.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grd.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            tbTitel = new TextBlock { FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center, TextTrimming = TextTrimming.CharacterEllipsis };
            dpKopf = new DockPanel();
            dpKopf.Children.Add(tbTitel);
            bdKopf = new Border { Padding = new Thickness(4, 2, 2, 2), Child = dpKopf, Visibility = Visibility.Collapsed };
            bdKopf.Background = MibelixOption.Serializer.Colors.Farben.GetColor(SyleNoColors.eColors.Highlight);
            bdInhalt = new Border();
            Grid.SetRow(bdInhalt, 1);

            grd.Children.Add(bdKopf);
            grd.Children.Add(bdInhalt);
            Content = grd;
        }

        public string Key { get; set; }
        public int Pos { get; set; }
        public DockAlign Align { get; set; }
        public int ElementHeight { get; set; }
        public bool CanResize { get; set; }
        public bool CanClose { get; set; }
        public bool CanMinimize { get; set; }
        public bool ShowOption { get; set; }
        public bool IsPreview { get; set; }

        /// <summary>
        /// Ob eine Änderung von State die Dockfläche sofort neu aufbaut.
        /// </summary>
        public bool DoRefresh { get; set; }

        public string Title
        {
            get { return mTitle; }
            set
            {
                mTitle = value ?? "";
                tbTitel.Text = mTitle;
                bdKopf.Visibility = mTitle == "" ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public DockState State
        {
            get { return mState; }
            set
            {
                bool geaendert = mState != value;
                mState = value;
                bdInhalt.Visibility = value == DockState.Open ? Visibility.Visible : Visibility.Collapsed;
                if (geaendert && DoRefresh && StateChanged != null) StateChanged(this);
            }
        }

        /// <summary>
        /// Das Steuerelement des Elements; null nimmt es heraus.
        /// </summary>
        public void AddControl(FrameworkElement el)
        {
            bdInhalt.Child = el;
        }

        /// <summary>
        /// Kopfzeile und Inhalt nach den Eigenschaften zeigen (beim Einfügen in die Dockfläche).
        /// </summary>
        public virtual void Refresh()
        {
            Title = mTitle;
            bdInhalt.Visibility = mState == DockState.Open ? Visibility.Visible : Visibility.Collapsed;
        }

        protected void OnMenuClick(string menuKey)
        {
            if (MenuClick != null) MenuClick(Key, menuKey);
        }

        protected void OnMenuOpen(ref ContextMenu conMenu)
        {
            if (MenuOpen != null) MenuOpen(Key, ref conMenu);
        }
    }
}
