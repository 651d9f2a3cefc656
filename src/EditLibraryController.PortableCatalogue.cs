/*
 * Keeps a portable-drive catalogue in the dataset _dsPortable and exchanges tracks and videos
 * between it and the main library. PopulatePortableTree draws the portable contents into the left
 * tree of the copy dialog, grouped by album, artist, genre or video, and sets the dialog buttons;
 * the two node-click handlers then turn buttons on or off as the selection changes.
 * CopyFileToPortable and CopyVideoToPortable copy files from the library folders into the portable
 * folders, with progress summed in _copiedBytes by UpdateProgessInfo. After a successful copy they
 * record rows through the Add…ToPortableDrive helpers, which look up case-insensitively before
 * inserting and reuse one link row per genre or artist and album/track flag.
 * AddTrackToMusicLibrary works the other way, merging one described track into musicLibrary with
 * exact-match lookups before committing and optionally writing XML.
 */
using System;
using System.IO;

using System.Xml.Schema;
using System.Xml.Serialization;

using System.Collections.Generic;
using System.Data;

using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.Data.GlobalData;
using Torrimex.Toolkit.NetworkTools;

namespace Torrimex.Obdatra.Applications.Entertainment
{
    public partial class EditLibraryController
    {
        #region Methods

        /// <summary>
        /// Rebuilds the left tree from _dsPortable in the grouping held by
        /// _displayCopyFromPortableBy, then resets the button states. Leaves are attached to
        /// branches by position, so the order in which branches are added decides where each leaf
        /// lands.
        /// </summary>
        public void PopulatePortableTree()
        {
            // If the dialog has not been created there is nothing to draw, and no button state is
            // touched.
            if (_dialogCopyFromPortable == null)
            {
                return;
            }
            // empty tree
            _dialogCopyFromPortable.TreeLeftClearAll();

            // Zero-based position of the branch most recently added; TreeLeftAddLeafToBranch
            // addresses branches by this number, so it must go up exactly once for each branch
            // added and never for a skipped row.
            int index = 0;

            switch (_displayCopyFromPortableBy)
            {
                // One branch per album, sorted by name, with that album's tracks as leaves sorted
                // by track number; each leaf code is the TrackID.
                case Entertainment.Displaying.Album:

                    // album information
                    foreach (DataRow dr in _dsPortable.Album.Select(string.Empty, "Name"))
                    {
                        // Select on the typed table returns the typed rows, which is why this cast
                        // holds.
                        Torrimex.Obdatra.Data.GlobalData.MusicLibrary.AlbumRow album = (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.AlbumRow)dr;
                        _dialogCopyFromPortable.TreeLeftAddBranch(album.Name);

                        // track information within album
                        foreach (DataRow trackDataRow in _dsPortable.Track.Select("AlbumID=" + album.AlbumID, "Number"))
                        {
                            Torrimex.Obdatra.Data.GlobalData.MusicLibrary.TrackRow track = (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.TrackRow)trackDataRow;
                            // For example, the second album in name order has branch index 1, and
                            // all of its tracks become leaves of branch 1.
                            _dialogCopyFromPortable.TreeLeftAddLeafToBranch(index, track.TrackID.ToString(), track.Name);
                        }
                        // A branch was added for this album even if it has no tracks, so the index
                        // always moves on here.
                        index++;
                    }
                    break;

                // One branch per artist that has a link row flagged AlbumArtist 1; the leaves are
                // the albums hanging off that link row, with the AlbumID as the leaf code.
                case Entertainment.Displaying.Artist:

                    // artist information
                    foreach (DataRow dr in _dsPortable.Artist.Select(string.Empty, "ArtistName"))
                    {
                        Torrimex.Obdatra.Data.GlobalData.MusicLibrary.ArtistRow artist = (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.ArtistRow)dr;
                        foreach (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.TrackAlbumArtistRow rowTrackAlbumArtist in artist.GetTrackAlbumArtistRows())
                        {
                            // Artists that appear only as track artists (flag 0) get no branch and
                            // do not move the index; the break after the first album-artist link
                            // keeps each artist to a single branch.
                            if (rowTrackAlbumArtist.AlbumArtist == 1)
                            {
                                _dialogCopyFromPortable.TreeLeftAddBranch(artist.ArtistName);

                                // album information within artist
                                foreach (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.AlbumRow rowAlbum in rowTrackAlbumArtist.GetAlbumRows())
                                {
                                    // The leaf shows the plain album name, unlike the genre view
                                    // below.
                                    _dialogCopyFromPortable.TreeLeftAddLeafToBranch(index, rowAlbum.AlbumID.ToString(), rowAlbum.Name);

                                }
                                index++;
                                break;
                            }
                        }
                    }

                    break;

                // Same pattern as the artist view, but through the genre link rows flagged
                // AlbumGenre 1.
                case Entertainment.Displaying.Genre:

                    // genre information
                    foreach (DataRow dr in _dsPortable.Genre.Select(string.Empty, "Genre"))
                    {
                        Torrimex.Obdatra.Data.GlobalData.MusicLibrary.GenreRow genre = (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.GenreRow)dr;
                        foreach (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.TrackAlbumGenreRow rowTrackAlbumGenre in genre.GetTrackAlbumGenreRows())
                        {
                            if (rowTrackAlbumGenre.AlbumGenre == 1)
                            {
                                _dialogCopyFromPortable.TreeLeftAddBranch(genre.Genre);

                                // album information within genre
                                foreach (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.AlbumRow rowAlbum in rowTrackAlbumGenre.GetAlbumRows())
                                {
                                    // PlaylistDisplayByAlbum is built as "album (artist)" by
                                    // AddAlbumToPortableDrive, so the same album name by two
                                    // artists can be told apart here.
                                    _dialogCopyFromPortable.TreeLeftAddLeafToBranch(index, rowAlbum.AlbumID.ToString(), rowAlbum.PlaylistDisplayByAlbum);

                                }
                                index++;
                                break;
                            }
                        }
                    }

                    break;

                // All videos sit under a single "Video Files" branch, added only when the Video
                // table has rows; index is not used in this mode.
                case Entertainment.Displaying.Video:

                    // video information

                    if (_dsPortable.Video.Rows.Count > 0)
                    {
                        _dialogCopyFromPortable.TreeLeftAddBranch("Video Files");

                        // video files sorted by title
                        foreach (DataRow dr in _dsPortable.Video.Select(string.Empty, "Title"))
                        {
                            Torrimex.Obdatra.Data.GlobalData.MusicLibrary.VideoRow video = (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.VideoRow)dr;

                            // The only branch in this mode is the one just added, so it is always
                            // branch 0; the leaf code is the VideoID.
                            _dialogCopyFromPortable.TreeLeftAddLeafToBranch(0, video.VideoID.ToString(), video.Title);
                        }

                    }
                    break;
            }

            // update structure
            _dialogCopyFromPortable.TreeLeftGenerateStructure();

            // disable as no tree item is selected
            _dialogCopyFromPortable.DialogMenu.GetButton("MainPanel", "btnAddToLibrary").State = ButtonState.Disabled;
            // The rebuilt tree has no selection, so the actions that need one start disabled;
            // _treePortable_NodeClicked turns them back on.
            _dialogCopyFromPortable.DialogMenu.GetButton("MainPanel", "btnDeleteSelected").State = ButtonState.Disabled;

            
            // check if portable list is empty
            if (_dsPortable.Album.Rows.Count == 0 && _dsPortable.Video.Rows.Count == 0)
            {
                // disable as there is nothing to delete
                _dialogCopyFromPortable.DialogMenu.GetButton("MainPanel", "btnDeleteAll").State = ButtonState.Disabled;
            }
            else
            {
                // enable 
                _dialogCopyFromPortable.DialogMenu.GetButton("MainPanel", "btnDeleteAll").State = ButtonState.Enabled;
            }

            // enable or disable synchronise depending on whether portable drive is in place
            if (_PortableDriveRoot == null || _PortableDriveRoot == string.Empty)
            {
                // Synchronise depends only on whether a portable root path is known, null or empty
                // both counting as absent.
                _dialogCopyFromPortable.DialogMenu.GetButton("MainPanel", "btnSynchronise").State = ButtonState.Disabled;
            }
            else
            {
                _dialogCopyFromPortable.DialogMenu.GetButton("MainPanel", "btnSynchronise").State = ButtonState.Enabled;
            }
        }

