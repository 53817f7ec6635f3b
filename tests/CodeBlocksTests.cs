/*
 * Checks the code-block panel, where each element sits after a trigger block (OnTimer or OnTouch)
 * and holds a visibility block (KeepVisible or HideOnNext). Blocks flattens the ToPanel tree into
 * one string, so each test compares the whole program at once. Data reads the two values that
 * blocks write into an element's ElementDataHandler. Scenes come from the static Editor and
 * SimpleScene helpers.
 */
using System.Linq;
using com.pelvania.blackboard.code;
using com.pelvania.common.data;
using TMPro;
using UnityEngine;
using Xunit;
using static Tests.BlackboardTests;

namespace Tests
{
    public class CodeBlocksTests
    {
        /// <summary>The scene's blocks as one line: a block, its timer value, and the blocks it holds in brackets.</summary>
        static string Blocks()
        {
            // Starts from the first child of ToPanel, the first marker's top block.
            return Tree(GameObject.Find("ToPanel").transform.GetChild(0));
        }

        static string Tree(Transform t)
        {
            var own = t.GetComponent<Drag>();
            // GetComponentsInChildren includes the block itself, hence the exclusion. Starting the
            // search at the parent keeps a block whose nearest enclosing block is this one, so
            // containers between them are skipped and deeper blocks are left to the recursion.
            var blocks = t.GetComponentsInChildren<Drag>().Where(d => d.transform != t && d.transform.parent.GetComponentInParent<Drag>() == own);
            // Only OnTimer shows its input, as OnTimer(0); brackets appear only with contents, so
            // an empty layer prints as Close.
            return string.Join(",", blocks.Select(d => d.name + (d.name == "OnTimer" ? "(" + d.GetComponentInChildren<TMP_InputField>().text + ")" : "")
                + (Tree(d.transform) is string inner && inner != "" ? "[" + inner + "]" : "")));
        }

        /// <summary>
        /// As the tests show, Interaction is the timer's seconds or -1 after OnTouch, and Visible
        /// turns false under HideOnNext.
        /// </summary>
        static (int interaction, bool visible) Data(string element, int marker = 0)
        {
            var handler = Element<ElementDataHandler>(element, marker);
            return (handler.Interaction, handler.Visible);
        }

        [Fact]
        public void EachSceneTypeStartsWithItsMarkerBlocks()
        {
            Editor(1);
            // Template 1 gives one marker with Far and Close, template 3 three markers with
            // Separated and Together, and markerless template 5 a single OnPlaneDetection.
            Assert.Equal("OnMarkerDetection[Far,Close]", Blocks());
            Editor(3);
            Assert.Equal(string.Join(",", Enumerable.Repeat("OnMarkerDetection[Separated,Together]", 3)), Blocks());
            Play.StartLoggedIn();
            Play.Do("click InventorButton", "click NewMarkerlessButton", "click Template5");
            Assert.Equal("OnPlaneDetection", Blocks());
        }

        [Fact]
        public void ASavedSceneIsReplayedIntoBlocks()
        {
            SimpleScene();
            // Block edits alone leave Save off; selecting an element turns it on.
            Play.Do("drag FromPanel/OnTouch OnTimer#2", "drag FromPanel/HideOnNext -1_text/container", "tap 1_image", "click SaveButton");
            Play.Do("click BackButton", "type ProjectNameInput Cells", "click ProjectNameSaveButton", "click " + com.pelvania.common.utils.Data.CurrentScene.id, "click EditSceneButton");
            // OnTouch replaced the second timer and HideOnNext went on the text; reopening must
            // replay both.
            Assert.Equal("OnMarkerDetection[Far[OnTimer(0),1_image[KeepVisible],OnTouch,-1_text[HideOnNext],OnTimer(0),cube_shape[KeepVisible]],Close]", Blocks());
            Assert.Contains("button ConceptButton \"leaf\"", Play.Show());
        }

        [Fact]
        public void BlocksFollowTheElementsAddedDuplicatedRenamedAndDeleted()
        {
            SimpleScene();
            Play.Do("tap 1_image", "click DuplicateButton", "tap -1_text", "click TextButton", "type TextInput Cells");
            // The duplicate's pair is added at the end, and renaming the text changes its button
            // caption, not its block name.
            Assert.Equal("OnMarkerDetection[Far[OnTimer(0),1_image[KeepVisible],OnTimer(0),-1_text[KeepVisible],OnTimer(0),cube_shape[KeepVisible],OnTimer(0),1.0_image[KeepVisible]],Close]", Blocks());
            Assert.Contains("button ElementButton \"Cells\"", Play.Show());
            Play.Do("tap cube_shape", "click DeleteElementButton");
            Assert.Equal("OnMarkerDetection[Far[OnTimer(0),1_image[KeepVisible],OnTimer(0),-1_text[KeepVisible],OnTimer(0),1.0_image[KeepVisible]],Close]", Blocks());
        }

