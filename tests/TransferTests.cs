using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.SetupProperties;
using Xunit;
using ButtonState = Torrimex.Obdatra.Common.UI.ButtonState;

namespace Torrimex.Obdatra.Applications.Entertainment.Tests
{
    public class TransferTests : ProgramTest
    {
        /// <summary>
        /// The copy dialog the controller shows for the chosen drive; the menu and tree helpers
        /// below all read from it.
        /// </summary>
        private NavDualTreeDialog Portable
        {
            get { return this.Controller.dialogCopyFromPortable; }
        }

        private MultiButton Menu(string key)
        {
            return Button(this.Portable.DialogMenu, key);
        }

        /// <summary>
        /// A library track: the file under the library folder and its row, as a scan adds it.
        /// </summary>
        private void AddToLibrary(string title, string artist, string album, string genre, int number)
        {
            // The URL is relative to the library folder and uses backslashes, as the library XML
            // stores it; for Three by Carl on Red it is \Carl\Red\Three.mp3, and MakeMedia gets
            // the same path with forward slashes under MusicDir so the row points at a real file.
            string url = @"\" + artist + @"\" + album + @"\" + title + ".mp3";
            MakeMedia(this.MusicDir + url.Replace('\\', '/'), title, artist, album, genre, (uint)number);
            // The "Red (Carl)" style name passed here is what the Genre view later shows under
            // each genre.
            this.Controller.AddTrackToMusicLibrary(album, artist, genre, "", "", "", album + " (" + artist + ")", "", "",
                title, artist, genre, url, "0:01", "", "", number, 1.0, false, true);
        }

        private static void Pad(string path, int bytes)
        {
            // Appending zero bytes after the tags are written grows the file without changing its
            // tags, so a track can be made to fit or overflow a drive.
            using (FileStream stream = new FileStream(path, FileMode.Append))
                stream.Write(new byte[bytes], 0, bytes);
        }

        /// <summary>
        /// Starts with library tracks Three and Four (album Red, about 2 MB each) and a drive /Q/
        /// of 3 MB, too small for both.
        /// </summary>
        private string StartWithTwoLargeTracks()
        {
            // The capacity goes into OBDATRA_REMOVABLE_DRIVES as "/Q/=3000000;", which sets the
            // drive's size.
            string q = this.AddDrive("Q", 3000000);
            this.Start();
            this.AddToLibrary("Three", "Carl", "Red", "Pop", 1);
            this.AddToLibrary("Four", "Carl", "Red", "Pop", 2);
            // Padding comes after the rows are added, so each file is the fixture plus 2000000
            // bytes, and together the two exceed the 3000000-byte drive.
            Pad(this.MusicDir + "/Carl/Red/Three.mp3", 2000000);
            Pad(this.MusicDir + "/Carl/Red/Four.mp3", 2000000);
            return q;
        }

        private void OpenTransfer(string root)
        {
            SelectDrive(this.Window, "btnTransferMedia", root);
            // The drive scan runs on a worker; the dialog is ready once the busy pane reports
            // LoadFromPortable with the PortableDrve key.
            Pump(() => this.Panes.Contains("LoadFromPortable:PortableDrve"));
        }

        /// <summary>
        /// Presses a portable dialog button and waits for the worker to bring the dialog back.
        /// </summary>
        private void Run(string button, string endAction)
        {
            // Clearing the record first keeps an end action left by an earlier run from satisfying
            // the wait at once.
            this.Panes.Clear();
            this.Menu(button).PerformClick();
            Pump(() => this.Panes.Contains(endAction + ":PortableDrve"));
        }

        /// <summary>
        /// The tree shown (0 left, 1 right) as "Branch" and "Branch/Leaf".
        /// </summary>
        private string Tree(int side)
        {
            string shown = string.Empty;
            // Find lists controls depth first, so index 0 is the first tree view inside the
            // dialog; only two levels are read, which covers every view these tests compare.
            foreach (TreeNode branch in Find<TreeView>(this.Portable)[side].Nodes)
            {
                shown += branch.Text + ";";
                foreach (TreeNode leaf in branch.Nodes)
                    shown += branch.Text + "/" + leaf.Text + ";";
            }
            return shown;
        }

