using System;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Collections;
using System.Data;

using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.Logging;
using Torrimex.Obdatra.Data.GlobalData;

using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Toolkit.ExceptionManagement;
using Torrimex.Obdatra.Applications.Entertainment.MediaMetaReader;
using Torrimex.Obdatra.SetupProperties;
using Torrimex.Obdatra.Common.DateTimeProvider;

namespace Torrimex.Obdatra.Applications.Entertainment
{
	public partial class EditLibraryController
	{
		#region Select from Playlist

		public void DoSelectPlayList(object sender, MultiChangedEventArgs e)
		{
			// Check whether the dialog exist.
			if (_dialogSelectPlayList == null) return;

			_dialogSelectPlayList.GridDeleteAllRows();
			string[] str = new string[1];

			// Populate the contents.
			foreach (DataRow dr in musicLibrary.PlayList.Select(string.Empty, "Name"))
			{
				MusicLibrary.PlayListRow playListRow = (MusicLibrary.PlayListRow)dr;

				// Add to grid (Tracks can't be null).
				if (!playListRow.IsTracksNull() && playListRow.Tracks > 0)
				{
					str[0] = playListRow.Name;
					_dialogSelectPlayList.GridAddRow(playListRow.PlayListID.ToString(), str, true);
				}
			}

			//Go to show select playlist dialog.
			_MaintainPlaylistShowSelectDialog = true;
			// The select dialog is shown over the maintain dialog, and the flag marks it as opened
			// from there.
			this.OnShowBusyPane(new ShowBusyPaneEventArgs(_dialogSelectPlayList.Key, _dialogMaintainPlaylist.Key, "SelectPlaylist"));
		}

		public void DoReturnFromMaintainPlaylist(object sender, MultiChangedEventArgs e)
		{
			// Leaving the maintain dialog cleans up an empty playlist before the dialog is hidden.
			RemoveEmptyPlayList();
			this.OnShowBusyPane(new ShowBusyPaneEventArgs(null, _dialogMaintainPlaylist.Key, "ReturnFromMaintainPlaylist"));
		}

		private void _dialogMaintainPlayList_GridRowSelected(object sender, GridRowSelectedEventArgs e)
		{
			// Check whether the dialog exist.
			if (_dialogMaintainPlaylist == null) return;

			// Enable/Disable buttons based on whether there is selection.
			MultiButton btnRemove = _dialogMaintainPlaylist.DialogMenu.GetButton("MainPanel", "btnRemove");
			MultiButton btnMove = _dialogMaintainPlaylist.DialogMenu.GetButton("MainPanel", "btnMove");
			// Remove and Move act on grid rows, so they are only enabled while at least one row is
			// selected.
			if (e.NumRowsSelected == 0)
			{
				btnRemove.State = ButtonState.Disabled;
				btnMove.State = ButtonState.Disabled;
			}
			else
			{
				btnRemove.State = ButtonState.Normal;
				btnMove.State = ButtonState.Normal;
			}
		}

        private void _dialogMaintainPlayList_TextboxContentChanged(object sender, NavTextboxContentChangedArgs e)
		{
			// Check whether the dialog exist.
			if (_dialogMaintainPlaylist == null) return;

			// Update grid as necessary.
			UpdatePlaylist(_dialogPlaylistID, e.NewContent);
			// Every accepted or rejected rename is saved straight away.
			WriteMusicToXML(true);
		}

		private void UpdatePlaylist(int playlistID, string playlistName)
		{
			bool nameExists = false;

			// Check whether 'playlistName' already exist in the library. If so, display the old name.
			foreach (MusicLibrary.PlayListRow plRow in musicLibrary.PlayList.Rows)
			{
				// The check includes the playlist being renamed, and the comparison is exact and
				// case-sensitive. "rock" and "Rock" therefore count as different names.
				if (plRow.Name == playlistName) 
				{
					nameExists = true;
					break;
				}
			}

			MusicLibrary.PlayListRow playListRow = musicLibrary.PlayList.FindByPlayListID(playlistID);

			// Update the playlist's name if it doesn't already exist.
			if (nameExists)
			{
				// On a clash the textbox is reset to the stored name, and the library is left
				// unchanged.
				_dialogMaintainPlaylist.TextBoxContent = playListRow.Name;
			}
			else 
			{
				// Update playlist name.
				playListRow.Name = playlistName;
				playListRow.AcceptChanges();
			}
		}

