/*
 * Drives the scene editor end to end through Play's text commands (click, pick, drag, tap, type,
 * turn) and checks the result in three places: the Scene3D hierarchy under each marker's layers,
 * the screen text from Play.Show, and the project file on disk. Editor resets everything and opens
 * a new scene of a template. SimpleScene builds on it to make a saved scene that many tests start
 * from, CodeBlocksTests included. Layer and Element find objects by path under Scene3D/MarkerN, so
 * they only work while the editor is loaded.
 */
using System.IO;
using System.Linq;
using com.pelvania.common.data;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class BlackboardTests
    {
        /// <summary>Past the licence check (or as a guest), on the scene editor with a new scene of that template in a new marker project.</summary>
        internal static void Editor(int template, bool guest = false)
        {
            Play.Fresh();
            Play.LoggedIn();
            Utils.guest = guest;
            Play.Start();
            Play.Do("click InventorButton", "click NewMarkerButton", "click Template" + template);
        }

        /// <summary>The names of the elements in a marker's far (or close) layer.</summary>
        internal static string[] Layer(int marker = 0, string layer = "Far")
        {
            // Lists only the layer's direct children, in sibling order. GameObject.Find returns
            // null for a missing path, so an absent marker or layer throws instead of giving an
            // empty array.
            return GameObject.Find("Scene3D/Marker" + marker + "/" + layer).transform.Cast<Transform>().Select(t => t.name).ToArray();
        }

        /// <summary>
        /// Searches only the far layer; close-layer elements need their full path, as the
        /// close-layer code-block test uses.
        /// </summary>
        internal static T Element<T>(string name, int marker = 0) where T : Component
        {
            return GameObject.Find("Scene3D/Marker" + marker + "/Far/" + name).GetComponent<T>();
        }

        /// <summary>The first concept's far contents of the project as saved on disk.</summary>
        static Contents Saved()
        {
            // Reads the file rather than Data, so a test sees only what the last Save wrote.
            var json = Encryption.SimpleDecrypt(File.ReadAllText(Utils.local_server + Utils.project_data), Utils.encryption_key_projs, Utils.encryption_auth_projs);
            // Single throws unless exactly one stored project has the current id; only scene 0,
            // concept 0 is read, the one these tests build.
            return JsonUtility.FromJson<Projects>(json).projects.Single(p => p.id == Data.CurrentProject.id).scenes[0].concepts[0].farContents;
        }

        /// <summary>A Simple scene with a marker, an image (moved aside), a text (moved aside) and a cube, saved.</summary>
        internal static void SimpleScene()
        {
            // Template 0 has the single marker Marker0, so no tap is needed after picking it.
            // Later tests rely on the far layer ending as 1_image, -1_text, cube_shape in that
            // order, already saved.
            Editor(0);
            Play.Do("click LoadMarkerButton", "pick " + Make.Picture("leaf"));
            Play.Do("click LoadImageButton", "pick " + Make.Picture("cell"), "drag 1_image 300,400");
            // NextButton pages the element menu to reach text_b; PreviousButton is used later to
            // get back to image_b.
            Play.Do("click NextButton", "click text_b", "click AntonSDF_b", "drag -1_text 1000,300");
            Play.Do("click shape_b", "click cube_b", "click SaveButton");
        }

        [Fact]
        public void ANewSceneShowsTheMarkersOfItsTemplateAndAsksForThemFirst()
        {
            // Template 2 opens the editor as build index 4 with Marker0 and Marker1 only, and
            // Images stays disabled until a marker picture is loaded.
            Editor(2);
            Assert.Equal(4, SceneManager.GetActiveScene().buildIndex);
            Assert.True(GameObject.Find("Scene3D/Marker1") != null);
            Assert.Null(GameObject.Find("Scene3D/Marker2"));
            string screen = Play.Show();
            Assert.Contains("button LoadMarkerButton \"Marker from a file\"", screen);
            Assert.Contains("button image_b \"Images\" (disabled)", screen);
            Assert.Contains("button FarButton \"Separated\"", screen);

            // With two markers the picture is not assigned at once: a prompt waits for a tap.
            // Child 2 of a marker is the concept, Concept until assigned, then 0_concept.
            Play.Do("click LoadMarkerButton", "pick " + Make.Picture("leaf"));
            Assert.Contains("select_marker: Tap the marker that gets it", Play.Show());
            Play.Do("tap Marker1/Concept");
            Assert.Equal("0_concept", GameObject.Find("Scene3D/Marker1").transform.GetChild(2).name);
            Assert.DoesNotContain("select_marker", Play.Show());
        }

        [Fact]
        public void ASceneIsSavedWithItsMarkerAndElementsAndRebuiltWhenReopened()
        {
            // The image is matched to the archive by id, so the name cell shows the picked file
            // was archived; Save goes disabled once nothing is left to save.
            SimpleScene();
            var saved = Saved();
            Assert.Equal("cell", Data.ArchiveImages.Single(i => i.id == saved.imageContents.Single().id).name);
            Assert.Equal("Text", saved.textContents.Single().text);
            Assert.Equal("cube", saved.shapeContents.Single().name);
            Assert.True(File.Exists(FilesHelper.GetSceneURL(Data.CurrentScene)));
            Assert.Contains("button SaveButton \"Save\" (disabled)", Play.Show());

            int scene = Data.CurrentScene.id;
            // Leaving a new project asks for its name; reopening by the scene's id button must
            // rebuild all three elements in saved order and at the exact saved x.
            Play.Do("click BackButton", "type ProjectNameInput Cells", "click ProjectNameSaveButton", "click " + scene, "click EditSceneButton");
            Assert.Equal(new[] { "1_image", "-1_text", "cube_shape" }, Layer());
            Assert.Equal(saved.imageContents[0].x, GameObject.Find("Scene3D/Marker0/Far/1_image").transform.localPosition.x);
            Assert.Equal("0_concept", GameObject.Find("Scene3D/Marker0").transform.GetChild(2).name);
        }

        [Fact]
        public void AGuestCannotSaveAScene()
        {
            // As a guest Save stays disabled, and one Back click reaches build index 3, so no save
            // prompt stands in between.
            Editor(0, guest: true);
            Play.Do("click LoadMarkerButton", "pick " + Make.Picture("leaf"), "click LoadImageButton", "pick " + Make.Picture("cell"));
            Assert.Contains("button SaveButton \"Save\" (disabled)", Play.Show());
            Play.Do("click BackButton");
            Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
        }

        [Fact]
        public void LeavingAsksToSaveAndANewProjectForItsNameAndStartingAgainDiscardsTheScene()
        {
            // Cancel keeps the editor open; deleting the scene returns the concept to Concept and
            // the scene id to -1.
            Editor(0);
            Play.Do("click LoadMarkerButton", "pick " + Make.Picture("leaf"), "click BackButton");
            Assert.Contains("DialogText: Save the scene before leaving?", Play.Show());
            Play.Do("click CancelButton", "click DeleteSceneButton", "click OkButton");
            Assert.Equal("Concept", GameObject.Find("Scene3D/Marker0").transform.GetChild(2).name);
            Assert.Equal(-1, Data.CurrentScene.id);

            // Ok saves; a new project asks for a name, with Save disabled until one is typed. Only
            // one scene remains, so the discarded attempt was not kept.
            Play.Do("click LoadMarkerButton", "pick " + Make.Picture("leaf"), "click BackButton", "click OkButton");
            Assert.Contains("button ProjectNameSaveButton \"Save\" (disabled)", Play.Show());
            Play.Do("type ProjectNameInput Cells", "click ProjectNameSaveButton");
            Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal("Cells", Data.CurrentProject.name);
            Assert.Single(Data.CurrentProject.scenes);
        }

        [Fact]
        public void StartingASavedSceneAgainLeavesItAsItWas()
        {
            // Starting again on a saved scene clears the editor but not the file: the scene button
            // is still listed and the disk still holds the cube.
            SimpleScene();
            int scene = Data.CurrentScene.id;
            Play.Do("click DeleteSceneButton", "click OkButton", "click BackButton", "type ProjectNameInput Cells", "click ProjectNameSaveButton");
            Assert.Contains("button " + scene, Play.Show());
            Assert.Equal("cube", Saved().shapeContents.Single().name);
        }

        [Fact]
        public void AMarkerIsTakenWithTheCameraAndOneUsedInAnotherSimpleSceneIsRefused()
        {
            Editor(0);
            Play.Do("click MarkerPictureButton", "click TakePictureButton", "click SavePictureButton");
            // The concept's name carries the archive id, which must be an item of type concept.
            int marker = FilesHelper.GetID(GameObject.Find("Scene3D/Marker0").transform.GetChild(2).name);
            Assert.Equal("concept", Data.Archive.items.Single(i => i.id == marker).type);
            // A second Template0 scene in the same project is offered the same marker by its id
            // button; it is refused and the concept stays unassigned.
            Play.Do("click SaveButton", "click BackButton", "type ProjectNameInput Cells", "click ProjectNameSaveButton", "click Template0");

            Play.Do("click " + marker);
            Assert.Contains("DialogText: This marker is already used in the scene.", Play.Show());
            Play.Do("click AcceptButton");
            Assert.Equal("Concept", GameObject.Find("Scene3D/Marker0").transform.GetChild(2).name);
        }

        [Fact]
        public void EveryKindOfMediaIsAddedAndABrokenPictureLeavesTheArchive()
        {
            Editor(0);
            // A file of 64 zero bytes next to the test pictures serves as the picked video.
            string clip = Path.Combine(Path.GetDirectoryName(Make.Picture("x")), "clip.mp4");
            File.WriteAllBytes(clip, new byte[64]);
            Play.Do("click LoadMarkerButton", "pick " + Make.Picture("leaf"));
            Play.Do("click audio_b", "click LoadAudioButton", "pick " + MultimediaTests.Wav("tone"));
            Play.Do("click video_b", "click LoadVideoButton", "pick " + clip);
            Play.Do("click model_b", "click LoadModelButton", "pick " + Utils.shapes_folder + "sphere/sphere.obj");
            Play.Do("click NextButton", "click avatar_b", "click LoadAvatarButton", "click AcceptButton", "pick " + Make.Glb("robot"));
            // Elements are named by their order of adding: 1_audio to 4_avatar.
            Assert.Equal(new[] { "1_audio", "2_video", "3_model", "4_avatar" }, Layer());
            Assert.True(Element<Transform>("1_audio").Find("Player").gameObject.activeSelf);
            Assert.Contains("button ElementButton \"robot\"", Play.Show());
            Assert.True(File.Exists(Utils.local_server_archive + "models/obj/thumbnails/sphere.png"));

            // A text file named .png is not a picture: it must leave no archive item and add no
            // element, so the layer still holds four.
            string broken = Path.Combine(Path.GetDirectoryName(clip), "broken.png");
            File.WriteAllText(broken, "not a picture");
            Play.Do("click PreviousButton", "click image_b", "click LoadImageButton", "pick " + broken);
            Assert.DoesNotContain(Data.Archive.items, i => i.name == "broken");
            Assert.Equal(4, Layer().Length);
        }

        [Fact]
        public void ARecordedSoundIsPlacedUnderItsName()
        {
            Editor(0);
            Play.Do("click LoadMarkerButton", "pick " + Make.Picture("leaf"));
            // The mic command feeds a WAV file as microphone input; the typed name becomes the
            // archive name, kept as wav.
            Play.Do("click audio_b", "click AudioRecordButton", "mic " + MultimediaTests.Wav("voice"), "click StartAudioButton", "click StopAudioButton");
            Play.Do("type AudioNameInput lesson", "click SaveAudioButton");
            Assert.Equal(new[] { "1_audio" }, Layer());
            Assert.Equal(("lesson", "wav"), (Data.ArchiveAudios.Single().name, Data.ArchiveAudios.Single().extension));
        }

        [Fact]
        public void ArchiveItemsArePlacedFromTheMenuAndOnlyUnusedOnesDeleted()
        {
            Editor(0);
            Play.Do("click LoadMarkerButton", "pick " + Make.Picture("leaf"));
            Play.Do("click LoadImageButton", "pick " + Make.Picture("cell"), "drag 1_image 300,400");
            // Placing an archive image already in the scene adds a copy named 1.0_image beside
            // 1_image.
            Play.Do("click image_b", "click 1");
            Assert.Equal(new[] { "1_image", "1.0_image" }, Layer());

            // An item in use is refused. Root is loaded and its element deleted at once, so item 2
            // is unused and goes; the trailing space keeps a button like 20 from matching.
            Play.Do("click image_b", "hold 1", "click 1/delete_b", "click OkButton");
            Assert.Contains("DialogText: This item is used in this scene.", Play.Show());
            Play.Do("click AcceptButton", "click LoadImageButton", "pick " + Make.Picture("root"), "click DeleteElementButton");
            Play.Do("click image_b", "hold 2", "click 2/delete_b", "click OkButton");
            Assert.DoesNotContain(Data.Archive.items, i => i.name == "root");
            Assert.DoesNotContain("button 2 ", Play.Show());
        }

        [Fact]
        public void TheSelectedElementIsDuplicatedMirroredDeletedAndItsTextEdited()
        {
            SimpleScene();
            // The mirror lands on the duplicate 1.0_image, whose x scale becomes -1 while the
            // original keeps 1.
            Play.Do("tap 1_image", "click DuplicateButton", "click MirrorButton", "click MirrorXButton");
            Assert.Equal(-1, Element<ElementDataHandler>("1.0_image").ScaleXYZ.x);
            Play.Do("tap -1_text", "click TextButton", "type TextInput Cells", "click SizeButton", "type SizePanel 20", "click NextToolsButton", "click ColorButton", "type ColorHexInput FF0000");
            Play.Do("tap cube_shape", "click DeleteElementButton", "click SaveButton");

            var saved = Saved();
            // Saved sx values follow element order: original 1, copy -1.
            Assert.Equal(new[] { 1f, -1f }, saved.imageContents.Select(i => i.sx));
            var text = saved.textContents.Single();
            Assert.Equal(("Cells", 20f, Color.red), (text.text, text.size, text.color));
            Assert.Empty(saved.shapeContents);
            Assert.Contains("button ElementButton \"Cells\"", Play.Show());
        }

        [Fact]
        public void AnElementIsMovedAndTurnedByTheGizmoAndTheXYZFields()
        {
            SimpleScene();
            // The X field shows the negated local x. Typing 2 into X puts the image at local x -2,
            // Y 1 gives y 1, and -2 is what gets saved.
            Play.Do("tap 1_image", "drag 1_image 350,400");
            var image = Element<Transform>("1_image");
            Assert.Contains("input X = \"" + (-image.localPosition.x).ToString("F2") + "\"", Play.Show());
            Play.Do("type X 2", "type Y 1");
            Assert.Equal(-2, image.localPosition.x);
            Assert.Equal(1, image.localPosition.y);
            // After a turn the fields show angles: 30 about y reads 30.00, and a typed 45 saves as
            // ry 45 within three decimals.
            Play.Do("turn y 30");
            Assert.Contains("input Y = \"30.00\"", Play.Show());
            Play.Do("type Y 45", "click SaveButton");
            Assert.Equal(-2, Saved().imageContents.Single().x);
            Assert.Equal(45, Saved().imageContents.Single().ry, 3);
            // On a duplicate, a turn about x and a typed X of 20 must leave its y angle at 45.
            Play.Do("tap 1_image", "click DuplicateButton", "tap 1.0_image", "turn x 10", "type X 20");
            Assert.Equal(45, Element<Transform>("1.0_image").localEulerAngles.y, 3);
        }

        [Fact]
        public void AnAvatarIsGivenTwoTalkAudiosAndAnAnimation()
        {
            Editor(0);
            Play.Do("click LoadMarkerButton", "pick " + Make.Picture("leaf"));
            Play.Do("click NextButton", "click avatar_b", "click LoadAvatarButton", "click AcceptButton", "pick " + Make.Glb("robot"));
            // Each Talk press with a picked WAV adds one talk audio, matching the archive's audios
            // in order; once saved they are ids 2 and 3.
            Play.Do("click AnimationsButton", "click wave_b", "click TalkButton", "click LoadAudioForAvatarButton", "pick " + MultimediaTests.Wav("hello"));
            Play.Do("click TalkButton", "click LoadAudioForAvatarButton", "pick " + MultimediaTests.Wav("bye"));
            var avatar = Element<AvatarDataHandler>("1_avatar");
            Assert.Equal(new[] { 0, 1 }, avatar.Animations);
            Assert.Equal(Data.ArchiveAudios.Select(a => a.id), avatar.TalkAudios);
            Play.Do("click SaveButton");
            Assert.Equal(new[] { 2, 3 }, Saved().avatarContents.Single().talkAudios);
            // Without the default entry the first pick plays first (clips by name: Clapping, Idle, ...); with none, nothing plays.
            Play.Do("click AnimationsButton", "click idle_b", "click dance_b");
            var animator = avatar.GetComponentInChildren<Animator>();
            // Steps up to 130 frames collecting the animator's state name; Idle has to appear
            // among them.
            Assert.Contains("Idle", Enumerable.Range(0, 130).Select(_ => { Runtime.Frame(); return animator.GetCurrentAnimatorStateInfo(0).stateName; }));
            Assert.DoesNotContain("Exception", Play.Do("click wave_b", "click dance_b"));

            // A cancelled pick must not block later loads: an audio added afterwards still lands
            // as 5_audio.
            Play.Do("click LoadAudioForAvatarButton", "pick cancel", "click PreviousButton", "click audio_b", "click LoadAudioButton", "pick " + MultimediaTests.Wav("bell"));
            Assert.Contains("5_audio", Layer());
        }

        [Fact]
        public void AMarkerUsedTwiceInAnInteractionSceneSharesItsElements()
        {
            Editor(2);
            // Offering marker 0 again through concept_b is refused, yet tapping Marker1 after
            // Accept links it, so its elements are copies.
            Play.Do("click LoadMarkerButton", "pick " + Make.Picture("leaf"), "tap Marker0/Concept");
            Play.Do("click concept_b", "click 0");
            Assert.Contains("DialogText: This marker cannot be used in an interaction scene.", Play.Show());
            Play.Do("click AcceptButton", "tap Marker1/Concept");
            Play.Do("click LoadImageButton", "pick " + Make.Picture("cell"), "tap Marker0/0_concept");
            Assert.Equal(new[] { "1_image" }, Layer(0));
            Assert.Equal(new[] { "1.0_image" }, Layer(1));
            Play.Do("click NextButton", "click avatar_b", "click LoadAvatarButton", "click AcceptButton", "pick " + Make.Glb("robot"), "tap Marker0/0_concept");
            Play.Do("click AnimationsButton", "click wave_b", "click PreviousButton");
            // The copy on Marker1 holds the animations set on the original.
            Assert.Equal(new[] { 0, 1 }, Element<AvatarDataHandler>(Layer(1)[1], 1).Animations);

            // Mirroring the original flips the copy's y scale too, and talk audios loaded on the
            // original show on the copy.
            Play.Do("tap 1_image", "click MirrorButton", "click MirrorYButton");
            Assert.Equal(-1, Element<ElementDataHandler>("1.0_image", 1).ScaleXYZ.y);
            Play.Do("tap " + Layer(0)[1], "click TalkButton", "click LoadAudioForAvatarButton", "pick " + MultimediaTests.Wav("hello"));
            Assert.Equal(Data.ArchiveAudios.Select(a => a.id), Element<AvatarDataHandler>(Layer(1)[1], 1).TalkAudios);
        }

        [Fact]
        public void AMarkerJoiningThreeLinkedOnesKeepsEveryCopyMoving()
        {
            Editor(4);
            // Three markers share leaf and Marker3 gets root; switching Marker3 to concept 0 makes
            // it a copy named 2.2_image.
            Play.Do("click LoadMarkerButton", "pick " + Make.Picture("leaf"), "tap Marker0/Concept");
            Play.Do("click concept_b", "click 0", "click AcceptButton", "tap Marker1/Concept", "click concept_b", "click 0", "click AcceptButton", "tap Marker2/Concept");
            Play.Do("click concept_b", "click LoadMarkerButton", "pick " + Make.Picture("root"), "tap Marker3/Concept");
            Play.Do("click LoadImageButton", "pick " + Make.Picture("cell"), "tap Marker0/0_concept");
            Play.Do("click concept_b", "click 0", "click AcceptButton", "tap Marker3/1_concept");
            Assert.Equal(new[] { "2.2_image" }, Layer(3));

            Play.Do("tap 2_image", "drag 2_image 350,400");
            // Dragging the original moves its copy on Marker1 to the same x.
            Assert.Equal(Element<Transform>("2_image").localPosition.x, Element<Transform>("2.0_image", 1).localPosition.x, 3);
        }

        [Fact]
        public void TheSceneIsPreviewedInARAndVRAndTheEditorComesBack()
        {
            Editor(0);
            Play.Do("click LoadMarkerButton", "pick " + Make.Picture("leaf"), "click LoadImageButton", "pick " + Make.Picture("cell"));
            // AR preview hides MainPanel; VR takes two Accepts and shows no AR camera switch. Stop
            // restores the panel and Scene3D.
            Play.Do("click PreviewARButton");
            string screen = Play.Show();
            Assert.Contains("button StopPreviewButton", screen);
            Assert.DoesNotContain("[MainPanel]", screen);
            Play.Do("click StopPreviewButton", "click PreviewVRButton", "click AcceptButton", "click AcceptButton");
            Assert.DoesNotContain("button SwitchARCameraButton", Play.Show());
            Play.Do("click StopPreviewButton");
            Assert.Contains("[MainPanel]", Play.Show());
            Assert.True(GameObject.Find("Scene3D") != null);
        }

        [Fact]
        public void AnElementAddedToASceneWithoutOrdersIsPreviewedWithItsElements()
        {
            Play.StartLoggedIn();
            // Lesson builds a saved Simple project; see shows its marker to the preview, whose
            // clones include the stored text and the new -3_text.
            var project = ARVRTests.Lesson("Cells", 0, Data.SceneType.Simple);
            Play.Do("click InventorButton", "click " + project.id, "click EditButton", "click " + project.scenes[0].id, "click EditSceneButton");
            Play.Do("click NextButton", "click text_b", "click AntonSDF_b", "click PreviewARButton", "see Cells0-marker0");
            string shown = Play.Show();
            Assert.Contains("-1_text(Clone): Cells0 c0 far", shown);
            Assert.Contains("-3_text(Clone): Text", shown);
        }
    }
}
