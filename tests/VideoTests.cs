using System.IO;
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

            dialog.GridSetRowSelected(0, true, true);
            Edit(dialog, "_textTitle", "Trip");
            // The edit rebuilds the grid, so the next ones are made with no row chosen.
            Edit(dialog, "_textTitle", "Holiday");
            Edit(dialog, "_textAuthor", "Ben");
            Assert.Equal("Holiday", ReadTag(this.VideoDir + "/film.wmv").Title);
            Assert.Equal("Ben", ReadTag(this.VideoDir + "/film.wmv").FirstPerformer);
            Assert.Contains("<Title>Holiday</Title>", File.ReadAllText(this.VideoDir + "/VideoLibrary.xml"));
            Assert.EndsWith("|Holiday", (string)Rows(dialog)[0]);

            dialog.GridSetRowSelected(0, true, true);
            Button(dialog.DialogMenu, "btnDelete").PerformClick();
            this.Answer(true);
            Assert.False(File.Exists(this.VideoDir + "/film.wmv"));
            Assert.DoesNotContain("Holiday", File.ReadAllText(this.VideoDir + "/VideoLibrary.xml"));
        }
    }
}
