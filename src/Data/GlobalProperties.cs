/*
 * Keeps process-wide text settings in GlobalProperties.xml in the data folder, one element per
 * setting under a GlobalProperties root. The single instance is made lazily under a static lock
 * and reads the file once. Every later read and write uses that same lock, and each write rewrites
 * the whole file from memory.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Torrimex.Obdatra.DataCaching;

namespace Torrimex.Obdatra.SetupProperties
{
    /// <summary>
    /// Settings shared by the program's parts, kept in GlobalProperties.xml in the data folder:
    /// one element per setting under &lt;GlobalProperties&gt;. Read on first use, saved when set.
    /// </summary>
    public sealed class GlobalProperties
    {
        private const string FileName = "GlobalProperties.xml";
        /// <summary>
        /// Made on the first Instance call, so the file is read only when a setting is first
        /// needed.
        /// </summary>
        private static GlobalProperties _instance;
        private static readonly object _lock = new object();
        private Hashtable _values = new Hashtable();

        private GlobalProperties()
        {
            string file = DataFolder.GetFilePath(FileName);
            if (File.Exists(file))
            {
                XmlDocument document = new XmlDocument();
                document.Load(file);
                foreach (XmlNode node in document.DocumentElement.ChildNodes)
                {
                    // Only direct child elements count; a repeated name keeps its last value, and
                    // an element with children keeps all their text joined.
                    if (node.NodeType == XmlNodeType.Element)
                        this._values[node.Name] = node.InnerText;
                }
            }
        }

        public static GlobalProperties Instance
        {
            get
            {
                lock (_lock)
                {
                    if (_instance == null)
                        _instance = new GlobalProperties();
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Folder of the music library (holds MusicLibrary.xml); empty when not set.
        /// </summary>
        public string EntertainmentMusicLibraryLocation
        {
            get { return this.GetValue("EntertainmentMusicLibraryLocation"); }
            set { this.SetValue("EntertainmentMusicLibraryLocation", value); }
        }

        /// <summary>
        /// Folder of the video library (holds VideoLibrary.xml); empty when not set.
        /// </summary>
        public string EntertainmentVideoLibraryLocation
        {
            get { return this.GetValue("EntertainmentVideoLibraryLocation"); }
            set { this.SetValue("EntertainmentVideoLibraryLocation", value); }
        }

        private string GetValue(string name)
        {
            lock (_lock)
            {
                string value = (string)this._values[name];
                // An unset name reads as empty text, so callers cannot tell it from a setting
                // stored as empty.
                return value == null ? string.Empty : value;
            }
        }

        private void SetValue(string name, string value)
        {
            lock (_lock)
            {
                this._values[name] = value;

                XmlDocument document = new XmlDocument();
                XmlElement root = document.CreateElement("GlobalProperties");
                document.AppendChild(root);
                // Every value is written back, including ones only read from the file; Hashtable
                // order is unspecified, so element order may change between saves.
                foreach (DictionaryEntry entry in this._values)
                    root.AppendChild(document.CreateElement((string)entry.Key)).InnerText = (string)entry.Value;
                document.Save(DataFolder.GetFilePath(FileName));
            }
        }
    }
}