		private void UpdatePlaylistTrack(int playlistTrackID, int newPosition)
		{
			MusicLibrary.PlayListTrackRow row = musicLibrary.PlayListTrack.FindByPlayListTrackID(playlistTrackID);
			if (row == null) return;

			// Update position.
			DataRow[] rows = musicLibrary.PlayListTrack.Select("PlayListID=" + row.PlayListID + " AND Position=" + newPosition);
			if (rows.Length > 0)
			{
				// Update 'moved to' row.
				MusicLibrary.PlayListTrackRow otherRow = (MusicLibrary.PlayListTrackRow)rows[0];
				int trackID = otherRow.TrackID;
				otherRow.TrackID = row.TrackID;
				otherRow.AcceptChanges();

				// Update 'moved' row.
				row.TrackID = trackID;
				row.AcceptChanges();
			}
		}

		private void AddTrackToPlaylist(int playlistID, int trackID, int trackPosition)
		{
			// Create new PlayListTrack row.
			MusicLibrary.PlayListTrackRow row = musicLibrary.PlayListTrack.NewPlayListTrackRow();	

			// Populate data.
			row.TrackID = trackID;
			row.PlayListID = playlistID;
			row.Position = trackPosition;
			// The ID is read before the row is added so that the shift loop below can tell the new
			// row apart from the existing ones.
			int newRowID = row.PlayListTrackID;

			// Insert row.
			musicLibrary.PlayListTrack.AddPlayListTrackRow(row);

			// Increment position for the other rows;
			foreach(DataRow r in musicLibrary.PlayListTrack.Select("PlayListID=" + playlistID + " AND Position > " + (trackPosition - 1)))
			{
				MusicLibrary.PlayListTrackRow plTrackRow = (MusicLibrary.PlayListTrackRow) r;
				if (plTrackRow.PlayListTrackID != newRowID)
				{
					plTrackRow.Position ++;
					plTrackRow.AcceptChanges();
				}
			}

			// Update playlist number of tracks.
			MusicLibrary.PlayListRow playListRow = musicLibrary.PlayList.FindByPlayListID(playlistID);
			// Tracks may be null for a playlist that has never had a track, so the first add sets
			// it to 1.
			if (playListRow.IsTracksNull())
			{
				playListRow.Tracks = 1;
			}
			else 
			{
				playListRow.Tracks = playListRow.Tracks + 1;
			}
			playListRow.AcceptChanges();
		}