        /// <summary>
        /// The pane's own message (the delete prompts bypass the controller's event): its text,
        /// answered with the button of that caption.
        /// </summary>
        private string AnswerPane(string button)
        {
            // Find walks the whole window, so hidden buttons and the MultiButtons of dialog menus
            // are skipped, leaving the pane's own captioned buttons.
            foreach (Button b in Find<Button>(this.Window))
            {
                if (b.Visible && b.Text == button && !(b is MultiButton))
                {
                    // The message is read before the click, while the pane is still shown; it is
                    // the first control of the button's grandparent.
                    string text = b.Parent.Parent.Controls[0].Text;
                    b.PerformClick();
                    return text;
                }
            }
            // Null means no visible button had that caption.
            return null;
        }

        [Fact]
        public void TransferListsDrivesScansAndShowsBothTreesByEachView()
        {
            // R gets no capacity, so its entry in the drive list carries no size and only the form
            // of its row is checked.
            this.AddDrive("R", 0);
            string q = this.AddDrive("Q", 50000000);
            MakeMedia(q + "Music/Anna/Blue/one.mp3", "One", "Anna", "Blue", "Jazz", 1);
            MakeMedia(q + "Music/Anna/Blue/two.mp3", "Two", "Anna", "Blue", "Jazz", 2);
            MakeMedia(q + "Video/film.wmv", "Film", "Ben", string.Empty, string.Empty, 0);
            this.Start();
            this.AddToLibrary("Three", "Carl", "Red", "Pop", 1);
            MakeMedia(this.VideoDir + "/clip.wmv", "Clip", "Dora", string.Empty, string.Empty, 0);
            this.Controller.AddNewVideoToLibrary("Clip", @"\\" + this.Node + @"\Video\clip.wmv");

            Press(this.Window, "btnTransferMedia");
            ArrayList rows = Rows(this.Controller.dialogSelectDrive);
            // Each row reads code|cells; 50000000 bytes shows as 47MB, matching 50000000 / 1048576
            // = 47.68 with the fraction dropped.
            Assert.Equal("/Q/|/Q|Yes|47MB", rows[1]);
            Assert.Matches(@"^/R/\|/R\|No\|[1-9][0-9]*MB$", (string)rows[0]);

            this.OpenTransfer(q);
            // The first recorded pane is the busy one, shown while the drive is scanned.
            Assert.Equal("LoadFromPortable:Busy", this.Panes[0]);
            Assert.True(this.Portable.Visible);
            // The left tree is the drive and the right the library, both grouped by album at
            // first.
            Assert.Equal("Blue;Blue/One;Blue/Two;", this.Tree(0));
            Assert.Equal("Red;Red/Three;", this.Tree(1));

            // Children 1 to 3 of View By group by artist, by genre with "Album (Artist)" leaves,
            // and by video file; the drive's Film and the library's Clip land on opposite sides.
            this.Menu("btnViewBy").SelectChild(1);
            Assert.Equal("Anna;Anna/Blue;", this.Tree(0));
            Assert.Equal("Carl;Carl/Red;", this.Tree(1));
            this.Menu("btnViewBy").SelectChild(2);
            Assert.Equal("Jazz;Jazz/Blue (Anna);", this.Tree(0));
            Assert.Equal("Pop;Pop/Red (Carl);", this.Tree(1));
            this.Menu("btnViewBy").SelectChild(3);
            Assert.Equal("Video Files;Video Files/Film;", this.Tree(0));
            Assert.Equal("Video Files;Video Files/Clip;", this.Tree(1));
        }

