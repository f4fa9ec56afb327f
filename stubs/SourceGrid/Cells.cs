// Stand-in for the SourceGrid library (not served by any registry): the cell and view types that
// BrineVel calls.
using System.Drawing;

namespace SourceGrid.Cells
{
    public interface ICellVirtual
    {
        object Value { get; }

        Views.IView View { get; set; }
    }

    /// <summary>
    /// A cell that shows its value as text.
    /// </summary>
    public class Cell : ICellVirtual
    {
        public Cell(object value)
        {
            Value = value;
        }

        public object Value { get; private set; }

        public Views.IView View { get; set; }
    }

    /// <summary>
    /// A header cell; the grid draws the fixed rows as headers.
    /// </summary>
    public class ColumnHeader : Cell
    {
        public ColumnHeader(object value) : base(value)
        {
            AutomaticSortEnabled = true;
        }

        public bool AutomaticSortEnabled { get; set; }
    }
}

namespace SourceGrid.Cells.Views
{
    public interface IView
    {
        Color BackColor { get; }
    }

    /// <summary>
    /// How a cell is drawn: its background colour.
    /// </summary>
    public class Cell : IView
    {
        public Color BackColor { get; set; }
    }
}