		/// <summary>
		/// Show the Maintain Playlist Dialog heading as Album name, Artist name, genre.
		/// </summary>
		public void DisplayLibraryMaintainPlayList()
		{
			// Check whether the dialog exist.
			if (_dialogMaintainPlaylist == null) return;

			// Clear all branches.
			_dialogMaintainPlaylist.TreeClearAll();

			// i is the index of the branch most recently added. It must rise only when a branch is
			// actually added, or leaves attach to the wrong branch.
			int i = 0;

			// Repopulate the columns.
			switch (_DisplayPlaylistDialogBy)
			{
				case Displaying.Album:
					foreach (DataRow dr in musicLibrary.Album.Select(string.Empty, "Name"))
					{
						MusicLibrary.AlbumRow albumRow = (MusicLibrary.AlbumRow)dr;
						_dialogMaintainPlaylist.TreeAddBranch(albumRow.Name);

						// Add the tracks.
						foreach (DataRow dr2 in musicLibrary.Track.Select("AlbumID=" + albumRow.AlbumID, "Number"))
						{
							MusicLibrary.TrackRow trackRow = (MusicLibrary.TrackRow)dr2;
							_dialogMaintainPlaylist.TreeAddLeafToBranch(i, trackRow.TrackID.ToString(), trackRow.Name);
						}
						i++;
					}
					break;
				case Displaying.Artist:
					foreach (DataRow dr in musicLibrary.Artist.Select(string.Empty, "ArtistName"))
					{
						MusicLibrary.ArtistRow artistRow = (MusicLibrary.ArtistRow)dr;

						// Get the album rows.
						foreach (MusicLibrary.TrackAlbumArtistRow trackArtRow in artistRow.GetTrackAlbumArtistRows())
						{
                            // Only the first album-artist row adds the artist branch. The break
                            // keeps each artist to one branch.
                            if (trackArtRow.AlbumArtist == 1)
                            {
                                // Add the artist name.
                                _dialogMaintainPlaylist.TreeAddBranch(artistRow.ArtistName);

                                // Go thro all the albums for this artist and add the albums.
                                foreach (MusicLibrary.AlbumRow al in trackArtRow.GetAlbumRows())
                                {
                                    _dialogMaintainPlaylist.TreeAddLeafToBranch(i, al.AlbumID.ToString(), al.Name);
                                }
                                i++;
                                break;
                            }
						}
					}
					break;
				case Displaying.Genre:
					foreach (DataRow dr in musicLibrary.Genre.Select(string.Empty, "Genre"))
					{
						MusicLibrary.GenreRow gRow = (MusicLibrary.GenreRow)dr;

						// Get the album rows.
						foreach (MusicLibrary.TrackAlbumGenreRow trGenreRow in gRow.GetTrackAlbumGenreRows())
						{
                            // Only the first album-genre row adds the genre branch. The break
                            // keeps each genre to one branch, as for artists.
                            if (trGenreRow.AlbumGenre == 1)
                            {
                                // Add the genre name.
                                _dialogMaintainPlaylist.TreeAddBranch(gRow.Genre);

                                // Go thro all the albums for this genre and add the albums.
                                foreach (MusicLibrary.AlbumRow al in trGenreRow.GetAlbumRows())
                                {
                                    _dialogMaintainPlaylist.TreeAddLeafToBranch(i, al.AlbumID.ToString(), al.Name);
                                }
                                i++;
                                break;
                            }
						}
					}
					break;
				case Displaying.Playlist:
					foreach (DataRow dr in musicLibrary.PlayList.Select(string.Empty, "Name"))
					{
						MusicLibrary.PlayListRow plRow = (MusicLibrary.PlayListRow)dr;

						// Check whether this is the new playlist name to be displayed.
						if (_dialogPlaylistID != plRow.PlayListID) 
						{
							_dialogMaintainPlaylist.TreeAddBranch(plRow.Name);

							// Add the tracks.
							foreach (DataRow dr2 in musicLibrary.PlayListTrack.Select("PlayListID=" + plRow.PlayListID, "Position"))
							{
								MusicLibrary.PlayListTrackRow plTrackRow = (MusicLibrary.PlayListTrackRow)dr2;
								_dialogMaintainPlaylist.TreeAddLeafToBranch(i, plTrackRow.TrackRow.TrackID.ToString(), plTrackRow.TrackRow.Name);
							}
							i++;
						}
					}

					break;
			}

			// Disable 'Add' button until a leaf is selected.
			_dialogMaintainPlaylist.DialogMenu.GetButton("btnAdd").State = ButtonState.Disabled;

			// Populate the structure.
			_dialogMaintainPlaylist.TreeGenerateStructure();
		}

		public void CreateNewPlaylist()
		{
			int playlistNum = 1;

			// Finds the lowest free "PlaylistN" name. With Playlist1 and Playlist3 present the
			// result is Playlist2; with Playlist1 and Playlist2 it is Playlist3. The loop ends
			// because only a finite set of names can conflict.
			DataRow[] rows = musicLibrary.PlayList.Select("Name LIKE 'Playlist*'", "Name");
			bool searching = true;
			while (searching)
			{
				string playlistName = "Playlist" + playlistNum;

				bool conflict = false;

				foreach (DataRow dr in rows)
				{
					MusicLibrary.PlayListRow plRow = (MusicLibrary.PlayListRow)dr;
					if (plRow.Name == playlistName)
					{
						conflict = true;
						break;
					}
				}

				if (!conflict)
				{
					searching = false;
				}
				else 
				{
					playlistNum ++;
				}
			}

			// Create new playlist.
			MusicLibrary.PlayListRow newRow = musicLibrary.PlayList.NewPlayListRow();
			newRow.Name = "Playlist" + playlistNum;

			// Insert row.
			musicLibrary.PlayList.AddPlayListRow(newRow);
			musicLibrary.PlayList.AcceptChanges();
			WriteMusicToXML(true);

			// Set new playlist's id.
			_dialogPlaylistID = newRow.PlayListID;
			// A new playlist starts empty, so leaving without adding tracks deletes it again.
			_dialogPlaylistTrackCount = 0;

			// Set new playlist's name.
			_dialogMaintainPlaylist.TextBoxContent = newRow.Name;

			// Disable buttons
			_dialogMaintainPlaylist.DialogMenu.GetButton("btnDeletePlaylist").State = ButtonState.Disabled;
			_dialogMaintainPlaylist.DialogMenu.GetButton("btnMove").State = ButtonState.Disabled;
			_dialogMaintainPlaylist.DialogMenu.GetButton("btnRemove").State = ButtonState.Disabled;
		}

