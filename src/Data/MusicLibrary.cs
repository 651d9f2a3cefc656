/*
 * Typed data set of nine tables for albums, tracks, artists, genres, two link tables, playlists,
 * playlist entries and videos, built on DataTableBase and DataRowBase. The constructor adds every
 * table and then nine relations. The names of those relations are the strings the row classes pass
 * to Parent and Children, so rows find their parents and children by those names. Artists and
 * genres reach albums and tracks only through the TrackAlbumArtist and TrackAlbumGenre link
 * tables, whose keys the ArtistID and GenreID columns of Album and Track hold. Videos stand alone.
 */
using System;
using System.Data;
using System.IO;

namespace Torrimex.Obdatra.Data.GlobalData
{
    /// <summary>
    /// Typed data set of a music or video library (or a portable drive's catalogue), kept as plain
    /// XML. Every relation is a foreign key whose delete cascades to the child rows.
    /// </summary>
    public class MusicLibrary : DataSet
    {
        #region Fields
        /// <summary>
        /// Each field keeps its typed table, so the properties below return it without a lookup by
        /// name in Tables.
        /// </summary>
        private AlbumDataTable _album;
        private TrackDataTable _track;
        private ArtistDataTable _artist;
        private GenreDataTable _genre;
        private TrackAlbumArtistDataTable _trackAlbumArtist;
        private TrackAlbumGenreDataTable _trackAlbumGenre;
        private PlayListDataTable _playList;
        private PlayListTrackDataTable _playListTrack;
        private VideoDataTable _video;
        #endregion

        public MusicLibrary()
        {
            this.DataSetName = "MusicLibrary";
            // Tables are added before any relation, since Relate looks both tables up by name in
            // Tables, and a name not yet added gives null there.
            this._album = this.AddTable(new AlbumDataTable());
            this._track = this.AddTable(new TrackDataTable());
            this._artist = this.AddTable(new ArtistDataTable());
            this._genre = this.AddTable(new GenreDataTable());
            this._trackAlbumArtist = this.AddTable(new TrackAlbumArtistDataTable());
            this._trackAlbumGenre = this.AddTable(new TrackAlbumGenreDataTable());
            this._playList = this.AddTable(new PlayListDataTable());
            this._playListTrack = this.AddTable(new PlayListTrackDataTable());
            this._video = this.AddTable(new VideoDataTable());

            // Arguments read as parent table, child table, child column; this call relates
            // Album.AlbumID to Track.AlbumID as Album_Track, the name TrackRow.AlbumRow and
            // AlbumRow.GetTrackRows use.
            this.Relate("Album", "Track", "AlbumID");
            // Album.ArtistID refers to TrackAlbumArtist.TrackAlbumArtistID, not to
            // Artist.ArtistID; the artist is one step further on, through Artist_TrackAlbumArtist.
            this.Relate("TrackAlbumArtist", "Album", "ArtistID");
            this.Relate("TrackAlbumArtist", "Track", "ArtistID");
            this.Relate("TrackAlbumGenre", "Album", "GenreID");
            this.Relate("TrackAlbumGenre", "Track", "GenreID");
            // Deletes chain through these relations. Removing an Artist row removes its
            // TrackAlbumArtist rows, then the albums and tracks linked to them, then the tracks of
            // those albums, and then every PlayListTrack row pointing at a removed track.
            this.Relate("Artist", "TrackAlbumArtist", "ArtistID");
            this.Relate("Genre", "TrackAlbumGenre", "GenreID");
            // PlayList has no remove method here, but a PlayList row deleted through the base
            // DataTable still cascades to its PlayListTrack rows.
            this.Relate("PlayList", "PlayListTrack", "PlayListID");
            // A null child value passes each foreign key, but a non-null one with no matching
            // parent key makes the add throw InvalidConstraintException, so parents go in before
            // their children.
            this.Relate("Track", "PlayListTrack", "TrackID");
        }

        #region Tables
        public AlbumDataTable Album { get { return this._album; } }
        public TrackDataTable Track { get { return this._track; } }
        public ArtistDataTable Artist { get { return this._artist; } }
        public GenreDataTable Genre { get { return this._genre; } }
        public TrackAlbumArtistDataTable TrackAlbumArtist { get { return this._trackAlbumArtist; } }
        public TrackAlbumGenreDataTable TrackAlbumGenre { get { return this._trackAlbumGenre; } }
        public PlayListDataTable PlayList { get { return this._playList; } }
        public PlayListTrackDataTable PlayListTrack { get { return this._playListTrack; } }
        public VideoDataTable Video { get { return this._video; } }
        #endregion

