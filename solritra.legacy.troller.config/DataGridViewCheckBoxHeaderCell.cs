/*
 * Draws a check box in the middle of a column header and flips it when that header is clicked.
 * Whenever the cell is attached to a grid, it hooks that grid's ColumnHeaderMouseClick and keeps
 * its on/off state in _checked. Each flip is reported through OnCheckBoxClicked with the new state
 * and the column index. The cell then invalidates itself so that Paint draws the new state.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace solritra.legacy.troller.config
{
    public delegate void CheckBoxClickedHandler(object sender, DataGridViewCheckBoxHeaderCellEventArgs e);

    /// <summary>
    /// A column header that draws a check box; a click toggles it and raises OnCheckBoxClicked.
    /// </summary>
    public class DataGridViewCheckBoxHeaderCell : DataGridViewColumnHeaderCell
    {
        /// <summary>
        /// Starts unchecked, so the first click reports Checked as true.
        /// </summary>
        private bool _checked;
        /// <summary>
        /// The grid the click handler is attached to, kept so the handler can be detached from that
        /// same grid when the cell moves or leaves.
        /// </summary>
        private DataGridView grid;

        public event CheckBoxClickedHandler OnCheckBoxClicked;

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates dataGridViewElementState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, dataGridViewElementState, value, formattedValue,
                errorText, cellStyle, advancedBorderStyle, paintParts);
            CheckBoxState state = _checked ? CheckBoxState.CheckedNormal : CheckBoxState.UncheckedNormal;
            Size size = CheckBoxRenderer.GetGlyphSize(graphics, state);
            // Centres the glyph using integer division: a 40-pixel-wide cell at X 0 and a 13-pixel
            // glyph give an x of 13.
            Point location = new Point(cellBounds.X + (cellBounds.Width - size.Width) / 2, cellBounds.Y + (cellBounds.Height - size.Height) / 2);
            CheckBoxRenderer.DrawCheckBox(graphics, location, state);
        }

        /// <summary>
        /// The grid raises ColumnHeaderMouseClick for a click on any header, on .NET and on Mono
        /// alike, so the cell listens to the grid it belongs to.
        /// </summary>
        protected override void OnDataGridViewChanged()
        {
            base.OnDataGridViewChanged();
            if (grid != null)
            {
                grid.ColumnHeaderMouseClick -= headerClicked;
            }
            grid = DataGridView;
            if (grid != null)
            {
                grid.ColumnHeaderMouseClick += headerClicked;
            }
        }

        private void headerClicked(object sender, DataGridViewCellMouseEventArgs e)
        {
            // Every header click of the grid arrives here, so clicks on other columns are ignored.
            if (e.ColumnIndex != ColumnIndex)
            {
                return;
            }
            _checked = !_checked;
            if (OnCheckBoxClicked != null)
            {
                OnCheckBoxClicked(this, new DataGridViewCheckBoxHeaderCellEventArgs(_checked, ColumnIndex));
            }
            grid.InvalidateCell(this);
        }
    }
}
