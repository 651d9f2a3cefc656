/*
 * Builds the library through the Media Location dialog and renders the shown tree, a grid column
 * and the saved music library as strings for comparison. LocationTests checks that setting the
 * location rebuilds both libraries from the node's files. It also checks that the controller's
 * public calls add, find and tag media, and that a library change event refreshes the video grid
 * only for Video.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Torrimex.Obdatra.Common.UI;
using Torrimex.Obdatra.EventMediator;
using Torrimex.Obdatra.EventMediatorPublishableEvents;
using Torrimex.Obdatra.SetupProperties;
using Xunit;

namespace Torrimex.Obdatra.Applications.Entertainment.Tests
{
    /// <summary>
    /// Builds the library the program's own way (Media Location on this.Node) and reads back
    /// the trees, grids and the saved music library.
    /// </summary>
    public abstract class LibraryTest : ProgramTest
    {
        /// <summary>
        /// Set Location is pressed on the dialog as it opens. The wait for the MediaLocationSet
        /// pane holds the test until the rebuild is done.
        /// </summary>
        protected void BuildLibrary()
        {
            this.Start();
            Press(this.Window, "btnMediaLocation");
            Button(this.Controller.dialogSetMediaLocation.DialogMenu, "btnSetLocation").PerformClick();
            Pump(() => this.Panes.Contains("MediaLocationSet:"));
        }

        protected string Xml
        {
            // The file is read again on each access, so assertions see the library as last saved.
            get { return File.ReadAllText(this.MusicDir + "/MusicLibrary.xml"); }
        }

        protected string LastPane
        {
            // This is the most recent pane recorded, used to check where a button led.
            get { return (string)this.Panes[this.Panes.Count - 1]; }
        }

        /// <summary>
        /// The tree shown, as "Branch(leaf,leaf) Branch(leaf)".
        /// </summary>
        protected static string Tree(Control dialog)
        {
            // Only the first TreeView and two levels are read. Album Blue with tracks One and Two
            // gives "Blue(One,Two)", and an empty tree gives the empty string.
            return string.Join(" ", Find<TreeView>(dialog)[0].Nodes.Cast<TreeNode>().Select(
                b => b.Text + "(" + string.Join(",", b.Nodes.Cast<TreeNode>().Select(l => l.Text)) + ")"));
        }

        /// <summary>
        /// One column of the grid's rows, comma separated.
        /// </summary>
        protected static string Grid(Control dialog, int column)
        {
            // Only the first ListView is read, and a grid with no rows gives the empty string.
            return string.Join(",", Find<ListView>(dialog)[0].Items.Cast<ListViewItem>().Select(i => i.SubItems[column].Text));
        }
    }

    public class LocationTests : LibraryTest
    {
        [Fact]
        public void SetMediaLocationRebuildsTheLibrariesFromTheNodesFiles()
        {
            MakeMedia(this.MusicDir + "/Anna/Blue/01.mp3", "One", "Anna", "Blue", "Jazz", 1);
            MakeMedia(this.VideoDir + "/film.wmv", "Film", "Ben", string.Empty, string.Empty, 0);
            // A stale album is saved first, so the rebuild can be seen to replace the library
            // rather than merge into it.
            File.WriteAllText(this.MusicDir + "/MusicLibrary.xml", "<MusicLibrary><Album><AlbumID>7</AlbumID><Name>Stale</Name></Album></MusicLibrary>");
            // Both locations are cleared, so the values asserted later can only come from the
            // dialog.
            GlobalProperties.Instance.EntertainmentMusicLibraryLocation = string.Empty;
            GlobalProperties.Instance.EntertainmentVideoLibraryLocation = string.Empty;
            this.Start();
            Press(this.Window, "btnMediaLocation");
            NavTextBoxGridDialog dialog = this.Controller.dialogSetMediaLocation;
            MultiButton set = Button(dialog.DialogMenu, "btnSetLocation");

            // A text matching no node leaves the box empty, and Set Location then does nothing, so
            // no busy pane is recorded.
            Edit(dialog, "_textBox", "nosuch" + this.Node);
            Assert.Equal(string.Empty, dialog.TextBoxContent);
            set.PerformClick();
            Assert.DoesNotContain("SetMediaLocation:Busy", this.Panes.Cast<string>());

            // Choosing the node's row lets Set Location start the rebuild.
            dialog.GridSetRowSelected(0, true, true);
            set.PerformClick();
            Pump(() => this.Panes.Contains("MediaLocationSet:"));
            // The locations are stored as UNC paths on the node and are also saved to
            // GlobalProperties.xml.
            Assert.Equal(@"\\" + this.Node + @"\Music", GlobalProperties.Instance.EntertainmentMusicLibraryLocation);
            Assert.Equal(@"\\" + this.Node + @"\Video", GlobalProperties.Instance.EntertainmentVideoLibraryLocation);
            Assert.Contains(@"\\" + this.Node + @"\Video", File.ReadAllText(this.Root + "/GlobalProperties.xml"));
            Assert.Contains("<Name>One</Name>", this.Xml);
            Assert.DoesNotContain("Stale", this.Xml);
            Assert.Contains("<Title>Film</Title>", File.ReadAllText(this.VideoDir + "/VideoLibrary.xml"));
            Press(this.Window, "btnModifyMusic");
            // The edit dialog shows the rebuilt album, not the stale one.
            Assert.Equal("Blue(One)", Tree(this.Controller.dialogEditMusicLibrary));
        }

        [Fact]
        public void PublicCallsAddFindAndTagMedia()
        {
            string song = this.MusicDir + "/Anna/Blue/01.mp3";
            MakeMedia(song, "One", "Anna", "Blue", "Jazz", 1);
            this.Start();
            // This is true only after the add, even with lowercase arguments, so the lookup
            // ignores case. The file on disk alone does not count, because Start builds no
            // library.
            Assert.False(this.Controller.CDInLibrary("anna", "blue"));
            // The track and art paths are relative to the music location and start with a
            // backslash.
            this.Controller.AddTrackToMusicLibrary("Blue", "Anna", "Jazz", "Label", "2001", string.Empty, "Blue (Anna)",
                @"\Anna\Blue\AlbumArtSmall.jpg", @"\Anna\Blue\AlbumArtLarge.jpg", "One", "Anna", "Jazz",
                @"\Anna\Blue\01.mp3", "0:01", string.Empty, string.Empty, 1, 1.0, false, true);
            Assert.True(this.Controller.CDInLibrary("anna", "blue"));
            Assert.Contains("<Name>One</Name>", this.Xml);

            // WriteHeaderInfo takes the UNC path on the node and writes the title tag into the
            // file under MusicDir. For a missing file it returns false.
            Assert.True(this.Controller.WriteHeaderInfo(@"\\" + this.Node + @"\Music\Anna\Blue\01.mp3", "Title", "Uno"));
            Assert.Equal("Uno", ReadTag(song).Title);
            Assert.False(this.Controller.WriteHeaderInfo(this.MusicDir + "/none.mp3", "Title", "Uno"));

            // The video is saved with its path relative to the video location, \film.wmv.
            this.Controller.AddNewVideoToLibrary("Film", @"\\" + this.Node + @"\Video\film.wmv");
            Assert.True(this.Controller.VideoExistsInLibrary("Film"));
            Assert.False(this.Controller.VideoExistsInLibrary("Other"));
            Assert.Contains(@"<Path>\film.wmv</Path>", File.ReadAllText(this.VideoDir + "/VideoLibrary.xml"));

            Press(this.Window, "btnModifyMusic");
            Assert.Equal("Blue(One)", Tree(this.Controller.dialogEditMusicLibrary));
        }

        [Fact]
        public void VideoLibraryChangedEventRebuildsTheVideoGrid()
        {
            this.Start();
            Press(this.Window, "btnModifyVideo");
            NavVideoLibDialog dialog = this.Controller.dialogEditVideoLibrary;
            this.Controller.AddNewVideoToLibrary("Film", @"\\" + this.Node + @"\Video\film.wmv");
            // The grid was filled when the dialog opened, so it stays empty until a Video change
            // event arrives. A Music event leaves it unchanged.
            Assert.Equal(string.Empty, Grid(dialog, 0));

            EventMediatorFacade.Publish(new EntertainmentLibraryChangedEventArgs(EntertainmentLib.Music));
            Assert.Equal(string.Empty, Grid(dialog, 0));
            EventMediatorFacade.Publish(new EntertainmentLibraryChangedEventArgs(EntertainmentLib.Video));
            Assert.Equal("Film", Grid(dialog, 0));
        }
    }
}
