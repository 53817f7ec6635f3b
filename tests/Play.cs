// Test harness: runs the start in this process with a data folder of its own, as a new user.
using System;
using System.IO;
using Player;
using UnityEngine;
using com.pelvania.common.utils;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    static class Play
    {
        public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "player-tests-" + Environment.ProcessId);
        static readonly StringWriter output = new StringWriter();

        /// <summary>Runs before any test touches the player, so every path points at the test's own folder.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Settings()
        {
            Environment.SetEnvironmentVariable("PLAYER_DATA", DataPath);
            Environment.SetEnvironmentVariable("PLAYER_ASSETS", AppContext.BaseDirectory);
            Environment.SetEnvironmentVariable("PLAYER_SERVER_PORT", (20000 + Environment.ProcessId % 20000).ToString());
            Console.SetOut(output);
        }

        public static readonly string ServerFiles = Path.Combine(Path.GetTempPath(), "player-tests-server-" + Environment.ProcessId);
        static Server.StandInServer server;

        /// <summary>Starts the server stand-in on the port Utils.server names, serving a folder of the test's making.</summary>
        public static void ServerUp(string version = "5.1.0")
        {
            ServerDown();
            Directory.CreateDirectory(ServerFiles);
            File.WriteAllText(Path.Combine(ServerFiles, "version.txt"), version);
            server = new Server.StandInServer(int.Parse(Environment.GetEnvironmentVariable("PLAYER_SERVER_PORT")), ServerFiles);
        }

        public static void ServerDown()
        {
            server?.Dispose();
            server = null;
        }

        /// <summary>Past the licence check, as the check itself leaves a user who has validated a code.</summary>
        public static void LoggedIn()
        {
            Utils.logged = true;
        }

        /// <summary>A fresh install: no data folder, nothing in memory, not past the licence check.</summary>
        public static void Fresh()
        {
            ServerDown();
            if (SimpleFileBrowser.FileBrowser.IsOpen) SimpleFileBrowser.FileBrowser.Pick(null);
            if (Directory.Exists(DataPath)) Directory.Delete(DataPath, true);
            Directory.CreateDirectory(DataPath);
            Data.AllProjects = null;
            Data.Archive = null;
            Data.CurrentProject = null;
            Data.CurrentScene = null;
            Data.NextProjectID = -1;
            Data.NextArchiveContentID = -1;
            Utils.logged = Utils.guest = Utils.createAvatar = Utils.showQRScan = false;
            PlayerPrefs.Forget();
            // The version panel and the beta notice were seen (their own tests show them).
            PlayerPrefs.SetInt(Prefs.PPrefs_version500, 1);
            PlayerPrefs.SetInt(Prefs.PPrefs_betaMaxProjects, 1);
        }

        /// <summary>Starts the player on a screen and returns what it printed.</summary>
        public static string Start(int scene = 0)
        {
            output.GetStringBuilder().Clear();
            Host.Start(scene);
            return Take();
        }

        /// <summary>A fresh install started past the licence check, on a screen.</summary>
        public static string StartLoggedIn(int scene = 0)
        {
            Fresh();
            LoggedIn();
            return Start(scene);
        }

        /// <summary>Runs typed commands; returns what they printed.</summary>
        public static string Do(params string[] commands)
        {
            foreach (var c in commands) Host.Do(c);
            return Take();
        }

        public static string Show() { return Do("show"); }

        static string Take()
        {
            var s = output.ToString();
            output.GetStringBuilder().Clear();
            return s;
        }
    }
}
