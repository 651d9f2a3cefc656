/*
 * These are the event-argument types and delegates the entertainment application uses to signal
 * busy panes, messages, media location changes, view-by changes and drive insertion or removal.
 * Alongside them is part of a controller that drives the media-location dialog and reads and
 * writes the music and video library XML. The two dialog handlers keep the set-location button in
 * step with a typed node name and a grid selection: either input can enable it, and choosing one
 * clears the other. GetNetworkDevices fills that grid from the node status register, and the XML
 * writers publish change events through the event mediator after a successful write.
 */
using System;
using System.IO;

using Torrimex.Obdatra.DataCaching;
using Torrimex.Obdatra.Data.GlobalData;
using Torrimex.Obdatra.Data.LocalData;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.LogicalDiskHelpers;
using Torrimex.Obdatra.ServerStatusTracking;
using Torrimex.Obdatra.Logging;
using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Toolkit.ExceptionManagement;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using System.Collections;

namespace Torrimex.Obdatra.Applications.Entertainment
{
    #region Control Application Delegates

    [System.Reflection.Obfuscation(Feature = "renaming")]
    public enum Displaying
    {
        /// <summary>
        /// Values count up from zero in declaration order, so Artist is 1, Video is 4 and Undefined
        /// is 5; any stored or compared integer depends on this order.
        /// </summary>
        Album = 0,
        Artist,
        Genre,
        Playlist,
        Video,
        Undefined
    }

    /// <summary>
    /// Names one dialog to show, one to hide, and an action string for the receiver of the
    /// busy-pane event.
    /// </summary>
    public class ShowBusyPaneEventArgs : EventArgs
    {
        string _HideDialogKey;
        string _ShowDialogKey;
        string _Action;
        public string HideDialogKey { get { return _HideDialogKey; } set { _HideDialogKey = value; } }
        public string ShowDialogKey { get { return _ShowDialogKey; } set { _ShowDialogKey = value; } }
        public string Action { get { return _Action; } set { _Action = value; } }

        /// <summary>
        /// The arguments come in the order show key, hide key, action, which is the reverse of how
        /// the two key properties are declared; swapping the first two would swap which dialog
        /// appears.
        /// </summary>
        public ShowBusyPaneEventArgs(string ShowKey, string HideKey, string action)
        {
            _ShowDialogKey = ShowKey;
            _HideDialogKey = HideKey;
            _Action = action;
        }
    }
    public class MediaLocationChangedEventArgs : EventArgs
    {
        string _NewLocation;
        public string NewLocation { get { return _NewLocation; } set { _NewLocation = value; } }

        /// <summary>
        /// The location string is stored exactly as given, with no check that it exists or is well
        /// formed.
        /// </summary>
        public MediaLocationChangedEventArgs(string newLocation)
        {
            _NewLocation = newLocation;
        }
    }
    public delegate void MediaLocationChangedDelegate(object sender, MediaLocationChangedEventArgs e);

    public delegate void ShowBusyPaneDelegate(object sender, ShowBusyPaneEventArgs e);

    public class DialogViewByEventArgs : EventArgs
    {
        string _dialogName;
        string _dialogViewBy;
        public string DialogName { get { return _dialogName; } set { _dialogName = value; } }
        public string DialogViewBy { get { return _dialogViewBy; } set { _dialogViewBy = value; } }

        public DialogViewByEventArgs(string dialogName, string dialogViewBy)
        {
            _dialogName = dialogName;
            _dialogViewBy = dialogViewBy;
        }
    }
    public delegate void DialogViewByChangedDelegate(object sender, DialogViewByEventArgs e);

    /// <summary>
    /// Bundles the message text, title, two button captions and a NavMessageResponseDelegate
    /// callback into one payload.
    /// </summary>
    public class ShowMessageEventArgs : EventArgs
    {
        string _Message;
        string _Title;
        string _TopButtonText;
        string _BottomButtonText;
        NavMessageResponseDelegate _Method;
        public string Message { get { return _Message; } set { _Message = value; } }
        public string Title { get { return _Title; } set { _Title = value; } }
        public string TopButtonText { get { return _TopButtonText; } set { _TopButtonText = value; } }
        public string BottomButtonText { get { return _BottomButtonText; } set { _BottomButtonText = value; } }
        public NavMessageResponseDelegate Method { get { return _Method; } set { _Method = value; } }