		private void DeleteTrackFromPlaylist(int playlistTrackID)
		{
		    //find the track to remove
			MusicLibrary.PlayListTrackRow playListTrackRow = musicLibrary.PlayListTrack.FindByPlayListTrackID(playlistTrackID);

			//reset others in play list
		    int position = playListTrackRow.Position;
			// This selects the removed row and every later one, and all of them move down by one.
			// Removing position 2 from 1..4 turns 3 and 4 into 2 and 3. The removed row's own
			// changed position is discarded when it is deleted below.
			foreach(DataRow r in musicLibrary.PlayListTrack.Select("PlayListID=" + playListTrackRow.PlayListID + " AND Position > " + (position - 1)))
			{
				MusicLibrary.PlayListTrackRow plTrackRow = (MusicLibrary.PlayListTrackRow) r;
					plTrackRow.Position --;
					plTrackRow.AcceptChanges();
			}

			//remove track
			MusicLibrary.PlayListRow playListRow = playListTrackRow.PlayListRow;
		    playListTrackRow.Delete();

			//update counts
			playListRow.Tracks = playListRow.Tracks - 1;
			playListRow.AcceptChanges();
		}

		private void DeletePlayListFromLibrary(int playlistID)
		{
			// -1 means no playlist is being edited, so there is nothing to delete.
			if (playlistID == -1) return;

			// Find playlist entry.
			MusicLibrary.PlayListRow playListRow = musicLibrary.PlayList.FindByPlayListID(playlistID);
			if (playListRow != null)
			{
				playListRow.Delete();
				musicLibrary.AcceptChanges();
				WriteMusicToXML(true);
			}
		}

		private void _dialogMaintainPlaylist_NodeClicked(object sender, NodeClickedEventArgs e)
		{
			// Check whether the dialog exist.
			if (_dialogMaintainPlaylist == null) return;

			MultiButton btnAdd = _dialogMaintainPlaylist.DialogMenu.GetButton("MainPanel", "btnAdd");
			// Disable 'Add' button if no leaf is selected.
			if (_dialogMaintainPlaylist.TreeGetSelectedLeafCodes().Length == 0)
			{
				btnAdd.State = ButtonState.Disabled;
			}
			else
			{
				btnAdd.State = ButtonState.Normal;
			}
		}

		public void RemoveEmptyPlayList()
		{
			// If there are no tracks, delete playlist. otherwise, user has to delete playlist manually.
			if (_dialogPlaylistTrackCount == 0) 
			{
				DeletePlayListFromLibrary(_dialogPlaylistID);
                
				WriteMusicToXML(true);
			}
			// Clear/reset the playlist id and track count.
			_dialogPlaylistID = -1;
			_dialogPlaylistTrackCount = 0;
			_dialogMaintainPlaylist.GridDeleteAllRows();
			_dialogMaintainPlaylist.TextBoxContent = string.Empty;
		}
		#endregion

		#region Choose Playlist Dialog Routines

		public void InitialiseSelectPlayListDialog() 
		{
            _dialogSelectPlayList.GridInitialise(1, 45);

			// Add event handler
            _dialogSelectPlayList.GridRowSelected += new GridRowClickedEventHandler(_dialogSelectPlaylist_GridRowSelected);

            // Show Dialog
            _dialogSelectPlayList.DialogTitle = LT.Get("_dialogTitleSelectPlayList");
            _dialogSelectPlayList.DialogMenu.GetButton("btnSelectPlaylist").State = ButtonState.Disabled;
		}

