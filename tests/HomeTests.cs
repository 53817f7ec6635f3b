using System.IO;
using System.Linq;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class HomeTests
    {
        [Fact]
        public void FirstRunUnpacksTheBundledContentAndLoadsIt()
        {
            Play.Fresh();
            Play.Start();
            Assert.True(File.Exists(Utils.local_server + Utils.project_data));
            Assert.True(File.Exists(Utils.shapes_folder + "cube/cube.obj"));
            Assert.True(File.Exists(Utils.avatars_thumb_folder + "default.png"));
            Assert.False(File.Exists(Utils.local_server_zip));
            Assert.Empty(Data.AllProjects.projects);
            Assert.Empty(Data.Archive.items);
            Assert.NotNull(Data.ArchiveImages);
        }

        [Fact]
        public void LaterRunEncryptsPlainJsonLeftInLocalServerAndLoadsIt()
        {
            Play.Fresh();
            Play.Start();
            File.WriteAllText(Utils.local_server + Utils.project_json, "{\"projects\":[{\"id\":4,\"name\":\"Solar system\",\"type\":0,\"scenes\":[]}]}");
            File.WriteAllText(Utils.local_server_archive + Utils.archive_json, "{\"items\":[{\"id\":7,\"type\":\"image\",\"name\":\"sun\",\"extension\":\"png\",\"thumbnail\":\"\"}]}");
            Data.AllProjects = null;
            Data.Archive = null;

            Play.Start();

            Assert.False(File.Exists(Utils.local_server + Utils.project_json));
            Assert.False(File.Exists(Utils.local_server_archive + Utils.archive_json));
            Assert.Equal("Solar system", Data.AllProjects.projects.Single().name);
            Assert.Equal("sun", Data.ArchiveImages.Single().name);
            string saved = Encryption.SimpleDecrypt(File.ReadAllText(Utils.local_server + Utils.project_data), Utils.encryption_key_projs, Utils.encryption_auth_projs);
            Assert.Equal(4, JsonUtility.FromJson<Projects>(saved).projects[0].id);
        }

        [Fact]
        public void TextsAreTranslatedOnEverySceneLoad()
        {
            Play.StartLoggedIn();
            Assert.Contains("home_title: Create your projects in AR and VR", Play.Show());
            Play.Do("click SettingsButton");
            Assert.Contains("settings: Settings", Play.Show());
            Play.Do("click BackButton");
            Assert.Contains("button ScanButton \"Scan projects\"", Play.Show());
        }

        [Fact]
        public void SettingsScreenOpensWithItsButtonSelected()
        {
            Play.StartLoggedIn();
            Play.Do("click SettingsButton");
            Assert.Equal(6, SceneManager.GetActiveScene().buildIndex);
            Assert.Equal("SettingsTab", EventSystem.current.currentSelectedGameObject.name);
        }
    }
}
