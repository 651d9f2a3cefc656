using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Torrimex.Obdatra.Common.UI
{
    /// <summary>
    /// What every dialog has: its key, a title across the top, the menu at the right and a body
    /// that the dialog fills. Text boxes added as fields report their edits through
    /// TextboxContentChanged.
    /// </summary>
    public class NavDialogBase : UserControl
    {
        #region Fields

        private string _key;
        private Label _title;
        private DialogMenu _dialogMenu;
        private Panel _body;

        #endregion

        public NavDialogBase(string key)
        {
            this._key = key;
            this.Dock = DockStyle.Fill;
            this.Font = new Font(FontFamily.GenericSansSerif, 12f);

            this._body = new Panel();
            this._body.Dock = DockStyle.Fill;
            this._body.Padding = new Padding(8);
            this._dialogMenu = new DialogMenu(key);
            this._title = CreateTitle(48);

            // The last added docks first: the title spans the top, the menu takes the right.
            this.Controls.Add(this._body);
            this.Controls.Add(this._dialogMenu);
            this.Controls.Add(this._title);
        }

        /// <summary>
        /// Raised with sender = the box when the user confirms an edit in one of the fields.
        /// </summary>
        public event NavTextboxContentChangedEventHandler TextboxContentChanged;

        #region Properties

        /// <summary>
        /// The key the dialog was made with.
        /// </summary>
        public string Key
        {
            get { return this._key; }
        }

        public string DialogTitle
        {
            get { return this._title.Text; }
            set { this._title.Text = value; }
        }

        public DialogMenu DialogMenu
        {
            get { return this._dialogMenu; }
        }

        /// <summary>
        /// The area below the title and beside the menu.
        /// </summary>
        protected Panel Body
        {
            get { return this._body; }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Adds a captioned text box below the fields already in parent (which holds only fields)
        /// and returns its caption.
        /// </summary>
        protected Label AddField(Control parent, NavTextBox box, string caption)
        {
            Panel field = new Panel();
            field.Dock = DockStyle.Top;
            field.Height = 64;
            Label title = new Label();
            title.Text = caption;
            title.Dock = DockStyle.Top;
            title.Height = 26;
            box.Dock = DockStyle.Top;
            this.WatchBox(box);
            field.Controls.Add(box);
            field.Controls.Add(title);
            parent.Controls.Add(field);
            field.BringToFront();
            return title;
        }

        /// <summary>
        /// A title bar label of the given height, docked at the top.
        /// </summary>
        internal static Label CreateTitle(int height)
        {
            Label title = new Label();
            title.Dock = DockStyle.Top;
            title.Height = height;
            title.Font = new Font(FontFamily.GenericSansSerif, 16f, FontStyle.Bold);
            title.TextAlign = ContentAlignment.MiddleLeft;
            title.BackColor = Color.SteelBlue;
            title.ForeColor = Color.White;
            return title;
        }

        /// <summary>
        /// Reports the box's confirmed edits through TextboxContentChanged.
        /// </summary>
        protected void WatchBox(NavTextBox box)
        {
            box.ContentChanged += new NavTextboxContentChangedEventHandler(this.Box_ContentChanged);
        }

        /// <summary>
        /// A copy of the jpg at path (Windows separators allowed), scaled to size unless it is
        /// empty; null when there is no such file. The copy leaves the file free.
        /// </summary>
        protected static Image LoadImage(string path, Size size)
        {
            path = path.Replace('\\', '/');
            if (!File.Exists(path))
            {
                return null;
            }
            using (Image image = Image.FromFile(path))
            {
                return size.IsEmpty ? new Bitmap(image) : new Bitmap(image, size);
            }
        }

        private void Box_ContentChanged(object sender, NavTextboxContentChangedArgs e)
        {
            if (this.TextboxContentChanged != null)
            {
                this.TextboxContentChanged(sender, e);
            }
        }

        #endregion
    }
}
