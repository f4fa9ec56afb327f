// Stand-in for the SourceGrid library (not served by any registry): a plain scrollable table
// control with only the members that BrineVel calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SourceGrid.Cells;

namespace SourceGrid
{
    /// <summary>
    /// Shows its cells as a table: the fixed rows as headers, every other cell on the BackColor
    /// of its view. Scrolls when the table is larger than the control.
    /// </summary>
    public class Grid : ScrollableControl
    {
        /// <summary>
        /// Every column is drawn 120 pixels wide and every row 20 pixels high in this stub, with no
        /// way to change them. SourceGrid sizes each column and each row on its own.
        /// </summary>
        private const int COLUMN_WIDTH = 120;
        private const int ROW_HEIGHT = 20;

        private List<ICellVirtual[]> m_vRows = new List<ICellVirtual[]>();
        private int m_iColumnsCount;
        private RowsCollection m_rows;

        public Grid()
        {
            m_rows = new RowsCollection(this);
            AutoScroll = true;
            DoubleBuffered = true;
            BackColor = SystemColors.Window;
        }

        public int FixedRows { get; set; }

        public RowsCollection Rows
        {
            get { return m_rows; }
        }

        public int ColumnsCount
        {
            get { return m_iColumnsCount; }
            set
            {
                m_iColumnsCount = value;
                for (int i = 0; i < m_vRows.Count; i++)
                {
                    ICellVirtual[] row = m_vRows[i];
                    Array.Resize(ref row, value);
                    m_vRows[i] = row;
                }
                updateLayout();
            }
        }

        public ICellVirtual this[int row, int column]
        {
            get { return m_vRows[row][column]; }
            set
            {
                m_vRows[row][column] = value;
                Invalidate();
            }
        }

        /// <summary>
        /// One entry a row, header rows included.
        /// </summary>
        public ICellVirtual[] GetCellsAtColumn(int column)
        {
            ICellVirtual[] cells = new ICellVirtual[m_vRows.Count];
            for (int i = 0; i < cells.Length; i++)
            {
                cells[i] = m_vRows[i][column];
            }
            return cells;
        }

        private void updateLayout()
        {
            AutoScrollMinSize = new Size(m_iColumnsCount * COLUMN_WIDTH, m_vRows.Count * ROW_HEIGHT);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            Point offset = AutoScrollPosition;
            int iFirstRow = Math.Max(0, -offset.Y / ROW_HEIGHT);
            int iLastRow = Math.Min(m_vRows.Count, iFirstRow + ClientSize.Height / ROW_HEIGHT + 2);
            for (int r = iFirstRow; r < iLastRow; r++)
            {
                for (int c = 0; c < m_iColumnsCount; c++)
                {
                    Rectangle rect = new Rectangle(offset.X + c * COLUMN_WIDTH, offset.Y + r * ROW_HEIGHT, COLUMN_WIDTH, ROW_HEIGHT);
                    ICellVirtual cell = m_vRows[r][c];
                    // Only the BackColor of the cell's view is used here. In SourceGrid the view
                    // draws the whole cell, with its own border, font and alignment.
                    Color back = (r < FixedRows) ? SystemColors.ButtonFace
                        : (cell != null && cell.View != null) ? cell.View.BackColor : BackColor;
                    using (Brush brush = new SolidBrush(back))
                    {
                        g.FillRectangle(brush, rect);
                    }
                    g.DrawRectangle(SystemPens.ControlDark, rect);
                    if (cell != null && cell.Value != null)
                    {
                        TextRenderer.DrawText(g, cell.Value.ToString(), Font, rect, ForeColor,
                            TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis |
                            (r < FixedRows ? TextFormatFlags.HorizontalCenter : TextFormatFlags.Left));
                    }
                }
            }
        }

        /// <summary>
        /// The rows of the grid: a row is inserted empty, with one slot a column.
        /// </summary>
        public class RowsCollection
        {
            private Grid m_grid;

            internal RowsCollection(Grid grid)
            {
                m_grid = grid;
            }

            public void Insert(int index)
            {
                m_grid.m_vRows.Insert(index, new ICellVirtual[m_grid.m_iColumnsCount]);
                m_grid.updateLayout();
            }

            public void Clear()
            {
                m_grid.m_vRows.Clear();
                m_grid.updateLayout();
            }
        }
    }
}
