/*
 * Uploads multimedia elements (a screenshot, a recording, markers, images, audio, videos, 3D
 * models and avatars) to the archive through FilesHelper.SaveFileToServer, and reports each
 * success through onElementLoaded. Each entry point gets a file from a native gallery or file
 * picker, a SimpleFileBrowser dialog, or a file an earlier capture left in Data or Utils, checks
 * its extension and uploads it. A returned id of -1 or an empty path is treated as failure and
 * shown in a localized error window. Images and videos first pass through
 * MultimediaHelper.ExtractFirstFrame so a thumbnail name goes with the upload. Models and avatars
 * are uploaded first, loaded into the scene by Scene3DHandler from the returned path, and
 * photographed by TakeModelScreenShot; if loading yields no object, DeleteElementFromDDBB removes
 * the new archive entry again. Start must run before any model or avatar path, because it fetches
 * the scene handler those paths use.
 */
using com.pelvania.arvr;
using com.pelvania.common.localization;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using NativeGalleryNamespace;
using SimpleFileBrowser;
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Events;


namespace com.pelvania.multimedia
{
	/// <summary>
	/// Helper to load, record and save multimedia elements of the scene
	/// </summary>
	public class SceneHelper : MonoBehaviour
	{
        #region "Public parameters"
        /// <summary>
        /// Set in the inspector; Start hands it to the scene handler as RootGO before any model is
        /// loaded.
        /// </summary>
        [SerializeField]
        public GameObject modelRoot;
        /// <summary>
        /// Raised after each successful upload, and for models and avatars only once the thumbnail
        /// step has updated and saved the archive; OnDestroy clears its listeners.
        /// </summary>
        public UnityEvent onElementLoaded = new UnityEvent();
        #endregion

        #region "Local parameters"
        /// <summary>
        /// Null until Start has run; LoadModel, LoadAvatar and LoadCreatedAvatar paths all call
        /// through it.
        /// </summary>
        Scene3DHandler scene3DHandler;
        #endregion

        // Start is called before the first frame update
        void Start()
		{
            // GameObject.Find only sees active objects; if no active object has this name, Find
            // returns null and GetComponent throws, so the rest of Start would not run.
            scene3DHandler = GameObject.Find("ARVR Scene").GetComponent<Scene3DHandler>();
            scene3DHandler.RootGO = modelRoot;
            scene3DHandler.ActivateGOs = true;

            // Registered once per Start; it runs every time MultimediaHelper raises onFinished
            // with a finished recording, and writes, uploads and removes that recording as a .wav
            // file.
            Singleton<MultimediaHelper>.Instance.onFinished.AddListener(
                (AudioClip audioClip) =>
                {
                    // A missing folder is created; an existing one is emptied first, so the folder
                    // only ever holds the recording being saved now.
                    if (!Directory.Exists(Utils.audio_path))
                        Directory.CreateDirectory(Utils.audio_path);
                    else
                    {
                        // delete all files of previous recordings
                        string[] allfiles = Directory.GetFiles(Utils.audio_path, "*.*");
                        // Every file in the folder is removed, whatever its extension, since the
                        // search pattern is "*.*".
                        foreach (string file in allfiles)
                        {
                            File.Delete(file);
                        }
                    }

                    // The clip's own name becomes the base of the file name; the extension is
                    // added after any numeric suffix.
                    string fileName = audioClip.name;

                    // if the file already exists, we change the name
                    if (File.Exists(Utils.audio_path + fileName + ".wav"))
                    {
                        // Counts up from 1 until a free name is found: with rec.wav and rec1.wav
                        // present, i stops at 2 and the file becomes rec2.wav.
                        int i = 1;
                        while (File.Exists(Utils.audio_path + fileName + i.ToString() + ".wav"))
                        {
                            i++;
                        }
                        // The suffix goes straight after the base name, with no separator.
                        fileName += i.ToString();
                    }
                    // Added last so the number sits before the extension, not after it.
                    fileName += ".wav";

                    // The file with the recording is saved
                    AudioRecorder.Save(Utils.audio_path + fileName, audioClip);

                    // The file is saved on the server
                    Data.ContentInfo ci = FilesHelper.SaveFileToServer(Utils.audio_path + fileName, "");

                    // The same failure test is used after every upload in this class: an id of -1
                    // or an empty path means the server copy was not made.
                    if (ci.id == -1 || ci.path == "")
                    {
                        // The empty callback means the accept button only dismisses the window;
                        // nothing else is retried or cleaned up.
                        Debug.LogError("Error loading audio");
                        ModalWindowHandler.Instance.ShowAcceptWindow(
                            LanguageHandler.Instance.GetString("error"),
                            LanguageHandler.Instance.GetString("error_loading_check"),
                            () =>
                            {
                            }
                        );
                    }
                    else
                    {
                        // The local .wav is removed only after a successful upload; after a
                        // failure it stays in the folder until the next recording empties it.
                        onElementLoaded.Invoke();
                        File.Delete(Utils.audio_path + fileName);
                    }
                }
            );
        }

        /// <summary>
        /// Uploads the file whose path Data.LastScreenshot holds, with no thumbnail name, so a
        /// capture must have set that path first.
        /// </summary>
        public void SavePicture()
        {
            // An empty second argument is how every non-thumbnailed upload here passes "no
            // thumbnail".
            Data.ContentInfo ci = FilesHelper.SaveFileToServer(Data.LastScreenshot, "");
            if (ci.id == -1 || ci.path == "")
            {
                Debug.LogError("Error saving and loading marker");
                ModalWindowHandler.Instance.ShowAcceptWindow(
                    LanguageHandler.Instance.GetString("error"),
                    LanguageHandler.Instance.GetString("error_loading_check"),
                    () =>
                    {
                    }
                );
            }
            else
            {
                // Earlier pictures are cleared only when the upload worked, so the screenshot is
                // still available after a failed attempt; the event fires after that cleanup.
                Singleton<MultimediaHelper>.Instance.DeletePreviousPictures();
                onElementLoaded.Invoke();
            }
        }