        [Fact]
        public void AddToLibraryCopiesSelectedTracksAsArtistAlbumAndShowsProgress()
        {
            string q = this.AddDrive("Q", 0);
            MakeMedia(q + "Music/x/one.mp3", "One", "Anna", "Blue", "Jazz", 1);
            MakeMedia(q + "Music/x/two.mp3", "Two", "Anna", "Blue", "Jazz", 2);
            MakeMedia(q + "Music/y/three.mp3", "Three", "Dora", "Gold", "Pop", 1);
            this.Start();
            List<string> percentages = new List<string>();
            foreach (Label label in Find<Label>(this.Controller.dialogBusy))
                label.TextChanged += delegate { percentages.Add(label.Text); };
            this.OpenTransfer(q);

            // Clicking the album node selects its tracks; they are copied into Artist/Album
            // folders named from the tags, so one.mp3 in folder x arrives as Anna/Blue/One.mp3.
            this.Portable.TreeLeftClickNode("Blue");
            this.Run("btnAddToLibrary", "PortableAddToPortableStart");

            Assert.True(File.Exists(this.MusicDir + "/Anna/Blue/One.mp3"));
            Assert.Equal("Two", ReadTag(this.MusicDir + "/Anna/Blue/Two.mp3").Title);
            string xml = File.ReadAllText(this.MusicDir + "/MusicLibrary.xml");
            // Library URLs are stored relative to the library folder, with backslashes.
            Assert.Contains(@"<URL>\Anna\Blue\One.mp3</URL>", xml);
            Assert.Contains(@"<URL>\Anna\Blue\Two.mp3</URL>", xml);
            Assert.Contains("100%", percentages);
            Assert.Equal("Blue;Blue/One;Blue/Two;", this.Tree(1));

            // A file where the artist's folder must go: the track is skipped, by Artist too.
            File.WriteAllText(this.MusicDir + "/Dora", "notes");
            // Selecting Dora in the Artist view shows the skip holds there too: the blocking file
            // keeps its text and no Dora branch appears.
            this.Menu("btnViewBy").SelectChild(1);
            this.Portable.TreeLeftClickNode("Dora");
            this.Run("btnAddToLibrary", "PortableAddToPortableStart");
            Assert.Equal("notes", File.ReadAllText(this.MusicDir + "/Dora"));
            Assert.Equal("Anna;Anna/Blue;", this.Tree(1));
        }

        [Fact]
        public void AddToPortableCopiesSelectedLibraryTracksToTheDrive()
        {
            string q = this.AddDrive("Q", 0);
            this.Start();
            this.AddToLibrary("Three", "Carl", "Red", "Pop", 1);
            this.AddToLibrary("Four", "Carl", "Green", "Pop", 1);
            // A library track whose file has gone needs no space and is not copied.
            this.AddToLibrary("Gone", "Carl", "Red", "Pop", 2);
            File.Delete(this.MusicDir + "/Carl/Red/Gone.mp3");
            this.OpenTransfer(q);

            // Only the Red album is selected on the library side, so Green's Four stays behind and
            // the missing Gone file adds nothing.
            this.Portable.TreeRightClickNode("Red");
            this.Run("btnAddToPortable", "PortableAddToPortableStart");

            // The drive layout mirrors the library: Music/Artist/Album/Title.mp3 under the drive
            // root.
            Assert.Equal("Three", ReadTag(q + "Music/Carl/Red/Three.mp3").Title);
            Assert.False(Directory.Exists(q + "Music/Carl/Green"));
            Assert.Equal("Red;Red/Three;", this.Tree(0));
        }

        [Fact]
        public void SynchroniseCopiesWhatIsMissingBothWays()
        {
            string q = this.AddDrive("Q", 0);
            MakeMedia(q + "Music/Anna/Blue/one.mp3", "One", "Anna", "Blue", "Jazz", 1);
            MakeMedia(q + "Video/film.wmv", "Film", "Ben", string.Empty, string.Empty, 0);
            this.Start();
            this.AddToLibrary("Three", "Carl", "Red", "Pop", 1);
            // A library track whose file has gone is skipped.
            this.AddToLibrary("Gone", "Carl", "Red", "Pop", 2);
            File.Delete(this.MusicDir + "/Carl/Red/Gone.mp3");
            MakeMedia(this.VideoDir + "/clip.wmv", "Clip", "Dora", string.Empty, string.Empty, 0);
            this.Controller.AddNewVideoToLibrary("Clip", @"\\" + this.Node + @"\Video\clip.wmv");
            this.OpenTransfer(q);

            // Synchronise needs no selection; it copies each side's missing music and video to the
            // other side.
            this.Run("btnSynchronise", "SynchroniseEnd");

            Assert.True(File.Exists(q + "Music/Carl/Red/Three.mp3"));
            Assert.True(File.Exists(q + "Video/clip.wmv"));
            Assert.True(File.Exists(this.MusicDir + "/Anna/Blue/One.mp3"));
            Assert.True(File.Exists(this.VideoDir + "/film.wmv"));
            Assert.Contains("<Title>Film</Title>", File.ReadAllText(this.VideoDir + "/VideoLibrary.xml"));
            Assert.Equal("Blue;Blue/One;Red;Red/Three;", this.Tree(0));
            // Gone keeps its library row although its file was not copied, so it shows on the
            // right but not on the left.
            Assert.Equal("Blue;Blue/One;Red;Red/Three;Red/Gone;", this.Tree(1));
        }

