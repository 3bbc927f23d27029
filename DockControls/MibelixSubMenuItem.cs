using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.DockControls
{
    /// <summary>
    /// Eintrag einer Unterseite im Pop-up eines Menüeintrags (MibelixMenuItem); ausgewählt oder
    /// unter der Maus hat er die Farbe seiner Seite.
    /// </summary>
    public class MibelixSubMenuItem : UserControl
    {
        public delegate void ClickDel(MibelixOption.mibelixPages page);
        public event ClickDel Click;

        private Border bdMain;
        private TextBlock tbText;
        private bool mIsSelected = false;

        public MibelixSubMenuItem()
        {
            Foreground = Brushes.Black;
            tbText = new TextBlock { Margin = new Thickness(6, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
            bdMain = new Border { Background = Brushes.Transparent, CornerRadius = new CornerRadius(3), Child = tbText };
            Content = bdMain;
            SelBackground = Brushes.LightGray;
            MouseEnter += (s, e) => bdMain.Background = SelBackground;
            MouseLeave += (s, e) => Zeige();
            MouseLeftButtonDown += MibelixSubMenuItem_MouseLeftButtonDown;
        }

        public string Text
        {
            get { return tbText.Text; }
            set { tbText.Text = value; }
        }

        public Brush SelBackground { get; set; }

        public MibelixOption.mibelixPages Page { get; set; }

        public bool IsSelected
        {
            get { return mIsSelected; }
            set
            {
                mIsSelected = value;
                Zeige();
            }
        }

        private void Zeige()
        {
            bdMain.Background = mIsSelected ? SelBackground : Brushes.Transparent;
        }

        private void MibelixSubMenuItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Click != null) Click(Page);
        }
    }
}
