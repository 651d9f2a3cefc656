/*
 * Shows a fixed wait message with a second, initially hidden label for copy progress beneath it;
 * callers turn that label on through PercentageLabelVisible and fill it through PercentageText.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Torrimex.Obdatra.Common.UI
{
    /// <summary>
    /// The busy dialog: a wait message and, while a copy runs, its percentage.
    /// </summary>
    public class NavBusyDialog : NavDialogBase
    {
        private Label _percentage = new Label();

        public NavBusyDialog(string key)
            : base(key)
        {
            Label wait = new Label();
            wait.Text = "Please wait...";
            wait.Dock = DockStyle.Fill;
            wait.TextAlign = ContentAlignment.BottomCenter;
            wait.Font = new Font(this.Font.FontFamily, 20f);
            this._percentage.Dock = DockStyle.Bottom;
            this._percentage.Height = 120;
            this._percentage.TextAlign = ContentAlignment.TopCenter;
            this._percentage.Font = wait.Font;
            this._percentage.Visible = false;
            // _percentage is added last, so it docks first and takes the bottom 120 pixels; wait
            // then fills what is left, with its text sitting at its bottom just above the
            // percentage.
            this.Body.Controls.Add(wait);
            this.Body.Controls.Add(this._percentage);
        }

        public bool PercentageLabelVisible
        {
            get { return this._percentage.Visible; }
            set { this._percentage.Visible = value; }
        }

        public string PercentageText
        {
            get { return this._percentage.Text; }
            set { this._percentage.Text = value; }
        }
    }
}