        /// <summary>
        /// Finds or creates a portable album. artistID and genreID are IDs in the portable Artist
        /// and Genre tables; they are turned into link IDs flagged 1 before being stored. Returns
        /// true only when a row was inserted, while albumID gets the existing or the new AlbumID.
        /// </summary>
        private bool AddAlbumToPortableDrive(string album, string year, int artistID, int genreID, string label, string imagePathSmall, string imagePathLarge, string artist, out int albumID)
        {
            albumID = -1;
            bool found = false;
            bool added = false;

            // check for existing album
            DataRow[] filteredArtistAlbums = _dsPortable.TrackAlbumArtist.Select("ArtistID=" + artistID + " AND AlbumArtist=1");
            // Only albums reached through this artist's album-artist link (flag 1) count as
            // existing; an album of the same name by another artist is treated as new.
            if (filteredArtistAlbums.Length > 0)
            {
                // Only the first matching link row is searched; AddTrackArtistToPortable reuses an
                // existing link for the same artist and flag instead of adding another.
                Torrimex.Obdatra.Data.GlobalData.MusicLibrary.TrackAlbumArtistRow artistAlbum = (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.TrackAlbumArtistRow)filteredArtistAlbums[0];

                foreach (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.AlbumRow existingAlbum in artistAlbum.GetAlbumRows())
                {
                    // The name match ignores case, so "Abbey road" finds an existing "Abbey Road".
                    if (existingAlbum.Name.ToLower() == album.ToLower())
                    {
                        albumID = existingAlbum.AlbumID;
                        found = true;
                        break;
                    }
                }
            }


            if (!found)
            {
                // add new album
                int albumGenreID, albumArtistID;
                Torrimex.Obdatra.Data.GlobalData.MusicLibrary.AlbumRow rowAlbum;

                // get album genre
                AddTrackGenreToPortable(genreID, 1, out albumGenreID);

                // get album artist
                AddTrackArtistToPortable(artistID, 1, out albumArtistID);

                // The album's ArtistID and GenreID hold the link IDs from the two calls above, not
                // the raw Artist and Genre IDs; PopulatePortableTree relies on this when it
                // reaches albums through GetAlbumRows on link rows.
                rowAlbum = _dsPortable.Album.NewAlbumRow();
                rowAlbum.Name = album;
                rowAlbum.ReleaseDate = year;
                rowAlbum.ArtistID = albumArtistID;
                rowAlbum.GenreID = albumGenreID;
                rowAlbum.Label = label;
                rowAlbum.ImageURLSmall = imagePathSmall;
                rowAlbum.ImageURLLarge = imagePathLarge;
                // For example, album "Blue" by artist "Joni" is shown as "Blue (Joni)".
                rowAlbum.PlaylistDisplayByAlbum = album + " (" + artist + ")";
                // The ID is read as the new row holds it when created, before AddAlbumRow puts the
                // row in the table.
                albumID = rowAlbum.AlbumID;
                _dsPortable.Album.AddAlbumRow(rowAlbum);
                added = true;
            }

            // False means an existing album was reused; callers go by albumID rather than this
            // result.
            return added;
        }