		public ArrayList GetChoosePlayListMenuDelegates() 
		{
			ArrayList menuDelegates = new ArrayList();
			menuDelegates.Add(new MultiChangedEventHandler(DoReturnFromSelectPlaylist));
			menuDelegates.Add(new MultiChangedEventHandler(DoSelectPlaylistAddNewPlaylist));
			menuDelegates.Add(new MultiChangedEventHandler(DoSelectPlaylistSelectFromList));
			return menuDelegates;
		}

		private void _dialogSelectPlaylist_GridRowSelected(object sender, GridRowSelectedEventArgs e)
		{
			// Check whether the dialog exist.
			if (_dialogSelectPlayList == null) return;

			if (e.NumRowsSelected > 0)
			{
				// Enable Select button
				_dialogSelectPlayList.DialogMenu.GetButton("btnSelectPlayList").State = ButtonState.Normal;
			}
			else
			{
				// Disable Select button if there's no selection
				_dialogSelectPlayList.DialogMenu.GetButton("btnSelectPlayList").State = ButtonState.Disabled;
			}
		}

		/// <summary>
		/// Event handler for the 'Add new Playlist' menu.
		/// </summary>
		/// <remarks>This is how the user begins a new playlist.</remarks>
		public void DoSelectPlaylistAddNewPlaylist(object sender, MultiChangedEventArgs e) 
		{
			// Check whether the dialog exist.
			if (_dialogMaintainPlaylist == null || _dialogSelectPlayList == null) return;

			// If the current playlist has no tracks, delete it from the library.
			if (_dialogPlaylistTrackCount == 0) 
			{
				// The open playlist is dropped if it is still empty before a new one is started,
				// so untouched "PlaylistN" entries do not pile up.
				DeletePlayListFromLibrary(_dialogPlaylistID);
			}

			// Clear/reset the playlist id and track count.
			_dialogPlaylistID = -1;
			_dialogPlaylistTrackCount = 0;
			_dialogMaintainPlaylist.GridDeleteAllRows();

			// Create a new empty playlist.
			CreateNewPlaylist();

			// Update the playlist display.
			if (_DisplayPlaylistDialogBy == Displaying.Playlist) DisplayLibraryMaintainPlayList();

			//Hide the dialog.
			_MaintainPlaylistShowSelectDialog = false;
			this.OnShowBusyPane(new ShowBusyPaneEventArgs(_dialogMaintainPlaylist.Key, _dialogSelectPlayList.Key, "AddNewPlayList"));
		}

		/// <summary>
		/// Event handler for the 'Select' button on the playlist dialog;
		/// </summary>
		public void DoSelectPlaylistSelectFromList(object sender, MultiChangedEventArgs e) 
		{
			// Check whether the dialog exist.
			if (_dialogSelectPlayList == null || _dialogMaintainPlaylist == null) return;

			// Return if no row is selected (this condition should never occur).
			string[] selRows = _dialogSelectPlayList.GridSelectedRowCodes();
			if (selRows.Length > 0)
			{
				// Get playlist ID.
				int selPlayListID = System.Convert.ToInt32(selRows[0]);

				// If the current playlist has no tracks, delete it from the library.
				if (_dialogPlaylistTrackCount == 0) 
				{
					DeletePlayListFromLibrary(_dialogPlaylistID);
				}

				// Get the playlist's data.
				MusicLibrary.PlayListRow playListRow = musicLibrary.PlayList.FindByPlayListID(selPlayListID);

				// Change data in dialogs as necessary
				_dialogPlaylistID = selPlayListID;
				_dialogMaintainPlaylist.TextBoxContent = playListRow.Name;
				// The edit counter is seeded from the stored count. This decides whether the
				// playlist is auto-deleted later.
				_dialogPlaylistTrackCount = playListRow.Tracks;

				// Add the tracks in the playlist.
                _dialogMaintainPlaylist.GridDeleteAllRows();
				string[] trackVal = new string[2];
				foreach (MusicLibrary.PlayListTrackRow plTrackRow in musicLibrary.PlayListTrack.Select("PlayListID=" + selPlayListID, "Position"))
				{
					trackVal[0] = plTrackRow.TrackRow.Name;
                    // This assumes every track has an album-artist row with an artist.
                    trackVal[1] = plTrackRow.TrackRow.TrackAlbumArtistRow.ArtistRow.ArtistName;

					_dialogMaintainPlaylist.GridAddRow(plTrackRow.TrackID.ToString(), trackVal, true);
				}

				// Update buttons.
				_dialogSelectPlayList.DialogMenu.GetButton("MainPanel", "btnSelectPlayList").State = ButtonState.Disabled;
				_dialogMaintainPlaylist.DialogMenu.GetButton("MainPanel", "btnDeletePlaylist").State = ButtonState.Normal;
				_dialogMaintainPlaylist.DialogMenu.GetButton("MainPanel", "btnRemove").State = ButtonState.Disabled;
				_dialogMaintainPlaylist.DialogMenu.GetButton("MainPanel", "btnMove").State = ButtonState.Disabled;

				//Refreshing the display
				DisplayLibraryMaintainPlayList();

				//Hide the dialog.
				_MaintainPlaylistShowSelectDialog = false;
				this.OnShowBusyPane(new ShowBusyPaneEventArgs(_dialogMaintainPlaylist.Key, _dialogSelectPlayList.Key, "SelectPlaylist"));
			}
		}

