using System;
using System.Windows.Forms;

namespace Torrimex.Obdatra.Common.UI
{
    /// <summary>
    /// A text box that reports an edit once the user confirms it (Enter or leaving the box) and
    /// the text differs from what was last set or confirmed. Text set by code is never reported.
    /// </summary>
    public class NavTextBox : TextBox
    {
        private string _confirmedText = string.Empty;

        public NavTextBox(string name)
        {
            this.Name = name;
        }

        public event NavTextboxContentChangedEventHandler ContentChanged;

        /// <summary>
        /// Text set here counts as confirmed, so it raises nothing.
        /// </summary>
        public override string Text
        {
            get { return base.Text; }
            set
            {
                base.Text = value;
                this._confirmedText = base.Text;
            }
        }

        /// <summary>
        /// Types text and confirms it, as the user does.
        /// </summary>
        public void ConfirmEdit(string text)
        {
            base.Text = text;
            this.Confirm();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                this.Confirm();
            }
            base.OnKeyDown(e);
        }

        protected override void OnLeave(EventArgs e)
        {
            this.Confirm();
            base.OnLeave(e);
        }

        private void Confirm()
        {
            if (base.Text == this._confirmedText)
            {
                return;
            }
            this._confirmedText = base.Text;
            if (this.ContentChanged != null)
            {
                this.ContentChanged(this, new NavTextboxContentChangedArgs(base.Text));
            }
        }
    }
}
