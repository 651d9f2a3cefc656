using System;
using System.Data;
using System.IO;

namespace Torrimex.Obdatra.Applications.Entertainment.MediaMetaReader
{
    /// <summary>
    /// Reads the tags of the media files below a music and a video folder, one row per file.
    /// </summary>
    public class MetaDataReader
    {
        #region Fields
        private static readonly string[] _musicTypes = { ".mp3", ".wma" };
        private static readonly string[] _videoTypes = { ".wmv", ".asf", ".avi", ".mpg", ".mpeg", ".mp4", ".m4v", ".mov", ".mkv" };
        private DataSet _dsAttributes;
        #endregion

        #region Constructor
        public MetaDataReader()
        {
            this._dsAttributes = new DataSet("MediaAttributes");
            DataTable table = this._dsAttributes.Tables.Add("Attributes");
            table.Columns.Add("MusicFile", typeof(bool));
            foreach (string name in new string[] { "FilePath", "Title", "Author", "Artist", "Album", "Genre", "Year", "Publisher" })
            {
                table.Columns.Add(name, typeof(string));
            }
            table.Columns.Add("TrackNumber", typeof(int));
            table.Columns.Add("Duration", typeof(double));
            table.Columns.Add("Length", typeof(string));
            table.Columns.Add("Bitrate", typeof(string));
            table.Columns.Add("ImageFilePathSmall", typeof(string));
            table.Columns.Add("ImageFilePathLarge", typeof(string));
        }
        #endregion

        #region Public members
        /// <summary>
        /// The attributes read so far: the first table has one row per media file.
        /// </summary>
        public DataSet dsAttributes
        {
            get { return this._dsAttributes; }
        }

        /// <summary>
        /// Adds a row for each media file below either folder (null skips it). MusicFile follows
        /// the file type (.mp3, .wma), not the folder.
        /// </summary>
        public void ReadFromDrive(DirectoryInfo music, DirectoryInfo video)
        {
            if (music != null)
            {
                this.ReadFolder(music);
            }
            if (video != null)
            {
                this.ReadFolder(video);
            }
        }
        #endregion

        #region Private members
        /// <summary>
        /// Each path is the folder as the caller wrote it, then the rest joined with "\", so
        /// callers can strip the folder by its length.
        /// </summary>
        private void ReadFolder(DirectoryInfo folder)
        {
            string prefix = folder.ToString();
            int rootLength = folder.FullName.TrimEnd('/', '\\').Length;
            FileInfo[] files = folder.GetFiles("*", SearchOption.AllDirectories);
            Array.Sort(files, delegate(FileInfo a, FileInfo b) { return string.CompareOrdinal(a.FullName, b.FullName); });

            foreach (FileInfo file in files)
            {
                string extension = file.Extension.ToLowerInvariant();
                bool musicFile = Array.IndexOf(_musicTypes, extension) >= 0;
                if (!musicFile && Array.IndexOf(_videoTypes, extension) < 0)
                {
                    continue;
                }

                string filePath = prefix + file.FullName.Substring(rootLength).Replace('/', '\\');
                string fileFolder = filePath.Substring(0, filePath.LastIndexOf('\\'));
                DataRow row = this._dsAttributes.Tables[0].NewRow();
                row["MusicFile"] = musicFile;
                row["FilePath"] = filePath;
                row["ImageFilePathSmall"] = fileFolder + "\\AlbumArtSmall.jpg";
                row["ImageFilePathLarge"] = fileFolder + "\\AlbumArtLarge.jpg";
                this.ReadTags(file, row);
                this._dsAttributes.Tables[0].Rows.Add(row);
            }
        }

        /// <summary>
        /// Fills the tag columns; a file TagLib cannot read keeps its file name as title.
        /// </summary>
        private void ReadTags(FileInfo file, DataRow row)
        {
            string title = Path.GetFileNameWithoutExtension(file.Name);
            string author = string.Empty;
            string artist = string.Empty;
            string album = string.Empty;
            string genre = string.Empty;
            string publisher = string.Empty;
            uint year = 0;
            uint track = 0;
            TimeSpan duration = TimeSpan.Zero;
            int bitrate = 0;

            try
            {
                using (TagLib.File media = TagLib.File.Create(file.FullName))
                {
                    TagLib.Tag tag = media.Tag;
                    if (!string.IsNullOrEmpty(tag.Title))
                    {
                        title = tag.Title;
                    }
                    // ID3v2.3 splits names at "/" ("AC/DC"): joining puts them back.
                    author = string.Join("/", tag.Performers);
                    artist = string.Join("/", tag.AlbumArtists);
                    album = tag.Album ?? string.Empty;
                    genre = string.Join("/", tag.Genres);
                    // ASF tags keep the publisher only as their "WM/Publisher" descriptor.
                    TagLib.Asf.Tag asfTag = media.GetTag(TagLib.TagTypes.Asf) as TagLib.Asf.Tag;
                    publisher = (asfTag != null ? asfTag.GetDescriptorString("WM/Publisher") : tag.Publisher) ?? string.Empty;
                    year = tag.Year;
                    track = tag.Track;
                    if (media.Properties != null)
                    {
                        duration = media.Properties.Duration;
                        bitrate = media.Properties.AudioBitrate;
                    }
                }
            }
            catch (Exception)
            {
                // Untagged or unreadable: the row keeps the defaults.
            }

            row["Title"] = title;
            row["Author"] = author;
            row["Artist"] = artist.Length > 0 ? artist : author;
            row["Album"] = album;
            row["Genre"] = genre;
            row["Year"] = year > 0 ? year.ToString() : string.Empty;
            row["Publisher"] = publisher;
            row["TrackNumber"] = (int)track;
            row["Duration"] = duration.TotalSeconds;
            row["Length"] = string.Format("{0}:{1:00}", (int)duration.TotalMinutes, duration.Seconds);
            row["Bitrate"] = bitrate.ToString();
        }
        #endregion
    }
}