        /// <summary>
        /// Marker picking on the native gallery: the copying message is shown before the picker
        /// opens, so each way out of the callback has to end or replace that message.
        /// </summary>
        public void LoadMarker()
        {
            // Shown first so the user sees progress while the gallery and the upload run; the
            // cancel path below ends it through Finished.
            ModalWindowHandler.Instance.ShowMessageWindow("", LanguageHandler.Instance.GetString("message_copying"));

            NativeGallery.GetImageFromGallery((path) =>
            {
                // A null path means the user left the gallery without choosing; Finished is set so
                // the waiting message does not stay open.
                if (path == null)
                {
                    ModalWindowHandler.Instance.Finished = true;
                    return;
                }

                // The check is case-insensitive through ToLower: "IMG_01.JPG" passes, "anim.gif"
                // is rejected, unlike LoadImage which accepts .gif.
                if (!path.ToLower().EndsWith(".jpg") && !path.ToLower().EndsWith(".jpeg") && !path.ToLower().EndsWith(".png"))
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(
                        LanguageHandler.Instance.GetString("warning"),
                        LanguageHandler.Instance.GetString("message_format_markers"),
                        () =>
                        {
                        }
                    );
                    // Nothing is uploaded for a rejected file; the warning window is the only
                    // result.
                    return;
                }

                // Markers are uploaded with no thumbnail name and no first-frame step.
                Data.ContentInfo ci = FilesHelper.SaveFileToServer(path, "");
                if (ci.id == -1 || ci.path == "")
                {
                    // Logged and shown, but onElementLoaded is not raised, so listeners only hear
                    // about stored markers.
                    Debug.LogError("Error loading marker");
                    ModalWindowHandler.Instance.ShowAcceptWindow(
                        LanguageHandler.Instance.GetString("error"),
                        LanguageHandler.Instance.GetString("error_loading_check"),
                        () =>
                        {
                        }
                    );
                }
                else
                {
                    onElementLoaded.Invoke();
                }

            }, LanguageHandler.Instance.GetString("select_image"), "image/*");
        }

        /// <summary>
        /// Dialog-based version of LoadMarker, to be run with StartCoroutine; it waits inside
        /// FileBrowser.WaitForLoadDialog and shows the copying message only after the user confirms
        /// a file.
        /// </summary>
        public IEnumerator LoadMarkerCoroutine()
        {
            // The false argument leaves out the "all files" filter, so the dialog only offers the
            // three image extensions.
            FileBrowser.SetFilters(false, new FileBrowser.Filter(LanguageHandler.Instance.GetString("image"), new string[] { ".jpg", ".jpeg", ".png" }));
            // Preselects the filter that contains .png, which here is the only filter.
            FileBrowser.SetDefaultFilter(".png");

            // Wait until the user picks a file
            yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, false, null, null, LanguageHandler.Instance.GetString("select_image"), LanguageHandler.Instance.GetString("select"), LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("pick_folder"));