        public ShowMessageEventArgs(string message, string title, string topButtonText, string bottomButtonText, 
            NavMessageResponseDelegate method)
        {
            _Message = message;
            _Title = title;
            _TopButtonText = topButtonText;
            _BottomButtonText = bottomButtonText;
            _Method = method;
        }
    }
    public delegate void ShowMessageDelegate(object sender, ShowMessageEventArgs e);

    public class SystemBusyEventArgs : EventArgs
    {
        bool _ShowUnavailable = true;
        public bool ShowUnavailable { get { return _ShowUnavailable; } set { _ShowUnavailable = value; } }


        /// <summary>
        /// ShowUnavailable always ends up equal to the constructor argument.
        /// </summary>
        public SystemBusyEventArgs(bool showUnavailable)
        {
            _ShowUnavailable = showUnavailable;
        }
    }
    public delegate void SystemBusyDelegate(object sender, SystemBusyEventArgs e);

    public class DriveInsertedEventArgs : EventArgs
    {
        bool _HasMediaDirectories;
        bool _currentShareOnline;
        int _drivesAvailable;

        public bool HasMediaDirectories { get { return _HasMediaDirectories; } set { _HasMediaDirectories = value; } }
        public bool CurrentShareOnline { get { return _currentShareOnline; } set { _currentShareOnline = value; } }
        public int DrivesAvailable { get { return _drivesAvailable; } set { _drivesAvailable = value; } }

        /// <summary>
        /// This overload leaves CurrentShareOnline false and DrivesAvailable zero, which are the
        /// field defaults.
        /// </summary>
        public DriveInsertedEventArgs(bool mediaDirectories)
        {
            _HasMediaDirectories = mediaDirectories;
        }

        public DriveInsertedEventArgs(bool mediaDirectories, bool currentShareOnline, int drivesAvailable)
        {
            _HasMediaDirectories = mediaDirectories;
            _currentShareOnline = currentShareOnline;
            _drivesAvailable = drivesAvailable;
        }
    }
    public delegate void DriveInsertedDelegate(object sender, DriveInsertedEventArgs e);
    /// <summary>
    /// Removal reuses DriveInsertedEventArgs, so removal handlers receive the same three fields as
    /// insertion handlers.
    /// </summary>
    public delegate void DriveRemovedDelegate(object sender, DriveInsertedEventArgs e);
    #endregion Control Application Delegates

    public partial class EditLibraryController
    {

        /// <summary>
        /// Static, so every controller instance logs through the one "EntertainmentLib" filter.
        /// </summary>
        public static TraceLogFilter Log = new TraceLogFilter("EntertainmentLib");

        /// <summary>
        /// These delegate types take the event arguments without a sender, unlike the public event
        /// delegates above.
        /// </summary>
        public delegate void OnPopulatePortableTree();
        public delegate void OnSetDialogPercentageDelegate(bool visible, string percentage);
        public delegate void OnShowBusyPaneDelegate(ShowBusyPaneEventArgs e);
        public delegate void OnShowMessageDelegate(ShowMessageEventArgs e);
        public delegate void OnSystemBusyDelegate(SystemBusyEventArgs e);

