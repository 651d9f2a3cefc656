/*
 * Tests the Modify Music dialog on a library built from tagged mp3 files. The tests cover the View
 * By tree and how it persists into a new window, edits written into both the files' tags and the
 * saved library, empty edits and deletes with nothing chosen, deleting albums together with their
 * files and unused rows, and copying a chosen image over an album's art. Trees and the library are
 * compared as strings through the LibraryTest helpers.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Torrimex.Obdatra.Common.UI;
using Xunit;

namespace Torrimex.Obdatra.Applications.Entertainment.Tests
{
    public class MusicTests : LibraryTest
    {
        private string One
        {
            get { return this.MusicDir + "/Anna/Blue/01.mp3"; }
        }

        private string Two
        {
            get { return this.MusicDir + "/Anna/Blue/02.mp3"; }
        }

        /// <summary>
        /// Album Blue (id 1) by Anna holding tracks One (id 1) and Two (id 2), opened for editing.
        /// </summary>
        private NavMusicLibDialog OpenBlue()
        {
            MakeMedia(this.One, "One", "Anna", "Blue", "Jazz", 1);
            MakeMedia(this.Two, "Two", "Anna", "Blue", "Jazz", 2);
            this.BuildLibrary();
            Press(this.Window, "btnModifyMusic");
            return this.Controller.dialogEditMusicLibrary;
        }

        /// <summary>
        /// Presses Delete and answers yes to the confirmation it raises.
        /// </summary>
        private void Delete(NavMusicLibDialog dialog)
        {
            Button(dialog.DialogMenu, "btnDelete").PerformClick();
            this.Answer(true);
        }

        [Fact]
        public void ModifyMusicViewByShowsTheChosenTreeAfterARestart()
        {
            MakeMedia(this.MusicDir + "/Anna/Blue/01.mp3", "One", "Anna", "Blue", "Jazz", 1);
            MakeMedia(this.MusicDir + "/Ben/Red/01.mp3", "Two", "Ben", "Red", "Rock", 1);
            this.BuildLibrary();
            Press(this.Window, "btnModifyMusic");
            NavMusicLibDialog dialog = this.Controller.dialogEditMusicLibrary;
            Assert.Equal("Blue(One) Red(Two)", Tree(dialog));
            MultiButton viewBy = Button(dialog.DialogMenu, "btnViewBy");
            // View By children 0, 1 and 2 give the album, artist and genre trees, and the choice
            // is saved to the state file at once.
            viewBy.SelectChild(1);
            Assert.Equal("Anna(Blue) Ben(Red)", Tree(dialog));
            viewBy.SelectChild(2);
            Assert.Equal("Jazz(Blue) Rock(Red)", Tree(dialog));
            Assert.Contains("<StateValue>Genre</StateValue>", File.ReadAllText(this.Root + "/Torrimex.Obdatra.Data.LocalData.EntertainmentState.xml"));

            // A new window reads the saved view; it is only hidden afterwards, like this.Window.
            MainWindow restarted = new MainWindow();
            restarted.Show();
            MultiButton again = Button(restarted.Controller.dialogEditMusicLibrary.DialogMenu, "btnViewBy");
            // The new window's View By comes up on child 2, read from the saved Genre.
            Assert.Equal(2, again.CurrentSelectedChildIndex);
            Press(restarted, "btnModifyMusic");
            Assert.Equal("Jazz(Blue) Rock(Red)", Tree(restarted.Controller.dialogEditMusicLibrary));
            // The album view is chosen again, so the state file no longer holds Genre.
            again.SelectChild(0);
            restarted.Hide();
        }

        [Fact]
        public void ModifyMusicEditsWriteTheTagsIntoTheFiles()
        {
            NavMusicLibDialog dialog = this.OpenBlue();
            // With a single album, code 2 is track Two, and renaming it rewrites both its title
            // tag and the tree at once.
            dialog.TreeClickNode("2");
            Edit(dialog, "_textBoxTrack", "Deux");
            Assert.Equal("Deux", ReadTag(this.Two).Title);
            Assert.Equal("Blue(One,Deux)", Tree(dialog));

            dialog.TreeClickNode("1");
            // Counting starts after choosing the album, so only the announcements of the artist
            // edit are counted.
            ChangeCounter changes = CountChanges();
            // The album artist edit reaches every track file of the album, One and Two, as well as
            // the saved ArtistName.
            Edit(dialog, "_textBoxArtist", "Cara");
            Assert.Equal("Cara", ReadTag(this.One).FirstAlbumArtist);
            Assert.Equal("Cara", ReadTag(this.Two).FirstAlbumArtist);
            Assert.Contains("<ArtistName>Cara</ArtistName>", this.Xml);
            Assert.NotEqual(0, changes.Count);

            // A library file that cannot be written announces no change.
            BlockFile(this.MusicDir + "/MusicLibrary.xml");
            // The count is reset so that only the label edit is measured. With the library file
            // blocked, its save fails and the count must stay 0.
            changes.Count = 0;
            Edit(dialog, "_textBoxLabel", "Blue Note");
            Assert.Equal(0, changes.Count);
        }

        [Fact]
        public void ModifyMusicIgnoresAnEmptyEditAndDeleteWithoutSelection()
        {
            NavMusicLibDialog dialog = this.OpenBlue();
            dialog.TreeClickNode("2");
            // An empty title is not applied, so both the tag and the saved name keep Two.
            Edit(dialog, "_textBoxTrack", string.Empty);
            Assert.Equal("Two", ReadTag(this.Two).Title);
            Assert.Contains("<Name>Two</Name>", this.Xml);

            // Chosen, then unchosen.
            dialog.TreeClickNode("2");
            dialog.TreeClickNode("2");
            // After the second click nothing is chosen, so Delete raises no message and removes no
            // file.
            Button(dialog.DialogMenu, "btnDelete").PerformClick();
            Assert.Null(this.Message);
            Assert.True(File.Exists(this.Two));
        }

        [Fact]
        public void ModifyMusicDeleteAlbumRemovesItsFilesAndOrphanRows()
        {
            MakeMedia(this.One, "One", "Anna", "Blue", "Jazz", 1);
            // Red's album artist is Ben; its track's artist is Anna, who also made Blue.
            string red = this.MusicDir + "/Ben/Red/01.mp3";
            MakeMedia(red, "Two", "Anna", "Red", "Rock", 1);
            // The tag is rewritten and saved before the library is built, so the scan reads Ben as
            // Red's album artist.
            using (TagLib.File file = TagLib.File.Create(red))
            {
                file.Tag.AlbumArtists = new string[] { "Ben" };
                file.Save();
            }
            this.BuildLibrary();
            Press(this.Window, "btnModifyMusic");
            NavMusicLibDialog dialog = this.Controller.dialogEditMusicLibrary;

            // Here code 2 is album Red. Deleting it removes the Ben folder and the Red, Ben and
            // Rock rows, while Anna stays because One still uses her.
            dialog.TreeClickNode("2");
            this.Delete(dialog);
            Assert.False(Directory.Exists(this.MusicDir + "/Ben"));
            Assert.DoesNotContain(">Red<", this.Xml);
            Assert.DoesNotContain(">Ben<", this.Xml);
            Assert.DoesNotContain(">Rock<", this.Xml);
            Assert.Contains(">Anna<", this.Xml);
            Assert.Equal("Blue(One)", Tree(dialog));

            // Anna and Jazz are album and track artist/genre of One: removed once, without error.
            // Anna's folder keeps the file of its own that it holds.
            File.WriteAllText(this.MusicDir + "/Anna/notes.txt", "notes");
            dialog.TreeClickNode("1");
            // This deletes the last album, leaving no track rows and an empty tree.
            this.Delete(dialog);
            Assert.False(File.Exists(this.One));
            Assert.True(File.Exists(this.MusicDir + "/Anna/notes.txt"));
            Assert.DoesNotContain(">Anna<", this.Xml);
            Assert.DoesNotContain(">Jazz<", this.Xml);
            Assert.DoesNotContain("<Track>", this.Xml);
            Assert.Equal(string.Empty, Tree(dialog));
        }

        [Fact]
        public void EditArtCopiesTheChosenImageOverTheAlbumArt()
        {
            // Drive J holds an 8 by 8 JPEG at its root for the image chooser to find.
            string drive = this.AddDrive("J", 0);
            using (Bitmap image = new Bitmap(8, 8))
            {
                image.Save(drive + "cover.jpg", ImageFormat.Jpeg);
            }
            NavMusicLibDialog dialog = this.OpenBlue();
            dialog.TreeClickNode("1");
            Button(dialog.DialogMenu, "btnEditArt").PerformClick();
            NavScrollingGridDialog images = this.Controller.dialogChooseImage;
            // The chooser opens on the list of drives, so column 1 shows J's path.
            Assert.Equal("ShowImages:ChooseImage", this.LastPane);
            Assert.Equal(drive, Grid(images, 1));

            images.GridSetRowSelected(0, true, true);
            // Move Down on the chosen drive opens it and lists its files.
            Button(images.DialogMenu, "btnMoveDown").PerformClick();
            Assert.Equal("cover.jpg", Grid(images, 1));
            // The drive's root has no parent: Parent Folder lists the drives again.
            Button(images.DialogMenu, "btnGetParent").PerformClick();
            Assert.Equal(drive, Grid(images, 1));
            images.GridSetRowSelected(0, true, true);
            Button(images.DialogMenu, "btnMoveDown").PerformClick();
            images.GridSetRowSelected(0, true, true);
            // Set Image copies the chosen file, byte for byte, over both AlbumArtLarge.jpg and
            // AlbumArtSmall.jpg of the chosen album, then returns to Edit Music.
            Button(images.DialogMenu, "btnSetImage").PerformClick();
            byte[] cover = File.ReadAllBytes(drive + "cover.jpg");
            Assert.Equal(cover, File.ReadAllBytes(this.MusicDir + "/Anna/Blue/AlbumArtLarge.jpg"));
            Assert.Equal(cover, File.ReadAllBytes(this.MusicDir + "/Anna/Blue/AlbumArtSmall.jpg"));
            Assert.Equal("ReturnFromSelectImage:EditMusic", this.LastPane);
        }
    }
}
