/*
 * Handles removable drives coming and going, lets the user pick a drive to share or to copy from,
 * and drives the playlist maintenance dialog. Drive events scan every removable drive root for a
 * Music or Video directory, update the shared drive fields (_PortableDriveRoot,
 * _currentSharedDrive and the Music/Video paths), remove network shares when the shared drive is
 * gone, rebuild the select-drive grid and raise events. Sharing goes UseDrive or DoSelectDrive,
 * then CreatePortableShare, then PlayFromPortable, which starts a background thread that reads
 * media metadata, rewrites local paths to share paths, adds the items and writes XML on the UI
 * context. The playlist handlers keep grid rows and PlayListTrack rows in step through
 * _dialogPlaylistTrackCount and Position values, saving XML after each change.
 */
using System;
using System.IO;
using System.Data;
using System.Collections;
using System.Threading;


using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.Common.DateTimeProvider;
using Torrimex.Obdatra.Data;
using Torrimex.Obdatra.Data.GlobalData;
using Torrimex.Toolkit.NetworkTools;
using Torrimex.Obdatra.LogicalDiskHelpers;
using Torrimex.Obdatra.Applications.Entertainment.MediaMetaReader;
using Torrimex.Toolkit.ExceptionManagement;



namespace Torrimex.Obdatra.Applications.Entertainment
{
	public partial class EditLibraryController
	{

		/// <summary>
		/// Deletes one track, then removes each parent row the deletion left without children: the
		/// album, the album's and track's artist link rows, the genre link rows, and finally the
		/// artist and genre rows themselves. All related rows are read before anything is removed,
		/// because the later checks count children on these parents after their children are gone.
		/// The trackID must exist: FindByTrackID returns null otherwise and reading AlbumRow then
		/// throws a NullReferenceException.
		/// </summary>
		private void RemovePortableTrackFromLibrary( int trackID )
		{
			MusicLibrary.TrackRow myTrackRow = musicLibrary.Track.FindByTrackID( trackID );
			MusicLibrary.AlbumRow myAlbumRow = myTrackRow.AlbumRow;
			MusicLibrary.TrackAlbumArtistRow myTrackArtistRow = myTrackRow.TrackAlbumArtistRow;
			MusicLibrary.TrackAlbumGenreRow myTrackGenreRow = myTrackRow.TrackAlbumGenreRow;
			
			MusicLibrary.TrackAlbumArtistRow myAlbumArtistRow = myAlbumRow.TrackAlbumArtistRow;
			MusicLibrary.TrackAlbumGenreRow myAlbumGenreRow = myAlbumRow.TrackAlbumGenreRow;
			MusicLibrary.GenreRow myTrackGenre = myTrackGenreRow.GenreRow;
			MusicLibrary.GenreRow myAlbumGenre = myAlbumGenreRow.GenreRow;
			MusicLibrary.ArtistRow myTrackArtist = myTrackArtistRow.ArtistRow;
			MusicLibrary.ArtistRow myAlbumArtist = myAlbumArtistRow.ArtistRow;	


			musicLibrary.Track.RemoveTrackRow( myTrackRow );
			// The album goes only when this track was its last; an album that had 3 tracks keeps
			// its 2 remaining ones and stays.
			if ( myAlbumRow.GetTrackRows().Length == 0 )
				musicLibrary.Album.RemoveAlbumRow( myAlbumRow );
			// This count can reach zero only once the album above has been removed, so the order
			// of these checks matters: link rows before the artist and genre rows they point at.
			if (myAlbumArtistRow.GetAlbumRows().Length == 0)
				musicLibrary.TrackAlbumArtist.RemoveTrackAlbumArtistRow(myAlbumArtistRow);
			// A link row shared by the album and the track is settled by the album check alone.
			if (myTrackArtistRow != myAlbumArtistRow && myTrackArtistRow.GetTrackRows().Length == 0)
				musicLibrary.TrackAlbumArtist.RemoveTrackAlbumArtistRow(myTrackArtistRow);
			if ( myAlbumGenreRow.GetAlbumRows().Length == 0 )
				musicLibrary.TrackAlbumGenre.RemoveTrackAlbumGenreRow( myAlbumGenreRow );
			if ( myTrackGenreRow != myAlbumGenreRow && myTrackGenreRow.GetTrackRows().Length == 0 )
				musicLibrary.TrackAlbumGenre.RemoveTrackAlbumGenreRow( myTrackGenreRow );
			// When album and track share one artist, only the check below runs, so the same artist
			// row is never tested and removed twice.
			if ( myAlbumArtist.ArtistID != myTrackArtist.ArtistID)
			{
				if ( myAlbumArtist.GetTrackAlbumArtistRows().Length == 0 )
					musicLibrary.Artist.RemoveArtistRow( myAlbumArtist);
			}
			// An artist row is removed once no TrackAlbumArtist link refers to it, which depends
			// on the link row removals above having run first.
			if ( myTrackArtist.GetTrackAlbumArtistRows().Length == 0 )
				musicLibrary.Artist.RemoveArtistRow( myTrackArtist);
			// Same rule as for artists: a genre shared by album and track is checked once, below.
			if ( myAlbumGenre.GenreID != myTrackGenre.GenreID)
			{
				if ( myAlbumGenre.GetTrackAlbumGenreRows().Length == 0 )
					musicLibrary.Genre.RemoveGenreRow( myAlbumGenre );
			}
			if ( myTrackGenre.GetTrackAlbumGenreRows().Length == 0 )
				musicLibrary.Genre.RemoveGenreRow( myTrackGenre);
		
			// AcceptChanges commits the removals so the deleted rows leave the tables before the
			// library is written out.
			if ( musicLibrary.HasChanges() )
				musicLibrary.AcceptChanges();

			WriteMusicToXML(false);     
		}