        /// <summary>
        /// Reads the library through a file stream: DataSet.ReadXml(string) takes the name as a
        /// URI, which loses the server of a \\server\share path.
        /// </summary>
        public new XmlReadMode ReadXml(string fileName)
        {
            // FileMode.Open makes a missing file throw FileNotFoundException rather than give an
            // empty library; the using block closes the stream even when reading throws.
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                // Binds to DataSet.ReadXml(Stream), which returns the XmlReadMode used. Because
                // this method hides rather than overrides, a call through a reference typed as
                // DataSet reaches the base ReadXml(string) instead.
                return this.ReadXml(stream);
            }
        }

        /// <summary>
        /// Returns its argument, so the constructor adds a table and keeps it in its field in one
        /// statement; a second table with the same name would make Tables.Add throw
        /// DuplicateNameException.
        /// </summary>
        private T AddTable<T>(T table) where T : DataTable
        {
            this.Tables.Add(table);
            return table;
        }

        /// <summary>
        /// Adds the relation "Parent_Child" from the parent's key to the child's column; the
        /// foreign key it creates cascades deletes.
        /// </summary>
        private void Relate(string parent, string child, string childColumn)
        {
            // PrimaryKey[0] is the single key column DataTableBase sets on every table. This
            // overload of Relations.Add also creates the foreign key constraint on the child
            // column, and a relation name used twice throws.
            this.Relations.Add(parent + "_" + child, this.Tables[parent].PrimaryKey[0],
                this.Tables[child].Columns[childColumn]);
        }

        #region Album
        public class AlbumDataTable : DataTableBase<AlbumRow>
        {
            /// <summary>
            /// NewAlbumRow already carries the next AlbumID: in an empty table the first call gets
            /// 1 and the next gets 2, even if the first row is never added.
            /// </summary>
            internal AlbumDataTable() : base("Album", "AlbumID", typeof(int))
            {
                this.AddColumns(typeof(string), "Name");
                // ArtistID and GenreID have no default and stay null until set; reading those
                // properties before then throws InvalidCastException, because Get casts DBNull to
                // int.
                this.AddColumns(typeof(int), "ArtistID", "GenreID");
                this.AddColumns(typeof(string), "Label", "ReleaseDate", "ImageURLSmall", "ImageURLLarge", "PlaylistDisplayByAlbum");
                // A row that never sets PortableDrive reads false.
                this.AddColumns(typeof(bool), "PortableDrive");
            }

            public AlbumRow NewAlbumRow() { return this.NewTypedRow(); }
            public void AddAlbumRow(AlbumRow row) { this.Rows.Add(row); }
            /// <summary>
            /// Rows.Remove deletes the row at once, leaving no pending delete for RejectChanges,
            /// and the delete cascades to the album's tracks.
            /// </summary>
            public void RemoveAlbumRow(AlbumRow row) { this.Rows.Remove(row); }
            /// <summary>
            /// Returns null when no album has that ID.
            /// </summary>
            public AlbumRow FindByAlbumID(int albumID) { return this.FindRow(albumID); }
        }

        public class AlbumRow : DataRowBase
        {
            internal AlbumRow(DataRowBuilder builder) : base(builder) { }

            public int AlbumID { get { return this.Get<int>("AlbumID"); } set { this["AlbumID"] = value; } }
            public string Name { get { return this.Get<string>("Name"); } set { this["Name"] = value; } }
            /// <summary>A TrackAlbumArtistID (album level).</summary>
            public int ArtistID { get { return this.Get<int>("ArtistID"); } set { this["ArtistID"] = value; } }
            /// <summary>A TrackAlbumGenreID (album level).</summary>
            public int GenreID { get { return this.Get<int>("GenreID"); } set { this["GenreID"] = value; } }
            public string Label { get { return this.Get<string>("Label"); } set { this["Label"] = value; } }
            /// <summary>
            /// ReleaseDate is text, so it is kept and compared exactly as written.
            /// </summary>
            public string ReleaseDate { get { return this.Get<string>("ReleaseDate"); } set { this["ReleaseDate"] = value; } }
            public string ImageURLSmall { get { return this.Get<string>("ImageURLSmall"); } set { this["ImageURLSmall"] = value; } }
            public string ImageURLLarge { get { return this.Get<string>("ImageURLLarge"); } set { this["ImageURLLarge"] = value; } }
            public string PlaylistDisplayByAlbum { get { return this.Get<string>("PlaylistDisplayByAlbum"); } set { this["PlaylistDisplayByAlbum"] = value; } }
            public bool PortableDrive { get { return this.Get<bool>("PortableDrive"); } set { this["PortableDrive"] = value; } }

