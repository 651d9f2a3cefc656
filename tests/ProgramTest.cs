using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.Data.LocalData;
using Torrimex.Obdatra.DataCaching;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using Torrimex.Obdatra.SetupProperties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torrimex.Obdatra.Applications.Entertainment.Tests
{
    /// <summary>
    /// Each test runs the program's own main window on folders it makes: a data folder, a media
    /// server node whose Music and Video folders hold the libraries, and stand-in drives.
    /// </summary>
    public abstract class ProgramTest : IDisposable
    {
        protected string Root;
        protected string Node;
        protected string MusicDir;
        protected string VideoDir;
        protected ArrayList Drives = new ArrayList();
        protected MainWindow Window;
        protected EditLibraryController Controller;
        protected ShowMessageEventArgs Message;
        protected ArrayList Panes = new ArrayList();

        protected ProgramTest()
        {
            string id = Guid.NewGuid().ToString("N").Substring(0, 8);
            this.Root = "/tmp/obdt" + id;
            this.Node = "obdtnode" + id;
            this.MusicDir = "/" + this.Node + "/Music";
            this.VideoDir = "/" + this.Node + "/Video";
            Directory.CreateDirectory(this.Root);
            Directory.CreateDirectory(this.MusicDir);
            Directory.CreateDirectory(this.VideoDir);
            Environment.SetEnvironmentVariable("OBDATRA_DATA", this.Root);
            Environment.SetEnvironmentVariable("OBDATRA_NODES", this.Node);
            Environment.SetEnvironmentVariable("OBDATRA_REMOVABLE_DRIVES", string.Empty);
            GlobalProperties.Instance.EntertainmentMusicLibraryLocation = @"\\" + this.Node + @"\Music";
            GlobalProperties.Instance.EntertainmentVideoLibraryLocation = @"\\" + this.Node + @"\Video";
            // The saved state (views, shared drive) is one data set for the whole process: each
            // test starts without any.
            ((EntertainmentState)DataCache.Instance.GetDataSet(typeof(EntertainmentState))).State.Clear();
        }

        /// <summary>
        /// Opens the main window, as Program.Main does, and records what the controller asks of it.
        /// </summary>
        protected void Start()
        {
            this.Window = new MainWindow();
            this.Controller = this.Window.Controller;
            this.Controller.ShowMessage += delegate(object sender, ShowMessageEventArgs e) { this.Message = e; };
            this.Controller.ShowBusyPane += delegate(object sender, ShowBusyPaneEventArgs e) { this.Panes.Add(e.Action + ":" + e.ShowDialogKey); };
            this.Window.Show();
            Application.DoEvents();
        }

        /// <summary>
        /// A stand-in drive such as "/Q/", with an optional capacity in bytes.
        /// </summary>
        protected string AddDrive(string letter, long capacity)
        {
            string root = "/" + letter + "/";
            Directory.CreateDirectory(root);
            this.Drives.Add(root);
            string list = string.Empty;
            foreach (string drive in this.Drives)
                list += drive + (drive == root && capacity > 0 ? "=" + capacity : string.Empty) + ";";
            Environment.SetEnvironmentVariable("OBDATRA_REMOVABLE_DRIVES", list);
            return root;
        }

        /// <summary>
        /// Writes a tagged mp3 (from the silent fixture) or wmv at path.
        /// </summary>
        protected static void MakeMedia(string path, string title, string artist, string album, string genre, uint number)
        {
            string fixture = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", path.EndsWith(".mp3") ? "silence.mp3" : "clip.wmv");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Copy(fixture, path, true);
            using (TagLib.File file = TagLib.File.Create(path))
            {
                file.Tag.Title = title;
                file.Tag.Performers = new string[] { artist };
                file.Tag.Album = album;
                file.Tag.Genres = new string[] { genre };
                file.Tag.Track = number;
                file.Save();
            }
        }

        /// <summary>
        /// Subscribes a count of the library file changes the controller announces.
        /// </summary>
        protected static ChangeCounter CountChanges()
        {
            ChangeCounter changes = new ChangeCounter();
            EventMediatorFacade.Subscribe(changes, true);
            return changes;
        }

        public class ChangeCounter
        {
            public int Count;

            [EventHandler(typeof(LibraryFileChangedEventArgs))]
            public void OnLibraryFileChanged(LibraryFileChangedEventArgs e)
            {
                this.Count++;
            }
        }

        /// <summary>
        /// Puts a folder where the library file is written, so writing it fails.
        /// </summary>
        protected static void BlockFile(string path)
        {
            File.Delete(path);
            Directory.CreateDirectory(path);
        }

        protected static TagLib.Tag ReadTag(string path)
        {
            using (TagLib.File file = TagLib.File.Create(path))
            {
                return file.Tag;
            }
        }

        /// <summary>
        /// Runs the window's messages until done is true, so worker threads can reach the UI.
        /// </summary>
        protected static void Pump(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Runs the window's messages for a while, giving a wrongly started worker its time.
        /// </summary>
        protected static void Wait(double seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            Pump(() => DateTime.Now > end);
        }

        /// <summary>
        /// Answers the last message as the user would.
        /// </summary>
        protected void Answer(bool top)
        {
            ShowMessageEventArgs e = this.Message;
            this.Message = null;
            e.Method(this, new NavMessageResponseEventArgs(top, top ? e.TopButtonText : e.BottomButtonText));
        }

        protected static MultiButton Button(DialogMenu menu, string key)
        {
            return menu.GetButton(key);
        }

        protected static Button Entry(Control window, string entry)
        {
            return (Button)window.Controls.Find(entry, true)[0];
        }

        protected static void Press(Control window, string entry)
        {
            Entry(window, entry).PerformClick();
        }

        /// <summary>
        /// Picks the drive in the Select Drive dialog reached by the main window's entry.
        /// </summary>
        protected static void SelectDrive(MainWindow window, string entry, string root)
        {
            Press(window, entry);
            NavScrollingGridDialog select = window.Controller.dialogSelectDrive;
            ArrayList rows = Rows(select);
            for (int i = 0; i < rows.Count; i++)
            {
                if (((string)rows[i]).StartsWith(root + "|"))
                    select.GridSetRowSelected(i + 1, true, true);
            }
            Button(select.DialogMenu, "btnSelectDrive").PerformClick();
        }

        /// <summary>
        /// Grid rows as "code|cell|cell...".
        /// </summary>
        protected static ArrayList Rows(Control dialog)
        {
            ArrayList rows = new ArrayList();
            foreach (ListViewItem item in Find<ListView>(dialog)[0].Items)
            {
                string row = item.Name;
                foreach (ListViewItem.ListViewSubItem cell in item.SubItems)
                    row += "|" + cell.Text;
                rows.Add(row);
            }
            return rows;
        }

        protected static List<T> Find<T>(Control parent) where T : Control
        {
            List<T> found = new List<T>();
            foreach (Control child in parent.Controls)
            {
                if (child is T)
                    found.Add((T)child);
                found.AddRange(Find<T>(child));
            }
            return found;
        }

        protected static void Edit(Control dialog, string box, string text)
        {
            ((NavTextBox)dialog.Controls.Find(box, true)[0]).ConfirmEdit(text);
        }

        public void Dispose()
        {
            if (this.Window != null)
            {
                this.Window.Hide();
            }
            foreach (string drive in this.Drives)
            {
                if (Directory.Exists(drive))
                    Directory.Delete(drive, true);
            }
            Environment.SetEnvironmentVariable("OBDATRA_REMOVABLE_DRIVES", string.Empty);
            Directory.Delete("/" + this.Node, true);
            Directory.Delete(this.Root, true);
            Torrimex.Toolkit.NetworkTools.NetworkShare.NetShareDel(Environment.MachineName, "portableMusic", 0);
            Torrimex.Toolkit.NetworkTools.NetworkShare.NetShareDel(Environment.MachineName, "portableVideo", 0);
        }
    }
}
