/*
 * Creates a fresh AvatarObjectLoader for each call, copying AvatarConfig and SaveInProjectFolder
 * onto it and forwarding its failures to OnFailed. DownloadAvatar writes the downloaded bytes and
 * a metadata record stamped with the current time, then raises OnDownloaded. LoadAvatar passes the
 * loader's completion on to OnCompleted.
 */
using System;
using System.IO;
using ReadyPlayerMe;
using UnityEngine;
using com.pelvania.common.utils;

/// <summary>
/// Wraps the Ready Player Me loader: DownloadAvatar stores the .glb and its metadata where the
/// importers pick them up (Utils.avatar_path, Utils.avatar_metadata_path); LoadAvatar builds the
/// avatar in the scene.
/// </summary>
public class MyAvatarLoader
{
    public AvatarConfig AvatarConfig { get; set; }
    public bool SaveInProjectFolder { get; set; }

    public event EventHandler<CompletionEventArgs> OnDownloaded;
    public event EventHandler<FailureEventArgs> OnFailed;
    public event EventHandler<CompletionEventArgs> OnCompleted;

    public void DownloadAvatar(string _url)
    {
        AvatarObjectLoader loader = Loader();
        byte[] bytes = loader.Download(_url);
        // A null download returns without writing either file or raising OnDownloaded.
        if (bytes == null)
            return;

        File.WriteAllBytes(Utils.avatar_path, bytes);
        AvatarMetadata metadata = new AvatarMetadata() { LastModified = DateTime.Now.ToString("u") };
        File.WriteAllText(Utils.avatar_metadata_path, JsonUtility.ToJson(metadata));
        OnDownloaded?.Invoke(this, new CompletionEventArgs() { Url = _url, Metadata = metadata });
    }

    public void LoadAvatar(string _url)
    {
        AvatarObjectLoader loader = Loader();
        // The handlers go on a new loader each call, so they do not pile up across calls.
        loader.OnCompleted += (sender, args) => OnCompleted?.Invoke(this, args);
        loader.LoadAvatar(_url);
    }

    private AvatarObjectLoader Loader()
    {
        AvatarObjectLoader loader = new AvatarObjectLoader() { AvatarConfig = AvatarConfig, SaveInProjectFolder = SaveInProjectFolder };
        loader.OnFailed += (sender, args) => OnFailed?.Invoke(this, args);
        return loader;
    }
}
