/*
 * Builds a WPF context menu whose entries each carry a string key, and reports a click on an entry
 * without sub-entries by passing its key to the callback given to the constructor. Every AddMenu
 * overload goes through the private Add, which sets the entry's text, key, enabled state, optional
 * shortcut text and optional colour swatch, hooks the shared click handler and appends the entry
 * either to the top level or under a given parent entry. The caller adds the entries and then
 * attaches GetContextMenu to a control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Ein Kontextmenü, dessen Einträge einen Schlüssel tragen: ein Klick meldet den Schlüssel
    /// an PopupClickEvent. Einträge mit Tastenkürzel zeigen es rechts, farbige Einträge (Markierungen)
    /// ein Farbfeld mit dem Wert 0xBBGGRR.
    /// </summary>
    public class MibelixContextMenu
    {
        /// <summary>
        /// Receives the Tag of the clicked entry; an entry whose key was null arrives as an empty
        /// string.
        /// </summary>
        public delegate void PopupClickEvent(string key);

        private readonly ContextMenu mMenu = new ContextMenu();
        /// <summary>
        /// May be null; clicks are then only marked handled and nothing is reported.
        /// </summary>
        private readonly PopupClickEvent mClick;

        public MibelixContextMenu(PopupClickEvent clickEvent)
        {
            mClick = clickEvent;
        }

        public ContextMenu GetContextMenu
        {
            get { return mMenu; }
        }

        public MenuItem AddMenu(string sText, string sKey)
        {
            return Add(mMenu.Items, sText, sKey, true, 0, "");
        }

        public MenuItem AddMenu(string sText, string sKey, string sShortcut)
        {
            return Add(mMenu.Items, sText, sKey, true, 0, sShortcut);
        }

        public MenuItem AddMenu(string sText, string sKey, bool bEnabled)
        {
            return Add(mMenu.Items, sText, sKey, bEnabled, 0, "");
        }

        public MenuItem AddMenu(string sText, string sKey, bool bEnabled, string sShortcut)
        {
            return Add(mMenu.Items, sText, sKey, bEnabled, 0, sShortcut);
        }

        /// <summary>Ein Untereintrag von mi.</summary>
        public MenuItem AddMenu(MenuItem mi, string sText, string sKey)
        {
            return Add(mi.Items, sText, sKey, true, 0, "");
        }

        public MenuItem AddMenu(MenuItem mi, string sText, string sKey, string sShortcut)
        {
            return Add(mi.Items, sText, sKey, true, 0, sShortcut);
        }

        /// <summary>
        /// iColor is read as 0xBBGGRR; 0 means no swatch, so pure black cannot be shown.
        /// </summary>
        public MenuItem AddMenu(MenuItem mi, string sText, string sKey, int iColor, string sShortcut)
        {
            return Add(mi.Items, sText, sKey, true, iColor, sShortcut);
        }

        public void AddSeparator()
        {
            mMenu.Items.Add(new Separator());
        }

        public void AddSeparator(MenuItem mi)
        {
            mi.Items.Add(new Separator());
        }

        private MenuItem Add(ItemCollection items, string sText, string sKey, bool bEnabled, int iColor, string sShortcut)
        {
            MenuItem mi = new MenuItem();
            mi.Header = sText;
            mi.Tag = sKey;
            mi.IsEnabled = bEnabled;
            // InputGestureText only displays the shortcut at the right; it does not bind the key.
            if (!string.IsNullOrEmpty(sShortcut)) mi.InputGestureText = sShortcut;
            if (iColor != 0)
            {
                // On a little-endian machine the low byte comes first, e.g. 0x0080FF gives bytes
                // FF 80 00, so red 255, green 128, blue 0; the top byte is ignored.
                byte[] c = BitConverter.GetBytes(iColor);
                mi.Icon = new Border
                {
                    Width = 14,
                    Height = 14,
                    Background = new SolidColorBrush(Color.FromRgb(c[0], c[1], c[2])),
                    BorderBrush = Brushes.Gray,
                    BorderThickness = new Thickness(1)
                };
            }
            mi.Click += Menu_Click;
            items.Add(mi);
            return mi;
        }

        private void Menu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            // A parent entry with sub-entries only opens them.
            if (mi.HasItems) return;
            // Stops the routed Click from bubbling on to the parent entries and other handlers up
            // the tree.
            e.Handled = true;
            mClick?.Invoke(mi.Tag as string ?? "");
        }
    }
}
