/*
 * Event data pairing a checked flag with a column index; both are set once by the constructor and
 * are read-only to other classes.
 */
using System;
using System.Windows.Forms;

namespace solritra.legacy.troller.config
{
    public class DataGridViewCheckBoxHeaderCellEventArgs : EventArgs
    {
        public DataGridViewCheckBoxHeaderCellEventArgs(bool bChecked, int index)
        {
            Checked = bChecked;
            ColumnIndex = index;
        }
        public bool Checked { get; private set; }
        public int ColumnIndex { get; private set; }
    };
}
