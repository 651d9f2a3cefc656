using System;
using System.IO;

namespace Torrimex.Obdatra.Common
{
    /// <summary>
    /// How CopyFile treats the destination.
    /// </summary>
    [Flags]
    public enum CopyFileOptions
    {
        /// <summary>Refuse (IOException) when the destination exists; else it is overwritten.</summary>
        FailIfExists = 1,
        /// <summary>Give the destination the source's file attributes.</summary>
        ReplaceAttributes = 2,
        /// <summary>Accepted for callers; a block copy that stops always starts again from the beginning.</summary>
        RestartTransfer = 4,
        All = FailIfExists | ReplaceAttributes | RestartTransfer
    }

    /// <summary>
    /// What a copy does after a progress report.
    /// </summary>
    public enum CopyFileCallbackAction
    {
        Continue
    }

    /// <summary>
    /// Progress of a copy, reported after each block; the last report has
    /// totalBytesTransferred == totalFileSize.
    /// </summary>
    public delegate CopyFileCallbackAction CopyFileCallback(FileInfo source, FileInfo destination, object state, long totalFileSize, long totalBytesTransferred);

    /// <summary>
    /// File copying with progress reports.
    /// </summary>
    public sealed class FileRoutines
    {
        private const int BlockSize = 65536;

        private FileRoutines()
        {
        }

        /// <summary>
        /// Copies source to destination in blocks; the destination folder must exist.
        /// </summary>
        public static void CopyFile(FileInfo source, FileInfo destination, CopyFileOptions options, CopyFileCallback callback)
        {
            FileMode mode = (options & CopyFileOptions.FailIfExists) != 0 ? FileMode.CreateNew : FileMode.Create;

            using (FileStream input = new FileStream(source.FullName, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (FileStream output = new FileStream(destination.FullName, mode, FileAccess.Write))
            {
                byte[] buffer = new byte[BlockSize];
                long total = input.Length;
                long transferred = 0;
                int read;
                do
                {
                    read = input.Read(buffer, 0, buffer.Length);
                    output.Write(buffer, 0, read);
                    transferred += read;
                    if (callback != null)
                        callback(source, destination, null, total, transferred);
                }
                while (read > 0 && transferred < total);
            }

            if ((options & CopyFileOptions.ReplaceAttributes) != 0)
                File.SetAttributes(destination.FullName, File.GetAttributes(source.FullName));
        }
    }
}