		/// <summary>
		/// Event handler for the return from select playlist option menu
		/// </summary>
		public void DoReturnFromSelectPlaylist(object sender, MultiChangedEventArgs e)
		{
			if (_dialogPlaylistTrackCount > 0)
			{
				// Enable delete playlist button.
				_dialogMaintainPlaylist.DialogMenu.GetButton("btnDeletePlaylist").State = ButtonState.Normal;
			}
			else
			{
				_dialogMaintainPlaylist.DialogMenu.GetButton("btnDeletePlaylist").State = ButtonState.Disabled;
			}

			//Hide the dialog.
			_MaintainPlaylistShowSelectDialog = false;
			this.OnShowBusyPane(new ShowBusyPaneEventArgs(_dialogMaintainPlaylist.Key, _dialogSelectPlayList.Key, "ReturnFromSelectPlaylist"));
		}

		/// <summary>
		/// Publish playlist dialog controller that the dialog has just been cancelled.
		/// </summary>
		private void _dialogSelectPlayList_VisibleChanged(object sender, EventArgs e)
		{
			// Check whether the dialog exist.
			if (_dialogSelectPlayList == null) return;

			// The flag is true only while the select dialog was opened from the maintain dialog.
			// The select, add and return handlers clear it before hiding, so this branch runs only
			// on any other kind of close. _ShowingMessage keeps a message box from counting as a
			// close.
			if (!_dialogSelectPlayList.Visible && _MaintainPlaylistShowSelectDialog && !_ShowingMessage)
			{
				//Clean up here.
				_MaintainPlaylistShowSelectDialog = false;
				RemoveEmptyPlayList();
			}
		} 
		#endregion

		#region Playlist News Selection
		private void _dialogSelectDrive_VisibleChanged(object sender, EventArgs e)
		{
		}

		#endregion

		#region Media Location

		public void InitialiseSetMediaLocationDialog() 
		{
			float[] colSizes = {1f};
            _dialogSetMediaLocation.GridInitialise(1 , 45, colSizes);

			// Show Dialog
            _dialogSetMediaLocation.DialogTitle = LT.Get("Change Location of Media Storage");
            _dialogSetMediaLocation.GridLabelText = LT.Get("Machines");
            _dialogSetMediaLocation.TextBoxTitle = LT.Get("Non-8000i Location");
		}

		public ArrayList GetMediaLocationMenuDelegates() 
		{
			ArrayList menuDelegates = new ArrayList();
			menuDelegates.Add(new MultiChangedEventHandler(DoReturnFromLibraryLocationDialog));
			menuDelegates.Add(new MultiChangedEventHandler(DoSetMediaLocation));
			return menuDelegates;
		}

		/// <summary>
		/// Event handler for the return option item.
		/// </summary>
		public void DoReturnFromLibraryLocationDialog(object sender, MultiChangedEventArgs e)
		{
			//Hide the dialog.
			GetNetworkDevices();
			this.OnShowBusyPane(new ShowBusyPaneEventArgs(null, _dialogSetMediaLocation.Key, "ReturnFromSetLocation"));
		}