        #region Event Handlers
        /// <summary>
        /// A non-empty typed name is accepted only if a Music or Video share answers under it. For
        /// example, typing SRV1 probes \\SRV1\Music and then \\SRV1\Video. When the text is empty,
        /// the button state follows the grid selection instead.
        /// </summary>
        private void _dialogSetMediaLocation_TextBoxContentChanged(object sender, NavTextboxContentChangedArgs e)
        {
            string nodeName = _dialogSetMediaLocation.TextBoxContent;
            if (nodeName != string.Empty)
            {
                bool exists = false;
                // Any exception while probing, such as one caused by a malformed name, leaves
                // exists false, so the name is treated as unreachable.
                try
                {
                    string testUNC = string.Format("\\\\{0}\\Music", nodeName);
                    string testUNCVid = string.Format("\\\\{0}\\Video", nodeName);
                    if (Directory.Exists(testUNC) || Directory.Exists(testUNCVid)) exists = true;
                }
                catch
                { }

                if (exists)
                {
                    // Deselects the current grid row, so a typed name and a grid selection are
                    // never both active.
                    _dialogSetMediaLocation.GridSetRowSelected(_dialogSetMediaLocation.GridCurrentSelectedRowIndex(), false, false);

                    _dialogSetMediaLocation.DialogMenu.GetButton("MainPanel", "btnSetLocation").State = ButtonState.MustClear;
                }
                else
                {
                    // An unreachable name is wiped rather than left in the box, and the button
                    // returns to PreEvent.
                    _dialogSetMediaLocation.TextBoxContent = string.Empty;

                    _dialogSetMediaLocation.DialogMenu.GetButton("MainPanel", "btnSetLocation").State = ButtonState.PreEvent;
                }
            }
            else
            {
                // A row index of -1 means no row is selected, so with empty text there is nothing
                // to set.
                if (_dialogSetMediaLocation.GridCurrentSelectedRowIndex() == -1)
                {
                    _dialogSetMediaLocation.DialogMenu.GetButton("MainPanel", "btnSetLocation").State = ButtonState.PreEvent;
                }
                else
                {
                    _dialogSetMediaLocation.DialogMenu.GetButton("MainPanel", "btnSetLocation").State = ButtonState.MustClear;
                }
            }
        }

        /// <summary>
        /// Mirrors the textbox handler: selecting a row clears the typed name, and deselecting
        /// falls back to whether any text remains.
        /// </summary>
        private void EntertainmentLibraryLocationGridRowSelected(object sender, GridRowSelectedEventArgs e)
        {
            if (e.NumRowsSelected > 0)
            {
                _dialogSetMediaLocation.TextBoxContent = string.Empty;

                _dialogSetMediaLocation.DialogMenu.GetButton("MainPanel", "btnSetLocation").State = ButtonState.MustClear;
            }
            else
            {
                if (_dialogSetMediaLocation.TextBoxContent == string.Empty)
                {
                    _dialogSetMediaLocation.DialogMenu.GetButton("MainPanel", "btnSetLocation").State = ButtonState.PreEvent;
                }
                else
                {
                    _dialogSetMediaLocation.DialogMenu.GetButton("MainPanel", "btnSetLocation").State = ButtonState.MustClear;
                }
            }
        }

        #endregion Event Handlers

        #region Entertainment Library Location



        #region Entertainment Library Location
        /// <summary>
        /// Rebuilds the server grid from scratch each call, so rows never accumulate across
        /// repeated opens.
        /// </summary>
        public void GetNetworkDevices()
        {
            // Clear data in grid
            _dialogSetMediaLocation.GridDeleteAllRows();

            // Populate grid of servers that media is available on.
            ArrayList MediaServers = NodeStatusRegister.Instance.AvailableNodes;
            int gridRow = 0;
            // foreach casts each element to string, so a non-string entry in AvailableNodes would
            // throw InvalidCastException.
            foreach (string server in MediaServers)
            {
                string newServer = server;
                // The local-machine test ignores case. For example, server "DEN" on machine "den"
                // is shown as "DEN (This Node)" with the translated suffix, while the row key
                // stays "DEN".
                if (server.ToUpper() == Environment.MachineName.ToUpper())
                {
                    newServer = newServer + " " + LT.Get("(This Node)");
                }
                _dialogSetMediaLocation.GridAddRow(server, new string[] { newServer }, true);
                // This match is case-sensitive, unlike the local-machine test, so the current
                // server is preselected only if its spelling matches exactly.
                if (_MediaServer == server)
                {
                    _dialogSetMediaLocation.GridSetRowSelected(gridRow, true, true);
                }
                // gridRow tracks the insertion index, so GridSetRowSelected targets the row just
                // added.
                gridRow++;
            }
        }
        #endregion Entertainment Library Location

