/*
 * Tests of the Viewer screen and the AR view it opens: the project list's order and selection,
 * printing markers, entering and leaving AR, camera switching, importing a package from disk or
 * through a QR code read by the camera, and sharing a screenshot or video. Each test starts a
 * fresh install past the licence check, as Viewer does before making its projects. Results are
 * read from the printed screen, Data's fields and files on disk.
 */
using System.IO;
using System.Linq;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class ViewerTests
    {

        /// <summary>Past the licence check, with saved projects, on the Viewer.</summary>
        static void Viewer(params (string name, int type)[] projects)
        {
            Play.StartLoggedIn();
            foreach (var p in projects) Make.Project(p.name, p.type, 1);
            Play.Do("click ViewerButton");
        }

        [Fact]
        public void OpensWithTheNewestProjectSelectedAndRetriesQueuedPdfDeletions()
        {
            Play.StartLoggedIn();
            Make.Project("Cells", 0, 1);
            Make.Project("Planets", 1, 1);
            Make.Project("Rocks", 0, 1);
            string stale = Path.Combine(Play.DataPath, "old_markers.pdf");
            File.WriteAllText(stale, "pdf");
            // A stale PDF is queued in the PDFToDelete preference; opening the Viewer must delete
            // it.
            PlayerPrefs.SetString("PDFToDelete", stale + ";;");
            Play.Do("click ViewerButton");
            string screen = Play.Show();
            Assert.True(screen.IndexOf("button 3 \"Rocks\"") < screen.IndexOf("button 2 \"Planets\"") && screen.IndexOf("button 2") < screen.IndexOf("button 1 \"Cells\""), screen);
            Assert.Equal("Rocks", Data.CurrentProject.name);
            Assert.Contains("button ViewARButton \"View in AR\"\n", screen);
            Assert.Contains("button PrintButton \"Print\"\n", screen);
            Assert.False(File.Exists(stale));
        }

        [Fact]
        public void AProjectIsSelectedByClickOrLongPressAndOnlyMarkersPrint()
        {
            Viewer(("Cells", 0), ("Planets", 1));
            Play.Do("click 1");
            Assert.Equal("Cells", Data.CurrentProject.name);
            Assert.Contains("button PrintButton \"Print\"\n", Play.Show());
            // A long press also selects. Planets, of type 1, has no markers, so Print is disabled
            // for it.
            Play.Do("hold 2");
            Assert.Equal("Planets", Data.CurrentProject.name);
            Assert.Contains("button PrintButton \"Print\" (disabled)", Play.Show());
            // Printing the Cells project opens its marker PDF, named from the project name and id.
            Assert.Contains("OpenURL " + Utils.pdf_path + "Cells1_markers.pdf", Play.Do("click 1", "click PrintButton"));
        }

        [Fact]
        public void ViewInARAsksToPrintFirstAndBackReturnsToTheList()
        {
            ARVRTests.Viewer("Cells", 0, Data.SceneType.Simple);
            Play.Do("click ViewARButton");
            Assert.Contains("DialogText: Print the markers first?", Play.Show());
            // Answering the first dialog with CancelButton opens the marker PDF; AcceptButton then
            // enters AR, where seeing the marker prints its content.
            Assert.Contains("OpenURL " + Utils.pdf_path + "Cells1_markers.pdf", Play.Do("click CancelButton"));
            Play.Do("click AcceptButton", "see Cells0-marker0");
            Assert.Contains("Cells0 c0 far", Play.Show());

            // After MenuButton returns to the list, the same marker no longer prints content.
            Play.Do("click MenuButton", "see Cells0-marker0");
            string list = Play.Show();
            Assert.Contains("button ViewARButton \"View in AR\"\n", list);
            Assert.DoesNotContain("Cells0 c0 far", list);
            // The second entry into AR is confirmed with OkButton.
            Play.Do("click ViewARButton", "click OkButton", "see Cells0-marker0");
            Assert.Contains("Cells0 c0 far", Play.Show());
        }

        [Fact]
        public void SwitchingTheOnlyCameraMirrorsTheTargetsAndBack()
        {
            ARVRTests.Viewer("Cells", 0, Data.SceneType.Simple);
            Play.Do("click ViewARButton", "click OkButton");
            // Single requires exactly one target other than UniversalTarget: the Cells marker.
            var target = Object.FindObjectsOfType<easyar.ImageTargetController>(true).Single(t => t.name != "UniversalTarget").transform;
            // Each switch flips the sign of the target's x scale, so two switches restore it.
            Play.Do("click SwitchCameraButton");
            Assert.True(target.localScale.x < 0);
            Play.Do("click SwitchCameraButton");
            Assert.True(target.localScale.x > 0);
        }

        [Fact]
        public void ImportFromDiskAddsThePackagesProjects()
        {
            // The package is made first; Viewer then starts a fresh install holding only Rocks.
            string package = InventorTests.Exported();
            Viewer(("Rocks", 0));
            Play.Do("click ImportButton", "pick " + package);
            Assert.Contains("DialogText: 2 projects imported.", Play.Show());
            Play.Do("click AcceptButton");
            // Imported projects are added after Rocks, so Planets takes id 3.
            Assert.Equal(new[] { "Rocks", "Cells", "Planets" }, Data.AllProjects.projects.Select(p => p.name));
            Assert.Contains("button 3 \"Planets\"", Play.Show());
        }

        [Fact]
        public void ScanFromHomeImportsTheProjectOfTheQrCode()
        {
            string package = InventorTests.Exported();
            Play.StartLoggedIn();
            Play.ServerUp();
            // The package is copied into the folder the server serves, under the name the QR code
            // points to.
            File.Copy(package, Path.Combine(Play.ServerFiles, "lesson.aclass"), true);
            // The user goes into the Inventor and the Viewer and back home, so the scan is started
            // from home.
            Play.Do("click InventorButton", "key Escape", "click ViewerButton", "key Escape");
            // The camera is shown a QR code of the package's server address, ScanButton is
            // clicked, and after the wait the camera is given no picture.
            Play.Do("camera " + Make.QR(Utils.server + "lesson.aclass", "qr-lesson"), "click ScanButton", "wait 60", "camera");
            Assert.Contains("DialogText: 2 projects imported.", Play.Show());
            Play.Do("click AcceptButton");
            // The install was fresh, so only the two imported projects exist.
            Assert.Equal(new[] { "Cells", "Planets" }, Data.AllProjects.projects.Select(p => p.name));
            Assert.Contains("\"Planets\"", Play.Show());
        }

        [Fact]
        public void APictureInARIsSavedWhereTheDialogSays()
        {
            ARVRTests.Viewer("Cells", 0, Data.SceneType.Simple);
            Play.Do("click ViewARButton", "click OkButton", "see Cells0-marker0", "click PictureButton");
            Assert.Contains("[file dialog] Save", Play.Show());
            string picture = Path.Combine(Make.Folder, "lesson.png");
            // The file is deleted first, so its existence afterwards shows the picture was saved
            // at the path picked in the dialog.
            File.Delete(picture);
            Play.Do("pick " + picture);
            Assert.True(File.Exists(picture));
            Assert.NotNull(Object.FindObjectOfType<com.pelvania.viewer.VViewHandler>().screenshotPanel.GetComponentInChildren<UnityEngine.UI.RawImage>().texture);
            string shared = Play.Do("click SharePictureButton");
            Assert.Contains(Data.LastScreenshot, shared);
            // Sharing prints the path of Data.LastScreenshot, a file that must exist.
            // PictureButton is shown again afterwards.
            Assert.True(File.Exists(Data.LastScreenshot));
            Assert.Contains("button PictureButton", Play.Show());
        }

        [Fact]
        public void AVideoRecordedInARIsShared()
        {
            ARVRTests.Viewer("Cells", 0, Data.SceneType.Simple);
            // Holding PictureButton records video: StopButton appears and MenuButton is hidden
            // while recording.
            Play.Do("click ViewARButton", "click OkButton", "hold PictureButton");
            string recording = Play.Show();
            Assert.Contains("button StopButton", recording);
            Assert.DoesNotContain("button MenuButton", recording);
            Play.Do("wait 10", "click StopButton");
            Assert.Contains("[VideoPreviewPanel]", Play.Show());
            string shared = Play.Do("click ShareVideoButton");
            // The printed share line carries the path of Data.LastVideo, whose file must exist.
            Assert.Contains("Share [Share] ", shared);
            Assert.Contains(Data.LastVideo, shared);
            Assert.True(File.Exists(Data.LastVideo));
        }

        [Fact]
        public void EscapeLeavesARForHomeAndProjectsOpensTheProjectList()
        {
            ARVRTests.Viewer("Cells", 0, Data.SceneType.Simple);
            Play.Do("click ViewARButton", "click OkButton", "key Escape");
            // Escape from AR returns to build index 0, and only UniversalTarget is left among the
            // image targets.
            Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal(new[] { "UniversalTarget" }, Object.FindObjectsOfType<easyar.ImageTargetController>(true).Select(t => t.name));
            // From there the Viewer and then the project list at index 2 can still be reached.
            Play.Do("click ViewerButton", "click InventorButton");
            Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
        }
    }
}
