// Plain stand-in for the NativeFilePicker plug-in, written for this project: picking a file waits
// for the player's "pick PATH" or "pick cancel".
using System.IO;

public static class NativeFilePicker
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }
    public delegate void FilePickedCallback(string path);

    static FilePickedCallback pending;
    public static bool IsOpen { get { return pending != null; } }

    public static Permission PickFile(FilePickedCallback callback, string[] allowedFileTypes) { pending = callback; return Permission.Granted; }

    /// <summary>The player's answer: a file, or null to cancel. False when no picker is open or the file is missing.</summary>
    public static bool Pick(string path)
    {
        if (pending == null || path != null && !File.Exists(path)) return false;
        var callback = pending;
        pending = null;
        callback(path == null ? null : Path.GetFullPath(path));
        return true;
    }
}
