/*
 * Copies selected library tracks, albums or videos to a portable drive, deletes selected or all
 * items from that drive, and fills the library tree with items not yet flagged as on the drive.
 * Public handlers and delete prompts start background threads. These threads read the tree
 * selection from _dialogCopyFromPortable, look rows up in musicLibrary or videoLibrary, and send
 * every UI change through SingletonApplicationContext.Invoke. The size-checked copy first sums
 * into _requiredSpace the bytes of files not already on the drive, and copies only when that total
 * fits the free space. _displayCopyFromPortableBy decides whether a selected key is a track, album
 * or video ID, so it must match the view the trees were built for.
 */
#region namespaces

using System;
using System.IO;
using System.Collections;
using System.Threading;
using System.Data;

using Torrimex.Toolkit.LanguageTranslation;

using Torrimex.Obdatra.Data.GlobalData;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Common.UI;



#endregion

namespace Torrimex.Obdatra.Applications.Entertainment
{
    public partial class EditLibraryController
    {
        #region public methods

        /// <summary>
        /// Copies the right-tree selection to the portable drive with no free-space check and no
        /// test for items already there, using the same per-view loops as SetAddToPortableThread.
        /// In the Album view keys are track IDs. In the Artist and Genre views they are album IDs
        /// whose tracks are all copied. In the Video view they are video IDs. It ends by refreshing
        /// the portable tree and then hiding the busy pane.
        /// </summary>
        private void SetAddToPortableInsufficientSpaceThread(Object state)
        {
            ThreadMonitor.LogThreadID(Thread.CurrentThread);
            DriveInfoSystem diskInfo = DriveInfoHelper.GetInfo(_PortableDriveMusic);
            // Leaf codes are the ID strings that PopulateLibraryTree stored as leaf keys;
            // Convert.ToInt32 throws FormatException on a code that is not numeric.
            string[] selectedArray = _dialogCopyFromPortable.TreeRightGetSelectedLeafCodes();

            switch (_displayCopyFromPortableBy)
            {
                case Displaying.Album:
                    // Display progress window
                    SingletonApplicationContext.Invoke(new OnSetDialogPercentageDelegate(OnSetDialogPercentage), true, new object[] { true, "0%" });
                    // The busy pane is shown in place of the copy dialog; the call near the end
                    // passes the same two keys in reverse order to swap them back.
                    SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(OnShowBusyPane), true, new ShowBusyPaneEventArgs(dialogBusy.Key, dialogCopyFromPortable.Key, "PortableAddToPortableStart"));

                    foreach (string trackKey in selectedArray)
                    {

                        MusicLibrary.TrackRow trackRow = musicLibrary.Track.FindByTrackID(Convert.ToInt32(trackKey));
                        FileInfo fileInfo = new FileInfo(_MusicLibraryLocation + trackRow.URL);

                        CopyFileToPortable(Convert.ToInt32(trackKey));

                    }

                    break;
                case Displaying.Artist:
                case Displaying.Genre:

                    ArrayList trackKeyList = new ArrayList();

                    // Display progress window
                    SingletonApplicationContext.Invoke(new OnSetDialogPercentageDelegate(OnSetDialogPercentage), true, new object[] { true, "0%"});
                    SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(OnShowBusyPane), true, new ShowBusyPaneEventArgs(dialogBusy.Key, dialogCopyFromPortable.Key, "PortableAddToPortableStart"));
                    
                    // Each key here is an album ID, because PopulateLibraryTree adds album IDs as
                    // leaves under artist or genre branches in these views.
                    foreach (string albumKey in selectedArray)
                    {
                        MusicLibrary.AlbumRow albumRow = musicLibrary.Album.FindByAlbumID(Convert.ToInt32(albumKey));
                        // Holds this album's tracks only, so no track is copied twice.
                        trackKeyList.Clear();
                        foreach (MusicLibrary.TrackRow trackItemRow in albumRow.GetTrackRows())
                        {
                            trackKeyList.Add(trackItemRow.TrackID);
                        }
                        foreach (int trackKey in trackKeyList)
                        {
                            MusicLibrary.TrackRow trackRow = musicLibrary.Track.FindByTrackID(trackKey);
                            FileInfo fileInfo = new FileInfo(_MusicLibraryLocation + trackRow.URL);
                            CopyFileToPortable(trackKey);
                        }
                    }

