using System;
using System.Drawing;
using System.Windows.Forms;

namespace Torrimex.Obdatra.Common.UI
{
    /// <summary>
    /// The grid part of the dialogs: a caption over a list of rows, each with a code. With a
    /// header row the header is row 0 and the first row is row 1. One row at a time can be
    /// selected; a click on a row selects it, or unselects it when it was the selected one,
    /// through GridSetRowSelected and raises GridRowSelected.
    /// </summary>
    public class NavGridDialogBase : NavDialogBase
    {
        #region Fields

        private Panel _gridPanel;
        private Label _gridLabel;
        private ListView _list;
        private ImageList _rowImages;
        private float[] _widthRatios;
        private int _headerRows;
        private ListViewItem _selected;

        #endregion

        public NavGridDialogBase(string key)
            : base(key)
        {
            this._gridLabel = new Label();
            this._gridLabel.Dock = DockStyle.Top;
            this._gridLabel.Height = 30;
            this._list = new ListView();
            this._list.Dock = DockStyle.Fill;
            this._list.View = View.Details;
            this._list.FullRowSelect = true;
            this._list.MultiSelect = false;
            this._list.HeaderStyle = ColumnHeaderStyle.None;
            // The image list sets the row height; it is widened for thumbnails.
            this._rowImages = new ImageList();
            this._rowImages.ColorDepth = ColorDepth.Depth24Bit;
            this._list.SmallImageList = this._rowImages;
            this._list.Click += new EventHandler(this.List_Click);
            this._list.SizeChanged += new EventHandler(this.List_SizeChanged);
            this._gridPanel = new Panel();
            this._gridPanel.Dock = DockStyle.Fill;
            this._gridPanel.Controls.Add(this._list);
            this._gridPanel.Controls.Add(this._gridLabel);
            this.Body.Controls.Add(this._gridPanel);
        }

        /// <summary>
        /// Raised when a row is selected or unselected by a click, or by GridSetRowSelected when
        /// asked to.
        /// </summary>
        public event GridRowClickedEventHandler GridRowSelected;

        /// <summary>
        /// The caption and list, docked to fill the body; a dialog that adds beside it brings it
        /// to the front afterwards so that it fills what is left.
        /// </summary>
        protected Panel GridPanel
        {
            get { return this._gridPanel; }
        }

        public string GridLabelText
        {
            get { return this._gridLabel.Text; }
            set { this._gridLabel.Text = value; }
        }

        #region Rows

