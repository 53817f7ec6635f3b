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
            Host.Out = output;
        }

        /// <summary>A fresh install: no data folder, nothing in memory, not past the licence check.</summary>
        public static void Fresh()
        {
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
        }

        /// <summary>Starts the player on a screen and returns what it printed.</summary>
        public static string Start(int scene = 0)
        {
            output.GetStringBuilder().Clear();
            Host.Start(scene);
            return Take();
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
