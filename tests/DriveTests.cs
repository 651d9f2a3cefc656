/*
 * Drives the main window through portable-drive use and through drive insertion and removal. It
 * checks the shares under /<machine>/, the saved music and video libraries, the saved state, and
 * which entries and the art button are enabled. Each test gathers controller events into lists and
 * waits on conditions over those lists or over entry state, because drive changes are only noticed
 * on a volume poll. The first test covers the prompt before switching drives and the dropping of
 * the share when the drive goes. The second covers the drive list and Edit Art following a drive
 * as it comes and goes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Torrimex.Obdatra.Common.UI;
using Xunit;
using ButtonState = Torrimex.Obdatra.Common.UI.ButtonState;

namespace Torrimex.Obdatra.Applications.Entertainment.Tests
{
    public class DriveTests : LibraryTest
    {
        /// <summary>
        /// Runs the window past one volume poll, so the monitor has seen the drives as they are.
        /// </summary>
        private static void Settle()
        {
            Wait(1.2);
        }

        [Fact]
        public void UsePortableDriveSharesItAsksBeforeChangingAndDropsTheShareWhenRemoved()
        {
            // Drive S holds a track and a video, while drive R holds only a track, so switching to
            // R must also take the video out of the video library.
            string s = this.AddDrive("S", 0);
            MakeMedia(s + "Music/Anna/Blue/one.mp3", "One", "Anna", "Blue", "Jazz", 1);
            MakeMedia(s + "Video/film.wmv", "Film", "Ben", string.Empty, string.Empty, 0);
            string r = this.AddDrive("R", 0);
            MakeMedia(r + "Music/Carl/Red/three.mp3", "Three", "Carl", "Red", "Pop", 1);
            this.Start();
            List<bool> busy = new List<bool>();
            List<DriveInsertedEventArgs> removed = new List<DriveInsertedEventArgs>();
            // Busy flags are recorded in arrival order, and each selection below is waited out
            // until a false ShowUnavailable has been recorded.
            this.Controller.SystemBusy += delegate(object sender, SystemBusyEventArgs e) { busy.Add(e.ShowUnavailable); };
            this.Controller.DriveRemoved += delegate(object sender, DriveInsertedEventArgs e) { removed.Add(e); };

            SelectDrive(this.Window, "btnUsePortableDrive", s);
            Pump(() => busy.Contains(false));
            // The node folder carries this machine's name, which is the node used when
            // OBDATRA_NODES lists none.
            string shares = "/" + Environment.MachineName + "/";
            Assert.Equal("One", ReadTag(shares + "portableMusic/Anna/Blue/one.mp3").Title);
            Assert.True(File.Exists(shares + "portableVideo/film.wmv"));
            string music = File.ReadAllText(this.MusicDir + "/MusicLibrary.xml");
            // The library stores UNC paths with backslashes, even though the file is reached here
            // at /<machine>/portableMusic/.
            Assert.Contains(@"<URL>\\" + Environment.MachineName + @"\portableMusic\Anna\Blue\one.mp3</URL>", music);
            Assert.Contains("<PortableDrive>true</PortableDrive>", music);
            Assert.Contains(@"\portableVideo\film.wmv</Path>", File.ReadAllText(this.VideoDir + "/VideoLibrary.xml"));
            string state = this.Root + "/Torrimex.Obdatra.Data.LocalData.EntertainmentState.xml";
            // The saved state holds the chosen drive's path, /S/.
            Assert.Contains("<StateValue>/S/</StateValue>", File.ReadAllText(state));

            SelectDrive(this.Window, "btnUsePortableDrive", r);
            // While one drive is shared, choosing another asks first, and answering no must leave
            // S's files in place.
            Assert.Equal("The media shared from drive /S/ will be replaced by the media on drive /R/. Do you want to change the portable drive?", this.Message.Message);
            this.Answer(false);
            Assert.True(File.Exists(shares + "portableMusic/Anna/Blue/one.mp3"));

            // This is cleared so the next wait is not satisfied by the false flag from the switch
            // to S.
            busy.Clear();
            SelectDrive(this.Window, "btnUsePortableDrive", r);
            this.Answer(true);
            Pump(() => busy.Contains(false));
            Assert.True(File.Exists(shares + "portableMusic/Carl/Red/three.mp3"));
            music = File.ReadAllText(this.MusicDir + "/MusicLibrary.xml");
            Assert.Contains(@"\portableMusic\Carl\Red\three.mp3</URL>", music);
            // Switching replaces rather than adds, so S's track and video leave both libraries.
            Assert.DoesNotContain("one.mp3", music);
            Assert.DoesNotContain("film.wmv", File.ReadAllText(this.VideoDir + "/VideoLibrary.xml"));
            Assert.Contains("<StateValue>/R/</StateValue>", File.ReadAllText(state));

            // Settling first lets a poll see R present, so its deletion is reported as a removal.
            Settle();
            Directory.Delete(r, true);
            Pump(() => removed.Exists(e => !e.CurrentShareOnline));
            // S is still present, which matches the single drive counted.
            Assert.Equal(1, removed.Find(e => !e.CurrentShareOnline).DrivesAvailable);
            Assert.DoesNotContain("portableMusic", File.ReadAllText(this.MusicDir + "/MusicLibrary.xml"));
            // A share left behind would lead to the drive's folders again once they are back.
            Directory.CreateDirectory(r + "Music/Carl/Red");
            Directory.CreateDirectory(r + "Video");
            Assert.False(Directory.Exists(shares + "portableMusic/Carl"));
            Assert.False(Directory.Exists(shares + "portableVideo"));
        }

        [Fact]
        public void DriveInsertedAndRemovedRefreshTheDriveListAndEntries()
        {
            // Albums Blue (id 1: tracks 1, 2) and Red (id 2: track 3), in Album view.
            MakeMedia(this.MusicDir + "/Anna/Blue/01.mp3", "One", "Anna", "Blue", "Jazz", 1);
            MakeMedia(this.MusicDir + "/Anna/Blue/02.mp3", "Two", "Anna", "Blue", "Jazz", 2);
            MakeMedia(this.MusicDir + "/Ben/Red/01.mp3", "Three", "Ben", "Red", "Pop", 1);
            this.BuildLibrary();
            // With no drive present, Transfer Media starts off, so its turning on marks the
            // insertion being seen.
            Assert.False(Entry(this.Window, "btnTransferMedia").Enabled);
            Press(this.Window, "btnModifyMusic");
            NavMusicLibDialog music = this.Controller.dialogEditMusicLibrary;
            MultiButton art = Button(music.DialogMenu, "btnEditArt");
            // Settling here makes a baseline without S, so S's appearance counts as an insertion.
            Settle();

            string s = this.AddDrive("S", 5000000);
            Directory.CreateDirectory(s + "Music");
            Pump(() => Entry(this.Window, "btnTransferMedia").Enabled);
            Assert.True(Entry(this.Window, "btnUsePortableDrive").Enabled);
            Assert.Equal(new object[] { "/S/|/S|Yes|4MB" }, Rows(this.Controller.dialogSelectDrive).ToArray());
            // With album Blue chosen and S present, Edit Art is on.
            music.TreeClickNode("1");
            Assert.Equal(ButtonState.Enabled, art.State);

            // Removing the only drive turns both entries off, empties the drive list and disables
            // Edit Art for the album that is still chosen.
            Directory.Delete(s, true);
            Pump(() => !Entry(this.Window, "btnUsePortableDrive").Enabled);
            Assert.False(Entry(this.Window, "btnTransferMedia").Enabled);
            Assert.Empty(Rows(this.Controller.dialogSelectDrive));
            Assert.Equal(ButtonState.Disabled, art.State);

            // Recreating the drive root alone is enough for the drive to count as inserted again.
            Directory.CreateDirectory(s);
            Pump(() => Entry(this.Window, "btnUsePortableDrive").Enabled);
            Assert.Equal(ButtonState.Enabled, art.State);

            // Track Two (id 2, as album Red) chosen: the art stays off after the drive comes back.
            Directory.Delete(s, true);
            Pump(() => !Entry(this.Window, "btnUsePortableDrive").Enabled);
            TreeView tree = Find<TreeView>(music)[0];
            TreeNode two = tree.Nodes[0].Nodes[1];
            // OnNodeMouseClick is protected, so it is reached by reflection, with the click placed
            // just inside the node's bounds.
            typeof(TreeView).GetMethod("OnNodeMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(
                tree, new object[] { new TreeNodeMouseClickEventArgs(two, MouseButtons.Left, 1, two.Bounds.X + 1, two.Bounds.Y + 1) });
            Assert.Equal("2", music.TreeGetSelectedLeafCodes()[0]);
            Directory.CreateDirectory(s);
            Pump(() => Entry(this.Window, "btnUsePortableDrive").Enabled);
            Assert.Equal(ButtonState.Disabled, art.State);
        }
    }
}