        [Fact]
        public void SynchroniseWithoutSpaceAsksThenCopiesWhatFitsAndSkipsMissingFiles()
        {
            string q = this.StartWithTwoLargeTracks();
            // The drive starts with an empty Music folder and no tracks.
            Directory.CreateDirectory(q + "Music");
            this.AddToLibrary("Gone", "Carl", "Red", "Pop", 3);
            File.Delete(this.MusicDir + "/Carl/Red/Gone.mp3");
            this.OpenTransfer(q);

            this.Menu("btnSynchronise").PerformClick();
            Pump(() => this.Message != null);
            // The space prompt comes through the controller's message event; the top button
            // accepts copying as much as fits.
            this.Answer(true);
            Pump(() => this.Panes.Contains("SynchroniseEnd:PortableDrve"));
            // With 3000000 bytes free, only one of the two padded tracks fits: Three is copied and
            // Four is not.
            Assert.True(File.Exists(q + "Music/Carl/Red/Three.mp3"));
            Assert.False(File.Exists(q + "Music/Carl/Red/Four.mp3"));
        }

        [Fact]
        public void DeleteSelectedAndDeleteAllAskThenRemoveFromTheDrive()
        {
            string q = this.AddDrive("Q", 0);
            MakeMedia(q + "Music/Anna/Blue/one.mp3", "One", "Anna", "Blue", "Jazz", 1);
            MakeMedia(q + "Music/Anna/Blue/two.mp3", "Two", "Anna", "Blue", "Jazz", 2);
            MakeMedia(q + "Music/Anna/Green/four.mp3", "Four", "Anna", "Green", "Jazz", 1);
            this.Start();
            this.OpenTransfer(q);

            this.Portable.TreeLeftClickNode("Blue");
            // Cleared so that the later wait sees only the end of this delete.
            this.Panes.Clear();
            this.Menu("btnDeleteSelected").PerformClick();
            // Nothing is removed until the prompt is answered.
            Assert.True(File.Exists(q + "Music/Anna/Blue/one.mp3"));
            Assert.Equal("Delete the selected media from the portable drive?", this.AnswerPane("Ok"));
            Pump(() => this.Panes.Contains("DeleteSelectedEnd:PortableDrve"));
            // Deleting the whole album removes its folder from the drive, leaving Green as the
            // only album.
            Assert.False(Directory.Exists(q + "Music/Anna/Blue"));
            Assert.Equal("Green;Green/Four;", this.Tree(0));

            this.Menu("btnDeleteAll").PerformClick();
            // Cancel leaves the drive untouched.
            Assert.Equal("Delete all media from the portable drive?", this.AnswerPane("Cancel"));
            Assert.True(File.Exists(q + "Music/Anna/Green/four.mp3"));
            this.Menu("btnDeleteAll").PerformClick();
            this.AnswerPane("Ok");
            // Pump until the drive tree is empty, which marks this delete as done.
            Pump(() => this.Tree(0) == string.Empty);
            Assert.False(File.Exists(q + "Music/Anna/Green/four.mp3"));
            // Delete All removes the media but keeps the Music folder, and with nothing left its
            // button turns Disabled.
            Assert.True(Directory.Exists(q + "Music"));
            Assert.Equal(ButtonState.Disabled, this.Menu("btnDeleteAll").State);
        }

