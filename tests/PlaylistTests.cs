using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torrimex.Obdatra.Common.UI;
using Xunit;

namespace Torrimex.Obdatra.Applications.Entertainment.Tests
{
    public class PlaylistTests : LibraryTest
    {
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
            this.dialog.TreeClickNode("Blue");
            this.Press("btnAdd");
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
            Assert.Equal("Playlist1", this.dialog.TextBoxContent);
            Assert.Contains("<Name>Playlist1</Name>", this.Xml);
            Edit(this.dialog, "_textBox", "Road");
            this.AddBlue();
            Assert.Equal("One,Two,Three", Grid(this.dialog, 0));
            Assert.Equal("1:One,2:Two,3:Three", this.Entries("Road"));

            this.dialog.GridSetRowSelected(2, true, true);
            this.Press("btnRemove");
            Assert.Equal("One,Three", Grid(this.dialog, 0));
            Assert.Equal("1:One,2:Three", this.Entries("Road"));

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
            this.dialog.GridSetRowSelected(1, true, true);
            this.Press("btnMovePosition");
            move.SelectChild(1);
            Assert.Equal("Two,One,Three", Grid(this.dialog, 0));
            Assert.Equal("1:Two,2:One,3:Three", this.Entries("Playlist1"));
            this.Press("btnCancel");
            Assert.Equal("One,Two,Three", Grid(this.dialog, 0));
            Assert.Equal("1:One,2:Two,3:Three", this.Entries("Playlist1"));

            this.dialog.GridSetRowSelected(3, true, true);
            this.Press("btnMovePosition");
            move.SelectChild(0);
            Assert.Equal("One,Three,Two", Grid(this.dialog, 0));
            Assert.Equal("1:One,2:Three,3:Two", this.Entries("Playlist1"));
        }

        [Fact]
        public void SelectPlaylistLoadsAPlaylistAndAddNewStartsOne()
        {
            this.Enter();
            this.AddBlue();
            this.Press("btnHDMDisplayPlaylistLibrary");
            Press(this.Window, "btnMaintainPlaylists");
            Assert.Equal("Playlist2", this.dialog.TextBoxContent);

            this.Press("comboPlaylistName");
            NavScrollingGridDialog select = this.Controller.dialogSelectPlayList;
            Assert.Equal("SelectPlaylist:SelectPlaylist", this.LastPane);
            Assert.Equal("Playlist1", Grid(select, 0));
            select.GridSetRowSelected(0, true, true);
            Button(select.DialogMenu, "btnSelectPlayList").PerformClick();
            Assert.Equal("SelectPlaylist:MaintainPlaylist", this.LastPane);
            Assert.Equal("Playlist1", this.dialog.TextBoxContent);
            Assert.Equal("One,Two,Three", Grid(this.dialog, 0));
            Assert.DoesNotContain("Playlist2", this.Xml);

            this.Press("comboPlaylistName");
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
            Edit(this.dialog, "_textBox", "Playlist1");
            Assert.Equal("Playlist2", this.dialog.TextBoxContent);
            Assert.Equal("Playlist1,Playlist2", string.Join(",", XElement.Load(this.MusicDir + "/MusicLibrary.xml").Elements("PlayList").Select(p => p.Element("Name").Value)));

            Edit(this.dialog, "_textBox", "Playlist3");
            this.AddBlue();
            this.Press("btnHDMDisplayPlaylistLibrary");
            Press(this.Window, "btnMaintainPlaylists");
            Assert.Equal("Playlist2", this.dialog.TextBoxContent);
        }

        [Fact]
        public void AddWithARowChosenInsertsThereAndSelectKeepsTheOrder()
        {
            this.Enter();
            // Leaves are track ids; a branch's code is its album name.
            this.dialog.TreeClickNode("1");
            this.Press("btnAdd");
            this.dialog.GridSetRowSelected(1, true, true);
            this.dialog.TreeClickNode("2");
            this.dialog.TreeClickNode("3");
            this.Press("btnAdd");
            Assert.Equal("Two,Three,One", Grid(this.dialog, 0));
            Assert.Equal("1:Two,2:Three,3:One", this.Entries("Playlist1"));

            this.Press("btnHDMDisplayPlaylistLibrary");
            Press(this.Window, "btnMaintainPlaylists");
            this.Press("comboPlaylistName");
            NavScrollingGridDialog select = this.Controller.dialogSelectPlayList;
            select.GridSetRowSelected(0, true, true);
            Button(select.DialogMenu, "btnSelectPlayList").PerformClick();
            Assert.Equal("Two,Three,One", Grid(this.dialog, 0));
        }

        [Fact]
        public void DeletingATrackRemovesItsPlaylistEntriesAndRenumbers()
        {
            this.Enter();
            this.AddBlue();
            this.Press("btnHDMDisplayPlaylistLibrary");
            Press(this.Window, "btnModifyMusic");
            NavMusicLibDialog music = this.Controller.dialogEditMusicLibrary;
            music.TreeClickNode("2");
            Button(music.DialogMenu, "btnDelete").PerformClick();
            this.Answer(true);
            Assert.False(File.Exists(this.MusicDir + "/Anna/Blue/02.mp3"));
            Assert.Equal("1:One,2:Three", this.Entries("Playlist1"));
            Assert.Contains("<Tracks>2</Tracks>", this.Xml);
        }
    }
}
