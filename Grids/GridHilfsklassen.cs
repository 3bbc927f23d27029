using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Mibelix.Syleno.Grids
{
    /// <summary>
    /// Ereignisdaten mit einem Wert, z.B. die Spalte nach dem Sortieren (MibelixDataGridBase.Sorted).
    /// </summary>
    public class ValueEventArgs<T> : EventArgs
    {
        public ValueEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }

    /// <summary>
    /// Ein Eintrag der Auswahlliste einer Zeile (z.B. Kontoart in der Kontenverwaltung).
    /// </summary>
    public class CBItem
    {
        public int ID { get; set; }
        public string Text { get; set; } = "";

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// Die Einträge der Auswahlliste für eine Zeile der Tabelle.
    /// </summary>
    public class CBColumnItems
    {
        public int Row { get; set; }
        public ObservableCollection<CBItem> Items { get; set; } = new ObservableCollection<CBItem>();
    }

    /// <summary>
    /// Ein Vorschlag der Kategorienliste (lstPopup): Name und ID der Kategorie.
    /// </summary>
    public class Entry
    {
        public int KatId { get; set; }
        public string Text { get; set; } = "";

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// Der Wert, den der Aufrufer einer Zeile mitgibt (SetRowData), meist die ID des Datensatzes.
    /// </summary>
    public class clsRowData
    {
        public int Row { get; set; }
        public int Data { get; set; }
    }

    public static class DataGridExtensions
    {
        /// <summary>
        /// Die Zelle von CurrentCell, wenn ihre Zeile erzeugt ist, sonst null.
        /// </summary>
        public static DataGridCell GetCurrentDataGridCell(this DataGrid dataGrid)
        {
            DataGridCellInfo cellInfo = dataGrid.CurrentCell;
            if (cellInfo.IsValid == false || cellInfo.Column == null)
                return null;
            System.Windows.FrameworkElement content = cellInfo.Column.GetCellContent(cellInfo.Item);
            if (content == null)
                return null;
            return content.Parent as DataGridCell;
        }
    }
}