                    break;
                case Displaying.Video:

                    // Display progress window
                    SingletonApplicationContext.Invoke(new OnSetDialogPercentageDelegate(OnSetDialogPercentage), true, new object[] { true, "0%" });
                    SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(OnShowBusyPane), true, new ShowBusyPaneEventArgs(dialogBusy.Key, dialogCopyFromPortable.Key, "PortableAddToPortableStart"));

                    foreach (string videoKey in selectedArray)
                    {
                        MusicLibrary.VideoRow videoRow = videoLibrary.Video.FindByVideoID(Convert.ToInt32(videoKey));
                        FileInfo fileInfo = new FileInfo(_VideoLibraryLocation + videoRow.Path);

                        CopyVideoToPortable(Convert.ToInt32(videoKey));
                    }

                    break;
            }

            // Refresh portable tree branches
            // Hide progress window
            SingletonApplicationContext.Invoke(new OnPopulatePortableTree(PopulatePortableTree));
            // No flag guards this ending, so the refresh and the swap back from the busy pane run
            // for every view, even when nothing was selected.
            SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(OnShowBusyPane), true, new ShowBusyPaneEventArgs(dialogCopyFromPortable.Key, dialogBusy.Key, "PortableAddToPortableStart"));
            SingletonApplicationContext.Invoke(new OnSetDialogPercentageDelegate(OnSetDialogPercentage), true, new object[] { false, string.Empty });
		}

		/// <summary>
		/// Starts the size-checked copy on a new thread so this handler returns at once. Nothing
		/// starts when the copy dialog is null.
		/// </summary>
		public void DoPortableAddToPortable(object sender, MultiChangedEventArgs e)
		{
            if (_dialogCopyFromPortable == null)
            {
                return;
            }
            Thread t = new Thread(new ParameterizedThreadStart(SetAddToPortableThread));
            t.Name = "AddToPortableThread";
            // A background thread does not keep the process alive when the application exits.
            t.IsBackground = true;
            t.Start();
		}

		/// <summary>
		/// Sums the sizes of selected files not yet on the portable drive, then either shows a
		/// warning and stops, or shows the busy pane and copies every selected item.
		/// </summary>
		private void SetAddToPortableThread(Object state)
		{
            ThreadMonitor.LogThreadID(Thread.CurrentThread);
            bool continueCopy = true;
            // Both counters are fields reset at the start of each run, so they always describe the
            // latest run.
            _requiredSpace = 0;
            _copiedBytes = 0;
            // Free space is read once, before any file is sized; the same Available value is the
            // limit in the comparison and the cap when the total is too large.
            DriveInfoSystem diskInfo = DriveInfoHelper.GetInfo(_PortableDriveMusic);
			FileInfo fileInfo;
			MusicLibrary.TrackRow trackRow;
			MusicLibrary.AlbumRow albumRow;
			string[] selectedArray = _dialogCopyFromPortable.TreeRightGetSelectedLeafCodes();

			switch (_displayCopyFromPortableBy)
			{
				case Displaying.Album:
					foreach (string trackKey in selectedArray)
					{
						trackRow = musicLibrary.Track.FindByTrackID(Convert.ToInt32(trackKey));
                        albumRow = trackRow.AlbumRow;
                        // AlbumExistsOnPortable is matched by artist name and album name and
                        // returns -1 when the drive has no such album. A track counts toward the
                        // total when its album is absent or when TrackExistsOnPortable finds no
                        // track of that name.
                        int portableAlbum = AlbumExistsOnPortable(albumRow.TrackAlbumArtistRow.ArtistRow.ArtistName, albumRow.Name);
                        if (portableAlbum == -1 || TrackExistsOnPortable(portableAlbum, trackRow.Name) == -1)
                        {
                            fileInfo = new FileInfo(_MusicLibraryLocation + trackRow.URL);
							// A source file that does not exist adds 0 bytes. Example: two new
							// tracks of 4,000,000 and 6,000,000 bytes plus one track already on
							// the drive give 10,000,000.
							_requiredSpace = _requiredSpace + (fileInfo.Exists ? fileInfo.Length : 0);
						}
					}
					// Worked case: a total of 10,000,000 bytes against 8,000,000 available shows
					// both figures in the warning, sets continueCopy to false and copies nothing
					// on this thread. The Yes/No answer goes to
					// OnAddToPortableInsufficientDiskSpace. Equal values count as enough space.
					if (_requiredSpace > diskInfo.Available)
					{
                        continueCopy = false;
                        SingletonApplicationContext.Invoke(new OnShowMessageDelegate(OnShowMessage), true, new ShowMessageEventArgs(String.Format(LT.Get("_InsufficientSpaceMsg"), ShowBytes(_requiredSpace), ShowBytes(diskInfo.Available)), 
							        LT.Get("Warning"), LT.Get("Yes"), LT.Get("No"), new NavMessageResponseDelegate(OnAddToPortableInsufficientDiskSpace)));
						// The message shows the full requirement; the required space is then capped
						// at the available space for the progress shown.
						_requiredSpace = diskInfo.Available;
					}
					else
					{
                        // Display progress window
                        SingletonApplicationContext.Invoke(new OnSetDialogPercentageDelegate(OnSetDialogPercentage), true, new object[] { true, "0%" });
                        SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(OnShowBusyPane), true, new ShowBusyPaneEventArgs(dialogBusy.Key, dialogCopyFromPortable.Key, "PortableAddToPortableStart"));

						// The copy loop takes every selected key again, including tracks the
						// sizing loop skipped as already on the drive.
						foreach (string trackKey in selectedArray)
						{
							trackRow = musicLibrary.Track.FindByTrackID(Convert.ToInt32(trackKey));
							fileInfo = new FileInfo(_MusicLibraryLocation + trackRow.URL);

                            CopyFileToPortable(Convert.ToInt32(trackKey));
						}
					}
					break;
				case Displaying.Artist:
				case Displaying.Genre:
					// Each key in these views is an album ID. The list is declared here but filled
					// only in the copy branch below.
					ArrayList trackKeyList = new ArrayList();
					foreach (string albumKey in selectedArray)
					{
						albumRow = musicLibrary.Album.FindByAlbumID(Convert.ToInt32(albumKey));
                        // One portable-album lookup serves every track of this album; a result of
                        // -1 makes every track of it count.
                        int portableAlbum = AlbumExistsOnPortable(albumRow.TrackAlbumArtistRow.ArtistRow.ArtistName, albumRow.Name);
						foreach (MusicLibrary.TrackRow trackItemRow in albumRow.GetTrackRows())
						{
                            if (portableAlbum == -1 || TrackExistsOnPortable(portableAlbum, trackItemRow.Name) == -1)
                            {
                                fileInfo = new FileInfo(_MusicLibraryLocation + trackItemRow.URL);
                                _requiredSpace = _requiredSpace + (fileInfo.Exists ? fileInfo.Length : 0);
							}
						}
					}
					if (_requiredSpace > diskInfo.Available)
					{
                        continueCopy = false;
                        SingletonApplicationContext.Invoke(new OnShowMessageDelegate(OnShowMessage), true, new ShowMessageEventArgs(String.Format(LT.Get("_InsufficientSpaceMsg"), ShowBytes(_requiredSpace), ShowBytes(diskInfo.Available)),
                                    LT.Get("Warning"), LT.Get("Yes"), LT.Get("No"), new NavMessageResponseDelegate(OnAddToPortableInsufficientDiskSpace)));
						_requiredSpace =diskInfo.Available;
					}
					else
					{
                        // Display progress window
                        SingletonApplicationContext.Invoke(new OnSetDialogPercentageDelegate(OnSetDialogPercentage), true, new object[] { true, "0%" });
                        SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(OnShowBusyPane), true, new ShowBusyPaneEventArgs(dialogBusy.Key, dialogCopyFromPortable.Key, "PortableAddToPortableStart"));

						// Copy order follows the selection, then the order GetTrackRows returns
						// within each album.
						foreach (string albumKey in selectedArray)
						{
							albumRow = musicLibrary.Album.FindByAlbumID(Convert.ToInt32(albumKey));
							// Holds this album's tracks only, so no track is copied twice.
							trackKeyList.Clear();
							foreach (MusicLibrary.TrackRow trackItemRow in albumRow.GetTrackRows())
							{
								trackKeyList.Add(trackItemRow.TrackID);
							}
							
							foreach (int trackKey in trackKeyList)
							{
								trackRow = musicLibrary.Track.FindByTrackID(trackKey);
								fileInfo = new FileInfo(_MusicLibraryLocation + trackRow.URL);
                                CopyFileToPortable(trackKey);
							}
						}
					}
					break;
				case Displaying.Video:
					MusicLibrary.VideoRow videoRow;
					// Only the sizing loop runs inside the lock on videoLibrary; the copy loop
					// below looks up rows without holding it.
					lock (videoLibrary)
					{
						foreach (string videoKey in selectedArray)
						{
							videoRow = videoLibrary.Video.FindByVideoID(Convert.ToInt32(videoKey));
							// Videos are matched on the drive by title alone; -1 means no match,
							// so the file size is added.
							if (VideoExistsOnPortable(videoRow.Title) == -1)
							{
								fileInfo = new FileInfo(_VideoLibraryLocation + videoRow.Path);
								_requiredSpace = _requiredSpace + (fileInfo.Exists ? fileInfo.Length : 0);
							}
						}
					}
					if (_requiredSpace > diskInfo.Available)
					{
                        continueCopy = false;
                        SingletonApplicationContext.Invoke(new OnShowMessageDelegate(OnShowMessage), true, new ShowMessageEventArgs(String.Format(LT.Get("_InsufficientSpaceMsg"), ShowBytes(_requiredSpace), ShowBytes(diskInfo.Available)), 
                                    LT.Get("Warning"), LT.Get("Yes"), LT.Get("No"), new NavMessageResponseDelegate(OnAddToPortableInsufficientDiskSpace)));
						_requiredSpace = diskInfo.Available;
					}
					else
					{
                        // Display progress window
                        SingletonApplicationContext.Invoke(new OnSetDialogPercentageDelegate(OnSetDialogPercentage), true, new object[] { true, "0%" });
                        SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(OnShowBusyPane), true, new ShowBusyPaneEventArgs(dialogBusy.Key, dialogCopyFromPortable.Key, "PortableAddToPortableStart"));

						foreach (string videoKey in selectedArray)
						{
							videoRow = videoLibrary.Video.FindByVideoID(Convert.ToInt32(videoKey));
							fileInfo = new FileInfo(_VideoLibraryLocation + videoRow.Path);
                            CopyVideoToPortable(Convert.ToInt32(videoKey));
						}
					}
					break;
			}
            // When space ran short the busy pane was never shown, so the refresh and the swap back
            // run only after a copy.
            if (continueCopy)
            {
                // Refresh portable tree branches
                // Hide progress window
                SingletonApplicationContext.Invoke(new OnPopulatePortableTree(PopulatePortableTree));
                SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(OnShowBusyPane), true, new ShowBusyPaneEventArgs(dialogCopyFromPortable.Key, dialogBusy.Key, "PortableAddToPortableStart"));
                SingletonApplicationContext.Invoke(new OnSetDialogPercentageDelegate(OnSetDialogPercentage), true, new object[] { false, string.Empty });
            }
		}

        /// <summary>
        /// Runs SynchroniseLibraries on the calling thread, and only while the copy dialog exists.
        /// </summary>
        public void DoPortableSynchronise(object sender, MultiChangedEventArgs e)
        {
            if (_dialogCopyFromPortable == null)
            {
                return;
            }
            SynchroniseLibraries();
        }

        /// <summary>
        /// Asks for confirmation; DeleteSelectedResponse receives the answer and deletes only when
        /// it is confirmed.
        /// </summary>
        private void PromptDeleteSelected(object sender, MultiChangedEventArgs e)
		{
            _pane.ShowMessage(LT.Get("_deleteSelectedPortable"), LT.Get("Delete"), LT.Get("Ok"), LT.Get("Cancel"), new NavMessageResponseDelegate(DeleteSelectedResponse));
        }

        private void DeleteSelectedResponse(Object sender, NavMessageResponseEventArgs args)
        {
            if (args.Confirmed)
            {
                DeleteSelectedItemsFromPortableDrive();
            }
        }

        private void DeleteSelectedItemsFromPortableDrive()
        {
            // Deletion runs on a background thread only while the copy dialog exists; otherwise
            // the confirmed request does nothing.
            if (_dialogCopyFromPortable != null)
            {
                Thread t = new Thread(new ParameterizedThreadStart(SetPortableDeleteSelectedThread));
                t.Name = "PortableDeleteSelectedThread";
                t.IsBackground = true;
                t.Start();
            }
        }

        /// <summary>
        /// Deletes the items selected in the left tree, whereas the copy paths read the right tree.
        /// Keys are track IDs in the Album view, album IDs in the Artist and Genre views, and video
        /// IDs in the Video view, and each goes to the matching delete helper.
        /// </summary>
        private void SetPortableDeleteSelectedThread(Object state)
        {
            ThreadMonitor.LogThreadID(Thread.CurrentThread);
            string[] selectedArray;

            // The busy pane appears before the selection is read and stays up until the final
            // swap, which comes after the tree refresh.
            SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(OnShowBusyPane), true, new ShowBusyPaneEventArgs(dialogBusy.Key, dialogCopyFromPortable.Key, "DeleteSelectedStart"));

            selectedArray = _dialogCopyFromPortable.TreeLeftGetSelectedLeafCodes();

            switch (_displayCopyFromPortableBy)
            {
                case Displaying.Album:
                    foreach (string trackKey in selectedArray)
                    {
                        DeleteTrackFromPortable(Convert.ToInt32(trackKey));
                    }
                    break;
                case Displaying.Artist:
                case Displaying.Genre:
                    foreach (string albumKey in selectedArray)
                    {
                        DeleteAlbumFromPortable(Convert.ToInt32(albumKey));
                    }
                    break;
                case Displaying.Video:
                    foreach (string videoKey in selectedArray)
                    {
                        DeleteVideoFromPortable(Convert.ToInt32(videoKey));
                    }
                    break;
            }

            // The portable tree is rebuilt after all deletions so it reflects the drive's new
            // contents before the dialog returns.
            SingletonApplicationContext.Invoke(new OnPopulatePortableTree(PopulatePortableTree));
            SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(OnShowBusyPane), true, new ShowBusyPaneEventArgs(dialogCopyFromPortable.Key, dialogBusy.Key, "DeleteSelectedEnd"));
        }

        /// <summary>
        /// Follows the same confirmation pattern as PromptDeleteSelected and leads to
        /// DeleteAllFromPortableDrive when confirmed.
        /// </summary>
        private void PromptDeleteAll(object sender, MultiChangedEventArgs e)
        {
            _pane.ShowMessage(LT.Get("_deleteAllPortable"), LT.Get("Delete"), LT.Get("Ok"), LT.Get("Cancel"), new NavMessageResponseDelegate(DeleteAllResponse));
        }

        private void DeleteAllResponse(Object sender, NavMessageResponseEventArgs args)
        {
            if (args.Confirmed)
            {
                DeleteAllFromPortableDrive();
            }
        }

        /// <summary>
        /// Unlike the selected-item delete, this calls DeleteAllFromPortable directly without
        /// starting a thread, and only while the copy dialog exists.
        /// </summary>
        private void DeleteAllFromPortableDrive()
        {
            if (_dialogCopyFromPortable == null)
            {
                return;
            }
            DeleteAllFromPortable();
        }
        /// <summary>
		/// Sum file sizes in a directory including all sub directories.
		/// </summary>
		/// <returns>return a long. More than an int's capacity of 2 147 483 647 bytes</returns>
		private long DiskSize(DirectoryInfo dirInfo)
		{
			long byteSize = 0;

			foreach (FileInfo fileInfo in dirInfo.GetFiles())
			{
				byteSize += fileInfo.Length;
			}

			// Recursion adds each subfolder's total. Example: files of 100 and 200 bytes plus a
			// subfolder holding 50 bytes give 350. GetFiles and GetDirectories throw when the
			// directory is missing or cannot be read.
			foreach (DirectoryInfo subDirectory in dirInfo.GetDirectories())
			{
				byteSize += DiskSize(subDirectory);
			}

			return byteSize;
		}

		/// <summary>
		/// Fills the right tree with library items offered for copying, grouped by the current
		/// view. It then builds the tree and sets the add button's state. Nothing happens when the
		/// copy dialog is null.
		/// </summary>
		public void PopulateLibraryTree()
		{
            if (_dialogCopyFromPortable == null)
            {
                return;
            }
            // Clearing first makes branch positions start at 0 again, which the counter below
            // depends on.
            _dialogCopyFromPortable.TreeRightClearAll();
			// Leaves attach by branch position, so this counter must equal the index of the latest
			// TreeRightAddBranch call. It is raised only after a branch has been added.
			int branch = 0;
			switch (_displayCopyFromPortableBy)
			{
				case Displaying.Album:
					// Albums flagged PortableDrive are left out and the rest are sorted by Name.
					// Each album becomes a branch whose leaves are track IDs ordered by track
					// Number.
					foreach (DataRow rowAlbum in musicLibrary.Album.Select("PortableDrive=false", "Name"))
					{
						MusicLibrary.AlbumRow albumRow = (MusicLibrary.AlbumRow)rowAlbum;
						_dialogCopyFromPortable.TreeRightAddBranch(albumRow.Name);
						foreach (DataRow rowTrack in musicLibrary.Track.Select("AlbumID=" + albumRow.AlbumID, "Number"))
						{
							MusicLibrary.TrackRow trackRow = (MusicLibrary.TrackRow)rowTrack;
							_dialogCopyFromPortable.TreeRightAddLeafToBranch(branch, trackRow.TrackID.ToString(), trackRow.Name);
						}
						branch++;
					}
					break;
				case Displaying.Artist:
					// Artists are sorted by name. An artist gets a branch only if it has at least
					// one album not flagged PortableDrive. Example: if artist A has only portable
					// albums it is skipped, so artist B becomes branch 0.
					foreach (DataRow rowArtist in musicLibrary.Artist.Select(String.Empty, "ArtistName"))
					{
						MusicLibrary.ArtistRow artistRow = (MusicLibrary.ArtistRow)rowArtist;
						foreach (MusicLibrary.TrackAlbumArtistRow trackAlbumArtistRow in artistRow.GetTrackAlbumArtistRows())
						{
							// Only a link row with AlbumArtist equal to 1 supplies albums for this
							// artist.
							if (trackAlbumArtistRow.AlbumArtist == 1)
							{
                                System.Collections.ArrayList albumRows = new System.Collections.ArrayList();
                                foreach (MusicLibrary.AlbumRow albumRow in trackAlbumArtistRow.GetAlbumRows())
                                {
                                        // added check if the album has any songs on the portable drive, 
                                        // if so then we are displaying all songs on the pdd.. don't show it in this tree
                                        if (!albumRow.PortableDrive)
                                        {
                                            // this album is not on the portable drive.
                                            albumRows.Add(albumRow);
                                        }
                                }
                                if (albumRows.Count > 0)
                                {
                                    _dialogCopyFromPortable.TreeRightAddBranch(artistRow.ArtistName);
                                    foreach (MusicLibrary.AlbumRow albumRow in albumRows)
                                    {
                                         _dialogCopyFromPortable.TreeRightAddLeafToBranch(branch, albumRow.AlbumID.ToString(), albumRow.Name);
                                    }
                                    branch++;
                                }
                                // This break ends the scan of this artist's link rows at the first
                                // one with AlbumArtist equal to 1, so later rows for the same
                                // artist are not read.
                                break;
                            }
						}
					}
					break;
				case Displaying.Genre:
					// The Genre view mirrors the Artist view, using AlbumGenre equal to 1 and the
					// same break after the first match.
					foreach (DataRow rowGenre in musicLibrary.Genre.Select(String.Empty, "Genre"))
					{
						MusicLibrary.GenreRow genreRow = (MusicLibrary.GenreRow)rowGenre;
						foreach (MusicLibrary.TrackAlbumGenreRow trackAlbumGenreRow in genreRow.GetTrackAlbumGenreRows())
						{
							if (trackAlbumGenreRow.AlbumGenre == 1)
							{
                                System.Collections.ArrayList albumRows = new System.Collections.ArrayList();
                                foreach (MusicLibrary.AlbumRow albumRow in trackAlbumGenreRow.GetAlbumRows())
                                {
                                    // added check if the album has any songs on the portable drive, 
                                    // if so then we are displaying all songs on the pdd.. don't show it in this tree
                                    if (!albumRow.PortableDrive)
                                    {
                                        // this album is not on the portable drive.
                                        albumRows.Add(albumRow);
                                    }
                                }
                                if (albumRows.Count > 0)
                                {
                                    _dialogCopyFromPortable.TreeRightAddBranch(genreRow.Genre);
                                    foreach (MusicLibrary.AlbumRow albumRow in albumRows)
                                    {
                                        // Genre leaves show PlaylistDisplayByAlbum as their text,
                                        // where the Artist view shows the album name; the key is
                                        // the album ID in both.
                                        _dialogCopyFromPortable.TreeRightAddLeafToBranch(branch, albumRow.AlbumID.ToString(), albumRow.PlaylistDisplayByAlbum);
                                    }
                                    branch++;
                                }
                                break;
							}
						}
					}
					break;
				case Displaying.Video:
					// All videos go under one branch at index 0, sorted by Title, excluding videos
					// flagged PortableDrive. Its label is a literal string that does not go
					// through LT.Get.
					_dialogCopyFromPortable.TreeRightAddBranch("Video Files");
					foreach (DataRow rowVideo in videoLibrary.Video.Select("PortableDrive=false", "Title"))
					{
						MusicLibrary.VideoRow videoRow = (MusicLibrary.VideoRow)rowVideo;
						_dialogCopyFromPortable.TreeRightAddLeafToBranch(0, videoRow.VideoID.ToString(), videoRow.Title);
					}
					break;
			}
			// Called once, after every branch and leaf has been added.
			_dialogCopyFromPortable.TreeRightGenerateStructure();
			_dialogCopyFromPortable.DialogMenu.GetButton("MainPanel", "btnAddToPortable").State = ButtonState.Selected; // Grey out AddToPortable Button

		}
        #endregion
	}

}