		/// <summary>
		/// Event handler for the set media location menu.
		/// </summary>
		public void DoSetMediaLocation(object sender, MultiChangedEventArgs e)
		{
			// The busy pane is requested before the work starts, so it is up while the libraries
			// are rebuilt.
			this.OnShowBusyPane(new ShowBusyPaneEventArgs(_dialogBusy.Key, _dialogSetMediaLocation.Key, "SetMediaLocation"));
			//Start a thread to set media location while the busy pane is showing.
			Thread t = new Thread(new ParameterizedThreadStart(SetMediaLocationThread));
			t.Name = "SetMediaLocationThread";
			// As a background thread, it will not keep the process alive on shutdown.
			t.IsBackground = true;

			// The selection is read here on the UI thread and passed as the thread argument, so
			// the worker never touches dialog controls.
			string state;
			string[] selRows = _dialogSetMediaLocation.GridSelectedRowCodes();
			if (selRows != null && selRows.Length > 0) 
			{
				state = selRows[0];
			}
			else
			{
				state = _dialogSetMediaLocation.TextBoxContent;
			}

			t.Start(state);
			//Unselect the highlighted item.
			_dialogSetMediaLocation.GridSetRowSelected(_dialogSetMediaLocation.GridCurrentSelectedRowIndex(), false, true);
		}

		private void SetMediaLocationThread(object state)
		{
			ThreadMonitor.LogThreadID(System.Threading.Thread.CurrentThread);
			Log.WriteLine(TraceLevel.Info, "Set media location {0}", state);
			// Locking serialises concurrent location changes, so two rebuilds never replace the
			// libraries at once. The UI notification below is sent after the lock is released.
			lock (this)
			{
				// A grid selection takes priority over typed text. Either value is used as a
				// machine name in a UNC path, "\\name\Music" and "\\name\Video".
				_MediaServer = (string)state;
				//when the location is set, store it in playerInfo.
				string newLocationMusic = string.Format("\\\\{0}\\Music", _MediaServer);
				string newLocationVideo = string.Format("\\\\{0}\\Video", _MediaServer);

				DirectoryInfo dMusic = null;
				DirectoryInfo dVideo = null;

				try 
				{
					dMusic = new DirectoryInfo(newLocationMusic);
				}
				catch 
				{

				}
				try 
				{
					dVideo =  new DirectoryInfo(newLocationVideo);
				}
				catch
				{

				}

				if (dMusic != null && dMusic.Exists) 
				{
					// The old library file is removed first so that the rebuilt library file
					// replaces it. Delete failures are ignored.
					string newMusicLibraryFilePath = newLocationMusic + "\\" + "MusicLibrary.xml";
					FileInfo musicFile = new FileInfo(newMusicLibraryFilePath);
					if (musicFile.Exists) 
					{
						try 
						{
							musicFile.Delete();
						}
						catch
						{

						}
					}

					// Build the new music library.
					try 
					{
						BuildMusicLibrary(dMusic, newLocationMusic, newMusicLibraryFilePath);

						//Update playerInfo.
						Log.WriteLine(TraceLevel.Info, "publish new music location {0}", newLocationMusic);
						// The new location is published only once the build above has succeeded.
						GlobalProperties.Instance.EntertainmentMusicLibraryLocation = newLocationMusic;
						_MusicLibraryLocation = newLocationMusic;
					}
					catch (Exception ex)
					{
						// The location stays as it was, and its library is read again in place
						// of the part built.
						ExceptionManager.Publish(ex);
						musicLibrary = null;
					}
				}

				if (dVideo != null && dVideo.Exists) 
				{
					string newVideoLibraryFilePath = newLocationVideo + "\\" + "VideoLibrary.xml";
					FileInfo videoFile = new FileInfo(newVideoLibraryFilePath);
					if (videoFile.Exists) 
					{
						try 
						{
							videoFile.Delete();
						}
						catch
						{

						}
					}
					// Build the new library.
					try 
					{
						BuildVideoLibrary(dVideo, newLocationVideo, newVideoLibraryFilePath);

						//Update playerInfo.
						Log.WriteLine(TraceLevel.Info, "publish new video location {0}", newLocationVideo);
						GlobalProperties.Instance.EntertainmentVideoLibraryLocation = newLocationVideo;
						_VideoLibraryLocation = newLocationVideo;
					}
					catch (Exception ex)
					{
						ExceptionManager.Publish(ex);
						videoLibrary = null;
					}
				}
			}
			//When the new folder is actually set, display the confirmation box to inform the user.
			SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(OnShowBusyPane), true, new ShowBusyPaneEventArgs(null, _dialogBusy.Key, "MediaLocationSet"));                
		}

