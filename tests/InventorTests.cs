using System.IO;
using System.Linq;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class InventorTests
    {
        /// <summary>Past the licence check, with saved projects, on the Inventor screen.</summary>
        static void Inventor(params (string name, int type, int concepts)[] projects)
        {
            Play.StartLoggedIn();
            foreach (var p in projects) Make.Project(p.name, p.type, p.concepts);
            Play.Do("click InventorButton");
        }

        [Fact]
        public void GridShowsTheNewestProjectFirstWithItsNameOrTheDefault()
        {
            Inventor(("Cells", 0, 1), ("", 1, 1));
            string screen = Play.Show();
            Assert.True(screen.IndexOf("button 2 \"New project\"") < screen.IndexOf("button 1 \"Cells\""), screen);
        }

        [Fact]
        public void TheBetaNoticeShowsUntilDontShowIsTicked()
        {
            Inventor();
            PlayerPrefs.SetInt(Prefs.PPrefs_betaMaxProjects, 0);
            Play.Do("key Escape", "click InventorButton");
            Assert.Contains("DialogText: The beta version allows two projects.", Play.Show());
            Play.Do("click DontShowToggle", "click AcceptButton", "key Escape", "click InventorButton");
            Assert.DoesNotContain("DialogText", Play.Show());
        }

        [Fact]
        public void ToolbarFollowsTheSelection()
        {
            Inventor(("Cells", 0, 1), ("Planets", 1, 1));
            Play.Do("click 1");
            string one = Play.Show();
            Assert.Contains("button EditButton \"Edit\"\n", one);
            Assert.Contains("button PrintButton \"Print\"\n", one);
            Play.Do("click 2");
            Assert.Contains("button PrintButton \"Print\" (disabled)", Play.Show());
            Assert.Equal("Planets", Data.CurrentProject.name);

            Play.Do("click 1/Toggle", "click 2");
            string many = Play.Show();
            Assert.Contains("button EditButton \"Edit\" (disabled)", many);
            Assert.Contains("button DeleteButton \"Delete\"\n", many);
            Play.Do("click CancelButton");
            Assert.Null(Data.CurrentProject);
            Assert.Contains("button DeleteButton \"Delete\" (disabled)", Play.Show());
        }

        [Fact]
        public void NewProjectsOpenTheProjectEditor()
        {
            Inventor();
            Play.Do("click NewMarkerButton");
            Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal(0, Data.CurrentProject.type);
            Play.Do("key Escape");
            Play.StartLoggedIn(2);
            Play.Do("click NewMarkerlessButton");
            Assert.Equal(1, Data.CurrentProject.type);
            Assert.Equal(-1, Data.CurrentProject.id);
        }

        [Fact]
        public void EditOpensTheSelectedProject()
        {
            Inventor(("Cells", 0, 1), ("Planets", 0, 1));
            Play.Do("click 1", "click EditButton");
            Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal("Cells", Data.CurrentProject.name);
        }

        [Fact]
        public void DeletingTwoProjectsRemovesTheirScenesThumbnailsAndEntries()
        {
            Inventor(("Cells", 0, 1), ("Planets", 0, 1), ("Rocks", 0, 1));
            var cells = Data.AllProjects.projects[0];
            string scenePicture = FilesHelper.GetSceneURL(cells.scenes[0]), thumbnail = FilesHelper.GetProjectURL(cells.thumbnail);
            Play.Do("click 1/Toggle", "click 2", "click DeleteButton");
            Assert.Contains("DialogText: Delete 2 projects?", Play.Show());
            Play.Do("click OkButton");
            Assert.Equal("Rocks", Data.AllProjects.projects.Single().name);
            Assert.False(File.Exists(scenePicture));
            Assert.False(File.Exists(thumbnail));
            Assert.DoesNotContain(Data.Archive.items, i => i.id == cells.thumbnail || i.id == cells.scenes[0].id);
            Assert.DoesNotContain("button 1 ", Play.Show());
        }

        [Fact]
        public void PrintBuildsTheMarkerPdfWithTwoConceptsOnAPageAndOpensIt()
        {
            Inventor(("Cells", 0, 2));
            Play.Do("click 1");
            string printed = Play.Do("click PrintButton");
            Assert.Contains("DialogText: The marker PDF is saved", Play.Show());
            string pdf = Utils.pdf_path + "Cells1_markers.pdf";
            Assert.Contains("OpenURL " + pdf, printed);
            string text = System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(pdf));
            Assert.Equal(1, System.Text.RegularExpressions.Regex.Matches(text, "/Type\\s*/Page[^s]").Count);
            // Each picture is one image and its transparency mask.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(text, "/Subtype\\s*/Image").Count - System.Text.RegularExpressions.Regex.Matches(text, "/SMask").Count);
        }

        /// <summary>A package of Cells and Planets exported from the project list, kept beside the test files.</summary>
        internal static string Exported()
        {
            Inventor(("Cells", 0, 1), ("Planets", 0, 2));
            string folder = Path.Combine(Make.Folder, "exports");
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
            Directory.CreateDirectory(folder);
            Play.Do("click 1/Toggle", "click 2", "click SendButton", "click AcceptButton");
            Assert.Contains("SimpleFileBrowserCanvas", Play.Show() + string.Join(",", Runtime.Roots().Select(r => r.name)));
            Play.Do("pick " + folder);
            Assert.Contains("DialogText: The project was saved.", Play.Show());
            Play.Do("click AcceptButton");
            return Directory.GetFiles(folder).Single();
        }

        [Fact]
        public void AnExportedCopyImportsWithNewIdsAndEachReferenceOnItsOwnItem()
        {
            string package = Exported();
            Inventor(("Rocks", 0, 1));
            Play.Do("click ImportButton", "pick " + package);
            Assert.Contains("DialogText: 2 projects imported.", Play.Show());
            Play.Do("click AcceptButton");
            Assert.Equal(new[] { "Rocks", "Cells", "Planets" }, Data.AllProjects.projects.Select(p => p.name));
            Assert.Equal(new[] { 1, 2, 3 }, Data.AllProjects.projects.Select(p => p.id));
            Assert.Equal(4 + 4 + 6, Data.Archive.items.Length);
            var planets = Data.AllProjects.projects[2].scenes[0];
            Assert.Equal(new[] { "Planets0-marker0", "Planets0-marker1" }, planets.concepts.Select(c => Data.Archive.items.Single(i => i.id == c.id).name));
            Assert.Equal("Planets0-image1", Data.Archive.items.Single(i => i.id == planets.concepts[1].farContents.imageContents[0].id).name);
            Assert.Equal(Data.AllProjects.projects.Select(p => p.scenes[0].id).Distinct(), Data.AllProjects.projects.Select(p => p.scenes[0].id));
            Assert.True(File.Exists(FilesHelper.GetContentURL(Data.ArchiveConcepts.Single(c => c.id == planets.concepts[1].id))));
            Assert.Contains("button 3 \"Planets\"", Play.Show());
        }

        [Fact]
        public void ShareSavesThePackageWhereTheDialogSays()
        {
            Inventor(("Cells", 0, 1));
            string target = Path.Combine(Make.Folder, "shared-copy.aclass");
            Play.Do("click 1", "click ShareButton", "pick " + target);
            Assert.Contains("DialogText: 1 project  shared.", Play.Show());
            Play.Do("click AcceptButton");
            Assert.True(File.Exists(target));
            Assert.Empty(Directory.GetFiles(Utils.local_path, "*.aclass"));
        }

        [Fact]
        public void ADamagedPackageIsRefused()
        {
            Inventor(("Cells", 0, 1));
            string bad = Path.Combine(Play.DataPath, "bad.aclass");
            File.WriteAllBytes(bad, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31, 32, 33, 34, 35, 36, 37, 38, 39, 40, 41, 42, 43, 44, 45, 46, 47, 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 58, 59, 60, 61, 62, 63, 64 });
            Play.Do("click ImportButton", "pick " + bad);
            Assert.Contains("DialogText: The file is not a valid project package.", Play.Show());
            Assert.Single(Data.AllProjects.projects);
        }

        [Fact]
        public void ImportByQrDownloadsThePackageFromTheServer()
        {
            string package = Exported();
            Play.ServerUp();
            File.Copy(package, Path.Combine(Play.ServerFiles, "lesson.aclass"), true);
            Play.Do("camera " + Make.QR(Utils.server + "lesson.aclass", "qr-lesson"), "click ScanQRButton", "wait 60");
            Assert.Contains("DialogText: 2 projects imported.", Play.Show());
            Assert.Equal(4, Data.AllProjects.projects.Length);
            Play.Do("camera");
        }

        [Fact]
        public void AQrOfPlainTextIsNotAProjectAddress()
        {
            Inventor(("Cells", 0, 1));
            Play.Do("camera " + Make.QR("hello world", "qr-text"), "click ScanQRButton", "wait 60");
            Assert.Contains("DialogText: This QR code is not a project address.", Play.Show());
            Play.Do("click AcceptButton", "click StopQRButton", "wait 60");
            Assert.DoesNotContain("DialogText", Play.Show());
            Play.Do("camera");
        }

        [Fact]
        public void EscapeGoesHomeAndQueuedPdfDeletionsAreRetried()
        {
            Inventor();
            string stale = Path.Combine(Play.DataPath, "old_markers.pdf");
            File.WriteAllText(stale, "pdf");
            PlayerPrefs.SetString("PDFToDelete", stale + ";;");
            Play.Do("key Escape", "click InventorButton");
            Assert.False(File.Exists(stale));
            Assert.Equal("", PlayerPrefs.GetString("PDFToDelete"));
            Play.Do("key Escape");
            Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        }
    }
}
