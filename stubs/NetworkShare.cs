// Stands in for the Windows network share API (NetShareEnum, NetShareAdd, NetShareDel). A share
// \\machine\name is the symbolic link /machine/name to the shared folder, so the UNC paths the
// controller writes resolve under MONO_IOMAP=all.
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;

namespace Torrimex.Toolkit.NetworkTools
{
    /// <summary>
    /// Lists, creates and removes the shares of a machine.
    /// </summary>
    public class NetworkShare
    {
        [DllImport("libc", SetLastError = true)]
        private static extern int symlink(string target, string linkPath);

        [DllImport("libc", SetLastError = true)]
        private static extern int unlink(string path);

        /// <summary>
        /// The names of the shares (entries of /machine/).
        /// </summary>
        public static ArrayList GetShares(string machine)
        {
            ArrayList shares = new ArrayList();
            if (Directory.Exists("/" + machine))
            {
                foreach (string entry in Directory.GetFileSystemEntries("/" + machine))
                {
                    shares.Add(Path.GetFileName(entry));
                }
            }
            return shares;
        }

        /// <summary>
        /// Shares the folder (a path with "\" or "/") as \\machine\name. Returns 0 or the error.
        /// </summary>
        public static int CreateShare(string machine, string path, string name, string description, bool restricted)
        {
            Directory.CreateDirectory("/" + machine);
            if (symlink(path.Replace('\\', '/'), "/" + machine + "/" + name) != 0)
            {
                return Marshal.GetLastWin32Error();
            }
            return 0;
        }

        /// <summary>
        /// Removes the share \\machine\name. Returns 0 or the error.
        /// </summary>
        public static int NetShareDel(string machine, string name, int level)
        {
            if (unlink("/" + machine + "/" + name) != 0)
            {
                return Marshal.GetLastWin32Error();
            }
            return 0;
        }
    }
}