		// returns the string amount of bytes in 'xxxx MB' format for use in the free space column
		private string ShowBytes( long bytes )
		{
			// Negative sizes are shown as zero. The division truncates, so 5,000,000 bytes gives 4
			// (5,000,000 / 1,048,576 is about 4.77) and anything under 1,048,576 bytes shows
			// "0MB"; there is no space before the unit.
			if ( bytes < 0 )
				return "0MB";
			return ( (bytes/(1024L*1024L))).ToString()+ "MB";
		}

        /// <summary>
        /// The mask argument is not used; every removable root is scanned and mediaFound becomes
        /// true as soon as one has a Music or Video directory, ending the loop at that drive.
        /// </summary>
        private void PortableDriveInserted(int aMask)
        {
            bool mediaFound = false;

            foreach (string driveRoot in RemovableDriveHelper.Instance.RemovableDrivesAsArray)
            {
                // by catching the drive mask always being '0' we now need to loop through all the removable drives (remembering only 1 contains media)

                if (Directory.Exists(driveRoot + "Music") || Directory.Exists(driveRoot + "Video"))
                {
                    mediaFound = true;
                    break;
                }
            }

            // With a drive present again, the art button is turned back on if an album is selected
            // in the library tree: a branch in Album view, a leaf in Artist and Genre view.
            if (_dialogEditMusicLibrary != null)
            {
                string[] selectedCodes = DisplayModifyDialogBy == Displaying.Album ? _dialogEditMusicLibrary.TreeGetSelectedBranchCodes() : _dialogEditMusicLibrary.TreeGetSelectedLeafCodes();
                if (selectedCodes.Length > 0)
                {
                    // Only the first selected code is used; it must convert to an integer, and if
                    // no album has that ID the art button is left as it was.
                    MusicLibrary.AlbumRow selectedAlbum = _MusicLibrary.Album.FindByAlbumID(Convert.ToInt32(selectedCodes[0]));
                    if (selectedAlbum != null)
                    {
                        _dialogEditMusicLibrary.DialogMenu.GetButton("MainPanel", "btnEditArt").State = ButtonState.Enabled;
                    }
                }
            }

            // _PerformTransfer is passed as showAllDrives, so in transfer mode every removable
            // drive is listed and in share mode only drives holding media.
            PopulateSelectDrivesDialog(_PerformTransfer);

            OnDriveInserted(mediaFound);

        }

        /// <summary>
        /// True scans and adds the shared drive's media on a background thread; false loads from
        /// the portable drive through LoadFromPortable instead.
        /// </summary>
        public void PlayFromPortable(bool playFromPortable)
        {
            if (playFromPortable)
                PlayAllFromPortable();
            else
                LoadFromPortable(true);
        }

		/// <summary>
		/// Works out from the drives still present which of the tracked drives has gone.
		/// deleteTempFiles stays true unless the shared drive still appears, kioskAfterDriveRemoved
		/// stays true unless the portable root still appears, and mediaStillAvailable reports
		/// whether any remaining drive has media. Matching uses Contains, so a two-character root
		/// such as "E:" matches the remaining drive "E:\".
		/// </summary>
		private void PortableDriveRemoved( int aMask )
		{
			bool deleteTempFiles = true;
            bool mediaStillAvailable = false;
            bool kioskAfterDriveRemoved = true;

	        // The count is taken once and reported in the removal event; zero also turns the art
	        // button off below.
	        int numRemovableDrives = RemovableDriveHelper.Instance.RemovableDrivesAsArray.Length;

            // are there other drives... dont allow default (eg stay where we are)
            foreach (string driveRoot in RemovableDriveHelper.Instance.RemovableDrivesAsArray)
            {

                // note that we cant use the drive masks to determine which drive has been removed since the CF driver doesnt
                // report them

                if (_currentSharedDrive != string.Empty && driveRoot.Contains(_currentSharedDrive))
                    deleteTempFiles = false;


                // With no portable root set, kioskAfterDriveRemoved stays true and the portable
                // state below is reset even though nothing was in use.
                if (_PortableDriveRoot != null && _PortableDriveRoot != string.Empty)
                {
                    if (driveRoot.Contains(_PortableDriveRoot))
                        kioskAfterDriveRemoved = false;
                }

                if (Directory.Exists(driveRoot + "Music") || Directory.Exists(driveRoot + "Video"))
                {
                    mediaStillAvailable = true;
                }
            }

            // Only the last removable drive going turns the art button off; PortableDriveInserted
            // turns it back on when an album is selected.
            if (numRemovableDrives == 0 && _dialogEditMusicLibrary != null)
            {
                _dialogEditMusicLibrary.DialogMenu.GetButton("MainPanel", "btnEditArt").State = ButtonState.Disabled;
            }

            // if currently accessing the drive which has just been removed then revert back to existing media
            if (kioskAfterDriveRemoved)
            {
                // The portable paths are cleared, synchronise is disabled and the portable dataset
                // is emptied, so the portable tree is rebuilt with nothing in it.
                _PortableDriveRoot = string.Empty;
                _PortableDriveMusic = string.Empty;
                _PortableDriveVideo = string.Empty;

                if (_dialogCopyFromPortable != null)
                {
                    _dialogCopyFromPortable.DialogMenu.GetButton("MainPanel", "btnSynchronise").State = ButtonState.Disabled;
                }

                _dsPortable.Clear();
                PopulatePortableTree();

            }


            // The shared drive is gone: temporary media are deleted, _currentSharedDrive is
            // cleared, and both shares on this machine are deleted by name. These names must match
            // the ones SetPlayAllFromPortableThread writes into library paths.
            if (deleteTempFiles)
            {
                DeleteTemporaryMedia();
                _currentSharedDrive = string.Empty;
                string computerName = System.Environment.MachineName;

                string musicShareName = "portableMusic";
                string videoShareName = "portableVideo";

                NetworkShare.NetShareDel(computerName, musicShareName, 0);
                NetworkShare.NetShareDel(computerName, videoShareName, 0);

            }

            PopulateSelectDrivesDialog(_PerformTransfer);

            // The second argument is true when the shared drive is still present, since
            // deleteTempFiles is false only in that case.
            OnDriveRemoved(new DriveInsertedEventArgs(mediaStillAvailable, !deleteTempFiles, numRemovableDrives ));
			
		}

