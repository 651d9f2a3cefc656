/*
 * Synchronises a music and video library with a portable drive and deletes media from that drive,
 * using typed datasets of one MusicLibrary schema: musicLibrary and videoLibrary for the library,
 * _dsPortable for the portable drive. Lookup helpers match albums, tracks and videos by name
 * across the two sides, and the size helpers use them to total the bytes each side lacks.
 * SynchroniseLibraries starts a worker that compares those totals with free space and either
 * copies at once or asks the user first; a confirmed answer starts a second worker that copies as
 * far as space allows. Delete methods remove files, then the matching portable rows and any rows
 * left orphaned, and worker threads reach the UI only through SingletonApplicationContext.Invoke.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Windows.Forms;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Threading;

using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Data;
using Torrimex.Obdatra.Data.GlobalData;
using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Obdatra.Applications.Entertainment;

namespace Torrimex.Obdatra.Applications.Entertainment
{
    public partial class EditLibraryController
    {
        #region Member Variables
        #endregion

        #region Dialogs
        #endregion

        #region Properties
        #endregion

        #region Datasets
        #endregion

        #region Dataset Functions
        /// <summary>
        /// Linear search of the library albums for the first one whose name and artist name both
        /// equal the given strings, compared with ordinal, case-sensitive ==. It returns that
        /// album's AlbumID, or -1 when none matches.
        /// </summary>
        private int AlbumExistsOnLibrary(string artistName, string albumName)
        {
            int result = -1;
            foreach (MusicLibrary.AlbumRow musicAlbum in musicLibrary.Album.Rows)
            {
                // Rows flagged PortableDrive are the library's copies of portable content, so they
                // are skipped. A match therefore means the album really lives in the library. The
                // artist is reached through the album's TrackAlbumArtist link to its Artist row.
                if ((musicAlbum.Name == albumName) && (!musicAlbum.PortableDrive) && (musicAlbum.TrackAlbumArtistRow.ArtistRow.ArtistName == artistName))
                {
                    result = musicAlbum.AlbumID;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Portable-side twin of AlbumExistsOnLibrary with no PortableDrive filter, because every
        /// row in _dsPortable describes the portable drive. It returns the first matching AlbumID,
        /// or -1.
        /// </summary>
        private int AlbumExistsOnPortable(string artistName, string albumName)
        {
            int result = -1;
            foreach (MusicLibrary.AlbumRow musicAlbum in _dsPortable.Album.Rows)
            {
                if ((musicAlbum.Name == albumName) && (musicAlbum.TrackAlbumArtistRow.ArtistRow.ArtistName == artistName))
                {
                    result = musicAlbum.AlbumID;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Precondition: albumId must be an existing library album, so callers only reach this
        /// after an album lookup returned something other than -1. It returns the TrackID of the
        /// first track on that album whose name equals trackName, or -1.
        /// </summary>
        private int TrackExistsOnLibrary(int albumId, string trackName)
        {
            int result = -1;
            MusicLibrary.AlbumRow musicAlbum = musicLibrary.Album.FindByAlbumID(albumId);
            foreach (MusicLibrary.TrackRow musicTrack in musicAlbum.GetTrackRows())
            {
                if (musicTrack.Name == trackName)
                {
                	result = musicTrack.TrackID;
                	break;
                }
            }
            return result;
        }
        /// <summary>
        /// Same search as TrackExistsOnLibrary against _dsPortable. GetRequiredSpaceOnPortable
        /// calls it only when portableAlbumId is not -1, because the || short-circuits first.
        /// </summary>
        private int TrackExistsOnPortable(int albumId, string trackName)
        {
            int result = -1;
            MusicLibrary.AlbumRow musicAlbum = _dsPortable.Album.FindByAlbumID(albumId);
            foreach (MusicLibrary.TrackRow musicTrack in musicAlbum.GetTrackRows())
            {
                if (musicTrack.Name == trackName)
                {
                	result = musicTrack.TrackID;
                	break;
                }
            }
            return result;
        }
        /// <summary>
        /// Returns the VideoID of the first portable video whose Title equals videoTitle exactly,
        /// or -1 when there is none.
        /// </summary>
        private int VideoExistsOnPortable(string videoTitle)
        {
            int result = -1;
            foreach (MusicLibrary.VideoRow musicVideo in _dsPortable.Video.Rows)
            {
                if (musicVideo.Title == videoTitle)
                {
                    result = musicVideo.VideoID;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Public yes/no form of VideoExistsOnLibrary for callers outside this class. It is true
        /// only when a non-portable library video has exactly this title.
        /// </summary>
        public bool VideoExistsInLibrary(string videoTitle)
        {
            return VideoExistsOnLibrary(videoTitle) != -1;
        }

        /// <summary>
        /// Matches on Title only and ignores rows flagged PortableDrive. This keeps a portable
        /// video that is merely mirrored in the library from counting as already present.
        /// </summary>
        private int VideoExistsOnLibrary(string videoTitle)
        {
            int result = -1;
            foreach (MusicLibrary.VideoRow musicVideo in videoLibrary.Video.Rows)
            {
                if ((musicVideo.Title == videoTitle) && (!musicVideo.PortableDrive))
                {
                    result = musicVideo.VideoID;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Totals the bytes that copying the library onto the portable drive would need. These are
        /// library tracks whose album (by artist and album name) or whose track name is absent on
        /// the portable side, plus library videos whose title is absent there. Example: the library
        /// album has tracks of 4, 5 and 6 MB and the portable album holds only the 5 MB one, so 10
        /// MB is counted.
        /// </summary>
        private long GetRequiredSpaceOnPortable()
        {
            long size = 0;
            foreach (MusicLibrary.ArtistRow musicArtist in musicLibrary.Artist.Rows)
            {
                // Every TrackAlbumArtist row of each artist is walked, since its albums may hang
                // off a link other than the first.
                foreach (MusicLibrary.TrackAlbumArtistRow musicArtistLink in musicArtist.GetTrackAlbumArtistRows())
                foreach (MusicLibrary.AlbumRow musicAlbum in musicArtistLink.GetAlbumRows())
                {
                    if (!musicAlbum.PortableDrive)
                    {
                        int portableAlbumId = AlbumExistsOnPortable(musicArtist.ArtistName, musicAlbum.Name);
                        foreach (MusicLibrary.TrackRow musicTrack in musicAlbum.GetTrackRows())
                        {
                            if ((portableAlbumId == -1) || (TrackExistsOnPortable(portableAlbumId, musicTrack.Name) == -1))
                            {
                                // Library URLs are stored relative and joined to
                                // _MusicLibraryLocation by plain string concatenation. That
                                // location therefore has to end with a separator, or the URL has
                                // to start with one.
                                FileInfo musicFile = new FileInfo(_MusicLibraryLocation + musicTrack.URL);
                                // A track whose file is missing adds nothing rather than failing
                                // the estimate.
                                if (musicFile.Exists)
                                {
                                    size += musicFile.Length;
                                }
                            }
                        }
                    }
                }
            }
            foreach (MusicLibrary.VideoRow musicVideo in videoLibrary.Video.Rows)
            {
                if ((!musicVideo.PortableDrive) && (VideoExistsOnPortable(musicVideo.Title) == -1))
                {
                    FileInfo videoFile = new FileInfo(_VideoLibraryLocation + musicVideo.Path);
                    if (videoFile.Exists)
                    {
                        size += videoFile.Length;
                    }
                }
            }
            return size;
        }
        /// <summary>
        /// Mirror of GetRequiredSpaceOnPortable. It totals the sizes of portable tracks and videos
        /// that have no library counterpart by name, which is the space the library drive needs for
        /// them.
        /// </summary>
        private long GetRequiredSpaceInLibrary()
        {
            long size = 0;
            foreach (MusicLibrary.ArtistRow musicArtist in _dsPortable.Artist.Rows)
            {
                // Every link is walked as above, for the portable artists.
                foreach (MusicLibrary.TrackAlbumArtistRow musicArtistLink in musicArtist.GetTrackAlbumArtistRows())
                foreach (MusicLibrary.AlbumRow musicAlbum in musicArtistLink.GetAlbumRows())
                {
                    int albumId = AlbumExistsOnLibrary(musicArtist.ArtistName, musicAlbum.Name);
                    foreach (MusicLibrary.TrackRow musicTrack in musicAlbum.GetTrackRows())
                    {
                        if ((albumId == -1) || (TrackExistsOnLibrary(albumId, musicTrack.Name) == -1))
                        {
                            // Portable URLs and paths are used as full paths with no location
                            // prefix, unlike the library side.
                            FileInfo musicFile = new FileInfo(musicTrack.URL);
                            if (musicFile.Exists)
                            {
                                size += musicFile.Length;
                            }
                        }
                    }
                }
            }
            foreach (MusicLibrary.VideoRow musicVideo in _dsPortable.Video.Rows)
            {
                if (VideoExistsOnLibrary(musicVideo.Title) == -1)
                {
                    FileInfo videoFile = new FileInfo(musicVideo.Path);
                    if (videoFile.Exists)
                    {
                        size += videoFile.Length;
                    }
                }
            }
            return size;
        }
        #endregion

        #region Events
        /// <summary>
        /// Callback for the insufficient-space question. Only a confirmed answer does anything, and
        /// it starts the best-effort copy on a new background thread so the UI is not blocked.
        /// Declining leaves both sides untouched.
        /// </summary>
        private void OnSynchroniseInsufficientSpace(object sender, NavMessageResponseEventArgs e)
        {
            if (e.Confirmed)
            {
                Thread showSynchroniseLibrariesThread = new Thread(new ParameterizedThreadStart(SetSynchroniseLibrariesInsufficientSpaceThread));
                showSynchroniseLibrariesThread.Name = "SetSynchroniseInsufficientSpace";
                showSynchroniseLibrariesThread.IsBackground = true;
                showSynchroniseLibrariesThread.Start();
            }
        }
        /// <summary>
        /// Runs the same copy sequence as the sufficient-space branch of
        /// SetSynchroniseLibrariesThread, without checking totals first. Each music file is copied
        /// only while it fits in the free space read just before it. It exits silently, with no
        /// busy pane, when either music folder is missing.
        /// </summary>
        private void SetSynchroniseLibrariesInsufficientSpaceThread(object state)
        {
            ThreadMonitor.LogThreadID(Thread.CurrentThread);
            if ((!Directory.Exists(_PortableDriveMusic)) || (!Directory.Exists(_MusicLibraryLocation)))
                return;
            SingletonApplicationContext.Invoke(new OnSetDialogPercentageDelegate(OnSetDialogPercentage), true, true, "0%");
            // The two dialog keys are swapped at the end of the run, so this pair brings the busy
            // dialog forward for the duration of the copy.
            SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(OnShowBusyPane), true, new ShowBusyPaneEventArgs(dialogBusy.Key, dialogCopyFromPortable.Key, "SynchroniseStart"));
            bool isFreeSpaceZero = false;
            // The Select filter compares PortableDrive with the string 'false', so only albums
            // that really belong to the library are offered to the portable drive.
            foreach (DataRow musicRow in musicLibrary.Album.Select("PortableDrive='false'"))
            {
                Torrimex.Obdatra.Data.GlobalData.MusicLibrary.AlbumRow musicAlbum = (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.AlbumRow)musicRow;
                foreach (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.TrackRow musicTrack in musicAlbum.GetTrackRows())
                {
                    FileInfo musicFile = new FileInfo(_MusicLibraryLocation + musicTrack.URL);
                    // Free space is read again per track because every copy consumes some of it.
                    DriveInfoSystem portableDriveMusic = DriveInfoHelper.GetInfo(_PortableDriveMusic);
                    if (musicFile.Exists && musicFile.Length < portableDriveMusic.Available)
                    {
                        CopyFileToPortable(musicTrack.TrackID);
                    }
                    // Once free space reaches exactly zero, the inner break and the check after it
                    // stop the whole album loop. The flag also later skips the library-to-portable
                    // video pass.
                    if (portableDriveMusic.Available == 0)
                    {
                        isFreeSpaceZero = true;
                        break;
                    }
                }
                if (isFreeSpaceZero)
                    break;
            }
            // Every portable track is handed to CopyFileToLibrary. Unlike the portable direction,
            // there is no size or existence check here.
            foreach (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.TrackRow musicTrack in _dsPortable.Track.Rows)
            {
                FileInfo trackFile = new FileInfo(musicTrack.URL);
                CopyFileToLibrary(musicTrack.TrackID);
            }
            // Videos go to the portable drive only if music did not fill it. Their free space is
            // taken from _PortableDriveVideo, which may be a different folder from the music one.
            if (!isFreeSpaceZero)
            {
                foreach (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.VideoRow musicVideo in videoLibrary.Video.Rows)
                {
                    if (!musicVideo.PortableDrive)
                    {
                        FileInfo videoFile = new FileInfo(_VideoLibraryLocation + musicVideo.Path);
                        DriveInfoSystem portableDriveVideo = DriveInfoHelper.GetInfo(_PortableDriveVideo);
                        if (videoFile.Exists && videoFile.Length < portableDriveVideo.Available)
                        {
                            CopyVideoToPortable(musicVideo.VideoID);
                        }
                        if (portableDriveVideo.Available == 0)
                        {
                            isFreeSpaceZero = true;
                            break;
                        }
                    }
                }
            }
            // Every portable video is handed to CopyVideoToLibrary whatever the outcome of the
            // earlier passes.
            foreach (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.VideoRow musicVideo in _dsPortable.Video.Rows)
            {
                FileInfo videoFile = new FileInfo(musicVideo.Path);
                CopyVideoToLibrary(musicVideo.VideoID);
            }
            // The datasets are written out before both trees are rebuilt, then the busy pane and
            // its percentage label are hidden, all through SingletonApplicationContext.Invoke.
            SingletonApplicationContext.Invoke(new OnWriteToXMLForEvents(WriteXML));
            SingletonApplicationContext.Invoke(new OnPopulatePortableTree(PopulateLibraryTree));
            SingletonApplicationContext.Invoke(new OnPopulatePortableTree(PopulatePortableTree));
            SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(OnShowBusyPane), true, new ShowBusyPaneEventArgs(dialogCopyFromPortable.Key, dialogBusy.Key, "SynchroniseEnd"));
            SingletonApplicationContext.Invoke(new OnSetDialogPercentageDelegate(OnSetDialogPercentage), true, false, String.Empty);
        }
        /// <summary>
        /// Entry point for a synchronisation. The work runs on a background thread, which does not
        /// keep the process alive if the application closes mid-copy.
        /// </summary>
        private void SynchroniseLibraries()
        {
            Thread showSynchroniseLibrariesThread = new Thread(new ParameterizedThreadStart(SetSynchroniseLibrariesThread));
            showSynchroniseLibrariesThread.Name = "SynchroniseLibrariesThread";
            showSynchroniseLibrariesThread.IsBackground = true;
            showSynchroniseLibrariesThread.Start();
        }
        /// <summary>
        /// Measures what each side lacks and compares it with free space. If either side is short
        /// it only asks the user, whose confirmation starts
        /// SetSynchroniseLibrariesInsufficientSpaceThread; otherwise it copies straight away on
        /// this thread.
        /// </summary>
        private void SetSynchroniseLibrariesThread(object state)
        {
            ThreadMonitor.LogThreadID(Thread.CurrentThread);
            if ((!Directory.Exists(_PortableDriveMusic)) || (!Directory.Exists(_MusicLibraryLocation)))
                return;

            // Both totals include video bytes, but below they are compared only with the free
            // space of the portable music folder and the library music folder.
            long spaceRequiredOnPortable = GetRequiredSpaceOnPortable();
            long spaceRequiredInLibrary = GetRequiredSpaceInLibrary();
            // _copiedBytes and _requiredSpace are shared fields; _requiredSpace is set to the
            // total expected so progress can later be measured against it.
            _copiedBytes = 0;

            DriveInfoSystem portableDriveMusic = DriveInfoHelper.GetInfo(_PortableDriveMusic);
            DriveInfoSystem libraryDrive = DriveInfoHelper.GetInfo(_MusicLibraryLocation);

            // Example: 3 GB needed on the portable drive and 2 GB in the library gives
            // _requiredSpace = 5 GB when both fit.
            _requiredSpace = spaceRequiredInLibrary + spaceRequiredOnPortable;

            if ((spaceRequiredOnPortable > portableDriveMusic.Available) ||
                (spaceRequiredInLibrary > libraryDrive.Available))
            {
                // When space is short, _requiredSpace is rebuilt with each side capped at its
                // available space, since no more than that can be copied. Example: the portable
                // drive needs 10 GB but has 6 GB, and the library needs 2 GB with 50 GB free, so
                // _requiredSpace becomes 6 + 2 = 8 GB.
                _requiredSpace = 0;
                // The message collects one localised sentence per short side, each formatted with
                // the needed and available sizes, and ends with the localised question.
                string messageBoxMessage = String.Empty;
                if (spaceRequiredOnPortable > portableDriveMusic.Available)
                {
                    messageBoxMessage += String.Format(LT.Get("_SpaceMessagePortable"), ShowBytes(spaceRequiredOnPortable),
                        ShowBytes(portableDriveMusic.Available));
                    _requiredSpace += portableDriveMusic.Available;
                }
                else
                {
                    _requiredSpace += spaceRequiredOnPortable;
                }
                if (spaceRequiredInLibrary > libraryDrive.Available)
                {
                    messageBoxMessage += String.Format(LT.Get("_SpaceMessageLibrary"), ShowBytes(spaceRequiredInLibrary),
                        ShowBytes(libraryDrive.Available));
                    _requiredSpace += libraryDrive.Available;
                }
                else
                {
                    _requiredSpace += spaceRequiredInLibrary;
                }
                messageBoxMessage += " " + LT.Get("Continue?");
                // The question goes to the UI with OnSynchroniseInsufficientSpace as its answer
                // callback. This thread then ends; any copying happens on the thread that callback
                // starts.
                SingletonApplicationContext.Invoke(new OnShowMessageDelegate(OnShowMessage), true, new ShowMessageEventArgs(
                    messageBoxMessage,
                    LT.Get("Insufficient disk space"),
                    LT.Get("Yes"),
                    LT.Get("No"),
                    new NavMessageResponseDelegate(OnSynchroniseInsufficientSpace)));
            }
            else
            {
                // Sufficient-space path: the same ordered passes as the insufficient-space worker.
                // Library music goes to the portable drive, then portable music to the library,
                // library videos to the portable drive unless it filled up, and portable videos to
                // the library, then everything is saved and refreshed.
                SingletonApplicationContext.Invoke(new OnSetDialogPercentageDelegate(OnSetDialogPercentage), true, true, "0%");
                SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(OnShowBusyPane), true, new ShowBusyPaneEventArgs(dialogBusy.Key, dialogCopyFromPortable.Key, "SynchroniseStart"));
                bool isFreeSpaceZero = false;
                // Only library-owned albums, not mirrors of portable content, are offered to the
                // portable drive.
                foreach (DataRow musicRow in musicLibrary.Album.Select("PortableDrive='false'"))
                {
                    Torrimex.Obdatra.Data.GlobalData.MusicLibrary.AlbumRow musicAlbum = (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.AlbumRow)musicRow;
                    foreach (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.TrackRow musicTrack in musicAlbum.GetTrackRows())
                    {
                        FileInfo musicFile = new FileInfo(_MusicLibraryLocation + musicTrack.URL);
                        // Free space is read again before every file because each copy uses some
                        // of it. A file only starts if it is strictly smaller than what is left. A
                        // larger file, or one missing from disk, is skipped and the loop goes on.
                        portableDriveMusic = DriveInfoHelper.GetInfo(_PortableDriveMusic);
                        if (musicFile.Exists && musicFile.Length < portableDriveMusic.Available)
                        {
                            CopyFileToPortable(musicTrack.TrackID);
                        }
                        if (portableDriveMusic.Available == 0)
                        {
                            isFreeSpaceZero = true;
                            break;
                        }
                    }
                    if (isFreeSpaceZero)
                        break;
                }
                // The portable-to-library track pass runs even if the portable drive filled up,
                // since it writes to the library side.
                foreach (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.TrackRow musicTrack in _dsPortable.Track.Rows)
                {
                    FileInfo trackFile = new FileInfo(musicTrack.URL);
                    CopyFileToLibrary(musicTrack.TrackID);
                }
                // The portable drive's free space is checked again per video before each copy, and
                // the pass stops once it reads exactly zero.
                if (!isFreeSpaceZero)
                {
                    foreach (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.VideoRow musicVideo in videoLibrary.Video.Rows)
                    {
                        if (!musicVideo.PortableDrive)
                        {
                            FileInfo videoFile = new FileInfo(_VideoLibraryLocation + musicVideo.Path);
                            DriveInfoSystem portableDriveVideo = DriveInfoHelper.GetInfo(_PortableDriveVideo);
                            if (videoFile.Exists && videoFile.Length < portableDriveVideo.Available)
                            {
                                CopyVideoToPortable(musicVideo.VideoID);
                            }
                            if (portableDriveVideo.Available == 0)
                            {
                                isFreeSpaceZero = true;
                                break;
                            }
                        }
                    }
                }
                foreach (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.VideoRow musicVideo in _dsPortable.Video.Rows)
                {
                    FileInfo videoFile = new FileInfo(musicVideo.Path);
                    CopyVideoToLibrary(musicVideo.VideoID);
                }
                SingletonApplicationContext.Invoke(new OnWriteToXMLForEvents(WriteXML));
                SingletonApplicationContext.Invoke(new OnPopulatePortableTree(PopulateLibraryTree));
                SingletonApplicationContext.Invoke(new OnPopulatePortableTree(PopulatePortableTree));
                SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(OnShowBusyPane), true, new ShowBusyPaneEventArgs(dialogCopyFromPortable.Key, dialogBusy.Key, "SynchroniseEnd"));
                SingletonApplicationContext.Invoke(new OnSetDialogPercentageDelegate(OnSetDialogPercentage), true, false, String.Empty);
            }
        }
        /// <summary>
        /// Sets visibility and text of the busy dialog's percentage label. Worker threads reach it
        /// through SingletonApplicationContext.Invoke, as with the (true, true, "0%") calls at the
        /// start of a copy and (true, false, String.Empty) at the end.
        /// </summary>
        private void OnSetDialogPercentage(bool visible, string percentage)
        {
            dialogBusy.PercentageLabelVisible = visible;
            dialogBusy.PercentageText = percentage;
        }
        /// <summary>
        /// Divides as decimal so that a part of a whole does not truncate to 0 as long division
        /// would, then truncates toward zero on the cast. Example: 3 of 8 gives 0.375 × 100 = 37.5,
        /// which becomes 37. A required value of 0 makes the decimal division throw
        /// DivideByZeroException.
        /// </summary>
        private int PercentageCopied(long copied, long required)
        {
            return (int)((copied / (decimal)required) * 100);
        }
        /// <summary>
        /// Deletes one portable track's file, then its library mirror, then its portable row, then
        /// any album, link, artist and genre rows left without children. Any failure, including an
        /// unknown trackID, is swallowed by the outer catch, so the method ends without signalling
        /// it.
        /// </summary>
        private void DeleteTrackFromPortable(int trackID)
        {
            try
            {
                // Every related row is fetched before anything is removed. The clean-up after the
                // track row goes can then still refer to the album, both link rows and their
                // artist and genre rows.
                MusicLibrary.TrackRow portableTrack = _dsPortable.Track.FindByTrackID(trackID);

                MusicLibrary.AlbumRow portableAlbum = portableTrack.AlbumRow;

                MusicLibrary.TrackAlbumArtistRow portableTrackArtist = portableTrack.TrackAlbumArtistRow;
                MusicLibrary.TrackAlbumGenreRow portableTrackGenre = portableTrack.TrackAlbumGenreRow;

                MusicLibrary.TrackAlbumArtistRow portableAlbumArtist = portableAlbum.TrackAlbumArtistRow;
                MusicLibrary.TrackAlbumGenreRow portableAlbumGenre = portableAlbum.TrackAlbumGenreRow;

                MusicLibrary.GenreRow portableTrackGenreGenre = portableTrackGenre.GenreRow;
                MusicLibrary.GenreRow portableAlbumGenreGenre = portableAlbumGenre.GenreRow;

                MusicLibrary.ArtistRow portableTrackArtistArtist = portableTrackArtist.ArtistRow;
                MusicLibrary.ArtistRow portableAlbumArtistArtist = portableAlbumArtist.ArtistRow;


                // The portable URL is used as a full path, and its folder is kept so it can be
                // removed if it ends up empty.
                FileInfo musicFile = new FileInfo(portableTrack.URL);
                DirectoryInfo musicFileDir = musicFile.Directory;
                try
                {
                    if (musicFile.Exists)
                    {
                        //Make sure the file is not "Read Only"
                        if ((File.GetAttributes(musicFile.FullName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            // FileInfo.Delete fails on a read-only file, so the attribute is
                            // cleared first.
                            File.SetAttributes(musicFile.FullName, FileAttributes.Normal);
                        }
                        musicFile.Delete();
                    }
                }
                catch { }
                finally
                {
                    // The finally block runs the dataset clean-up even if the file could not be
                    // deleted, since the inner catch has already swallowed that error. Only the
                    // file's own folder is removed, and only when it has no files and no
                    // subfolders; its parents are left alone.
                    if ((musicFileDir.Exists) && ((musicFileDir.GetDirectories().Length == 0) && (musicFileDir.GetFiles().Length == 0)))
                    {
                        musicFileDir.Delete();
                    }
                    // The library mirror of this track is found by an equal URL string and handed
                    // to RemovePortableTrackFromLibrary. Only the first match is handled.
                    foreach (MusicLibrary.TrackRow musicTrack in musicLibrary.Track.Rows)
                    {
                        if (musicTrack.URL == portableTrack.URL)
                        {
                            RemovePortableTrackFromLibrary(musicTrack.TrackID);
                            break;
                        }
                    }
                    // Removal runs child first: the track, then the album if it has no tracks
                    // left. Next come the album-level and track-level artist and genre links if
                    // they have no albums or tracks, and last the Artist and Genre rows with no
                    // links left.
                    _dsPortable.Track.RemoveTrackRow(portableTrack);
                    if (portableAlbum.GetTrackRows().Length == 0)
                    {
                        _dsPortable.Album.RemoveAlbumRow(portableAlbum);
                    }
                    if (portableAlbumArtist.GetAlbumRows().Length == 0)
                    {
                        _dsPortable.TrackAlbumArtist.RemoveTrackAlbumArtistRow(portableAlbumArtist);
                    }
                    if (portableTrackArtist.GetTrackRows().Length == 0)
                    {
                        _dsPortable.TrackAlbumArtist.RemoveTrackAlbumArtistRow(portableTrackArtist);
                    }
                    if (portableAlbumGenre.GetAlbumRows().Length == 0)
                    {
                        _dsPortable.TrackAlbumGenre.RemoveTrackAlbumGenreRow(portableAlbumGenre);
                    }
                    if (portableTrackGenre.GetTrackRows().Length == 0)
                    {
                        _dsPortable.TrackAlbumGenre.RemoveTrackAlbumGenreRow(portableTrackGenre);
                    }

                    // The ArtistID comparison stops the shared Artist row from being removed twice
                    // when album artist and track artist are the same. In that case the second
                    // check alone decides.
                    if ((portableAlbumArtistArtist.ArtistID != portableTrackArtistArtist.ArtistID) && (portableAlbumArtistArtist.GetTrackAlbumArtistRows().Length == 0))
                    {
                        _dsPortable.Artist.RemoveArtistRow(portableAlbumArtistArtist);
                    }
                    if (portableTrackArtistArtist.GetTrackAlbumArtistRows().Length == 0)
                    {
                        _dsPortable.Artist.RemoveArtistRow(portableTrackArtistArtist);
                    }

                    // Same guard for genres: the album genre is removed separately only when it
                    // differs from the track genre and has no links left.
                    if ((portableAlbumGenreGenre.GenreID != portableTrackGenreGenre.GenreID) && (portableAlbumGenreGenre.GetTrackAlbumGenreRows().Length == 0))
                    {
                        _dsPortable.Genre.RemoveGenreRow(portableAlbumGenreGenre);
                    }
                    if (portableTrackGenreGenre.GetTrackAlbumGenreRows().Length == 0)
                    {
                        _dsPortable.Genre.RemoveGenreRow(portableTrackGenreGenre);
                    }


                }
            }
            catch { }
        }
        /// <summary>
        /// Deletes an album from the portable drive by deleting each of its tracks, since
        /// DeleteTrackFromPortable already removes the album row once its last track is gone.
        /// GetTrackRows returns an array, so removing rows during the loop does not disturb it.
        /// </summary>
        private void DeleteAlbumFromPortable(int albumID)
        {
            MusicLibrary.AlbumRow portableAlbum = _dsPortable.Album.FindByAlbumID(albumID);
            foreach (MusicLibrary.TrackRow portableTrack in portableAlbum.GetTrackRows())
            {
                DeleteTrackFromPortable(portableTrack.TrackID);
            }
        }
        /// <summary>
        /// Starts the wipe of the portable drive on a background thread.
        /// </summary>
        private void DeleteAllFromPortable()
        {
            Thread deleteLibrariesFromPortableThread = new Thread(new ParameterizedThreadStart(SetDeleteAllFromPortableThread));
            deleteLibrariesFromPortableThread.Name = "DeleteAllFromPortableThread";
            deleteLibrariesFromPortableThread.IsBackground = true;
            deleteLibrariesFromPortableThread.Start();
        }
        /// <summary>
        /// Deletes every portable track file and video file, then prunes empty folders under both
        /// portable roots. It then clears all of _dsPortable and, through
        /// SingletonApplicationContext.Invoke, removes the library's portable mirrors before
        /// rebuilding the portable tree.
        /// </summary>
        private void SetDeleteAllFromPortableThread(object state)
        {
            ThreadMonitor.LogThreadID(Thread.CurrentThread);
            foreach (MusicLibrary.TrackRow portableTrack in _dsPortable.Track.Rows)
            {
                // Each file has its own try so one failure does not stop the rest. A file that
                // could not be deleted stays on disk, but its row is still cleared below.
                try
                {
                    FileInfo musicFile = new FileInfo(portableTrack.URL);
                    if (musicFile.Exists)
                    {
                        //Make sure the file is not "Read Only"
                        if ((File.GetAttributes(musicFile.FullName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            File.SetAttributes(musicFile.FullName, FileAttributes.Normal);
                        }
                        musicFile.Delete();
                    }
                }
                catch { }
            }
            // Pruning runs only after all music files are gone, so folders emptied by this pass
            // are caught too.
            DirectoryInfo MusicDirectoryInfo = new DirectoryInfo(_PortableDriveMusic);
            if (MusicDirectoryInfo.Exists)
            {
                DeleteEmptyDirectories(MusicDirectoryInfo);
            }
            foreach (MusicLibrary.VideoRow portableVideo in _dsPortable.Video.Rows)
            {
                try
                {
                    FileInfo videoFile = new FileInfo(portableVideo.Path);
                    if (videoFile.Exists)
                    {
                        //Make sure the file is not "Read Only"
                        if ((File.GetAttributes(videoFile.FullName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            File.SetAttributes(videoFile.FullName, FileAttributes.Normal);
                        }
                        videoFile.Delete();
                    }
                }
                catch { }
            }
            DirectoryInfo VideoDirectoryInfo = new DirectoryInfo(_PortableDriveVideo);
            if (VideoDirectoryInfo.Exists)
            {
                DeleteEmptyDirectories(VideoDirectoryInfo);
            }
            // Clearing the dataset drops every portable row at once, including rows whose files
            // failed to delete.
            _dsPortable.Clear();
            // DeleteTemporaryMedia takes no arguments and returns nothing, so it is passed through
            // the no-argument OnPopulatePortableTree delegate type.
            SingletonApplicationContext.Invoke(new OnPopulatePortableTree(DeleteTemporaryMedia));
            SingletonApplicationContext.Invoke(new OnPopulatePortableTree(PopulatePortableTree));
        }
        /// <summary>
        /// Post-order recursion: children are pruned first, so a parent emptied by that is removed
        /// in the same pass. Example: with Music/A/B all empty, B goes, then A, while Music stays.
        /// </summary>
        private void DeleteEmptyDirectories(DirectoryInfo dir)
        {
            foreach (DirectoryInfo dirInfo in dir.GetDirectories())
            {
                DeleteEmptyDirectories(dirInfo);
            }
            if ((dir.GetDirectories().Length == 0) && (dir.GetFiles().Length == 0))
            {
                try
                {
                    // Any folder named exactly "Music" or "Video", at any depth, is kept. This
                    // includes the roots this is called with. The match is case-sensitive.
                    if ((dir.Name != "Music") && (dir.Name != "Video"))
                    {
                        dir.Delete();
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Removes every library row that mirrors portable content, then deletes orphans level by
        /// level, renumbers playlists, commits and saves both libraries. Order matters, since each
        /// pass finds the orphans the previous pass created.
        /// </summary>
        private void DeleteTemporaryMedia()
        {
            // Here the filter compares PortableDrive with the boolean true, where the synchronise
            // code compares with the string 'false'.
            DataRow[] musicRows = musicLibrary.Album.Select("PortableDrive=true");
            foreach (DataRow musicRow in musicRows)
            {
                Torrimex.Obdatra.Data.GlobalData.MusicLibrary.AlbumRow musicAlbum = (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.AlbumRow)musicRow;
                musicAlbum.Delete();
            }
            // A TrackAlbumGenre row with AlbumGenre equal to 1 is judged by its album children;
            // any other value is judged by its track children. A row with no remaining children of
            // that kind is deleted.
            musicRows = musicLibrary.TrackAlbumGenre.Select();
            foreach (DataRow musicRow in musicRows)
            {
                Torrimex.Obdatra.Data.GlobalData.MusicLibrary.TrackAlbumGenreRow musicAlbumGenre = (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.TrackAlbumGenreRow)musicRow;
                if (musicAlbumGenre.AlbumGenre == 1)
                {
                    if (musicAlbumGenre.GetAlbumRows().Length == 0)
                    {
                        musicAlbumGenre.Delete();
                    }
                }
                else
                {
                    if (musicAlbumGenre.GetTrackRows().Length == 0)
                    {
                        musicAlbumGenre.Delete();
                    }
                }
            }
            // Genres are checked only after their link rows, so a genre whose last link was just
            // deleted is removed too.
            musicRows = musicLibrary.Genre.Select();
            foreach (DataRow musicRow in musicRows)
            {
                Torrimex.Obdatra.Data.GlobalData.MusicLibrary.GenreRow musicGenre = (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.GenreRow)musicRow;
                if (musicGenre.GetTrackAlbumGenreRows().Length == 0)
                {
                    musicGenre.Delete();
                }
            }
            // Artist links follow the same rule as genre links, keyed on AlbumArtist equal to 1,
            // and Artist rows are checked after them.
            musicRows = musicLibrary.TrackAlbumArtist.Select();
            foreach (DataRow musicRow in musicRows)
            {
                Torrimex.Obdatra.Data.GlobalData.MusicLibrary.TrackAlbumArtistRow musicAlbumArtist = (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.TrackAlbumArtistRow)musicRow;
                if (musicAlbumArtist.AlbumArtist == 1)
                {
                    if (musicAlbumArtist.GetAlbumRows().Length == 0)
                    {
                        musicAlbumArtist.Delete();
                    }
                }
                else
                {
                    if (musicAlbumArtist.GetTrackRows().Length == 0)
                    {
                        musicAlbumArtist.Delete();
                    }
                }
            }
            musicRows = musicLibrary.Artist.Select();
            foreach (DataRow musicRow in musicRows)
            {
                Torrimex.Obdatra.Data.GlobalData.MusicLibrary.ArtistRow musicArtist = (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.ArtistRow)musicRow;
                if (musicArtist.GetTrackAlbumArtistRows().Length == 0)
                {
                    musicArtist.Delete();
                }
            }
            // A playlist with no tracks left is deleted. Otherwise its Tracks count is reset and
            // its tracks renumbered from 1 in the order GetPlayListTrackRows returns them.
            // Example: positions 1, 4 and 7 become 1, 2 and 3.
            musicRows = musicLibrary.PlayList.Select();
            foreach (DataRow musicRow in musicRows)
            {
                Torrimex.Obdatra.Data.GlobalData.MusicLibrary.PlayListRow musicPlayList = (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.PlayListRow)musicRow;
                Torrimex.Obdatra.Data.GlobalData.MusicLibrary.PlayListTrackRow[] musicPlayListTracks = musicPlayList.GetPlayListTrackRows();
                if ((musicPlayListTracks == null) || (musicPlayListTracks.Length == 0))
                {
                    musicPlayList.Delete();
                }
                else
                {
                    musicPlayList.Tracks = musicPlayListTracks.Length;
                    for (int i = 0; i < musicPlayListTracks.Length; i++)
                    {
                        Torrimex.Obdatra.Data.GlobalData.MusicLibrary.PlayListTrackRow musicPlayListTrack = musicPlayListTracks[i];
                        musicPlayListTrack.Position = i + 1;
                    }
                }
            }
            // Video mirrors of portable content are removed from the video library the same way.
            DataRow[] videoRows = videoLibrary.Video.Select("PortableDrive=true");
            foreach (DataRow videoRow in videoRows)
            {
                Torrimex.Obdatra.Data.GlobalData.MusicLibrary.VideoRow musicVideo = (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.VideoRow)videoRow;
                musicVideo.Delete();
            }
            // Delete only marks rows; AcceptChanges removes them for good before both libraries
            // are written out.
            if (musicLibrary.HasChanges())
                musicLibrary.AcceptChanges();
            if (videoLibrary.HasChanges())
                videoLibrary.AcceptChanges();
            WriteMusicToXML(true);
            WriteVideoToXML(true);
        }
        /// <summary>
        /// Deletes one portable video's file, its library mirror and its portable row. There is no
        /// catch: if the file delete throws, the finally block still removes the rows, and then the
        /// exception reaches the caller.
        /// </summary>
        private void DeleteVideoFromPortable(int videoID)
        {
            MusicLibrary.VideoRow portableVideo = _dsPortable.Video.FindByVideoID(videoID);
            FileInfo videoFile = new FileInfo(portableVideo.Path);
            try
            {
                if (videoFile.Exists)
                {
                    //Make sure the file is not "Read Only"
                    if ((File.GetAttributes(videoFile.FullName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    {
                        File.SetAttributes(videoFile.FullName, FileAttributes.Normal);
                    }
                    videoFile.Delete();
                }
            }
            finally
            {
                // The library mirror is found by an equal Path string. It is removed, committed
                // and saved at once, and only the first match is handled.
                foreach (MusicLibrary.VideoRow musicVideo in videoLibrary.Video.Rows)
                {
                    if (musicVideo.Path == portableVideo.Path)
                    {
                        videoLibrary.Video.RemoveVideoRow(musicVideo);
                        videoLibrary.AcceptChanges();
                        WriteVideoToXML(false);
                        break;
                    }
                }
                // The portable row goes last because its Path is needed for the search above.
                _dsPortable.Video.RemoveVideoRow(portableVideo);
            }
        }
        #endregion
    }
}
