using System;
using System.Windows.Controls;

namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Das DataGrid der Tabellen. Meldet nach dem Sortieren die sortierte Spalte (Sorted), damit
    /// die Tabelle eine zweite Sortierung anhängen kann.
    /// </summary>
    public class MibelixDataGridBase : DataGrid
    {
        public event EventHandler<ValueEventArgs<DataGridColumn>> Sorted;

        protected override void OnSorting(DataGridSortingEventArgs eventArgs)
        {
            base.OnSorting(eventArgs);
            // Handled means the handler sorted itself (or refused), so no sort took place here.
            if (eventArgs.Handled) return;
            Sorted?.Invoke(this, new ValueEventArgs<DataGridColumn>(eventArgs.Column));
        }
    }
}
