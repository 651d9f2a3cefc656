/*
 * Runs the dialog for editing and deleting items in the music library. Its tree can list albums
 * with their tracks, or artists or genres with their albums. A node click fills the text boxes,
 * sets which of them are read-only, and stores the selected row's ID in _currentModifyDialogID.
 * Later edits and deletes use those read-only flags to tell which kind of ID is stored. An edit
 * updates the in-memory library, writes it to XML and writes the new tag into the affected media
 * files. A confirmed delete removes files from disk and library rows, then prunes any albums,
 * artists, genres and playlists left without children.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;

using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Obdatra.Data.GlobalData;
using Torrimex.Obdatra.Common.UI;

namespace Torrimex.Obdatra.Applications.Entertainment
{
    public partial class EditLibraryController
    {
        /// <summary>
        /// Switches the tree between album, artist and genre views, using the string carried by the
        /// menu button event.
        /// </summary>
        public void DoModifyFileViewBy(object sender, MultiChangedEventArgs e)
        {
            if (_dialogEditMusicLibrary == null) return;
            Displaying newDisplayBy;
            // "Album" shares its branch with default, so any unknown string gives the album view.
            // The raw string still goes into the event and the button text below. Playlist can
            // never be chosen here.
            switch (e.EventTemplate.DomainData)
            {
                case "Album":
                default:
                    newDisplayBy = Displaying.Album;
                    break;
                case "Artist":
                    newDisplayBy = Displaying.Artist;
                    break;
                case "Genre":
                    newDisplayBy = Displaying.Genre;
                    break;
            }
            // Passes on the raw DomainData string, not the mapped enum, so listeners see exactly
            // what the button sent.
            OnDialogViewByChanged(new DialogViewByEventArgs("HDMViewModifyBy", e.EventTemplate.DomainData));
            ((MultiButton)sender).AdditionalButtonText = e.EventTemplate.DomainData;
            // The view must be set before the tree is repopulated, since
            // ModifyFileDialogPopulateLibrary builds the tree from DisplayModifyDialogBy.
            DisplayModifyDialogBy = newDisplayBy;
            ModifyFileDialogPopulateLibrary();
            // Rebuilding the tree drops the selection, so the art and text boxes are cleared to
            // match. The rebuild has already disabled the delete and art buttons, so the leftover
            // _currentModifyDialogID cannot be acted on.
            SetAlbumArt(string.Empty);
            ResetTextBoxes();
        }

        /// <summary>
        /// Called by the confirmation message set up in DoModifyFileDelete. It acts only on a Yes,
        /// using _currentModifyDialogID as it was at the time of the click.
        /// </summary>
        private void OnDeleteMusicFileReturn(object sender, NavMessageResponseEventArgs e)
        {
            _ShowingMessage = false;
            if (e.Confirmed == true)
            {
                // The read-only flags left by ModifyMusicDialog_NodeClicked show whether a branch
                // or a leaf was selected. For example, in album view, selecting album 12's branch
                // leaves the track box read-only, so 12 is an album ID and RemoveAlbum runs.
                // Selecting track 40 leaves it editable, so RemoveTrack runs. In artist and genre
                // views, a read-only album box means an artist or genre branch. Playlist view
                // matches no case and removes nothing, but the reset below still runs.
                switch (DisplayModifyDialogBy)
                {
                    case Displaying.Album:
                        if (_dialogEditMusicLibrary.TrackTextReadOnly == true) RemoveAlbum(_currentModifyDialogID);
                        else RemoveTrack(_currentModifyDialogID);
                        break;
                    case Displaying.Artist:
                        if (_dialogEditMusicLibrary.AlbumTextReadOnly == true) RemoveArtist(_currentModifyDialogID);
                        else RemoveAlbum(_currentModifyDialogID);
                        break;
                    case Displaying.Genre:
                        if (_dialogEditMusicLibrary.AlbumTextReadOnly == true) RemoveGenre(_currentModifyDialogID);
                        else RemoveAlbum(_currentModifyDialogID);
                        break;
                }
                // -1 means nothing is selected; DoModifyFileDelete refuses to act while it holds
                // this value.
                _currentModifyDialogID = -1;
                _dialogEditMusicLibrary.DialogMenu.GetButton(PanelButtonsKeys.MainPanel, SkinButtonKeys.btnDelete).State = ButtonState.Disabled;
                ResetTextBoxes();
                SetAlbumArt(string.Empty);
                // Rebuilt last, after all removals, so the tree shows the library as it now
                // stands.
                ModifyFileDialogPopulateLibrary();
            }
        }

        /// <summary>
        /// Asks for confirmation before any deletion. The delete itself happens in
        /// OnDeleteMusicFileReturn, which the message calls back with the user's answer.
        /// </summary>
        public void DoModifyFileDelete(object sender, MultiChangedEventArgs e)
        {
            if (_dialogEditMusicLibrary == null) return;
            if (_currentModifyDialogID == -1) return;
            OnShowMessage(new ShowMessageEventArgs
                (LT.Get("_DeleteWarningMsg"),
                LT.Get("Warning"),
                LT.Get("Yes"),
                LT.Get("Cancel"),
                new NavMessageResponseDelegate(OnDeleteMusicFileReturn)));
        }

        public void DoReturnFromModifyLibraryFile(object sender, MultiChangedEventArgs e)
        {
            if (_dialogEditMusicLibrary == null) return;
            // No target key is passed, only this dialog's key and the ReturnFromModifyMusic
            // command. The handler of that command decides what is shown next.
            OnShowBusyPane(new ShowBusyPaneEventArgs(null, _dialogEditMusicLibrary.Key, InternalCommand.ReturnFromModifyMusic));
        }

        public void DoModifyFileEditAlbumArt(object sender, MultiChangedEventArgs e)
        {
            // Both dialogs must exist, since the busy pane is asked to move from this dialog to
            // the image chooser.
            if (_dialogChooseImage == null || _dialogEditMusicLibrary == null) return;
            DisplayRootOfPortable();
            // Set before the pane is requested, so it is already true when the ShowImages command
            // is handled.
            _EditMusicShowChooseImage = true;
            OnShowBusyPane(new ShowBusyPaneEventArgs(_dialogChooseImage.Key, _dialogEditMusicLibrary.Key, InternalCommand.ShowImages));
        }

        /// <summary>
        /// Deletes one track's file and then its library row. It returns false, leaving the row in
        /// place, when the path is empty, the file cannot be deleted, or anything throws, such as
        /// an unknown ID. The caller in this file does not use the result.
        /// </summary>
        private bool RemoveTrack(int trackID)
        {
            try
            {
                string url = string.Empty;
                MusicLibrary.TrackRow trackRow = musicLibrary.Track.FindByTrackID(trackID);
                MusicLibrary.AlbumRow albumRow = trackRow.AlbumRow;
                // Tracks on a portable drive store a full path. All others store a path relative
                // to _MusicLibraryLocation.
                if (albumRow.PortableDrive == true) url = trackRow.URL;
                else url = _MusicLibraryLocation + trackRow.URL;
                // The row is removed only after DeleteFile reports success, so a track whose file
                // is missing stays in the library.
                if (url != string.Empty && DeleteFile(url) == true)
                {
                    DeleteTrack(trackID);
                }
                else return false;
            }
            catch { return false; }
            return true;
        }
        /// <summary>
        /// Removes every track of an album, one by one. DeleteTrack deletes the album row itself
        /// once its last track is gone. GetTrackRows returns an array, so deleting rows during the
        /// loop does not disturb it.
        /// </summary>
        private void RemoveAlbum(int albumID)
        {
            MusicLibrary.AlbumRow albumRow = musicLibrary.Album.FindByAlbumID(albumID);
            foreach (MusicLibrary.TrackRow trackRow in albumRow.GetTrackRows())
            {
                try
                {
                    if (albumRow.PortableDrive == true) DeleteFile(trackRow.URL);
                    else DeleteFile(_MusicLibraryLocation + trackRow.URL);
                }
                finally
                {
                    // In finally, so the row is removed even if deleting the file throws. A false
                    // result from DeleteFile does not stop it either.
                    DeleteTrack(trackRow.TrackID);
                }
            }
        }
        /// <summary>
        /// Removes every album linked to the artist through the first TrackAlbumArtist row that has
        /// AlbumArtist=1. Other matching link rows are not visited.
        /// </summary>
        private void RemoveArtist(int artistID)
        {
            try
            {
                // With no matching row, [0] throws and the empty catch turns the call into a
                // no-op. A failure partway through leaves the albums already removed gone.
                MusicLibrary.TrackAlbumArtistRow trackAlbumArtistRow = (MusicLibrary.TrackAlbumArtistRow)musicLibrary.TrackAlbumArtist.Select("ArtistID=" + artistID + " AND AlbumArtist=1")[0];
                foreach (MusicLibrary.AlbumRow albumRow in trackAlbumArtistRow.GetAlbumRows())
                {
                    RemoveAlbum(albumRow.AlbumID);
                }
            }
            catch { }
        }
        /// <summary>
        /// Works like RemoveArtist, using the first TrackAlbumGenre row with AlbumGenre=1 for this
        /// genre. It does nothing if there is none, and stops quietly at the first failure.
        /// </summary>
        private void RemoveGenre(int genreID)
        {
            try
            {
                MusicLibrary.TrackAlbumGenreRow trackAlbumGenreRow = (MusicLibrary.TrackAlbumGenreRow)musicLibrary.TrackAlbumGenre.Select("GenreID=" + genreID + " AND AlbumGenre=1")[0];
                foreach (MusicLibrary.AlbumRow albumRow in trackAlbumGenreRow.GetAlbumRows())
                {
                    RemoveAlbum(albumRow.AlbumID);
                }
            }
            catch { }
        }

        /// <summary>
        /// Sets the dialog's translated labels and the view-by text, disables the buttons that need
        /// a selection, and hooks the text box handler. Each call adds one more subscription to
        /// TextboxContentChanged.
        /// </summary>
        public void InitialiseEditMusicFileDialog()
        {
            _dialogEditMusicLibrary.TreeLabelText = LT.Get("Music Library");
            _dialogEditMusicLibrary.DialogTitle = LT.Get("Modify Music Library Item");

            string viewByText = string.Empty;
            // Any view not listed leaves the view-by text empty.
            switch (DisplayModifyDialogBy)
            {
                case Displaying.Album:
                    viewByText = LT.Get("Album");
                    break;
                case Displaying.Artist:
                    viewByText = LT.Get("Artist");
                    break;
                case Displaying.Genre:
                    viewByText = LT.Get("Genre");
                    break;
                case Displaying.Playlist:
                    viewByText = LT.Get("Playlist");
                    break;
            }
            _dialogEditMusicLibrary.DialogMenu.GetButton(PanelButtonsKeys.MainPanel, SkinButtonKeys.btnViewBy).AdditionalButtonText = viewByText;
            _dialogEditMusicLibrary.DialogMenu.GetButton(PanelButtonsKeys.MainPanel, SkinButtonKeys.btnEditArt).State = ButtonState.Disabled;
            _dialogEditMusicLibrary.DialogMenu.GetButton(PanelButtonsKeys.MainPanel, SkinButtonKeys.btnDelete).State = ButtonState.Disabled;

            _dialogEditMusicLibrary.TextboxContentChanged += ModifyMusicDialogTextBox_ContentChanged;
            ResetTextBoxes();
        }

        /// <summary>
        /// Applies an edit from one text box to the selected row. The matching Update method
        /// changes the in-memory library, WriteMusicToXML(true) saves it, and the new value is
        /// written as a tag into each affected media file. Empty content changes nothing, but the
        /// tree is still rebuilt at the end.
        /// </summary>
        void ModifyMusicDialogTextBox_ContentChanged(object sender, NavTextboxContentChangedArgs e)
        {
            if (_dialogEditMusicLibrary == null) return;
            NavTextBox txtBox = (NavTextBox)sender;
            // These names must match the Name of each NavTextBox in the dialog. A box with any
            // other name falls through, and only the tree rebuild runs.
            switch (txtBox.Name)
            {
                case "_textBoxTrack":
                    if (e.NewContent != string.Empty)
                    {
                        string url;
                        // The track box is editable only after a track leaf is clicked in album
                        // view, so _currentModifyDialogID is a track ID here.
                        UpdateTrack(_currentModifyDialogID, e.NewContent);
                        WriteMusicToXML(true);
                        MusicLibrary.TrackRow trackRow = musicLibrary.Track.FindByTrackID(_currentModifyDialogID);
                        MusicLibrary.AlbumRow albumRow = trackRow.AlbumRow;
                        if (albumRow.PortableDrive == true) url = trackRow.URL;
                        else url = _MusicLibraryLocation + trackRow.URL;
                        // The same portable-drive rule as RemoveTrack gives the file path. The new
                        // title is written as a Unicode "Title" attribute.
                        SetAttrib(url, 0, "Title", (UInt16)WMT_ATTR_DATATYPE.UNICODE, e.NewContent);
                    }
                    break;

                case "_textBoxArtist":
                    if (e.NewContent != string.Empty)
                    {
                        // An artist branch is the only selection that leaves the album box
                        // read-only with the artist box editable. The ID is then an artist ID, and
                        // the new name goes to every album of that artist. In any other state the
                        // ID is an album ID.
                        if (DisplayModifyDialogBy == Displaying.Artist && _dialogEditMusicLibrary.AlbumTextReadOnly == true)
                        {
                            UpdateArtist(_currentModifyDialogID, e.NewContent);
                            WriteMusicToXML(true);
                            WriteAttributeForArtist(_currentModifyDialogID, "WM/AlbumArtist", e.NewContent);
                        }
                        else
                        {
                            // From the calls here, UpdateAlbum takes the name, label, release
                            // date, artist and genre in that order after the ID. The changed field
                            // is passed in its place and empty strings fill the others.
                            UpdateAlbum(_currentModifyDialogID, string.Empty, string.Empty, string.Empty, e.NewContent, string.Empty);
                            WriteMusicToXML(true);
                            WriteAttributeForAlbum(_currentModifyDialogID, "WM/AlbumArtist", e.NewContent);
                        }
                    }
                    break;

                case "_textBoxAlbum":
                    if (e.NewContent != string.Empty)
                    {
                        UpdateAlbum(_currentModifyDialogID, e.NewContent, string.Empty, string.Empty, string.Empty, string.Empty);
                        WriteMusicToXML(true);
                        WriteAttributeForAlbum(_currentModifyDialogID, "WM/AlbumTitle", e.NewContent);
                    }
                    break;

                case "_textBoxGenre":
                    if (e.NewContent != string.Empty)
                    {
                        if (DisplayModifyDialogBy == Displaying.Genre && _dialogEditMusicLibrary.AlbumTextReadOnly == true)
                        {
                            UpdateGenre(_currentModifyDialogID, e.NewContent);
                            WriteMusicToXML(true);
                            WriteAttributeForGenre(_currentModifyDialogID, "WM/Genre", e.NewContent);
                        }
                        else
                        {
                            UpdateAlbum(_currentModifyDialogID, string.Empty, string.Empty, string.Empty, string.Empty, e.NewContent);
                            WriteMusicToXML(true);
                            WriteAttributeForAlbum(_currentModifyDialogID, "WM/Genre", e.NewContent);
                        }

                    }
                    break;

                case "_textBoxLabel":
                    if (e.NewContent != string.Empty)
                    {
                        UpdateAlbum(_currentModifyDialogID, string.Empty, e.NewContent, string.Empty, string.Empty, string.Empty);
                        WriteMusicToXML(true);
                        WriteAttributeForAlbum(_currentModifyDialogID, "WM/Publisher", e.NewContent);
                    }
                    break;

                case "_textBoxReleaseDate":
                    if (e.NewContent != string.Empty)
                    {
                        UpdateAlbum(_currentModifyDialogID, string.Empty, string.Empty, e.NewContent, string.Empty, string.Empty);
                        WriteMusicToXML(true);
                        WriteAttributeForAlbum(_currentModifyDialogID, "WM/Year", e.NewContent);
                    }
                    break;
            }
            // The rebuild clears the selection and disables delete and edit-art, but leaves the
            // text boxes and _currentModifyDialogID as they were.
            ModifyFileDialogPopulateLibrary();
        }

        /// <summary>
        /// Fills all six text boxes and sets each one's read-only flag. The flags are also state:
        /// OnDeleteMusicFileReturn and the text box handler read them to tell what kind of ID
        /// _currentModifyDialogID holds.
        /// </summary>
        private void SetDialogTextBoxesEnabled(
            string trackText,
            bool trackReadOnly,
            string artistText,
            bool artistReadOnly,
            string albumText,
            bool albumReadOnly,
            string genreText,
            bool genreReadOnly,
            string labelText,
            bool labelReadOnly,
            string releaseDateText,
            bool releaseDateReadOnly)
        {
            if (_dialogEditMusicLibrary == null) return;

            _dialogEditMusicLibrary.TrackText = trackText;
            _dialogEditMusicLibrary.TrackTextReadOnly = trackReadOnly;
            _dialogEditMusicLibrary.ArtistText = artistText;
            _dialogEditMusicLibrary.ArtistTextReadOnly = artistReadOnly;
            _dialogEditMusicLibrary.AlbumText = albumText;
            _dialogEditMusicLibrary.AlbumTextReadOnly = albumReadOnly;
            _dialogEditMusicLibrary.GenreText = genreText;
            _dialogEditMusicLibrary.GenreTextReadOnly = genreReadOnly;
            _dialogEditMusicLibrary.LabelText = labelText;
            _dialogEditMusicLibrary.LabelTextReadOnly = labelReadOnly;
            _dialogEditMusicLibrary.ReleaseDateText = releaseDateText;
            _dialogEditMusicLibrary.ReleaseDateTextReadOnly = releaseDateReadOnly;
        }

        /// <summary>
        /// Empties every box and makes it read-only. A delete right after this would be read as
        /// album-level in album view, but the reset always comes with the delete button disabled or
        /// the ID set to -1.
        /// </summary>
        private void ResetTextBoxes()
        {
            SetDialogTextBoxesEnabled(string.Empty, true, string.Empty, true, string.Empty, true, string.Empty, true, string.Empty, true, string.Empty, true);
        }

        /// <summary>
        /// Rebuilds the tree from scratch for the current view. Branch and leaf codes are the row
        /// IDs as strings, which ModifyMusicDialog_NodeClicked turns back into integers. In
        /// playlist view no case matches and the tree is left empty.
        /// </summary>
        public void ModifyFileDialogPopulateLibrary()
        {
            if (_dialogEditMusicLibrary == null) return;

            _dialogEditMusicLibrary.TreeClearAll();
            // Counts the branches added so far. It is the position TreeAddLeafToBranch uses to
            // attach leaves to the branch just added. For example, albums "Alpha" (ID 7) and
            // "Beta" (ID 2) become branch 0 coded "7" and branch 1 coded "2", and each album's
            // tracks go under its own index.
            int index = 0;

            switch (DisplayModifyDialogBy)
            {
                case Displaying.Album:
                    {
                        // Albums are sorted by Name, and each album's tracks by Number.
                        foreach (DataRow albumDataRow in musicLibrary.Album.Select(string.Empty, "Name"))
                        {
                            MusicLibrary.AlbumRow albumRow = (MusicLibrary.AlbumRow)albumDataRow;
                            _dialogEditMusicLibrary.TreeAddBranch(albumRow.AlbumID.ToString(), albumRow.Name);
                            foreach (DataRow trackDataRow in musicLibrary.Track.Select("AlbumID=" + albumRow.AlbumID, "Number"))
                            {
                                MusicLibrary.TrackRow trackRow = (MusicLibrary.TrackRow)trackDataRow;
                                _dialogEditMusicLibrary.TreeAddLeafToBranch(index, trackRow.TrackID.ToString(), trackRow.Name);
                            }
                            index++;
                        }
                        break;
                    }

                case Displaying.Artist:
                    {
                        foreach (DataRow artistDataRow in musicLibrary.Artist.Select(string.Empty, "ArtistName"))
                        {
                            MusicLibrary.ArtistRow artistRow = (MusicLibrary.ArtistRow)artistDataRow;
                            // Only the artist's first link row with AlbumArtist == 1 makes a
                            // branch, and its albums become the leaves. An artist with no such row
                            // gets no branch, and index is not advanced.
                            foreach (MusicLibrary.TrackAlbumArtistRow trackAlbumArtistRow in artistRow.GetTrackAlbumArtistRows())
                            {
                                if (trackAlbumArtistRow.AlbumArtist == 1)
                                {
                                    _dialogEditMusicLibrary.TreeAddBranch(artistRow.ArtistID.ToString(), artistRow.ArtistName);
                                    foreach (MusicLibrary.AlbumRow albumRow in trackAlbumArtistRow.GetAlbumRows())
                                    {
                                        _dialogEditMusicLibrary.TreeAddLeafToBranch(index, albumRow.AlbumID.ToString(), albumRow.Name);
                                    }
                                    index++;
                                    // Stops at the first album-artist link, so each artist appears
                                    // as at most one branch.
                                    break;
                                }
                            }
                        }
                        break;
                    }

                case Displaying.Genre:
                    {
                        // Follows the same rule as the artist view, with genres sorted by their
                        // Genre column and linked through AlbumGenre == 1.
                        foreach (DataRow genreDataRow in musicLibrary.Genre.Select(string.Empty, "Genre"))
                        {
                            MusicLibrary.GenreRow genreRow = (MusicLibrary.GenreRow)genreDataRow;
                            foreach (MusicLibrary.TrackAlbumGenreRow trackAlbumGenreRow in genreRow.GetTrackAlbumGenreRows())
                            {
                                if (trackAlbumGenreRow.AlbumGenre == 1)
                                {
                                    _dialogEditMusicLibrary.TreeAddBranch(genreRow.GenreID.ToString(), genreRow.Genre);
                                    foreach (MusicLibrary.AlbumRow albumRow in trackAlbumGenreRow.GetAlbumRows())
                                    {
                                        _dialogEditMusicLibrary.TreeAddLeafToBranch(index, albumRow.AlbumID.ToString(), albumRow.Name);
                                    }
                                    index++;
                                    break;
                                }
                            }
                        }
                        break;
                    }
            }
            _dialogEditMusicLibrary.TreeGenerateStructure();
            // No node is selected after a rebuild, so the buttons that act on a selection are
            // turned off.
            _dialogEditMusicLibrary.DialogMenu.GetButton(PanelButtonsKeys.MainPanel, SkinButtonKeys.btnDelete).State = ButtonState.Disabled;
            _dialogEditMusicLibrary.DialogMenu.GetButton(PanelButtonsKeys.MainPanel, SkinButtonKeys.btnEditArt).State = ButtonState.Disabled;
        }

        /// <summary>
        /// Fills the text boxes for the clicked node and records its ID. The read-only pattern it
        /// leaves encodes the selection level used by later edits and deletes.
        /// </summary>
        void ModifyMusicDialog_NodeClicked(object sender, NodeClickedEventArgs e)
        {
            if (_dialogEditMusicLibrary == null) return;
            MusicLibrary.AlbumRow albumRow;
            MusicLibrary.TrackRow trackRow;
            MusicLibrary.GenreRow genreRow;
            MusicLibrary.ArtistRow artistRow;
            string[] branchNodes = _dialogEditMusicLibrary.TreeGetSelectedBranchCodes();
            string[] leafNodes = _dialogEditMusicLibrary.TreeGetSelectedLeafCodes();
            string rID;

            // A selected branch takes precedence. Leaves are checked only when no branch is
            // selected, and only the first selected code of each kind is used.
            if (branchNodes.Length > 0)
            {
                rID = branchNodes[0];
                switch (DisplayModifyDialogBy)
                {
                    case Displaying.Album:
                        albumRow = musicLibrary.Album.FindByAlbumID(Convert.ToInt32(rID));
                        if (albumRow != null)
                        {
                            genreRow = albumRow.TrackAlbumGenreRow.GenreRow;
                            artistRow = albumRow.TrackAlbumArtistRow.ArtistRow;

                            // Album branch: the track box stays empty and read-only, and every
                            // album field is editable. An editable album box is what later marks
                            // this as an album selection.
                            SetDialogTextBoxesEnabled(string.Empty, true,
                                artistRow.ArtistName, false,
                                albumRow.Name, false,
                                genreRow.Genre, false,
                                albumRow.Label, false,
                                albumRow.ReleaseDate, false);

                            // Art is always looked up under _MusicLibraryLocation, even for albums
                            // on a portable drive.
                            SetAlbumArt(_MusicLibraryLocation + albumRow.ImageURLLarge);

                            // Editing art is offered only while at least one drive is available.
                            // Otherwise the button stays disabled, as the rebuild left it.
                            if (DrivesAvailable > 0) _dialogEditMusicLibrary.DialogMenu.GetButton(PanelButtonsKeys.MainPanel, SkinButtonKeys.btnEditArt).State = ButtonState.Enabled;
                            _currentModifyDialogID = albumRow.AlbumID;
                        }
                        break;
                    case Displaying.Artist:
                        artistRow = musicLibrary.Artist.FindByArtistID(Convert.ToInt32(rID));
                        if (artistRow != null)
                        {
                            // Artist branch: only the artist box is editable. The read-only album
                            // box tells OnDeleteMusicFileReturn and the text box handler that the
                            // ID is an artist ID.
                            SetDialogTextBoxesEnabled(string.Empty, true,
                                artistRow.ArtistName, false,
                                string.Empty, true,
                                string.Empty, true,
                                string.Empty, true,
                                string.Empty, true);

                            SetAlbumArt(string.Empty);
                            _dialogEditMusicLibrary.DialogMenu.GetButton(PanelButtonsKeys.MainPanel, SkinButtonKeys.btnEditArt).State = ButtonState.Disabled;
                            _currentModifyDialogID = artistRow.ArtistID;
                        }
                        break;
                    case Displaying.Genre:
                        genreRow = musicLibrary.Genre.FindByGenreID(Convert.ToInt32(rID));
                        if (genreRow != null)
                        {
                            // Genre branch: only the genre box is editable, with the album box
                            // read-only in the same way as for an artist.
                            SetDialogTextBoxesEnabled(string.Empty, true,
                                string.Empty, true,
                                string.Empty, true,
                                genreRow.Genre, false,
                                string.Empty, true,
                                string.Empty, true);

                            SetAlbumArt(string.Empty);
                            _dialogEditMusicLibrary.DialogMenu.GetButton(PanelButtonsKeys.MainPanel, SkinButtonKeys.btnEditArt).State = ButtonState.Disabled;
                            _currentModifyDialogID = genreRow.GenreID;
                        }
                        break;
                }
                // Delete is enabled even when the lookup above found no row. In that case
                // _currentModifyDialogID keeps whatever it held before.
                _dialogEditMusicLibrary.DialogMenu.GetButton(PanelButtonsKeys.MainPanel, SkinButtonKeys.btnDelete).State = ButtonState.Enabled;
            }
            else if (leafNodes.Length > 0)
            {
                rID = leafNodes[0];
                switch (DisplayModifyDialogBy)
                {
                    case Displaying.Album:
                        // A leaf in album view is a track. There is no null check here, so an
                        // unknown code throws when its album is read.
                        trackRow = musicLibrary.Track.FindByTrackID(Convert.ToInt32(rID));
                        albumRow = trackRow.AlbumRow;
                        genreRow = albumRow.TrackAlbumGenreRow.GenreRow;
                        artistRow = albumRow.TrackAlbumArtistRow.ArtistRow;

                        // Only the track name is editable. The album fields are shown read-only,
                        // which marks this as a track selection for OnDeleteMusicFileReturn.
                        SetDialogTextBoxesEnabled(trackRow.Name, false,
                            artistRow.ArtistName, true,
                            albumRow.Name, true,
                            genreRow.Genre, true,
                            albumRow.Label, true,
                            albumRow.ReleaseDate, true);

                        SetAlbumArt(_MusicLibraryLocation + albumRow.ImageURLLarge);
                        _dialogEditMusicLibrary.DialogMenu.GetButton(PanelButtonsKeys.MainPanel, SkinButtonKeys.btnEditArt).State = ButtonState.Disabled;
                        _currentModifyDialogID = trackRow.TrackID;
                        break;

                    case Displaying.Artist:
                    case Displaying.Genre:
                        // In artist and genre views, leaves are albums, so the album is shown the
                        // same way as an album branch in album view.
                        albumRow = musicLibrary.Album.FindByAlbumID(Convert.ToInt32(rID));
                        genreRow = albumRow.TrackAlbumGenreRow.GenreRow;
                        artistRow = albumRow.TrackAlbumArtistRow.ArtistRow;

                        SetDialogTextBoxesEnabled(string.Empty, true,
                            artistRow.ArtistName, false,
                            albumRow.Name, false,
                            genreRow.Genre, false,
                            albumRow.Label, false,
                            albumRow.ReleaseDate, false);

                        _currentModifyDialogID = albumRow.AlbumID;
                        SetAlbumArt(_MusicLibraryLocation + albumRow.ImageURLLarge);
                        if (DrivesAvailable > 0) _dialogEditMusicLibrary.DialogMenu.GetButton(PanelButtonsKeys.MainPanel, SkinButtonKeys.btnEditArt).State = ButtonState.Enabled;
                        break;
                }
                _dialogEditMusicLibrary.DialogMenu.GetButton(PanelButtonsKeys.MainPanel, SkinButtonKeys.btnDelete).State = ButtonState.Enabled;
            }
            else
            {
                // Nothing is selected, so the dialog returns to its empty, read-only state with
                // both action buttons off.
                SetAlbumArt(string.Empty);
                _dialogEditMusicLibrary.DialogMenu.GetButton(PanelButtonsKeys.MainPanel, SkinButtonKeys.btnEditArt).State = ButtonState.Disabled;
                ResetTextBoxes();
                _dialogEditMusicLibrary.DialogMenu.GetButton(PanelButtonsKeys.MainPanel, SkinButtonKeys.btnDelete).State = ButtonState.Disabled;
            }
        }

        /// <summary>
        /// Shows the given art path, with null treated the same as an empty string.
        /// </summary>
        private void SetAlbumArt(string filePath)
        {
            if (_dialogEditMusicLibrary == null) return;
            if (filePath == null || filePath == string.Empty)
            {
                _dialogEditMusicLibrary.AlbumArt = string.Empty;
                return;
            }
            _dialogEditMusicLibrary.AlbumArt = filePath;
        }

        /// <summary>
        /// Removes one track row and prunes whatever it leaves orphaned: playlists, link rows, the
        /// album, and artists and genres. It then saves the library. It does not touch files on
        /// disk.
        /// </summary>
        private void DeleteTrack(int trackID)
        {
            // All related rows are read before the delete, because a deleted row's values and
            // relations can no longer be read through it.
            MusicLibrary.TrackRow trackRow = musicLibrary.Track.FindByTrackID(trackID);
            MusicLibrary.TrackAlbumArtistRow trackAlbumArtistRow = trackRow.TrackAlbumArtistRow;
            MusicLibrary.TrackAlbumGenreRow trackAlbumGenreRow = trackRow.TrackAlbumGenreRow;
            MusicLibrary.AlbumRow albumRow = trackRow.AlbumRow;
            MusicLibrary.TrackAlbumArtistRow albumTrackAlbumArtistRow = albumRow.TrackAlbumArtistRow;
            MusicLibrary.TrackAlbumGenreRow albumTrackAlbumGenreRow = albumRow.TrackAlbumGenreRow;
            MusicLibrary.ArtistRow albumArtistRow = albumTrackAlbumArtistRow.ArtistRow;
            MusicLibrary.ArtistRow trackArtistRow = trackAlbumArtistRow.ArtistRow;
            MusicLibrary.GenreRow albumGenreRow = albumTrackAlbumGenreRow.GenreRow;
            MusicLibrary.GenreRow trackGenreRow = trackAlbumGenreRow.GenreRow;
            MusicLibrary.PlayListTrackRow[] rows = trackRow.GetPlayListTrackRows();
            System.Collections.ArrayList PlayListList = new System.Collections.ArrayList();

            // The playlists are collected in advance so they can be checked after the track row is
            // gone.
            foreach (MusicLibrary.PlayListTrackRow playListTrackRow in rows)
            {
                PlayListList.Add(playListTrackRow.PlayListRow);
            }

            try
            {
                trackRow.Delete();
                // AcceptChanges right after each Delete removes the row from its table at once,
                // rather than leaving it marked as deleted.
                musicLibrary.Track.AcceptChanges();
                foreach (MusicLibrary.PlayListRow playListRow in PlayListList)
                {
                    rows = playListRow.GetPlayListTrackRows();
                    // A playlist with no track rows left is deleted. Otherwise, if its Tracks
                    // count differs from the number of rows, the count is corrected and the
                    // positions renumbered.
                    if (rows == null || rows.Length == 0)
                    {
                        playListRow.Delete();
                        musicLibrary.PlayList.AcceptChanges();
                    }
                    else if (playListRow.Tracks != rows.Length)
                    {
                        playListRow.Tracks = rows.Length;
                        // Positions are renumbered from 1 in their existing order. For example, 1,
                        // 2, 4 left after removing position 3 become 1, 2, 3.
                        int pos = 1;
                        foreach (DataRow dataRow in musicLibrary.PlayListTrack.Select("PlayListID=" + playListRow.PlayListID, "Position"))
                        {
                            MusicLibrary.PlayListTrackRow positionRow = (MusicLibrary.PlayListTrackRow)dataRow;
                            positionRow.Position = pos;
                            pos++;
                        }
                        musicLibrary.PlayListTrack.AcceptChanges();
                        musicLibrary.PlayList.AcceptChanges();
                    }
                }

                // A link row is dropped once no track refers to it. The album's own link rows are
                // then dropped once no album refers to them.
                if (trackAlbumArtistRow.GetTrackRows().Length == 0)
                {
                    trackAlbumArtistRow.Delete();
                    musicLibrary.TrackAlbumArtist.AcceptChanges();
                }
                if (trackAlbumGenreRow.GetTrackRows().Length == 0)
                {
                    trackAlbumGenreRow.Delete();
                    musicLibrary.TrackAlbumGenre.AcceptChanges();
                }
                if (albumRow.GetTrackRows().Length == 0)
                {
                    albumRow.Delete();
                    musicLibrary.Album.AcceptChanges();
                }
                if (albumTrackAlbumArtistRow.GetAlbumRows().Length == 0)
                {
                    albumTrackAlbumArtistRow.Delete();
                    musicLibrary.TrackAlbumArtist.AcceptChanges();
                }
                if (albumTrackAlbumGenreRow.GetAlbumRows().Length == 0)
                {
                    albumTrackAlbumGenreRow.Delete();
                    musicLibrary.TrackAlbumGenre.AcceptChanges();
                }
                // The ArtistID check stops the track's artist being handled here when it is the
                // same row as the album artist. That row is then checked only once, just below,
                // and is never deleted twice. The genre checks below follow the same rule.
                if (
                    trackArtistRow.ArtistID != albumArtistRow.ArtistID &&
                    trackArtistRow.GetTrackAlbumArtistRows().Length == 0)
                {
                    trackArtistRow.Delete();
                    musicLibrary.Artist.AcceptChanges();
                }
                if (albumArtistRow.GetTrackAlbumArtistRows().Length == 0)
                {
                    albumArtistRow.Delete();
                    musicLibrary.Artist.AcceptChanges();
                }
                if (
                    trackGenreRow.GenreID != albumGenreRow.GenreID &&
                    trackGenreRow.GetTrackAlbumGenreRows().Length == 0)
                {
                    trackGenreRow.Delete();
                    musicLibrary.Genre.AcceptChanges();
                }
                if (albumGenreRow.GetTrackAlbumGenreRows().Length == 0)
                {
                    albumGenreRow.Delete();
                    musicLibrary.Genre.AcceptChanges();
                }
            }
            catch { }
            // Runs after the catch, so the library is saved even when an exception skipped the
            // rest of the clean-up.
            WriteMusicToXML(true);
        }

        /// <summary>
        /// Returns true only when the file existed and was deleted. A missing file or any error
        /// gives false. Failures while removing folders afterwards are swallowed and do not change
        /// the result.
        /// </summary>
        private bool DeleteFile(string filePath)
        {
            try
            {
                FileInfo fi = new FileInfo(filePath);
                if (fi.Exists == true)
                {
                    DirectoryInfo di = fi.Directory;
                    // A read-only file is reset to Normal first, because FileInfo.Delete fails on
                    // read-only files.
                    if ((File.GetAttributes(fi.FullName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) File.SetAttributes(fi.FullName, FileAttributes.Normal);
                    fi.Delete();
                    // Once a folder holds no more .mp3 or .wma files it is removed with everything
                    // left in it, art included, and its parent goes too if that leaves it empty.
                    // The art is cleared first since its file may be among them.
                    if (di.GetFiles("*.mp3").Length == 0 && di.GetFiles("*.wma").Length == 0)
                    {
                        SetAlbumArt(string.Empty);
                        DirectoryInfo parent = di.Parent;
                        try
                        {
                            di.Delete(true);
                            // The parent is removed only if it has no subfolders and no files. The
                            // non-recursive Delete would fail on anything else.
                            if (parent.GetDirectories().Length == 0 && parent.GetFiles().Length == 0) parent.Delete();
                        }
                        catch { }
                    }
                }
                else return false;
            }
            catch { return false; }
            return true;
        }

        /// <summary>
        /// Writes one Unicode tag to every track file of the album. Each path follows the
        /// portable-drive rule used in RemoveTrack.
        /// </summary>
        private void WriteAttributeForAlbum(int albumID, string attributeName, string attributeValue)
        {
            MusicLibrary.AlbumRow albumRow = musicLibrary.Album.FindByAlbumID(albumID);
            foreach (MusicLibrary.TrackRow trackRow in albumRow.GetTrackRows())
            {
                if (albumRow.PortableDrive == true) SetAttrib(trackRow.URL, 0, attributeName, (UInt16)WMT_ATTR_DATATYPE.UNICODE, attributeValue);
                else SetAttrib(_MusicLibraryLocation + trackRow.URL, 0, attributeName, (UInt16)WMT_ATTR_DATATYPE.UNICODE, attributeValue);
            }
        }

        /// <summary>
        /// Writes the tag to every album linked through the artist's first TrackAlbumArtist row
        /// with AlbumArtist=1.
        /// </summary>
        private void WriteAttributeForArtist(int artistID, string attributeName, string attributeValue)
        {
            // With no such row, [0] throws IndexOutOfRangeException, which this method does not
            // catch.
            MusicLibrary.TrackAlbumArtistRow trackAlbumArtistRow = (MusicLibrary.TrackAlbumArtistRow)musicLibrary.TrackAlbumArtist.Select("ArtistID=" + artistID + " AND AlbumArtist=1")[0];
            foreach (MusicLibrary.AlbumRow albumRow in trackAlbumArtistRow.GetAlbumRows())
            {
                WriteAttributeForAlbum(albumRow.AlbumID, attributeName, attributeValue);
            }
        }
    }
}
