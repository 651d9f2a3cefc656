using System;
using System.IO;

namespace Torrimex.Obdatra.DataCaching
{
    /// <summary>
    /// The folder that holds the program's settings and cached data: the environment variable
    /// OBDATRA_DATA, else "Obdatra" in the user's application data folder.
    /// </summary>
    internal sealed class DataFolder
    {
        private DataFolder()
        {
        }

        /// <summary>
        /// The full path of a file in the data folder; the folder is created when missing.
        /// </summary>
        internal static string GetFilePath(string fileName)
        {
            string folder = Environment.GetEnvironmentVariable("OBDATRA_DATA");
            if (folder == null || folder == string.Empty)
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Obdatra");

            Directory.CreateDirectory(folder);
            return Path.Combine(folder, fileName);
        }
    }
}
