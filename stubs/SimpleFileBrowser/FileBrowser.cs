// Plain stand-in for the SimpleFileBrowser plug-in (with the project's 10-argument dialogs), written
// for this project: a dialog waits until the player answers it with "pick PATH" or "pick cancel".
// A save dialog's answer is the path to write, or a folder to write the file name field's name in;
// a load dialog's answer must exist. While a dialog is open its canvas holds the file name field.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SimpleFileBrowser
{
    public class FileBrowser
    {
        public enum PickMode { Files, Folders, FilesAndFolders }
        public delegate void OnSuccess(string[] paths);
        public delegate void OnCancel();

        public class Filter
        {
            public readonly string name;
            public readonly string[] extensions;
            public Filter(string name, params string[] extensions) { this.name = name; this.extensions = extensions; }
        }

        public static bool Success { get; private set; }
        public static string[] Result { get; private set; }
        public static bool IsOpen { get { return open; } }
        /// <summary>The open dialog's title, for the start's show command.</summary>
        public static string Title { get; private set; }
        public static Filter[] Filters { get; private set; } = new Filter[0];

        static bool open, saving;
        static GameObject canvas;
        static OnSuccess onSuccess;
        static OnCancel onCancel;

        public static bool SetFilters(bool showAllFilesFilter, params Filter[] filters) { Filters = filters ?? new Filter[0]; return true; }
        public static bool SetDefaultFilter(string defaultFilter) { return true; }

        public static bool ShowLoadDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode, bool allowMultiSelection = false, string initialPath = null, string initialFilename = null, string title = "Load", string loadButtonText = "Select", string cancelButtonText = "Cancel", string pickFolderText = "")
        {
            return Open(onSuccess, onCancel, false, title);
        }
        public static bool ShowSaveDialog(OnSuccess onSuccess, OnCancel onCancel, PickMode pickMode, bool allowMultiSelection = false, string initialPath = null, string initialFilename = null, string title = "Save", string saveButtonText = "Save", string cancelButtonText = "Cancel", string pickFolderText = "")
        {
            return Open(onSuccess, onCancel, true, title);
        }
        public static IEnumerator WaitForLoadDialog(PickMode pickMode, bool allowMultiSelection = false, string initialPath = null, string initialFilename = null, string title = "Load", string loadButtonText = "Select", string cancelButtonText = "Cancel", string pickFolderText = "")
        {
            Open(null, null, false, title);
            while (open) yield return null;
        }

        static bool Open(OnSuccess success, OnCancel cancel, bool save, string title)
        {
            if (open) return false;
            open = true; saving = save; onSuccess = success; onCancel = cancel; Title = title;
            Success = false; Result = null;
            canvas = new GameObject("SimpleFileBrowserCanvas");
            var field = new GameObject("FilenameInputField");
            field.transform.SetParent(canvas.transform, false);
            field.AddComponent<UnityEngine.UI.InputField>();
            return true;
        }

        /// <summary>The player's answer: a path, or null to cancel. False when no dialog is open, or the file to load is missing or not of its filters.</summary>
        public static bool Pick(string path)
        {
            if (!open) return false;
            if (path != null && !saving && !File.Exists(path) && !Directory.Exists(path)) return false;
            // The dialog lists only files of its filters.
            if (path != null && !saving && File.Exists(path) && Filters.Length > 0
                && !Filters.Any(f => f.extensions.Any(e => path.EndsWith(e, StringComparison.OrdinalIgnoreCase)))) return false;
            if (path != null && saving && Directory.Exists(path)) path = Path.Combine(path, canvas.GetComponentInChildren<UnityEngine.UI.InputField>().text);
            open = false;
            Object.DestroyImmediate(canvas);
            Success = path != null;
            Result = path != null ? new[] { Path.GetFullPath(path) } : null;
            if (Success) onSuccess?.Invoke(Result); else onCancel?.Invoke();
            return true;
        }
    }

    public static class FileBrowserHelpers
    {
        public static string GetFilename(string path) { return Path.GetFileName(path); }
        public static void CopyFile(string sourcePath, string destinationPath) { File.Copy(sourcePath, destinationPath, true); }
    }
}
