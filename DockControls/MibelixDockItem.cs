using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Mibelix.Syleno.DockControls
{
    /// <summary>
    /// Element einer Dockfläche mit den Knöpfen der Kopfzeile: Optionen (ShowOption), Minimieren
    /// (CanMinimize) und Schließen (CanClose); in der Vorschau gibt es keine Knöpfe.
    /// </summary>
    public class MibelixDockItem : MibelixDockItemBase
    {
        private Button btnOption;
        private Button btnMin;
        private Button btnClose;

        public MibelixDockItem()
        {
            btnClose = KopfKnopf("×", "Schließen");
            btnClose.Click += (s, e) => State = DockState.Hidden;
            btnMin = KopfKnopf("–", "Minimieren");
            btnMin.Click += (s, e) => State = State == DockState.Minimized ? DockState.Open : DockState.Minimized;
            btnOption = KopfKnopf("▾", "Optionen");
            btnOption.Click += (s, e) => ZeigeOptionen();
        }

        public override void Refresh()
        {
            base.Refresh();
            btnClose.Visibility = CanClose && !IsPreview ? Visibility.Visible : Visibility.Collapsed;
            btnMin.Visibility = CanMinimize && !IsPreview ? Visibility.Visible : Visibility.Collapsed;
            btnOption.Visibility = ShowOption && !IsPreview ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Die Knöpfe stehen rechts in der Kopfzeile, der zuerst angelegte ganz außen.
        /// </summary>
        private Button KopfKnopf(string text, string tip)
        {
            Button btn = new Button { Content = text, ToolTip = tip, Width = 18, Padding = new Thickness(0), Margin = new Thickness(2, 0, 0, 0), Background = Brushes.Transparent, BorderThickness = new Thickness(0), Visibility = Visibility.Collapsed };
            DockPanel.SetDock(btn, Dock.Right);
            dpKopf.Children.Insert(dpKopf.Children.Count - 1, btn);
            return btn;
        }

        /// <summary>
        /// Das Optionsmenü der Tabelle im Element; vor dem Öffnen kann die Seite es ändern
        /// (MenuOpen), ein Klick geht mit dem Schlüssel des Eintrags an MenuClick.
        /// </summary>
        private void ZeigeOptionen()
        {
            ContextMenu menu = new ContextMenu();
            AddMenu(menu, "Tabelle anpassen ...", "tabanpassen");
            AddMenu(menu, "Tabelle durchsuchen ...", "tabsuche");
            OnMenuOpen(ref menu);
            if (menu == null) return;
            menu.PlacementTarget = btnOption;
            menu.Placement = PlacementMode.Bottom;
            menu.IsOpen = true;
        }

        private void AddMenu(ContextMenu menu, string text, string key)
        {
            MenuItem mi = new MenuItem { Header = text };
            mi.Click += (s, e) => OnMenuClick(key);
            menu.Items.Add(mi);
        }
    }
}