		/// <summary>
		/// Builds an music library from the diectory stated.
		/// </summary>
		/// <param name="location">Directory of where media files are stored.</param>
		///<param name="pathMusic">The directory absolute path.</param>
		///<param name="newLibraryFilePath">Absolute path to the library.</param>
		private void BuildMusicLibrary(DirectoryInfo location, string pathMusic, string newLibraryFilePath)
		{
			// This replaces the whole in-memory music library, including its playlists, with one
			// built only from the files found.
			musicLibrary = new MusicLibrary();

			MediaMetaReader.MetaDataReader reader = new MediaMetaReader.MetaDataReader();
			reader.ReadFromDrive(location, null);

			foreach (DataRow row in reader.dsAttributes.Tables[0].Rows)
			{
				// deal with music library
				if ((bool)row["MusicFile"])
				{
					// Get directories.
					string filepath = (row["FilePath"]).ToString();
					// Stores the path relative to the music folder by dropping the folder prefix.
					// For example, "\\srv\Music\Rock\a.mp3" with pathMusic "\\srv\Music" becomes
					// "\Rock\a.mp3". Every path the reader returns must start with pathMusic. A
					// shorter string makes Remove throw, and the caller's catch then abandons the
					// whole build.
					filepath = filepath.Remove(0,pathMusic.Length);
					string pathLarge = (row["ImageFilePathLarge"]).ToString();
					// The image paths are trimmed by the same prefix length. An empty image path
					// would therefore throw here too.
					pathLarge = pathLarge.Remove(0,pathMusic.Length);
					string pathSmall = (row["ImageFilePathSmall"]).ToString();
					pathSmall = pathSmall.Remove(0,pathMusic.Length);

					// Add track to playlist.
					AddTrackToMusicLibrary((row["Album"]).ToString(), (row["Artist"]).ToString(),
						(row["Genre"]).ToString(), (row["Publisher"]).ToString(),
						(row["Year"]).ToString(), string.Empty, (row["Album"]).ToString() + " (" + (row["Artist"]).ToString() + ")"
						, pathSmall, pathLarge, (row["Title"]).ToString(), 
						(row["Author"]).ToString(), (row["Genre"]).ToString(), 
						filepath, (row["Length"]).ToString(), string.Empty, 
						string.Empty, Convert.ToInt32(row["TrackNumber"]), Convert.ToDouble(row["Duration"]), false, false);
				}
			}

			//save media db with new media location
			WriteMusicToXML(newLibraryFilePath, true);
		}

		/// <summary>
		/// Builds a video library from the diectory stated.
		/// </summary>
		/// <param name="location">Directory of where media files are stored.</param>
		/// <param name="pathVideo">The directory absolute path.</param>
		///<param name="newLibraryFilePath">Absolute path to the library.</param>
		public void BuildVideoLibrary(DirectoryInfo location, string pathVideo, string newLibraryFilePath)
		{
			videoLibrary = new MusicLibrary();

			MediaMetaReader.MetaDataReader reader = new MediaMetaReader.MetaDataReader();
			reader.ReadFromDrive(location, null);

			foreach (DataRow row in reader.dsAttributes.Tables[0].Rows)
			{
				// deal with video files
				if (!(bool)row["MusicFile"])
				{
					// Get directories.
					string filepath = (row["FilePath"]).ToString();
					// As with music, the stored path is relative to the video folder, so the same
					// prefix rule applies.
					filepath = filepath.Remove(0,pathVideo.Length);

					AddVideoToLibrary((row["Title"]).ToString(), (row["Author"]).ToString(),
						NSDateTime.Instance.Now.ToShortDateString(), filepath, 
						(row["Bitrate"]).ToString(), false, false);
				}
			}

			//save media db with new media location
			WriteVideoToXML(newLibraryFilePath, true);
		}
		#endregion
	}
}