        /// <summary>
        /// Sets up empty columns, widths as shares of the grid's width (even shares if null).
        /// </summary>
        public void GridInitialise(int columns, int rowHeight, float[] widthRatios = null)
        {
            this.GridDeleteAllRows();
            this._list.Columns.Clear();
            for (int i = 0; i < columns; i++)
            {
                this._list.Columns.Add(string.Empty);
            }
            this._widthRatios = widthRatios;
            this._rowImages.ImageSize = new Size(1, rowHeight);
            this.List_SizeChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shows cells as the column headers: row 0, kept by GridDeleteAllRows.
        /// </summary>
        public void GridAddHeaderRow(string code, string[] cells)
        {
            for (int i = 0; i < cells.Length; i++)
            {
                this._list.Columns[i].Text = cells[i];
            }
            this._list.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            this._headerRows = 1;
        }

        /// <summary>
        /// Adds a row at the end; redraw is kept for the callers, the list redraws itself.
        /// </summary>
        public void GridAddRow(string code, string[] cells, bool redraw = true)
        {
            this.GridAddRowAt(code, cells, this._list.Items.Count + this._headerRows);
        }

        /// <summary>
        /// Inserts a row so that it becomes row index.
        /// </summary>
        public void GridAddRowAt(string code, string[] cells, int index)
        {
            ListViewItem item = new ListViewItem(cells);
            item.Name = code;
            this._list.Items.Insert(index - this._headerRows, item);
        }

        public void GridDeleteAllRows()
        {
            this._selected = null;
            this._list.Items.Clear();
            this._rowImages.Images.Clear();
        }

        public void GridDeleteCurrentSelectedRow()
        {
            if (this._selected != null)
            {
                this._list.Items.Remove(this._selected);
                this._selected = null;
            }
        }

        /// <summary>
        /// Sets a cell's text; -1 (no row chosen) and rows outside the grid are ignored, as in
        /// GridSetRowSelected.
        /// </summary>
        public void GridSetCellText(int row, int column, string text)
        {
            int item = row - this._headerRows;
            if (item >= 0 && item < this._list.Items.Count)
            {
                this._list.Items[item].SubItems[column].Text = text;
            }
        }

        /// <summary>
        /// Shows the jpg at path as a thumbnail in the row's first column; no file, no image.
        /// </summary>
        public void GridSetCellImage(int row, int column, string jpgPath, bool redraw)
        {
            Size size = new Size(this._rowImages.ImageSize.Height, this._rowImages.ImageSize.Height);
            if (this._rowImages.ImageSize != size)
            {
                this._rowImages.ImageSize = size;
            }
            Image image = LoadImage(jpgPath, size);
            if (image != null)
            {
                this._rowImages.Images.Add(image);
                this._list.Items[row - this._headerRows].ImageIndex = this._rowImages.Images.Count - 1;
            }
        }

        public void GridScrollToTop()
        {
            if (this._list.Items.Count > 0)
            {
                this._list.EnsureVisible(0);
            }
        }

        #endregion

        #region Selection

        public string[] GridSelectedRowCodes()
        {
            return this._selected == null ? new string[0] : new string[] { this._selected.Name };
        }

        /// <summary>
        /// The selected row, -1 when none.
        /// </summary>
        public int GridCurrentSelectedRowIndex()
        {
            return this._selected == null ? -1 : this._selected.Index + this._headerRows;
        }

        /// <summary>
        /// Selects (unselecting any other) or unselects row index and raises GridRowSelected when
        /// raiseEvent is set; -1 and the header are ignored.
        /// </summary>
        public void GridSetRowSelected(int index, bool selected, bool raiseEvent)
        {
            int item = index - this._headerRows;
            if (index < 0 || item < 0 || item >= this._list.Items.Count)
            {
                return;
            }
            if (selected)
            {
                this.MarkSelected(this._list.Items[item]);
            }
            else if (this._list.Items[item] == this._selected)
            {
                this.MarkSelected(null);
            }
            if (raiseEvent && this.GridRowSelected != null)
            {
                this.GridRowSelected(this, new GridRowSelectedEventArgs(this._selected == null ? 0 : 1));
            }
        }

        public void GridMoveSelectedRowBy(int delta)
        {
            if (this._selected != null)
            {
                this.MoveSelectedItem(this._selected.Index + delta);
            }
        }

        public void GridMoveSelectedRowTo(int index)
        {
            this.MoveSelectedItem(index - this._headerRows);
        }

        /// <summary>
        /// Moves the selected item to position to, kept within the list.
        /// </summary>
        private void MoveSelectedItem(int to)
        {
            if (this._selected == null)
            {
                return;
            }
            to = Math.Max(0, Math.Min(to, this._list.Items.Count - 1));
            this._list.Items.Remove(this._selected);
            this._list.Items.Insert(to, this._selected);
            this._selected.EnsureVisible();
        }

        /// <summary>
        /// Makes item (or none) the selection and marks it in colour. The selection is kept here,
        /// not in the ListView, which keeps none.
        /// </summary>
        private void MarkSelected(ListViewItem item)
        {
            if (this._selected != null)
            {
                this._selected.BackColor = Color.Empty;
                this._selected.ForeColor = Color.Empty;
            }
            this._selected = item;
            if (item != null)
            {
                item.BackColor = SystemColors.Highlight;
                item.ForeColor = SystemColors.HighlightText;
                item.EnsureVisible();
            }
        }

        private void List_Click(object sender, EventArgs e)
        {
            if (this._list.SelectedIndices.Count > 0)
            {
                int index = this._list.SelectedIndices[0];
                this._list.SelectedItems.Clear();
                this.GridSetRowSelected(index + this._headerRows, this._list.Items[index] != this._selected, true);
            }
        }

        private void List_SizeChanged(object sender, EventArgs e)
        {
            int width = Math.Max(0, this._list.ClientSize.Width - 4);
            for (int i = 0; i < this._list.Columns.Count; i++)
            {
                float share = this._widthRatios == null ? 1f / this._list.Columns.Count : this._widthRatios[i];
                this._list.Columns[i].Width = (int)(width * share);
            }
        }

        #endregion
    }
}
