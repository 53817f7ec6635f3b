// Plain stand-in for the NativeShare plug-in, written for this project: Share prints what it would
// share and answers that it was shared.
using System;
using System.Collections.Generic;

public class NativeShare
{
    public enum ShareResult { Unknown, Shared, NotShared }
    public delegate void ShareResultCallback(ShareResult result, string shareTarget);

    readonly List<string> files = new List<string>();
    string title = "", subject = "", text = "";
    ShareResultCallback callback;

    public NativeShare AddFile(string filePath, string mime = null) { files.Add(filePath); return this; }
    public NativeShare SetTitle(string title) { this.title = title; return this; }
    public NativeShare SetSubject(string subject) { this.subject = subject; return this; }
    public NativeShare SetText(string text) { this.text = text; return this; }
    public NativeShare SetCallback(ShareResultCallback callback) { this.callback = callback; return this; }
    public void Share()
    {
        Console.WriteLine("Share [" + title + "] " + subject + ": " + text + " " + string.Join(", ", files));
        callback?.Invoke(ShareResult.Shared, "player");
    }
}
