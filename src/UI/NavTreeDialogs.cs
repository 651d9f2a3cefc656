/*
 * Builds three dialog bodies, each a NavTree with other controls laid out in the body the base
 * dialog supplies: a library tree beside a column of track boxes and album art, a tree beside a
 * grid with a name box, and two trees side by side. Each dialog holds its trees and boxes
 * privately and exposes them only through properties, events and methods that forward straight to
 * them, keeping no copy of text, flags or selection. Layout relies on WinForms docking, where the
 * control at the front of its parent's z-order is docked last and so gets what the others leave.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Torrimex.Obdatra.Common.UI
{
    /// <summary>
    /// The music library: a tree, the boxes _textBoxTrack, _textBoxArtist, _textBoxAlbum,
    /// _textBoxGenre, _textBoxLabel and _textBoxReleaseDate, and the album art.
    /// </summary>
    public class NavMusicLibDialog : NavDialogBase
    {
        #region Fields

        private NavTree _tree = new NavTree();
        private NavTextBox _textBoxTrack = new NavTextBox("_textBoxTrack");
        private NavTextBox _textBoxArtist = new NavTextBox("_textBoxArtist");
        private NavTextBox _textBoxAlbum = new NavTextBox("_textBoxAlbum");
        private NavTextBox _textBoxGenre = new NavTextBox("_textBoxGenre");
        private NavTextBox _textBoxLabel = new NavTextBox("_textBoxLabel");
        private NavTextBox _textBoxReleaseDate = new NavTextBox("_textBoxReleaseDate");
        private PictureBox _albumArtBox = new PictureBox();
        /// <summary>
        /// Holds the path last set, apart from the image, so the getter returns that string rather
        /// than anything read from the picture box.
        /// </summary>
        private string _albumArt = string.Empty;

        #endregion

        public NavMusicLibDialog(string key)
            : base(key)
        {
            // A 340-wide panel docked right; the left padding of 12 leaves 328 pixels for the
            // boxes and keeps them off the tree's edge.
            Panel fields = new Panel();
            fields.Dock = DockStyle.Right;
            fields.Width = 340;
            fields.Padding = new Padding(12, 0, 0, 0);
            this.AddField(fields, this._textBoxTrack, "Track");
            this.AddField(fields, this._textBoxArtist, "Artist");
            this.AddField(fields, this._textBoxAlbum, "Album");
            this.AddField(fields, this._textBoxGenre, "Genre");
            this.AddField(fields, this._textBoxLabel, "Label");
            this.AddField(fields, this._textBoxReleaseDate, "Release Date");
            this._albumArtBox.Dock = DockStyle.Fill;
            this._albumArtBox.SizeMode = PictureBoxSizeMode.Zoom;
            fields.Controls.Add(this._albumArtBox);
            // Moving the Fill-docked art box to the front makes it docked after the boxes AddField
            // placed, so it takes only the room they leave.
            this._albumArtBox.BringToFront();
            this._tree.Dock = DockStyle.Fill;
            this.Body.Controls.Add(fields);
            // The tree is added behind the fields panel and would be docked first, filling the
            // whole body under the panel.
            this.Body.Controls.Add(this._tree);
            // Bringing it to the front makes it docked last, so the right panel takes its 340
            // pixels first and the tree fills the rest.
            this._tree.BringToFront();
        }

        /// <summary>
        /// Puts the focus on the tree.
        /// </summary>
        public void InitFocus()
        {
            this._tree.FocusTree();
        }

        /// <summary>
        /// The jpg shown as the album art; empty (or a missing file) shows none.
        /// </summary>
        public string AlbumArt
        {
            get { return this._albumArt; }
            set
            {
                // The path is stored before the image changes, so it is kept even if loading the
                // image throws.
                this._albumArt = value;
                // The old image is taken before the swap so it can be disposed once the box holds
                // the new one, and the box never holds a disposed image.
                Image old = this._albumArtBox.Image;
                // An empty string skips LoadImage and clears the box; setting "a.jpg" and then ""
                // loads a.jpg, then sets null and disposes a.jpg's image.
                this._albumArtBox.Image = value.Length == 0 ? null : LoadImage(value, Size.Empty);
                if (old != null)
                {
                    old.Dispose();
                }
            }
        }

        #region Boxes

        /// <summary>
        /// Each Text/ReadOnly pair reads and writes its box directly, so a value typed by the user
        /// is returned as is.
        /// </summary>
        public string TrackText { get { return this._textBoxTrack.Text; } set { this._textBoxTrack.Text = value; } }

        public bool TrackTextReadOnly { get { return this._textBoxTrack.ReadOnly; } set { this._textBoxTrack.ReadOnly = value; } }

        public string ArtistText { get { return this._textBoxArtist.Text; } set { this._textBoxArtist.Text = value; } }

        public bool ArtistTextReadOnly { get { return this._textBoxArtist.ReadOnly; } set { this._textBoxArtist.ReadOnly = value; } }

        public string AlbumText { get { return this._textBoxAlbum.Text; } set { this._textBoxAlbum.Text = value; } }

        public bool AlbumTextReadOnly { get { return this._textBoxAlbum.ReadOnly; } set { this._textBoxAlbum.ReadOnly = value; } }

        public string GenreText { get { return this._textBoxGenre.Text; } set { this._textBoxGenre.Text = value; } }

        public bool GenreTextReadOnly { get { return this._textBoxGenre.ReadOnly; } set { this._textBoxGenre.ReadOnly = value; } }

        public string LabelText { get { return this._textBoxLabel.Text; } set { this._textBoxLabel.Text = value; } }

        public bool LabelTextReadOnly { get { return this._textBoxLabel.ReadOnly; } set { this._textBoxLabel.ReadOnly = value; } }

        public string ReleaseDateText { get { return this._textBoxReleaseDate.Text; } set { this._textBoxReleaseDate.Text = value; } }

        public bool ReleaseDateTextReadOnly { get { return this._textBoxReleaseDate.ReadOnly; } set { this._textBoxReleaseDate.ReadOnly = value; } }

        #endregion

        #region Tree

        /// <summary>
        /// Raised when a node is clicked (single selection, branches selectable as set).
        /// </summary>
        public event NodeClicked TreeNodeSelected
        {
            // Handlers are attached to the tree itself, so the dialog keeps no list of its own;
            // removing takes the same delegate that was added.
            add { this._tree.NodeClicked += value; }
            remove { this._tree.NodeClicked -= value; }
        }

        public string TreeLabelText { get { return this._tree.LabelText; } set { this._tree.LabelText = value; } }

        public bool TreeSelectable { get { return this._tree.Selectable; } set { this._tree.Selectable = value; } }

        public bool TreeMultiSelect { get { return this._tree.MultiSelect; } set { this._tree.MultiSelect = value; } }

        public bool TreeBranchesSelectable { get { return this._tree.BranchesSelectable; } set { this._tree.BranchesSelectable = value; } }

        public void TreeClearAll() { this._tree.ClearAll(); }

        /// <summary>
        /// The branch's code and text are kept apart here, unlike the playlist and transfer
        /// dialogs, where the code is the text.
        /// </summary>
        public void TreeAddBranch(string code, string text) { this._tree.AddBranch(code, text); }

        /// <summary>
        /// The branch is chosen by its index, not by its code.
        /// </summary>
        public void TreeAddLeafToBranch(int branchIndex, string code, string text) { this._tree.AddLeafToBranch(branchIndex, code, text); }

        public void TreeGenerateStructure() { this._tree.GenerateStructure(); }

        /// <summary>
        /// Branch and leaf codes are asked for separately; each call forwards to the tree and
        /// returns what it gives.
        /// </summary>
        public string[] TreeGetSelectedBranchCodes() { return this._tree.GetSelectedBranchCodes(); }

        public string[] TreeGetSelectedLeafCodes() { return this._tree.GetSelectedLeafCodes(); }

        /// <summary>
        /// Clicks the node with the given code, as the user does.
        /// </summary>
        public void TreeClickNode(string code) { this._tree.ClickNode(code); }

        #endregion
    }

    /// <summary>
    /// Maintain playlist: the library tree at the left, the playlist grid at the right with the
    /// playlist name box, _textBox, under the grid's caption.
    /// </summary>
    public class NavTreeGridDialog : NavGridDialogBase
    {
        private NavTree _tree = new NavTree();
        private NavTextBox _textBox = new NavTextBox("_textBox");

        /// <summary>
        /// Puts the name box in the grid panel and the library tree to the left of that panel in
        /// the body.
        /// </summary>
        public NavTreeGridDialog(string key)
            : base(key)
        {
            // The name box is given to WatchBox before it is placed in the grid panel.
            this.WatchBox(this._textBox);
            this._textBox.Dock = DockStyle.Top;
            this.GridPanel.Controls.Add(this._textBox);
            // Index 1 leaves exactly one control of GridPanel in front of the box, docked after
            // it, while every control behind it is docked before; with Top docking this fixes
            // which of them sit above the box.
            this.GridPanel.Controls.SetChildIndex(this._textBox, 1);
            // A 380-wide tree at the left; its right padding of 12 keeps 368 pixels for the tree's
            // content and a gap before the grid.
            this._tree.Dock = DockStyle.Left;
            this._tree.Width = 380;
            this._tree.Padding = new Padding(0, 0, 12, 0);
            this.Body.Controls.Add(this._tree);
            // The tree was added at the back and is docked first; bringing GridPanel to the front
            // docks it last, so it fills what the tree leaves.
            this.GridPanel.BringToFront();
        }

        public string TextBoxContent
        {
            // Reads and writes the box directly; nothing is kept in the dialog.
            get { return this._textBox.Text; }
            set { this._textBox.Text = value; }
        }

        #region Tree

        /// <summary>
        /// Raised when a node is clicked (several selections; a branch takes its leaves).
        /// </summary>
        public event NodeClicked TreeNodeClicked
        {
            // Subscriptions go straight to the tree's NodeClicked, so a handler must remove the
            // same delegate to unsubscribe.
            add { this._tree.NodeClicked += value; }
            remove { this._tree.NodeClicked -= value; }
        }

        public string TreeLabelText { get { return this._tree.LabelText; } set { this._tree.LabelText = value; } }

        public bool TreeSelectable { get { return this._tree.Selectable; } set { this._tree.Selectable = value; } }

        public bool TreeBranchesSelectable { get { return this._tree.BranchesSelectable; } set { this._tree.BranchesSelectable = value; } }

        /// <summary>
        /// Forwards the tree's SelectCascades flag, which this dialog sets alongside
        /// multi-selection as the event's summary says.
        /// </summary>
        public bool TreeSelectCascades { get { return this._tree.SelectCascades; } set { this._tree.SelectCascades = value; } }

        public void TreeClearAll() { this._tree.ClearAll(); }

        /// <summary>
        /// Adds a branch whose code is its text.
        /// </summary>
        public void TreeAddBranch(string text) { this._tree.AddBranch(text, text); }

        /// <summary>
        /// Leaves are added under a branch given by its index, not by the text passed to
        /// TreeAddBranch.
        /// </summary>
        public void TreeAddLeafToBranch(int branchIndex, string code, string text) { this._tree.AddLeafToBranch(branchIndex, code, text); }

        public void TreeGenerateStructure() { this._tree.GenerateStructure(); }

        public string[] TreeGetSelectedLeafCodes() { return this._tree.GetSelectedLeafCodes(); }

        /// <summary>
        /// Clears the tree's selection without clearing its nodes, unlike TreeClearAll.
        /// </summary>
        public void TreeDeselectAll() { this._tree.DeselectAll(); }

        /// <summary>
        /// Clicks the node with the given code, as the user does.
        /// </summary>
        public void TreeClickNode(string code) { this._tree.ClickNode(code); }

        #endregion
    }

    /// <summary>
    /// Transfer media: the portable drive's tree at the left, the library's at the right. Branch
    /// codes are their texts.
    /// </summary>
    public class NavDualTreeDialog : NavDialogBase
    {
        /// <summary>
        /// The left tree lists the portable drive, the right tree the library; every member below
        /// comes in a left and a right form.
        /// </summary>
        private NavTree _left = new NavTree();
        private NavTree _right = new NavTree();

        public NavDualTreeDialog(string key)
            : base(key)
        {
            // A table of two equal columns holds the trees, so each gets half the body's width: a
            // table 800 pixels wide gives 400 per column.
            TableLayoutPanel table = new TableLayoutPanel();
            table.Dock = DockStyle.Fill;
            table.ColumnCount = 2;
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            this._left.Dock = DockStyle.Fill;
            this._right.Dock = DockStyle.Fill;
            // Each tree goes to row 0 of its own column and fills it.
            table.Controls.Add(this._left, 0, 0);
            table.Controls.Add(this._right, 1, 0);
            this.Body.Controls.Add(table);
        }

        #region Trees, left and right in turn

        /// <summary>
        /// Left and right events are separate, so a handler learns which tree was clicked from the
        /// event it subscribed to.
        /// </summary>
        public event NodeClicked TreeLeftNodeSelected
        {
            add { this._left.NodeClicked += value; }
            remove { this._left.NodeClicked -= value; }
        }

        public event NodeClicked TreeRightNodeSelected
        {
            add { this._right.NodeClicked += value; }
            remove { this._right.NodeClicked -= value; }
        }

        public string TreeLabelLeftText { get { return this._left.LabelText; } set { this._left.LabelText = value; } }

        public string TreeLabelRightText { get { return this._right.LabelText; } set { this._right.LabelText = value; } }

        public bool TreeLeftSelectable { get { return this._left.Selectable; } set { this._left.Selectable = value; } }

        public bool TreeRightSelectable { get { return this._right.Selectable; } set { this._right.Selectable = value; } }

        public bool TreeLeftBranchesSelectable { get { return this._left.BranchesSelectable; } set { this._left.BranchesSelectable = value; } }

        public bool TreeRightBranchesSelectable { get { return this._right.BranchesSelectable; } set { this._right.BranchesSelectable = value; } }

        public bool TreeLeftSelectCascades { get { return this._left.SelectCascades; } set { this._left.SelectCascades = value; } }

        public bool TreeRightSelectCascades { get { return this._right.SelectCascades; } set { this._right.SelectCascades = value; } }

        public void TreeLeftClearAll() { this._left.ClearAll(); }

        public void TreeRightClearAll() { this._right.ClearAll(); }

        /// <summary>
        /// Branch codes equal their texts, so two branches with the same text in one tree share a
        /// code.
        /// </summary>
        public void TreeLeftAddBranch(string text) { this._left.AddBranch(text, text); }

        public void TreeRightAddBranch(string text) { this._right.AddBranch(text, text); }

        public void TreeLeftAddLeafToBranch(int branchIndex, string code, string text) { this._left.AddLeafToBranch(branchIndex, code, text); }

        public void TreeRightAddLeafToBranch(int branchIndex, string code, string text) { this._right.AddLeafToBranch(branchIndex, code, text); }

        public void TreeLeftGenerateStructure() { this._left.GenerateStructure(); }

        public void TreeRightGenerateStructure() { this._right.GenerateStructure(); }

        public string[] TreeLeftGetSelectedLeafCodes() { return this._left.GetSelectedLeafCodes(); }

        public string[] TreeRightGetSelectedLeafCodes() { return this._right.GetSelectedLeafCodes(); }

        /// <summary>
        /// Clicks the node with the given code in the left tree, as the user does.
        /// </summary>
        public void TreeLeftClickNode(string code) { this._left.ClickNode(code); }

        /// <summary>
        /// Clicks the node with the given code in the right tree, as TreeLeftClickNode does for the
        /// left.
        /// </summary>
        public void TreeRightClickNode(string code) { this._right.ClickNode(code); }

        #endregion
    }
}
