/*
 * Builds the main form: a pane filling the window holds a flow panel of six entry buttons and nine
 * controller dialogs. Every child of the pane is docked to fill, and all of them are hidden except
 * the one in _shown. Each entry button has the controller fill a dialog and then swaps that dialog
 * in. The controller then steers the window through its events. The dialogs are registered and
 * given their menu delegates before the Initialise calls, and the event handlers are attached
 * after every dialog is registered under its key.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.DataCaching;
using Torrimex.Toolkit.LanguageTranslation;

namespace Torrimex.Obdatra.Applications.Entertainment
{
    /// <summary>
    /// The main window: the library pane with its entry buttons, the controller and its nine
    /// dialogs, one of which is shown at a time in place of the entry buttons.
    /// </summary>
    public class MainWindow : Form
    {
        #region Member Variables
        /// <summary>
        /// Hosts the entry panel and every dialog, is handed to the controller, and shows messages.
        /// </summary>
        private PaneBaseControl _pane;
        private FlowLayoutPanel _entries;
        private EditLibraryController _controller;
        /// <summary>
        /// Dialog key to dialog control; ShowDialogByKey finds dialogs only through this table.
        /// </summary>
        private Hashtable _dialogs = new Hashtable();
        /// <summary>
        /// The one visible child of the pane; starts as the entry panel.
        /// </summary>
        private Control _shown;
        /// <summary>
        /// What Controller_SystemBusy restores when the busy state ends.
        /// </summary>
        private Control _shownBeforeBusy;
        /// <summary>
        /// Kept so EnableDriveEntries can switch the two drive buttons together.
        /// </summary>
        private Button _btnTransferMedia;
        private Button _btnUsePortableDrive;
        #endregion

        public MainWindow()
        {
            this.Text = LT.Get("Media Library");
            this.ClientSize = new Size(1024, 768);

            this._pane = new PaneBaseControl();
            this._pane.Dock = DockStyle.Fill;
            this.Controls.Add(this._pane);

            this._entries = new FlowLayoutPanel();
            this._entries.Dock = DockStyle.Fill;
            this._entries.Padding = new Padding(40);
            this._pane.Controls.Add(this._entries);
            // Buttons appear in the flow panel in the order they are added.
            this.AddEntry("btnModifyMusic", "Modify Music Library", new EventHandler(this.DoModifyMusic));
            this.AddEntry("btnModifyVideo", "Modify Video Library", new EventHandler(this.DoModifyVideo));
            this.AddEntry("btnMaintainPlaylists", "Maintain Playlists", new EventHandler(this.DoMaintainPlaylists));
            this._btnTransferMedia = this.AddEntry("btnTransferMedia", "Transfer Media", new EventHandler(this.DoTransferMedia));
            this._btnUsePortableDrive = this.AddEntry("btnUsePortableDrive", "Use Portable Drive", new EventHandler(this.DoUsePortableDrive));
            this.AddEntry("btnMediaLocation", "Media Location", new EventHandler(this.DoMediaLocation));
            this._shown = this._entries;

            this._controller = new EditLibraryController(this._pane);
            EditLibraryController c = this._controller;

            // The dialogs are made before any Initialise call, since several of them and the
            // worker threads use the dialog fields directly.
            this.AddDialog(c.dialogEditVideoLibrary, c.dialogEditVideoLibrary.Key, c.dialogEditVideoLibrary.DialogMenu, c.GetDialogEditVideoFileMenuDelegates());
            this.AddDialog(c.dialogEditMusicLibrary, c.dialogEditMusicLibrary.Key, c.dialogEditMusicLibrary.DialogMenu, c.GetDialogModifyMusicFileMenuDelegates());
            this.AddDialog(c.dialogChooseImage, c.dialogChooseImage.Key, c.dialogChooseImage.DialogMenu, c.GetChooseImageMenuDelegates());
            this.AddDialog(c.dialogCopyFromPortable, c.dialogCopyFromPortable.Key, c.dialogCopyFromPortable.DialogMenu, c.GetCopyToPortableMenuDelegates());
            // The busy dialog has no menu, so AddDialog skips SetDelegates for it.
            this.AddDialog(c.dialogBusy, c.dialogBusy.Key, null, null);
            this.AddDialog(c.dialogMaintainPlaylist, c.dialogMaintainPlaylist.Key, c.dialogMaintainPlaylist.DialogMenu, c.GetMaintainPlayListDialogMenuDelegates());
            this.AddDialog(c.dialogSelectPlayList, c.dialogSelectPlayList.Key, c.dialogSelectPlayList.DialogMenu, c.GetChoosePlayListMenuDelegates());
            this.AddDialog(c.dialogSetMediaLocation, c.dialogSetMediaLocation.Key, c.dialogSetMediaLocation.DialogMenu, c.GetMediaLocationMenuDelegates());
            this.AddDialog(c.dialogSelectDrive, c.dialogSelectDrive.Key, c.dialogSelectDrive.DialogMenu, c.GetSelectPortableDriveMenuDelegates());

            c.InitialiseVideoDialog();
            c.InitialiseEditMusicFileDialog();
            c.InitialiseChooseImageDialog();
            c.InitialisePortableDriveDialog();
            c.InitialiseMaintainPlaylistDialog();
            c.InitialiseSelectPlayListDialog();
            c.InitialiseSetMediaLocationDialog();
            c.InitialiseSelectDriveDialog();

            c.ShowBusyPane += new ShowBusyPaneDelegate(this.Controller_ShowBusyPane);
            c.ShowMessage += new ShowMessageDelegate(this.Controller_ShowMessage);
            c.DialogViewByChanged += new DialogViewByChangedDelegate(this.Controller_DialogViewByChanged);
            c.SystemBusy += new SystemBusyDelegate(this.Controller_SystemBusy);
            // One handler serves both events, since it only recounts the drives.
            c.DriveInserted += new DriveInsertedDelegate(this.Controller_DriveChanged);
            c.DriveRemoved += new DriveRemovedDelegate(this.Controller_DriveChanged);
            // The drive buttons start enabled only when at least one drive is available.
            this.EnableDriveEntries(c.DrivesAvailable > 0);
        }

        /// <summary>
        /// The controller, as the window joined it to the pane and the dialogs.
        /// </summary>
        public EditLibraryController Controller
        {
            get { return this._controller; }
        }

        #region Building
        /// <summary>
        /// Returns the button so the two drive entries can be kept for enabling and disabling.
        /// </summary>
        private Button AddEntry(string name, string text, EventHandler handler)
        {
            Button button = new Button();
            button.Name = name;
            button.Text = LT.Get(text);
            button.Size = new Size(300, 90);
            button.Font = new Font(FontFamily.GenericSansSerif, 14f);
            button.Click += handler;
            this._entries.Controls.Add(button);
            return button;
        }

        /// <summary>
        /// Registers the dialog hidden; a second dialog under the same key replaces the first in
        /// the table, though both stay in the pane.
        /// </summary>
        private void AddDialog(Control dialog, string key, DialogMenu menu, ArrayList delegates)
        {
            dialog.Dock = DockStyle.Fill;
            dialog.Visible = false;
            this._pane.Controls.Add(dialog);
            this._dialogs[key] = dialog;
            if (menu != null)
                menu.SetDelegates(delegates);
        }
        #endregion

        #region Showing
        /// <summary>
        /// Hides one dialog and shows another; a null key to show goes back to the entry buttons.
        /// </summary>
        private void ShowDialogByKey(string showKey, string hideKey)
        {
            // The dialog named by hideKey may differ from _shown, so both are hidden; an unknown
            // hideKey is ignored.
            if (hideKey != null && this._dialogs[hideKey] != null)
                ((Control)this._dialogs[hideKey]).Visible = false;
            this._shown.Visible = false;
            // A null showKey goes back to the entry buttons; a key that is not registered gives
            // null here, and the next line throws NullReferenceException.
            this._shown = showKey == null ? this._entries : (Control)this._dialogs[showKey];
            this._shown.Visible = true;
            // Every child fills the same pane, so z-order decides which one is on top.
            this._shown.BringToFront();
        }

        private void EnableDriveEntries(bool enabled)
        {
            this._btnTransferMedia.Enabled = enabled;
            this._btnUsePortableDrive.Enabled = enabled;
        }
        #endregion

        #region Entry Buttons
        private void DoModifyMusic(object sender, EventArgs e)
        {
            // The library is filled before the dialog is shown, so it opens on current data.
            this._controller.ModifyFileDialogPopulateLibrary();
            this._controller.InitFocus();
            this.ShowDialogByKey(this._controller.dialogEditMusicLibrary.Key, null);
        }

        private void DoModifyVideo(object sender, EventArgs e)
        {
            this._controller.PopulateVideoGrid();
            this.ShowDialogByKey(this._controller.dialogEditVideoLibrary.Key, null);
        }

        private void DoMaintainPlaylists(object sender, EventArgs e)
        {
            // CreateNewPlaylist runs on every press, before the library list is filled.
            this._controller.CreateNewPlaylist();
            this._controller.DisplayLibraryMaintainPlayList();
            this.ShowDialogByKey(this._controller.dialogMaintainPlaylist.Key, null);
        }

        private void DoTransferMedia(object sender, EventArgs e)
        {
            // Both drive entries open the same dialog; only this flag and the argument to
            // PopulateSelectDrivesDialog differ between them.
            this._controller.PerformTransfer = true;
            this._controller.PopulateSelectDrivesDialog(true);
            this.ShowDialogByKey(this._controller.dialogSelectDrive.Key, null);
        }

        private void DoUsePortableDrive(object sender, EventArgs e)
        {
            this._controller.PerformTransfer = false;
            this._controller.PopulateSelectDrivesDialog(false);
            this.ShowDialogByKey(this._controller.dialogSelectDrive.Key, null);
        }

        private void DoMediaLocation(object sender, EventArgs e)
        {
            // Network devices are fetched before the location dialog is shown.
            this._controller.GetNetworkDevices();
            this.ShowDialogByKey(this._controller.dialogSetMediaLocation.Key, null);
        }
        #endregion

        #region Controller Events
        private void Controller_ShowBusyPane(object sender, ShowBusyPaneEventArgs e)
        {
            this.ShowDialogByKey(e.ShowDialogKey, e.HideDialogKey);
            // After switching, the "MediaLocationSet" action also shows a confirmation message.
            if (e.Action == "MediaLocationSet")
                this._pane.ShowMessage(LT.Get("The media location was set."), LT.Get("Media Location"), LT.Get("Ok"), string.Empty, null);
        }

        private void Controller_ShowMessage(object sender, ShowMessageEventArgs e)
        {
            this._pane.ShowMessage(e.Message, e.Title, e.TopButtonText, e.BottomButtonText, e.Method);
        }

        private void Controller_DialogViewByChanged(object sender, DialogViewByEventArgs e)
        {
            // DataCache runs the accessor under a lock on its data set and writes that data set's
            // XML file after every call, so each view change is saved at once.
            DataCache.Instance.AccessDataCache(new UpdateState(e.DialogName, e.DialogViewBy));
        }

        private void Controller_SystemBusy(object sender, SystemBusyEventArgs e)
        {
            if (e.ShowUnavailable)
            {
                // Remembers the current view before the busy dialog replaces it.
                this._shownBeforeBusy = this._shown;
                this.ShowDialogByKey(this._controller.dialogBusy.Key, null);
            }
            else if (this._shown == this._controller.dialogBusy)
            {
                this._shown.Visible = false;
                this._shown = this._shownBeforeBusy;
                this._shown.Visible = true;
            }
        }

        private void Controller_DriveChanged(object sender, DriveInsertedEventArgs e)
        {
            this.EnableDriveEntries(this._controller.DrivesAvailable > 0);
        }
        #endregion
    }
}
