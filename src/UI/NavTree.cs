using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Torrimex.Obdatra.Common.UI
{
    /// <summary>
    /// The tree part of the dialogs: a caption over a two level tree of branches and leaves,
    /// each with a code. The selection is the tree's own (marked in colour), set by clicks as
    /// the flags say; the TreeView's single selection is not used.
    /// </summary>
    internal class NavTree : Panel
    {
        #region Fields

        private Label _label;
        private TreeView _view;
        private ArrayList _branches = new ArrayList();
        private bool _selectable;
        private bool _multiSelect = true;
        private bool _branchesSelectable;
        private bool _selectCascades;

        #endregion

        public NavTree()
        {
            this._label = new Label();
            this._label.Dock = DockStyle.Top;
            this._label.Height = 30;
            this._view = new TreeView();
            this._view.Dock = DockStyle.Fill;
            this._view.ItemHeight = 36;
            this._view.HideSelection = true;
            this._view.BeforeSelect += new TreeViewCancelEventHandler(this.View_BeforeSelect);
            this._view.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.View_NodeMouseClick);
            this.Controls.Add(this._view);
            this.Controls.Add(this._label);
        }

        /// <summary>
        /// Raised after a click has changed the selection.
        /// </summary>
        public event NodeClicked NodeClicked;

        #region Flags

        public string LabelText
        {
            get { return this._label.Text; }
            set { this._label.Text = value; }
        }

        /// <summary>
        /// Whether clicks select at all.
        /// </summary>
        public bool Selectable
        {
            get { return this._selectable; }
            set { this._selectable = value; }
        }

        /// <summary>
        /// Whether several nodes stay selected; otherwise a click clears the others.
        /// </summary>
        public bool MultiSelect
        {
            get { return this._multiSelect; }
            set { this._multiSelect = value; }
        }

        public bool BranchesSelectable
        {
            get { return this._branchesSelectable; }
            set { this._branchesSelectable = value; }
        }

        /// <summary>
        /// Whether choosing a branch chooses its leaves.
        /// </summary>
        public bool SelectCascades
        {
            get { return this._selectCascades; }
            set { this._selectCascades = value; }
        }

        #endregion

        #region Building

        /// <summary>
        /// Empties the tree and what was added.
        /// </summary>
        public void ClearAll()
        {
            this._branches.Clear();
            this._view.Nodes.Clear();
        }

        /// <summary>
        /// Adds a branch (shown at the next GenerateStructure).
        /// </summary>
        public void AddBranch(string code, string text)
        {
            TreeNode branch = new TreeNode(text);
            branch.Name = code;
            this._branches.Add(branch);
        }

        public void AddLeafToBranch(int branchIndex, string code, string text)
        {
            TreeNode leaf = new TreeNode(text);
            leaf.Name = code;
            ((TreeNode)this._branches[branchIndex]).Nodes.Add(leaf);
        }

        /// <summary>
        /// Shows the branches added since ClearAll, none selected.
        /// </summary>
        public void GenerateStructure()
        {
            this._view.BeginUpdate();
            this._view.Nodes.Clear();
            this._view.Nodes.AddRange((TreeNode[])this._branches.ToArray(typeof(TreeNode)));
            this._view.EndUpdate();
        }

        #endregion

        #region Selection

        public string[] GetSelectedBranchCodes()
        {
            return this.GetSelectedCodes(false);
        }

        public string[] GetSelectedLeafCodes()
        {
            return this.GetSelectedCodes(true);
        }

        public void DeselectAll()
        {
            foreach (TreeNode branch in this._view.Nodes)
            {
                Mark(branch, false);
                foreach (TreeNode leaf in branch.Nodes)
                {
                    Mark(leaf, false);
                }
            }
        }

        /// <summary>
        /// Clicks the first node (branches before leaves) with the given code, as the user does.
        /// </summary>
        public void ClickNode(string code)
        {
            TreeNode[] found = this._view.Nodes.Find(code, true);
            if (found.Length > 0)
            {
                this.PressNode(found[0]);
            }
        }

        /// <summary>
        /// A click toggles the node; without MultiSelect it clears the others first. With
        /// SelectCascades a branch takes its leaves along and unchoosing a leaf unchooses its
        /// branch.
        /// </summary>
        private void PressNode(TreeNode node)
        {
            bool isBranch = node.Parent == null;
            if (isBranch)
            {
                node.Expand();
            }
            if (this._selectable && (!isBranch || this._branchesSelectable))
            {
                bool select = !IsMarked(node);
                if (!this._multiSelect)
                {
                    this.DeselectAll();
                }
                Mark(node, select);
                if (isBranch && this._selectCascades)
                {
                    foreach (TreeNode leaf in node.Nodes)
                    {
                        Mark(leaf, select);
                    }
                }
                if (!isBranch && !select && this._selectCascades)
                {
                    Mark(node.Parent, false);
                }
            }
            if (this.NodeClicked != null)
            {
                this.NodeClicked(this, new NodeClickedEventArgs());
            }
        }

        private string[] GetSelectedCodes(bool leaves)
        {
            ArrayList codes = new ArrayList();
            foreach (TreeNode branch in this._view.Nodes)
            {
                if (!leaves && IsMarked(branch))
                {
                    codes.Add(branch.Name);
                }
                foreach (TreeNode leaf in branch.Nodes)
                {
                    if (leaves && IsMarked(leaf))
                    {
                        codes.Add(leaf.Name);
                    }
                }
            }
            return (string[])codes.ToArray(typeof(string));
        }

        private static bool IsMarked(TreeNode node)
        {
            return node.Tag != null && (bool)node.Tag;
        }

        private static void Mark(TreeNode node, bool selected)
        {
            node.Tag = selected;
            node.BackColor = selected ? SystemColors.Highlight : Color.Empty;
            node.ForeColor = selected ? SystemColors.HighlightText : Color.Empty;
        }

        #endregion

        #region Focus and mouse

        /// <summary>
        /// Puts the focus on the tree.
        /// </summary>
        public void FocusTree()
        {
            this._view.Focus();
        }

        private void View_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            e.Cancel = true;
        }

        private void View_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Node.Bounds.Contains(e.Location))
            {
                this.PressNode(e.Node);
            }
        }

        #endregion
    }
}