            /// <summary>
            /// Null while ArtistID is null, since GetParentRow finds no parent for a null key.
            /// </summary>
            public TrackAlbumArtistRow TrackAlbumArtistRow { get { return this.Parent<TrackAlbumArtistRow>("TrackAlbumArtist_Album"); } }
            public TrackAlbumGenreRow TrackAlbumGenreRow { get { return this.Parent<TrackAlbumGenreRow>("TrackAlbumGenre_Album"); } }
            /// <summary>
            /// Tracks whose AlbumID equals this AlbumID; an empty array when the album has none.
            /// </summary>
            public TrackRow[] GetTrackRows() { return this.Children<TrackRow>("Album_Track"); }
        }
        #endregion

        #region Track
        public class TrackDataTable : DataTableBase<TrackRow>
        {
            internal TrackDataTable() : base("Track", "TrackID", typeof(int))
            {
                // A track whose AlbumID is null passes the Album_Track foreign key, so it can
                // exist without an album.
                this.AddColumns(typeof(int), "AlbumID", "ArtistID", "GenreID");
                this.AddColumns(typeof(string), "Name");
                this.AddColumns(typeof(int), "Number");
                // Length is text and Duration a double in separate columns; setting one leaves the
                // other as it was.
                this.AddColumns(typeof(string), "Length");
                this.AddColumns(typeof(double), "Duration");
                this.AddColumns(typeof(string), "URL", "CDDBID", "Status");
            }

            public TrackRow NewTrackRow() { return this.NewTypedRow(); }
            public void AddTrackRow(TrackRow row) { this.Rows.Add(row); }
            /// <summary>
            /// Also removes the track's PlayListTrack rows through Track_PlayListTrack; a
            /// playlist's Tracks column is plain data and the cascade does not change it.
            /// </summary>
            public void RemoveTrackRow(TrackRow row) { this.Rows.Remove(row); }
            public TrackRow FindByTrackID(int trackID) { return this.FindRow(trackID); }
        }

        public class TrackRow : DataRowBase
        {
            internal TrackRow(DataRowBuilder builder) : base(builder) { }

            public int TrackID { get { return this.Get<int>("TrackID"); } set { this["TrackID"] = value; } }
            public int AlbumID { get { return this.Get<int>("AlbumID"); } set { this["AlbumID"] = value; } }
            /// <summary>A TrackAlbumArtistID (track level).</summary>
            public int ArtistID { get { return this.Get<int>("ArtistID"); } set { this["ArtistID"] = value; } }
            /// <summary>A TrackAlbumGenreID (track level).</summary>
            public int GenreID { get { return this.Get<int>("GenreID"); } set { this["GenreID"] = value; } }
            public string Name { get { return this.Get<string>("Name"); } set { this["Name"] = value; } }
            public int Number { get { return this.Get<int>("Number"); } set { this["Number"] = value; } }
            public string Length { get { return this.Get<string>("Length"); } set { this["Length"] = value; } }
            /// <summary>
            /// Throws InvalidCastException when Duration was never set, since the column has no
            /// default.
            /// </summary>
            public double Duration { get { return this.Get<double>("Duration"); } set { this["Duration"] = value; } }
            public string URL { get { return this.Get<string>("URL"); } set { this["URL"] = value; } }
            public string CDDBID { get { return this.Get<string>("CDDBID"); } set { this["CDDBID"] = value; } }
            public string Status { get { return this.Get<string>("Status"); } set { this["Status"] = value; } }

