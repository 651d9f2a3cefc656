/*
 * Covers the pane with a grey panel that centres a message box holding a title, a text and two
 * buttons. ShowMessage fills the box, stores one answer delegate, shows the cover and centres the
 * box; a button press clears the delegate, hides the cover and only then passes the answer. Only
 * one delegate is held, so showing a second message before the first is answered replaces the
 * first answer's delegate.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Torrimex.Obdatra.Common.UI
{
    /// <summary>
    /// The pane that holds the dialogs. A message covers the whole pane until one of its two
    /// buttons is pressed.
    /// </summary>
    public class PaneBaseControl : UserControl
    {
        #region Fields

        private Panel _cover = new Panel();
        private Panel _messageBox = new Panel();
        private Label _messageTitle;
        private Label _messageText = new Label();
        private Button _topButton = new Button();
        private Button _bottomButton = new Button();
        private NavMessageResponseDelegate _method;

        #endregion

        public PaneBaseControl()
        {
            this.Font = new Font(FontFamily.GenericSansSerif, 12f);
            this._messageTitle = NavDialogBase.CreateTitle(44);
            this._messageText.Dock = DockStyle.Fill;
            this._messageText.Padding = new Padding(16);
            this._messageText.TextAlign = ContentAlignment.MiddleCenter;
            // In the 600-wide box, buttons 240 wide at x 40 and 320 leave 40 pixels at the left,
            // between them and at the right (320 + 240 = 560); 64 high at y 8 in an 84-high panel.
            this._topButton.SetBounds(40, 8, 240, 64);
            this._bottomButton.SetBounds(320, 8, 240, 64);
            this._topButton.Click += new EventHandler(this.MessageButton_Click);
            this._bottomButton.Click += new EventHandler(this.MessageButton_Click);
            Panel buttons = new Panel();
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 84;
            buttons.Controls.Add(this._topButton);
            buttons.Controls.Add(this._bottomButton);

            this._messageBox.Size = new Size(600, 320);
            this._messageBox.BackColor = Color.White;
            this._messageBox.BorderStyle = BorderStyle.FixedSingle;
            // Added first, the Fill label lies in front and is docked last, after the buttons and
            // title have taken their edges.
            this._messageBox.Controls.Add(this._messageText);
            this._messageBox.Controls.Add(buttons);
            this._messageBox.Controls.Add(this._messageTitle);

            this._cover.Dock = DockStyle.Fill;
            this._cover.BackColor = Color.DimGray;
            this._cover.Visible = false;
            this._cover.Controls.Add(this._messageBox);
            this._cover.Resize += new EventHandler(this.Cover_Resize);
            this.Controls.Add(this._cover);
        }

        /// <summary>
        /// Shows a message over the pane; the pressed button's answer goes to method (Confirmed
        /// for the top button). An empty bottom text shows only the top button.
        /// </summary>
        public void ShowMessage(string message, string title, string topButtonText, string bottomButtonText,
            NavMessageResponseDelegate method)
        {
            this._messageTitle.Text = title;
            this._messageText.Text = message;
            this._topButton.Text = topButtonText;
            this._bottomButton.Text = bottomButtonText;
            // A null or empty bottom text hides that button, leaving only the top one.
            this._bottomButton.Visible = bottomButtonText != null && bottomButtonText.Length > 0;
            this._method = method;
            this._cover.Visible = true;
            // Brought to the front so the cover sits above controls added to the pane after it.
            this._cover.BringToFront();
            // Centres the box at once, since Resize fires only when the cover's size changes.
            this.Cover_Resize(this, EventArgs.Empty);
        }

        private void MessageButton_Click(object sender, EventArgs e)
        {
            // The delegate is cleared and the cover hidden before the call, so a handler that
            // calls ShowMessage again keeps its new delegate and shown cover.
            NavMessageResponseDelegate method = this._method;
            this._method = null;
            this._cover.Visible = false;
            if (method != null)
            {
                // Confirmed is true only when the sender is the top button; Response is the
                // pressed button's text.
                method(this, new NavMessageResponseEventArgs(sender == this._topButton, ((Button)sender).Text));
            }
        }

        private void Cover_Resize(object sender, EventArgs e)
        {
            // A 1000×700 cover puts the 600×320 box at (200, 190); a cover 500 wide gives -50,
            // clamped to 0 so the left edge stays visible.
            this._messageBox.Location = new Point(Math.Max(0, (this._cover.Width - this._messageBox.Width) / 2),
                Math.Max(0, (this._cover.Height - this._messageBox.Height) / 2));
        }
    }
}
