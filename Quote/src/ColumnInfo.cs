/*
 * Saves a DataGrid column's header, bound property path, width, sort direction and display
 * position as a value, and writes them back later. The constructor reads a live column. Apply
 * restores width and sort, adds a sort description to the caller's collection when a direction was
 * saved, and limits the saved display index to the grid's current column count.
 */
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using I4Framework;

namespace Quote
{
    public struct ColumnInfo
    {
        public object Header;

        public string PropertyPath;
        public ListSortDirection? SortDirection;
        public int DisplayIndex;
        public double WidthValue;
        public DataGridLengthUnitType WidthType;

        public ColumnInfo(DataGridColumn column)
        {
            Header = column.Header;
            // This cast only succeeds for a DataGridBoundColumn whose Binding is a Binding; any
            // other column type throws InvalidCastException here.
            PropertyPath = ((Binding)((DataGridBoundColumn)column).Binding).Path.Path;
            WidthValue = column.Width.DisplayValue;
            WidthType = column.Width.UnitType;
            SortDirection = column.SortDirection;
            DisplayIndex = column.DisplayIndex;
        }

        public void Apply(DataGridColumn column, int gridColumnCount, SortDescriptionCollection sortDescriptions)
        {
            column.Width = new DataGridLength(WidthValue, WidthType);
            column.SortDirection = SortDirection;
            if (SortDirection != null)
                sortDescriptions.Add(new SortDescription(PropertyPath, SortDirection.Value));
            if (column.DisplayIndex != DisplayIndex)
            {
                int maxIndex = gridColumnCount == 0 ? 0 : gridColumnCount - 1;
                // For example, a saved index of 7 on a grid with 5 columns becomes 4, and with 0
                // columns it becomes 0.
                column.DisplayIndex = DisplayIndex <= maxIndex ? DisplayIndex : maxIndex;
            }
        }
    }
}
