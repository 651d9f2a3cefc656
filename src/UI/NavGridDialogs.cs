/*
 * Builds the concrete grid dialogs on NavGridDialogBase: one that is only the grid, one with three
 * captioned boxes to the right of it, and one with a captioned box below it. Each adds its field
 * panel to the body and then brings the grid panel to the front so the grid fills only the space
 * the panel leaves. Box edits reach callers through the base TextboxContentChanged.
 */
using System.Windows.Forms;

namespace Torrimex.Obdatra.Common.UI
{
    /// <summary>
    /// A dialog that is only a grid (choose image, select playlist, select drive).
    /// </summary>
    public class NavScrollingGridDialog : NavGridDialogBase
    {
        public NavScrollingGridDialog(string key)
            : base(key)
        {
        }
    }

    /// <summary>
    /// The video library: a grid of videos and the boxes _textTitle, _textAuthor and _textDate.
    /// </summary>
    public class NavVideoLibDialog : NavGridDialogBase
    {
        private NavTextBox _textTitle = new NavTextBox("_textTitle");
        private NavTextBox _textAuthor = new NavTextBox("_textAuthor");
        private NavTextBox _textDate = new NavTextBox("_textDate");

        public NavVideoLibDialog(string key)
            : base(key)
        {
            Panel fields = new Panel();
            fields.Dock = DockStyle.Right;
            fields.Width = 320;
            fields.Padding = new Padding(12, 0, 0, 0);
            // AddField stacks each field below the ones already in the panel, so Title ends up on
            // top, then Author, then Date.
            this.AddField(fields, this._textTitle, "Title");
            this.AddField(fields, this._textAuthor, "Author");
            this.AddField(fields, this._textDate, "Date");
            this.Body.Controls.Add(fields);
            // Bringing the grid panel to the front makes it dock last, so it fills the body left
            // of the 320-pixel field panel instead of lying under it.
            this.GridPanel.BringToFront();
        }

        #region Boxes

        /// <summary>
        /// These setters go through NavTextBox.Text, which counts the set text as confirmed, so
        /// setting a box from code raises no TextboxContentChanged.
        /// </summary>
        public string TextTitle { get { return this._textTitle.Text; } set { this._textTitle.Text = value; } }

        public bool TextTitleReadOnly { get { return this._textTitle.ReadOnly; } set { this._textTitle.ReadOnly = value; } }

        public string TextAuthor { get { return this._textAuthor.Text; } set { this._textAuthor.Text = value; } }

        public bool TextAuthorReadOnly { get { return this._textAuthor.ReadOnly; } set { this._textAuthor.ReadOnly = value; } }

        public string TextDate { get { return this._textDate.Text; } set { this._textDate.Text = value; } }

        public bool TextDateReadOnly { get { return this._textDate.ReadOnly; } set { this._textDate.ReadOnly = value; } }

        #endregion
    }

    /// <summary>
    /// A grid with one captioned text box, _textBox, below it (set media location).
    /// </summary>
    public class NavTextBoxGridDialog : NavGridDialogBase
    {
        private NavTextBox _textBox = new NavTextBox("_textBox");
        private Label _textBoxTitle;

        public NavTextBoxGridDialog(string key)
            : base(key)
        {
            Panel fields = new Panel();
            fields.Dock = DockStyle.Bottom;
            fields.Height = 72;
            // Keeps the caption label that AddField returns so TextBoxTitle can set it later; the
            // field starts with no caption, and the 72-pixel panel holds its 64-pixel field.
            this._textBoxTitle = this.AddField(fields, this._textBox, string.Empty);
            this.Body.Controls.Add(fields);
            this.GridPanel.BringToFront();
        }

        /// <summary>
        /// TextboxContentChanged under the name this dialog is used with.
        /// </summary>
        public event NavTextboxContentChangedEventHandler TextBoxContentChanged
        {
            // Subscribing here subscribes to the base event, so handlers get the box as sender and
            // its confirmed text in the args.
            add { this.TextboxContentChanged += value; }
            remove { this.TextboxContentChanged -= value; }
        }

        public string TextBoxTitle
        {
            get { return this._textBoxTitle.Text; }
            set { this._textBoxTitle.Text = value; }
        }

        public string TextBoxContent
        {
            get { return this._textBox.Text; }
            set { this._textBox.Text = value; }
        }
    }
}
