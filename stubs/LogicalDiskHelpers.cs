// Stands in for the host's disk helpers: removable drive detection, free disk space and the
// device volume notifications of Windows. A removable drive is a folder such as "/E/" listed in
// OBDATRA_REMOVABLE_DRIVES (separator ';', each may carry "=capacityBytes", e.g.
// "/E/=5000000;/F/"), present while the folder exists. Fixed drives are roots without the
// trailing separator listed in OBDATRA_FIXED_DRIVES. Both are read on every call.
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace Torrimex.Obdatra.LogicalDiskHelpers
{
    /// <summary>
    /// Lists the drives.
    /// </summary>
    public class RemovableDriveHelper
    {
        private static RemovableDriveHelper _instance = new RemovableDriveHelper();

        public static RemovableDriveHelper Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Roots of the removable drives whose folder exists, e.g. "/E/".
        /// </summary>
        public string[] RemovableDrivesAsArray
        {
            get
            {
                ArrayList drives = new ArrayList();
                foreach (string entry in ReadList("OBDATRA_REMOVABLE_DRIVES"))
                {
                    string root = entry.Split('=')[0];
                    if (Directory.Exists(root))
                    {
                        drives.Add(root);
                    }
                }
                return (string[])drives.ToArray(typeof(string));
            }
        }

        /// <summary>
        /// Roots of the fixed drives, without the trailing separator.
        /// </summary>
        public string[] FixedDrives
        {
            get { return ReadList("OBDATRA_FIXED_DRIVES"); }
        }

        internal static string[] ReadList(string variable)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            if (value == null)
            {
                return new string[0];
            }
            return value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }

}

// The space helpers live where every part of the controller that asks for space can see them.
namespace Torrimex.Obdatra.Common
{
    /// <summary>
    /// Space on a drive, in bytes.
    /// </summary>
    public class DriveInfoSystem
    {
        private long _available;
        private long _free;

        public DriveInfoSystem(long available, long free)
        {
            this._available = available;
            this._free = free;
        }

        /// <summary>Bytes this user can still write.</summary>
        public long Available
        {
            get { return this._available; }
        }

        /// <summary>Bytes free on the drive.</summary>
        public long Free
        {
            get { return this._free; }
        }
    }

    /// <summary>
    /// Reads the space on the drive of a path.
    /// </summary>
    public class DriveInfoHelper
    {
        /// <summary>
        /// On a removable drive given a capacity: the capacity less the bytes stored below its
        /// folder. Otherwise the free space of the file system holding the path.
        /// </summary>
        public static DriveInfoSystem GetInfo(string path)
        {
            string target = "/" + path.Replace('\\', '/').TrimStart('/');
            foreach (string entry in LogicalDiskHelpers.RemovableDriveHelper.ReadList("OBDATRA_REMOVABLE_DRIVES"))
            {
                string[] parts = entry.Split('=');
                string root = parts[0].Replace('\\', '/').TrimEnd('/') + "/";
                if (parts.Length > 1 && (target + "/").StartsWith(root, StringComparison.Ordinal))
                {
                    long free = Convert.ToInt64(parts[1]);
                    if (Directory.Exists(root))
                    {
                        foreach (FileInfo file in new DirectoryInfo(root).GetFiles("*", SearchOption.AllDirectories))
                        {
                            free -= file.Length;
                        }
                    }
                    free = Math.Max(0, free);
                    return new DriveInfoSystem(free, free);
                }
            }

            // The mount point that holds the path is the longest one it starts with.
            DriveInfo mount = null;
            int longest = 0;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                string name = drive.Name.TrimEnd('/') + "/";
                if (name.Length > longest && (target + "/").StartsWith(name, StringComparison.Ordinal))
                {
                    mount = drive;
                    longest = name.Length;
                }
            }
            if (mount == null)
            {
                return new DriveInfoSystem(0, 0);
            }
            return new DriveInfoSystem(mount.AvailableFreeSpace, mount.TotalFreeSpace);
        }
    }

}

namespace Torrimex.Obdatra.LogicalDiskHelpers
{
    /// <summary>
    /// Raised with the drive mask (always 0 here) when a drive comes or goes.
    /// </summary>
    public delegate void DeviceVolumeAction(int mask);

    /// <summary>
    /// Watches the removable drives: a UI timer, made with the instance, compares the present
    /// drives each second and raises the events on the UI thread.
    /// </summary>
    public class DeviceVolumeMonitorForm
    {
        private static DeviceVolumeMonitorForm _instance;
        private Timer _timer;
        private ArrayList _present;

        public event DeviceVolumeAction OnVolumeInserted;
        public event DeviceVolumeAction OnVolumeRemoved;

        private DeviceVolumeMonitorForm()
        {
            this._present = new ArrayList(RemovableDriveHelper.Instance.RemovableDrivesAsArray);
            this._timer = new Timer();
            this._timer.Interval = 1000;
            this._timer.Tick += new EventHandler(this.Poll);
            this._timer.Start();
        }

        /// <summary>
        /// The monitor, created on first use; make it first on the UI thread.
        /// </summary>
        public static DeviceVolumeMonitorForm Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DeviceVolumeMonitorForm();
                }
                return _instance;
            }
        }

        private void Poll(object sender, EventArgs e)
        {
            ArrayList present = new ArrayList(RemovableDriveHelper.Instance.RemovableDrivesAsArray);
            bool removed = false;
            bool inserted = false;
            foreach (string drive in this._present)
            {
                removed |= !present.Contains(drive);
            }
            foreach (string drive in present)
            {
                inserted |= !this._present.Contains(drive);
            }
            this._present = present;

            if (removed && this.OnVolumeRemoved != null)
            {
                this.OnVolumeRemoved(0);
            }
            if (inserted && this.OnVolumeInserted != null)
            {
                this.OnVolumeInserted(0);
            }
        }
    }
}
