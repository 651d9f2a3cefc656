/*
 * Tests Maintain Playlists on album Blue with three tracks. It checks that new playlists take the
 * lowest free PlaylistN name, that tracks are added, inserted, removed and moved, and that each
 * change is saved as PlayListTrack rows numbered from 1. Saved entries are read back with LINQ to
 * XML, joining each PlayListTrack to its Track by TrackID, and are compared with the dialog's
 * grid. Playlists are reopened through Select Playlist, and deleting a track in Modify Music is
 * checked to renumber the playlist that held it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Torrimex.Obdatra.Common.UI;
using Xunit;
using ButtonState = Torrimex.Obdatra.Common.UI.ButtonState;

namespace Torrimex.Obdatra.Applications.Entertainment.Tests
{
    public class PlaylistTests : LibraryTest
    {
        /// <summary>
        /// This is the Maintain Playlists dialog set by Enter, so each helper below needs Enter to
        /// have run first.
        /// </summary>
        private NavTreeGridDialog dialog;

        /// <summary>
        /// Album Blue with tracks One, Two, Three, and Maintain Playlists entered.
        /// </summary>
        private void Enter()
        {
            MakeMedia(this.MusicDir + "/Anna/Blue/01.mp3", "One", "Anna", "Blue", "Jazz", 1);
            MakeMedia(this.MusicDir + "/Anna/Blue/02.mp3", "Two", "Anna", "Blue", "Jazz", 2);
            MakeMedia(this.MusicDir + "/Anna/Blue/03.mp3", "Three", "Anna", "Blue", "Jazz", 3);
            this.BuildLibrary();
            Press(this.Window, "btnMaintainPlaylists");
            this.dialog = this.Controller.dialogMaintainPlaylist;
        }

        private void AddBlue()
        {
            // Chooses album Blue by its code, the album name, and adds its tracks in track order.
            this.dialog.TreeClickNode("Blue");
            this.Press("btnAdd");
        }

        /// <summary>
        /// Clicks playlist row (0 the first) as the user does.
        /// </summary>
        private void ClickRow(int row)
        {
            ListView list = Find<ListView>(this.dialog)[0];
            list.Items[row].Selected = true;
            // Setting Selected raises no Click, so the protected Control.OnClick is invoked by
            // reflection, as a mouse click would raise it.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { EventArgs.Empty });
        }

        private void Press(string button)
        {
            Button(this.dialog.DialogMenu, button).PerformClick();
        }

        /// <summary>
        /// The saved entries of a playlist as "position:track", in position order.
        /// </summary>
        private string Entries(string playlist)
        {
            // Single throws unless the name matches exactly one PlayList and each TrackID has
            // exactly one Track. Positions 1, 2, 3 holding One, Two, Three give
            // "1:One,2:Two,3:Three", sorted by number rather than by file order.
            XElement library = XElement.Load(this.MusicDir + "/MusicLibrary.xml");
            string id = library.Elements("PlayList").Single(p => (string)p.Element("Name") == playlist).Element("PlayListID").Value;
            return string.Join(",", library.Elements("PlayListTrack").Where(t => (string)t.Element("PlayListID") == id)
                .OrderBy(t => (int)t.Element("Position"))
                .Select(t => t.Element("Position").Value + ":" + library.Elements("Track")
                    .Single(k => (string)k.Element("TrackID") == (string)t.Element("TrackID")).Element("Name").Value));
        }

        [Fact]
        public void MaintainPlaylistCreatesRenamesFillsRemovesAndDeletes()
        {
            this.Enter();
            // Entering creates and saves Playlist1 before any track is added.
            Assert.Equal("Playlist1", this.dialog.TextBoxContent);
            Assert.Contains("<Name>Playlist1</Name>", this.Xml);
            // The rename applies to the saved playlist, so its entries are read back under Road.
            Edit(this.dialog, "_textBox", "Road");
            this.AddBlue();
            Assert.Equal("One,Two,Three", Grid(this.dialog, 0));
            Assert.Equal("1:One,2:Two,3:Three", this.Entries("Road"));

            // In this dialog GridSetRowSelected counts rows from 1, so row 2 is Two.
            this.dialog.GridSetRowSelected(2, true, true);
            this.Press("btnRemove");
            Assert.Equal("One,Three", Grid(this.dialog, 0));
            Assert.Equal("1:One,2:Three", this.Entries("Road"));

            // Yes removes the playlist and its entries, and a fresh Playlist1 is started, since it
            // is the lowest free name again.
            this.Press("btnDeletePlaylist");
            Assert.Equal("Delete Playlist", this.Message.Title);
            this.Answer(true);
            Assert.DoesNotContain(">Road<", this.Xml);
            Assert.DoesNotContain("<PlayListTrack>", this.Xml);
            Assert.Equal("Playlist1", this.dialog.TextBoxContent);
            Assert.Equal(string.Empty, Grid(this.dialog, 0));
        }

        [Fact]
        public void MaintainPlaylistMovesATrackAndCancelsTheMove()
        {
            this.Enter();
            this.AddBlue();
            MultiButton move = Button(this.dialog.DialogMenu, "btnMove");
            // With no row chosen, or no move started, Cancel Move changes nothing.
            this.Press("btnCancel");
            this.dialog.GridSetRowSelected(2, true, true);
            this.Press("btnCancel");
            Assert.Equal("One,Two,Three", Grid(this.dialog, 0));
            Assert.Equal("1:One,2:Two,3:Three", this.Entries("Playlist1"));

            // Row 1 (One) is picked up. Child 1 of Move moves it down one place per press, giving
            // Two,One,Three and then Two,Three,One. Cancel then restores the order from before the
            // move, both in the grid and in the saved entries.
            this.dialog.GridSetRowSelected(1, true, true);
            this.Press("btnMovePosition");
            move.SelectChild(1);
            Assert.Equal("Two,One,Three", Grid(this.dialog, 0));
            Assert.Equal("1:Two,2:One,3:Three", this.Entries("Playlist1"));
            move.SelectChild(1);
            Assert.Equal("1:Two,2:Three,3:One", this.Entries("Playlist1"));
            this.Press("btnCancel");
            Assert.Equal("One,Two,Three", Grid(this.dialog, 0));
            Assert.Equal("1:One,2:Two,3:Three", this.Entries("Playlist1"));

            this.dialog.GridSetRowSelected(3, true, true);
            this.Press("btnMovePosition");
            // Child 0 moves Three up one place. This move is kept, because no Cancel follows.
            move.SelectChild(0);
            Assert.Equal("One,Three,Two", Grid(this.dialog, 0));
            Assert.Equal("1:One,2:Three,3:Two", this.Entries("Playlist1"));
        }

        [Fact]
        public void SelectPlaylistLoadsAPlaylistAndAddNewStartsOne()
        {
            this.Enter();
            this.AddBlue();
            // Leaving and entering again starts Playlist2, since Playlist1 is taken.
            this.Press("btnHDMDisplayPlaylistLibrary");
            Press(this.Window, "btnMaintainPlaylists");
            Assert.Equal("Playlist2", this.dialog.TextBoxContent);

            this.Press("comboPlaylistName");
            NavScrollingGridDialog select = this.Controller.dialogSelectPlayList;
            Assert.Equal("SelectPlaylist:SelectPlaylist", this.LastPane);
            Assert.Equal("Playlist1", Grid(select, 0));
            select.GridSetRowSelected(0, true, true);
            // Loading Playlist1 drops the empty Playlist2 from the library.
            Button(select.DialogMenu, "btnSelectPlayList").PerformClick();
            Assert.Equal("SelectPlaylist:MaintainPlaylist", this.LastPane);
            Assert.Equal("Playlist1", this.dialog.TextBoxContent);
            Assert.Equal("One,Two,Three", Grid(this.dialog, 0));
            Assert.DoesNotContain("Playlist2", this.Xml);

            this.Press("comboPlaylistName");
            // Add New Playlist starts Playlist2 again with an empty grid and leaves Playlist1's
            // entries alone.
            Button(select.DialogMenu, "btnAddNewPlaylist").PerformClick();
            Assert.Equal("AddNewPlayList:MaintainPlaylist", this.LastPane);
            Assert.Equal("Playlist2", this.dialog.TextBoxContent);
            Assert.Equal(string.Empty, Grid(this.dialog, 0));
            Assert.Equal("1:One,2:Two,3:Three", this.Entries("Playlist1"));
        }

        [Fact]
        public void NewPlaylistTakesTheLowestFreeNumberAndARenameMayNotClash()
        {
            this.Enter();
            this.AddBlue();
            this.Press("btnHDMDisplayPlaylistLibrary");
            Press(this.Window, "btnMaintainPlaylists");
            // A rename to the taken name Playlist1 is refused, and the box reverts to Playlist2.
            Edit(this.dialog, "_textBox", "Playlist1");
            Assert.Equal("Playlist2", this.dialog.TextBoxContent);
            Assert.Equal("Playlist1,Playlist2", string.Join(",", XElement.Load(this.MusicDir + "/MusicLibrary.xml").Elements("PlayList").Select(p => p.Element("Name").Value)));

            // Once Playlist2 is renamed to Playlist3, its number is free, so the next new playlist
            // takes Playlist2, the lowest free number rather than one above the highest.
            Edit(this.dialog, "_textBox", "Playlist3");
            this.AddBlue();
            this.Press("btnHDMDisplayPlaylistLibrary");
            Press(this.Window, "btnMaintainPlaylists");
            Assert.Equal("Playlist2", this.dialog.TextBoxContent);
        }

        [Fact]
        public void AddWithARowChosenInsertsThereAndSelectKeepsTheOrder()
        {
            MakeMedia(this.MusicDir + "/Ben/Red/01.mp3", "Four", "Ben", "Red", "Jazz", 1);
            this.Enter();
            // Leaves are track ids; a branch's code is its album name.
            this.dialog.TreeClickNode("1");
            this.Press("btnAdd");
            // With row 1 (One) chosen, tracks 2 and 3 are inserted before it, giving
            // Two,Three,One.
            this.dialog.GridSetRowSelected(1, true, true);
            this.dialog.TreeClickNode("2");
            this.dialog.TreeClickNode("3");
            this.Press("btnAdd");
            Assert.Equal("Two,Three,One", Grid(this.dialog, 0));
            Assert.Equal("1:Two,2:Three,3:One", this.Entries("Playlist1"));

            // In Genre view the leaves are albums: Jazz's two go in from the chosen row on.
            Button(this.dialog.DialogMenu, "btnViewBy").SelectChild(2);
            // Jazz holds Blue (One, Two, Three) and Red (Four). Inserted before row 2, they give
            // Two, One, Two, Three, Four, then the old Three, One.
            this.dialog.GridSetRowSelected(2, true, true);
            this.dialog.TreeClickNode("Jazz");
            this.Press("btnAdd");
            Assert.Equal("Two,One,Two,Three,Four,Three,One", Grid(this.dialog, 0));
            Assert.Equal("1:Two,2:One,3:Two,4:Three,5:Four,6:Three,7:One", this.Entries("Playlist1"));
            // Row 5 is Four, and removing it moves each later position down by one.
            this.dialog.GridSetRowSelected(5, true, true);
            this.Press("btnRemove");
            Assert.Equal("1:Two,2:One,3:Two,4:Three,5:Three,6:One", this.Entries("Playlist1"));

            // A second click on the chosen row unchooses it, so Add goes to the end again.
            this.ClickRow(0);
            this.ClickRow(0);
            // With no row chosen, Remove is disabled, and the added track goes to the end.
            Assert.Equal(ButtonState.Disabled, Button(this.dialog.DialogMenu, "btnRemove").State);
            this.dialog.TreeClickNode("2");
            this.Press("btnAdd");
            Assert.Equal("Two,One,Two,Three,Three,One,Four", Grid(this.dialog, 0));

            this.Press("btnHDMDisplayPlaylistLibrary");
            Press(this.Window, "btnMaintainPlaylists");
            this.Press("comboPlaylistName");
            NavScrollingGridDialog select = this.Controller.dialogSelectPlayList;
            select.GridSetRowSelected(0, true, true);
            Button(select.DialogMenu, "btnSelectPlayList").PerformClick();
            // Reloading through Select Playlist shows the same order, taken from the saved
            // positions.
            Assert.Equal("Two,One,Two,Three,Three,One,Four", Grid(this.dialog, 0));
        }

        [Fact]
        public void DeletingATrackRemovesItsPlaylistEntriesAndRenumbers()
        {
            this.Enter();
            this.AddBlue();
            this.Press("btnHDMDisplayPlaylistLibrary");
            Press(this.Window, "btnModifyMusic");
            NavMusicLibDialog music = this.Controller.dialogEditMusicLibrary;
            // Deleting track Two in Modify Music also removes its playlist entry and closes the
            // gap, so Three moves from position 3 to 2. The album's track count becomes 2.
            music.TreeClickNode("2");
            Button(music.DialogMenu, "btnDelete").PerformClick();
            this.Answer(true);
            Assert.False(File.Exists(this.MusicDir + "/Anna/Blue/02.mp3"));
            Assert.Equal("1:One,2:Three", this.Entries("Playlist1"));
            Assert.Contains("<Tracks>2</Tracks>", this.Xml);
        }
    }
}