            public AlbumRow AlbumRow { get { return this.Parent<AlbumRow>("Album_Track"); } }
            public TrackAlbumArtistRow TrackAlbumArtistRow { get { return this.Parent<TrackAlbumArtistRow>("TrackAlbumArtist_Track"); } }
            public TrackAlbumGenreRow TrackAlbumGenreRow { get { return this.Parent<TrackAlbumGenreRow>("TrackAlbumGenre_Track"); } }
            /// <summary>
            /// Each playlist entry naming this track; a track placed twice in one playlist gives
            /// two rows.
            /// </summary>
            public PlayListTrackRow[] GetPlayListTrackRows() { return this.Children<PlayListTrackRow>("Track_PlayListTrack"); }
        }
        #endregion

        #region Artist and Genre
        public class ArtistDataTable : DataTableBase<ArtistRow>
        {
            /// <summary>
            /// Artist and genre keys count up like the other int keys; their name columns default
            /// to empty text.
            /// </summary>
            internal ArtistDataTable() : base("Artist", "ArtistID", typeof(int))
            {
                this.AddColumns(typeof(string), "ArtistName");
            }

            public ArtistRow NewArtistRow() { return this.NewTypedRow(); }
            public void AddArtistRow(ArtistRow row) { this.Rows.Add(row); }
            public void RemoveArtistRow(ArtistRow row) { this.Rows.Remove(row); }
            public ArtistRow FindByArtistID(int artistID) { return this.FindRow(artistID); }
        }

        public class ArtistRow : DataRowBase
        {
            internal ArtistRow(DataRowBuilder builder) : base(builder) { }

            public int ArtistID { get { return this.Get<int>("ArtistID"); } set { this["ArtistID"] = value; } }
            public string ArtistName { get { return this.Get<string>("ArtistName"); } set { this["ArtistName"] = value; } }

            /// <summary>
            /// These are link rows, not albums or tracks; GetAlbumRows or GetTrackRows on each link
            /// reaches those.
            /// </summary>
            public TrackAlbumArtistRow[] GetTrackAlbumArtistRows() { return this.Children<TrackAlbumArtistRow>("Artist_TrackAlbumArtist"); }
        }

        public class GenreDataTable : DataTableBase<GenreRow>
        {
            internal GenreDataTable() : base("Genre", "GenreID", typeof(int))
            {
                // The column shares the table's name, so in the XML each Genre element holds a
                // Genre child element.
                this.AddColumns(typeof(string), "Genre");
            }

            public GenreRow NewGenreRow() { return this.NewTypedRow(); }
            public void AddGenreRow(GenreRow row) { this.Rows.Add(row); }
            public void RemoveGenreRow(GenreRow row) { this.Rows.Remove(row); }
            public GenreRow FindByGenreID(int genreID) { return this.FindRow(genreID); }
        }

        public class GenreRow : DataRowBase
        {
            internal GenreRow(DataRowBuilder builder) : base(builder) { }

            public int GenreID { get { return this.Get<int>("GenreID"); } set { this["GenreID"] = value; } }
            public string Genre { get { return this.Get<string>("Genre"); } set { this["Genre"] = value; } }

            public TrackAlbumGenreRow[] GetTrackAlbumGenreRows() { return this.Children<TrackAlbumGenreRow>("Genre_TrackAlbumGenre"); }
        }
        #endregion

        #region Album and track links to artists and genres
        /// <summary>
        /// Links an artist to albums (AlbumArtist 1) or to tracks (AlbumArtist 0).
        /// </summary>
        public class TrackAlbumArtistDataTable : DataTableBase<TrackAlbumArtistRow>
        {
            /// <summary>
            /// The album and the track relations both start at this key, so one link row can have
            /// album and track children at once; no relation reads AlbumArtist.
            /// </summary>
            internal TrackAlbumArtistDataTable() : base("TrackAlbumArtist", "TrackAlbumArtistID", typeof(int))
            {
                this.AddColumns(typeof(int), "ArtistID");
                // AlbumArtist has no default and stays null until set; the property then throws
                // InvalidCastException.
                this.AddColumns(typeof(short), "AlbumArtist");
            }

            public TrackAlbumArtistRow NewTrackAlbumArtistRow() { return this.NewTypedRow(); }
            public void AddTrackAlbumArtistRow(TrackAlbumArtistRow row) { this.Rows.Add(row); }
            public void RemoveTrackAlbumArtistRow(TrackAlbumArtistRow row) { this.Rows.Remove(row); }
            public TrackAlbumArtistRow FindByTrackAlbumArtistID(int trackAlbumArtistID) { return this.FindRow(trackAlbumArtistID); }
        }

