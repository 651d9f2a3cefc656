/*
 * Checks that editing a video in the Modify Video dialog rewrites the file's tags and
 * VideoLibrary.xml and announces a library file change. It also checks that deleting the chosen
 * row removes both the file and its XML entry.
 */
using System;
using System.IO;
using System.Reflection;
using Torrimex.Obdatra.Common.UI;
using Xunit;

namespace Torrimex.Obdatra.Applications.Entertainment.Tests
{
    public class VideoTests : ProgramTest
    {
        [Fact]
        public void ModifyVideoEditsTheFileAndDeletesIt()
        {
            MakeMedia(this.VideoDir + "/film.wmv", "Film", "Anna", string.Empty, string.Empty, 0);
            this.Start();
            this.Controller.AddNewVideoToLibrary("Film", @"\\" + this.Node + @"\Video\film.wmv");
            Press(this.Window, "btnModifyVideo");
            NavVideoLibDialog dialog = this.Controller.dialogEditVideoLibrary;
            ChangeCounter changes = CountChanges();

            // Row 0 is the only video, Film.
            dialog.GridSetRowSelected(0, true, true);
            Edit(dialog, "_textTitle", "Trip");
            // The edit rebuilds the grid, so the next ones are made with no row chosen.
            Edit(dialog, "_textTitle", "Holiday");
            Edit(dialog, "_textAuthor", "Ben");
            Assert.Equal("Holiday", ReadTag(this.VideoDir + "/film.wmv").Title);
            Assert.Equal("Ben", ReadTag(this.VideoDir + "/film.wmv").FirstPerformer);
            Assert.Contains("<Title>Holiday</Title>", File.ReadAllText(this.VideoDir + "/VideoLibrary.xml"));
            Assert.EndsWith("|Holiday", (string)Rows(dialog)[0]);
            // The rebuilt grids run the row handler once a click.
            Delegate selected = (Delegate)typeof(NavGridDialogBase).GetField("GridRowSelected", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
            Assert.Single(selected.GetInvocationList());
            Assert.NotEqual(0, changes.Count);

            // A library file that cannot be written announces no change.
            string xml = this.VideoDir + "/VideoLibrary.xml";
            // With a folder in place of VideoLibrary.xml the save fails; the count is reset first
            // so only this edit is measured, and the folder is removed afterwards so the delete
            // below can write the file again.
            BlockFile(xml);
            changes.Count = 0;
            Edit(dialog, "_textDate", "2001");
            Assert.Equal(0, changes.Count);
            Directory.Delete(xml);

            // Delete needs a chosen row; its confirmation comes through the controller's message
            // event and is answered with the top button.
            dialog.GridSetRowSelected(0, true, true);
            Button(dialog.DialogMenu, "btnDelete").PerformClick();
            this.Answer(true);
            Assert.False(File.Exists(this.VideoDir + "/film.wmv"));
            Assert.DoesNotContain("Holiday", File.ReadAllText(this.VideoDir + "/VideoLibrary.xml"));
        }
    }
}
