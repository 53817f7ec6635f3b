/*
 * Exercises small UI scripts on screens reached through other test classes' helpers
 * (BlackboardTests.Editor, ARVRTests.Viewer): the mirror panel closing on an outside click, mouse
 * control of the VR camera, layout sizes and fonts, and the video recorder receiving camera
 * frames.
 */
using System.Linq;
using com.pelvania.common.utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class SmallScriptsTests
    {
        [Fact]
        public void TheMirrorPanelClosesWhenTheUserClicksElsewhere()
        {
            BlackboardTests.Editor(0);
            // A marker picture and an image are loaded, the placed image "1_image" is tapped, and
            // only then is the mirror panel opened.
            Play.Do("click LoadMarkerButton", "pick " + Make.Picture("leaf"), "click LoadImageButton", "pick " + Make.Picture("cell"), "tap 1_image", "click MirrorButton");
            Assert.Contains("button MirrorXButton", Play.Show());
            // Clicking another tool counts as a click elsewhere and hides the panel; MirrorButton
            // brings it back.
            Play.Do("click MoveScaleButton");
            Assert.DoesNotContain("button MirrorXButton", Play.Show());
            Play.Do("click MirrorButton");
            Assert.Contains("button MirrorXButton", Play.Show());
        }

        [Fact]
        public void TheVRCameraIsOrbitedPannedAndZoomedByTheMouse()
        {
            ARVRTests.Viewer("Cells", 0, Data.SceneType.Simple);
            Play.Do("click ViewVRButton", "click AcceptButton", "click AcceptButton");
            var eye = GameObject.Find("LeftCamera").transform;
            var start = eye.position;
            Play.Do("mouse left 5 0");
            Assert.NotEqual(start, eye.position);
            // Orbiting keeps the eye at Data.DistanceToCamera from the origin, to three decimals.
            Assert.Equal(Data.DistanceToCamera, eye.position.magnitude, 3);
            Play.Do("scroll 0.1");
            // A scroll of 0.1 brings the eye 10% nearer: a distance d becomes 0.9 × d.
            Assert.Equal(Data.DistanceToCamera * 0.9f, eye.position.magnitude, 3);
            var pages = GameObject.Find("VR").transform.GetChild(0);
            var before = pages.position;
            // A middle-button drag moves the first child of "VR", the pages, instead of orbiting
            // the camera.
            Play.Do("mouse middle 0 4");
            Assert.NotEqual(before, pages.position);
        }

        [Fact]
        public void LayoutHelpersSizeGridsBarsButtonsAndFonts()
        {
            Play.StartLoggedIn();
            var home = GameObject.Find("View");
            // Every TextMeshPro text on the home view except the one named "aclass" uses
            // LiberationSans SDF; "aclass" has no font at all.
            Assert.All(home.GetComponentsInChildren<TextMeshProUGUI>().Where(t => t.name != "aclass"), t => Assert.Equal("LiberationSans SDF", t.font.name));
            Assert.Null(home.transform.Find("aclass").GetComponent<TextMeshProUGUI>().font);

            Play.Do("click InventorButton");
            // The project grid fits four cells across the screen less 10: a width of 1010 gives
            // cells 250 wide.
            Assert.Equal((Screen.width - 10f) / 4, GameObject.Find("ProjectsContent").GetComponent<GridLayoutGroup>().cellSize.x, 3);

            Play.Do("key Escape", "click MultimediaButton", "click AcceptButton", "click LoadMarkerButton", "pick " + Make.Picture("leaf"), "click 0");
            Assert.Equal(30, ((RectTransform)GameObject.Find("Scrollbar Vertical").transform).sizeDelta.x);
            // The expected delete button width is 600 × 0.5 − 20 / 2 = 290.
            Assert.Equal(600 * 0.5f - 20 / 2f, ((RectTransform)GameObject.Find("DeleteButton").transform).sizeDelta.x, 3);
        }

        [Fact]
        public void TheRecorderIsFedTheCamerasFrames()
        {
            Play.StartLoggedIn();
            Play.Do("click MultimediaButton", "click AcceptButton");
            Play.Do("click VideosTab", "click VideoRecordButton", "click StartVideoButton", "wait 10", "click StopVideoButton");
            // The true argument lets the search find a recorder on an inactive object; ten waits
            // must feed at least ten frames.
            Assert.True(Object.FindObjectOfType<easyar.VideoRecorder>(true).FrameCount >= 10);
        }
    }
}
