/*
 * Lets the user pick or capture media (markers, images, GIFs, audio, video, 3D models and avatars)
 * and places each one in the 3D view. Every path first uploads the local file with
 * FilesHelper.SaveFileToServer, treats an id of -1 or an empty path as failure, and then passes
 * the returned path and id to a view3DHandler loader. The loader's callback gives a GameObject or
 * null, which becomes onElementLoaded or onElementFailed. Models and avatars first go through
 * TakeModelScreenShot, which renders and archives a thumbnail before raising onElementLoaded.
 * IsAvatarAudio is shared state that sends uploaded audio to onAvatarAudioLoaded instead of the
 * view, and CancelLoading clears it. Native gallery and picker methods use callbacks, while the
 * *Coroutine variants use FileBrowser dialogs and must be run with StartCoroutine.
 */
using System.Collections;
using System.IO;
using com.pelvania.common.localization;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.Events;

namespace com.pelvania.blackboard
{
    /// <summary>
    /// A MonoBehaviour, so it can run the view loaders as coroutines on itself; view3DHandler and
    /// modelRoot must be assigned before any load starts.
    /// </summary>
    public class ElementLoader : MonoBehaviour
    {
        /// <summary>
        /// Raised with the placed object. For models and avatars it is raised only after the
        /// thumbnail capture has finished and the archive has been saved.
        /// </summary>
        public ElementLoadEvent onElementLoaded = new ElementLoadEvent();
        /// <summary>
        /// Raised with the uploaded content id when a view loader hands back null. Upload failures
        /// never raise it; they show a dialog and call CancelLoading instead.
        /// </summary>
        public ElementFailEvent onElementFailed = new ElementFailEvent();
        /// <summary>
        /// Carries the uploaded audio's content id when IsAvatarAudio is set; no scene object is
        /// created on this path.
        /// </summary>
        public ElementFailEvent onAvatarAudioLoaded = new ElementFailEvent();

        /// <summary>
        /// Builds the scene objects for each content type and holds the marker state that
        /// CancelLoading resets.
        /// </summary>
        public View3DHandler view3DHandler;
        /// <summary>
        /// Target parent for a model while its thumbnail is taken; its own parent is switched on
        /// only for that capture.
        /// </summary>
        public Transform modelRoot;

        /// <summary>
        /// Set by callers before an audio load starts. Upload failures and CancelLoading clear it;
        /// a successful load leaves it as it was.
        /// </summary>
        public bool IsAvatarAudio { get; set; } = false;

        /// <summary>
        /// Registers the handler for finished recordings once, so recorded clips follow the same
        /// upload and routing as picked audio files.
        /// </summary>
        void Start()
        {
            Singleton<MultimediaHelper>.Instance.onFinished.AddListener((AudioClip audioClip) =>
            {
                // The audio folder is created if it is missing, or emptied if it exists, so only
                // the current recording is in it when the name is chosen.
                if (!Directory.Exists(Utils.audio_path))
                {
                    Directory.CreateDirectory(Utils.audio_path);
                }
                else
                {
                    string[] files = Directory.GetFiles(Utils.audio_path, "*.*");
                    foreach (string s in files)
                    {
                        File.Delete(s);
                    }
                }

                string fileName = audioClip.name;

                // Picks a free name. For example, with a clip named "rec", where rec.wav and
                // rec1.wav both exist, counter ends at 2 and the file becomes rec2.wav.
                if (File.Exists(Utils.audio_path + fileName + ".wav"))
                {
                    int counter = 1;
                    while (File.Exists(Utils.audio_path + fileName + counter.ToString() + ".wav"))
                    {
                        counter++;
                    }
                    fileName += counter.ToString();
                }
                fileName += ".wav";

                // The clip is written to disk as WAV because SaveFileToServer works from a file
                // path.
                AudioRecorder.Save(Utils.audio_path + fileName, audioClip);

                // The same failure test is used throughout: id -1 or an empty path means the
                // upload did not produce usable content.
                Data.ContentInfo ci = FilesHelper.SaveFileToServer(Utils.audio_path + fileName);
                if (ci.id == -1 || ci.path == "")
                {
                    UnityEngine.Debug.LogError("Error loading audio");
                    // The accept callback does nothing; the dialog only informs the user.
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { return; });
                    CancelLoading();
                    IsAvatarAudio = false;
                    return;
                }

                // Avatar audio is reported only by id; the view gets nothing.
                if (IsAvatarAudio)
                {
                    onAvatarAudioLoaded.Invoke(ci.id);
                }
                else
                {

                    // The loader runs on this behaviour and is given the uploaded path, not the
                    // local WAV.
                    StartCoroutine(view3DHandler.LoadAudio(ci.path, ci.id, (GameObject go) =>
                    {
                        if (go != null)
                        {
                            onElementLoaded.Invoke(go);
                        }
                        else
                        {
                            onElementFailed.Invoke(ci.id);
                        }
                    }));
                }

                // Reached only after a successful upload; the load coroutine has only been started
                // at this point. On upload failure the early return leaves the WAV on disk.
                File.Delete(Utils.audio_path + fileName);
            });
        }

