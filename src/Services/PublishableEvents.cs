using System;

namespace Torrimex.Obdatra.EventMediatorPublishableEvents
{
    /// <summary>
    /// The kinds of entertainment library.
    /// </summary>
    public enum EntertainmentLib
    {
        Music,
        Video
    }

    /// <summary>
    /// Published when a library's content changed.
    /// </summary>
    public class EntertainmentLibraryChangedEventArgs : EventArgs
    {
        private EntertainmentLib _library;

        public EntertainmentLibraryChangedEventArgs(EntertainmentLib library)
        {
            this._library = library;
        }

        public EntertainmentLib Library
        {
            get { return this._library; }
        }
    }

    /// <summary>
    /// Published when a library file was written; Location names the library folder (empty:
    /// the configured one).
    /// </summary>
    public abstract class LibraryFileChangedEventArgs : EventArgs
    {
        private string _location;

        protected LibraryFileChangedEventArgs(string location)
        {
            this._location = location;
        }

        public string Location
        {
            get { return this._location; }
        }
    }

    public class MusicLibraryChangedEventArgs : LibraryFileChangedEventArgs
    {
        public MusicLibraryChangedEventArgs(string location) : base(location) { }
    }

    public class VideoLibraryChangedEventArgs : LibraryFileChangedEventArgs
    {
        public VideoLibraryChangedEventArgs(string location) : base(location) { }
    }
}
