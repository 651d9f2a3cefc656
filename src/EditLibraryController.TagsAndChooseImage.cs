/*
 * Keeps a music library held in a typed dataset in step with user edits, writes text attributes
 * into media file headers, runs an image chooser that browses removable drives for .jpg album art,
 * and loads a portable drive's music and video metadata. Album edits resolve or create artist and
 * genre rows plus their album link rows, repoint the album at the link rows, then delete link,
 * artist and genre rows left with no references. Header writes go WriteHeaderInfo, then SetAttrib,
 * then TranslateAttrib, and only then open a Windows Media metadata editor on the file. The
 * chooser shares _ChooseImageParentDirectory for navigation and _EditMusicShowChooseImage to
 * decide whether hiding it resets the edit dialog. The portable load scans on a background thread
 * and sends each UI change through SingletonApplicationContext.Invoke.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Torrimex.Obdatra.LogicalDiskHelpers;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using Torrimex.Toolkit.LanguageTranslation;
using Torrimex.Toolkit.ExceptionManagement;
using Torrimex.Obdatra.Common;
using Torrimex.Obdatra.Common.UI;
using System.Drawing;
using Torrimex.Obdatra.Data.GlobalData;
using Torrimex.Obdatra.Applications.Entertainment.MediaMetaReader;
using ButtonState = Torrimex.Obdatra.Common.UI.ButtonState;

namespace Torrimex.Obdatra.Applications.Entertainment
{
    public partial class EditLibraryController
    {
        // Update Attrib functions
        private void WriteAttributeForGenre(int genreID, string attributeName, string attributeValue)
        {
            // Takes the first link row for this genre that is flagged as an album genre. Indexing
            // [0] throws IndexOutOfRangeException when the genre has no such row.
            MusicLibrary.TrackAlbumGenreRow trackAlbumGenreRow = (MusicLibrary.TrackAlbumGenreRow)musicLibrary.TrackAlbumGenre.Select("GenreID=" + genreID + " AND AlbumGenre=1")[0];
            // Each album pointing at that genre link row gets the same attribute.
            foreach (MusicLibrary.AlbumRow albumRow in trackAlbumGenreRow.GetAlbumRows())
            {
                WriteAttributeForAlbum(albumRow.AlbumID, attributeName, attributeValue);
            }
        }

        /// <summary>
        /// Returns false when the value cannot be translated or when any editor call throws,
        /// because SetAttrib publishes the exception and does not pass it on.
        /// </summary>
        public Boolean WriteHeaderInfo(string filePath, string attributeName, string attributeValue)
        {
            // Stream number 0 addresses file-level attributes. The type is cast straight back to
            // WMT_ATTR_DATATYPE, and TranslateAttrib must support that type or nothing is written.
            return SetAttrib(filePath, 0, attributeName, (UInt16)WMT_ATTR_DATATYPE.UNICODE, attributeValue);
        }

        /// <summary>
        /// Only the stored names are lowercased, so callers must pass artist and album already in
        /// lowercase or no match is found. An album with no track rows never counts as present.
        /// </summary>
        public Boolean CDInLibrary(string artist, string album)
        {
            foreach (MusicLibrary.AlbumRow albumRow in musicLibrary.Album.Rows)
            {
                if ((albumRow.Name.ToLower() == album ) &&
                    (albumRow.TrackAlbumArtistRow.ArtistRow.ArtistName.ToLower() == artist) &&
                    (albumRow.GetTrackRows().Length > 0))
                    return true;
            }
            return false;
        }

        #region Private IWMHeaderInfo Methodds

        /// <summary>
        /// Converts the value before any file work, so an unsupported type returns false without
        /// opening the file. It then creates an editor, opens the file, sets the attribute through
        /// IWMHeaderInfo3, and flushes and closes. Any exception along the way is published and
        /// reported as false.
        /// </summary>
        private bool SetAttrib(string pwszFileName, UInt16 wStreamNum, string pwszAttribName, UInt16 wAttribType, string pwszAttribValue)
        {
            try
            {
                IWMMetadataEditor MetadataEditor;

                WMT_ATTR_DATATYPE AttribType = (WMT_ATTR_DATATYPE)wAttribType;

                byte[] pbValue;
                int nValueLength;
                // A false result here means the data type has no case in TranslateAttrib.
                if (false == TranslateAttrib(AttribType, pwszAttribValue, out pbValue, out nValueLength))
                {
                    return false;
                }

                WMFSDKFunctions.WMCreateEditor(out MetadataEditor);

                MetadataEditor.Open(pwszFileName);

                IWMHeaderInfo3 HeaderInfo = (IWMHeaderInfo3)MetadataEditor;

                // The call takes the byte count as a ushort, so the int length from
                // TranslateAttrib is narrowed here.
                HeaderInfo.SetAttribute(wStreamNum, pwszAttribName, AttribType, pbValue, (ushort)nValueLength);

                // Flush commits the changed header to the file before the editor is closed.
                MetadataEditor.Flush();
                MetadataEditor.Close();
            }
            catch (Exception ex)
            {
                ExceptionManager.Publish(ex);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Builds the raw byte buffer for one attribute type. Numbers are parsed with Convert, so
        /// text that is not a number or is out of range throws, and SetAttrib catches it.
        /// Buffer.BlockCopy copies the value's in-memory bytes, which puts them in the platform's
        /// native byte order.
        /// </summary>
        private bool TranslateAttrib(WMT_ATTR_DATATYPE AttribDataType, string pwszValue, out byte[] pbValue, out int nValueLength)
        {
            UInt32[] DWordValue;
            UInt16[] WordValue;
            UInt64[] QWordValue;

            switch (AttribDataType)
            {
                case WMT_ATTR_DATATYPE.UNICODE:
                    // Two bytes per UTF-16 char plus two for a terminator. For example, "Rock" has
                    // 4 chars, so (4 + 1) * 2 = 10 bytes: 8 for the text and 2 for the null.
                    nValueLength = (UInt16)((pwszValue.Length + 1) * 2);
                    pbValue = new byte[nValueLength];
                    Buffer.BlockCopy(pwszValue.ToCharArray(), 0, pbValue, 0, pwszValue.Length * 2);
                    // The final two bytes are outside the copied range, so they hold the null
                    // terminator.
                    pbValue[nValueLength - 2] = 0; // Terminate the unicode string
                    pbValue[nValueLength - 1] = 0;
                    break;
                case WMT_ATTR_DATATYPE.DWORD:
                    nValueLength = sizeof(UInt32);
                    DWordValue = new UInt32[1];
                    DWordValue[0] = Convert.ToUInt32(pwszValue);
                    pbValue = new byte[nValueLength];
                    Buffer.BlockCopy(DWordValue, 0, pbValue, 0, nValueLength);
                    break;
                case WMT_ATTR_DATATYPE.WORD:
                    nValueLength = sizeof(UInt16);
                    WordValue = new UInt16[1];
                    WordValue[0] = Convert.ToUInt16(pwszValue);
                    pbValue = new byte[nValueLength];
                    Buffer.BlockCopy(WordValue, 0, pbValue, 0, nValueLength);
                    break;
                case WMT_ATTR_DATATYPE.QWORD:
                    nValueLength = sizeof(UInt64);
                    QWordValue = new UInt64[1];
                    QWordValue[0] = Convert.ToUInt64(pwszValue);
                    pbValue = new byte[nValueLength];
                    Buffer.BlockCopy(QWordValue, 0, pbValue, 0, nValueLength);
                    break;
                // BOOL is stored as a four-byte value forced to 0 or 1. For example, "5" parses to
                // 5 and is stored as 1, and "0" stays 0.
                case WMT_ATTR_DATATYPE.BOOL:
                    nValueLength = sizeof(UInt32);
                    DWordValue = new UInt32[1];
                    DWordValue[0] = Convert.ToUInt32(pwszValue);
                    if (DWordValue[0] != 0)
                    {
                        DWordValue[0] = 1;
                    }
                    pbValue = new byte[nValueLength];
                    Buffer.BlockCopy(DWordValue, 0, pbValue, 0, nValueLength);
                    break;
                // Unsupported types return false with a null buffer and zero length. The out
                // parameters still have to be assigned.
                default:
                    pbValue = null;
                    nValueLength = 0;
                    return false;
            }

            return true;
        }

        #endregion

        /// <summary>
        /// An empty string for any argument leaves that field as it is. Artist and genre names
        /// match exactly and case-sensitively against existing rows. A missing artist or genre gets
        /// a new row, and a missing album-flagged link row gets a new link row. The album is then
        /// pointed at the link row, and the old link row and its artist or genre are deleted once
        /// nothing refers to them. AcceptChanges after each edit leaves no pending changes in the
        /// dataset.
        /// </summary>
        private void UpdateAlbum(int albumID, string albumName, string albumLabel, string albumReleaseDate, string albumArtist, string albumGenre)
        {
            MusicLibrary.AlbumRow albumRow = musicLibrary.Album.FindByAlbumID(albumID);

            // The old link rows and their artist and genre are captured before anything changes,
            // so they can be checked for orphaning after the album is repointed.
            MusicLibrary.TrackAlbumArtistRow oldTrackAlbumArtistRow = albumRow.TrackAlbumArtistRow;
            MusicLibrary.TrackAlbumGenreRow oldTrackAlbumGenreRow = albumRow.TrackAlbumGenreRow;

            MusicLibrary.ArtistRow oldArtistRow = oldTrackAlbumArtistRow.ArtistRow;
            MusicLibrary.GenreRow oldGenreRow = oldTrackAlbumGenreRow.GenreRow;

            Boolean artistExists = false;
            Boolean trackAlbumArtistExists = false;

            int artistID = -1;
            int trackAlbumArtistID = -1;

            if (albumArtist != String.Empty)
            {
                foreach (MusicLibrary.ArtistRow musicArtistRow in musicLibrary.Artist.Rows)
                {
                    if (musicArtistRow.ArtistName == albumArtist)
                    {
                        artistID = musicArtistRow.ArtistID;
                        artistExists = true;

                        // Only a link row flagged AlbumArtist == 1 is reused. A link row for the
                        // same artist without that flag is ignored, and a new one is created
                        // below.
                        foreach (MusicLibrary.TrackAlbumArtistRow musicTrackAlbumArtistRow in musicLibrary.TrackAlbumArtist.Select("ArtistID=" + artistID))
                        {
                            if (musicTrackAlbumArtistRow.AlbumArtist == 1)
                            {
                                trackAlbumArtistID = musicTrackAlbumArtistRow.TrackAlbumArtistID;
                                trackAlbumArtistExists = true;
                                break;
                            }
                        }
                        // Stops at the first artist with this name, so duplicate names resolve to
                        // the earliest row in the table.
                        break;
                    }
                }
                if (!artistExists)
                {
                    MusicLibrary.ArtistRow newArtistRow = musicLibrary.Artist.NewArtistRow();
                    newArtistRow.ArtistName = albumArtist;
                    // The ID is read from the row as NewArtistRow returns it, before the row is
                    // added, and that value is what the new link row below stores.
                    artistID = newArtistRow.ArtistID;
                    musicLibrary.Artist.AddArtistRow(newArtistRow);
                    musicLibrary.Artist.AcceptChanges();
                }
                // This is also reached when the artist already existed but had no album-flagged
                // link row.
                if (!trackAlbumArtistExists)
                {
                    MusicLibrary.TrackAlbumArtistRow newTrackAlbumArtistRow = musicLibrary.TrackAlbumArtist.NewTrackAlbumArtistRow();
                    newTrackAlbumArtistRow.AlbumArtist = 1;
                    newTrackAlbumArtistRow.ArtistID = artistID;
                    trackAlbumArtistID = newTrackAlbumArtistRow.TrackAlbumArtistID;
                    musicLibrary.TrackAlbumArtist.AddTrackAlbumArtistRow(newTrackAlbumArtistRow);
                    musicLibrary.TrackAlbumArtist.AcceptChanges();
                }
            }

            Boolean genreExists = false;
            Boolean trackAlbumGenreExists = false;

            int genreID = -1;
            int trackAlbumGenreID = -1;

            if (albumGenre != String.Empty)
            {
                foreach (MusicLibrary.GenreRow musicGenreRow in musicLibrary.Genre.Rows)
                {
                    if (musicGenreRow.Genre == albumGenre)
                    {
                        genreID = musicGenreRow.GenreID;
                        genreExists = true;

                        // Mirrors the artist lookup: the first genre with this exact name is used,
                        // together with its first album-flagged link row.
                        foreach (MusicLibrary.TrackAlbumGenreRow musicTrackAlbumGenreRow in musicLibrary.TrackAlbumGenre.Select("GenreID=" + genreID))
                        {
                            if (musicTrackAlbumGenreRow.AlbumGenre == 1)
                            {
                                trackAlbumGenreID = musicTrackAlbumGenreRow.TrackAlbumGenreID;
                                trackAlbumGenreExists = true;
                                break;
                            }
                        }
                        break;
                    }
                }
                if (!genreExists)
                {
                    MusicLibrary.GenreRow newGenreRow = musicLibrary.Genre.NewGenreRow();
                    newGenreRow.Genre = albumGenre;
                    genreID = newGenreRow.GenreID;
                    musicLibrary.Genre.AddGenreRow(newGenreRow);
                    musicLibrary.Genre.AcceptChanges();
                }
                if (!trackAlbumGenreExists)
                {
                    MusicLibrary.TrackAlbumGenreRow newTrackAlbumGenreRow = musicLibrary.TrackAlbumGenre.NewTrackAlbumGenreRow();
                    newTrackAlbumGenreRow.AlbumGenre = 1;
                    newTrackAlbumGenreRow.GenreID = genreID;
                    // As with the artist, the link ID is taken from the new row before it is added
                    // to the table.
                    trackAlbumGenreID = newTrackAlbumGenreRow.TrackAlbumGenreID;
                    musicLibrary.TrackAlbumGenre.AddTrackAlbumGenreRow(newTrackAlbumGenreRow);
                    musicLibrary.TrackAlbumGenre.AcceptChanges();
                }
            }

            if (albumName != string.Empty)
            {
                albumRow.Name = albumName;
                // Builds the label as "Name (Artist)" using the album's current artist. For
                // example, album "Blue" by "Joni" becomes "Blue (Joni)". If a new artist is also
                // given, the block below rebuilds it with that name.
                albumRow.PlaylistDisplayByAlbum = albumName + " (" + albumRow.TrackAlbumArtistRow.ArtistRow.ArtistName + ")";
                albumRow.AcceptChanges();
            }
            if (albumLabel != string.Empty)
            {
                albumRow.Label = albumLabel;
                albumRow.AcceptChanges();
            }
            if (albumReleaseDate != string.Empty)
            {
                albumRow.ReleaseDate = albumReleaseDate;
                albumRow.AcceptChanges();
            }
            if (albumArtist != string.Empty)
            {
                // ArtistID holds the TrackAlbumArtist link row's ID, not the artist's own ID. That
                // is why albumRow.TrackAlbumArtistRow resolves through it.
                albumRow.ArtistID = trackAlbumArtistID;
                albumRow.PlaylistDisplayByAlbum = albumRow.Name + " (" + albumArtist + ")";
                albumRow.AcceptChanges();

                // Checked only after repointing, so this album no longer counts toward the old
                // link row. If the new artist is the same as the old one, the album still points
                // at it and nothing is deleted.
                if (oldTrackAlbumArtistRow.GetAlbumRows().Length == 0)
                {
                    oldTrackAlbumArtistRow.Delete();
                    musicLibrary.TrackAlbumArtist.AcceptChanges();

                    // The artist is removed only when no link rows of any kind remain for it.
                    if (oldArtistRow.GetTrackAlbumArtistRows().Length == 0)
                    {
                        oldArtistRow.Delete();
                        musicLibrary.Artist.AcceptChanges();
                    }
                }
            }
            if (albumGenre != String.Empty)
            {
                // As with the artist, GenreID stores the TrackAlbumGenre link row's ID.
                albumRow.GenreID = trackAlbumGenreID;
                albumRow.AcceptChanges();

                // The same orphan cleanup as for the artist: first the link row, then the genre
                // once it has no link rows left.
                if (oldTrackAlbumGenreRow.GetAlbumRows().Length == 0)
                {
                    oldTrackAlbumGenreRow.Delete();
                    musicLibrary.TrackAlbumGenre.AcceptChanges();

                    if (oldGenreRow.GetTrackAlbumGenreRows().Length == 0)
                    {
                        oldGenreRow.Delete();
                        musicLibrary.Genre.AcceptChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Empty URLs leave the stored image paths unchanged. AcceptChanges runs even when neither
        /// path changed.
        /// </summary>
        private void UpdateAlbum(int albumID, string albumArtSmallURL, string albumArtLargeURL)
        {
            MusicLibrary.AlbumRow albumRow = musicLibrary.Album.FindByAlbumID(albumID);

            if (albumArtLargeURL != string.Empty) 
            {
                albumRow.ImageURLLarge = albumArtLargeURL;
            }
            if (albumArtSmallURL != string.Empty) 
            {
                albumRow.ImageURLSmall = albumArtSmallURL;
            }
            albumRow.AcceptChanges();
        }

        private void UpdateTrack(int trackID, string trackTitle)
        {
            // FindByTrackID returns null for an unknown ID, so the assignment below throws a
            // NullReferenceException. The same holds for UpdateArtist and UpdateGenre.
            MusicLibrary.TrackRow trackRow = musicLibrary.Track.FindByTrackID(trackID);
            trackRow.Name = trackTitle;
            trackRow.AcceptChanges();
        }

        /// <summary>
        /// Renames the artist row in place, so every link row and album that refers to it shows the
        /// new name.
        /// </summary>
        private void UpdateArtist(int artistID, string artist)
        {
            MusicLibrary.ArtistRow ArtistRow = musicLibrary.Artist.FindByArtistID(artistID);
            ArtistRow.ArtistName = artist;
            ArtistRow.AcceptChanges();
        }

        private void UpdateGenre(int genreID, string genre)
        {
            MusicLibrary.GenreRow GenreRow = musicLibrary.Genre.FindByGenreID(genreID);
            GenreRow.Genre = genre;
            GenreRow.AcceptChanges();
        }

        #region Edit Music Library Dialog Events

        private void _dialogEditMusicLibrary_VisibleChanged(object sender, EventArgs e)
        {
        }

        #endregion


        #region Dialog ChooseImage Functions
        /// <summary>
        /// Two columns: 10% of the width for a thumbnail and 90% for the name. Navigation and
        /// action buttons start disabled until a folder is shown or a row is selected. Each call
        /// adds another RowSelected handler.
        /// </summary>
        public void InitialiseChooseImageDialog()
        {
            float[] colRatios = { 0.1f, 0.9f };
            _dialogChooseImage.GridInitialise(2, 45, colRatios);
            _dialogChooseImage.DialogMenu.GetButton("MainPanel", "btnGetParent").State = ButtonState.Disabled;
            _dialogChooseImage.DialogMenu.GetButton("MainPanel", "btnSetImage").State = ButtonState.Disabled;
            _dialogChooseImage.DialogMenu.GetButton("MainPanel", "btnMoveDown").State = ButtonState.Disabled;

            _dialogChooseImage.DialogTitle = LT.Get("Select Image File");
            _dialogChooseImage.GridRowSelected += new GridRowClickedEventHandler(_dialogChooseImage_Grid_RowSelected);
        }

        public ArrayList GetChooseImageMenuDelegates()
        {
            // Each call builds a new list of new delegate instances, in the order return, parent,
            // set image, expand.
            ArrayList multiChangedDelegates = new ArrayList();
            multiChangedDelegates.Add(new MultiChangedEventHandler(DoReturnFromChooseImage));
            multiChangedDelegates.Add(new MultiChangedEventHandler(DoDialogChooseImage_GetParentDirectory));
            multiChangedDelegates.Add(new MultiChangedEventHandler(DoDialogChooseImage_SetImage));
            multiChangedDelegates.Add(new MultiChangedEventHandler(DoDialogChooseImage_ExpandDirectory));
            return multiChangedDelegates;
        }

        /// <summary>
        /// Row codes are full paths or drive strings set by DisplayImageFiles and
        /// DisplayRootOfPortable. A code not ending in .jpg is treated as a directory and listed. A
        /// .jpg enables Set Image. With no selection, Set Image is disabled.
        /// </summary>
        private void DoDialogChooseImage_ExpandDirectory(object sender, MultiChangedEventArgs e)
        {
            if (_dialogChooseImage == null) { return; }
            string[] selections = _dialogChooseImage.GridSelectedRowCodes();
            if (selections.Length > 0)
            {
                string fileName = selections[0];
                if (!fileName.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
                {
                    _dialogChooseImage.DialogMenu.GetButton("MainPanel", "btnSetImage").State = ButtonState.Disabled;
                    _dialogChooseImage.DialogMenu.GetButton("MainPanel", "btnMoveDown").State = ButtonState.Disabled;
                    // A path that cannot be listed leaves an empty grid, because DisplayImageFiles
                    // swallows errors from the listing.
                    DisplayImageFiles(new DirectoryInfo(fileName));
                }
                else
                {
                    _dialogChooseImage.DialogMenu.GetButton("MainPanel", "btnSetImage").State = ButtonState.Normal;
                }
            }
            else
            {
                _dialogChooseImage.DialogMenu.GetButton("MainPanel", "btnSetImage").State = ButtonState.Disabled;
            }
        }
        
        private void _dialogChooseImage_Grid_RowSelected(object sender, GridRowSelectedEventArgs e)
        {
            if (_dialogChooseImage == null) { return; }
            string[] selections = _dialogChooseImage.GridSelectedRowCodes();
            // A directory or drive row enables Move Down, which opens it through
            // DoDialogChooseImage_ExpandDirectory. A .jpg row enables Set Image and disables Move
            // Down.
            if (selections.Length > 0 && !selections[0].EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
            {
                _dialogChooseImage.DialogMenu.GetButton("MainPanel", "btnMoveDown").State = ButtonState.Normal;
            }
            else
            {
                _dialogChooseImage.DialogMenu.GetButton("MainPanel", "btnSetImage").State = ButtonState.Normal;
                _dialogChooseImage.DialogMenu.GetButton("MainPanel", "btnMoveDown").State = ButtonState.Disabled;
            }
        }

        public void DoDialogChooseImage_GetParentDirectory (object sender, MultiChangedEventArgs e)
        {
            if (_dialogChooseImage == null) { return; }
            // A null parent means the current folder is a drive root, or nothing has been opened
            // yet, so Back shows the drive list.
            if (_ChooseImageParentDirectory != null)
            {
                DisplayImageFiles(_ChooseImageParentDirectory);
            }
            else
            {
                DisplayRootOfPortable();
            }
        }

        /// <summary>
        /// Copies the selected .jpg over both the large and the small image file of the album being
        /// edited. The same source file is used for both. Each copy has its own try, so a failure
        /// on one still attempts the other. Afterwards the edit dialog shows the new art, a library
        /// change event is published, and the panes switch back.
        /// </summary>
        public void DoDialogChooseImage_SetImage (object sender, MultiChangedEventArgs e)
        {
            if (_dialogChooseImage == null) { return; }

            string destAlbumArtLarge = String.Empty;
            string destAlbumArtSmall = String.Empty;

            string[] selections = _dialogChooseImage.GridSelectedRowCodes();
            if (selections.Length > 0)
            {
                string fileName = selections[0];
                if (fileName.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase))
                {
                    _dialogEditMusicLibrary.AlbumArt = string.Empty;

                    _dialogChooseImage.GridDeleteAllRows();

                    FileInfo fileInfo = new FileInfo(fileName);
                    // _currentModifyDialogID must name an existing album, or albumRow is null and
                    // the next line throws.
                    MusicLibrary.AlbumRow albumRow = musicLibrary.Album.FindByAlbumID(_currentModifyDialogID);

                    // The stored image URLs are joined directly onto the library location. They
                    // must therefore be relative paths whose separators fit that location's
                    // ending.
                    FileInfo destFileLarge = new FileInfo(_MusicLibraryLocation + albumRow.ImageURLLarge);
                    FileInfo destFileSmall = new FileInfo(_MusicLibraryLocation + albumRow.ImageURLSmall);

                    destAlbumArtLarge = destFileLarge.FullName;
                    destAlbumArtSmall = destFileSmall.FullName;

                    try
                    {
                        fileInfo.CopyTo(destAlbumArtLarge, true);
                    }
                    catch (Exception exception)
                    {
                        ExceptionManager.Publish(exception);
                    }
                    try
                    {
                        fileInfo.CopyTo(destAlbumArtSmall, true);
                    }
                    catch (Exception exception)
                    {
                        ExceptionManager.Publish(exception);
                    }

                    _dialogEditMusicLibrary.AlbumArt = destAlbumArtLarge;
                    
                    // Cleared before the chooser is hidden, so _dialogChooseImage_VisibleChanged
                    // does not reset the edit dialog and discard the new art.
                    _EditMusicShowChooseImage = false;

                    EventMediatorFacade.Publish(new MusicLibraryChangedEventArgs(string.Empty));
                    OnShowBusyPane(new ShowBusyPaneEventArgs(_dialogEditMusicLibrary.Key, _dialogChooseImage.Key, "ReturnFromSelectImage"));
                }
            }

        }

        public void DoReturnFromChooseImage(object sender, MultiChangedEventArgs e)
        {
            if (_dialogEditMusicLibrary == null) { return; }
            if (_dialogChooseImage == null) { return; }
            // Clearing the flag here also keeps the edit dialog's state when the user leaves
            // without choosing an image.
            _EditMusicShowChooseImage = false;
            OnShowBusyPane(new ShowBusyPaneEventArgs(_dialogEditMusicLibrary.Key, _dialogChooseImage.Key, "ReturnFromSelectImage"));
        }

        public void DisplayRootOfPortable()
        {
            _dialogChooseImage.GridDeleteAllRows();
            string[] rowData = new string[2] { "", "" };
            // Each drive string is used as both the row code and the displayed name, so expanding
            // a row opens a DirectoryInfo on the drive itself.
            foreach (string drive in RemovableDriveHelper.Instance.RemovableDrivesAsArray)
            {
                rowData[0] = ""; rowData[1] = drive;
                _dialogChooseImage.GridAddRow(drive, rowData, true);
            }
            _dialogChooseImage.GridScrollToTop();
            // The drive list is the top level, so Back is disabled.
            _dialogChooseImage.DialogMenu.GetButton("MainPanel", "btnGetParent").State = ButtonState.Disabled;
        }

        /// <summary>
        /// Lists subdirectories first, then .jpg files. Every row's code is the item's full path.
        /// Any exception from the listing is swallowed, which can leave a partly filled grid. The
        /// action buttons are then disabled because the grid's selection has been rebuilt.
        /// </summary>
        private void DisplayImageFiles(DirectoryInfo dir)
        {
            int rowCount = 0;
            _dialogChooseImage.DialogMenu.GetButton("MainPanel", "btnGetParent").State = ButtonState.Normal;

            // The parent is stored before listing so Back works even if the listing fails part
            // way. A removable drive's root has none, so Back returns to the list of drives.
            _ChooseImageParentDirectory = RemovableDriveHelper.Instance.RemovableDrivesAsArray.Any(d => d.TrimEnd(Path.DirectorySeparatorChar) == dir.FullName.TrimEnd(Path.DirectorySeparatorChar)) ? null : dir.Parent;

            _dialogChooseImage.GridDeleteAllRows();

            string[] rowData = new string[2];
            try
            {
                foreach (DirectoryInfo childDir in dir.GetDirectories())
                {
                    rowData[0] = ""; rowData[1] = childDir.Name;
                    _dialogChooseImage.GridAddRow(childDir.FullName, rowData, true);
                    rowCount++;
                }

                // rowCount already includes the directories, so it equals this file's row index.
                // For example, with 3 subdirectories the first image lands in row 3 and its
                // thumbnail is set on row 3, column 0.
                foreach (FileInfo file in dir.GetFiles("*.jpg"))
                {
                    rowData[0] = ""; rowData[1] = file.Name;
                    _dialogChooseImage.GridAddRow(file.FullName, rowData, true);
                    _dialogChooseImage.GridSetCellImage(rowCount, 0, file.FullName, false);
                    rowCount++;
                }
                
                _dialogChooseImage.GridScrollToTop();
            }
            catch
            {
            }

            _dialogChooseImage.DialogMenu.GetButton("MainPanel", "btnSetImage").State = ButtonState.Disabled;
            _dialogChooseImage.DialogMenu.GetButton("MainPanel", "btnMoveDown").State = ButtonState.Disabled;
        }

        private void _dialogChooseImage_VisibleChanged(object sender, EventArgs e)
        {
            if (_dialogChooseImage == null) { return; }
            if (_dialogEditMusicLibrary == null) { return; }

            // Reset only happens when the chooser is hidden while the flag is still set, meaning
            // it closed by some route other than Set Image or Return. The edit dialog then drops
            // its current album, clears its fields, reloads the library list and clears the art.
            if (!_dialogChooseImage.Visible)
            {
                if (_EditMusicShowChooseImage == true)
                {
                    _EditMusicShowChooseImage = false;

                    _currentModifyDialogID = -1;
                    ResetTextBoxes();
                    ModifyFileDialogPopulateLibrary();

                    SetAlbumArt(string.Empty);
                }
            }
        }
        #endregion

        #region Dialog SelectPortableDrive Functions
                
        public System.Collections.ArrayList GetSelectPortableDriveMenuDelegates()
        {
            // Each call returns a new list of two handlers: return first, then drive selection.
            ArrayList multiChangedDelegates = new ArrayList();
            multiChangedDelegates.Add(new MultiChangedEventHandler(DoReturnFromSelectDrive));
            multiChangedDelegates.Add(new MultiChangedEventHandler(DoSelectDrive));
            return multiChangedDelegates;
        }

        #endregion

        #region Dialog Copy From Portable

        public ArrayList GetCopyToPortableMenuDelegates()
        {
            // Each call returns a new list of seven handlers, in the order added here.
            ArrayList multiChangedDelegates = new ArrayList();
            multiChangedDelegates.Add(new MultiChangedEventHandler(DoReturnFromPortableDialog));
            multiChangedDelegates.Add(new MultiChangedEventHandler(DoPortableViewBy));
            multiChangedDelegates.Add(new MultiChangedEventHandler(DoPortableAddToLibrary));
            multiChangedDelegates.Add(new MultiChangedEventHandler(DoPortableAddToPortable));
            multiChangedDelegates.Add(new MultiChangedEventHandler(DoPortableSynchronise));
            multiChangedDelegates.Add(new MultiChangedEventHandler(PromptDeleteSelected));
            multiChangedDelegates.Add(new MultiChangedEventHandler(PromptDeleteAll));
            return multiChangedDelegates;
        }

        public void InitialisePortableDriveDialog()
        {
            MultiButton multiButton = _dialogCopyFromPortable.DialogMenu.GetButton("btnViewBy");
            multiButton.AdditionalButtonText = LT.Get("Album");
            // View By starts on its first child, labelled Album. Transfer and delete buttons stay
            // disabled until the dialog enables them.
            multiButton.CurrentSelectedChildIndex = 0;
            _dialogCopyFromPortable.DialogMenu.GetButton("btnAddToLibrary").State = ButtonState.Disabled;
            _dialogCopyFromPortable.DialogMenu.GetButton("btnAddToPortable").State = ButtonState.Disabled;
            _dialogCopyFromPortable.DialogMenu.GetButton("btnDeleteSelected").State = ButtonState.Disabled;
            _dialogCopyFromPortable.DialogMenu.GetButton("btnDeleteAll").State = ButtonState.Disabled;

            _dialogCopyFromPortable.DialogTitle = LT.Get("Transfer media files to or from your library");
            _dialogCopyFromPortable.TreeLabelLeftText = LT.Get("Portable Drive");
            _dialogCopyFromPortable.TreeLabelRightText = LT.Get("Media Library");
        }

        /// <summary>
        /// Scanning runs off the UI thread. IsBackground keeps the thread from holding the process
        /// open. The flag is boxed and unpacked in SetLoadFromPortableThread.
        /// </summary>
        public void LoadFromPortable(bool showDialog)
        {
            Thread LoadFromPortableThread = new Thread(new ParameterizedThreadStart(SetLoadFromPortableThread));
            LoadFromPortableThread.Name = "LoadFromPortableThread";
            LoadFromPortableThread.IsBackground = true;
            LoadFromPortableThread.Start(showDialog);
        }

        private void SetLoadFromPortableThread(Object state)
        {
            ThreadMonitor.LogThreadID(Thread.CurrentThread);
            // Returns before any pane switch when the portable dialog does not exist.
            if (_dialogCopyFromPortable == null) { return; }

            Boolean showDialog = (Boolean)state;
            if (showDialog)
            {
                // Brings up the busy pane in place of the portable dialog while the scan runs. The
                // switch is reversed once loading ends.
                SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(this.OnShowBusyPane), true, new ShowBusyPaneEventArgs(_dialogBusy.Key, _dialogCopyFromPortable.Key, "LoadFromPortable"));
            }

            // The button belongs to the UI thread, so its state is set through Invoke too.
            SingletonApplicationContext.Invoke(new MethodInvoker(delegate
            {
                // An empty drive root disables Synchronise, and any other value enables it.
                if (_PortableDriveRoot == string.Empty)
                {
                    _dialogCopyFromPortable.DialogMenu.GetButton("MainPanel", "btnSynchronise").State = ButtonState.Disabled;
                }
                else
                {
                    _dialogCopyFromPortable.DialogMenu.GetButton("MainPanel", "btnSynchronise").State = ButtonState.Normal;
                }
            }));

            MetaDataReader metaDataReader = new MetaDataReader();
            // A fresh reader is used for each load. Its attribute set is cleared so only this
            // scan's rows are read below.
            metaDataReader.dsAttributes.Clear();

            if (_PortableDriveMusic != string.Empty)
            {
                DirectoryInfo musicRootDirectory = new DirectoryInfo(_PortableDriveMusic);
                if (musicRootDirectory.Exists)
                {
                    // Music and video are read by separate calls into the same dsAttributes table,
                    // so rows from both scans are combined there.
                    metaDataReader.ReadFromDrive(musicRootDirectory, null);
                }
            }

            if (_PortableDriveVideo != string.Empty)
            {
                DirectoryInfo videoRootDirectory = new DirectoryInfo(_PortableDriveVideo);
                if (videoRootDirectory.Exists)
                {
                    metaDataReader.ReadFromDrive(null, videoRootDirectory);
                }
            }

            // _dsPortable is rebuilt from scratch, so each load replaces the previous drive
            // contents.
            _dsPortable.Clear();
            foreach(DataRow dataRow in metaDataReader.dsAttributes.Tables[0].Rows)
            {
                // The casts require the MusicFile column to be bool, TrackNumber int and Duration
                // double. A DBNull or other type throws.
                if ((bool)dataRow["MusicFile"])
                {
                    int genreID;
                    int artistID;
                    int albumID;
                    int trackID;

                    // Order matters: genre and artist IDs come first because the album needs both,
                    // and the track needs all three.
                    AddGenreToPortableDrive(dataRow["Genre"].ToString(), out genreID);
                    AddArtistToPortableDrive(dataRow["Artist"].ToString(), out artistID);
                    AddAlbumToPortableDrive(dataRow["Album"].ToString(), dataRow["Year"].ToString(), artistID, genreID, dataRow["Publisher"].ToString(), dataRow["ImageFilePathSmall"].ToString(), dataRow["ImageFilePathLarge"].ToString(), dataRow["Artist"].ToString(), out albumID);
                    AddTrackToPortableDrive(genreID, albumID, artistID, (int)dataRow["TrackNumber"], dataRow["Title"].ToString(), dataRow["Length"].ToString(), dataRow["FilePath"].ToString(), (double)dataRow["Duration"], "", out trackID);
                }
                else
                {
                    // Videos are dated with the current date, not a date from the file.
                    AddVideoToPortableList(dataRow["Author"].ToString(), dataRow["Title"].ToString(), Torrimex.Obdatra.Common.DateTimeProvider.NSDateTime.Instance.Now.ToShortDateString(), dataRow["FilePath"].ToString());
                }
            }

            // The tree is built on the UI thread only after every row has been added to
            // _dsPortable.
            SingletonApplicationContext.Invoke(new OnPopulatePortableTree(PopulatePortableTree));


            if (showDialog)
            {
                // Swaps the busy pane back out for the portable dialog, the reverse of the earlier
                // switch.
                SingletonApplicationContext.Invoke(new OnShowBusyPaneDelegate(this.OnShowBusyPane), true, new ShowBusyPaneEventArgs(_dialogCopyFromPortable.Key, _dialogBusy.Key, "LoadFromPortable"));
            }
        }
        #endregion

    }
}