            // Check whether the user has selected a file or cancelled it
            if (FileBrowser.Success)
            {
                ModalWindowHandler.Instance.ShowMessageWindow("", LanguageHandler.Instance.GetString("message_copying"));
                // Multi-selection is disabled in the dialog call, so Result holds the one chosen
                // file.
                Data.ContentInfo ci = FilesHelper.SaveFileToServer(FileBrowser.Result[0], "");

                if (ci.id == -1 || ci.path == "")
                {
                    Debug.LogError("Error loading marker");
                    ModalWindowHandler.Instance.ShowAcceptWindow(
                        LanguageHandler.Instance.GetString("error"),
                        LanguageHandler.Instance.GetString("error_loading_check"),
                        () =>
                        {
                        }
                    );
                    // Ends the coroutine at once after the error window; onElementLoaded is
                    // skipped.
                    yield break;
                }
                else
                {
                    onElementLoaded.Invoke();
                }
            }
            else
            {
                // The dialog was closed without a choice; Finished is set the same way as in the
                // gallery cancel path.
                ModalWindowHandler.Instance.Finished = true;
                Debug.Log("Canceled");
            }
        }

        /// <summary>
        /// Image picking on the native gallery; accepts .gif besides .jpg, .jpeg and .png, and
        /// builds a thumbnail from the first frame before uploading.
        /// </summary>
        public void LoadImage()
        {
            ModalWindowHandler.Instance.ShowMessageWindow("", LanguageHandler.Instance.GetString("message_copying"));

            NativeGallery.GetImageFromGallery((path) =>
            {
                if (path == null)
                {
                    ModalWindowHandler.Instance.Finished = true;
                    return;
                }

                // Same case-insensitive test as LoadMarker with .gif added: "loop.GIF" passes,
                // "photo.bmp" is rejected.
                if (!path.ToLower().EndsWith(".jpg") && !path.ToLower().EndsWith(".jpeg") && !path.ToLower().EndsWith(".png") && !path.ToLower().EndsWith(".gif"))
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(
                        LanguageHandler.Instance.GetString("warning"),
                        LanguageHandler.Instance.GetString("message_format_images"),
                        () =>
                        {
                        }
                    );
                    return;
                }

                // Started on this component, so the extraction and its callback stop if this
                // component is destroyed or its object deactivated before they finish.
                StartCoroutine(Singleton<MultimediaHelper>.Instance.ExtractFirstFrame(path,
                    (thumbName) =>
                    {
                        // For images a null name is the failure signal; nothing is uploaded and
                        // the error window is shown.
                        if (thumbName == null)
                        {
                            Debug.LogError("Error loading image");
                            ModalWindowHandler.Instance.ShowAcceptWindow(
                                LanguageHandler.Instance.GetString("error"),
                                LanguageHandler.Instance.GetString("error_loading_check"),
                                () =>
                                {
                                }
                            );
                            return;
                        }

                        // The original file and the thumbnail name go up together, so the archive
                        // entry is created with its thumbnail.
                        Data.ContentInfo ci = FilesHelper.SaveFileToServer(path, thumbName);
                        // Even when the thumbnail worked, a failed upload leaves the event
                        // unraised.
                        if (ci.id == -1 || ci.path == "" )
                        {
                            Debug.LogError("Error loading image");
                            ModalWindowHandler.Instance.ShowAcceptWindow(
                                LanguageHandler.Instance.GetString("error"),
                                LanguageHandler.Instance.GetString("error_loading_check"),
                                () =>
                                {
                                }
                            );
                        }
                        else
                        {
                            onElementLoaded.Invoke();
                        }
                    }
                ));
            }, LanguageHandler.Instance.GetString("select_image"), "image/*");
        }

        /// <summary>
        /// Dialog-based version of LoadImage; the same four extensions are offered and the message
        /// is shown only after a file is confirmed.
        /// </summary>
        public IEnumerator LoadImageCoroutine()
        {
            // Without the "all files" filter, the dialog only shows .jpg, .jpeg, .png and .gif
            // files.
            FileBrowser.SetFilters(false, new FileBrowser.Filter(LanguageHandler.Instance.GetString("image"), new string[] { ".jpg", ".jpeg", ".png", ".gif" }));
            FileBrowser.SetDefaultFilter(".png");

            // Wait until the user picks a file
            yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, false, null, null, LanguageHandler.Instance.GetString("select_image"), LanguageHandler.Instance.GetString("select"), LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("pick_folder"));

            // Check whether the user has selected a file or cancelled it
            if (FileBrowser.Success)
            {
                ModalWindowHandler.Instance.ShowMessageWindow("", LanguageHandler.Instance.GetString("message_copying"));
                // The thumbnail is built from the chosen file before the upload, exactly as in
                // LoadImage.
                StartCoroutine(Singleton<MultimediaHelper>.Instance.ExtractFirstFrame(FileBrowser.Result[0],
                    (thumbName) => {
                        if (thumbName == null)
                        {
                            Debug.LogError("Error loading image");
                            ModalWindowHandler.Instance.ShowAcceptWindow(
                                LanguageHandler.Instance.GetString("error"),
                                LanguageHandler.Instance.GetString("error_loading_check"),
                                () =>
                                {
                                }
                            );
                            return;
                        }

                        // FileBrowser.Result is read when the callback runs, and it uploads the
                        // same file the thumbnail was taken from.
                        Data.ContentInfo ci = FilesHelper.SaveFileToServer(FileBrowser.Result[0], thumbName);
                        if (ci.id == -1 || ci.path == "")
                        {
                            Debug.LogError("Error loading image");
                            ModalWindowHandler.Instance.ShowAcceptWindow(
                                LanguageHandler.Instance.GetString("error"),
                                LanguageHandler.Instance.GetString("error_loading_check"),
                                () =>
                                {
                                }
                            );
                        }
                        else
                        {
                            onElementLoaded.Invoke();
                        }
                    }
                ));
            }
            else
            {
                // Cancel path: the message was never shown on this path before the dialog, and
                // Finished is still set for the modal window.
                Debug.Log("Canceled");
                ModalWindowHandler.Instance.Finished = true;
            }
        }

        /// <summary>
        /// Dialog-based audio upload; here the copying message is shown before the dialog opens,
        /// unlike the image and marker dialogs.
        /// </summary>
        public IEnumerator LoadAudioCoroutine()
        {
            ModalWindowHandler.Instance.ShowMessageWindow("", LanguageHandler.Instance.GetString("message_copying"));

            // Only .mp3 and .wav are offered, with .mp3 preselected.
            FileBrowser.SetFilters(false, new FileBrowser.Filter(LanguageHandler.Instance.GetString("audio"), new string[] { ".mp3", ".wav" }));
            FileBrowser.SetDefaultFilter(".mp3");

            // Wait until the user picks a file
            yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, false, null, null, LanguageHandler.Instance.GetString("select_audio"), LanguageHandler.Instance.GetString("select"), LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("pick_folder"));

            // Check whether the user has selected a file or cancelled it
            if (FileBrowser.Success)
            {
                // The file is decoded as an AudioClip before upload, and only a clip that loads is
                // uploaded. If it fails to load, nothing is uploaded; LoadAudio shows the error window.
                StartCoroutine(Singleton<MultimediaHelper>.Instance.LoadAudio(FileBrowser.Result[0],
                    (audioClip) =>
                    {
                        // We check that an audio is selected
                        if (audioClip != null)
                        {
                            // The original chosen file is uploaded, not the decoded clip; the clip
                            // only proves the file can be played.
                            Data.ContentInfo ci = FilesHelper.SaveFileToServer(FileBrowser.Result[0], "");

                            if (ci.id == -1 || ci.path == "")
                            {
                                Debug.LogError("Error loading audio");
                                ModalWindowHandler.Instance.ShowAcceptWindow(
                                    LanguageHandler.Instance.GetString("error"),
                                    LanguageHandler.Instance.GetString("error_loading_check"),
                                    () =>
                                    {
                                    }
                                );
                            }
                            else
                            {
                                onElementLoaded.Invoke();
                            }
                        }
                    }
                ));
            }
            else
            {
                // Cancel path ends the message that was opened before the dialog.
                ModalWindowHandler.Instance.Finished = true;
                Debug.Log("Canceled");
            }
        }

        /// <summary>
        /// Native-picker audio upload; it shows no copying message, so a cancel only logs and does
        /// not touch Finished.
        /// </summary>
        public void LoadAudio()
        {
            // The picker is limited by MIME type (MPEG audio and two WAV types) rather than by
            // extension.
            NativeFilePicker.PickFile((path) =>
            {
                if (path == null)
                {
                    Debug.Log("Operation cancelled");
                    return;
                }

                // Same decode-then-upload order as LoadAudioCoroutine: a file that does not load
                // as an AudioClip is never uploaded.
                StartCoroutine(Singleton<MultimediaHelper>.Instance.LoadAudio(path,
                    (audioClip) =>
                    {
                    // We check that an audio is selected
                    if (audioClip != null)
                        {
                            // The captured picker path is uploaded with no thumbnail name.
                            Data.ContentInfo ci = FilesHelper.SaveFileToServer(path, "");

                            if (ci.id == -1 || ci.path == "")
                            {
                                Debug.LogError("Error loading audio");
                                ModalWindowHandler.Instance.ShowAcceptWindow(
                                    LanguageHandler.Instance.GetString("error"),
                                    LanguageHandler.Instance.GetString("error_loading_check"),
                                    () =>
                                    {
                                    }
                                );
                            }
                            else
                            {
                                onElementLoaded.Invoke();
                            }
                        }
                    }
                ));
            }, new string[] { "audio/mpeg", "audio/x-wav", "audio/wav" });
        }

        /// <summary>
        /// Uploads the video whose path Data.LastVideo holds, together with a thumbnail made from
        /// its first frame; a recording must have set that path first.
        /// </summary>
        public void SaveVideo()
        {
            StartCoroutine(Singleton<MultimediaHelper>.Instance.ExtractFirstFrame(Data.LastVideo,
                (thumbName) => {
                    // For videos the failure signal is the string "error"; any other value, empty
                    // included, is used as the thumbnail name. On "error" this method does nothing
                    // more, not even a window.
                    if (thumbName != "error")
                    {
                        // Video and thumbnail go up in one call, so the entry gets its thumbnail
                        // at creation.
                        Data.ContentInfo ci = FilesHelper.SaveFileToServer(Data.LastVideo, thumbName);
                        if (ci.id == -1 || ci.path == "")
                        {
                            Debug.LogError("Error loading video");
                            ModalWindowHandler.Instance.ShowAcceptWindow(
                                LanguageHandler.Instance.GetString("error"),
                                LanguageHandler.Instance.GetString("error_loading_check"),
                                () =>
                                {
                                }
                            );
                        }
                        else
                        {
                            onElementLoaded.Invoke();
                            // Previous videos are cleared only after a successful upload, and
                            // after listeners have been told; a failed upload leaves them in
                            // place.
                            Singleton<MultimediaHelper>.Instance.DeletePreviousVideos();
                        }
                    }
                }
            ));
        }

        /// <summary>
        /// Native-gallery video upload; only .mp4 is accepted and a thumbnail is made from the
        /// first frame before upload.
        /// </summary>
        public void LoadVideo()
        {
            ModalWindowHandler.Instance.ShowMessageWindow("", LanguageHandler.Instance.GetString("message_copying"));

            // The picker is filtered to the video/mp4 MIME type; the extension is still checked
            // below.
            NativeGallery.GetVideoFromGallery((path) =>
            {
                if (path == null)
                {
                    ModalWindowHandler.Instance.Finished = true;
                    return;
                }
                
                // Case-insensitive: "clip.MP4" passes, "clip.mov" is rejected with a warning and
                // nothing is uploaded.
                if ( !path.ToLower().EndsWith(".mp4"))
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(
                        LanguageHandler.Instance.GetString("warning"),
                        LanguageHandler.Instance.GetString("message_format_videos"),
                        () =>
                        {
                        }
                    );
                    return;
                }

                StartCoroutine(Singleton<MultimediaHelper>.Instance.ExtractFirstFrame(path,
                    (thumbName) =>
                    {
                        // "error" is the thumbnail failure signal on the video paths, as in
                        // SaveVideo.
                        if (thumbName != "error")
                        {
                            Data.ContentInfo ci = FilesHelper.SaveFileToServer(path, thumbName);
                            if (ci.id == -1 || ci.path == "")
                            {
                                Debug.LogError("Error loading video");
                                ModalWindowHandler.Instance.ShowAcceptWindow(
                                    LanguageHandler.Instance.GetString("error"),
                                    LanguageHandler.Instance.GetString("error_loading_check"),
                                    () =>
                                    {
                                    }
                                );
                            }
                            else
                            {
                                onElementLoaded.Invoke();
                            }
                        }
                        else
                        {
                            // A failed thumbnail ends the copying message without an error window,
                            // and no upload is made.
                            ModalWindowHandler.Instance.Finished = true;
                        }
                    }
                ));
            }, LanguageHandler.Instance.GetString("select_video"), "video/mp4");
        }

        /// <summary>
        /// Dialog-based version of LoadVideo; the copying message is shown only after a file is
        /// confirmed.
        /// </summary>
        public IEnumerator LoadVideoCoroutine()
        {
            // This Filter constructor takes a single extension, so only .mp4 files are listed.
            FileBrowser.SetFilters(false, new FileBrowser.Filter(LanguageHandler.Instance.GetString("video"), ".mp4"));
            FileBrowser.SetDefaultFilter(".mp4");
            // Wait until the user picks a file
            yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, false, null, null, LanguageHandler.Instance.GetString("select_video"), LanguageHandler.Instance.GetString("select"), LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("pick_folder"));

            // Check whether the user has selected a file or cancelled it
            if (FileBrowser.Success)
            {
                ModalWindowHandler.Instance.ShowMessageWindow("", LanguageHandler.Instance.GetString("message_copying"));
                // Thumbnail first, then upload, with the same "error" test as LoadVideo.
                StartCoroutine(Singleton<MultimediaHelper>.Instance.ExtractFirstFrame(FileBrowser.Result[0],
                    (thumbName) => {
                        if (thumbName != "error")
                        {
                            Data.ContentInfo ci = FilesHelper.SaveFileToServer(FileBrowser.Result[0], thumbName);
                            if (ci.id == -1 || ci.path == "")
                            {
                                Debug.LogError("Error loading video");
                                ModalWindowHandler.Instance.ShowAcceptWindow(
                                    LanguageHandler.Instance.GetString("error"),
                                    LanguageHandler.Instance.GetString("error_loading_check"),
                                    () =>
                                    {
                                    }
                                );
                            }
                            else
                            {
                                onElementLoaded.Invoke();
                            }
                        }
                        else
                        {
                            // Same as LoadVideo: the waiting message is ended and nothing is
                            // uploaded.
                            ModalWindowHandler.Instance.Finished = true;
                        }
                    }
                ));
            }
            else
            {
                ModalWindowHandler.Instance.Finished = true;
                Debug.Log("Canceled");
            }
        }

        /// <summary>
        /// Dialog-based model upload: the file is uploaded first, then loaded into the scene from
        /// the returned path, then photographed for its thumbnail; a model that fails to load is
        /// removed from the archive again.
        /// </summary>
        public IEnumerator LoadModelCoroutine()
        {
            ModalWindowHandler.Instance.ShowMessageWindow("", LanguageHandler.Instance.GetString("message_copying"));
            // Ten extensions are offered, .zip first and preselected below.
            FileBrowser.SetFilters(false, new FileBrowser.Filter(LanguageHandler.Instance.GetString("model"), new string[] { ".zip", ".glb", ".gltf", ".obj", ".stl", ".fbx", ".mol", ".pdb", ".3mf", ".ply" }));
            FileBrowser.SetDefaultFilter(".zip");

            // Wait until the user picks a file
            yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, false, null, null, LanguageHandler.Instance.GetString("select_model"), LanguageHandler.Instance.GetString("select"), LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("pick_folder"));

            // Check whether the user has selected a file or cancelled it
            if (FileBrowser.Success)
            {
                // Upload comes before loading, so the archive already has the entry when loading
                // starts; that is why a failed load must delete it.
                Data.ContentInfo ci = FilesHelper.SaveFileToServer(FileBrowser.Result[0], "");
                if (ci.id == -1 || ci.path == "")
                {
                    Debug.LogError("Error loading model");
                    ModalWindowHandler.Instance.ShowAcceptWindow(
                        LanguageHandler.Instance.GetString("error"),
                        LanguageHandler.Instance.GetString("error_loading_check_model"),
                        () =>
                        {
                        }
                    );
                    // Stops here so the scene never tries to load a file that was not stored.
                    yield break;
                }

                // Loads from ci.path, the stored copy, not from the file the user picked.
                StartCoroutine(scene3DHandler.LoadModel(ci.path,
                    (modelGO) =>
                    {
                        if (modelGO != null)
                        {
                            // The path and id let the screenshot step name the thumbnail file and
                            // update the matching archive item; the model object is destroyed
                            // there afterwards.
                            StartCoroutine(TakeModelScreenShot(ci.path, ci.id, modelGO));
                        }
                        else
                        {
                            // The id is passed as text and parsed back inside
                            // DeleteElementFromDDBB; its true/false result is not used here.
                            DeleteElementFromDDBB(ci.id.ToString());
                        }
                    }
                ));
            }
            else
            {
                Debug.Log("Canceled");
                ModalWindowHandler.Instance.Finished = true;
            }
        }

        /// <summary>
        /// Shows the supported-formats reminder until the user ticks "don't show", then opens the
        /// native picker; the picker opens after the window in both cases.
        /// </summary>
        public void LoadModel()
        {
            // 0, the default when the key was never written, means the reminder is still wanted;
            // any other value skips it.
            if (PlayerPrefs.GetInt(Prefs.PPrefs_modelTypes, 0) == 0)
            {
                ModalWindowHandler.Instance.ShowAcceptWindowWithButton(
                    LanguageHandler.Instance.GetString("remember"),
                    LanguageHandler.Instance.GetString("message_format_models"),
                    (dontShow) =>
                    {
                        if (dontShow)
                        {
                            // Stored as 1 so later calls go straight to the picker.
                            PlayerPrefs.SetInt(Prefs.PPrefs_modelTypes, 1);
                        }
                        LaunchModelPicker();
                    }
                );
            }
            else
            {
                LaunchModelPicker();
            }
        }

        /// <summary>
        /// Same reminder pattern as LoadModel, followed by the dialog-based avatar load.
        /// </summary>
        public void LoadAvatarFromRPM()
        {
            // Shares the avatarTypes key with LoadAvatar, so ticking the box on either path hides
            // the reminder on both.
            if (PlayerPrefs.GetInt(Prefs.PPrefs_avatarTypes, 0) == 0)
            {
                ModalWindowHandler.Instance.ShowAcceptWindowWithButton(
                    LanguageHandler.Instance.GetString("remember"),
                    LanguageHandler.Instance.GetString("message_format_avatars"),
                    (dontShow) =>
                    {
                        if (dontShow)
                        {
                            PlayerPrefs.SetInt(Prefs.PPrefs_avatarTypes, 1);
                        }
                        StartCoroutine(LoadAvatarCoroutine());
                    }
                );
            }
            else
            {
                StartCoroutine(LoadAvatarCoroutine());
            }
        }

        /// <summary>
        /// Dialog-based avatar upload: .glb only, uploaded first, then loaded through
        /// Scene3DHandler.LoadAvatar and photographed, or deleted again if loading yields no
        /// object.
        /// </summary>
        public IEnumerator LoadAvatarCoroutine()
        {
            ModalWindowHandler.Instance.ShowMessageWindow("", LanguageHandler.Instance.GetString("message_copying"));
            // A single .glb filter with no "all files" entry.
            FileBrowser.SetFilters(false, new FileBrowser.Filter(LanguageHandler.Instance.GetString("avatar"), ".glb"));
            FileBrowser.SetDefaultFilter(".glb");

            // Wait until the user picks a file
            yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, false, null, null, LanguageHandler.Instance.GetString("select_avatar"), LanguageHandler.Instance.GetString("select"), LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("pick_folder"));

            // Check whether the user has selected a file or cancelled it
            if (FileBrowser.Success)
            {
                // As with models, the archive entry exists before the avatar is loaded.
                Data.ContentInfo ci = FilesHelper.SaveFileToServer(FileBrowser.Result[0], "");
                if (ci.id == -1 || ci.path == "")
                {
                    Debug.LogError("Error loading model");
                    ModalWindowHandler.Instance.ShowAcceptWindow(
                        LanguageHandler.Instance.GetString("error"),
                        LanguageHandler.Instance.GetString("error_loading_check_model"),
                        () =>
                        {
                        }
                    );
                    yield break;
                }

                // Loads the stored copy at ci.path; the callback decides between thumbnail and
                // removal.
                StartCoroutine(scene3DHandler.LoadAvatar(ci.path,
                    (GameObject go) =>
                    {
                        if(go!=null)
                        {
                            StartCoroutine(TakeModelScreenShot(ci.path, ci.id, go));
                        }
                        else
                        {
                            DeleteElementFromDDBB(ci.id.ToString());
                        }
                    }
                ));
            }
            else
            {
                Debug.Log("Canceled");
                ModalWindowHandler.Instance.Finished = true;
            }
        }

        /// <summary>
        /// Native-picker counterpart of LoadAvatarFromRPM, with the same reminder and preference
        /// key.
        /// </summary>
        public void LoadAvatar()
        {
            if (PlayerPrefs.GetInt(Prefs.PPrefs_avatarTypes, 0) == 0)
            {
                ModalWindowHandler.Instance.ShowAcceptWindowWithButton(
                    LanguageHandler.Instance.GetString("remember"),
                    LanguageHandler.Instance.GetString("message_format_avatars"),
                    (dontShow) =>
                    {
                        if (dontShow)
                        {
                            PlayerPrefs.SetInt(Prefs.PPrefs_avatarTypes, 1);
                        }
                        LaunchAvatarPicker();
                    }
                );
            }
            else
            {
                LaunchAvatarPicker();
            }
        }

        /// <summary>
        /// Uploads the avatar file left at Utils.avatar_path, then loads the stored copy and
        /// photographs it; no picker is involved.
        /// </summary>
        public void LoadCreatedAvatar()
        {
            // If this upload fails, the local avatar and metadata files are kept, since the method
            // returns before deleting them.
            Data.ContentInfo ci = FilesHelper.SaveFileToServer(Utils.avatar_path, "");
            if (ci.id == -1 || ci.path == "")
            {
                Debug.LogError("Error loading model");
                ModalWindowHandler.Instance.ShowAcceptWindow(
                    LanguageHandler.Instance.GetString("error"),
                    LanguageHandler.Instance.GetString("error_loading_check_model"),
                    () =>
                    {
                    }
                );
                return;
            }
            // Both local files go as soon as the upload succeeds, before loading; loading reads
            // ci.path, so they are no longer needed.
            File.Delete(Utils.avatar_path);
            File.Delete(Utils.avatar_metadata_path);
            StartCoroutine(scene3DHandler.LoadAvatar(ci.path,
                (GameObject go) =>
                {
                    if (go != null)
                    {
                        StartCoroutine(TakeModelScreenShot(ci.path, ci.id, go));
                    }
                    else
                    {
                        DeleteElementFromDDBB(ci.id.ToString());
                    }
                }
            ));
        }

        /// <summary>
        /// Captures a thumbnail of a freshly loaded model or avatar, stores it next to the archive
        /// files, records its name in the matching archive item, saves the archive, raises
        /// onElementLoaded and destroys the loaded object.
        /// </summary>
        public IEnumerator TakeModelScreenShot(string _path, int _id, GameObject _go)
        {
            Texture2D thumbnail = null;
            // The aspect ratio is set before the capture so the thumbnail uses it; nothing below
            // sets it back.
            Singleton<MultimediaHelper>.Instance.ChangeAspectRatio(1);
            // Both UI canvases are disabled so the picture shows only the 3D scene; they are
            // looked up by name, and a missing object would throw here.
            GameObject.Find("View").GetComponent<Canvas>().enabled = false;
            GameObject.Find("ModalWindow").GetComponent<Canvas>().enabled = false;
            // The short delay lets the hidden canvases and ratio change take effect, and the
            // end-of-frame wait means the frame without UI has finished rendering before the
            // picture is taken.
            yield return new WaitForSeconds(0.15f);
            yield return new WaitForEndOfFrame();
            // Yielding on StartCoroutine waits for TakePicture to finish; if its callback never
            // runs, thumbnail stays null and no file is written.
            yield return StartCoroutine(Singleton<MultimediaHelper>.Instance.TakePicture((texture) => {
                thumbnail = texture;
            }));
            // The canvases are turned back on whether or not a picture was taken.
            GameObject.Find("View").GetComponent<Canvas>().enabled = true;
            GameObject.Find("ModalWindow").GetComponent<Canvas>().enabled = true;

            // An empty name means "no new thumbnail"; the archive item then keeps its current
            // thumbnail value.
            string thumbName = "";
            if (thumbnail != null)
            {
                try
                {
                    string thumbnailsPath = "";
                    // Avatars keep thumbnails in their own folder; other models use the archive's
                    // models folder split by file type.
                    if (Data.CurrentContentType == Data.ContentType.avatar)
                    {
                        thumbnailsPath = Utils.avatars_folder;
                    }
                    else
                    {                    
                        thumbnailsPath = Utils.local_server_archive + "models/";
                        // .glb shares the gltf folder; any other type uses its extension without
                        // the dot, e.g. ".obj" gives "models/obj/".
                        if (_path.EndsWith(".glb"))
                        {
                            thumbnailsPath += "gltf/";
                        }
                        else
                        {
                            thumbnailsPath += Path.GetExtension(_path).Substring(1) + "/";
                        }
                    }                    
                    // The thumbnails subfolder is appended in both branches, giving e.g.
                    // ".../models/gltf/thumbnails/".
                    thumbnailsPath += "thumbnails/";

                    // The last path segment is dropped and the name of the folder holding the
                    // model is used: ".../models/obj/chair/chair.obj" gives "chair.png". A path
                    // with no '/' makes Remove throw, which the catch turns into an empty name.
                    string modelName = _path.Remove(_path.LastIndexOf('/'));
                    thumbName = modelName.Substring(modelName.LastIndexOf('/') + 1) + ".png";

                    // if the file already exists, we change the name
                    if (File.Exists(thumbnailsPath + thumbName))
                    {
                        // On a clash the base becomes the model's file name without extension,
                        // plus a counter: with chair.png taken, "chair.obj" tries chair1.png,
                        // chair2.png and so on.
                        string fileName = Path.GetFileNameWithoutExtension(_path);
                        string extension = ".png";
                        int i = 1;
                        while (File.Exists(thumbnailsPath + fileName + i.ToString() + extension))
                        {
                            i++;
                        }
                        thumbName = fileName + i.ToString() + extension;
                    }

                    thumbnailsPath += thumbName;

                    // Writes the PNG bytes to the full path built above; a missing folder or I/O
                    // error lands in the catch.
                    File.WriteAllBytes(thumbnailsPath, thumbnail.EncodeToPNG());
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message);
                    // Cleared so the archive never records a thumbnail whose file was not written.
                    thumbName = "";
                }
            }

            if (thumbName != "")
            {
                // Update thumbnail in local archive
                foreach (ArchiveContent item in Data.Archive.items)
                {
                    if (item.id == _id)
                        item.thumbnail = thumbName;
                }
            }

            // Saved even when no thumbnail was made, so the entry created by the upload is written
            // either way.
            Data.SaveArchive();

            // Raised after the archive is saved, so listeners read the new thumbnail name.
            onElementLoaded.Invoke();

            // The object was loaded only to be photographed; Unity destroys it at the end of the
            // frame.
            Destroy(_go);

            // When the createAvatar flag is set, the avatar-created notice replaces the usual
            // Finished signal; the flag is cleared in both inner branches.
            if(Utils.createAvatar)
            {
                // Same "don't show again" pattern as the format reminders, with its own preference
                // key.
                if (PlayerPrefs.GetInt(Prefs.PPrefs_createAvatarButton, 0) == 0)
                {
                    ModalWindowHandler.Instance.ShowAcceptWindowWithButton(
                        LanguageHandler.Instance.GetString(""),
                        LanguageHandler.Instance.GetString("message_avatar_created"),
                        (dontShow) =>
                        {
                            if (dontShow)
                            {
                                PlayerPrefs.SetInt(Prefs.PPrefs_createAvatarButton, 1);
                            }
                        }
                    );
                    Utils.createAvatar = false;
                }
                else
                {
                    Utils.createAvatar = false;
                }
            }
            else
            {
                ModalWindowHandler.Instance.Finished = true;
            }
        }

        /// <summary>
        /// Removes an archive element by id: it refuses with a warning and returns false if any
        /// project uses it, otherwise deletes its files and thumbnail, drops it from Data.Archive,
        /// saves and rebuilds the lists, and returns true.
        /// </summary>
        public bool DeleteElementFromDDBB(string _elementName)
        {
            // The result of TryParse is ignored; text that is not a number leaves elementID at 0.
            int.TryParse(_elementName, out int elementID);
            // Looked up before the usage check so the warning can name the element.
            string elementName = FilesHelper.GetElementName(elementID);

            // We check if the element is used in one of the projects
            if (Data.AllProjects.projects != null)
            {
                // Stops at the first project that uses the element; later projects are not
                // checked.
                foreach (Project project in Data.AllProjects.projects)
                {
                    if (CheckIfUsedInProject(project, elementID))
                    {
                        string projectName = project.name;
                        // A project with an empty name is shown under the localized "new project"
                        // label.
                        if (projectName == "")
                        {
                            projectName = LanguageHandler.Instance.GetString("new_project");
                        }
                        // The element name is quoted in front of the localized text, whose format
                        // placeholder receives the project name, e.g. "chair": followed by the
                        // message naming that project.
                        ModalWindowHandler.Instance.ShowAcceptWindow(
                            LanguageHandler.Instance.GetString("warning"),
                            "\"" + elementName + "\": " + string.Format(LanguageHandler.Instance.GetString("error_inuse_other_proj"), projectName),
                            () =>
                            {
                            }
                        );
                        // Nothing is deleted when the element is in use.
                        return false;
                    }
                }
            }

            // Any exception from the file or directory deletes below is logged and turns into
            // false; an exception before the array update leaves the item in the archive.
            try
            {
                // The file is deleted from the archive
                for (int i = 0; i < Data.Archive.items.Length; i++)
                {
                    // Only the first item with this id is handled, because of the break below.
                    if (Data.Archive.items[i].id == elementID)
                    {
                        // The type becomes a folder name: "concept" maps to "images/", every other
                        // type just gets "s/" appended, so "video" gives "videos/" and "avatar"
                        // gives "avatars/".
                        string itemType = Data.Archive.items[i].type;
                        string file = Data.Archive.items[i].name + "." + Data.Archive.items[i].extension;

                        if (itemType == "concept")
                            itemType = "image";
                        itemType += "s/";

                        // Every type except models is a single file in its type folder, with
                        // thumbnails in a thumbnails subfolder.
                        if (itemType != "models/")
                        {
                            File.Delete(Utils.local_server_archive + itemType + file);
                            // "default.png" is never deleted on this path, since other items may
                            // point to it.
                            if (Data.Archive.items[i].thumbnail != "default.png")
                            {
                                File.Delete(Utils.local_server_archive + itemType + "thumbnails/" + Data.Archive.items[i].thumbnail);
                            }

                            if (itemType == "avatars/")
                            {
                                // Avatars also have a metadata file: the last three characters of
                                // the file name are replaced with "json", so "bob.glb" becomes
                                // "bob.json".
                                File.Delete(Utils.local_server_archive + itemType + file.Remove(file.Length-3) + "json");
                            }
                        }
                        else
                        {
                            // Models live in a folder per file type, and each model has its own
                            // directory named after the item; glb again maps to the gltf folder.
                            string modelPath = Utils.local_server_archive + itemType;

                            if (Data.Archive.items[i].extension == "glb")
                            {
                                modelPath += "gltf/";
                            }
                            else
                            {
                                modelPath += Data.Archive.items[i].extension + "/";
                            }
                            // Recursive delete removes the model directory with everything inside
                            // it.
                            Directory.Delete(modelPath + Data.Archive.items[i].name, true);
                            if (Data.Archive.items[i].thumbnail != "default.png")
                            {
                                File.Delete(modelPath + "/thumbnails/" + Data.Archive.items[i].thumbnail);
                            }
                        }

                        // Arrays cannot shrink, so the items are copied into a List, index i is
                        // removed and a new array replaces the old one.
                        var auxList = new System.Collections.Generic.List<ArchiveContent>(Data.Archive.items);
                        auxList.RemoveAt(i);
                        Data.Archive.items = auxList.ToArray();

                        // The archive is saved before the derived lists are rebuilt, so both
                        // reflect the removal.
                        Data.SaveArchive();
                        Data.FillArchiveLists();
                        // With no matching id the loop ends without changes and the method still
                        // returns true.
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reports whether an element id is used by any scene of the project, either as a concept's
        /// own id (a marker) or as the id of any far or close content.
        /// </summary>
        private bool CheckIfUsedInProject(Project _project, int _elementID)
        {
            // scenes and concepts are iterated without null checks, unlike the content lists
            // below.
            foreach (Scene scene in _project.scenes)
            {
                foreach (Concept concept in scene.concepts)
                {
                    // markers
                    if (concept.id == _elementID)
                    {
                        return true;
                    }

                    // contents
                    Contents contents = concept.farContents;
                    // Two passes over the same checks: i = 0 uses farContents, i = 1 switches to
                    // closeContents.
                    for (int i = 0; i < 2; i++)
                    {
                        if (i == 1)
                        {
                            contents = concept.closeContents;
                        }

                        // Each content list may be null and is skipped then; the first matching id
                        // in any list returns true at once.
                        if (contents.imageContents != null)
                        {
                            foreach (ImageContent ic in contents.imageContents)
                            {
                                if (ic.id == _elementID)
                                {
                                    return true;
                                }
                            }
                        }
                        if (contents.gifContents != null)
                        {
                            foreach (GifContent gc in contents.gifContents)
                            {
                                if (gc.id == _elementID)
                                {
                                    return true;
                                }
                            }
                        }
                        if (contents.audioContents != null)
                        {
                            foreach (AudioContent ac in contents.audioContents)
                            {
                                if (ac.id == _elementID)
                                {
                                    return true;
                                }
                            }
                        }
                        if (contents.videoContents != null)
                        {
                            foreach (VideoContent vc in contents.videoContents)
                            {
                                if (vc.id == _elementID)
                                {
                                    return true;
                                }
                            }
                        }
                        if (contents.modelContents != null)
                        {
                            foreach (ModelContent mc in contents.modelContents)
                            {
                                if (mc.id == _elementID)
                                {
                                    return true;
                                }
                            }
                        }
                        if (contents.avatarContents != null)
                        {
                            foreach (AvatarContent avc in contents.avatarContents)
                            {
                                if (avc.id == _elementID)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            // Reached only when no concept and no content in any scene carries the id.
            return false;
        }

        /// <summary>
        /// Native-picker model upload: copies the picked file into Utils.local_path, checks the
        /// extension on the copy, uploads it, loads the stored copy and photographs it, then
        /// deletes the local copy.
        /// </summary>
        private void LaunchModelPicker()
        {
            NativeFilePicker.PickFile((path) =>
            {
                // Shown inside the callback, after the picker closes, and ended on cancel through
                // Finished.
                ModalWindowHandler.Instance.ShowMessageWindow("", LanguageHandler.Instance.GetString("message_copying"));

                if (path == null)
                {
                    Debug.Log("Operation cancelled");
                    ModalWindowHandler.Instance.Finished = true;
                    return;
                }

                // A picked file ending in ".bin" is copied under its name without that suffix:
                // "robot.glb.bin" becomes "robot.glb", which then passes the extension check. This
                // test is case-sensitive.
                if (path.EndsWith(".bin"))
                {
                    string path_without_bin = path.Substring(0, path.Length - 4);
                    // Copy overwrites any file of the same name already in local_path.
                    File.Copy(path, Utils.local_path + Path.GetFileName(path_without_bin), true);
                    path = Utils.local_path + Path.GetFileName(path_without_bin);
                }
                else
                {
                    File.Copy(path, Utils.local_path + Path.GetFileName(path), true);
                    path = Utils.local_path + Path.GetFileName(path);
                }

                // The ten accepted extensions match the dialog filter in LoadModelCoroutine; the
                // test is case-insensitive and runs on the copied name.
                if ( !path.ToLower().EndsWith(".zip") && !path.ToLower().EndsWith(".obj") && !path.ToLower().EndsWith(".gltf")
                    && !path.ToLower().EndsWith(".glb") && !path.ToLower().EndsWith(".stl") && !path.ToLower().EndsWith(".3mf")
                    && !path.ToLower().EndsWith(".fbx") && !path.ToLower().EndsWith(".ply") && !path.ToLower().EndsWith(".mol")
                    && !path.ToLower().EndsWith(".pdb"))
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(
                        LanguageHandler.Instance.GetString("error"),
                        LanguageHandler.Instance.GetString("error_format") + LanguageHandler.Instance.GetString("message_format_models"),
                        () =>
                        {
                        }
                    );                                                                                                                                          
                    return;
                }  
                
                // The local copy is uploaded, so upload and later steps do not depend on the
                // picker's path.
                Data.ContentInfo ci = FilesHelper.SaveFileToServer(path, "");
                if (ci.id == -1 || ci.path == "")
                {
                    Debug.LogError("Error loading model");
                    ModalWindowHandler.Instance.ShowAcceptWindow(
                        LanguageHandler.Instance.GetString("error"),
                        LanguageHandler.Instance.GetString("error_loading_check_model"),
                        () =>
                        {
                        }
                    );
                    return;
                }

                // Loading starts as a coroutine; its callback runs later, after the lines below
                // have already run.
                StartCoroutine(scene3DHandler.LoadModel(ci.path,
                    (modelGO) =>
                    {
                        if (modelGO != null)
                        {
                            StartCoroutine(TakeModelScreenShot(ci.path, ci.id, modelGO));
                        }
                        else
                        {
                            DeleteElementFromDDBB(ci.id.ToString());
                        }
                    }
                ));

                // Deleting the copy right away does not affect loading, which reads ci.path, not
                // this file.
                File.Delete(path);
            }, new string[] { "application/*","chemical/*" });
        }

        /// <summary>
        /// Avatar counterpart of LaunchModelPicker: same copy and ".bin" handling, but only .glb is
        /// accepted and the avatar loader is used.
        /// </summary>
        private void LaunchAvatarPicker()
        {
            NativeFilePicker.PickFile((path) =>
            {
                ModalWindowHandler.Instance.ShowMessageWindow("", LanguageHandler.Instance.GetString("message_copying"));

                if (path == null)
                {
                    Debug.Log("Operation cancelled");
                    ModalWindowHandler.Instance.Finished = true;
                    return;
                }

                if (path.EndsWith(".bin"))
                {
                    string path_without_bin = path.Substring(0, path.Length - 4);
                    File.Copy(path, Utils.local_path + Path.GetFileName(path_without_bin), true);
                    path = Utils.local_path + Path.GetFileName(path_without_bin);
                }
                else
                {
                    File.Copy(path, Utils.local_path + Path.GetFileName(path), true);
                    path = Utils.local_path + Path.GetFileName(path);
                }

                // Case-insensitive: "me.GLB" passes; every other extension gets the format error
                // and no upload.
                if (!path.ToLower().EndsWith(".glb") )
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(
                        LanguageHandler.Instance.GetString("error"),
                        LanguageHandler.Instance.GetString("error_format") + LanguageHandler.Instance.GetString("message_format_avatars"),
                        () =>
                        {
                        }
                    );
                    return;
                }

                Data.ContentInfo ci = FilesHelper.SaveFileToServer(path, "");
                if (ci.id == -1 || ci.path == "")
                {
                    Debug.LogError("Error loading model");
                    ModalWindowHandler.Instance.ShowAcceptWindow(
                        LanguageHandler.Instance.GetString("error"),
                        LanguageHandler.Instance.GetString("error_loading_check"),
                        () =>
                        {
                        }
                    );
                    return;
                }

                // Same load-then-thumbnail-or-delete handling as the model paths, through
                // LoadAvatar.
                StartCoroutine(scene3DHandler.LoadAvatar(ci.path,
                    (GameObject go) =>
                    {
                        if (go != null)
                        {
                            StartCoroutine(TakeModelScreenShot(ci.path, ci.id, go));
                        }
                        else
                        {
                            DeleteElementFromDDBB(ci.id.ToString());
                        }
                    }
                ));

                // The local copy is removed right after loading starts; loading reads ci.path.
                File.Delete(path);

            }, new string[] { "application/*" });
        }

        /// <summary>
        /// Clears the listeners of onElementLoaded when this component is destroyed.
        /// </summary>
        void OnDestroy()
        {
            onElementLoaded.RemoveAllListeners();
        }
    }
}