        /// <summary>
        /// Finds a portable genre by case-insensitive name or creates it. The result is true only
        /// on insert, and genreID gets the existing or the new GenreID.
        /// </summary>
        private bool AddGenreToPortableDrive(string genre, out int genreID)
        {
            genreID = -1;
            bool found = false;
            bool added = false;

            // check for existing genre
            foreach (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.GenreRow gr in _dsPortable.Genre.Rows)
            {
                // Linear scan of every genre row; the first match wins.
                if (gr.Genre.ToLower() == genre.ToLower())
                {
                    genreID = gr.GenreID;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                Torrimex.Obdatra.Data.GlobalData.MusicLibrary.GenreRow rowGenre = _dsPortable.Genre.NewGenreRow();
                rowGenre.Genre = genre;
                genreID = rowGenre.GenreID;
                _dsPortable.Genre.AddGenreRow(rowGenre);
                added = true;
            }

            return added;
        }

        /// <summary>
        /// Same find-or-create as for genres, applied to portable artists by case-insensitive name.
        /// </summary>
        private bool AddArtistToPortableDrive(string artist, out int artistID)
        {
            artistID = -1;
            bool found = false;
            bool added = false;

            // check for existing artist
            foreach (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.ArtistRow ar in _dsPortable.Artist.Rows)
            {
                if (ar.ArtistName.ToLower() == artist.ToLower())
                {
                    artistID = ar.ArtistID;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                Torrimex.Obdatra.Data.GlobalData.MusicLibrary.ArtistRow rowArtist = _dsPortable.Artist.NewArtistRow();
                rowArtist.ArtistName = artist;
                artistID = rowArtist.ArtistID;
                _dsPortable.Artist.AddArtistRow(rowArtist);
                added = true;
            }

            return added;
        }

        /// <summary>
        /// Finds a track by case-insensitive name within the given portable album or creates it
        /// there. genreID and artistID are portable Genre and Artist IDs, stored on the track as
        /// link IDs flagged 0. Returns true only when a new row was added.
        /// </summary>
        private bool AddTrackToPortableDrive(int genreID, int albumID, int artistID, int trackNumber, string name, string length, string URL, double duration, string fileExtension, out int trackID)
        {
            trackID = -1;
            bool found = false;
            bool added = false;

            // check for existing track name in the same album
            foreach (DataRow row in _dsPortable.Track.Select("AlbumID=" + albumID))
            {
                Torrimex.Obdatra.Data.GlobalData.MusicLibrary.TrackRow track = (Torrimex.Obdatra.Data.GlobalData.MusicLibrary.TrackRow)row;
                if (track.Name.ToLower() == name.ToLower())
                {
                    trackID = track.TrackID;
                    found = true;
                    break;
                }
            }

            if (!found)
            {
                int trackGenreID, trackArtistID;
                Torrimex.Obdatra.Data.GlobalData.MusicLibrary.TrackRow rowTrack;

                // get track genre
                AddTrackGenreToPortable(genreID, 0, out trackGenreID);

                // get track artist
                AddTrackArtistToPortable(artistID, 0, out trackArtistID);

                // TrackID is taken from the new row before it is added, so the out value matches
                // the stored row.
                rowTrack = _dsPortable.Track.NewTrackRow();
                trackID = rowTrack.TrackID;
                rowTrack.AlbumID = albumID;
                rowTrack.ArtistID = trackArtistID;
                rowTrack.Duration = duration;
                rowTrack.GenreID = trackGenreID;
                rowTrack.Length = length;
                rowTrack.Name = name;
                rowTrack.Number = trackNumber;
                rowTrack.URL = URL;
                _dsPortable.Track.AddTrackRow(rowTrack);
                added = true;
            }
            return added;
        }

        /// <summary>
        /// Finds or creates the genre link row for a given GenreID and flag, where 1 marks an album
        /// genre and 0 a track genre. For example, the first call with (5, 1) creates a row and
        /// returns true; a repeat of (5, 1) returns false with the same ID; (5, 0) creates a
        /// separate row.
        /// </summary>
        private bool AddTrackGenreToPortable(int genreID, short albumGenre, out int trackGenreID)
        {
            trackGenreID = -1;
            // Only integers go into the filter text, so the expression is always a plain numeric
            // comparison.
            DataRow[] filteredTrackGenres = _dsPortable.TrackAlbumGenre.Select("GenreID=" + genreID + " AND AlbumGenre=" + albumGenre);
            if (filteredTrackGenres.Length == 0)
            {
                Torrimex.Obdatra.Data.GlobalData.MusicLibrary.TrackAlbumGenreRow rowTrackAlbumGenre = _dsPortable.TrackAlbumGenre.NewTrackAlbumGenreRow();
                rowTrackAlbumGenre.GenreID = genreID;
                rowTrackAlbumGenre.AlbumGenre = albumGenre;
                trackGenreID = rowTrackAlbumGenre.TrackAlbumGenreID;
                _dsPortable.TrackAlbumGenre.AddTrackAlbumGenreRow(rowTrackAlbumGenre);
                return true;
            }
            else
            {
                // If several rows match, the first one returned by Select is used.
                trackGenreID = ((Torrimex.Obdatra.Data.GlobalData.MusicLibrary.TrackAlbumGenreRow)filteredTrackGenres[0]).TrackAlbumGenreID;
                return false;
            }
        }

        /// <summary>
        /// The artist counterpart of AddTrackGenreToPortable: one link row per ArtistID and flag,
        /// created on first use and reused afterwards.
        /// </summary>
        private bool AddTrackArtistToPortable(int artistID, short albumArtist, out int trackArtistID)
        {
            trackArtistID = -1;
            DataRow[] filteredTrackArtists = _dsPortable.TrackAlbumArtist.Select("ArtistID=" + artistID + " AND AlbumArtist=" + albumArtist);
            if (filteredTrackArtists.Length == 0)
            {
                Torrimex.Obdatra.Data.GlobalData.MusicLibrary.TrackAlbumArtistRow rowTrackAlbumArtist = _dsPortable.TrackAlbumArtist.NewTrackAlbumArtistRow();
                rowTrackAlbumArtist.ArtistID = artistID;
                rowTrackAlbumArtist.AlbumArtist = albumArtist;
                trackArtistID = rowTrackAlbumArtist.TrackAlbumArtistID;
                _dsPortable.TrackAlbumArtist.AddTrackAlbumArtistRow(rowTrackAlbumArtist);
                return true;
            }
            else
            {
                trackArtistID = ((Torrimex.Obdatra.Data.GlobalData.MusicLibrary.TrackAlbumArtistRow)filteredTrackArtists[0]).TrackAlbumArtistID;
                return false;
            }
        }

        /// <summary>
        /// Add to Portable is enabled only when the right tree has at least one selected leaf and a
        /// portable root path is set.
        /// </summary>
        private void _treeLibrary_NodeClicked(object sender, NodeClickedEventArgs e)
        {
            if (_dialogCopyFromPortable.TreeRightGetSelectedLeafCodes().Length == 0 || _PortableDriveRoot == null || _PortableDriveRoot == string.Empty)
            {
                // disable as no tree item is selected
                _dialogCopyFromPortable.DialogMenu.GetButton("MainPanel", "btnAddToPortable").State = ButtonState.Disabled;                
            }
            else
            {
                // enable 
                _dialogCopyFromPortable.DialogMenu.GetButton("MainPanel", "btnAddToPortable").State = ButtonState.Enabled;
            }
        }

        /// <summary>
        /// Add to Library and Delete Selected both follow whether the left tree has any selected
        /// leaf, so one check drives both buttons.
        /// </summary>
        private void _treePortable_NodeClicked(object sender, NodeClickedEventArgs e)
        {

            if (_dialogCopyFromPortable.TreeLeftGetSelectedLeafCodes().Length == 0)
            {
                // disable as no tree item is selected
                _dialogCopyFromPortable.DialogMenu.GetButton("MainPanel", "btnAddToLibrary").State = ButtonState.Disabled;
                _dialogCopyFromPortable.DialogMenu.GetButton("MainPanel", "btnDeleteSelected").State = ButtonState.Disabled;
            }
            else
            {
                // enable 
                _dialogCopyFromPortable.DialogMenu.GetButton("MainPanel", "btnAddToLibrary").State = ButtonState.Enabled;
                _dialogCopyFromPortable.DialogMenu.GetButton("MainPanel", "btnDeleteSelected").State = ButtonState.Enabled;
            }
        }

        /// <summary>
        /// Builds a portable video entry from a file alone: "Holiday.avi" gets the title "Holiday",
        /// the full path, today's short date from the application clock and the author "Unknown".
        /// </summary>
        private void AddVideoToPortableList(FileInfo file)
        {
            Torrimex.Obdatra.Data.GlobalData.MusicLibrary.VideoRow rowVideo = this._dsPortable.Video.NewVideoRow();
            rowVideo.Title = Path.GetFileNameWithoutExtension(file.Name);
            rowVideo.Path = file.FullName;
            rowVideo.Date = Torrimex.Obdatra.Common.DateTimeProvider.NSDateTime.Instance.Now.ToShortDateString();
            rowVideo.Author = "Unknown";
            this._dsPortable.Video.AddVideoRow(rowVideo);

        }

        /// <summary>
        /// Overload for when the metadata is already known; the values are stored exactly as given.
        /// </summary>
        private void AddVideoToPortableList(string author, string title, string date, string path)
        {
            Torrimex.Obdatra.Data.GlobalData.MusicLibrary.VideoRow row = this._dsPortable.Video.NewVideoRow();
            row.Author = author;
            row.Title = title;
            row.Date = date;
            row.Path = path;
            this._dsPortable.Video.AddVideoRow(row);
        }

        /// <summary>
        /// Merges one track, described by its names, into musicLibrary (not _dsPortable). It
        /// resolves genre, then artist, then album, then track, reusing rows found by exact,
        /// case-sensitive match and creating the rest. The album and track steps depend on the link
        /// IDs found or made in the earlier steps, so the order matters.
        /// </summary>
        public void AddTrackToMusicLibrary(string albumName, string albumArtist, string albumGenre, string albumLabel,
                                     string albumReleaseDate, string rootURL, string albumDisplayName,
                                     string albumArtSmall, string albumArtLarge, string trackName,
                                     string trackArtist, string trackGenre, string trackURL, string trackLength,
                                     string trackStatus, string trackCDDBID,
                                     int trackNumber, double trackDuration, bool portableDrive, bool writeToFile)
        {
            #region Variable Declaration

            // The non-temp IDs are link-row IDs (flag 1 for album, 0 for track); the temp IDs are
            // rows in the Genre and Artist tables. All stay -1 until found or created.
            int albumGenreID = -1;
            int trackGenreID = -1;
            int albumArtistID = -1;
            int trackArtistID = -1;
            int tempGenreID = -1;
            int tempTrackGenreID = -1;
            int tempArtistID = -1;
            int tempTrackArtistID = -1;
            int albumIDFiltered = -1;
            MusicLibrary.GenreRow tempGenreRow;
            MusicLibrary.ArtistRow tempArtistRow;
            MusicLibrary.AlbumRow tempAlbumRow;
            MusicLibrary.TrackAlbumArtistRow tempTrackAlbumArtistRow;
            MusicLibrary.TrackAlbumGenreRow tempTrackAlbumGenreRow;
            MusicLibrary.TrackRow tempTrackRow;

            // The Found flags record whether a name row exists; the TypeFound flags record whether
            // that name already has a link row with the needed flag.
            bool albumGenreFound = false;
            bool trackGenreFound = false;
            bool albumGenreTypeFound = false;
            bool trackGenreTypeFound = false;
            bool albumArtistFound = false;
            bool trackArtistFound = false;
            bool albumArtistTypeFound = false;
            bool trackArtistTypeFound = false;
            bool albumFound = false;
            bool trackFound = false;

            #endregion

            #region Genre

            // check if the existing database has this genre anywhere
            foreach (MusicLibrary.GenreRow row in musicLibrary.Genre.Rows)
            {
                // Both checks run on the same row, so when the album and track genre are the same
                // name, one row satisfies both.
                if (row.Genre == albumGenre)
                {
                    tempGenreID = row.GenreID;
                    albumGenreFound = true;
                    foreach (MusicLibrary.TrackAlbumGenreRow albumGenreLink in row.GetTrackAlbumGenreRows())
                    {
                        // Only a link flagged 1 counts as the album genre; the first one found is
                        // used.
                        if (albumGenreLink.AlbumGenre == 1)
                        {
                            albumGenreID = albumGenreLink.TrackAlbumGenreID;
                            albumGenreTypeFound = true;
                            break;
                        }
                    }
                }


                if (row.Genre == trackGenre)
                {
                    tempTrackGenreID = row.GenreID;
                    trackGenreFound = true;
                    foreach (MusicLibrary.TrackAlbumGenreRow trackGenreLink in row.GetTrackAlbumGenreRows())
                    {
                        // Only a link flagged 0 counts as the track genre.
                        if (trackGenreLink.AlbumGenre == 0)
                        {
                            trackGenreID = trackGenreLink.TrackAlbumGenreID;
                            trackGenreTypeFound = true;
                            break;
                        }
                    }
                }
            }

            // if the album or track genre were not found they will need to be added
            if (!albumGenreFound)
            {
                // When the track genre has the same name, it is marked found with this new ID so
                // the next block does not create a second row. For example, a missing "Jazz" used
                // for both gives one Genre row and then two links to it, flagged 1 and 0.
                tempGenreRow = musicLibrary.Genre.NewGenreRow();
                tempGenreRow.Genre = albumGenre;
                tempGenreID = tempGenreRow.GenreID;
                musicLibrary.Genre.AddGenreRow(tempGenreRow);
                if (albumGenre == trackGenre)
                {
                    trackGenreFound = true;
                    tempTrackGenreID = tempGenreID;
                }
            }

            if (!trackGenreFound)
            {
                // This guard stops a second genre row with the same name if the names match but
                // the album genre was found.
                if (albumGenre != trackGenre)
                {
                    tempGenreRow = musicLibrary.Genre.NewGenreRow();
                    tempGenreRow.Genre = trackGenre;
                    tempTrackGenreID = tempGenreRow.GenreID;
                    musicLibrary.Genre.AddGenreRow(tempGenreRow);
                }
            }

            // if album or track genre types were not found they will need to be added
            if (!albumGenreTypeFound)
            {
                // A genre created above has no links yet, so its TypeFound flag is still false and
                // the needed link is made here.
                tempTrackAlbumGenreRow = musicLibrary.TrackAlbumGenre.NewTrackAlbumGenreRow();
                tempTrackAlbumGenreRow.GenreID = tempGenreID;
                tempTrackAlbumGenreRow.AlbumGenre = 1;
                albumGenreID = tempTrackAlbumGenreRow.TrackAlbumGenreID;
                musicLibrary.TrackAlbumGenre.AddTrackAlbumGenreRow(tempTrackAlbumGenreRow);
            }

            if (!trackGenreTypeFound)
            {
                tempTrackAlbumGenreRow = musicLibrary.TrackAlbumGenre.NewTrackAlbumGenreRow();
                tempTrackAlbumGenreRow.GenreID = tempTrackGenreID;
                tempTrackAlbumGenreRow.AlbumGenre = 0;
                trackGenreID = tempTrackAlbumGenreRow.TrackAlbumGenreID;
                musicLibrary.TrackAlbumGenre.AddTrackAlbumGenreRow(tempTrackAlbumGenreRow);
            }
            #endregion

            #region Artist

            // check if the existing database has this artist anywhere
            foreach (MusicLibrary.ArtistRow row in musicLibrary.Artist.Rows)
            {
                // Mirrors the genre search: one pass over all artists, where one row can match
                // both the album artist and the track artist.
                if (row.ArtistName == albumArtist)
                {
                    tempArtistID = row.ArtistID;
                    albumArtistFound = true;
                    foreach (MusicLibrary.TrackAlbumArtistRow albumArtistLink in row.GetTrackAlbumArtistRows())
                    {
                        // Only a link flagged 1 counts as the album artist.
                        if (albumArtistLink.AlbumArtist == 1)
                        {
                            albumArtistID = albumArtistLink.TrackAlbumArtistID;
                            albumArtistTypeFound = true;
                            break;
                        }
                    }
                }

                if (row.ArtistName == trackArtist)
                {
                    tempTrackArtistID = row.ArtistID;
                    trackArtistFound = true;
                    foreach (MusicLibrary.TrackAlbumArtistRow trackArtistLink in row.GetTrackAlbumArtistRows())
                    {
                        // Only a link flagged 0 counts as the track artist.
                        if (trackArtistLink.AlbumArtist == 0)
                        {
                            trackArtistID = trackArtistLink.TrackAlbumArtistID;
                            trackArtistTypeFound = true;
                            break;
                        }
                    }
                }
            }

            // if the album or track artist were not found they will need to be added
            if (!albumArtistFound)
            {
                // As with genres, a shared name is marked found for the track side so only one
                // Artist row is created.
                tempArtistRow = musicLibrary.Artist.NewArtistRow();
                tempArtistRow.ArtistName = albumArtist;
                tempArtistID = tempArtistRow.ArtistID;
                musicLibrary.Artist.AddArtistRow(tempArtistRow);
                if (albumArtist == trackArtist)
                {
                    trackArtistFound = true;
                    tempTrackArtistID = tempArtistID;
                }
            }

            if (!trackArtistFound)
            {
                // Same guard as for genres against adding a duplicate artist name.
                if (albumArtist != trackArtist)
                {
                    tempArtistRow = musicLibrary.Artist.NewArtistRow();
                    tempArtistRow.ArtistName = trackArtist;
                    tempTrackArtistID = tempArtistRow.ArtistID;
                    musicLibrary.Artist.AddArtistRow(tempArtistRow);
                }
            }

            // if album or track artist types were not found they will need to be added
            if (!albumArtistTypeFound)
            {
                // Album-artist link for a new artist, or for an existing artist that had only
                // track links.
                tempTrackAlbumArtistRow = musicLibrary.TrackAlbumArtist.NewTrackAlbumArtistRow();
                tempTrackAlbumArtistRow.ArtistID = tempArtistID;
                tempTrackAlbumArtistRow.AlbumArtist = 1;
                albumArtistID = tempTrackAlbumArtistRow.TrackAlbumArtistID;
                musicLibrary.TrackAlbumArtist.AddTrackAlbumArtistRow(tempTrackAlbumArtistRow);
            }

            if (!trackArtistTypeFound)
            {
                // Track-artist link, pointing at the track artist's row, whether found or just
                // created.
                tempTrackAlbumArtistRow = musicLibrary.TrackAlbumArtist.NewTrackAlbumArtistRow();
                tempTrackAlbumArtistRow.ArtistID = tempTrackArtistID;
                tempTrackAlbumArtistRow.AlbumArtist = 0;
                trackArtistID = tempTrackAlbumArtistRow.TrackAlbumArtistID;
                musicLibrary.TrackAlbumArtist.AddTrackAlbumArtistRow(tempTrackAlbumArtistRow);
            }

            #endregion

            #region Album

            // check if the existing database has this album ready to add the track to it
            tempTrackAlbumArtistRow = musicLibrary.TrackAlbumArtist.FindByTrackAlbumArtistID(albumArtistID);
            // Candidates are only the albums already under this album-artist link. A match needs
            // the exact name and the same PortableDrive flag, so one album name can exist twice
            // under one artist, once for each flag value.
            foreach (MusicLibrary.AlbumRow row in tempTrackAlbumArtistRow.GetAlbumRows())
            {
                if (row.Name == albumName && row.PortableDrive == portableDrive)
                {
                    albumIDFiltered = row.AlbumID;
                    albumFound = true;
                    break;
                }
            }

            // if the album was not found it will need to be added
            if (!albumFound)
            {
                // The new album stores the flag-1 link IDs as its ArtistID and GenreID.
                tempAlbumRow = musicLibrary.Album.NewAlbumRow();
                albumIDFiltered = tempAlbumRow.AlbumID;
                tempAlbumRow.ArtistID = albumArtistID;
                tempAlbumRow.GenreID = albumGenreID;
                tempAlbumRow.ImageURLSmall = albumArtSmall;
                tempAlbumRow.ImageURLLarge = albumArtLarge;
                tempAlbumRow.Label = albumLabel;
                tempAlbumRow.Name = albumName;
                tempAlbumRow.PlaylistDisplayByAlbum = albumDisplayName;
                tempAlbumRow.ReleaseDate = albumReleaseDate;
                tempAlbumRow.PortableDrive = portableDrive;
                musicLibrary.Album.AddAlbumRow(tempAlbumRow);
            }
            #endregion

            #region Track

            // check if the existing database has this track added already
            tempAlbumRow = musicLibrary.Album.FindByAlbumID(albumIDFiltered);
            // The album is looked up again by ID so the same path serves a found album and one
            // just added; the track is matched by exact name within it.
            foreach (MusicLibrary.TrackRow row in tempAlbumRow.GetTrackRows())
            {
                if (row.Name == trackName)
                {
                    trackFound = true;
                    break;
                }
            }

            // if the track is not found it will need to be added
            if (!trackFound)
            {
                // The track stores the flag-0 link IDs, so a track can carry a different artist or
                // genre from its album.
                tempTrackRow = musicLibrary.Track.NewTrackRow();
                tempTrackRow.Name = trackName;
                tempTrackRow.AlbumID = albumIDFiltered;
                tempTrackRow.ArtistID = trackArtistID;
                tempTrackRow.CDDBID = trackCDDBID;
                tempTrackRow.Duration = trackDuration;
                tempTrackRow.GenreID = trackGenreID;
                tempTrackRow.Length = trackLength;
                tempTrackRow.Number = trackNumber;
                tempTrackRow.Status = trackStatus;
                tempTrackRow.URL = trackURL;
                musicLibrary.Track.AddTrackRow(tempTrackRow);
            }
            #endregion

            #region Save Changes to XML
            // AcceptChanges marks the added rows as unchanged in the dataset; the HasChanges check
            // skips this when nothing was added.
            if (this.musicLibrary.HasChanges())
            {
                this.musicLibrary.AcceptChanges();
            }
            // With writeToFile false, the merged rows exist only in the in-memory musicLibrary
            // after this call.
            if (writeToFile)
            {
                this.WriteMusicToXML(false);
            }
            #endregion
        }

        /// <summary>
        /// Copies one library video to the portable video folder and records it in _dsPortable.
        /// Source and destination are the folder paths with rowVideo.Path appended, so Path must be
        /// relative and begin with a separator. Returns true only when the copy ran without an
        /// exception.
        /// </summary>
        private bool CopyVideoToPortable(int videoID)
        {
            bool copied = false;
            bool error = false;

            Torrimex.Obdatra.Data.GlobalData.MusicLibrary.VideoRow rowVideo = videoLibrary.Video.FindByVideoID(videoID);
            // An unknown VideoID returns false without touching the disk.
            if (rowVideo != null)
            {
                DirectoryInfo portableDriveVideoDir = new DirectoryInfo(this._PortableDriveVideo);

                //before copying file check that portable drive Video folder exists if not create it
                try
                {
                    // The share is removed and created again only when the folder itself had to be
                    // created, so "portableVideo" points at the new folder.
                    if (!portableDriveVideoDir.Exists)
                    {
                        portableDriveVideoDir.Create();
                        NetworkShare.NetShareDel(Environment.MachineName, "portableVideo", 0);
                        NetworkShare.CreateShare(System.Environment.MachineName, this._PortableDriveVideo, "portableVideo", String.Empty, false);

                    }
                }
                catch
                {
                    // Any failure while creating the folder or the share skips the copy, and the
                    // method returns false.
                    error = true;
                }
                //there has been an exception no point in continuing
                if (!error)
                {
                    try
                    {
                        FileInfo fiSourceFile = new FileInfo(_VideoLibraryLocation + rowVideo.Path);
                        if (fiSourceFile.Exists)
                        {

                            FileInfo fiVideo = new FileInfo(_PortableDriveVideo + rowVideo.Path);
                            // An existing destination file is not copied again, and no portable
                            // row is added for it.
                            if (!fiVideo.Exists)
                            {
                                // Progress for this copy goes through UpdateProgessInfo, which
                                // adds to the running batch total.
                                Torrimex.Obdatra.Common.FileRoutines.CopyFile(fiSourceFile, fiVideo, Torrimex.Obdatra.Common.CopyFileOptions.FailIfExists | Torrimex.Obdatra.Common.CopyFileOptions.ReplaceAttributes | Torrimex.Obdatra.Common.CopyFileOptions.RestartTransfer, new Torrimex.Obdatra.Common.CopyFileCallback(UpdateProgessInfo));

                                copied = true;
                            }

                        }
                    }
                    catch { }
                    // The portable row stores the full destination path, while the library row
                    // holds the relative one.
                    if (copied)
                    {
                        Torrimex.Obdatra.Data.GlobalData.MusicLibrary.VideoRow rowPortableVideo = this._dsPortable.Video.NewVideoRow();
                        rowPortableVideo.Author = rowVideo.Author;
                        rowPortableVideo.Title = rowVideo.Title;
                        rowPortableVideo.Date = rowVideo.Date;
                        rowPortableVideo.Path = this._PortableDriveVideo + rowVideo.Path;
                        this._dsPortable.Video.AddVideoRow(rowPortableVideo);
                    }
                }

            }
            return copied;
        }

        /// <summary>
        /// Reports progress over a batch of files. _copiedBytes holds the bytes of files already
        /// finished, and the current file's partial count is added on top. For example, with 10 MB
        /// done and a 4 MB file at 1 MB the total is 11 MB; when it reaches 4 MB, _copiedBytes
        /// becomes 14 MB. _copiedBytes only grows here, so a batch starts from whatever value it
        /// holds when copying begins.
        /// </summary>
        private CopyFileCallbackAction UpdateProgessInfo(FileInfo source, FileInfo destination, object state, long totalFileSize, long totalBytesTransferred)
        {
            long totalCopied;
            if (totalBytesTransferred == totalFileSize)
            {
                this._copiedBytes += totalFileSize;
                totalCopied = this._copiedBytes;
            }
            else
            {
                totalCopied = this._copiedBytes + totalBytesTransferred;
            }

            // The percentage of _requiredSpace, such as "35%", is passed to the dialog through
            // SingletonApplicationContext.Invoke rather than set directly from this callback.
            Torrimex.Obdatra.Common.SingletonApplicationContext.Invoke(new OnSetDialogPercentageDelegate(OnSetDialogPercentage), true, true, PercentageCopied(totalCopied, this._requiredSpace).ToString() + "%");

            // Always Continue, so progress reporting never stops a copy.
            return CopyFileCallbackAction.Continue;
        }

        /// <summary>
        /// Copies one library track to Music\&lt;artist&gt;\&lt;album&gt;\&lt;track&gt;.&lt;ext&gt;
        /// on the portable drive, with each name passed through FormatFileName, then copies the
        /// album art and records the track in _dsPortable. It returns true only when the file was
        /// copied and a new portable track row was added.
        /// </summary>
        private bool CopyFileToPortable(int trackID)
        {
            bool copied = false;

            Torrimex.Obdatra.Data.GlobalData.MusicLibrary.TrackRow rowTrack = musicLibrary.Track.FindByTrackID(trackID);
            if (rowTrack != null)
            {
                // The album's genre and artist are reached through its link rows, and the track's
                // own genre and artist through the track's link rows, because albums and tracks
                // store link IDs.
                Torrimex.Obdatra.Data.GlobalData.MusicLibrary.AlbumRow rowAlbum = rowTrack.AlbumRow;
                Torrimex.Obdatra.Data.GlobalData.MusicLibrary.GenreRow rowAlbumGenre = rowAlbum.TrackAlbumGenreRow.GenreRow;
                Torrimex.Obdatra.Data.GlobalData.MusicLibrary.ArtistRow rowAlbumArtist = rowAlbum.TrackAlbumArtistRow.ArtistRow;
                Torrimex.Obdatra.Data.GlobalData.MusicLibrary.GenreRow rowTrackGenre = rowTrack.TrackAlbumGenreRow.GenreRow;
                Torrimex.Obdatra.Data.GlobalData.MusicLibrary.ArtistRow rowTrackArtist = rowTrack.TrackAlbumArtistRow.ArtistRow;

                #region Variable Declaration

                int portableGenreID, portableTrackGenreID;
                int portableArtistID, portableTrackArtistID;
                int portableAlbumID, portableTrackID;
                // The extension is the text after the last dot in the URL, for example "mp3" from
                // "\\A\\B\\01.mp3"; a URL with no dot gives the whole URL, since LastIndexOf
                // returns -1.
                string type = rowTrack.URL.Substring(rowTrack.URL.LastIndexOf(@".") + 1);
                string artist = FormatFileName(rowAlbumArtist.ArtistName);
                string album = FormatFileName(rowAlbum.Name);
                // The art paths are relative to _PortableDriveMusic and use fixed file names, so
                // each album folder holds at most one small and one large image.
                string albumArtLarge = "\\" + artist + "\\" + album + "\\AlbumArtLarge.jpg";
                string albumArtSmall = "\\" + artist + "\\" + album + "\\AlbumArtSmall.jpg";
                string fileName = "\\" + FormatFileName(rowTrack.Name) + "." + type;
                string destinationPathName = string.Empty;

                #endregion

                DirectoryInfo portableDriveMusicDir;
                DirectoryInfo portableDriveArtistDir;
                DirectoryInfo portableDriveAlbumDir;

                //before copying file check that portable drive music folder exists if not create it
                try
                {
                    portableDriveMusicDir = new DirectoryInfo(_PortableDriveMusic);
                    if (!portableDriveMusicDir.Exists)
                    {
                        // Creating the music root also removes and recreates the "portableMusic"
                        // share so that it points at the new folder.
                        portableDriveMusicDir.Create();
                        NetworkShare.NetShareDel(Environment.MachineName, "portableMusic", 0);
                        NetworkShare.CreateShare(System.Environment.MachineName, this._PortableDriveMusic, "portableMusic", String.Empty, false);

                    }
                    portableDriveArtistDir = new DirectoryInfo(portableDriveMusicDir.FullName + "\\" + artist);
                    if (!portableDriveArtistDir.Exists)
                    {
                        portableDriveArtistDir.Create();
                    }
                    portableDriveAlbumDir = new DirectoryInfo(portableDriveArtistDir.FullName + "\\" + album);
                    if (!portableDriveAlbumDir.Exists)
                    {
                        portableDriveAlbumDir.Create();
                    }
                    // This is set only after every folder exists; if anything above throws, it
                    // stays empty, which the next check treats as failure.
                    destinationPathName = portableDriveAlbumDir.FullName + fileName;
                }
                catch { }

                // if the destination path variable is empty there had been a problem
                // with the artist or album directory access. No point in continuing.
                if (destinationPathName != string.Empty)
                {
                    FileInfo fiNewTrackFile = new FileInfo(destinationPathName);
                    // An existing track file is left alone; copied stays false, so nothing is
                    // recorded in _dsPortable.
                    if (!fiNewTrackFile.Exists)
                    {
                        try
                        {
                            FileInfo fiSourceFile = new FileInfo(this._MusicLibraryLocation + rowTrack.URL);
                            if (fiSourceFile.Exists)
                            {
                                Torrimex.Obdatra.Common.FileRoutines.CopyFile(fiSourceFile, new FileInfo(destinationPathName), Torrimex.Obdatra.Common.CopyFileOptions.FailIfExists | Torrimex.Obdatra.Common.CopyFileOptions.ReplaceAttributes | Torrimex.Obdatra.Common.CopyFileOptions.RestartTransfer, new Torrimex.Obdatra.Common.CopyFileCallback(UpdateProgessInfo));
                                copied = true;
                            }
                        }
                        catch { }
                    }
                }

                // Album art is tried whether or not the track copied, and skipped when the image
                // is already on the drive.
                FileInfo fiNewAlbumSmallArt = new FileInfo(_PortableDriveMusic + albumArtSmall);
                if (!fiNewAlbumSmallArt.Exists)
                {
                    try
                    {
                        FileInfo fiSourceAlbumSmallArtFile = new FileInfo(this._MusicLibraryLocation + rowAlbum.ImageURLSmall);
                        if (fiSourceAlbumSmallArtFile.Exists)
                        {
                            DriveInfoSystem driveInfo = DriveInfoHelper.GetInfo(_PortableDriveMusic);

                            // The image is copied only if its size is strictly below the free
                            // space on the portable drive.
                            if (fiSourceAlbumSmallArtFile.Length < driveInfo.Available)
                            {
                                fiSourceAlbumSmallArtFile.CopyTo(_PortableDriveMusic + albumArtSmall, true);
                            }
                        }
                    }
                    catch { }
                }

                FileInfo fiNewAlbumLargeArt = new FileInfo(_PortableDriveMusic + albumArtLarge);
                if (!fiNewAlbumLargeArt.Exists)
                {
                    try
                    {
                        FileInfo fiSourceAlbumLargeArtFile = new FileInfo(this._MusicLibraryLocation + rowAlbum.ImageURLLarge);
                        if (fiSourceAlbumLargeArtFile.Exists)
                        {
                            DriveInfoSystem driveInfo = DriveInfoHelper.GetInfo(_PortableDriveMusic);

                            if (fiSourceAlbumLargeArtFile.Length < driveInfo.Available)
                            {
                                fiSourceAlbumLargeArtFile.CopyTo(_PortableDriveMusic + albumArtLarge, true);
                            }
                        }
                    }
                    catch { }
                }

                // Catalogue rows are added only after a successful copy, in the order genre,
                // artist, album, track, because each later call needs the IDs from the earlier
                // ones.
                if (copied)
                {
                    // get album genre
                    AddGenreToPortableDrive(rowAlbumGenre.Genre, out portableGenreID);
                    if (portableGenreID != -1)
                    {
                        // A separate lookup is made only when the names differ exactly; the same
                        // name reuses the album genre's ID.
                        if (rowTrackGenre.Genre != rowAlbumGenre.Genre)
                        {
                            // get track genre
                            AddGenreToPortableDrive(rowTrackGenre.Genre, out portableTrackGenreID);
                        }
                        else
                        {
                            portableTrackGenreID = portableGenreID;
                        }

                        if (portableTrackGenreID != -1)
                        {
                            // get album artist
                            AddArtistToPortableDrive(rowAlbumArtist.ArtistName, out portableArtistID);
                            if (portableArtistID != -1)
                            {
                                // The same reuse applies to artists: a track by the album artist
                                // shares the album artist's portable ID.
                                if (rowTrackArtist.ArtistName != rowAlbumArtist.ArtistName)
                                {
                                    // get track artist
                                    AddArtistToPortableDrive(rowTrackArtist.ArtistName, out portableTrackArtistID);
                                }
                                else
                                {
                                    portableTrackArtistID = portableArtistID;
                                }

                                if (portableTrackArtistID != -1)
                                {
                                    // The album art paths are stored as full portable paths even
                                    // when the image copy was skipped.
                                    AddAlbumToPortableDrive(rowAlbum.Name, rowAlbum.ReleaseDate, portableArtistID, portableGenreID, rowAlbum.Label, this._PortableDriveMusic + albumArtSmall, this._PortableDriveMusic + albumArtLarge, rowAlbumArtist.ArtistName, out portableAlbumID);
                                    if (portableAlbumID != -1)
                                    {
                                        // The stored URL is built the same way as the destination
                                        // path above, so the row points at the copied file. A
                                        // track already listed under this album makes the call
                                        // return false even though the file was copied.
                                        if (AddTrackToPortableDrive(portableTrackGenreID, portableAlbumID, portableTrackArtistID, rowTrack.Number, rowTrack.Name, rowTrack.Length, (this._PortableDriveMusic + "\\" + artist + "\\" + album + "\\" + FormatFileName(rowTrack.Name) + "." + type), rowTrack.Duration, type, out portableTrackID))
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }

                        }
                    }

                }
            }
            // Reached for an unknown TrackID, a skipped or failed copy, or a track already present
            // in the portable album.
            return false;
        }
        #endregion
    }
}