		/// <summary>
		/// The scan runs on its own thread so the caller returns at once; as a background thread it
		/// does not keep the process alive on exit.
		/// </summary>
		private void PlayAllFromPortable()
		{
			Thread backgroundJob = null;
				
			// Start is called without an argument, so the thread method receives null as its state
			// and does not use it.
			backgroundJob = new Thread (new ParameterizedThreadStart ( SetPlayAllFromPortableThread) );
            backgroundJob.Name = "SetPlayAllFromPortableThread";
            backgroundJob.IsBackground = true;
            backgroundJob.Start();						
		}

		/// <summary>
		/// Sets the system busy on the UI context, reads metadata from the shared drive's Music and
		/// Video directories, adds every row to the library, then writes the XML and clears busy,
		/// both again through the UI context. Nothing is read when no drive is shared.
		/// </summary>
		private void SetPlayAllFromPortableThread(object state)
		{
            ThreadMonitor.LogThreadID(System.Threading.Thread.CurrentThread);

			SingletonApplicationContext.Invoke(new OnSystemBusyDelegate(OnSystemBusy), true, new SystemBusyEventArgs(true));

			// reads the media on the shared drive and adds it to the library through the network shares

			MetaDataReader myDataReader = new MetaDataReader();
			// Cleared so the rows walked below come only from this scan.
			myDataReader.dsAttributes.Clear();
            
            if (_currentSharedDrive != string.Empty)
            {
                // If _currentSharedDrive holds a root such as "E:\", this gives "E:\Music", the
                // same form used for drive roots elsewhere in this class.
                DirectoryInfo myMusicDir = new DirectoryInfo(_currentSharedDrive + "Music");

				if(myMusicDir.Exists)
					myDataReader.ReadFromDrive(myMusicDir,null);
				
                DirectoryInfo myVideoDir = new DirectoryInfo(_currentSharedDrive + "Video");

				if(myVideoDir.Exists)
					myDataReader.ReadFromDrive(null,myVideoDir);
            }

			string computerName = System.Environment.MachineName;

			string musicShareName = "portableMusic";
			string videoShareName = "portableVideo";

			foreach ( DataRow aRow in myDataReader.dsAttributes.Tables[0].Rows ) 
			{
				string myFilePath = aRow["FilePath"].ToString( );
				if ( (bool) aRow["MusicFile"] == true ) 
				{
					
					string myImagePathL = aRow["ImageFilePathLarge"].ToString( );
                    
                    // Local paths are rewritten to the network share: with a machine named PC,
                    // "E:\Music\Album\cover.jpg" becomes "\\PC\portableMusic\Album\cover.jpg". The
                    // track path and the small image path get the same rewrite.
                    myImagePathL = myImagePathL.Replace(_currentSharedDrive + "Music", @"\\" + computerName + @"\" + musicShareName);

					string myImagePathS = aRow["ImageFilePathSmall"].ToString( );
                    myImagePathS = myImagePathS.Replace(_currentSharedDrive + "Music", @"\\" + computerName + @"\" + musicShareName);

                    myFilePath = myFilePath.Replace(_currentSharedDrive + "Music", @"\\" + computerName + @"\" + musicShareName);

					// Each track is also given a playlist named from its album and artist, for
					// example "Blue (Smith)".
					AddTrackToMusicLibrary( 
						aRow["Album"].ToString(), 
						aRow["Artist"].ToString(), 
						aRow["Genre"].ToString(),
						aRow["Publisher"].ToString(),
						aRow["Year"].ToString(),

                        string.Empty,
						aRow["Album"].ToString() + " (" + aRow["Artist"].ToString( ) + ")", // Playlist
						myImagePathS, myImagePathL, 
						aRow["Title"].ToString(), 
						aRow["Author"].ToString( ), 
						aRow["Genre"].ToString( ), 
						myFilePath,
						aRow["Length"].ToString(), 
                        string.Empty, string.Empty,
						Convert.ToInt32( aRow["TrackNumber"] ), 
						Convert.ToDouble( aRow["Duration"] ), 
						true, false);
				}
				else
				{

                    // Video paths get the same rewrite onto the video share.
                    myFilePath = myFilePath.Replace(_currentSharedDrive + "Video", @"\\" + computerName + @"\" + videoShareName);

					// The video's date is today's short date string from NSDateTime, not a value
					// read from the file.
					AddVideoToLibrary( 
						aRow["Title"].ToString(), 
						aRow["Author"].ToString( ), 
						NSDateTime.Instance.Now.ToShortDateString(), 
						myFilePath , 
						aRow["Bitrate"].ToString(),
						true, false);
				}
			}

            // update listers
            SingletonApplicationContext.Invoke(new OnWriteToXMLForEvents(WriteXML));

			// Busy is cleared only after the XML write has been queued on the UI context.
			SingletonApplicationContext.Invoke(new OnSystemBusyDelegate(OnSystemBusy), true, new SystemBusyEventArgs(false));
                    	
		}

        /// <summary>
        /// Used from the background thread through the UI context so both files are written there.
        /// </summary>
        private void WriteXML()
        {
            WriteMusicToXML(true);
            WriteVideoToXML(true);
        }

		/// <summary>
		/// Sets up three columns that match the three cells PopulateSelectDrivesDialog builds per
		/// row. The row handler is added with +=, so calling this twice on the same dialog would
		/// fire it twice per selection.
		/// </summary>
		public void InitialiseSelectDriveDialog()
		{
			
			string[] ColumnHeaders = {LT.Get("Drive"), LT.Get("Media Directories"), LT.Get("Free Space")};

			_dialogSelectDrive.GridInitialise(3,45);
			_dialogSelectDrive.GridAddHeaderRow( string.Empty, ColumnHeaders);
			_dialogSelectDrive.GridRowSelected +=new GridRowClickedEventHandler(_dialogSelectDrive_GridRowSelected);
			_dialogSelectDrive.DialogTitle = LT.Get("_dialogTitleSelectDrive");
		}

		/// <summary>
		/// Performs sharing of first removable media drive
		/// </summary>
		public void UseDrive()
		{
			// An empty string means no removable drive holds media; then nothing happens. Share
			// mode is set so later drive lists show only media drives.
			if (FirstAvailableMediaDrive != string.Empty)
			{
                _PerformTransfer = false;
                CreatePortableShare(FirstAvailableMediaDrive);
                PlayFromPortable(true);
            }
		}

        /// <summary>
        /// Performs transfer from first available drive
        /// </summary>
		public void TransferFromDrive()
		{
			// Substring(0, 2) keeps the drive letter and colon, so "E:\" gives "E:" and the paths
			// "E:\Music" and "E:\Video". Both directories are created on the drive when missing
			// before the copy dialog is opened.
			if (FirstAvailableDrive != string.Empty)
			{
				_PerformTransfer = true;
                _PortableDriveRoot = FirstAvailableDrive.Substring(0, 2);
				_PortableDriveMusic = _PortableDriveRoot + "\\Music";
				_PortableDriveVideo = _PortableDriveRoot + "\\Video";

				if ( ! Directory.Exists(_PortableDriveMusic) )
					Directory.CreateDirectory(_PortableDriveMusic);
				
				if ( ! Directory.Exists(_PortableDriveVideo) )
					Directory.CreateDirectory(_PortableDriveVideo);

				_CurrentDialog = dialogCopyFromPortable.Key;

				PopulateLibraryTree();
				LoadFromPortable(true);
			}
		}

		/// <summary>
		/// Shows the busy pane for the select-drive dialog tagged "ReturnFromSelectDrive".
		/// </summary>
		private void DoReturnFromSelectDrive(object sender, MultiChangedEventArgs e)
		{
			OnShowBusyPane(new ShowBusyPaneEventArgs(null, _dialogSelectDrive.Key, "ReturnFromSelectDrive"));
		}

		/// <summary>
		/// Row codes are full drive roots, as added by PopulateSelectDrivesDialog, so Substring(0,
		/// 2) gives the drive letter and colon. In transfer mode the copy dialog opens; in share
		/// mode the drive is shared, asking first when a different drive is already shared.
		/// </summary>
		private void DoSelectDrive(object sender, MultiChangedEventArgs e)
		{
			string[] SelctedRowList = _dialogSelectDrive.GridSelectedRowCodes();
			if (SelctedRowList != null && SelctedRowList.Length > 0)
			{
				_PortableDriveRoot = SelctedRowList[0].Substring(0, 2);

                _PortableDriveMusic = _PortableDriveRoot + "\\Music";
				_PortableDriveVideo = _PortableDriveRoot + "\\Video";

				if ( ! Directory.Exists(_PortableDriveMusic) )
					Directory.CreateDirectory(_PortableDriveMusic);
				
				if ( ! Directory.Exists(_PortableDriveVideo) )
					Directory.CreateDirectory(_PortableDriveVideo);

				if (_PerformTransfer == true)
				{
					_CurrentDialog = dialogCopyFromPortable.Key;

					PopulateLibraryTree();
					LoadFromPortable(true);
				}
				else
				{
					// Compares full roots: with "E:\" shared and "F:\" selected the user is asked,
					// and DoReturnFromChangeDrive handles the answer; selecting "E:\" again shares
					// it straight away.
					if ( _currentSharedDrive != string.Empty && (_currentSharedDrive != SelctedRowList[0]))
					{
						// warn user that we will remove all track in "Music + Audio Library"
						OnShowMessage( new ShowMessageEventArgs(
							string.Format(LT.Get("_PortableDriveWarning"), _currentSharedDrive, SelctedRowList[0]),
							LT.Get("Change Portable Drive?"), LT.Get("Yes"), LT.Get("No"),
							DoReturnFromChangeDrive));
					}
					else
					{
                        CreatePortableShare(SelctedRowList[0]);
                        PlayFromPortable(true);
                    }
				}
			}
		}

		/// <summary>
		/// Acts only when the response text equals the translated "Yes"; otherwise nothing happens.
		/// The selection is read from the grid again at answer time, after the old temporary media
		/// are deleted.
		/// </summary>
		private void DoReturnFromChangeDrive(object sender, NavMessageResponseEventArgs e)
		{
			if (e.Response == LT.Get("Yes"))
			{
				DeleteTemporaryMedia();

				string[] SelctedRowList = _dialogSelectDrive.GridSelectedRowCodes();
				if (SelctedRowList != null && SelctedRowList.Length > 0)
				{
                    CreatePortableShare(SelctedRowList[0]);
                    PlayFromPortable(true);
				}

				OnShowBusyPane(new ShowBusyPaneEventArgs(null, _dialogSelectDrive.Key, "ReturnFromSelectDrive"));
			}
		}

		/// <summary>
		/// The select button tracks the selection: enabled with at least one row selected, disabled
		/// with none.
		/// </summary>
		private void _dialogSelectDrive_GridRowSelected(object sender, GridRowSelectedEventArgs e)
		{
			if (e.NumRowsSelected > 0)
				_dialogSelectDrive.DialogMenu.GetButton("MainPanel", "btnSelectDrive").State = ButtonState.Enabled;
			else
				_dialogSelectDrive.DialogMenu.GetButton("MainPanel", "btnSelectDrive").State = ButtonState.Disabled;
		}

		/// <summary>
		/// Does nothing before the dialog exists. Rebuilds the grid from scratch: each drive with a
		/// Music or Video directory is listed, and others too when showAllDrives is true. The row
		/// code is the full root; the cells are the drive letter, whether media directories exist
		/// and the free space.
		/// </summary>
		public void PopulateSelectDrivesDialog(bool showAllDrives)
		{
			if (_dialogSelectDrive == null)
				return;
			
			_dialogSelectDrive.GridDeleteAllRows();

			foreach (string driveRoot in RemovableDriveHelper.Instance.RemovableDrivesAsArray)
			{
				
				string dirMusic = driveRoot + "Music";
				string dirVideo = driveRoot + "Video";

				bool hasMedia = false;

				if (Directory.Exists(dirMusic) || Directory.Exists(dirVideo))
				{
					hasMedia = true;
				}
                
                if (hasMedia || showAllDrives)
				{
                    DriveInfoSystem dInfo = DriveInfoHelper.GetInfo(driveRoot);

					string[] CellList = new string[3];
					CellList[0] = driveRoot.Substring(0, 2);
                    CellList[1] = hasMedia ? LT.Get("Yes") : LT.Get("No");
					// Free space in bytes goes through ShowBytes, so 2,147,483,648 free shows
					// "2048MB".
					CellList[2] = ShowBytes(dInfo.Free);

					_dialogSelectDrive.GridAddRow(driveRoot, CellList);
				}			
			}

			_dialogSelectDrive.GridScrollToTop();
			// The select button starts disabled; the row-selected handler enables it.
			_dialogSelectDrive.DialogMenu.GetButton("MainPanel", "btnSelectDrive").State = ButtonState.Disabled;
		}

		public void InitialiseMaintainPlaylistDialog()
		{

			// set dialog header row first
			float[] ColumnWidths = {0.7f, 0.3f};
			// Two columns sharing the width 70/30 between title and artist.
			_dialogMaintainPlaylist.GridInitialise(2, 45, ColumnWidths);

			string[] ColumnHeaders = {LT.Get("TITLE"), LT.Get("ARTIST")};
			_dialogMaintainPlaylist.GridAddHeaderRow( "row0", ColumnHeaders);

			_dialogMaintainPlaylist.GridRowSelected += new GridRowClickedEventHandler(_dialogMaintainPlayList_GridRowSelected);
			_dialogMaintainPlaylist.TextboxContentChanged += new NavTextboxContentChangedEventHandler(this._dialogMaintainPlayList_TextboxContentChanged);

			string viewText = string.Empty;

			// Sets the view-by button text from the current view; any other value leaves it empty.
			switch(DisplayPlaylistDialogBy)
			{
				case Displaying.Album:
					viewText = LT.Get("Album");
					break;
				case Displaying.Artist:
					viewText = LT.Get("Artist");
					break;
				case Displaying.Genre:
					viewText = LT.Get("Genre");
					break;
				case Displaying.Playlist:
					viewText = LT.Get("Playlist");
					break;
			}

			_dialogMaintainPlaylist.DialogMenu.GetButton("MainPanel", "btnViewBy").AdditionalButtonText = viewText;

			_dialogMaintainPlaylist.DialogTitle = LT.Get("_dialogTitleMaintainPlayList");		
        
			_dialogMaintainPlaylist.TreeLabelText = LT.Get("Music Library");
			_dialogMaintainPlaylist.GridLabelText = LT.Get("Playlist Name:");		
        
		}

		public ArrayList GetMaintainPlayListDialogMenuDelegates()
		{
			// Entries follow the controls named alongside. The list holds three delegate types,
			// which an ArrayList allows.
			ArrayList MethodList = new ArrayList();

			MethodList.Add(new MultiChangedEventHandler(DoReturnFromMaintainPlaylist));					// btnHDMDisplayPlaylistLibrary
			MethodList.Add(new MultiChangedEventHandler(DoPlayListViewBy));								// btnViewBy
			MethodList.Add(new MultiChangedEventHandler(DoSelectPlayList));								// comboPlaylistName 
			MethodList.Add(new MultiChangedEventHandler(DoPlayListDeletePlayList));						// btnDeletePlaylist
			MethodList.Add(new MultiChangedEventHandler(DoPlayListAddToPlayList));						// btnAdd
			MethodList.Add(new MultiChangedEventHandler(DoPlayListRemoveFromPlayList));					// btnRemove
			MethodList.Add(new MultiChangedEventHandler(DoPlayListMoveTrack));							// btnMove
            MethodList.Add(new EventHandler(DoPlaylistUpDownCancel));//btnCancel
			MethodList.Add(new MultiClickedEventHandler(DoPlaylistMoveTrackClick));						// btnMovePosition

			return MethodList;
		}

		public void DoPlayListViewBy(object sender, MultiChangedEventArgs e)
		{
			if (_dialogMaintainPlaylist == null)
				return;

			// Unknown DomainData falls back to the Album view, yet the button text below still
			// shows the raw DomainData value.
			switch(e.EventTemplate.DomainData) 
			{	
				case "Album": _DisplayPlaylistDialogBy = Displaying.Album; break;
				case "Artist": _DisplayPlaylistDialogBy = Displaying.Artist; break;
				case "Genre": _DisplayPlaylistDialogBy = Displaying.Genre; break;
				case "Playlist": _DisplayPlaylistDialogBy = Displaying.Playlist; break;
				default: _DisplayPlaylistDialogBy = Displaying.Album; break;
			}

			OnDialogViewByChanged(new DialogViewByEventArgs("HDMViewPlaylistBy", e.EventTemplate.DomainData));

			DisplayLibraryMaintainPlayList();
			((MultiButton)sender).AdditionalButtonText = e.EventTemplate.DomainData;
		}

		public void DoPlayListDeletePlayList(object sender, MultiChangedEventArgs e)
		{
			if (_dialogMaintainPlaylist == null)
				return;

			// Only asks for confirmation; OnReturnFromDeletePlaylist does the deleting.
			OnShowMessage(new ShowMessageEventArgs(LT.Get("_DeleteWarningMsg"), LT.Get("Delete Playlist"), LT.Get("Ok"),  LT.Get("Cancel"),  new NavMessageResponseDelegate(OnReturnFromDeletePlaylist)));
		}

		public void OnReturnFromDeletePlaylist(object sender, NavMessageResponseEventArgs e)
		{
			// On confirmation the grid is emptied, the playlist with _dialogPlaylistID is deleted
			// and a new playlist is started.
			if (e.Confirmed)
			{
                _dialogMaintainPlaylist.GridDeleteAllRows();
                DeletePlayListFromLibrary(_dialogPlaylistID);
				CreateNewPlaylist();
			}
		}

        /// <summary>
        /// Adds the tracks selected in the library tree to the current playlist, either at the end
        /// or at the selected playlist row
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
		public void DoPlayListAddToPlayList(object sender, MultiChangedEventArgs e)
		{
			if (_dialogMaintainPlaylist == null)
				return;

			string[] SelctedRowList = _dialogMaintainPlaylist.TreeGetSelectedLeafCodes();
			int selectedRow = _dialogMaintainPlaylist.GridCurrentSelectedRowIndex();
			
			// -1 means no playlist row is selected, so tracks are appended. In Album and Playlist
			// views the selected tree leaves are track IDs; in Artist and Genre views they are
			// album IDs and each adds all of that album's tracks. The count is raised before
			// saving, so its new value is the stored position: with 3 tracks, the next one is
			// stored at position 4.
			if ( selectedRow == -1 )
			{
				for (int i = 0; i < SelctedRowList.Length; i++)
				{
					string[] CellList = new string[2];

					switch(DisplayPlaylistDialogBy)
					{
						case Displaying.Album:
						case Displaying.Playlist:
							MusicLibrary.TrackRow aTrack = musicLibrary.Track.FindByTrackID(
								Convert.ToInt32(SelctedRowList[i]));

							CellList[0] = aTrack.Name;
							CellList[1] = aTrack.TrackAlbumArtistRow.ArtistRow.ArtistName;
							
							
							// add track to gui
							_dialogMaintainPlaylist.GridAddRow(aTrack.TrackID.ToString(), CellList);

							// track how many tracks are on the playlist
							_dialogPlaylistTrackCount++;

							// add track to DB
							AddTrackToPlaylist(_dialogPlaylistID, aTrack.TrackID, _dialogPlaylistTrackCount);
							break;
						case Displaying.Artist:
						case Displaying.Genre:
							MusicLibrary.AlbumRow anAlbum = musicLibrary.Album.FindByAlbumID(
								Convert.ToInt32(SelctedRowList[i]));

							foreach (MusicLibrary.TrackRow albumTrack in anAlbum.GetTrackRows())
							{
								CellList[0] = albumTrack.Name;
								CellList[1] = albumTrack.TrackAlbumArtistRow.ArtistRow.ArtistName;
								
								// add track to gui
								_dialogMaintainPlaylist.GridAddRow(albumTrack.TrackID.ToString(), CellList);

								// track how many tracks are on the playlist
								_dialogPlaylistTrackCount++;

								// add track to DB
								AddTrackToPlaylist(_dialogPlaylistID, albumTrack.TrackID, _dialogPlaylistTrackCount);
							}
							break;

						default:
							break;
					}
				}

				WriteMusicToXML(true);
			}
			else
			{
				// When a row is selected, tracks are inserted at that grid index instead of being
				// added at the end; insertAt is where an album's next track goes.
				int insertAt = selectedRow;
				// In the track views each track goes to grid index and position i + selectedRow,
				// so adding three tracks with row 2 selected uses 2, 3 and 4. In the album views
				// insertAt advances per track: row 5 selected and a 3-track album use 5, 6 and 7,
				// and a second album continues at 8.
				for (int i = 0; i < SelctedRowList.Length; i++)
				{
					string[] myRowData = new string[2];

					switch(DisplayPlaylistDialogBy)
					{
						case Displaying.Album:
						case Displaying.Playlist:
							MusicLibrary.TrackRow myTrackRow = musicLibrary.Track.FindByTrackID(
								Convert.ToInt32(SelctedRowList[i]));
							myRowData[0] = myTrackRow.Name;
							myRowData[1] = myTrackRow.TrackAlbumArtistRow.ArtistRow.ArtistName;
								
							// track how many tracks are on the playlist
							_dialogPlaylistTrackCount++;

							// add track at position
							_dialogMaintainPlaylist.GridAddRowAt(SelctedRowList[i], myRowData, i + selectedRow); 

							// add track to DB
							AddTrackToPlaylist(_dialogPlaylistID, myTrackRow.TrackID, i + selectedRow);	
							break;
						case Displaying.Artist:
						case Displaying.Genre:
							MusicLibrary.AlbumRow myAlbumRow = musicLibrary.Album.FindByAlbumID(
								Convert.ToInt32(SelctedRowList[i]));

							foreach (MusicLibrary.TrackRow albumTrack in myAlbumRow.GetTrackRows())
							{
								myRowData[0] = albumTrack.Name;
								myRowData[1] = albumTrack.TrackAlbumArtistRow.ArtistRow.ArtistName;

								// track how many tracks are on the playlist
								_dialogPlaylistTrackCount++;
								
								// add track at position
								_dialogMaintainPlaylist.GridAddRowAt(albumTrack.TrackID.ToString(), myRowData, insertAt); 

								// add track to DB
								AddTrackToPlaylist(_dialogPlaylistID, albumTrack.TrackID, insertAt++);

							}
							break;

						default:
							break;
					}

				}

				WriteMusicToXML(false);
			}

			
			// Afterwards the tree is cleared, Delete is enabled once the playlist has tracks, and
			// Add stays disabled until a new tree selection.
			_dialogMaintainPlaylist.TreeDeselectAll();

			if (_dialogPlaylistTrackCount > 0)
			{
				_dialogMaintainPlaylist.DialogMenu.GetButton("btnDeletePlaylist").State = ButtonState.Enabled; 
			}
			_dialogMaintainPlaylist.DialogMenu.GetButton("btnAdd").State = ButtonState.Disabled;

			// if we have just added tracks while viewing playlist, update screen with a new copy of playlist
			if (DisplayPlaylistDialogBy == Displaying.Playlist)
				DisplayLibraryMaintainPlayList();	
		}

		public void DoPlayListRemoveFromPlayList(object sender, MultiChangedEventArgs e)
		{
			if (_dialogMaintainPlaylist == null)
				return;

			// Nothing is removed without a selected grid row; only the first selected code is
			// used.
			string[] SelctedRowList = _dialogMaintainPlaylist.GridSelectedRowCodes();
			if (SelctedRowList.Length == 0)
				return;

			int selectedRow = _dialogMaintainPlaylist.GridCurrentSelectedRowIndex();

			MusicLibrary.PlayListTrackRow myPlaylistTrackRow;
			// The filter is built by concatenation, for example "PlaylistID=7 AND Position=2 AND
			// TrackID=15". A matching row must exist: with none, indexing [0] throws
			// IndexOutOfRangeException.
			myPlaylistTrackRow = (MusicLibrary.PlayListTrackRow) musicLibrary.PlayListTrack.Select("PlaylistID="+_dialogPlaylistID + " AND Position="+selectedRow + " AND TrackID="+Convert.ToInt32(SelctedRowList[0]))[0];
			// The count is lowered before the grid row goes, and at zero the Delete button is
			// disabled.
			_dialogPlaylistTrackCount--;
			
			DeleteTrackFromPlaylist(myPlaylistTrackRow.PlayListTrackID);
			WriteMusicToXML(true);

			_dialogMaintainPlaylist.GridDeleteCurrentSelectedRow();
			_dialogMaintainPlaylist.DialogMenu.GetButton("MainPanel", "btnAdd").State = ButtonState.Disabled;
			if (_dialogPlaylistTrackCount == 0)
			{
				_dialogMaintainPlaylist.DialogMenu.GetButton("btnDeletePlaylist").State = ButtonState.Disabled; 
			}

			// With the row gone there is no selection, so Move and Remove are disabled along with
			// Add.
			_dialogMaintainPlaylist.DialogMenu.GetButton("btnMove").State = ButtonState.Disabled;
			_dialogMaintainPlaylist.DialogMenu.GetButton("btnRemove").State = ButtonState.Disabled;


		}

        /// <summary>
        /// This puts the track back at the position saved by DoPlaylistMoveTrackClick before moving
        /// began, one position at a time as the moves took it; with no row chosen or no position
        /// saved it changes nothing.
        /// </summary>
        private void DoPlaylistUpDownCancel(object sender, EventArgs e)
        {
            int selectedRow = _dialogMaintainPlaylist.GridCurrentSelectedRowIndex();
            if (selectedRow == -1 || _playlistTrackCancelPosition == -1) return;
            MusicLibrary.PlayListTrackRow myPlaylistTrackRow;
            // The step is +1 or -1 from the sign of the distance. With position 2 saved and the
            // track now at 5, the step is -1 and the loop runs for 5, 4 and 3, each time giving
            // the row found at that position the next position toward 2.
            for (int step = Math.Sign(_playlistTrackCancelPosition - selectedRow); selectedRow != _playlistTrackCancelPosition; selectedRow += step)
            {
                myPlaylistTrackRow = (MusicLibrary.PlayListTrackRow)musicLibrary.PlayListTrack.Select("PlaylistID=" + _dialogPlaylistID + " AND Position=" + selectedRow)[0];
                UpdatePlaylistTrack(myPlaylistTrackRow.PlayListTrackID, selectedRow + step);
            }

            _dialogMaintainPlaylist.GridMoveSelectedRowTo(_playlistTrackCancelPosition);
            WriteMusicToXML(true);
            // Reset to -1 so a second cancel without a new move click returns early at the guard
            // above.
            _playlistTrackCancelPosition = -1;
        }

        private void DoPlaylistMoveTrackClick(object sender, EventArgs e)
        {
            // Saves the row's index when moving starts; with no row selected this is -1, and
            // cancel then does nothing.
            _playlistTrackCancelPosition = _dialogMaintainPlaylist.GridCurrentSelectedRowIndex();
        }

		public void DoPlayListMoveTrack(object sender, MultiChangedEventArgs e)
		{

			// DomainData is expected as "DOWN|…" or "UP|…". With fewer than two parts or another
			// first part, updown stays 0 and the row's Position is rewritten to its current index.
			int updown = 0;
            
			int selectedRow = _dialogMaintainPlaylist.GridCurrentSelectedRowIndex();

			MusicLibrary.PlayListTrackRow myPlaylistTrackRow;
			// A PlayListTrack row for this playlist must exist at the selected position, or
			// indexing [0] throws.
			myPlaylistTrackRow = (MusicLibrary.PlayListTrackRow) musicLibrary.PlayListTrack.Select("PlaylistID=" + 
				_dialogPlaylistID + " AND Position=" + selectedRow)[0];

			string[] domainDataParts = e.EventTemplate.DomainData.Split('|');
            if (domainDataParts != null && domainDataParts.Length > 1)
            {
                switch (domainDataParts[0])
                {
                    case "DOWN":
                        updown = 1;
                        selectedRow++;
                        break;
                    case "UP":
                        updown = -1;
                        selectedRow--;
                        break;
                }
			}

			// Only the moved track's Position is written here: a track at row 3 moved "UP" gets
			// Position 2, and the grid row moves by -1.
			UpdatePlaylistTrack(myPlaylistTrackRow.PlayListTrackID, selectedRow);
			WriteMusicToXML(true);
			_dialogMaintainPlaylist.GridMoveSelectedRowBy(updown);
		}
	}
}