        /// <summary>
        /// Does nothing when musicLibrary is null. Otherwise it clears musicLibrary and then tries
        /// the configured location first. Only if this machine is the media server, compared
        /// case-sensitively, does it fall back to searching fixed drives. If no file is found,
        /// nothing is read after the clear.
        /// </summary>
        private void RefreshMusicLibrary()
        {
            if (musicLibrary != null)
            {
                musicLibrary.Clear();
                // Try primary music Library first
                FileInfo file = new FileInfo(_MusicLibraryLocation + "\\MusicLibrary.xml");
                if (file.Exists)
                {
                    _MusicLibrary.ReadXml(_MusicLibraryLocation + "\\MusicLibrary.xml");
                    return;
                }
                else
                {
                    // No primary music library so try to find one
                    if (_MediaServer == Environment.MachineName)
                    {
                        // We are the Media Server so look for a local library
                        foreach (string drive in RemovableDriveHelper.Instance.FixedDrives)
                        {
                            // Load Music Library from first device with a library
                            file = new FileInfo(drive + "\\Music\\MusicLibrary.xml");
                            // The first drive in FixedDrives order that holds
                            // Music\MusicLibrary.xml wins, and later drives are not examined.
                            if (file.Exists)
                            {
                                _MusicLibrary.ReadXml(drive + "\\Music\\MusicLibrary.xml");
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Passes the focus request straight to the edit-music-library dialog.
        /// </summary>
        public void InitFocus()
        {
            _dialogEditMusicLibrary.InitFocus();
        }

        #region Periodic Writes to XML Methods

        private delegate void OnWriteToXMLForEvents();

        #endregion Periodic Writes to XML Methods

        /// <summary>
        /// Builds the default path by plain concatenation. For example, a location of \\SRV1\Music
        /// becomes \\SRV1\Music\MusicLibrary.xml.
        /// </summary>
        private void WriteMusicToXML(bool raiseEvent)
        {
            WriteMusicToXML(_MusicLibraryLocation + "\\MusicLibrary.xml", raiseEvent);
        }

        /// <summary>
        /// A write failure is published and ends the call, so no change event announces a file that
        /// was not updated; otherwise the event is published when raiseEvent is true.
        /// </summary>
        private void WriteMusicToXML(string musicLibraryLocation, bool raiseEvent)
        {
            try
            {
                musicLibrary.WriteXml(musicLibraryLocation);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
                return;
            }

            // The empty string passed to MusicLibraryChangedEventArgs carries no detail, so every
            // subscriber gets the same refresh signal.
            if (raiseEvent)
            {
                //Send event to enforce refresh of library on audio panel
                EventMediatorFacade.Publish(new MusicLibraryChangedEventArgs(string.Empty));
            }
        }

        private void WriteVideoToXML(bool raiseEvent)
        {
            // Builds the default video path the same way, by appending \VideoLibrary.xml to
            // _VideoLibraryLocation.
            WriteVideoToXML(_VideoLibraryLocation + "\\VideoLibrary.xml", raiseEvent);
        }

        /// <summary>
        /// Same contract as the music writer: an error is published and no event is raised; else
        /// the event is raised on request.
        /// </summary>
        private void WriteVideoToXML(string videoLibraryLocation, bool raiseEvent)
        {
            try
            {
                videoLibrary.WriteXml(videoLibraryLocation);
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
                return;
            }

            if (raiseEvent)
            {
                //Send event to enforce refresh of library on video panel
                EventMediatorFacade.Publish(new VideoLibraryChangedEventArgs(string.Empty));
            }
        }

        /// <summary>
        /// Gets the setting value from the EntertainmentsState xml.
        /// </summary>
        /// <param name="stateName">The state name we want to get the value for.</param>
        /// <returns>The state value for the passed state.</returns>
        private string GetStateSetting(string stateName)
        {


            // If the cache returns something other than an EntertainmentState, the as cast yields
            // null and the lock throws ArgumentNullException.
            EntertainmentState state = DataCache.Instance.GetDataSet(typeof(EntertainmentState)) as EntertainmentState;
            // Locks the shared cached dataset, so this row lookup does not interleave with other
            // code that locks the same instance.
            lock (state)
            {
                // Check if state exists
                EntertainmentState.StateRow stateRow = state.State.FindByStateName(stateName);
                // A missing state name and a stored empty value both come back as string.Empty, so
                // callers cannot tell the two apart.
                if (stateRow != null)
                {
                    // If it exists return the state setting
                    return stateRow.StateValue;
                }
                else
                {
                    // If it doesn't exist return empty string
                    return string.Empty;
                }
            }
        }

        #endregion Entertainment Library Location
    }
}
