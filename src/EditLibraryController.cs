/*
 * Drives the library-editing screens of an entertainment pane. It builds and wires its navigation
 * dialogs on first use, loads the video and music libraries from XML, and edits or deletes video
 * entries. A library is read from its configured location or, when the media server is this
 * machine, from the first fixed drive that holds the file. Edits flow from dialog events into
 * UpdateVideo or DeleteVideo, which change the in-memory row, call WriteVideoToXML and publish a
 * library-changed event whose handler here rebuilds the video grid. Confirmations, busy panes and
 * drive changes are raised as events for the owner to handle.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Torrimex.Obdatra.Applications;
using Torrimex.Obdatra.Common.UI;
using ButtonState = Torrimex.Obdatra.Common.UI.ButtonState;
using Torrimex.Obdatra.DataCaching;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.LogicalDiskHelpers;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using Torrimex.Obdatra.Logging;
using Torrimex.Obdatra.SetupProperties;
using Torrimex.Obdatra.Data.GlobalData;
using Torrimex.Obdatra.Data.LocalData;
using Torrimex.Toolkit.LanguageTranslation;

namespace Torrimex.Obdatra.Applications.Entertainment
{
    public partial class EditLibraryController
	{
        // *** private fields 
        private PaneBaseControl _pane;
     
		// dialogs
		private NavVideoLibDialog _dialogEditVideoLibrary;
        /// <summary>
        /// Each dialog field stays null until its matching property getter first runs. Handlers
        /// that read the field directly instead of going through the property return early or do
        /// nothing before that.
        /// </summary>
        private NavMusicLibDialog _dialogEditMusicLibrary;
        private NavScrollingGridDialog _dialogChooseImage;
		private NavDualTreeDialog _dialogCopyFromPortable;
        private NavBusyDialog _dialogBusy;
		private NavTreeGridDialog _dialogMaintainPlaylist;
		private NavScrollingGridDialog _dialogSelectPlayList;
		private NavTextBoxGridDialog _dialogSetMediaLocation;
		private NavScrollingGridDialog _dialogSelectDrive;

        /// <summary>
        /// The video set uses the MusicLibrary type as well; the getter below fills it from
        /// VideoLibrary.xml.
        /// </summary>
        private MusicLibrary _VideoLibrary;
        private MusicLibrary _MusicLibrary;

        /// <summary>
        /// These fields are plain backing stores for the public accessors further down.
        /// </summary>
        private string _CurrentDialog;
        private string _PortableDriveRoot;
        private DirectoryInfo _ChooseImageParentDirectory;
        private Displaying _displayCopyFromPortableBy;
        /// <summary>
        /// The constructor may overwrite this with the server name parsed from the music library
        /// path, and the MediaServer setter overwrites it too.
        /// </summary>
        private string _MediaServer = string.Empty;

        private bool _PerformTransfer = true;
        /// <summary>
        /// As with the IDs declared later, -1 marks that nothing is chosen.
        /// </summary>
        private int _playlistTrackCancelPosition = -1;
		private string _MusicLibraryLocation = string.Empty;
        private string _VideoLibraryLocation = string.Empty;
		// *** end scope private fields

		// dialogs
		public NavVideoLibDialog dialogEditVideoLibrary
		{
			// The dialog is built on first read with its fixed key and cached for later calls.
			get
			{
				if ( _dialogEditVideoLibrary == null )
					_dialogEditVideoLibrary = new NavVideoLibDialog( "EditVideo" );

				return _dialogEditVideoLibrary;
			}
			// A value assigned here replaces the dialog as it is, without any of the setup the
			// getter would do.
			set
			{
				_dialogEditVideoLibrary = value;
			}
		}

		public NavMusicLibDialog dialogEditMusicLibrary
		{
			get
			{
				// The tree is configured for single selection where branches count as selectable.
				// Node clicks and visibility changes are wired once, at creation only, so repeated
				// reads never add duplicate handlers.
				if ( _dialogEditMusicLibrary == null )
				{
					_dialogEditMusicLibrary = new NavMusicLibDialog( "EditMusic" );
                    _dialogEditMusicLibrary.TreeSelectable = true;
                    _dialogEditMusicLibrary.TreeMultiSelect = false;
                    _dialogEditMusicLibrary.TreeBranchesSelectable = true;
                    _dialogEditMusicLibrary.TreeNodeSelected += new NodeClicked(ModifyMusicDialog_NodeClicked);
                    _dialogEditMusicLibrary.VisibleChanged += new EventHandler(_dialogEditMusicLibrary_VisibleChanged);
                }

				return _dialogEditMusicLibrary;
			}
			set
			{
				_dialogEditMusicLibrary = value;
			}
		}

        public NavScrollingGridDialog dialogChooseImage
        {
            get
            {
                // The visibility handler is attached only when the dialog is created, so a dialog
                // assigned through the setter gets no handler.
                if (_dialogChooseImage == null)
                {
                    _dialogChooseImage = new NavScrollingGridDialog("ChooseImage");
                    _dialogChooseImage.VisibleChanged += new EventHandler(_dialogChooseImage_VisibleChanged);
                }

                return _dialogChooseImage;
            }
            set
            {
                _dialogChooseImage = value;
            }
        }

		public NavDualTreeDialog dialogCopyFromPortable
		{
			get
			{
				// Both trees allow selecting a branch and cascade that selection to its children.
				// The left tree routes clicks to the portable-drive handler and the right tree
				// routes them to the library handler.
				if( _dialogCopyFromPortable == null )
				{
					_dialogCopyFromPortable = new NavDualTreeDialog( "PortableDrve" );
					_dialogCopyFromPortable.TreeLeftSelectable = true;
					_dialogCopyFromPortable.TreeLeftBranchesSelectable = true;	
					_dialogCopyFromPortable.TreeLeftSelectCascades = true;
					_dialogCopyFromPortable.TreeRightSelectable = true;
					_dialogCopyFromPortable.TreeRightBranchesSelectable = true;	
					_dialogCopyFromPortable.TreeRightSelectCascades = true;
					_dialogCopyFromPortable.TreeRightNodeSelected += new NodeClicked(_treeLibrary_NodeClicked);
					_dialogCopyFromPortable.TreeLeftNodeSelected += new NodeClicked(_treePortable_NodeClicked);
				}
	
				return _dialogCopyFromPortable;
			}
			set
			{
				_dialogCopyFromPortable = value;
			}

		}

        public NavBusyDialog dialogBusy
        {
            get
            {
                if (_dialogBusy == null)
                    _dialogBusy = new NavBusyDialog("Busy");

                return _dialogBusy;
            }
            set
            {
                _dialogBusy = value;
            }
        }

		public NavTreeGridDialog dialogMaintainPlaylist
		{
			get
			{
				// Selection cascades from branches, so choosing an album or artist node also
				// selects the tracks below it.
				if( _dialogMaintainPlaylist == null )
				{
					_dialogMaintainPlaylist = new NavTreeGridDialog( "MaintainPlaylist" );
					_dialogMaintainPlaylist.TreeSelectable = true;
					_dialogMaintainPlaylist.TreeBranchesSelectable = true;	
					_dialogMaintainPlaylist.TreeSelectCascades = true;
					_dialogMaintainPlaylist.TreeNodeClicked += new NodeClicked(_dialogMaintainPlaylist_NodeClicked);
				}
	
				return _dialogMaintainPlaylist;
			}
			set
			{
				_dialogMaintainPlaylist = value;
			}
		}

		public NavScrollingGridDialog dialogSelectPlayList
		{
			get
			{
				if( _dialogSelectPlayList == null )
				{
					_dialogSelectPlayList = new NavScrollingGridDialog("SelectPlaylist");
					_dialogSelectPlayList.VisibleChanged += new System.EventHandler(_dialogSelectPlayList_VisibleChanged);
			  }

				return _dialogSelectPlayList;
			}
			set
			{
				_dialogSelectPlayList = value;
			}
		}

		public NavTextBoxGridDialog dialogSetMediaLocation
		{
			get
			{
				if( _dialogSetMediaLocation == null )
				{
					// Row selection and text edits are both wired at creation, so the location can
					// come from the grid or from typed text.
					_dialogSetMediaLocation = new NavTextBoxGridDialog("SetLocation");
					_dialogSetMediaLocation.GridRowSelected += new GridRowClickedEventHandler(EntertainmentLibraryLocationGridRowSelected);
					_dialogSetMediaLocation.TextBoxContentChanged +=new NavTextboxContentChangedEventHandler(_dialogSetMediaLocation_TextBoxContentChanged);
				}

				return _dialogSetMediaLocation;
			}
			set
			{
				_dialogSetMediaLocation = value;
			}
		}

        // Library sets that are passed around
        private MusicLibrary videoLibrary
        {
            // The library loads only once; after that, the cached set is returned until the setter
            // replaces it or sets it to null.
            get
            {
                if (this._VideoLibrary == null)
                {
                    _VideoLibrary = new MusicLibrary();

                    // The configured location takes priority. The fixed-drive search runs only
                    // when that file is absent and the parsed server name equals this machine's
                    // name.
                    if (File.Exists(_VideoLibraryLocation + "\\VideoLibrary.xml"))
                        _VideoLibrary.ReadXml(_VideoLibraryLocation + "\\VideoLibrary.xml");
					else if (_MediaServer == Environment.MachineName)
					{
						// The separator is added here, so a fixed-drive entry such as C: is probed
						// as C:\Video\VideoLibrary.xml. The loop stops at the first drive that has
						// the file.
						foreach (string driveLetter in RemovableDriveHelper.Instance.FixedDrives)
						{
							if (File.Exists(driveLetter + "\\Video\\VideoLibrary.xml"))
							{
								_VideoLibrary.ReadXml(driveLetter + "\\Video\\VideoLibrary.xml");
								break;
							}
						}
					}
                }

                // If no file was found, the result is an empty library rather than null.
                return this._VideoLibrary;
            }
            set
            {
                this._VideoLibrary = value;
            }
        }

		private MusicLibrary musicLibrary
		{
			get
			{
				// This follows the same lazy load as the video library, probing
				// Music\MusicLibrary.xml on fixed drives.
				if (this._MusicLibrary == null)
				{	
					this._MusicLibrary = new MusicLibrary();

					if (File.Exists(_MusicLibraryLocation + "\\MusicLibrary.xml"))
						_MusicLibrary.ReadXml(_MusicLibraryLocation + "\\MusicLibrary.xml");
					else if (_MediaServer == Environment.MachineName)
					{
						// The first fixed drive that holds the file wins, and any later drives are
						// not read.
						foreach (string driveLetter in RemovableDriveHelper.Instance.FixedDrives)
						{
							if (File.Exists(driveLetter + "\\Music\\MusicLibrary.xml"))
							{
                                _MusicLibrary.ReadXml(driveLetter + "\\Music\\MusicLibrary.xml");
								break;
							}
						}
					}

				}
				return this._MusicLibrary;
			}
			set
			{
				this._MusicLibrary = value;
			}
		}


		public NavScrollingGridDialog dialogSelectDrive
		{
			get
			{
				if( _dialogSelectDrive == null )
				{
					_dialogSelectDrive = new NavScrollingGridDialog("SelectDrive");
					_dialogSelectDrive.VisibleChanged += new EventHandler(_dialogSelectDrive_VisibleChanged);
				}

				return _dialogSelectDrive;
			}
			set
			{
				_dialogSelectDrive = value;
			}
		}

		// ***** accessor properties *****
		#region accessors

		public string CurrentDialog
		{
			get {return _CurrentDialog;}
			set {_CurrentDialog = value;}
		}

		public bool PerformTransfer
		{
			get {return _PerformTransfer;}
			set {_PerformTransfer= value;}
		}
		public string PortableRoot
		{
			get { return _PortableDriveRoot; }
		}

        public string CurrentSharedDrive
        {
            get { return _currentSharedDrive; }
        }
        /// <summary>
        /// This is a plain flag exposed through the property below; nothing shown here reads it.
        /// </summary>
        bool _MaintainPlaylistShowSelectDialog;
        public bool MaintainPlayListShowSelectDialog
        {
            get { return _MaintainPlaylistShowSelectDialog; }
            set { _MaintainPlaylistShowSelectDialog = value; }
        }

        bool _EditMusicShowChooseImage;
        public bool EditMusicShowChooseImage
        {
            get { return _EditMusicShowChooseImage; }
            set { _EditMusicShowChooseImage = value; }
        }

        private string _currentSharedDrive = string.Empty;
		private string _PortableDriveMusic = string.Empty;
		private string _PortableDriveVideo = string.Empty;

        private int _dialogPlaylistID = -1;
        private int _currentID = -1;
        private int _currentModifyDialogID = -1;
        private Displaying _DisplayModifyDialogBy = Displaying.Undefined;
        private Displaying _DisplayPlaylistDialogBy = Displaying.Undefined;

		private long _requiredSpace = 0;
		private long _copiedBytes = 0;
        private int _dialogPlaylistTrackCount;
		private bool _ShowingMessage = false;
		#endregion

		/// <summary>
		/// The view mode is resolved from the saved state setting only while it is still Undefined.
		/// After that, the cached value is returned until the setter changes it.
		/// </summary>
		private Displaying DisplayModifyDialogBy
		{
			get
			{
				int indexToSelect = 0;

				if (_DisplayModifyDialogBy == Displaying.Undefined)
				{
					// The button child indices are Album 0, Artist 1, Genre 2 and Playlist 3. For
					// example, a stored value of Genre selects child 2, while an unknown or empty
					// value falls back to Album at index 0.
					switch (GetStateSetting("HDMViewModifyBy"))
					{
						case "Album":
							_DisplayModifyDialogBy = Displaying.Album;
							indexToSelect = 0;
							break;
						case "Artist":
							_DisplayModifyDialogBy = Displaying.Artist;
							indexToSelect = 1;
							break;
						case "Genre":
							_DisplayModifyDialogBy = Displaying.Genre;
							indexToSelect = 2;
							break;
						case "Playlist":
							_DisplayModifyDialogBy = Displaying.Playlist;
							indexToSelect = 3;
							break;
						default:
							_DisplayModifyDialogBy = Displaying.Album;
							break;
					}

					// This goes through the field rather than the property, so the edit-music
					// dialog must already exist when this getter first resolves the mode.
					_dialogEditMusicLibrary.DialogMenu.GetButton("MainPanel", "btnViewBy").CurrentSelectedChildIndex = indexToSelect;
				}

				return _DisplayModifyDialogBy;
			}
			set { _DisplayModifyDialogBy = value; }
		}

		private Displaying DisplayPlaylistDialogBy
		{
			get
			{

				// This mirrors DisplayModifyDialogBy but reads HDMViewPlaylistBy and updates the
				// playlist dialog's view button.
				if (_DisplayPlaylistDialogBy == Displaying.Undefined)
				{
					int indexToSelect = 0;

					switch (GetStateSetting("HDMViewPlaylistBy"))
					{
						case "Album":
							_DisplayPlaylistDialogBy = Displaying.Album;
							indexToSelect = 0;
							break;
						case "Artist":
							_DisplayPlaylistDialogBy = Displaying.Artist;
							indexToSelect = 1;
							break;
						case "Genre":
							_DisplayPlaylistDialogBy = Displaying.Genre;
							indexToSelect = 2;
							break;
						case "Playlist":
							_DisplayPlaylistDialogBy = Displaying.Playlist;
							indexToSelect = 3;
							break;
						default:
							_DisplayPlaylistDialogBy = Displaying.Album;
							break;
					}

					// As above, this uses the field directly, so the playlist dialog has to have
					// been created through its property first.
					_dialogMaintainPlaylist.DialogMenu.GetButton("MainPanel", "btnViewBy").CurrentSelectedChildIndex = indexToSelect;
				}

				return _DisplayPlaylistDialogBy;
			}
			set { _DisplayPlaylistDialogBy = value; }

		}

		public int DrivesAvailable
		{
			get { return RemovableDriveHelper.Instance.RemovableDrivesAsArray.Length; }
		}

		/// <summary>
		/// Each removable drive is counted at most once, whether it has a Music folder, a Video
		/// folder or both.
		/// </summary>
		public int MediaDirectoriesAvailable
		{
			get 
			{
				int count = 0;

				foreach (string driveLetter in RemovableDriveHelper.Instance.RemovableDrivesAsArray)
				{
					// The folder name is appended directly, so this assumes each removable-drive
					// entry ends in a separator, as in E:\ giving E:\Music.
					if (Directory.Exists(driveLetter + "Music") ||
						Directory.Exists(driveLetter + "Video"))
					{
						count++;
					}
				}

				return count;
			}
		}

		public string FirstAvailableDrive
		{
			get 
			{
				// Returns an empty string when no removable drive is present; otherwise it returns
				// the first entry in the helper's list.
				if (RemovableDriveHelper.Instance.RemovableDrivesAsArray.Length == 0)
					return string.Empty;
				else
					return RemovableDriveHelper.Instance.RemovableDrivesAsArray[0];
			}
		}

		public string FirstAvailableMediaDrive
		{
			get 
			{
				// Drives are checked in list order, and the first with a Music or Video folder is
				// returned.
				foreach (string drive in RemovableDriveHelper.Instance.RemovableDrivesAsArray)
					if ( Directory.Exists(drive + "Music") || Directory.Exists(drive + "Video"))
						return drive;

				return string.Empty;	
			}
		}

		public string MediaServer
		{
			get { return _MediaServer; }
			// Every assignment raises MediaLocationChanged, even when the value is unchanged.
			set
			{
				_MediaServer = value;
				OnMediaLocationChanged(new MediaLocationChangedEventArgs(value));
			}
		}

		public Displaying DisplayCopyFromPortable
		{
			get { return _displayCopyFromPortableBy; }
			set { _displayCopyFromPortableBy = value; }
		}


        public event ShowBusyPaneDelegate ShowBusyPane;
        /// <summary>
        /// Each On method raises its event only when at least one handler is attached, so raising
        /// with no subscribers does nothing.
        /// </summary>
        public virtual void OnShowBusyPane(ShowBusyPaneEventArgs e)
        {
            if (ShowBusyPane != null)
                ShowBusyPane(this, e);
        }

        public event MediaLocationChangedDelegate MediaLocationChanged;
        public virtual void OnMediaLocationChanged(MediaLocationChangedEventArgs e)
        {
            if (MediaLocationChanged != null)
                MediaLocationChanged(this, e);
        }

        public event SystemBusyDelegate SystemBusy;
        public virtual void OnSystemBusy(SystemBusyEventArgs e)
        {
            if (SystemBusy != null)
                SystemBusy(this, e);
        }

        public event ShowMessageDelegate ShowMessage;
		/// <summary>
		/// The showing flag is set only when a handler exists to display the message. The response
		/// callback, such as OnDeleteVideoReturn, clears it again.
		/// </summary>
		public virtual void OnShowMessage(ShowMessageEventArgs e)
		{
			if (ShowMessage != null)
			{
				_ShowingMessage = true;
				ShowMessage(this, e);
			}
		}

       
        public event DriveRemovedDelegate DriveRemoved;
        public virtual void OnDriveRemoved(DriveInsertedEventArgs e)
        {
            if (DriveRemoved != null)
                DriveRemoved(this, e);
        }

        public event DriveInsertedDelegate DriveInserted;
        /// <summary>
        /// Wraps the flag in new event args, so subscribers learn whether the inserted drive
        /// carries media folders.
        /// </summary>
        public virtual void OnDriveInserted(bool hasMediaDirectories)
        {
            if (DriveInserted != null)
                DriveInserted(this, new DriveInsertedEventArgs(hasMediaDirectories));
        }

        public event DialogViewByChangedDelegate DialogViewByChanged;
        public virtual void OnDialogViewByChanged(DialogViewByEventArgs e)
        {
            if (DialogViewByChanged != null)
                DialogViewByChanged(this, e);
        }

        MusicLibrary _dsPortable = new MusicLibrary();

        /// <summary>
        /// Reads the library locations, derives the media server name, hooks the volume monitor,
        /// loads the shared-drive pointer and subscribes to mediator events.
        /// </summary>
        public EditLibraryController(PaneBaseControl pane)
        {
            this._pane = pane;

            _MusicLibraryLocation = GlobalProperties.Instance.EntertainmentMusicLibraryLocation;
            _VideoLibraryLocation = GlobalProperties.Instance.EntertainmentVideoLibraryLocation;

            if (_MusicLibraryLocation != null && _MusicLibraryLocation != string.Empty)
            {
                // For a UNC path such as \\Server\Music, the split yields empty, empty, Server,
                // Music, so index 2 is the server name. Paths with two or fewer parts leave the
                // name empty.
                string[] Locations = _MusicLibraryLocation.Split('\\');
                if (Locations != null && Locations.Length > 2)
                {
                    _MediaServer = Locations[2];
                }
            }

			// Insert and remove notifications from the volume monitor feed the portable-drive
			// handlers for as long as this instance stays subscribed.
			DeviceVolumeMonitorForm.Instance.OnVolumeInserted += new DeviceVolumeAction(PortableDriveInserted);
			DeviceVolumeMonitorForm.Instance.OnVolumeRemoved += new DeviceVolumeAction(PortableDriveRemoved);

			// Read pointers to shared/music directories
			EntertainmentState dsState = (EntertainmentState) DataCache.Instance.GetDataSet(typeof(EntertainmentState));

			// If no SharedDrive state row exists, the current shared drive stays an empty string.
			EntertainmentState.StateRow row = dsState.State.FindByStateName("SharedDrive");
			if(row != null)
			{
				_currentSharedDrive = row.StateValue;
			}

			// Registration lets the EventHandler-marked method below receive published
			// library-change events.
			EventMediatorFacade.Subscribe(this, true);
        }


        #region Edit Videos
		public void InitialiseVideoDialog()
		{
			// One full-width column matches the single title cell that PopulateVideoGrid adds per
			// row.
			float[] panelWidths = {1.0f};
			dialogEditVideoLibrary.GridInitialise(1, 45, panelWidths);
			dialogEditVideoLibrary.DialogTitle = LT.Get("Modify Video Library Item");
			dialogEditVideoLibrary.GridLabelText = LT.Get("Video Library");
			// Initially set delete button to disabled until a row is selected
			dialogEditVideoLibrary.DialogMenu.GetButton("MainPanel", "btnDelete").State = ButtonState.Disabled;
			// Unlike the grid-row handler, this subscription is made each time the method runs, so
			// it should be called only once per dialog.
			dialogEditVideoLibrary.TextboxContentChanged += new NavTextboxContentChangedEventHandler(_dialogEditVideoLibrary_TextboxContentChanged);
		}

		public ArrayList GetDialogEditVideoFileMenuDelegates()
		{
			// The list holds the return handler first and the delete handler second, in that
			// order, for the caller.
			ArrayList delegates = new ArrayList();

			delegates.Add(new MultiChangedEventHandler(DoReturnFromModifyVideoDialog));
			delegates.Add(new MultiChangedEventHandler(DoDeleteVideo));

			return delegates;
		}

        public void _dialogEditVideoLibrary_TextboxContentChanged(object sender, NavTextboxContentChangedArgs e)
        {
            // Empty content is ignored, so a field cannot be cleared by emptying its text box;
            // only non-empty text reaches UpdateVideo.
            if (e.NewContent != string.Empty)
            {
                NavTextBox tb = (NavTextBox)sender;
                switch (tb.Name)
                {
                    case "_textTitle":
                        // A title edit also rewrites column 0 of the selected grid row, keeping
                        // the list in step with the new title.
                        this._dialogEditVideoLibrary.GridSetCellText(this._dialogEditVideoLibrary.GridCurrentSelectedRowIndex(),
                                                                            0, e.NewContent);
                        // Empty strings for the other fields tell UpdateVideo to leave them
                        // unchanged.
                        this.UpdateVideo(this._currentID, e.NewContent, string.Empty, string.Empty);
                        break;
                    case "_textAuthor":
                        this.UpdateVideo(this._currentID, string.Empty, e.NewContent, string.Empty);
                        break;
                    case "_textDate":
                        this.UpdateVideo(this._currentID, string.Empty, string.Empty, e.NewContent);
                        break;
                }
            }
        }

        private void _dialogEditVideoLibrary_GridRowSelected(object sender, GridRowSelectedEventArgs e)
        {
            // The row code is the VideoID string that PopulateVideoGrid attached to the row.
            string[] codes = this._dialogEditVideoLibrary.GridSelectedRowCodes();

            // With nothing selected, the text boxes are cleared and made read-only, the current ID
            // returns to -1 and delete is disabled.
            if (codes.Length == 0)
            {
                this.ResetDialogText();
                this._currentID = -1;
                this._dialogEditVideoLibrary.DialogMenu.GetButton("MainPanel", "btnDelete").State = ButtonState.Disabled;
                return;
            }

            this._currentID = Convert.ToInt32(codes[0]);
            this._dialogEditVideoLibrary.TextAuthorReadOnly = false;
            this._dialogEditVideoLibrary.TextDateReadOnly = false;
            this._dialogEditVideoLibrary.TextTitleReadOnly = false;
            // The ID came from the grid, so the lookup expects the row to still be in the library.
            MusicLibrary.VideoRow row = this.videoLibrary.Video.FindByVideoID(this._currentID);
            this._dialogEditVideoLibrary.TextTitle = row.Title;
            this._dialogEditVideoLibrary.TextDate = row.Date;
            this._dialogEditVideoLibrary.TextAuthor = row.Author;
            // If we have selected a video then the Delete button is made available
            this._dialogEditVideoLibrary.DialogMenu.GetButton("MainPanel", "btnDelete").State = ButtonState.Enabled;
        }

        public void DoDeleteVideo(object sender, MultiChangedEventArgs e)
        {
            // Nothing happens until the dialog exists and a row is selected. Otherwise a
            // confirmation is raised with OnDeleteVideoReturn as its callback.
            if (this._dialogEditVideoLibrary == null)
                return;

            if (this._currentID == -1)
                return;

            this.OnShowMessage(new ShowMessageEventArgs(
                LT.Get("_DeleteWarningMsg"),
                LT.Get("Warning"),
                LT.Get("Ok"),
                LT.Get("Cancel"),
                new NavMessageResponseDelegate(this.OnDeleteVideoReturn)));
        }

        private void OnDeleteVideoReturn(object sender, NavMessageResponseEventArgs e)
        {
			// The flag is cleared whether the user confirmed or cancelled.
			_ShowingMessage = false;
			if (e.Confirmed)
            {
				MusicLibrary.VideoRow row = this.videoLibrary.Video.FindByVideoID(this._currentID);
				// Library-held video paths are relative to the configured video location.
				FileInfo videoFile = new FileInfo(_VideoLibraryLocation + row.Path);

                if (videoFile.Exists)
				{
					// A read-only attribute is cleared first, since deleting a read-only file
					// throws.
					if ((File.GetAttributes(videoFile.FullName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
						File.SetAttributes(videoFile.FullName, FileAttributes.Normal);
					
                    videoFile.Delete();
				}

                // The row is removed even when the file was already missing, and the tree is then
                // refreshed.
                this.DeleteVideo(this._currentID);
                this.PopulateLibraryTree();
                this._currentID = -1;
                this.ResetDialogText();
            }
        }

        public void DoReturnFromModifyVideoDialog(object sender, MultiChangedEventArgs e)
        {
            // Hands the dialog key and the ReturnFromVideo tag to the owner through ShowBusyPane.
            OnShowBusyPane(new ShowBusyPaneEventArgs(null, this._dialogEditVideoLibrary.Key, "ReturnFromVideo"));
        }

        [EventHandler(typeof(EntertainmentLibraryChangedEventArgs))]
        public void OnEntertainmentLibraryChangedEventArgs(EntertainmentLib lib)
        {
            Log.WriteLine(TraceLevel.Info, "OnEntertainmentLibraryChanged {0}", lib);
            // Only video changes rebuild this grid; other library kinds are only logged.
            if (lib == EntertainmentLib.Video)
            {
                this.PopulateVideoGrid();
            }
        }

        public void PopulateVideoGrid()
        {
            // Does nothing until the video dialog has been created.
            if (this._dialogEditVideoLibrary == null)
                return;

            this._dialogEditVideoLibrary.GridDeleteAllRows();

            string[] textarray = new string[1];
            // Only videos stored in the library are listed, not those on a portable drive, and
            // they are sorted by title.
            DataView dv = new DataView(videoLibrary.Video, "PortableDrive=false", "Title", DataViewRowState.CurrentRows);
            foreach (DataRowView drv in dv)
            {
                MusicLibrary.VideoRow row = (MusicLibrary.VideoRow)drv.Row;
                textarray[0] = row.Title;
                this._dialogEditVideoLibrary.GridAddRow(row.VideoID.ToString(), textarray, true);
            }
            // Initially set delete button to disabled until a row is selected
            this._dialogEditVideoLibrary.DialogMenu.GetButton("MainPanel", "btnDelete").State = ButtonState.Disabled;
            // Unsubscribed first, so a repopulated grid still runs the handler once a click.
            this._dialogEditVideoLibrary.GridRowSelected -= new GridRowClickedEventHandler(_dialogEditVideoLibrary_GridRowSelected);
            // Delete stays disabled until a row is chosen, because the grid was just rebuilt with
            // no selection.
            this._dialogEditVideoLibrary.GridRowSelected += new GridRowClickedEventHandler(_dialogEditVideoLibrary_GridRowSelected);
        }

        public void ResetDialogText()
        {
            // Clearing the text and locking the boxes makes edits impossible until a row is
            // selected again.
            if (this._dialogEditVideoLibrary == null)
                return;

            this._dialogEditVideoLibrary.TextAuthor = string.Empty;
            this._dialogEditVideoLibrary.TextDate = string.Empty;
            this._dialogEditVideoLibrary.TextTitle = string.Empty;
            // Set the text box read only properties
            this._dialogEditVideoLibrary.TextTitleReadOnly = true;
            this._dialogEditVideoLibrary.TextDateReadOnly = true;
            this._dialogEditVideoLibrary.TextAuthorReadOnly = true;
        }

        private void DeleteVideo(int videoID)
        {
            MusicLibrary.VideoRow row = this.videoLibrary.Video.FindByVideoID(videoID);
            // The row is marked deleted and AcceptChanges then removes it, so WriteVideoToXML sees
            // no row for that ID.
            row.Delete();
            this.videoLibrary.AcceptChanges();
            WriteVideoToXML(true);

            // Publishing lets the handler above rebuild the grid from the updated set.
            EventMediatorFacade.Publish(
                new EntertainmentLibraryChangedEventArgs(
                    EntertainmentLib.Video));
        }

        private void UpdateVideo(int videoID, string videoTitle, string videoAuthor, string videoDate)
        {
            MusicLibrary.VideoRow row = this.videoLibrary.Video.FindByVideoID(videoID);
			string path = string.Empty;

			// Rows on a portable drive hold a full path, while library rows hold a path relative
			// to the video location.
			if (row.PortableDrive)
				path = row.Path;
			else
				path = _VideoLibraryLocation + row.Path;


            if ((videoTitle != null) && (videoTitle != string.Empty))
            {
                row.Title = videoTitle;

                // Title and author are also written into the file tags, but only for .wmv files.
                // The date is kept in the library alone.
                if (row.Path.EndsWith(".wmv"))
                    SetAttrib(path, 0, "Title", (UInt16)WMT_ATTR_DATATYPE.UNICODE, videoTitle);
            }

            if ((videoAuthor != null) && (videoAuthor != string.Empty))
            {
                row.Author = videoAuthor;
                if (row.Path.EndsWith(".wmv"))
                    SetAttrib(path, 0, "Author", (UInt16)WMT_ATTR_DATATYPE.UNICODE, videoAuthor);
            }

            if ((videoDate != null) && (videoDate != string.Empty))
                row.Date = videoDate;

            // Changes are accepted on the row, then the whole set is written and a change event is
            // published, in the same order DeleteVideo uses.
            row.AcceptChanges();

            this.WriteVideoToXML(true);

            EventMediatorFacade.Publish(
                new EntertainmentLibraryChangedEventArgs(
                    EntertainmentLib.Video));
        }
        #endregion

		#region Edit Music
		public ArrayList GetDialogModifyMusicFileMenuDelegates()
		{
			// The order is return, view-by, delete and then edit album art.
			ArrayList delegates = new ArrayList();

			delegates.Add(new MultiChangedEventHandler(DoReturnFromModifyLibraryFile));
			delegates.Add(new MultiChangedEventHandler(DoModifyFileViewBy));
			delegates.Add(new MultiChangedEventHandler(DoModifyFileDelete));
			delegates.Add(new MultiChangedEventHandler(DoModifyFileEditAlbumArt));

			return delegates;
		}
		#endregion
    }
}