        public class TrackAlbumArtistRow : DataRowBase
        {
            internal TrackAlbumArtistRow(DataRowBuilder builder) : base(builder) { }

            public int TrackAlbumArtistID { get { return this.Get<int>("TrackAlbumArtistID"); } set { this["TrackAlbumArtistID"] = value; } }
            public int ArtistID { get { return this.Get<int>("ArtistID"); } set { this["ArtistID"] = value; } }
            public short AlbumArtist { get { return this.Get<short>("AlbumArtist"); } set { this["AlbumArtist"] = value; } }

            public ArtistRow ArtistRow { get { return this.Parent<ArtistRow>("Artist_TrackAlbumArtist"); } }
            public AlbumRow[] GetAlbumRows() { return this.Children<AlbumRow>("TrackAlbumArtist_Album"); }
            public TrackRow[] GetTrackRows() { return this.Children<TrackRow>("TrackAlbumArtist_Track"); }
        }

        /// <summary>
        /// Links a genre to albums (AlbumGenre 1) or to tracks (AlbumGenre 0).
        /// </summary>
        public class TrackAlbumGenreDataTable : DataTableBase<TrackAlbumGenreRow>
        {
            /// <summary>
            /// This table has no find-by-key method; a lookup by TrackAlbumGenreID goes through
            /// Rows.Find on the table.
            /// </summary>
            internal TrackAlbumGenreDataTable() : base("TrackAlbumGenre", "TrackAlbumGenreID", typeof(int))
            {
                this.AddColumns(typeof(int), "GenreID");
                this.AddColumns(typeof(short), "AlbumGenre");
            }

            public TrackAlbumGenreRow NewTrackAlbumGenreRow() { return this.NewTypedRow(); }
            public void AddTrackAlbumGenreRow(TrackAlbumGenreRow row) { this.Rows.Add(row); }
            public void RemoveTrackAlbumGenreRow(TrackAlbumGenreRow row) { this.Rows.Remove(row); }
        }

        public class TrackAlbumGenreRow : DataRowBase
        {
            internal TrackAlbumGenreRow(DataRowBuilder builder) : base(builder) { }

            public int TrackAlbumGenreID { get { return this.Get<int>("TrackAlbumGenreID"); } set { this["TrackAlbumGenreID"] = value; } }
            public int GenreID { get { return this.Get<int>("GenreID"); } set { this["GenreID"] = value; } }
            public short AlbumGenre { get { return this.Get<short>("AlbumGenre"); } set { this["AlbumGenre"] = value; } }

            public GenreRow GenreRow { get { return this.Parent<GenreRow>("Genre_TrackAlbumGenre"); } }
            public AlbumRow[] GetAlbumRows() { return this.Children<AlbumRow>("TrackAlbumGenre_Album"); }
            public TrackRow[] GetTrackRows() { return this.Children<TrackRow>("TrackAlbumGenre_Track"); }
        }
        #endregion

        #region Playlists
        public class PlayListDataTable : DataTableBase<PlayListRow>
        {
            internal PlayListDataTable() : base("PlayList", "PlayListID", typeof(int))
            {
                this.AddColumns(typeof(string), "Name");
                this.AddColumns(typeof(int), "Tracks");
            }

            /// <summary>
            /// Each new row's PlayListID comes from the counter when the row is made, before
            /// AddPlayListRow.
            /// </summary>
            public PlayListRow NewPlayListRow() { return this.NewTypedRow(); }
            public void AddPlayListRow(PlayListRow row) { this.Rows.Add(row); }
            public PlayListRow FindByPlayListID(int playListID) { return this.FindRow(playListID); }
        }

        public class PlayListRow : DataRowBase
        {
            internal PlayListRow(DataRowBuilder builder) : base(builder) { }

            public int PlayListID { get { return this.Get<int>("PlayListID"); } set { this["PlayListID"] = value; } }
            public string Name { get { return this.Get<string>("Name"); } set { this["Name"] = value; } }
            /// <summary>The number of tracks; null on a new playlist (see IsTracksNull).</summary>
            public int Tracks { get { return this.Get<int>("Tracks"); } set { this["Tracks"] = value; } }

