// Stand-in for ComponentOne's C1.Win.C1FlexGrid grid control, drawn by itself: row 0 is the caption row, columns
// are found by name (case-insensitive), hidden columns are not drawn, a click on a data row toggles a bool column
// (raising CellChecked) or shows the column's Editor over the cell (a pick puts the editor's text in the cell and
// raises AfterEdit). ClickCell(row, col) does what a left click on that cell does.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace C1.Win.C1FlexGrid
{
    /// <summary>
    /// The row and column objects hold a back-reference to the grid, so setting a cell value,
    /// column visibility or a collection's Count calls the grid's Changed method, which recomputes
    /// the scroll area from the shown column widths and repaints. Resizing either collection first
    /// cancels any open edit. A column's Editor is moved into the grid's own controls on its first
    /// use, placed over the cell's rectangle, and seeded from the cell text. Its pick and leave
    /// handlers then end the edit through FinishEditing or CancelEditing, which track the open cell
    /// through a shared row and column pair that is -1 when nothing is open.
    /// </summary>
    public delegate void RowColEventHandler(object sender, RowColEventArgs e);

    public class RowColEventArgs : EventArgs
    {
        public int Row { get; }
        public int Col { get; }
        public RowColEventArgs(int row, int col) { Row = row; Col = col; }
    }

    public class Column
    {
        private readonly C1FlexGrid m_Grid;
        private bool m_Visible = true;
        internal int Width = 80;
        internal Column(C1FlexGrid grid) { m_Grid = grid; }

        public string Name { get; set; } = "";
        public bool Visible { get => m_Visible; set { m_Visible = value; m_Grid.Changed(); } }
        public Type DataType { get; set; }
        public bool AllowEditing { get; set; } = true;
        public Control Editor { get; set; }
    }

    public class Row
    {
        private readonly C1FlexGrid m_Grid;
        internal readonly Dictionary<Column, object> Values = new Dictionary<Column, object>();
        internal Row(C1FlexGrid grid) { m_Grid = grid; }

        public object this[string colName]
        {
            get => Values.TryGetValue(m_Grid.Cols[colName], out var v) ? v : null;
            set { Values[m_Grid.Cols[colName]] = value; m_Grid.Changed(); }
        }
    }

    public class RowCollection
    {
        private readonly C1FlexGrid m_Grid;
        internal readonly List<Row> List = new List<Row>();
        internal RowCollection(C1FlexGrid grid) { m_Grid = grid; }

        public int Count
        {
            get => List.Count;
            set => m_Grid.Resize(List, value, () => new Row(m_Grid));
        }
        public Row this[int index] => List[index];
        public Row Add() { Count++; return List[List.Count - 1]; }
    }

    public class ColumnCollection
    {
        private readonly C1FlexGrid m_Grid;
        internal readonly List<Column> List = new List<Column>();
        internal ColumnCollection(C1FlexGrid grid) { m_Grid = grid; }

        public int Count
        {
            get => List.Count;
            set => m_Grid.Resize(List, value, () => new Column(m_Grid));
        }
        public Column this[int index] => List[index];
        public Column this[string name] =>
            List.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase))
            ?? throw new ArgumentException($"No column named '{name}'");
        internal int IndexOf(Column c) => List.IndexOf(c);
    }

    public class C1FlexGrid : ScrollableControl
    {
        private int m_EditRow = -1, m_EditCol = -1;
        private bool m_Loading;   // set while the editor is being filled: its selection events are not picks

        public C1FlexGrid()
        {
            Rows = new RowCollection(this);
            Cols = new ColumnCollection(this);
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw
                | ControlStyles.UserPaint | ControlStyles.Selectable, true);
            AutoScroll = true;
            BackColor = SystemColors.Window;
        }

        public RowCollection Rows { get; }
        public ColumnCollection Cols { get; }
        /// <summary>The row under the mouse at the last move or click; -1 when none.</summary>
        public int MouseRow { get; private set; } = -1;
        private bool m_ExtendLastCol;
        public bool ExtendLastCol { get => m_ExtendLastCol; set { m_ExtendLastCol = value; Changed(); } }

        public event RowColEventHandler AfterEdit;
        public event RowColEventHandler CellChecked;

        private int RowHeight => Font.Height + 6;
        private IEnumerable<Column> Shown => Cols.List.Where(c => c.Visible);

        /// <summary>Sizes each shown column to its widest text.</summary>
        public void AutoSizeCols()
        {
            foreach (var c in Cols.List)
                c.Width = Math.Max(30, Rows.List.Max(r => (int?)TextRenderer.MeasureText(CellText(r, c), Font).Width) ?? 0) + 12;
            Changed();
        }

        /// <summary>Does what a left click on that cell does: sets MouseRow, toggles a bool cell (CellChecked) or
        /// shows the column's editor, then raises MouseClick.</summary>
        public void ClickCell(int row, int col)
        {
            Rectangle r = CellRect(row, col);
            DoClick(row, col, new MouseEventArgs(MouseButtons.Left, 1, r.X + r.Width / 2, r.Y + r.Height / 2, 0));
        }

        /// <summary>Ends editing: puts the editor's text in the cell, hides the editor and raises AfterEdit.</summary>
        public void FinishEditing()
        {
            if (m_EditCol < 0)
                return;
            int row = m_EditRow, col = m_EditCol;
            Control editor = Cols[col].Editor;
            m_EditRow = m_EditCol = -1;
            Rows[row].Values[Cols[col]] = editor.Text;
            editor.Visible = false;
            Changed();
            AfterEdit?.Invoke(this, new RowColEventArgs(row, col));
        }

        /// <summary>Cuts the list to <paramref name="count"/> items or adds new ones up to it (rows or columns).</summary>
        internal void Resize<T>(List<T> list, int count, Func<T> make)
        {
            CancelEditing();
            if (count < list.Count) list.RemoveRange(count, list.Count - count);
            while (list.Count < count) list.Add(make());
            Changed();
        }

        internal void CancelEditing()
        {
            if (m_EditCol >= 0 && m_EditCol < Cols.Count && Cols[m_EditCol].Editor != null)
                Cols[m_EditCol].Editor.Visible = false;
            m_EditRow = m_EditCol = -1;
        }

        internal void Changed()
        {
            int width = Widths().Sum(w => w.Value);
            AutoScrollMinSize = new Size(ExtendLastCol ? 0 : width, Rows.Count * RowHeight);
            Invalidate();
        }

        /// <summary>The shown columns with their drawn widths (the last one stretched by ExtendLastCol).</summary>
        private List<KeyValuePair<Column, int>> Widths()
        {
            var list = Shown.Select(c => new KeyValuePair<Column, int>(c, c.Width)).ToList();
            int total = list.Sum(w => w.Value);
            if (ExtendLastCol && list.Count > 0 && total < ClientSize.Width)
                list[list.Count - 1] = new KeyValuePair<Column, int>(list[list.Count - 1].Key, list[list.Count - 1].Value + ClientSize.Width - total);
            return list;
        }

        /// <summary>The cell's rectangle in client coordinates (empty width for a hidden column).</summary>
        private Rectangle CellRect(int row, int col)
        {
            int x = 0;
            foreach (var w in Widths())
            {
                if (w.Key == Cols[col])
                    return new Rectangle(x + AutoScrollPosition.X, row * RowHeight + AutoScrollPosition.Y, w.Value, RowHeight);
                x += w.Value;
            }
            return new Rectangle(x + AutoScrollPosition.X, row * RowHeight + AutoScrollPosition.Y, 0, RowHeight);
        }

        private void HitTest(Point p, out int row, out int col)
        {
            int y = p.Y - AutoScrollPosition.Y, x = p.X - AutoScrollPosition.X;
            row = y >= 0 && y / RowHeight < Rows.Count ? y / RowHeight : -1;
            col = -1;
            foreach (var w in Widths())
            {
                if (x >= 0 && x < w.Value) { col = Cols.IndexOf(w.Key); break; }
                x -= w.Value;
            }
            if (col < 0) row = -1;
        }

        private static string CellText(Row r, Column c) => r.Values.TryGetValue(c, out var v) && v != null ? v.ToString() : "";

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            int y = AutoScrollPosition.Y;
            foreach (var row in Rows.List)
            {
                int x = AutoScrollPosition.X;
                bool caption = row == Rows.List[0];
                foreach (var w in Widths())
                {
                    var cell = new Rectangle(x, y, w.Value, RowHeight);
                    if (caption)
                        g.FillRectangle(SystemBrushes.Control, cell);
                    if (!caption && (w.Key.DataType == typeof(bool) || row.Values.TryGetValue(w.Key, out var b) && b is bool))
                    {
                        bool on = row.Values.TryGetValue(w.Key, out var v) && v is bool t && t;
                        ControlPaint.DrawCheckBox(g, new Rectangle(x + (w.Value - 13) / 2, y + (RowHeight - 13) / 2, 13, 13),
                            on ? ButtonState.Checked : ButtonState.Normal);
                    }
                    else
                        TextRenderer.DrawText(g, CellText(row, w.Key), Font, Rectangle.Inflate(cell, -3, 0), ForeColor,
                            TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                    g.DrawRectangle(SystemPens.ControlDark, x, y, w.Value - 1, RowHeight - 1);
                    x += w.Value;
                }
                y += RowHeight;
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            HitTest(e.Location, out int row, out _);
            MouseRow = row;
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            MouseRow = -1;
            base.OnMouseLeave(e);
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            HitTest(e.Location, out int row, out int col);
            DoClick(row, col, e);
        }

        private void DoClick(int row, int col, MouseEventArgs e)
        {
            MouseRow = row;
            if (e.Button == MouseButtons.Left && row >= 1 && col >= 0 && Cols[col].AllowEditing)
            {
                Column c = Cols[col];
                if (c.DataType == typeof(bool))
                {
                    Rows[row].Values.TryGetValue(c, out var v);
                    Rows[row][c.Name] = !(v is bool t && t);
                    CellChecked?.Invoke(this, new RowColEventArgs(row, col));
                }
                else if (c.Editor != null)
                    StartEditing(row, col);
            }
            base.OnMouseClick(e);
        }

        private void StartEditing(int row, int col)
        {
            CancelEditing();
            Control editor = Cols[col].Editor;
            if (editor.Parent != this)
            {
                editor.Visible = false;
                Controls.Add(editor);
                if (editor is ComboBox cb)
                {
                    cb.SelectionChangeCommitted += Editor_Picked;
                    cb.SelectedIndexChanged += Editor_Picked;
                }
                editor.Leave += Editor_Leave;
            }
            m_Loading = true;
            if (editor is ComboBox box)
            {
                int i = box.FindStringExact(CellText(Rows[row], Cols[col]));
                if (i >= 0) box.SelectedIndex = i;
            }
            else
                editor.Text = CellText(Rows[row], Cols[col]);
            m_Loading = false;
            m_EditRow = row;
            m_EditCol = col;
            editor.Bounds = CellRect(row, col);
            editor.Visible = true;
            editor.BringToFront();
            editor.Focus();
        }

        /// <summary>Leaving the editor without a pick hides it; a non-list editor keeps what was typed.</summary>
        private void Editor_Leave(object sender, EventArgs e)
        {
            if (m_EditCol >= 0 && Cols[m_EditCol].Editor == sender)
            {
                if (sender is ComboBox) CancelEditing();
                else FinishEditing();
            }
        }

        private void Editor_Picked(object sender, EventArgs e)
        {
            if (!m_Loading && m_EditCol >= 0 && Cols[m_EditCol].Editor == sender)
                FinishEditing();
        }
    }
}
