// Stands in for the Windows Media Format SDK's metadata editor (WMCreateEditor,
// IWMMetadataEditor, IWMHeaderInfo3, WMT_ATTR_DATATYPE). The attributes are written into the
// file's tags through TagLibSharp instead.
using System;
using System.IO;
using System.Text;

namespace Torrimex.Obdatra.Applications.Entertainment
{
    /// <summary>
    /// Attribute value types, numbered as in the SDK.
    /// </summary>
    public enum WMT_ATTR_DATATYPE
    {
        DWORD = 0,
        UNICODE = 1,
        BOOL = 3,
        QWORD = 4,
        WORD = 5
    }

    /// <summary>
    /// Opens a media file's header for editing; Flush saves it.
    /// </summary>
    public interface IWMMetadataEditor
    {
        void Open(string pwszFilename);
        void Flush();
        void Close();
    }

    /// <summary>
    /// Sets one attribute of the opened header.
    /// </summary>
    public interface IWMHeaderInfo3
    {
        void SetAttribute(ushort wStreamNum, string pszName, WMT_ATTR_DATATYPE Type, byte[] pValue, ushort cbLength);
    }

    /// <summary>
    /// The SDK's entry points.
    /// </summary>
    public static class WMFSDKFunctions
    {
        public static void WMCreateEditor(out IWMMetadataEditor ppEditor)
        {
            ppEditor = new TagLibMetadataEditor();
        }
    }

    /// <summary>
    /// The editor on TagLibSharp. Knows Title, Author, WM/AlbumTitle, WM/AlbumArtist, WM/Genre,
    /// WM/Publisher and WM/Year; any other name throws.
    /// </summary>
    internal class TagLibMetadataEditor : IWMMetadataEditor, IWMHeaderInfo3
    {
        private TagLib.File _file;

        public void Open(string pwszFilename)
        {
            // FullName maps a path written with "\" (MONO_IOMAP=all) before TagLib picks the
            // file type from it.
            this._file = TagLib.File.Create(new FileInfo(pwszFilename).FullName);
        }

        public void SetAttribute(ushort wStreamNum, string pszName, WMT_ATTR_DATATYPE Type, byte[] pValue, ushort cbLength)
        {
            // The controller writes text only: UTF-16, the length counting the two-byte terminator.
            if (Type != WMT_ATTR_DATATYPE.UNICODE)
            {
                throw new NotSupportedException(Type.ToString());
            }
            string value = Encoding.Unicode.GetString(pValue, 0, Math.Max(0, cbLength - 2));

            TagLib.Tag tag = this._file.Tag;
            // An ASF (.wma, .wmv) file keeps WM/ attributes under their own names.
            TagLib.Asf.Tag asfTag = this._file.GetTag(TagLib.TagTypes.Asf) as TagLib.Asf.Tag;
            if (asfTag != null && pszName.StartsWith("WM/"))
            {
                asfTag.SetDescriptorString(value, pszName);
                return;
            }

            switch (pszName)
            {
                case "Title":
                    tag.Title = value;
                    break;
                case "Author":
                    tag.Performers = new string[] { value };
                    break;
                case "WM/AlbumTitle":
                    tag.Album = value;
                    break;
                case "WM/AlbumArtist":
                    tag.AlbumArtists = new string[] { value };
                    break;
                case "WM/Genre":
                    tag.Genres = new string[] { value };
                    break;
                case "WM/Publisher":
                    tag.Publisher = value;
                    break;
                case "WM/Year":
                    tag.Year = value.Length == 0 ? 0 : Convert.ToUInt32(value);
                    break;
                default:
                    throw new NotSupportedException(pszName);
            }
        }

        public void Flush()
        {
            this._file.Save();
        }

        public void Close()
        {
            this._file.Dispose();
            this._file = null;
        }
    }
}
