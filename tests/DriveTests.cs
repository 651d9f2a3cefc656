using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Torrimex.Obdatra.Applications.Entertainment.Tests
{
    public class DriveTests : ProgramTest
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
            string s = this.AddDrive("S", 0);
            MakeMedia(s + "Music/Anna/Blue/one.mp3", "One", "Anna", "Blue", "Jazz", 1);
            MakeMedia(s + "Video/film.wmv", "Film", "Ben", string.Empty, string.Empty, 0);
            string r = this.AddDrive("R", 0);
            MakeMedia(r + "Music/Carl/Red/three.mp3", "Three", "Carl", "Red", "Pop", 1);
            this.Start();
            List<bool> busy = new List<bool>();
            List<DriveInsertedEventArgs> removed = new List<DriveInsertedEventArgs>();
            this.Controller.SystemBusy += delegate(object sender, SystemBusyEventArgs e) { busy.Add(e.ShowUnavailable); };
            this.Controller.DriveRemoved += delegate(object sender, DriveInsertedEventArgs e) { removed.Add(e); };

            SelectDrive(this.Window, "btnUsePortableDrive", s);
            Pump(() => busy.Contains(false));
            string shares = "/" + Environment.MachineName + "/";
            Assert.Equal("One", ReadTag(shares + "portableMusic/Anna/Blue/one.mp3").Title);
            Assert.True(File.Exists(shares + "portableVideo/film.wmv"));
            string music = File.ReadAllText(this.MusicDir + "/MusicLibrary.xml");
            Assert.Contains(@"<URL>\\" + Environment.MachineName + @"\portableMusic\Anna\Blue\one.mp3</URL>", music);
            Assert.Contains("<PortableDrive>true</PortableDrive>", music);
            Assert.Contains(@"\portableVideo\film.wmv</Path>", File.ReadAllText(this.VideoDir + "/VideoLibrary.xml"));
            string state = this.Root + "/Torrimex.Obdatra.Data.LocalData.EntertainmentState.xml";
            Assert.Contains("<StateValue>/S/</StateValue>", File.ReadAllText(state));

            SelectDrive(this.Window, "btnUsePortableDrive", r);
            Assert.Equal("The media shared from drive /S/ will be replaced by the media on drive /R/. Do you want to change the portable drive?", this.Message.Message);
            this.Answer(false);
            Assert.True(File.Exists(shares + "portableMusic/Anna/Blue/one.mp3"));

            busy.Clear();
            SelectDrive(this.Window, "btnUsePortableDrive", r);
            this.Answer(true);
            Pump(() => busy.Contains(false));
            Assert.True(File.Exists(shares + "portableMusic/Carl/Red/three.mp3"));
            music = File.ReadAllText(this.MusicDir + "/MusicLibrary.xml");
            Assert.Contains(@"\portableMusic\Carl\Red\three.mp3</URL>", music);
            Assert.DoesNotContain("one.mp3", music);
            Assert.DoesNotContain("film.wmv", File.ReadAllText(this.VideoDir + "/VideoLibrary.xml"));
            Assert.Contains("<StateValue>/R/</StateValue>", File.ReadAllText(state));

            Settle();
            Directory.Delete(r, true);
            Pump(() => removed.Exists(e => !e.CurrentShareOnline));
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
            this.Start();
            Assert.False(Entry(this.Window, "btnTransferMedia").Enabled);
            Settle();

            string s = this.AddDrive("S", 5000000);
            Directory.CreateDirectory(s + "Music");
            Pump(() => Entry(this.Window, "btnTransferMedia").Enabled);
            Assert.True(Entry(this.Window, "btnUsePortableDrive").Enabled);
            Assert.Equal(new object[] { "/S/|/S|Yes|4MB" }, Rows(this.Controller.dialogSelectDrive).ToArray());

            Directory.Delete(s, true);
            Pump(() => !Entry(this.Window, "btnUsePortableDrive").Enabled);
            Assert.False(Entry(this.Window, "btnTransferMedia").Enabled);
            Assert.Empty(Rows(this.Controller.dialogSelectDrive));
        }
    }
}
