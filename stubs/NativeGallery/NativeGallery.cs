// Plain stand-in for the NativeGallery plug-in, written for this project: picking a picture or a
// video from the device gallery waits for the player's "pick PATH" or "pick cancel".
using System.IO;

namespace NativeGalleryNamespace { }

public static class NativeGallery
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }
    public delegate void MediaPickCallback(string path);

    static MediaPickCallback pending;
    public static bool IsOpen { get { return pending != null; } }

    public static Permission GetImageFromGallery(MediaPickCallback callback, string title = "", string mime = "image/*") { pending = callback; return Permission.Granted; }
    public static Permission GetVideoFromGallery(MediaPickCallback callback, string title = "", string mime = "video/*") { pending = callback; return Permission.Granted; }

    /// <summary>The player's answer: a file, or null to cancel. False when the gallery is not open or the file is missing.</summary>
    public static bool Pick(string path)
    {
        if (pending == null || path != null && !File.Exists(path)) return false;
        var callback = pending;
        pending = null;
        callback(path == null ? null : Path.GetFullPath(path));
        return true;
    }
}
