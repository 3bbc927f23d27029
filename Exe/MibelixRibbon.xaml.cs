using System;
using System.Windows;
using System.Windows.Controls;
using Mibelix.Syleno.Option;

namespace Mibelix.Syleno.Exe
{
    /// <summary>
    /// Das Menüband des Hauptfensters: das Menü mit allen Programmpunkten und die Leiste mit den
    /// Seiten und dem Senden. Jeder Punkt meldet seinen Schlüssel über Click.
    /// </summary>
    public partial class MibelixRibbon : UserControl
    {
        public delegate void ClickDel(string key);
        public event ClickDel Click;

        public MibelixRibbon()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Übernimmt die Einstellungen des angemeldeten Benutzers (Leiste eingeklappt).
        /// </summary>
        public void LoadSettings()
        {
            tbMain.Visibility = MibelixOption.Flag.MenuMinimized ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Was ein Archiv oder ein eingeschränkter Benutzer nicht darf, wird gesperrt.
        /// </summary>
        public void RefreshMenu()
        {
            bool bOnline = !User.Archiv;
            mnuOnline.IsEnabled = bOnline;
            btnSenden.IsEnabled = bOnline;
            mnuImport.IsEnabled = bOnline;
            mnuStammdaten.IsEnabled = !User.Archiv && !User.IsEingeschr;
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = e.OriginalSource as MenuItem;
            if (item != null && item.Tag is string && Click != null) Click((string)item.Tag);
        }

        private void Toolbar_Click(object sender, RoutedEventArgs e)
        {
            Button btn = e.OriginalSource as Button;
            if (btn != null && btn.Tag is string && Click != null) Click((string)btn.Tag);
        }
    }
}