            /// <summary>
            /// Check this before reading Tracks: its getter casts DBNull to int and throws
            /// InvalidCastException on a null count.
            /// </summary>
            public bool IsTracksNull() { return this.IsNull("Tracks"); }
            public PlayListTrackRow[] GetPlayListTrackRows() { return this.Children<PlayListTrackRow>("PlayList_PlayListTrack"); }
        }

        /// <summary>
        /// A track's place in a playlist; positions start at 1.
        /// </summary>
        public class PlayListTrackDataTable : DataTableBase<PlayListTrackRow>
        {
            internal PlayListTrackDataTable() : base("PlayListTrack", "PlayListTrackID", typeof(int))
            {
                // All three are ints with no default; no constraint here keeps Position unique
                // within a playlist.
                this.AddColumns(typeof(int), "PlayListID", "TrackID", "Position");
            }

            public PlayListTrackRow NewPlayListTrackRow() { return this.NewTypedRow(); }
            public void AddPlayListTrackRow(PlayListTrackRow row) { this.Rows.Add(row); }
            /// <summary>
            /// Returns null when no entry has that ID.
            /// </summary>
            public PlayListTrackRow FindByPlayListTrackID(int playListTrackID) { return this.FindRow(playListTrackID); }
        }

        public class PlayListTrackRow : DataRowBase
        {
            internal PlayListTrackRow(DataRowBuilder builder) : base(builder) { }

            public int PlayListTrackID { get { return this.Get<int>("PlayListTrackID"); } set { this["PlayListTrackID"] = value; } }
            public int PlayListID { get { return this.Get<int>("PlayListID"); } set { this["PlayListID"] = value; } }
            public int TrackID { get { return this.Get<int>("TrackID"); } set { this["TrackID"] = value; } }
            public int Position { get { return this.Get<int>("Position"); } set { this["Position"] = value; } }

            public PlayListRow PlayListRow { get { return this.Parent<PlayListRow>("PlayList_PlayListTrack"); } }
            /// <summary>
            /// Null while TrackID is null; a non-null TrackID must match a track for
            /// Track_PlayListTrack to accept the row.
            /// </summary>
            public TrackRow TrackRow { get { return this.Parent<TrackRow>("Track_PlayListTrack"); } }
        }
        #endregion

        #region Video
        public class VideoDataTable : DataTableBase<VideoRow>
        {
            /// <summary>
            /// Video has no relation to any table, so removing a video touches no other rows and
            /// video rows can be added in any order.
            /// </summary>
            internal VideoDataTable() : base("Video", "VideoID", typeof(int))
            {
                // These text columns default to empty, so a video with no known bit rate reads as
                // an empty string, not null.
                this.AddColumns(typeof(string), "Title", "Author", "Date", "Path", "BitRate");
                this.AddColumns(typeof(bool), "PortableDrive");
            }

            public VideoRow NewVideoRow() { return this.NewTypedRow(); }
            public void AddVideoRow(VideoRow row) { this.Rows.Add(row); }
            public void RemoveVideoRow(VideoRow row) { this.Rows.Remove(row); }
            /// <summary>
            /// Returns null when no video has that ID.
            /// </summary>
            public VideoRow FindByVideoID(int videoID) { return this.FindRow(videoID); }
        }

        public class VideoRow : DataRowBase
        {
            internal VideoRow(DataRowBuilder builder) : base(builder) { }

            public int VideoID { get { return this.Get<int>("VideoID"); } set { this["VideoID"] = value; } }
            public string Title { get { return this.Get<string>("Title"); } set { this["Title"] = value; } }
            public string Author { get { return this.Get<string>("Author"); } set { this["Author"] = value; } }
            public string Date { get { return this.Get<string>("Date"); } set { this["Date"] = value; } }
            /// <summary>Relative to the library location; absolute for a portable drive's video.</summary>
            public string Path { get { return this.Get<string>("Path"); } set { this["Path"] = value; } }
            public string BitRate { get { return this.Get<string>("BitRate"); } set { this["BitRate"] = value; } }
            public bool PortableDrive { get { return this.Get<bool>("PortableDrive"); } set { this["PortableDrive"] = value; } }
        }
        #endregion
    }
}
