using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Interaktionslogik für MibelixUmsGrid_Detail.xaml: Laden und Spaltenreihenfolge.
    /// </summary>
    public partial class MibelixUmsGrid_Detail : MibelixGridBase
    {
        /// <summary>
        /// Ab jetzt gelten Größenänderungen und das PayPal-Layout in SetColumns.
        /// </summary>
        private void MibelixGridBase_Loaded(object sender, RoutedEventArgs e)
        {
            mbLoaded = true;
        }

        /// <summary>
        /// Nach dem Layout-Fenster (bRenewColumnVisibility, ohne Ereignisdaten) wird die
        /// Reihenfolge des Layouts neu gemerkt; verschiebt der Benutzer eine Spalte, kommen die
        /// Positionen ins gespeicherte Layout.
        /// </summary>
        private void aGrid_ColumnDisplayIndexChanged(object sender, DataGridColumnEventArgs e)
        {
            if (bRenewColumnVisibility)
            {
                lDesignIndex = lColumns.Select(c => c.Index).ToList();
                return;
            }
            if (e == null || !mbLoaded) return;
            Save();
        }
    }
}
