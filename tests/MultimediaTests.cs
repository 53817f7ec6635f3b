using System.IO;
using System.Linq;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MultimediaTests
    {
        /// <summary>Past the licence check, on the media library with its intro closed.</summary>
        static string Library()
        {
            Play.StartLoggedIn();
            Play.Do("click MultimediaButton");
            string intro = Play.Show();
            Play.Do("click DontShowToggle", "click AcceptButton");
            return intro;
        }

        /// <summary>A one-second mono 16-bit wav of a tone.</summary>
        public static string Wav(string name)
        {
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                int n = 8000;
                w.Write("RIFF".ToCharArray()); w.Write(36 + n * 2); w.Write("WAVEfmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
                w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16); w.Write("data".ToCharArray()); w.Write(n * 2);
                for (int i = 0; i < n; i++) w.Write((short)(System.Math.Sin(i * 0.3) * 8000));
                w.Flush();
                return Make.File(name + ".wav", ms.ToArray());
            }
        }

        static readonly byte[] gif = { 0x47, 0x49, 0x46, 0x38, 0x39, 0x61, 1, 0, 1, 0, 0x80, 0, 0, 0xFF, 0, 0, 0, 0, 0xFF, 0x21, 0xF9, 4, 0, 10, 0, 0, 0, 0x2C, 0, 0, 0, 0, 1, 0, 1, 0, 0, 2, 2, 0x44, 1, 0, 0x3B };

        static string[] Items(string screen) { return screen.Split('\n').Where(l => l.Contains("input NameInput")).Select(l => l.Split('"')[1]).ToArray(); }

        [Fact]
        public void OpensWithItsIntroOnceOnTheMarkersTab()
        {
            Assert.Contains("DialogText: Add your own pictures", Library());
            Assert.Contains("button LoadMarkerButton", Play.Show());
            Play.Do("key Escape", "click MultimediaButton");
            Assert.DoesNotContain("Add your own pictures", Play.Show());
        }

        [Fact]
        public void EachCategoryListsItsItemsNewestFirst()
        {
            Library();
            Play.Do("click LoadMarkerButton", "pick " + Make.Picture("leaf"), "click LoadMarkerButton", "pick " + Make.Picture("root"));
            Assert.Equal(new[] { "root", "leaf" }, Items(Play.Show()));
            Play.Do("click ImagesTab", "click LoadImageButton", "pick " + Make.Picture("cell"), "click LoadImageButton", "pick " + Make.File("spin.gif", gif));
            Assert.Equal(new[] { "spin", "cell" }, Items(Play.Show()));
            Assert.Equal("spin.png", Data.ArchiveImages.Last().thumbnail);
            Play.Do("click AudiosTab", "click LoadAudioButton", "pick " + Wav("hum"), "click LoadAudioButton", "pick " + Wav("buzz"));
            Assert.Equal(new[] { "buzz", "hum" }, Items(Play.Show()));
            Play.Do("click ModelsTab", "click LoadModelButton", "pick " + Utils.shapes_folder + "cube/cube.obj", "click LoadModelButton", "pick " + Utils.shapes_folder + "sphere/sphere.obj");
            Assert.Equal(new[] { "sphere", "cube" }, Items(Play.Show()));
            Assert.Equal("sphere.png", Data.ArchiveModels.Last().thumbnail);
            // A huge model whose first part is small is resized whole.
            Play.Do("click LoadModelButton", "pick " + Make.File("huge.obj", System.Text.Encoding.ASCII.GetBytes("o small\nv 0 0 0\nv 1 0 0\nv 0 1 0\nf 1 2 3\no big\nv 0 0 0\nv 20000 0 0\nv 0 20000 0\nf 4 5 6\n")));
            Assert.Equal(new[] { "huge", "sphere", "cube" }, Items(Play.Show()));
            Play.Do("click MarkersTab");
            Assert.Equal(new[] { "root", "leaf" }, Items(Play.Show()));
        }

        [Fact]
        public void AnItemIsSelectedOrSeveralByLongPressAndCancelled()
        {
            Library();
            Play.Do("click LoadMarkerButton", "pick " + Make.Picture("leaf"), "click LoadMarkerButton", "pick " + Make.Picture("root"));
            Play.Do("click 0");
            Assert.Contains("button DeleteButton", Play.Show());
            Play.Do("click CancelButton", "hold 0", "click 1");
            string screen = Play.Show();
            Assert.Equal(2, screen.Split("toggle Toggle [x]").Length - 1);
            Play.Do("click CancelButton");
            Assert.DoesNotContain("toggle Toggle", Play.Show());
            Assert.DoesNotContain("DeleteButton", Play.Show());
        }

        [Fact]
        public void RenamingMovesTheFileAndANameTakenGetsANumber()
        {
            Library();
            Play.Do("click LoadMarkerButton", "pick " + Make.Picture("leaf"), "click LoadMarkerButton", "pick " + Make.Picture("root"));
            Play.Do("type NameInput#2 stem");
            var leaf = Data.ArchiveConcepts.Single(c => c.id == 0);
            Assert.Equal("stem", leaf.name);
            Assert.True(System.IO.File.Exists(Utils.local_server_archive + "images/stem.png"));
            Play.Do("type NameInput#1 stem");
            Assert.Equal("stem1", Data.ArchiveConcepts.Single(c => c.id == 1).name);
            Assert.Contains("input NameInput = \"stem1\"", Play.Show());
        }

        [Fact]
        public void DeletingRemovesItemsButNotOneAProjectUses()
        {
            Play.StartLoggedIn();
            var used = Make.Project("Cells", 0, 1);
            Play.Do("click MultimediaButton", "click AcceptButton");
            Play.Do("click LoadMarkerButton", "pick " + Make.Picture("leaf"));
            int leaf = Data.ArchiveConcepts.Last().id, concept = used.scenes[0].concepts[0].id;
            Play.Do("hold " + leaf, "click " + concept, "click DeleteButton");
            Assert.Contains("DialogText: Delete 2 items?", Play.Show());
            Play.Do("click OkButton");
            Assert.Contains("\"Cells0-marker0\": This item is used by another project: Cells.", Play.Show());
            Assert.DoesNotContain(Data.ArchiveConcepts, c => c.id == leaf);
            Assert.Contains(Data.ArchiveConcepts, c => c.id == concept);
            Assert.False(System.IO.File.Exists(Utils.local_server_archive + "images/leaf.png"));
        }

        [Fact]
        public void APhotoFromTheCameraBecomesAMarker()
        {
            Library();
            var checker = new Texture2D(64, 48);
            checker.SetPixels(Enumerable.Range(0, 64 * 48).Select(i => (i % 64 / 8 + i / 64 / 8) % 2 == 0 ? Color.white : Color.black).ToArray());
            Play.Do("click LoadMarkerButton", "pick " + Make.Picture("leaf"), "camera " + Make.File("checker.png", checker.EncodeToPNG()));
            Play.Do("click MarkerPictureButton", "click Ratio1", "click TakePictureButton", "camera");
            Assert.Contains("[ScreenshotPanel]", Play.Show());
            Play.Do("click SavePictureButton");
            var marker = Data.ArchiveConcepts.Last();
            Assert.Equal(new[] { marker.name, "leaf" }, Items(Play.Show()));
            Assert.StartsWith("PIC", marker.name);
            var picture = new Texture2D(2, 2);
            picture.LoadImage(System.IO.File.ReadAllBytes(FilesHelper.GetContentURL(marker)));
            // The 1280 x 720 screen shows the checker 20 times larger; the square photo is its middle.
            Assert.Equal((720, 720), (picture.width, picture.height));
            Assert.Equal((Color.black, Color.white), (picture.GetPixel(360, 360), picture.GetPixel(520, 360)));

            // On a portrait screen the square photo is cut at the top and bottom.
            (Screen.width, Screen.height) = (720, 1280);
            try { Play.Do("click MarkerPictureButton", "click Ratio1", "click TakePictureButton", "click SavePictureButton"); }
            finally { (Screen.width, Screen.height) = (1280, 720); }
            Assert.NotEqual(marker.id, Data.ArchiveConcepts.Last().id);
            picture.LoadImage(System.IO.File.ReadAllBytes(FilesHelper.GetContentURL(Data.ArchiveConcepts.Last())));
            Assert.Equal((720, 720), (picture.width, picture.height));
        }

        [Fact]
        public void ARecordedSoundIsSavedAsAWav()
        {
            Library();
            Play.Do("click AudiosTab", "click AudioRecordButton", "mic " + Wav("voice"), "click StartAudioButton", "wait 10", "click StopAudioButton",
                "type AudioNameInput greeting", "click SaveAudioButton");
            var sound = Data.ArchiveAudios.Single();
            Assert.Equal(("greeting", "wav"), (sound.name, sound.extension));
            // The wav's data size: the 8 kHz second at 44.1 kHz, less the silent first sample's six copies.
            Assert.Equal((44100 - 6) * 2, System.BitConverter.ToInt32(File.ReadAllBytes(FilesHelper.GetContentURL(sound)), 40));
            Assert.Equal(new[] { "greeting" }, Items(Play.Show()));
        }

        [Fact]
        public void ARecordedVideoIsSaved()
        {
            Library();
            Play.Do("click VideosTab", "click VideoRecordButton", "click StartVideoButton", "wait 10", "click StopVideoButton");
            Assert.Contains("[VideoPreviewPanel]", Play.Show());
            // A leftover recording of the name typed is replaced.
            System.IO.File.WriteAllBytes(Utils.video_path + "experiment.mp4", new byte[] { 1 });
            Play.Do("type VideoNameInput experiment", "click SaveVideoButton");
            var video = Data.ArchiveVideos.Single();
            Assert.Equal(("experiment", "mp4"), (video.name, video.extension));
            Assert.True(System.IO.File.Exists(Utils.local_server_archive + "videos/thumbnails/" + video.thumbnail));
        }

        [Fact]
        public void AModelOrSoundThatCannotBeReadIsNotKept()
        {
            Library();
            Play.Do("click ModelsTab", "click LoadModelButton", "pick " + Make.File("engine.fbx", new byte[] { 1, 2, 3 }));
            Assert.Contains("DialogText: The model could not be loaded.", Play.Show());
            Play.Do("click AcceptButton");
            Assert.Empty(Data.ArchiveModels);
            Assert.False(Directory.Exists(Utils.local_server_archive + "models/fbx/engine"));
            Play.Do("click AudiosTab", "click LoadAudioButton", "pick " + Make.File("noise.mp3", new byte[] { 1, 2, 3 }));
            Assert.Contains("DialogText: The file could not be loaded.", Play.Show());
            Play.Do("click AcceptButton");
            Assert.Empty(Data.ArchiveAudios);
        }

        [Fact]
        public void AnAvatarFileIsStoredWithItsSnapshot()
        {
            Library();
            Play.Do("click AvatarsTab", "click LoadAvatarButton", "click AcceptButton", "pick " + Make.Glb("robot"));
            var avatar = Data.ArchiveAvatars.Single();
            Assert.Equal(("robot", "glb"), (avatar.name, avatar.extension));
            Assert.True(System.IO.File.Exists(Utils.avatars_thumb_folder + avatar.thumbnail));
            Assert.Equal(new[] { "robot" }, Items(Play.Show()));
        }

        [Fact]
        public void AnAvatarFromTheCreatorIsDownloadedInAvatarModeAndAnEmptyAddressIgnored()
        {
            Play.Fresh();
            Play.LoggedIn();
            Play.ServerUp();
            System.IO.File.Copy(Make.Glb("made"), Path.Combine(Play.ServerFiles, "made.glb"), true);
            Play.Start();
            Play.Do("click AvatarButton");
            string screen = Play.Show();
            Assert.Contains("[AvatarUrlPanel]", screen);
            Assert.DoesNotContain("Add your own pictures", screen);
            Assert.Contains("OpenURL " + Utils.ready_player_me, Play.Do("click OpenCreatorButton"));
            Play.Do("click AvatarUrlButton");
            Assert.Empty(Data.ArchiveAvatars);
            Play.Do("click AvatarsTab", "click CreateAvatarButton", "type AvatarUrlInput " + Utils.server + "made.glb", "click AvatarUrlButton");
            var avatar = Data.ArchiveAvatars.Single();
            Assert.Equal("avatar", avatar.name);
            Assert.False(System.IO.File.Exists(Utils.avatar_path));
            Assert.Contains("DialogText: The avatar was created.", Play.Show());
            Assert.False(Utils.createAvatar);
        }

        [Fact]
        public void TheStarterKitModelIsDownloadedAndImported()
        {
            Play.Fresh();
            Play.LoggedIn();
            Play.ServerUp();
            foreach (var f in Directory.GetFiles(Path.Combine(System.AppContext.BaseDirectory, "ServerFiles", "demo3D")))
            {
                Directory.CreateDirectory(Path.Combine(Play.ServerFiles, "demo3D"));
                System.IO.File.Copy(f, Path.Combine(Play.ServerFiles, "demo3D", Path.GetFileName(f)), true);
            }
            Play.Start();
            Play.Do("click MultimediaButton", "click AcceptButton", "click ModelsTab", "click StarterKitButton");
            Assert.DoesNotContain("button cube", Play.Show());
            Play.Do("click StarterKitButton");
            Assert.Contains("button cube", Play.Show());
            Play.Do("click cube");
            Assert.Contains("DialogText: Download the starter kit cube?", Play.Show());
            Play.Do("click OkButton");
            Assert.Equal("cube", Data.ArchiveModels.Single().name);
            Assert.True(System.IO.File.Exists(FilesHelper.GetContentURL(Data.ArchiveModels.Single())));
            Assert.Equal("cube//", PlayerPrefs.GetString("starterKit"));
            Play.Do("click StarterKitButton");
            Assert.Equal(new[] { "cube" }, Items(Play.Show()));
        }
    }
}
