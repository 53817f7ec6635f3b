/*
 * Runs developer helper scripts through Play.Do's attach command and checks what they leave
 * behind: DecriptExample writes projects and archive as plain JSON, EncriptExample turns a plain
 * archive back into one the next start reads, and testWebGL and testWebGLtvOS log one line each.
 */
using System.IO;
using System.Linq;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class DeveloperScriptsTests
    {
        [Fact]
        public void DecryptWritesTheSavedProjectsAndArchiveAsJson()
        {
            Play.Fresh();
            Play.Start();
            // The project is saved before the script runs, so the JSON has a project to show.
            Make.Project("Cells", 0, 1);
            Play.Do("attach DecriptExample");
            var projects = JsonUtility.FromJson<Projects>(File.ReadAllText(Utils.local_server + "projects.json"));
            Assert.Equal("Cells", projects.projects.Single().name);
            var archive = JsonUtility.FromJson<Archive>(File.ReadAllText(Utils.local_server_archive + "archive.json"));
            Assert.Equal(Data.Archive.items.Length, archive.items.Length);
        }

        [Fact]
        public void AnArchiveReEncryptedIsReadBackAtTheNextStart()
        {
            Play.Fresh();
            Play.Start();
            File.WriteAllText(Utils.local_server_archive + "archive.json", "{\"items\":[{\"id\":3,\"type\":\"audio\",\"name\":\"bell\",\"extension\":\"wav\",\"thumbnail\":\"\"}]}");
            Play.Do("attach EncriptExample");
            // Removing the plain file and clearing Data.Archive makes the next start rely on the
            // re-encrypted archive alone.
            File.Delete(Utils.local_server_archive + "archive.json");
            Data.Archive = null;
            Play.Start();
            Assert.Equal("bell", Data.ArchiveAudios.Single().name);
        }

        [Fact]
        public void TheWebGlPlaceholdersLogTheirLine()
        {
            Play.Fresh();
            Play.Start();
            var log = new System.Collections.Generic.List<string>();
            // The log sink is swapped only around the attach calls and restored before the
            // assertion, so later tests log normally.
            var sink = Debug.Sink;
            Debug.Sink = (type, text) => log.Add(text);
            Play.Do("attach testWebGL", "attach testWebGLtvOS");
            Debug.Sink = sink;
            Assert.Equal(new[] { "Only for WebGL", "Only for WebGL ot tvOS" }, log);
        }
    }
}