        [Fact]
        public void ALinkedCopysBlocksFollowTheOriginalInTheirOwnSlots()
        {
            Editor(2);
            Play.Do("click LoadMarkerButton", "pick " + Make.Picture("leaf"), "tap Marker0/Concept", "click concept_b", "click 0", "click AcceptButton", "tap Marker1/Concept");
            Play.Do("click LoadImageButton", "pick " + Make.Picture("cell"), "tap Marker0/0_concept", "drag 1_image 300,500");
            Play.Do("click image_b", "click LoadImageButton", "pick " + Make.Picture("root"), "tap Marker0/0_concept");
            // Timer 7 is then replaced by OnTouch, so the copy reads -1 and both markers show the
            // same sequence.
            Play.Do("type Separated/container/OnTimer/TimerInput 7", "drag FromPanel/OnTouch Separated/container/OnTimer");
            Assert.Equal((-1, true), Data("1.0_image", 1));
            Assert.Equal("OnMarkerDetection[Separated[OnTouch,1_image[KeepVisible],OnTimer(0),2_image[KeepVisible]],Together],"
                + "OnMarkerDetection[Separated[OnTouch,1.0_image[KeepVisible],OnTimer(0),2.0_image[KeepVisible]],Together]", Blocks());
        }

        [Fact]
        public void ASimpleScenesCloseLayerHasBlocksOfItsOwnCaptionedByType()
        {
            SimpleScene();
            Play.Do("click CloseButton", "click PreviousButton", "click image_b", "click LoadImageButton", "pick " + Make.Picture("root"));
            string far = "OnMarkerDetection[Far[OnTimer(0),1_image[KeepVisible],OnTimer(0),-1_text[KeepVisible],OnTimer(0),cube_shape[KeepVisible]],";
            Assert.Equal(far + "Close[OnTimer(0),3_image[KeepVisible]]]", Blocks());
            Assert.Contains("button TypeDropdown \"Image\"", Play.Show());
            // A close-layer timer of 7 is written to the close element's Interaction.
            Play.Do("type Close/container/OnTimer/TimerInput 7");
            Assert.Equal(7, GameObject.Find("Scene3D/Marker0/Close/3_image").GetComponent<ElementDataHandler>().Interaction);
            Play.Do("tap 3_image", "click DeleteElementButton");
            Assert.Equal(far + "Close]", Blocks());
        }

        [Fact]
        public void ATimerTakesZeroToNinetyNineSeconds()
        {
            SimpleScene();
            Play.Do("type container/OnTimer/TimerInput 5");
            Assert.Equal(5, Data("1_image").interaction);
            // 150 is out of range: the interaction drops to 0 and the field reads 0 again.
            Play.Do("type container/OnTimer/TimerInput 150");
            Assert.Equal(0, Data("1_image").interaction);
            Assert.StartsWith("OnMarkerDetection[Far[OnTimer(0),", Blocks());
        }

        [Fact]
        public void PaletteBlocksChangeTheElementTheyAreDroppedOnAndOnlyWhereTheyFit()
        {
            SimpleScene();
            // HideOnNext on 1_image's container gives (0, false); OnTouch on the third timer gives
            // cube_shape -1.
            Play.Do("drag FromPanel/HideOnNext 1_image/container");
            Assert.Equal((0, false), Data("1_image"));
            Play.Do("drag FromPanel/OnTouch OnTimer#3");
            Assert.Equal((-1, true), Data("cube_shape"));
            // HideOnNext does not fit a timer slot, so -1_text keeps (0, true) and KeepVisible.
            Play.Do("drag FromPanel/HideOnNext OnTimer#2");
            Assert.Equal((0, true), Data("-1_text"));
            Assert.Equal("OnMarkerDetection[Far[OnTimer(0),1_image[HideOnNext],OnTimer(0),-1_text[KeepVisible],OnTouch,cube_shape[KeepVisible]],Close]", Blocks());
        }

        [Fact]
        public void ThePaletteIsLaidOutAndTheShowMenuTranslated()
        {
            Editor(0);
            var palette = GameObject.Find("FromPanel").transform;
            Assert.Equal(new[] { "OnTimer", "OnTouch", "KeepVisible", "HideOnNext" }, palette.Cast<Transform>().Select(t => t.name));
            // The timer block is wider than the palette inside its padding: it shrinks whole, to its parts' height.
            var timer = (RectTransform)palette.GetChild(0);
            Assert.Equal(((RectTransform)timer.GetChild(0)).rect.height, timer.rect.height, 3);
            // The expected height adds the timer's own height to fixed amounts, so changing any
            // palette block size or spacing moves this sum.
            Assert.Equal(20 + timer.rect.height + 3 * 80 + 3 * 10 + 20, ((RectTransform)palette).sizeDelta.y, 3);
            // The palette timer's field is disabled, so palette blocks cannot be edited in place.
            Assert.False(palette.GetComponentInChildren<TMP_InputField>().enabled);
            var menu = Resources.Load<GameObject>("Code/Show").GetComponentInChildren<TMP_Dropdown>();
            Assert.Equal(new[] { "Image", "Audio", "Video", "Model", "Text", "Shape", "Avatar" }, menu.options.Select(o => o.text));
        }
    }
}
