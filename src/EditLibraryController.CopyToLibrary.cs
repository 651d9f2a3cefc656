/*
 * Copies music tracks and videos chosen in the copy-from-portable dialog into the local library
 * folders and records them in the library data. A dialog action starts a background thread. That
 * thread totals the bytes of the selected items that are not already in the library and compares
 * the total with free space. If space is short it shows a Yes/No prompt; a Yes starts a second
 * thread that copies anyway, checking each file against the space left. Each track copy builds an
 * artist\album folder, copies the file with a progress callback, copies the album art and then
 * adds a library row. Worker threads reach the UI only through SingletonApplicationContext.Invoke.
 * The same controller also republishes drive folders as network shares and switches how the
 * portable tree is grouped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using System.IO;

using Torrimex.Obdatra.Data.GlobalData;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Common.DateTimeProvider;
using Torrimex.Obdatra.DataCaching;
using Torrimex.Toolkit.NetworkTools;
using Torrimex.Toolkit.LanguageTranslation;

namespace Torrimex.Obdatra.Applications.Entertainment
{
    public partial class EditLibraryController
    {
        /// <summary>
        /// Makes sure the drive has Music and Video folders and publishes them as the shares
        /// "portableMusic" and "portableVideo". Any share already using either name is deleted
        /// first, so the name ends up pointing at this drive. The drive letter is joined to the
        /// folder name with no separator added, so it must already end in one: "E:\" gives
        /// "E:\Music".
        /// </summary>
        private void CreatePortableShare(string driveLetter)
        {
            // The share list is read once, before any deletes, and both Contains checks below use
            // this snapshot.
            ArrayList shares = NetworkShare.GetShares(Environment.MachineName);

            if (!Directory.Exists(driveLetter + "Music"))
            {
                Directory.CreateDirectory(driveLetter + "Music");
            }
            if (shares.Contains("portableMusic"))
            {
                NetworkShare.NetShareDel(Environment.MachineName, "portableMusic", 0);
            }
            NetworkShare.CreateShare(Environment.MachineName, driveLetter + "Music", "portableMusic", "", false);

            if (!Directory.Exists(driveLetter + "Video"))
            {
                Directory.CreateDirectory(driveLetter + "Video");
            }
            if (shares.Contains("portableVideo"))
            {
                NetworkShare.NetShareDel(Environment.MachineName, "portableVideo", 0);
            }
            NetworkShare.CreateShare(Environment.MachineName, driveLetter + "Video", "portableVideo", "", false);

            // Recorded only after both shares are created, then passed to DataCache under the
            // "SharedDrive" key.
            _currentSharedDrive = driveLetter;

            // Notify DataCache of change
            DataCache.Instance.AccessDataCache(new UpdateState("SharedDrive", driveLetter));
        }

        /// <summary>
        /// Sets how the portable dialog groups its items and redraws both trees. It does nothing
        /// when the dialog is not open.
        /// </summary>
        public void DoPortableViewBy(object sender, MultiChangedEventArgs e)
        {
            if (_dialogCopyFromPortable == null)
            {
                return;
            }

            // The event's text picks the mode, so "Genre" gives Displaying.Genre. Any unknown text
            // falls back to Album.
            switch (e.EventTemplate.DomainData)
            {
                case ("Album"):
                    _displayCopyFromPortableBy = Displaying.Album;
                    break;
                case ("Artist"):
                    _displayCopyFromPortableBy = Displaying.Artist;
                    break;
                case ("Genre"):
                    _displayCopyFromPortableBy = Displaying.Genre;
                    break;
                case ("Video"):
                    _displayCopyFromPortableBy = Displaying.Video;
                    break;
                default:
                    _displayCopyFromPortableBy = Displaying.Album;
                    break;
            }

            // The button shows the raw event text even when the default case chose Album.
            _dialogCopyFromPortable.DialogMenu.GetButton("btnViewBy").AdditionalButtonText = e.EventTemplate.DomainData;
            // Both trees are rebuilt so the library and portable sides use the new grouping
            // together.
            PopulateLibraryTree();
            PopulatePortableTree();
        }

        /// <summary>
        /// Handles the answer to the insufficient-space prompt raised by SetAddToLibraryThread. A
        /// No answer copies nothing and only clears the message flag.
        /// </summary>
        private void OnPortableAddToLibraryNoDiskSpace(object sender, NavMessageResponseEventArgs e)
        {
            _ShowingMessage = false;

            // if user chose YES to copy as much as possible before media full
            if (e.Confirmed)
            {
                Thread th = new Thread(SetAddToLibraryInsufficientSpaceThread);
                th.Name = "AddToLibraryInsufficientSpaceThread";
                // As a background thread it does not keep the process alive on exit.
                th.IsBackground = true;
                th.Start();
            }
        }

        /// <summary>
        /// Copies the selected items after the user accepts the space warning, with no up-front
        /// total. CopyFileToLibrary and CopyVideoToLibrary each compare a file's size with the free
        /// space at that moment. Copying therefore goes on while files fit and quietly skips those
        /// that do not. The closing refresh, XML write and pane switch always run here, because
        /// SetAddToLibraryThread skipped them when it raised the prompt.
        /// </summary>
        private void SetAddToLibraryInsufficientSpaceThread(object state)
        {
            // Log the id of the thread created
            ThreadMonitor.LogThreadID(Thread.CurrentThread);

            DriveInfoSystem diskInfo = DriveInfoHelper.GetInfo(_MusicLibraryLocation);
            // The meaning of the codes depends on the view mode: track ids in Album view, album
            // ids in Artist and Genre views, and video ids in Video view.
            string[] keys = _dialogCopyFromPortable.TreeLeftGetSelectedLeafCodes();
            MusicLibrary.TrackRow track;
            MusicLibrary.AlbumRow album;
            switch (_displayCopyFromPortableBy)
            {
                case (Displaying.Album):
                    // The percentage display is reset to "0%" before the busy pane replaces the
                    // dialog.
                    SingletonApplicationContext.Invoke(new OnSetDialogPercentageDelegate(OnSetDialogPercentage), true, new object[] { true, "0%" }); 
                    // The same two keys are passed in the opposite order in the closing call at
                    // the end, which switches back to the dialog.
                    SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(OnShowBusyPane), true, new object[] { new ShowBusyPaneEventArgs(dialogBusy.Key, dialogCopyFromPortable.Key, "PortableAddToPortableStart") });
                    // track portion of dialog was selected, iterate through keys, which contains track ids, then move them all
                    foreach (string trackid in keys)
                    {
                        // A failure on one track, such as a bad id or a missing row, is ignored
                        // and the loop moves on to the next key.
                        try
                        {
                            track = _dsPortable.Track.FindByTrackID(Convert.ToInt32(trackid));
                            FileInfo fileURL = new FileInfo(track.URL);
                            this.CopyFileToLibrary(Convert.ToInt32(trackid));
                        }
                        catch
                        {
                        }
                    }
                    break;

                // album and artist just use a different key, all info is stored in the album table
                case (Displaying.Artist):
                case (Displaying.Genre):
                    SingletonApplicationContext.Invoke(new OnSetDialogPercentageDelegate(OnSetDialogPercentage), true, new object[] { true, "0%" }); 
                    SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(OnShowBusyPane), true, new object[] { new ShowBusyPaneEventArgs(dialogBusy.Key, dialogCopyFromPortable.Key, "PortableAddToPortableStart") });
                    // Every track row of each selected album is passed on. CopyFileToLibrary
                    // itself skips tracks whose destination file already exists.
                    foreach (string albumid in keys)
                    {
                        album = _dsPortable.Album.FindByAlbumID(Convert.ToInt32(albumid));
                        foreach (MusicLibrary.TrackRow albumTrack in album.GetTrackRows())
                        {
                            FileInfo fileURL = new FileInfo(albumTrack.URL);
                            this.CopyFileToLibrary(albumTrack.TrackID);
                        }
                    }
                    break;

                case (Displaying.Video):
                    MusicLibrary.VideoRow video;
                    SingletonApplicationContext.Invoke(new OnSetDialogPercentageDelegate(OnSetDialogPercentage), true, new object[] { true, "0%" }); 
                    SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(OnShowBusyPane), true, new object[] { new ShowBusyPaneEventArgs(dialogBusy.Key, dialogCopyFromPortable.Key, "PortableAddToPortableStart") });
                    foreach (string videoid in keys)
                    {
                        video = _dsPortable.Video.FindByVideoID(Convert.ToInt32(videoid));
                        FileInfo fileURL = new FileInfo(video.Path);
                        // CopyVideoToLibrary skips any video whose title is already in the
                        // library.
                        this.CopyVideoToLibrary(Convert.ToInt32(videoid));
                    }
                    break;

            }

            // The library tree is refreshed so the newly added tracks appear, and the library data
            // is then written out.
            SingletonApplicationContext.Invoke(new OnPopulatePortableTree(this.PopulateLibraryTree));
            SingletonApplicationContext.Invoke(new OnWriteToXMLForEvents(this.WriteXML));

            SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(OnShowBusyPane), true, new object[] { new ShowBusyPaneEventArgs(dialogCopyFromPortable.Key, dialogBusy.Key, "PortableAddToPortableStart") });
            SingletonApplicationContext.Invoke(new OnSetDialogPercentageDelegate(OnSetDialogPercentage), true, new object[] { false, string.Empty }); 
        }

        /// <summary>
        /// Entry point for the dialog's add-to-library action. The copy runs on a background thread
        /// so the UI thread is not held up during large copies.
        /// </summary>
        public void DoPortableAddToLibrary(object sender, MultiChangedEventArgs e)
        {
            if (_dialogCopyFromPortable == null)
            {
                return;
            }

            Thread th = new Thread(SetAddToLibraryThread);
            th.Name = "AddToLibraryThread";
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Works in two passes for the current view mode. First it sums the sizes of selected items
        /// not yet in the library; then it either copies them or shows the space prompt. For
        /// example, three 4 MB tracks, one of them already in the library, need 8 MB. With 5 MB
        /// free the prompt appears and nothing is copied here.
        /// </summary>
        private void SetAddToLibraryThread(object state)
        {
            // Log the id of the thread created
            ThreadMonitor.LogThreadID(Thread.CurrentThread);

            DriveInfoSystem diskInfo = DriveInfoHelper.GetInfo(_MusicLibraryLocation);
            // These class fields are reset so totals from an earlier run do not carry over into
            // this one.
            _requiredSpace = 0;
            _copiedBytes = 0;

            string[] keys = _dialogCopyFromPortable.TreeLeftGetSelectedLeafCodes();
            MusicLibrary.TrackRow track;
            MusicLibrary.AlbumRow album;
            MusicLibrary.VideoRow video;
            FileInfo fileURL;
            bool continueCopy = true;

            switch (_displayCopyFromPortableBy)
            {
                // NAV-1889 [UK - Actions] Space Required decreases when a track in the selected album already exists on the library
                // Added check to see if the file already exists so that we don't calculate it's size in the required space
                case (Displaying.Album):
                    foreach (string trackid in keys)
                    {
                        track = _dsPortable.Track.FindByTrackID(Convert.ToInt32(trackid));
                        album = track.AlbumRow;
                        // The code treats -1 as "not found". A track counts toward the needed
                        // space when its album is missing from the library, or when the album
                        // exists but has no track of that name.
                        int albumId = AlbumExistsOnLibrary(album.TrackAlbumArtistRow.ArtistRow.ArtistName, album.Name);
                        if (albumId == -1 || TrackExistsOnLibrary(albumId, track.Name) == -1)
                        {
                            fileURL = new FileInfo(track.URL);
                            _requiredSpace += fileURL.Length;
                        }
                    }
                    // see if there is enough space available on target drive
                    if (diskInfo.Available < _requiredSpace)
                    {
                        // Clearing this flag skips the closing steps at the end of the method. The
                        // insufficient-space thread runs them instead if the user answers Yes.
                        continueCopy = false;
                        // The prompt shows the needed and available sizes through ShowBytes. Its
                        // answer goes to OnPortableAddToLibraryNoDiskSpace.
                        SingletonApplicationContext.Invoke(new OnShowMessageDelegate(OnShowMessage), true, new object[] { 
                            new ShowMessageEventArgs(
                                String.Format(LT.Get(@"_InsufficientSpaceMsg"), ShowBytes(_requiredSpace), ShowBytes(diskInfo.Available)), 
                                LT.Get(@"Warning"), LT.Get(@"Yes"), 
                                LT.Get(@"No"), 
                                new NavMessageResponseDelegate(this.OnPortableAddToLibraryNoDiskSpace)) 
                            });
                        // copy whole albums tracks until filled space, so then set required space to available space so dialog reports 100%
                        _requiredSpace = diskInfo.Available;
                    }
                    else
                    {
                        SingletonApplicationContext.Invoke(new OnSetDialogPercentageDelegate(OnSetDialogPercentage), true, new object[] { true, "0%" }); 
                        SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(OnShowBusyPane), true, new object[] { new ShowBusyPaneEventArgs(dialogBusy.Key, dialogCopyFromPortable.Key, "PortableAddToPortableStart") });

                        // track portion of dialog was selected, iterate through keys, which contains track ids, then move them all
                        foreach (string trackid in keys)
                        {
                            try
                            {
                                track = _dsPortable.Track.FindByTrackID(Convert.ToInt32(trackid));
                                fileURL = new FileInfo(track.URL);
                                this.CopyFileToLibrary(Convert.ToInt32(trackid));
                            }
                            catch
                            {
                            }
                        }
                    }
                    break;

                // album and artist just use a different key, all info is stored in the album table
                case (Displaying.Artist):
                case (Displaying.Genre):
                    foreach (string albumid in keys)
                    {
                        album = _dsPortable.Album.FindByAlbumID(Convert.ToInt32(albumid));
                        // Library presence is looked up once per album, by artist and album name.
                        // Each of its tracks is then checked by name.
                        int albumId = AlbumExistsOnLibrary(album.TrackAlbumArtistRow.ArtistRow.ArtistName, album.Name);
                        foreach (MusicLibrary.TrackRow albumTrack in album.GetTrackRows())
                        {
                            if (albumId == -1 || TrackExistsOnLibrary(albumId, albumTrack.Name) == -1)
                            {
                                fileURL = new FileInfo(albumTrack.URL);
                                _requiredSpace += fileURL.Length;
                            }
                        }
                    }
                    // see if there is enough space available on target drive
                    if (diskInfo.Available < _requiredSpace)
                    {
                        continueCopy = false;

                        SingletonApplicationContext.Invoke(new OnShowMessageDelegate(OnShowMessage), true, new object[] { 
                            new ShowMessageEventArgs(
                                String.Format(LT.Get(@"_InsufficientSpaceMsg"), ShowBytes(_requiredSpace), ShowBytes(diskInfo.Available)), 
                                LT.Get(@"Warning"), LT.Get(@"Yes"), 
                                LT.Get(@"No"), 
                                new NavMessageResponseDelegate(this.OnPortableAddToLibraryNoDiskSpace)) 
                            });
                        // copy whole albums tracks until filled space, so then set required space to available space so dialog reports 100%
                        _requiredSpace = diskInfo.Available;
                    }
                    else
                    {
                        SingletonApplicationContext.Invoke(new OnSetDialogPercentageDelegate(OnSetDialogPercentage), true, new object[] { true, "0%" }); 
                        SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(OnShowBusyPane), true, new object[] { new ShowBusyPaneEventArgs(dialogBusy.Key, dialogCopyFromPortable.Key, "PortableAddToPortableStart") });

                        foreach (string albumid in keys)
                        {
                            album = _dsPortable.Album.FindByAlbumID(Convert.ToInt32(albumid));
                            foreach (MusicLibrary.TrackRow albumTrack in album.GetTrackRows())
                            {
                                fileURL = new FileInfo(albumTrack.URL);
                                this.CopyFileToLibrary(albumTrack.TrackID);
                            }
                        }
                    }
                    break;

                case (Displaying.Video):
                    foreach (string videoid in keys)
                    {
                        video = _dsPortable.Video.FindByVideoID(Convert.ToInt32(videoid));
                        // Videos are matched against the library by title only.
                        if (VideoExistsOnLibrary(video.Title) == -1)
                        {
                            fileURL = new FileInfo(video.Path);
                            _requiredSpace += fileURL.Length;
                        }
                    }
                    // see if there is enough space available on target drive
                    if (diskInfo.Available < _requiredSpace)
                    {
                        continueCopy = false;

                        SingletonApplicationContext.Invoke(new OnShowMessageDelegate(OnShowMessage), true, new object[] { 
                            new ShowMessageEventArgs(
                                String.Format(LT.Get(@"_InsufficientSpaceMsg"), ShowBytes(_requiredSpace), ShowBytes(diskInfo.Available)), 
                                LT.Get(@"Warning"), LT.Get(@"Yes"), 
                                LT.Get(@"No"), 
                                new NavMessageResponseDelegate(this.OnPortableAddToLibraryNoDiskSpace)) 
                            });
                        // copy whole albums tracks until filled space, so then set required space to available space so dialog reports 100%
                        _requiredSpace = diskInfo.Available;
                    }
                    else
                    {
                        SingletonApplicationContext.Invoke(new OnSetDialogPercentageDelegate(OnSetDialogPercentage), true, new object[] { true, "0%" }); 
                        SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(OnShowBusyPane), true, new object[] { new ShowBusyPaneEventArgs(dialogBusy.Key, dialogCopyFromPortable.Key, "PortableAddToPortableStart") });

                        foreach (string videoid in keys)
                        {
                            video = _dsPortable.Video.FindByVideoID(Convert.ToInt32(videoid));
                            fileURL = new FileInfo(video.Path);

                            this.CopyVideoToLibrary(Convert.ToInt32(videoid));
                        }
                    }
                    break;

            }

            // Only reached with the flag still true when the copy ran in this thread, so the XML
            // write, tree refresh and pane switch are not repeated.
            if (continueCopy)
            {
                SingletonApplicationContext.Invoke(new OnWriteToXMLForEvents(this.WriteXML));
                SingletonApplicationContext.Invoke(new OnPopulatePortableTree(this.PopulateLibraryTree));

                SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(OnShowBusyPane), true, new object[] { new ShowBusyPaneEventArgs(dialogCopyFromPortable.Key, dialogBusy.Key, "PortableAddToPortableStart") });
                SingletonApplicationContext.Invoke(new OnSetDialogPercentageDelegate(OnSetDialogPercentage), true, new object[] { false, string.Empty }); 
            }
        }

        /// <summary>
        /// Closes the portable dialog: it clears the current-dialog field and hides the dialog's
        /// pane. The null first key means no other pane is shown in its place.
        /// </summary>
        public void DoReturnFromPortableDialog(object sender, MultiChangedEventArgs e)
        {
            if (_dialogCopyFromPortable == null)
            {
                return;
            }
            _CurrentDialog = null;
            OnShowBusyPane(new ShowBusyPaneEventArgs(null, _dialogCopyFromPortable.Key, "ReturnFromPortable"));
        }

        /// <summary>
        /// Copies one portable track into the music library and adds its library row. It returns
        /// true only when the audio file was copied and the row was added. An unknown id, an
        /// existing destination file or too little space all give false. Album art is still copied
        /// whenever the track row exists, even if the track itself was not copied.
        /// </summary>
        private bool CopyFileToLibrary(int trackID)
        {
            bool fileCopied = false;
            bool returnCopied = false;
            MusicLibrary.TrackRow track = _dsPortable.Track.FindByTrackID(trackID);
            if (track != null)
            {
                MusicLibrary.AlbumRow album = track.AlbumRow;
                // Genre and artist come from the album's rows for the folders and album fields.
                // The track's own genre and artist rows are read separately for the track fields.
                MusicLibrary.GenreRow genre = album.TrackAlbumGenreRow.GenreRow;
                MusicLibrary.ArtistRow artist = album.TrackAlbumArtistRow.ArtistRow;
                MusicLibrary.GenreRow trackGenre = track.TrackAlbumGenreRow.GenreRow;
                MusicLibrary.ArtistRow trackArtist = track.TrackAlbumArtistRow.ArtistRow;

                // Everything after the last dot is kept: "song.mp3" gives "mp3".
                string fileExtension = track.URL.Substring(track.URL.LastIndexOf(".")+1);
                // FormatFileName strips reserved characters, so an artist "AC/DC" gets the folder
                // "ACDC".
                string artistFolder = this.FormatFileName(artist.ArtistName);
                string albumFolder = this.FormatFileName(album.Name);
                // These paths start with a backslash and are relative to the music library
                // location. The art paths include the artist and album folders, while the track
                // path holds only the file name.
                string albumArtLargeURL = @"\" + artistFolder + @"\" + albumFolder + @"\AlbumArtLarge.jpg";
                string albumArtSmallURL = @"\" + artistFolder + @"\" + albumFolder + @"\AlbumArtSmall.jpg";
                // A track named "Intro?" with URL "song.mp3" gives "\Intro.mp3". A URL with no dot
                // makes the whole URL the extension, because LastIndexOf returns -1 and the
                // substring starts at 0.
                string trackFileURL = @"\" + this.FormatFileName(track.Name) + "." + fileExtension;

                DirectoryInfo dir = null;
                string trackCopyLocation = String.Empty;
                // The library, artist and album folders are each created if missing. Any exception
                // is swallowed. dir stays null only when the failure happens before the album
                // folder's DirectoryInfo is built.
                try
                {
                    DirectoryInfo musicFolder = new DirectoryInfo(_MusicLibraryLocation);
                    if (!musicFolder.Exists)
                    {
                        musicFolder.Create();
                    }
                    DirectoryInfo artistFolderInfo = new DirectoryInfo(musicFolder.FullName + @"\" + artistFolder);
                    if (!artistFolderInfo.Exists)
                    {
                        artistFolderInfo.Create();
                    }
                    dir = new DirectoryInfo(artistFolderInfo.FullName + @"\" + albumFolder);
                    if (!dir.Exists)
                    {
                        dir.Create();
                    }
                }
                catch {}
                // if could not create folder destination, will not be copied
                if (dir != null)
                {
                    trackCopyLocation = dir.FullName + trackFileURL;
                }
                FileInfo dest = dir != null ? new FileInfo(trackCopyLocation) : null;
                // An existing destination file is never overwritten. fileCopied stays false in
                // that case, so no library row is added.
                if (dest != null && !dest.Exists)
                {
                    try
                    {
                        FileInfo fi = new FileInfo(track.URL);
                        if (fi.Exists)
                        {
                            DriveInfoSystem diskInfo = DriveInfoHelper.GetInfo(_MusicLibraryLocation);
                            // The check uses the free space at this moment. A file that does not
                            // fit is skipped without any message.
                            if (fi.Length < diskInfo.Available)
                            {
                                // Progress for this copy is reported through UpdateProgessInfo.
                                FileRoutines.CopyFile(fi, new FileInfo(trackCopyLocation), CopyFileOptions.All, new CopyFileCallback(UpdateProgessInfo));
                                fileCopied = true;
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                // copy album thumb
                dest = new FileInfo(_MusicLibraryLocation + albumArtSmallURL);
                // Album art is copied only when the library has no file at the art path yet. Every
                // track of an album after the first therefore finds the art already in place.
                if (!dest.Exists)
                {
                    try
                    {
                        FileInfo fi = new FileInfo(album.ImageURLSmall);
                        if (fi.Exists)
                        {
                            DriveInfoSystem diskInfo = DriveInfoHelper.GetInfo(_MusicLibraryLocation);
                            if (fi.Length < diskInfo.Available)
                            {
                                fi.CopyTo(_MusicLibraryLocation + albumArtSmallURL, true);
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                // copy album large cover
                dest = new FileInfo(_MusicLibraryLocation + albumArtLargeURL);
                if (!dest.Exists)
                {
                    try
                    {
                        FileInfo fi = new FileInfo(album.ImageURLLarge);
                        if (fi.Exists)
                        {
                            DriveInfoSystem diskInfo = DriveInfoHelper.GetInfo(_MusicLibraryLocation);
                            if (fi.Length < diskInfo.Available)
                            {
                                fi.CopyTo(_MusicLibraryLocation + albumArtLargeURL, true);
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                // The library row is added only after a successful copy. Its paths are relative to
                // albumFileLocation, for example "\ACDC\Back In Black\Hells Bells.mp3".
                if (fileCopied)
                {
                    string albumName = album.Name;
                    string artistName = artist.ArtistName;
                    string genreName = genre.Genre;
                    string label = album.Label;
                    string releaseDate = album.ReleaseDate;
                    string albumFileLocation = _MusicLibraryLocation;
                    string displayByAlbum = album.PlaylistDisplayByAlbum;
                    string imageURLSmall = albumArtSmallURL;
                    string imageURLLarge = albumArtLargeURL;
                    string trackName = track.Name;
                    string trackArtistName = trackArtist.ArtistName;
                    string trackGenreName = trackGenre.Genre;
                    string trackURL = @"\" + artistFolder + @"\" + albumFolder + trackFileURL;
                    string trackLength = track.Length;
                    string trackDomainData = string.Empty;
                    string trackRatings = string.Empty;
                    int trackNumber = track.Number;
                    double trackDuration = track.Duration;
                    // False marks the row as a library entry rather than a portable-drive one. The
                    // domain data and ratings start empty.
                    bool portableDrive = false;

                    AddTrackToMusicLibrary(albumName, artistName, genreName, label, releaseDate, albumFileLocation,
                     displayByAlbum, imageURLSmall, imageURLLarge, trackName, trackArtistName, trackGenreName, trackURL,
                     trackLength, trackDomainData, trackRatings, trackNumber, trackDuration, portableDrive, true);

                    returnCopied = true;
                }
            }
            return returnCopied;
        }

        /// <summary>
        /// Copies one portable video into the video library and records it, unless a video with the
        /// same title is already listed. It returns true only after both the copy and the record
        /// succeed. Failures inside the try, and files that do not fit in the free space, give
        /// false.
        /// </summary>
        private bool CopyVideoToLibrary(int videoID)
        {
            MusicLibrary.VideoRow video = _dsPortable.Video.FindByVideoID(videoID);
            if (video != null)
            {
                if (VideoExistsOnLibrary(video.Title) == -1)
                {
                    // Keeps the last backslash and the file name, so "D:\Video\clip.wmv" gives
                    // "\clip.wmv". The path must contain a backslash: otherwise LastIndexOf
                    // returns -1 and Substring throws before the try below.
                    string videoPath = video.Path.Substring(video.Path.LastIndexOf(@"\"));
                    try
                    {
                        FileInfo fi = new FileInfo(video.Path);
                        if (fi.Exists)
                        {
                            DriveInfoSystem diskInfo = DriveInfoHelper.GetInfo(_VideoLibraryLocation);
                            if (fi.Length < diskInfo.Available)
                            {
                                FileRoutines.CopyFile(fi, new FileInfo(_VideoLibraryLocation + videoPath), CopyFileOptions.All, new CopyFileCallback(UpdateProgessInfo));

                                // The stored path is the relative "\clip.wmv" form, flagged as not
                                // on a portable drive, and the video XML is written.
                                this.AddVideoToLibrary(video.Title, video.Author, video.Date, videoPath, video.BitRate, false, true);

                                return true;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return false;
        }
 
        /// <summary>
        /// Adds a video row unless one with the same title and portable flag already exists. The
        /// same title with the other flag value is added as a separate row.
        /// </summary>
        private void AddVideoToLibrary(string title, string author, string date, string path, string bitrate, bool portableDrive, bool writeToFile)
        {
            // see if the video has already been added
            bool videoFound = false;
            foreach (MusicLibrary.VideoRow videoRow in videoLibrary.Video.Rows)
            {
                if (videoRow.Title == title && videoRow.PortableDrive == portableDrive)
                {
                    videoFound = true;
                    break;
                }
            }

            // add the video track to the library
            if (!videoFound)
            {
                MusicLibrary.VideoRow video = videoLibrary.Video.NewVideoRow();
                video.Title = title;
                video.Author = author;
                video.Date = date;
                video.Path = path;
                video.BitRate = bitrate;
                video.PortableDrive = portableDrive;
                videoLibrary.Video.AddVideoRow(video);
            }
            // AcceptChanges marks the pending rows as unchanged in the DataSet, so HasChanges
            // reports false until the next edit.
            if (videoLibrary.HasChanges())
            {
                videoLibrary.AcceptChanges();
            }
            if (writeToFile)
            {
                WriteVideoToXML(true);
            }
        }

        /// <summary>
        /// Registers a video file found outside the portable copy path. The library location is
        /// trimmed from the path when present: "D:\Videos\a.wmv" under "D:\Videos" is stored as
        /// "\a.wmv". A path outside that location is stored in full. The author is empty, the date
        /// is today's short date from NSDateTime and the bitrate is "0".
        /// </summary>
        public void AddNewVideoToLibrary(string title, string filePath)
        {
            string trimmedPath = filePath;
            if (trimmedPath.StartsWith(_VideoLibraryLocation))
            {
                trimmedPath = trimmedPath.Remove(0, _VideoLibraryLocation.Length);
            }
            this.AddVideoToLibrary(title, String.Empty, NSDateTime.Instance.Now.ToShortDateString(), trimmedPath, "0", false, true);
        }

        /// <summary>
        /// Removes the nine characters Windows forbids in file names and leaves every other
        /// character as it is. "Who? Me: Live" becomes "Who Me Live", and a name made only of such
        /// characters becomes an empty string.
        /// </summary>
        private string FormatFileName(string fileName)
        {
            string formattedName = fileName;
            formattedName = formattedName.Replace(@"\", string.Empty);
            formattedName = formattedName.Replace("/", string.Empty);
            formattedName = formattedName.Replace("*", string.Empty);
            formattedName = formattedName.Replace(@"""", string.Empty);
            formattedName = formattedName.Replace("?", string.Empty);
            formattedName = formattedName.Replace("<", string.Empty);
            formattedName = formattedName.Replace(">", string.Empty);
            formattedName = formattedName.Replace("|", string.Empty);
            formattedName = formattedName.Replace(":", string.Empty);
            return formattedName;
        }

        /// <summary>
        /// Handles the answer to the add-to-portable space prompt. It clears the message flag and,
        /// on Yes, starts the AddToPortableInsufficientSpaceThread worker in the background.
        /// </summary>
        private void OnAddToPortableInsufficientDiskSpace(object sender, NavMessageResponseEventArgs e)
        {
            _ShowingMessage = false;

            // if user chose YES to copy as much as possible before media full
            if (e.Confirmed)
            {
                Thread th = new Thread(SetAddToPortableInsufficientSpaceThread);
                th.Name = "AddToPortableInsufficientSpaceThread";
                th.IsBackground = true;
                th.Start();
            }
        }
    }
}
