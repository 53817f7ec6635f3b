/*
 * Tests of the project editor, each driven through Play's typed commands: a test starts a fresh
 * install past the licence check, builds projects with Make.Project, moves between screens by
 * clicks and checks the printed screen, the active scene's build index, or what was written to
 * disk. Editor is the shared entry and returns the project the editor holds in memory. Saved reads
 * the project back from the encrypted projects file, so an assertion on it checks what was
 * persisted, not just memory. Build index 2 is the screen InventorButton opens, 3 the project
 * editor and 4 the scene editor.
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
    public class ProjectsTests
    {
        /// <summary>Past the licence check, on the project editor with the project of that id (or a new one).</summary>
        static Project Editor(int open, params (string name, int type, int scenes, bool picture)[] projects)
        {
            // StartLoggedIn wipes the data folder, so the projects made next get ids 1, 2, … in
            // order, which is why a test can click "1" for its first project.
            Play.StartLoggedIn();
            foreach (var p in projects) Make.Project(p.name, p.type, 1, p.scenes, p.picture);
            Play.Do("click InventorButton");
            // Only the first command depends on open: 0 creates a project with NewMarkerButton,
            // any other value clicks the list button named by that id; EditButton is clicked in
            // both cases.
            Play.Do(open == 0 ? "click NewMarkerButton" : "click " + open, "click EditButton");
            return Data.CurrentProject;
        }

        static Project Saved(int id)
        {
            // The file is the concatenation Utils.local_server + Utils.project_data, decrypted
            // with the projects key and auth value. Single throws when the id is absent or appears
            // twice, which fails the test.
            var json = Encryption.SimpleDecrypt(File.ReadAllText(Utils.local_server + Utils.project_data), Utils.encryption_key_projs, Utils.encryption_auth_projs);
            return JsonUtility.FromJson<Projects>(json).projects.Single(p => p.id == id);
        }

        [Fact]
        public void ANewProjectShowsItsPlaceholdersAndAnExistingOneItsInfoAndScenes()
        {
            // No projects were made, so the new one takes id 1, asserted below.
            var fresh = Editor(0);
            string screen = Play.Show();
            Assert.Contains("add_image: Add a picture", screen);
            Assert.Contains("no_scenes: This project has no scenes yet", screen);
            Assert.Equal(1, fresh.id);

            // Editor starts a fresh install again, so this half sees only the Cells project.
            var cells = Editor(1, ("Cells", 0, 2, true));
            screen = Play.Show();
            Assert.Contains("input ProjectTitle = \"Cells\"", screen);
            // The trailing newline makes the match the whole button line, so a longer id or a
            // "(disabled)" suffix would not match.
            Assert.Contains("button " + cells.scenes[0].id + "\n", screen);
            Assert.Contains("button " + cells.scenes[1].id + "\n", screen);
            // A project of type 0 offers Template4 but not Template5; the next test shows type 1
            // offering only Template5.
            Assert.Contains("button Template4", screen);
            Assert.DoesNotContain("Template5", screen);
            Assert.DoesNotContain("add_image", screen);
        }

        [Fact]
        public void AMarkerlessProjectOffersTheSurfaceTemplateOnly()
        {
            Editor(1, ("Planets", 1, 1, true));
            string screen = Play.Show();
            Assert.Contains("button Template5", screen);
            Assert.DoesNotContain("Template0", screen);
        }

        [Fact]
        public void AScenePictureMissingFromTheArchiveIsReportedAndSkipped()
        {
            Play.StartLoggedIn();
            var cells = Make.Project("Cells", 0, 1, 2);
            // The first scene's archive item is removed and the archive saved before the editor
            // opens. The editor must then show the damage dialog and still list the second scene.
            Data.Archive.items = Data.Archive.items.Where(i => i.id != cells.scenes[0].id).ToArray();
            Data.SaveArchive();
            Play.Do("click InventorButton", "click 1", "click EditButton");
            string screen = Play.Show();
            Assert.Contains("DialogText: This scene is damaged and cannot be opened.", screen);
            Assert.Contains("button " + cells.scenes[1].id + "\n", screen);
        }

        [Fact]
        public void RenamingSavesTheNameAndDeletesTheOldMarkerPdf()
        {
            Editor(1, ("Cells", 0, 1, true));
            // The PDF name is the project name followed by its id and "_markers.pdf": "Cells" with
            // id 1 gives "Cells1_markers.pdf".
            string pdf = Utils.pdf_path + "Cells1_markers.pdf";
            Directory.CreateDirectory(Utils.pdf_path);
            File.WriteAllText(pdf, "old");
            Play.Do("type ProjectTitle Living cells");
            Assert.Equal("Living cells", Saved(1).name);
            Assert.False(File.Exists(pdf));
        }

        [Fact]
        public void TagsAreAddedAndAnEmptiedOneIsRemoved()
        {
            Editor(1, ("Cells", 0, 1, true));
            // "#2" and "#1" pick among the fields named HashtagInput. Emptying #1 removes
            // "biology", leaving "microscope" both saved and shown in the first field.
            Play.Do("type HashtagInput biology", "type HashtagInput#2 microscope");
            Assert.Equal(new[] { "biology", "microscope" }, Saved(1).tags);
            Play.Do("type HashtagInput#1 ");
            Assert.Equal(new[] { "microscope" }, Saved(1).tags);
            Assert.Contains("input HashtagInput = \"microscope\"", Play.Show());
        }

        [Fact]
        public void APictureFromAFileBecomesTheProjectPicture()
        {
            int before = Editor(1, ("Cells", 0, 1, true)).thumbnail;
            // The old picture's path is taken now, because after the change the thumbnail id
            // points at the new archive item.
            string old = FilesHelper.GetProjectURL(before);
            Play.Do("click ChangeImageButton", "pick " + Make.Picture("cover"));
            int thumbnail = Saved(1).thumbnail;
            Assert.NotEqual(before, thumbnail);
            Assert.Equal("cover", Data.ArchiveProjects.Single(i => i.id == thumbnail).name);
            Assert.False(File.Exists(old));
        }

        [Fact]
        public void WithoutPictureTheFirstScenesPictureBecomesIt()
        {
            // Without a project picture, the saved thumbnail is a new archive item whose name
            // starts with "project_1" and whose file exists.
            Editor(1, ("Cells", 0, 2, false));
            int thumbnail = Saved(1).thumbnail;
            Assert.NotEqual(-1, thumbnail);
            Assert.True(File.Exists(FilesHelper.GetProjectURL(thumbnail)));
            Assert.StartsWith("project_1", Data.ArchiveProjects.Single(i => i.id == thumbnail).name);
        }

        [Fact]
        public void ATemplateOpensTheSceneEditorWithANewSceneOfItsType()
        {
            Editor(1, ("Cells", 0, 1, true));
            // Template2 opens the scene editor with a scene of type Interaction2 whose id is -1.
            Play.Do("click Template2");
            Assert.Equal(4, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal((int)Data.SceneType.Interaction2, Data.CurrentScene.type);
            Assert.Equal(-1, Data.CurrentScene.id);
        }

        [Fact]
        public void ASelectedSceneIsDeletedOrEdited()
        {
            var cells = Editor(1, ("Cells", 0, 2, true));
            var first = cells.scenes[0];
            var second = cells.scenes[1];
            string picture = FilesHelper.GetSceneURL(first);
            Play.Do("click " + first.id);
            // With a scene selected, the delete button is enabled: the newline rules out a
            // "(disabled)" suffix.
            Assert.Contains("button DeleteSceneButton \"Delete\"\n", Play.Show());
            // Deletion is checked in four places: the saved scenes, the scene's picture file, the
            // archive items and the screen.
            Play.Do("click DeleteSceneButton");
            Assert.Single(Saved(1).scenes);
            Assert.False(File.Exists(picture));
            Assert.DoesNotContain(Data.Archive.items, i => i.id == first.id);
            Assert.DoesNotContain("button " + first.id + "\n", Play.Show());

            Play.Do("click " + second.id, "click EditSceneButton");
            Assert.Equal(4, SceneManager.GetActiveScene().buildIndex);
            // After the deletion the second scene is at index 0, and the scene editor holds that
            // very object, not a copy.
            Assert.Same(Data.CurrentProject.scenes[0], Data.CurrentScene);
        }

        [Fact]
        public void LeavingASavedProjectWithAnEmptyNameIsRefused()
        {
            Editor(1, ("Cells", 0, 1, true));
            // An empty name keeps Escape on the editor (index 3) behind a dialog. AcceptButton
            // closes it, and with the name restored Escape returns to index 2.
            Play.Do("type ProjectTitle ", "key Escape");
            Assert.Contains("DialogText: The project needs a name.", Play.Show());
            Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
            Play.Do("click AcceptButton", "type ProjectTitle Cells", "key Escape");
            Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
        }

        [Fact]
        public void TemplateTilesTakeTheFirstTilesSizeAndAClickElsewhereDisablesSceneButtons()
        {
            var cells = Editor(1, ("Cells", 0, 1, true));
            // The 100 x 100 tiles are trimmed to 100 x 100 / 1.1.
            var tiles = GameObject.Find("TemplatesContent").transform;
            Assert.All(tiles.Cast<RectTransform>(), t => Assert.Equal(new Vector2(100, 100 / 1.1f), t.sizeDelta));

            // Cancelling the file dialog after selecting a scene leaves the scene's edit button
            // disabled.
            Play.Do("click " + cells.scenes[0].id, "click ChangeImageButton", "pick cancel");
            Assert.Contains("button EditSceneButton \"Edit\" (disabled)", Play.Show());
        }
    }
}