        [Fact]
        public void PortableButtonsNeedASelection()
        {
            string q = this.AddDrive("Q", 0);
            MakeMedia(q + "Music/Anna/Blue/one.mp3", "One", "Anna", "Blue", "Jazz", 1);
            this.Start();
            this.AddToLibrary("Three", "Carl", "Red", "Pop", 1);
            this.OpenTransfer(q);
            // Before any selection the drive-side buttons are Disabled, while Add To Portable
            // shows the Selected state.
            Assert.Equal(ButtonState.Disabled, this.Menu("btnAddToLibrary").State);
            Assert.Equal(ButtonState.Disabled, this.Menu("btnDeleteSelected").State);
            Assert.Equal(ButtonState.Selected, this.Menu("btnAddToPortable").State);

            this.Portable.TreeLeftClickNode("Blue");
            this.Portable.TreeRightClickNode("Red");
            Assert.Equal(ButtonState.Enabled, this.Menu("btnAddToLibrary").State);
            Assert.Equal(ButtonState.Enabled, this.Menu("btnDeleteSelected").State);
            Assert.Equal(ButtonState.Enabled, this.Menu("btnAddToPortable").State);

            // Clicking the same nodes again clears both selections, and all three buttons go
            // Disabled.
            this.Portable.TreeLeftClickNode("Blue");
            this.Portable.TreeRightClickNode("Red");
            Assert.Equal(ButtonState.Disabled, this.Menu("btnAddToLibrary").State);
            Assert.Equal(ButtonState.Disabled, this.Menu("btnDeleteSelected").State);
            Assert.Equal(ButtonState.Disabled, this.Menu("btnAddToPortable").State);
        }

        [Fact]
        public void AddToPortableWithoutSpaceAsksAndCopiesOnlyWhenConfirmed()
        {
            string q = this.StartWithTwoLargeTracks();
            this.OpenTransfer(q);
            this.Portable.TreeRightClickNode("Red");

            this.Menu("btnAddToPortable").PerformClick();
            // The two padded tracks do not fit the 3000000-byte drive, so a prompt arrives giving
            // the sizes in MB.
            Pump(() => this.Message != null);
            Assert.Equal("There is not enough free space: 3MB is needed and 2MB is free. Copy as much as fits?", this.Message.Message);
            // The bottom button declines; Wait then gives any worker started anyway half a second
            // before the drive is checked for mp3 files.
            this.Answer(false);
            Wait(0.5);
            Assert.Empty(Directory.GetFiles(q + "Music", "*.mp3", SearchOption.AllDirectories));

            // Cleared so that the wait below sees only this run's end action.
            this.Panes.Clear();
            this.Menu("btnAddToPortable").PerformClick();
            Pump(() => this.Message != null);
            this.Answer(true);
            Pump(() => this.Panes.Contains("PortableAddToPortableStart:PortableDrve"));
            Assert.True(File.Exists(q + "Music/Carl/Red/Three.mp3"));
        }

        [Fact]
        public void AddToLibraryWithoutSpaceAsksAndCopiesWhatFits()
        {
            string q = this.AddDrive("Q", 0);
            MakeMedia(q + "Music/Anna/Blue/one.mp3", "One", "Anna", "Blue", "Jazz", 1);
            MakeMedia(q + "Music/Anna/Blue/two.mp3", "Two", "Anna", "Blue", "Jazz", 2);
            Pad(q + "Music/Anna/Blue/one.mp3", 1200000);
            Pad(q + "Music/Anna/Blue/two.mp3", 1200000);
            // The library moves to drive R of 2200000 bytes, set before Start so the window opens
            // on it; each drive track is the fixture plus 1200000 bytes, more than R holds for
            // both.
            string library = this.AddDrive("R", 2200000) + "Music";
            Directory.CreateDirectory(library);
            GlobalProperties.Instance.EntertainmentMusicLibraryLocation = library;
            this.Start();
            this.OpenTransfer(q);
            this.Portable.TreeLeftClickNode("Blue");

            this.Menu("btnAddToLibrary").PerformClick();
            Pump(() => this.Message != null);
            Assert.Equal("There is not enough free space: 2MB is needed and 2MB is free. Copy as much as fits?", this.Message.Message);
            // The bottom button declines; after the half-second wait the library must still hold
            // no mp3.
            this.Answer(false);
            Wait(0.5);
            Assert.Empty(Directory.GetFiles(library, "*.mp3", SearchOption.AllDirectories));

            this.Panes.Clear();
            this.Menu("btnAddToLibrary").PerformClick();
            Pump(() => this.Message != null);
            this.Answer(true);
            Pump(() => this.Panes.Contains("PortableAddToPortableStart:PortableDrve"));
            // Only One fits, and the right tree shows only the track that was copied.
            Assert.Equal(new string[] { library + "/Anna/Blue/One.mp3" }, Directory.GetFiles(library, "*.mp3", SearchOption.AllDirectories));
            Assert.Equal("Blue;Blue/One;", this.Tree(1));
        }
    }
}
