using System;
using System.Drawing;
using System.Windows.Forms;

namespace Torrimex.Obdatra.Common.UI
{
    /// <summary>
    /// A menu button: a caption with an optional second line, a state that decides whether it
    /// can be pressed, and optionally a list of choices shown when it is pressed.
    /// </summary>
    public class MultiButton : Button
    {
        #region Fields

        private string _caption;
        private string _additionalButtonText = string.Empty;
        private string[] _choices;
        private int _currentSelectedChildIndex;
        private ButtonState _state = ButtonState.Normal;
        private Delegate _handler;
        private ContextMenuStrip _choiceMenu;

        #endregion

        /// <summary>
        /// A button named by its key; choices holds each choice's DomainData (null for a plain
        /// button), shown as its text before any '|'.
        /// </summary>
        public MultiButton(string key, string caption, string[] choices)
        {
            this.Name = key;
            this._caption = caption;
            this._choices = choices;
            this.UpdateText();
            this.UpdateLook();
            if (choices == null)
            {
                return;
            }
            this._choiceMenu = new ContextMenuStrip();
            this._choiceMenu.Font = new Font(FontFamily.GenericSansSerif, 14f);
            for (int i = 0; i < choices.Length; i++)
            {
                ToolStripItem item = this._choiceMenu.Items.Add(choices[i].Split('|')[0]);
                item.Tag = i;
                item.Click += new EventHandler(this.ChoiceItem_Click);
            }
        }

        #region Properties

        public ButtonState State
        {
            get { return this._state; }
            set
            {
                this._state = value;
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new MethodInvoker(this.UpdateLook));
                }
                else
                {
                    this.UpdateLook();
                }
            }
        }

        /// <summary>
        /// The second caption line.
        /// </summary>
        public string AdditionalButtonText
        {
            get { return this._additionalButtonText; }
            set
            {
                this._additionalButtonText = value == null ? string.Empty : value;
                this.UpdateText();
            }
        }

        /// <summary>
        /// The index of the current choice of a button with choices.
        /// </summary>
        public int CurrentSelectedChildIndex
        {
            get { return this._currentSelectedChildIndex; }
            set { this._currentSelectedChildIndex = value; }
        }

        /// <summary>
        /// The menu's delegate for this button: a MultiChangedEventHandler, an EventHandler or a
        /// MultiClickedEventHandler.
        /// </summary>
        internal Delegate Handler
        {
            set { this._handler = value; }
        }

        private bool CanPress
        {
            get
            {
                return this._state != ButtonState.Disabled && this._state != ButtonState.Selected
                    && this._state != ButtonState.PreEvent;
            }
        }

        #endregion

        #region Pressing

        /// <summary>
        /// Presses the button as a user does, also while its dialog is hidden.
        /// </summary>
        public new void PerformClick()
        {
            this.OnClick(EventArgs.Empty);
        }

        /// <summary>
        /// Picks choice index, as the user does from the list of choices, and hands its
        /// DomainData to the handler.
        /// </summary>
        public void SelectChild(int index)
        {
            if (!this.CanPress)
            {
                return;
            }
            this._currentSelectedChildIndex = index;
            this.Raise(this._choices[index]);
        }

        protected override void OnClick(EventArgs e)
        {
            if (!this.CanPress)
            {
                return;
            }
            base.OnClick(e);
            if (this._choiceMenu == null)
            {
                this.Raise(this.Name);
                return;
            }
            for (int i = 0; i < this._choiceMenu.Items.Count; i++)
            {
                ((ToolStripMenuItem)this._choiceMenu.Items[i]).Checked = i == this._currentSelectedChildIndex;
            }
            this._choiceMenu.Show(this, new Point(0, this.Height));
        }

        private void ChoiceItem_Click(object sender, EventArgs e)
        {
            this.SelectChild((int)((ToolStripItem)sender).Tag);
        }

        private void Raise(string domainData)
        {
            MultiChangedEventHandler changed = this._handler as MultiChangedEventHandler;
            EventHandler plain = this._handler as EventHandler;
            MultiClickedEventHandler clicked = this._handler as MultiClickedEventHandler;
            if (changed != null)
            {
                changed(this, new MultiChangedEventArgs(domainData));
            }
            else if (plain != null)
            {
                plain(this, EventArgs.Empty);
            }
            else if (clicked != null)
            {
                clicked(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Look

        private void UpdateText()
        {
            this.Text = this._additionalButtonText.Length == 0
                ? this._caption : this._caption + "\n" + this._additionalButtonText;
        }

        private void UpdateLook()
        {
            this.Enabled = this.CanPress;
            this.BackColor = this._state == ButtonState.MustClear ? Color.Gold : SystemColors.Control;
        }

        #endregion
    }
}
