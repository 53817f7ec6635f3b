/*
 * Each test builds a saved project with Lesson, opens it in the app through the Viewer, InAR or
 * Band chain, drives the app with Play.Do commands and checks the text that Play.Show returns.
 * Play.Do commands cover clicks, seeing or losing markers (optionally with a number or several
 * markers in a row), waits and taps. Every content text names its project, scene index, concept
 * index and side, so a single Contains check tells which scene and which side are shown. The tests
 * cover marker visibility, the switch between far and close, marker order and repeated markers,
 * the front camera, VR paging, markerless projects and the order in which contents are revealed.
 */
using System;
using System.Linq;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ARVRTests
    {
        /// <summary>
        /// Each string becomes a TextContent with only its text set, kept in argument order.
        /// </summary>
        static Contents Texts(params string[] texts)
        {
            return new Contents { textContents = texts.Select(t => new TextContent { text = t }).ToArray() };
        }

        /// <summary>
        /// A saved project whose scenes, of these types, hold one concept (an Interaction scene as
        /// many as it joins) with a text far and one close: "Cells1 c0 far" is scene 1, concept 0.
        /// The marker of scene 1, concept 0 is the picture Cells1-marker0.
        /// </summary>
        internal static Project Lesson(string name, int type, params Data.SceneType[] types)
        {
            // An Interaction2 to Interaction4 scene holds as many concepts as its type's integer
            // value; any other type holds one.
            Func<Data.SceneType, int> count = t => t >= Data.SceneType.Interaction2 && t <= Data.SceneType.Interaction4 ? (int)t : 1;
            // The project is made with the largest concept count among the scenes, because Take
            // below can only shorten a scene's concept list and never lengthen it.
            var project = Make.Project(name, type, types.Max(count), types.Length);
            for (int s = 0; s < types.Length; s++)
            {
                var scene = project.scenes[s];
                scene.type = (int)types[s];
                // A Simple scene placed next to an Interaction scene keeps only concept 0 of its
                // longer list.
                scene.concepts = scene.concepts.Take(count(types[s])).ToArray();
                for (int c = 0; c < scene.concepts.Length; c++)
                {
                    // For name "Cells", scene 1 and concept 0 the two texts are "Cells1 c0 far"
                    // and "Cells1 c0 close".
                    scene.concepts[c].farContents = Texts(name + s + " c" + c + " far");
                    scene.concepts[c].closeContents = Texts(name + s + " c" + c + " close");
                }
            }
            // The scene types, concept lists and texts are all saved before the caller runs any
            // further Play step.
            Data.SaveProjects();
            return project;
        }

        /// <summary>Past the licence check, with this project only, on the Viewer.</summary>
        internal static void Viewer(string name, int type, params Data.SceneType[] types)
        {
            Play.StartLoggedIn();
            Lesson(name, type, types);
            Play.Do("click ViewerButton");
        }

        /// <summary>The project in AR, its marker question answered "continue" (marker projects).</summary>
        static void InAR(string name, params Data.SceneType[] types)
        {
            // InAR always passes project type 0, the type the marker tests use; the markerless
            // tests pass 1 to Viewer instead.
            Viewer(name, 0, types);
            Play.Do("click ViewARButton", "click OkButton");
        }

        [Fact]
        public void ASimpleSceneShowsItsContentsWhileItsMarkerIsSeen()
        {
            InAR("Cells", Data.SceneType.Simple);
            // Before any marker is seen, none of the scene's contents may be on show.
            Assert.DoesNotContain("Cells0 c0 far", Play.Show());
            Play.Do("see Cells0-marker0");
            Assert.Contains("Text(Clone): Cells0 c0 far", Play.Show());
            Play.Do("see Cells0-marker0 lost");
            Assert.DoesNotContain("Cells0 c0 far", Play.Show());
        }

        [Fact]
        public void ACameraSceneShowsCloseContentsNearTheMarker()
        {
            InAR("Cells", Data.SceneType.Camera);
            // The number after the marker is what decides the side: the test expects far contents
            // at 1, and close contents with no far ones at 0.2.
            Play.Do("see Cells0-marker0 1");
            Assert.Contains("Cells0 c0 far", Play.Show());
            Play.Do("see Cells0-marker0 0.2");
            string close = Play.Show();
            Assert.Contains("Cells0 c0 close", close);
            Assert.DoesNotContain("Cells0 c0 far", close);
        }

        [Fact]
        public void AnInteractionSceneGoesCloseWhenItsMarkersLieSideBySideInOrder()
        {
            InAR("Cells", Data.SceneType.Interaction2);
            // Seeing marker1 before marker0 must leave the scene far; marker0 then marker1 turns
            // both concepts close, and losing either marker sends the scene back to far.
            Play.Do("see Cells0-marker1 Cells0-marker0");
            Assert.Contains("Cells0 c0 far", Play.Show());
            Play.Do("see Cells0-marker0 Cells0-marker1");
            string close = Play.Show();
            Assert.Contains("Cells0 c0 close", close);
            Assert.Contains("Cells0 c1 close", close);
            Play.Do("see Cells0-marker1 lost");
            Assert.Contains("Cells0 c0 far", Play.Show());
        }

        [Fact]
        public void ACopyOfARepeatedMarkerCountsBesideItsNeighbourAndGoesFarWithItsGroup()
        {
            Play.StartLoggedIn();
            var project = Lesson("Cells", 0, Data.SceneType.Interaction2, Data.SceneType.Interaction2, Data.SceneType.Simple);
            // Scene 1 holds marker b of scene 0 twice: its second one is the copy Target2_b.
            int b = project.scenes[0].concepts[1].id;
            project.scenes[1].concepts[0].id = project.scenes[1].concepts[1].id = b;
            Data.SaveProjects();
            Play.Do("click ViewerButton", "click ViewARButton", "click OkButton");
            // Target2_b next to marker0 counts as scene 0's marker b, so the pair closes scene 0's
            // concept 1.
            Play.Do("see Cells0-marker0 Target2_" + b);
            Assert.Contains("Cells0 c1 close", Play.Show());
            Play.Do("see Cells0-marker0 lost");
            string far = Play.Show();
            Assert.Contains("Cells0 c1 far", far);
            Assert.DoesNotContain("Cells0 c1 close", far);
            // Here Cells2-marker0 stands between marker0 and Target2_b, so scene 0 stays far,
            // while Target2_b next to Target1_b closes scene 1.
            Play.Do("see Cells0-marker0 Cells2-marker0 Target2_" + b + " Target1_" + b);
            string apart = Play.Show();
            Assert.DoesNotContain("Cells0 c0 close", apart);
            Assert.Contains("Cells1 c1 close", apart);
        }

        [Fact]
        public void WithTheFrontCameraFarAndCloseFollowTheDistanceAndOrderAsBefore()
        {
            InAR("Cells", Data.SceneType.Camera, Data.SceneType.Interaction2);
            // The camera is switched before any marker is seen; the expectations are then the same
            // as with the default camera.
            Play.Do("click SwitchCameraButton", "see Cells0-marker0 1");
            Assert.Contains("Cells0 c0 far", Play.Show());
            Play.Do("see Cells0-marker0 lost", "see Cells1-marker0 Cells1-marker1");
            Assert.Contains("Cells1 c1 close", Play.Show());
        }

        [Fact]
        public void AMarkerProjectInVRShowsOnePageAtATimePastNineToo()
        {
            // Eleven scenes run past nine pages, so the check reaches two-digit page numbers and
            // the wrap-around at both ends.
            Viewer("Cells", 0, Enumerable.Repeat(Data.SceneType.Simple, 11).ToArray());
            Play.Do("click ViewVRButton");
            Assert.Contains("DialogText: Use the arrows to move between pages.", Play.Show());
            // The first Accept closes the hint with DontShowToggle ticked, and the second
            // dismisses the dialog that follows it.
            Play.Do("click DontShowToggle", "click AcceptButton", "click AcceptButton");
            string first = Play.Show();
            Assert.Contains("Cells0 c0 far", first);
            Assert.DoesNotContain("Cells1 c0 far", first);
            Assert.Contains("PageCounter: 1 of 11", first);
            Play.Do("click NextSceneButton");
            Assert.Contains("Cells1 c0 far", Play.Show());
            // Assert.Same requires Data.CurrentScene to be the very scene object of page 2, not a
            // copy of it.
            Assert.Same(Data.CurrentProject.scenes[1], Data.CurrentScene);
            // Going back twice from page 2 wraps round to page 11, and Next from page 11 returns
            // to page 1.
            Play.Do("click PreviousSceneButton", "click PreviousSceneButton");
            string last = Play.Show();
            Assert.Contains("Cells10 c0 far", last);
            Assert.Contains("PageCounter: 11 of 11", last);
            Play.Do("click NextSceneButton");
            Assert.Contains("PageCounter: 1 of 11", Play.Show());
            // Because the toggle was ticked earlier, opening VR again must not show the arrows
            // hint.
            Play.Do("click MenuButton", "click ViewVRButton");
            Assert.DoesNotContain("DialogText: Use the arrows", Play.Show());
        }

        [Fact]
        public void AMarkerlessProjectWithoutSurfacesIsShownOnThePrintedLogo()
        {
            // With PLAYER_SURFACE unset, the test expects the no-surface message and then a
            // fall-back to the UniversalTarget marker.
            Viewer("Planets", 1, Data.SceneType.Surface, Data.SceneType.Surface);
            Play.Do("click ViewARButton");
            Assert.Contains("DialogText: This device cannot detect surfaces.", Play.Show());
            Play.Do("click DontShowToggle", "click AcceptButton");
            Assert.Contains("DialogText: Hold a printed marker in front of the camera", Play.Show());
            Play.Do("click AcceptButton", "see UniversalTarget");
            Assert.Contains("Planets0 c0 far", Play.Show());
            Play.Do("click NextSceneButton");
            Assert.Contains("Planets1 c0 far", Play.Show());
            // After a round trip through VR, the ticked toggle keeps the surface message hidden.
            Play.Do("click MenuButton", "click ViewVRButton", "click MenuButton", "click ViewARButton");
            Assert.DoesNotContain("This device cannot detect surfaces.", Play.Show());
        }

        [Fact]
        public void AMarkerlessProjectOnASurfaceIsPlacedByATap()
        {
            // The variable is cleared in the finally block so that later tests run without it,
            // even if an assertion fails.
            Environment.SetEnvironmentVariable("PLAYER_SURFACE", "1");
            try
            {
                Viewer("Planets", 1, Data.SceneType.Surface);
                Play.Do("click ViewARButton");
                Assert.Contains("DialogText: Tap a surface to place the contents.", Play.Show());
                Play.Do("click AcceptButton", "click AcceptButton");
                // Nothing is shown after the dialogs are accepted; only the tap places the
                // contents.
                Assert.DoesNotContain("Planets0 c0 far", Play.Show());
                Play.Do("tap");
                Assert.Contains("Planets0 c0 far", Play.Show());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PLAYER_SURFACE", null);
            }
        }

        /// <summary>A Simple scene (or the close side of a Camera scene) revealing a bell, then a drum after 30 s, then a flute on a touch.</summary>
        static void Band(Data.SceneType type)
        {
            Viewer("Band", 0, type);
            var contents = new Contents
            {
                textContents = new[]
                {
                    new TextContent { text = "bell", order = 0, visible = false },
                    new TextContent { text = "drum", order = 1, interaction = 30 },
                    new TextContent { text = "flute", order = 2, interaction = -1 },
                }
            };
            // A Simple scene shows its far contents, so Band writes them there; a Camera scene
            // reveals its close contents.
            if (type == Data.SceneType.Simple) Data.AllProjects.projects[0].scenes[0].concepts[0].farContents = contents;
            else Data.AllProjects.projects[0].scenes[0].concepts[0].closeContents = contents;
            Data.SaveProjects();
            Play.Do("click ViewARButton", "click OkButton");
        }

        [Fact]
        public void ContentsAreRevealedInOrderByTimerAndByTouch()
        {
            Band(Data.SceneType.Simple);
            Play.Do("see Band0-marker0");
            string first = Play.Show();
            Assert.Contains("bell", first);
            Assert.DoesNotContain("drum", first);
            // The test expects that after "wait 400" the drum (interaction 30) has replaced the
            // bell, while the flute (interaction -1) waits for a tap.
            Play.Do("wait 400");
            string second = Play.Show();
            Assert.Contains("drum", second);
            Assert.DoesNotContain("bell", second);
            Assert.DoesNotContain("flute", second);
            Play.Do("tap Text(Clone)");
            Assert.Contains("flute", Play.Show());
        }

        [Fact]
        public void ContentsWithoutAnOrderAreShownAfterTheOrderedOnes()
        {
            Viewer("Band", 0, Data.SceneType.Simple);
            // The bell has no order set; the test expects it to be shown together with the drum
            // once the drum has been revealed.
            Data.AllProjects.projects[0].scenes[0].concepts[0].farContents = new Contents
            {
                textContents = new[] { new TextContent { text = "bell" }, new TextContent { text = "drum", order = 1, interaction = 30 } }
            };
            Data.SaveProjects();
            Play.Do("click ViewARButton", "click OkButton", "see Band0-marker0", "wait 400");
            string shown = Play.Show();
            Assert.Contains("drum", shown);
            Assert.Contains("bell", shown);
        }

        [Fact]
        public void CloseContentsGoingOnStartTheirOrderOnce()
        {
            Band(Data.SceneType.Camera);
            // The marker is seen far first and then close, so the test expects the close contents
            // to start at their first item, the bell, with the drum still hidden.
            Play.Do("see Band0-marker0 1", "see Band0-marker0 0.2");
            string first = Play.Show();
            Assert.Contains("bell", first);
            Assert.DoesNotContain("drum", first);
        }
    }
}