        /// <summary>
        /// Marker flow on mobile: the gallery picks an image, the extension is checked, the file is
        /// uploaded and loaded as a concept.
        /// </summary>
        public void LoadMarker()
        {
            NativeGallery.GetImageFromGallery((path) =>
            {
                // A null path is how the gallery reports that the user dismissed it.
                if (path == null)
                {
                    CancelLoading();
                    return;
                }

                // The check is case-insensitive. For example, "scan.JPG" passes but "scan.heic"
                // does not. A rejected format only shows a warning, so view state is left as it
                // is.
                if (!path.ToLower().EndsWith(".jpg") && !path.ToLower().EndsWith(".jpeg") && !path.ToLower().EndsWith(".png"))
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("warning"), LanguageHandler.Instance.GetString("message_format_markers"), () => { return; });
                    return;
                }

                // The picked file is uploaded first; LoadConcept then gets the returned path and
                // id.
                Data.ContentInfo ci = FilesHelper.SaveFileToServer(path);
                if (ci.id == -1 || ci.path == "")
                {
                    UnityEngine.Debug.LogError("Error loading marker");
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { return; });
                    CancelLoading();
                    return;
                }

                StartCoroutine(view3DHandler.LoadConcept(ci.path, ci.id, (GameObject go) =>
                {
                    if (go != null)
                    {
                        onElementLoaded.Invoke(go);
                    }
                    else
                    {
                        onElementFailed.Invoke(ci.id);
                    }
                }));
            }, LanguageHandler.Instance.GetString("select_image"), "image/*");
        }

        /// <summary>
        /// FileBrowser version of LoadMarker. It suspends at the dialog and continues when the user
        /// selects or cancels.
        /// </summary>
        public IEnumerator LoadMarkerCoroutine()
        {
            // False leaves out the all-files filter, so only the three image extensions can be
            // browsed.
            FileBrowser.SetFilters(false, new FileBrowser.Filter(LanguageHandler.Instance.GetString("image"), new string[] { ".jpg", ".jpeg", ".png" }));
            FileBrowser.SetDefaultFilter(".png");

            // Single-file pick with no initial folder or file name, and localized title and button
            // texts.
            yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, false, null, null, LanguageHandler.Instance.GetString("select_image"), LanguageHandler.Instance.GetString("select"), LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("pick_folder"));

            // Success is false on cancel. With single selection, Result[0] is the only picked
            // path.
            if (FileBrowser.Success)
            {
                // There is no extension check here; the dialog filter is the only restriction on
                // the file type.
                Data.ContentInfo ci = FilesHelper.SaveFileToServer(FileBrowser.Result[0]);
                if (ci.id == -1 || ci.path == "")
                {
                    UnityEngine.Debug.LogError("Error loading marker");
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { return; });
                    CancelLoading();
                    yield break;
                }

                // Runs on this behaviour, so the outer coroutine can end while the concept is
                // still loading.
                StartCoroutine(view3DHandler.LoadConcept(ci.path, ci.id, (GameObject go) =>
                {
                    if (go != null)
                    {
                        onElementLoaded.Invoke(go);
                    }
                    else
                    {
                        onElementFailed.Invoke(ci.id);
                    }
                }));
            }
            else
            {
                UnityEngine.Debug.Log("Canceled");
                CancelLoading();
            }
        }

        /// <summary>
        /// Image flow on mobile. GIF is accepted as well as the marker formats, and a thumbnail is
        /// made before upload.
        /// </summary>
        public void LoadImage()
        {
            NativeGallery.GetImageFromGallery((path) =>
            {
                if (path == null)
                {
                    CancelLoading();
                    return;
                }

                // For example, "cat.GIF" passes because of the lowering, and "cat.webp" is refused
                // with a warning and no cancel.
                if (!path.ToLower().EndsWith(".jpg") && !path.ToLower().EndsWith(".jpeg") && !path.ToLower().EndsWith(".png") && !path.ToLower().EndsWith(".gif"))
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("warning"), LanguageHandler.Instance.GetString("message_format_images"), () => { return; });
                    return;
                }

                // The first frame is extracted as a thumbnail, whose name is uploaded together
                // with the image. A null name is this method's failure signal.
                StartCoroutine(Singleton<MultimediaHelper>.Instance.ExtractFirstFrame(path, (string thumbName) =>
                {
                    if (thumbName == null)
                    {
                        UnityEngine.Debug.LogError("Error loading image");
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { return; });
                        CancelLoading();
                        return;
                    }

                    // The two-argument upload sends the image with its thumbnail name.
                    Data.ContentInfo ci = FilesHelper.SaveFileToServer(path, thumbName);
                    if (ci.id == -1 || ci.path == "")
                    {
                        UnityEngine.Debug.LogError("Error loading image");
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { return; });
                        CancelLoading();
                        return;
                    }

                    // The branch looks at the uploaded path, not the picked one. A ".gif" suffix,
                    // in any case, picks the animated loader, and anything else is treated as a
                    // still image.
                    if (ci.path.ToLower().EndsWith(".gif"))
                    {
                        StartCoroutine(view3DHandler.LoadGif(ci.path, ci.id, (GameObject go) =>
                        {
                            if (go != null)
                            {
                                onElementLoaded.Invoke(go);
                            }
                            else
                            {
                                onElementFailed.Invoke(ci.id);
                            }
                        }));
                    }
                    else
                    {
                        StartCoroutine(view3DHandler.LoadImage(ci.path, ci.id, (GameObject go) =>
                        {
                            if (go != null)
                            {
                                onElementLoaded.Invoke(go);
                            }
                            else
                            {
                                onElementFailed.Invoke(ci.id);
                            }
                        }));
                    }
                }));
            }, LanguageHandler.Instance.GetString("select_image"), "image/*");
        }

        /// <summary>
        /// FileBrowser version of LoadImage, with the same GIF and still-image split.
        /// </summary>
        public IEnumerator LoadImageCoroutine()
        {
            FileBrowser.SetFilters(false, new FileBrowser.Filter(LanguageHandler.Instance.GetString("image"), new string[] { ".jpg", ".jpeg", ".png", ".gif" }));
            FileBrowser.SetDefaultFilter(".png");

            yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, false, null, null, LanguageHandler.Instance.GetString("select_image"), LanguageHandler.Instance.GetString("select"), LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("pick_folder"));

            if (FileBrowser.Success)
            {
                // The callback reads FileBrowser.Result[0] again when it runs, not a copy taken
                // here.
                StartCoroutine(Singleton<MultimediaHelper>.Instance.ExtractFirstFrame(FileBrowser.Result[0], (string thumbName) =>
                {
                    if (thumbName == null)
                    {
                        UnityEngine.Debug.LogError("Error loading image");
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { return; });
                        CancelLoading();
                        return;
                    }

                    Data.ContentInfo ci = FilesHelper.SaveFileToServer(FileBrowser.Result[0], thumbName);
                    if (ci.id == -1 || ci.path == "")
                    {
                        UnityEngine.Debug.LogError("Error loading image");
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { return; });
                        CancelLoading();
                        return;
                    }

                    // For example, an uploaded path ending "anim.GIF" lowers to ".gif" and goes to
                    // LoadGif, and "photo.png" goes to LoadImage.
                    if (ci.path.ToLower().EndsWith(".gif"))
                    {
                        StartCoroutine(view3DHandler.LoadGif(ci.path, ci.id, (GameObject go) =>
                        {
                            if (go != null)
                            {
                                onElementLoaded.Invoke(go);
                            }
                            else
                            {
                                onElementFailed.Invoke(ci.id);
                            }
                        }));
                    }
                    else
                    {
                        StartCoroutine(view3DHandler.LoadImage(ci.path, ci.id, (GameObject go) =>
                        {
                            if (go != null)
                            {
                                onElementLoaded.Invoke(go);
                            }
                            else
                            {
                                onElementFailed.Invoke(ci.id);
                            }
                        }));
                    }
                }));
            }
            else
            {
                UnityEngine.Debug.Log("Canceled");
                CancelLoading();
            }
        }

        /// <summary>
        /// Uploads the last captured screenshot from Data.LastScreenshot, which must already point
        /// at a file.
        /// </summary>
        public void SavePicture()
        {

            Data.ContentInfo ci = FilesHelper.SaveFileToServer(Data.LastScreenshot);
            if (ci.id == -1 || ci.path == "")
            {
                UnityEngine.Debug.LogError("Error saving and loading marker");
                ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { return; });
                CancelLoading();
                return;
            }

            // Earlier pictures are removed only after a successful upload; a failed upload returns
            // before this.
            Singleton<MultimediaHelper>.Instance.DeletePreviousPictures();

            // The current content type decides how the picture is placed: as a concept (marker) or
            // as a plain image.
            if (Data.CurrentContentType == Data.ContentType.concept)
            {

                StartCoroutine(view3DHandler.LoadConcept(ci.path, ci.id, (GameObject go) =>
                {
                    if (go != null)
                    {
                        onElementLoaded.Invoke(go);
                    }
                    else
                    {
                        onElementFailed.Invoke(ci.id);
                    }
                }));
            }
            else
            {
                StartCoroutine(view3DHandler.LoadImage(ci.path, ci.id, (GameObject go) =>
                {
                    if (go != null)
                    {
                        onElementLoaded.Invoke(go);
                    }
                    else
                    {
                        onElementFailed.Invoke(ci.id);
                    }
                }));
            }
        }

        /// <summary>
        /// FileBrowser audio flow: the dialog is limited to mp3 and wav, and results are routed by
        /// IsAvatarAudio as in the recording handler.
        /// </summary>
        public IEnumerator LoadAudioCoroutine()
        {
            FileBrowser.SetFilters(false, new FileBrowser.Filter(LanguageHandler.Instance.GetString("audio"), new string[] { ".mp3", ".wav" }));
            FileBrowser.SetDefaultFilter(".mp3");

            yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, false, null, null, LanguageHandler.Instance.GetString("select_audio"), LanguageHandler.Instance.GetString("select"), LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("pick_folder"));

            if (FileBrowser.Success)
            {
                Data.ContentInfo ci = FilesHelper.SaveFileToServer(FileBrowser.Result[0]);
                if (ci.id == -1 || ci.path == "")
                {
                    UnityEngine.Debug.LogError("Error loading audio");
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { return; });
                    CancelLoading();
                    // The flag is cleared here as well as inside CancelLoading; the second clear
                    // has no further effect.
                    IsAvatarAudio = false;
                    yield break;
                }

                // On success the flag stays set, so later audio loads keep going to
                // onAvatarAudioLoaded until something clears it.
                if (IsAvatarAudio)
                {
                    onAvatarAudioLoaded.Invoke(ci.id);
                }
                else
                {
                    StartCoroutine(view3DHandler.LoadAudio(ci.path, ci.id, (GameObject go) =>
                    {
                        if (go != null)
                        {
                            onElementLoaded.Invoke(go);
                        }
                        else
                        {
                            onElementFailed.Invoke(ci.id);
                        }
                    }));
                }
            }
            else
            {
                UnityEngine.Debug.Log("Canceled");
                CancelLoading();
            }
        }

        /// <summary>
        /// Mobile audio flow. The picker is limited to MP3 and WAV MIME types, and there is no
        /// extension check after picking.
        /// </summary>
        public void LoadAudio()
        {
            NativeFilePicker.PickFile((path) =>
            {
                // A dismissed picker here is only logged; CancelLoading is not called, so
                // IsAvatarAudio and the view state stay as they were.
                if (path == null)
                {
                    UnityEngine.Debug.Log("Operation cancelled");
                    return;
                }

                Data.ContentInfo ci = FilesHelper.SaveFileToServer(path);
                if (ci.id == -1 || ci.path == "")
                {
                    UnityEngine.Debug.LogError("Error loading audio");
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { return; });
                    CancelLoading();
                    IsAvatarAudio = false;
                    return;
                }

                if (IsAvatarAudio)
                {
                    onAvatarAudioLoaded.Invoke(ci.id);
                }
                else
                {
                    StartCoroutine(view3DHandler.LoadAudio(ci.path, ci.id, (GameObject go) =>
                    {
                        if (go != null)
                        {
                            onElementLoaded.Invoke(go);
                        }
                        else
                        {
                            onElementFailed.Invoke(ci.id);
                        }
                    }));
                }
            }, new string[] { "audio/mpeg", "audio/x-wav", "audio/wav" });
        }

        /// <summary>
        /// Places the last recorded video from Data.LastVideo. The thumbnail comes first, and the
        /// literal "error" is the failure signal from ExtractFirstFrame.
        /// </summary>
        public void SaveVideo()
        {
            StartCoroutine(Singleton<MultimediaHelper>.Instance.ExtractFirstFrame(Data.LastVideo, (string thumbName) =>
            {
                if (thumbName != "error")
                {
                    // The video is uploaded with its thumbnail name.
                    Data.ContentInfo ci = FilesHelper.SaveFileToServer(Data.LastVideo, thumbName);
                    if (ci.id == -1 || ci.path == "")
                    {
                        UnityEngine.Debug.LogError("Error loading video");
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { return; });
                        CancelLoading();
                        return;
                    }

                    StartCoroutine(view3DHandler.LoadVideo(ci.path, ci.id, (GameObject go) =>
                    {
                        if (go != null)
                        {
                            onElementLoaded.Invoke(go);
                        }
                        else
                        {
                            onElementFailed.Invoke(ci.id);
                        }
                    }));

                    // Runs right after the loader is started, not after it finishes. It is skipped
                    // when the upload fails or the thumbnail reports "error".
                    Singleton<MultimediaHelper>.Instance.DeletePreviousVideos();
                }
                else
                    CancelLoading();
            }));
        }

        /// <summary>
        /// Mobile video flow, accepting only MP4.
        /// </summary>
        public void LoadVideo()
        {
            NativeGallery.GetVideoFromGallery((path) =>
            {
                if (path == null)
                {
                    CancelLoading();
                    return;
                }

                // For example, "clip.MP4" passes after lowering, while "clip.mov" gets a format
                // warning and no cancel.
                if (!path.ToLower().EndsWith(".mp4"))
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("warning"), LanguageHandler.Instance.GetString("message_format_videos"), () => { return; });
                    return;
                }

                StartCoroutine(Singleton<MultimediaHelper>.Instance.ExtractFirstFrame(path, (string thumbName) =>
                {
                    // Here the thumbnail failure is the literal "error", unlike the image flows,
                    // which test for null.
                    if (thumbName != "error")
                    {
                        Data.ContentInfo ci = FilesHelper.SaveFileToServer(path, thumbName);
                        if (ci.id == -1 || ci.path == "")
                        {
                            UnityEngine.Debug.LogError("Error loading video");
                            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { return; });
                            CancelLoading();
                            return;
                        }

                        StartCoroutine(view3DHandler.LoadVideo(ci.path, ci.id, (GameObject go) =>
                        {
                            if (go != null)
                            {
                                onElementLoaded.Invoke(go);
                            }
                            else
                            {
                                onElementFailed.Invoke(ci.id);
                            }
                        }));
                    }
                    else
                        CancelLoading();
                }));
            }, LanguageHandler.Instance.GetString("select_video"), "video/mp4");
        }

        /// <summary>
        /// FileBrowser video flow. The filter takes a single extension, so only .mp4 files can be
        /// browsed.
        /// </summary>
        public IEnumerator LoadVideoCoroutine()
        {
            FileBrowser.SetFilters(false, new FileBrowser.Filter(LanguageHandler.Instance.GetString("video"), ".mp4"));
            FileBrowser.SetDefaultFilter(".mp4");

            yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, false, null, null, LanguageHandler.Instance.GetString("select_video"), LanguageHandler.Instance.GetString("select"), LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("pick_folder"));

            if (FileBrowser.Success)
            {
                StartCoroutine(Singleton<MultimediaHelper>.Instance.ExtractFirstFrame(FileBrowser.Result[0], (string thumbName) =>
                {
                    if (thumbName != "error")
                    {
                        // As in LoadImageCoroutine, the picked path is read from
                        // FileBrowser.Result when the callback runs.
                        Data.ContentInfo ci = FilesHelper.SaveFileToServer(FileBrowser.Result[0], thumbName);
                        if (ci.id == -1 || ci.path == "")
                        {
                            UnityEngine.Debug.LogError("Error loading video");
                            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { return; });
                            CancelLoading();
                            return;
                        }

                        StartCoroutine(view3DHandler.LoadVideo(ci.path, ci.id, (GameObject go) =>
                        {
                            if (go != null)
                            {
                                onElementLoaded.Invoke(go);
                            }
                            else
                            {
                                onElementFailed.Invoke(ci.id);
                            }
                        }));
                    }
                    else
                        CancelLoading();
                }));
            }
            else
            {
                UnityEngine.Debug.Log("Canceled");
                CancelLoading();
            }
        }

        /// <summary>
        /// FileBrowser model flow over ten formats; a loaded model reaches onElementLoaded only
        /// through TakeModelScreenShot.
        /// </summary>
        public IEnumerator LoadModelCoroutine()
        {
            FileBrowser.SetFilters(false, new FileBrowser.Filter(LanguageHandler.Instance.GetString("model"), new string[] { ".zip", ".glb", ".gltf", ".obj", ".stl", ".fbx", ".mol", ".pdb", ".3mf", ".ply" }));
            FileBrowser.SetDefaultFilter(".zip");

            yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, false, null, null, LanguageHandler.Instance.GetString("select_model"), LanguageHandler.Instance.GetString("select"), LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("pick_folder"));

            if (FileBrowser.Success)
            {
                Data.ContentInfo ci = FilesHelper.SaveFileToServer(FileBrowser.Result[0]);
                if (ci.id == -1 || ci.path == "")
                {
                    UnityEngine.Debug.LogError("Error loading model");
                    // Models use their own error text key rather than the general loading one.
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check_model"), () => { return; });
                    CancelLoading();
                    yield break;
                }

                StartCoroutine(view3DHandler.LoadModel(ci.path, ci.id, (GameObject go) =>
                {
                    if (go != null)
                    {
                        // The thumbnail coroutine raises onElementLoaded itself when it finishes,
                        // so nothing is raised here.
                        StartCoroutine(TakeModelScreenShot(ci.path, ci.id, go));
                    }
                    else
                    {
                        onElementFailed.Invoke(ci.id);
                    }
                }));
            }
            else
            {
                UnityEngine.Debug.Log("Canceled");
                CancelLoading();
            }
        }

        /// <summary>
        /// A stored 0, which is also the default when the pref was never set, shows the format
        /// reminder first. The picker opens after the dialog whether or not "don't show" is ticked.
        /// </summary>
        public void LoadModel()
        {
            if (PlayerPrefs.GetInt(Prefs.PPrefs_modelTypes, 0) == 0)
            {
                ModalWindowHandler.Instance.ShowAcceptWindowWithButton(LanguageHandler.Instance.GetString("remember"), LanguageHandler.Instance.GetString("message_format_models"), (bool dontShow) =>
                {
                    if (dontShow)
                    {
                        // Storing 1 hides the reminder from then on for LoadModel.
                        PlayerPrefs.SetInt(Prefs.PPrefs_modelTypes, 1);
                    }

                    LaunchModelPicker();

                });
            }
            else
            {
                LaunchModelPicker();
            }
        }

        /// <summary>
        /// Shares the avatar reminder pref with LoadAvatar, so dismissing it in either one hides it
        /// in both. This path continues with the FileBrowser dialog.
        /// </summary>
        public void LoadAvatarFromRPM()
        {
            if (PlayerPrefs.GetInt(Prefs.PPrefs_avatarTypes, 0) == 0)
            {
                ModalWindowHandler.Instance.ShowAcceptWindowWithButton(LanguageHandler.Instance.GetString("remember"), LanguageHandler.Instance.GetString("message_format_avatars"), (bool dontShow) =>
                {
                    if (dontShow)
                    {
                        PlayerPrefs.SetInt(Prefs.PPrefs_avatarTypes, 1);
                    }

                    StartCoroutine(LoadAvatarCoroutine());

                });
            }
            else
            {
                StartCoroutine(LoadAvatarCoroutine());
            }
        }

        /// <summary>
        /// FileBrowser avatar flow, limited to .glb. Loaded avatars get a thumbnail before
        /// onElementLoaded, like models.
        /// </summary>
        public IEnumerator LoadAvatarCoroutine()
        {
            FileBrowser.SetFilters(false, new FileBrowser.Filter(LanguageHandler.Instance.GetString("avatar"), new string[] { ".glb" }));
            FileBrowser.SetDefaultFilter(".glb");

            yield return FileBrowser.WaitForLoadDialog(FileBrowser.PickMode.Files, false, null, null, LanguageHandler.Instance.GetString("select_avatar"), LanguageHandler.Instance.GetString("select"), LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("pick_folder"));

            if (FileBrowser.Success)
            {
                Data.ContentInfo ci = FilesHelper.SaveFileToServer(FileBrowser.Result[0]);
                if (ci.id == -1 || ci.path == "")
                {
                    UnityEngine.Debug.LogError("Error loading model");
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check_model"), () => { return; });
                    CancelLoading();
                    yield break;
                }

                StartCoroutine(view3DHandler.LoadAvatar(ci.path, ci.id, (GameObject go) =>
                {
                    if (go != null)
                    {
                        StartCoroutine(TakeModelScreenShot(ci.path, ci.id, go));
                    }
                    else
                    {
                        onElementFailed.Invoke(ci.id);
                    }
                }));
            }
            else
            {
                UnityEngine.Debug.Log("Canceled");
                CancelLoading();
            }
        }

        /// <summary>
        /// Mobile avatar flow: the same reminder gate as LoadAvatarFromRPM, followed by the native
        /// picker.
        /// </summary>
        public void LoadAvatar()
        {
            if (PlayerPrefs.GetInt(Prefs.PPrefs_avatarTypes, 0) == 0)
            {
                ModalWindowHandler.Instance.ShowAcceptWindowWithButton(LanguageHandler.Instance.GetString("remember"), LanguageHandler.Instance.GetString("message_format_avatars"), (bool dontShow) =>
                {
                    if (dontShow)
                    {
                        PlayerPrefs.SetInt(Prefs.PPrefs_avatarTypes, 1);
                    }

                    LaunchAvatarPicker();

                });
            }
            else
            {
                LaunchAvatarPicker();
            }
        }

        /// <summary>
        /// Uploads the avatar file already present at Utils.avatar_path, for example one created
        /// elsewhere in the app, and places it.
        /// </summary>
        public void LoadCreatedAvatar()
        {
            Data.ContentInfo ci = FilesHelper.SaveFileToServer(Utils.avatar_path);
            if (ci.id == -1 || ci.path == "")
            {
                UnityEngine.Debug.LogError("Error loading model");
                ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check_model"), () => { return; });
                CancelLoading();
                return;
            }

            // The local avatar and its metadata are removed only after a successful upload; on
            // failure both stay on disk.
            File.Delete(Utils.avatar_path);
            File.Delete(Utils.avatar_metadata_path);

            StartCoroutine(view3DHandler.LoadAvatar(ci.path, ci.id, (GameObject go) =>
            {
                if (go != null)
                {
                    StartCoroutine(TakeModelScreenShot(ci.path, ci.id, go));
                }
                else
                {
                    onElementFailed.Invoke(ci.id);
                }
            }));
        }

        /// <summary>
        /// Writes the scene preview as a JPG into the archive's scenes folder. It returns false on
        /// any exception, which is only logged, and when a new scene's preview is not archived.
        /// </summary>
        public bool SaveSceneThumbnail(Texture2D _scenePic)
        {
            try
            {
                // Encoding happens inside the try, so an encoding exception is logged and also
                // returns false.
                var bytes = _scenePic.EncodeToJPG();

                // An id of -1 marks a scene that has no archive entry yet.
                if (Data.CurrentScene.id == -1)
                {
                    // A provisional id from the archive counter is used to name the file until
                    // archiving returns the real one.
                    Data.CurrentScene.id = Data.NextArchiveContentID;

                    if (!Directory.Exists(Utils.local_server_archive + "scenes"))
                    {
                        Directory.CreateDirectory(Utils.local_server_archive + "scenes");
                    }

                    string fileName = "Scene" + Data.CurrentScene.id.ToString();

                    // For example, with id 7, where Scene7.jpg and Scene71.jpg exist, counter ends
                    // at 2 and the file is Scene72.jpg.
                    if (File.Exists(Utils.local_server_archive + "scenes/" + fileName + ".jpg"))
                    {
                        fileName = "Scene" + Data.CurrentScene.id.ToString();
                        int counter = 1;
                        while (File.Exists(Utils.local_server_archive + "scenes/Scene" + Data.CurrentScene.id.ToString() + counter.ToString() + ".jpg"))
                        {
                            counter++;
                        }
                        fileName += counter.ToString();
                    }
                    fileName += ".jpg";

                    File.WriteAllBytes(Utils.local_server_archive + "scenes/" + fileName, bytes);

                    // The type is set before archiving and stays scene afterwards. Later checks of
                    // CurrentContentType, as in SavePicture and TakeModelScreenShot, see that
                    // value.
                    Data.CurrentContentType = Data.ContentType.scene;
                    int tid = FilesHelper.SaveFileToArchive(Utils.local_server_archive + "scenes/" + fileName);

                    if (tid != -1)
                    {
                        // The archive's id replaces the provisional one, so later saves take the
                        // overwrite branch below.
                        Data.CurrentScene.id = tid;
                    }
                    else
                    {
                        // Not archived: the scene stays new, and the save reports the failure.
                        Data.CurrentScene.id = -1;
                        return false;
                    }

                }
                else
                {
                    // A scene that is already archived overwrites Scene<id>.jpg directly. If the
                    // scenes folder is missing, the write throws, and the catch returns false.
                    string name = "Scene" + Data.CurrentScene.id.ToString() + ".jpg";

                    File.WriteAllBytes(Utils.local_server_archive + "scenes/" + name, bytes);
                }

                return true;
            }
            catch (System.Exception e)
            {
                UnityEngine.Debug.LogError(e.Message);
                return false;
            }
        }

        public void CancelLoading()
        {
            // A cancelled talk sound leaves the next sound a plain one.
            IsAvatarAudio = false;
            // The view is reset only when there is more than one marker. With one marker or none,
            // it is left untouched.
            if (view3DHandler.MarkerCount > 1)
            {
                // The handler's wait flag is cleared and marker selection is re-run before the
                // handler's coroutines are stopped. StopAllCoroutines reaches only coroutines
                // started on the handler, not the loaders this class runs on itself.
                view3DHandler.WaitingForMarker = false;
                view3DHandler.OnMarkerSelected();
                view3DHandler.StopAllCoroutines();
            }
        }

        /// <summary>
        /// Renders a square thumbnail of a loaded model or avatar. It hides the UI canvases, the
        /// handler and the main camera, and moves the object under modelRoot with that root's
        /// parent switched on. After the capture it restores everything, saves the PNG, records its
        /// name on the archive item, saves the archive and raises onElementLoaded.
        /// </summary>
        IEnumerator TakeModelScreenShot(string _path, int _id, GameObject _go)
        {
            // The 1:1 aspect ratio is set before capture and is not changed back here.
            Singleton<MultimediaHelper>.Instance.ChangeAspectRatio(1);

            Texture2D thumbnail = null;

            // The canvases are looked up by name every time, so objects named "View" and
            // "ModalWindow" with Canvas components must exist.
            GameObject.Find("View").GetComponent<Canvas>().enabled = false;
            GameObject.Find("ModalWindow").GetComponent<Canvas>().enabled = false;

            view3DHandler.gameObject.SetActive(false);

            var mainCam = Camera.main;
            mainCam.gameObject.SetActive(false);

            modelRoot.parent.gameObject.SetActive(true);

            // The original parent is kept so the object can be put back after the capture.
            var papa = _go.transform.parent;

            // With false, the object keeps its local position, rotation and scale, now relative to
            // modelRoot.
            _go.transform.SetParent(modelRoot, false);

            // The short delay and the end-of-frame wait let the reparented scene render before the
            // picture is taken.
            yield return new WaitForSeconds(0.15f);
            yield return new WaitForEndOfFrame();

            // Waiting on the nested coroutine means the texture, or null, is known before the UI
            // is restored.
            yield return StartCoroutine(Singleton<MultimediaHelper>.Instance.TakePicture((Texture2D texture) =>
            {
                thumbnail = texture;
            }));

            // Everything is restored whether or not a thumbnail was produced.
            GameObject.Find("View").GetComponent<Canvas>().enabled = true;
            GameObject.Find("ModalWindow").GetComponent<Canvas>().enabled = true;

            view3DHandler.gameObject.SetActive(true);

            _go.transform.SetParent(papa, false);

            modelRoot.parent.gameObject.SetActive(false);

            mainCam.gameObject.SetActive(true);

            // An empty name means no thumbnail is recorded in the archive.
            string name = "";

            if (thumbnail != null)
            {
                try
                {
                    // Avatars use avatars/thumbnails/. Models go to
                    // models/<extension>/thumbnails/, and .glb files share the gltf folder.
                    string path = Utils.local_server_archive + "avatars/thumbnails/";

                    if (Data.CurrentContentType == Data.ContentType.model)
                    {
                        path = Utils.local_server_archive + "models/";

                        if (_path.EndsWith(".glb"))
                        {
                            path += "gltf/";
                        }
                        else
                        {
                            // For example, ".../chair.obj" gives "obj", so the folder becomes
                            // models/obj/thumbnails/. The .glb test is case-sensitive.
                            path += Path.GetExtension(_path).Substring(1) + "/";
                        }

                        path += "thumbnails/";
                    }

                    // The name comes from the file's parent folder. For example,
                    // "x/chair/model.glb" gives "chair.png". A path with no '/' makes Remove
                    // throw, and the catch leaves the name empty.
                    string folderName = _path.Remove(_path.LastIndexOf('/'));
                    name = folderName.Substring(folderName.LastIndexOf('/') + 1) + ".png";

                    // A clash switches to the file's own base name with a counter. For example,
                    // "model1.png" is used if chair.png exists, or "model2.png" if model1.png also
                    // exists.
                    if (File.Exists(path + name))
                    {
                        string pathWithoutExtension = Path.GetFileNameWithoutExtension(_path);
                        string pathOnlyExtension = ".png";

                        int counter = 1;
                        while (File.Exists(path + pathWithoutExtension + counter.ToString() + pathOnlyExtension))
                        {
                            counter++;
                        }
                        name = pathWithoutExtension + counter.ToString() + pathOnlyExtension;
                    }

                    path += name;

                    File.WriteAllBytes(path, thumbnail.EncodeToPNG());
                }
                catch (System.Exception e)
                {
                    // Any failure while writing drops the thumbnail, but the archive is still
                    // saved and the object is still reported.
                    UnityEngine.Debug.LogError(e.Message);
                    name = "";
                }
            }

            if (name != "")
            {
                // Every archive item with this id gets the thumbnail name.
                foreach (ArchiveContent ac in Data.Archive.items)
                {
                    if (ac.id == _id)
                    {
                        ac.thumbnail = name;
                    }
                }
            }

            // The archive is saved even when no thumbnail was set, and the load is reported only
            // after the UI is visible again.
            Data.SaveArchive();
            onElementLoaded.Invoke(_go);
        }

        /// <summary>
        /// Mobile model picker. A trailing ".bin" is stripped from the name, so "robot.glb.bin" is
        /// copied as "robot.glb" into Utils.local_path, overwriting any file there.
        /// </summary>
        void LaunchModelPicker()
        {
            NativeFilePicker.PickFile((path) =>
            {
                if (path == null)
                {
                    UnityEngine.Debug.Log("Operation cancelled");
                    return;
                }
                else
                {
                    string filename;

                    if (path.EndsWith(".bin"))
                    {
                        filename = path.Substring(0, path.Length - 4);
                    }
                    else
                    {
                        filename = path;
                    }

                    // The copy is made before the format check, so a rejected file is also copied
                    // and then deleted at once.
                    File.Copy(path, Utils.local_path + Path.GetFileName(filename), true);
                    path = Utils.local_path + Path.GetFileName(filename);

                    // The check is case-insensitive and runs on the copied name, so a stripped
                    // ".bin" reveals the real format.
                    if (!path.ToLower().EndsWith(".zip") && !path.ToLower().EndsWith(".obj") && !path.ToLower().EndsWith(".gltf")
                    && !path.ToLower().EndsWith(".glb") && !path.ToLower().EndsWith(".stl") && !path.ToLower().EndsWith(".3mf")
                    && !path.ToLower().EndsWith(".fbx") && !path.ToLower().EndsWith(".ply") && !path.ToLower().EndsWith(".mol")
                    && !path.ToLower().EndsWith(".pdb"))
                    {
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_format") + LanguageHandler.Instance.GetString("message_format_models"), () => { return; });
                        File.Delete(path);
                        return;
                    }

                    // The upload reads the local copy, which is deleted on every exit after this
                    // point.
                    Data.ContentInfo ci = FilesHelper.SaveFileToServer(path);
                    if (ci.id == -1 || ci.path == "")
                    {
                        UnityEngine.Debug.LogError("Error loading model");
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check_model"), () => { return; });
                        CancelLoading();
                        File.Delete(path);
                        return;
                    }

                    StartCoroutine(view3DHandler.LoadModel(ci.path, ci.id, (GameObject go) =>
                    {
                        if (go != null)
                        {
                            StartCoroutine(TakeModelScreenShot(ci.path, ci.id, go));
                        }
                        else
                        {
                            onElementFailed.Invoke(ci.id);
                        }
                    }));
                }

                // Reached only on the success path: the local copy is removed right after the load
                // has been started, while the loader uses the uploaded path.
                File.Delete(path);
            }, new string[] { "application/*", "chemical/*" });
        }

        /// <summary>
        /// Mobile avatar picker with the same ".bin" stripping and local copy as LaunchModelPicker,
        /// accepting only .glb.
        /// </summary>
        void LaunchAvatarPicker()
        {
            NativeFilePicker.PickFile((path) =>
            {
                if (path == null)
                {
                    UnityEngine.Debug.Log("Operation cancelled");
                    return;
                }
                else
                {
                    string filename;

                    if (path.EndsWith(".bin"))
                    {
                        filename = path.Substring(0, path.Length - 4);
                    }
                    else
                    {
                        filename = path;
                    }

                    File.Copy(path, Utils.local_path + Path.GetFileName(filename), true);
                    path = Utils.local_path + Path.GetFileName(filename);

                    if (!path.ToLower().EndsWith(".glb"))
                    {
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_format") + LanguageHandler.Instance.GetString("message_format_avatars"), () => { return; });
                        File.Delete(path);
                        return;
                    }

                    Data.ContentInfo ci = FilesHelper.SaveFileToServer(path);
                    if (ci.id == -1 || ci.path == "")
                    {
                        UnityEngine.Debug.LogError("Error loading model");
                        // Unlike the other avatar paths, this one uses the general error text
                        // rather than the model one.
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), () => { return; });
                        CancelLoading();
                        File.Delete(path);
                        return;
                    }

                    StartCoroutine(view3DHandler.LoadAvatar(ci.path, ci.id, (GameObject go) =>
                    {
                        if (go != null)
                        {
                            StartCoroutine(TakeModelScreenShot(ci.path, ci.id, go));
                        }
                        else
                        {
                            onElementFailed.Invoke(ci.id);
                        }
                    }));
                }

                // As in the model picker, the local copy is removed once the avatar load has been
                // started.
                File.Delete(path);
            }, new string[] { "application/*" });
        }

        void OnDestroy()
        {
            // Only the loaded and failed events are cleared here.
            onElementLoaded.RemoveAllListeners();
            onElementFailed.RemoveAllListeners();
        }
    }
}
