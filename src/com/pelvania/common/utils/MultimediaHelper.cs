/*
 * Loads media for the app as Unity coroutines that report through callbacks: images, thumbnails
 * and audio over UnityWebRequest, and PDB, TriLib, glTF and avatar models into a holder
 * GameObject. Most failures open a modal error window, and many of them call back with null or
 * false only once the user accepts it. Each model loader finishes with CorrectPivotAndPosition,
 * which rebuilds colliders, moves the holder's origin to the bounds center and scales the result
 * to a 7-unit maximum. ChangeAspectRatio sets the BlackPanels sizes, and TakeScreenshot crops by
 * them. Fields carry state between calls: avatar flags, the error flag for video thumbnails, the
 * shared avatar loader, the recorders and the microphone clip.
 */
using com.pelvania.arvr;
using com.pelvania.common.localization;
using ReadyPlayerMe;
using SimpleFileBrowser;
using Siccity.GLTFUtility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using TriLibCore;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using NLayer;

namespace com.pelvania.common.utils
{
    /// <summary>
    /// Most public methods return IEnumerator and only run when passed to StartCoroutine or yielded
    /// from another coroutine. Several of them poll the shared flag fields, so two overlapping runs
    /// of the same loader would read and reset the same flags.
    /// </summary>
    public class MultimediaHelper : Singleton<MultimediaHelper>
    {
        /// <summary>
        /// Assigned in the Inspector; ChangeSkybox installs it for the bright skybox environment
        /// type.
        /// </summary>
        public Material skyboxLight;
        /// <summary>
        /// Assigned in the Inspector; ChangeSkybox installs it for the dark skybox environment
        /// type.
        /// </summary>
        public Material skyboxDark;

        /// <summary>
        /// Width in pixels of each of the left and right bands that ChangeAspectRatio computes;
        /// TakeScreenshot removes twice this from the captured width.
        /// </summary>
        public int BlackPanelsWidth { get; set; }

        /// <summary>
        /// Height in pixels of each of the top and bottom bands; TakeScreenshot removes twice this
        /// from the captured height.
        /// </summary>
        public int BlackPanelsHeight { get; set; }

        private ARVRSceneHandler arvrSceneHandler;

        /// <summary>
        /// Found once in Awake among the children of the ARVR scene handler, inactive ones
        /// included, and used by RecordVideo, StopVideoRecording and SetVideoPreview.
        /// </summary>
        private easyar.VideoRecorder videoRecorder;
        /// <summary>
        /// Added to the main camera for each recording and destroyed again by StopVideoRecording.
        /// </summary>
        private VideoRecording.CameraRecorder cameraRecorder;

        private string audioName = "";
        /// <summary>
        /// Holds the microphone clip from StartRecordingAudio. StopRecordingAudio replaces it with
        /// its trimmed form, and SaveAudio passes it to onFinished listeners.
        /// </summary>
        private AudioClip recordedAudio = null;
        [NonSerialized]
		public UnityEvent onCancel;

        private int modelProgress;
        /// <summary>
        /// Reset by ExtractFirstFrame before preparing a video, and set by VideoErrorReceived only
        /// when the user accepts the error window.
        /// </summary>
        private bool videoFailed;
        /// <summary>
        /// Ends the wait in DownloadAvatarFromReadyPlayerMe; OnDownloaded or AvatarLoadFail sets
        /// it.
        /// </summary>
        private bool avatarDownloaded;
        /// <summary>
        /// Ends the wait in LoadAvatar; the OnCompleted handler or AvatarLoadFail sets it.
        /// </summary>
        private bool avatarLoaded;
        /// <summary>
        /// Set only by the OnCompleted handler, so it is still null after a failure and LoadAvatar
        /// then reports false.
        /// </summary>
        private GameObject avatar;
        /// <summary>
        /// Shared by DownloadAvatarFromReadyPlayerMe and LoadAvatar, so a load that follows a
        /// download reuses the same loader. LoadAvatar clears it at the end, so the next download
        /// starts with a new one.
        /// </summary>
        private MyAvatarLoader myAvatarLoader;

        /// <summary>
        /// Created here so that SaveAudio can invoke it with no listeners attached; [NonSerialized]
        /// stops Unity from replacing it with serialized data.
        /// </summary>
        [NonSerialized]
        public MicrophoneEvent onFinished = new MicrophoneEvent();

        /// <summary>
        /// Needs a GameObject named "ARVR Scene" with an ARVRSceneHandler and a VideoRecorder
        /// beneath it when this component wakes. If either is missing, Awake throws and every video
        /// method fails later on a null recorder.
        /// </summary>
        private void Awake()
        {

            arvrSceneHandler = GameObject.Find("ARVR Scene").GetComponent<ARVRSceneHandler>();
            videoRecorder = arvrSceneHandler.GetComponentInChildren<easyar.VideoRecorder>(true);
            // Only logs: the start status and the three failure statuses are written to the
            // console, and any other status is ignored. No other method in this class reads these
            // statuses.
            videoRecorder.StatusUpdate += (status, msg) =>
            {
                if (status == easyar.RecordStatus.OnStarted)
                {
                    Debug.Log("Recording start");
                }
                else if (status == easyar.RecordStatus.FailedToStart || status == easyar.RecordStatus.FileFailed || status == easyar.RecordStatus.LogError)
                {
                    Debug.LogError("Recording error: " + msg);
                }
            };

        }

        /// <summary>
        /// Any URL that does not start with "http" (an https URL does) first passes through
        /// Utils.PathToUrl. When reading the downloaded texture throws, an error window opens, and
        /// the callback receives null only after the user accepts it.
        /// </summary>
        public IEnumerator LoadImage(string _url, Action<Texture2D> callback)
        {
            if (!_url.StartsWith("http"))
            {
                _url = Utils.PathToUrl(_url);
            }
            // The using block disposes the request after the callback has run; the texture handed
            // out is an object of its own.
            using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(_url))
            {
                yield return request.SendWebRequest();
                try
                {
                    callback.Invoke(((DownloadHandlerTexture)request.downloadHandler).texture);
                }
                catch (Exception e)
                {
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), delegate
                    {
                        Debug.LogError("error when loading image: " + e.Message);
                        callback.Invoke(null);
                    });
                }
            }
        }

        /// <summary>
        /// Same fetch as LoadImage but silent: a failure calls back with null at once and opens no
        /// window, so callers must check for null themselves.
        /// </summary>
        public IEnumerator LoadThumbnail(string _url, Action<Texture2D> callback)
        {
            if (!_url.StartsWith("http"))
            {
                _url = Utils.PathToUrl(_url);
            }
            using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(_url))
            {
                yield return request.SendWebRequest();
                try
                {
                    callback.Invoke(((DownloadHandlerTexture)request.downloadHandler).texture);
                }
                catch (Exception)
                {
                    callback.Invoke(null);
                }
            }
        }

		/// <summary>
		/// Chooses the decoder by extension, case-sensitively: ".mp3" is downloaded as raw bytes
		/// and decoded with NLayer, and anything else goes through Unity's audio clip download. On
		/// every failure path the error window opens and the callback receives null once it is
		/// accepted.
		/// </summary>
		public IEnumerator LoadAudio(string _url, Action<AudioClip> callback)
		{
            if (!_url.StartsWith("http"))
            {
                _url = Utils.PathToUrl(_url);
            }

			if (_url.EndsWith(".mp3"))
			{
                using (UnityWebRequest www = UnityWebRequest.Get(_url)) 
                { 
                    yield return www.SendWebRequest(); 
                    if (www.result == UnityWebRequest.Result.Success)
                    { 
                        // The complete file is held in memory; MpegFile reads it from a
                        // MemoryStream and not from the network.
                        byte[] fileData = www.downloadHandler.data;
                        MpegFile mpegFile;
                        float[] samples;
                        try
                        {
                            mpegFile = new MpegFile(new MemoryStream(fileData));

                            // Length is in bytes, four a float sample.
                            samples = new float[mpegFile.Length / 4];
                            // Fills the buffer with interleaved samples across all channels,
                            // starting at offset zero.
                            mpegFile.ReadSamples(samples, 0, samples.Length);
                        }
                        catch (Exception e)
                        {
                            // A file that is no MP3 fails as a failed request does.
                            Debug.LogError(e.Message);
                            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"),
                                   LanguageHandler.Instance.GetString("error_loading_check"), delegate { callback.Invoke(null); });
                            yield break;
                        }

                        // The clip length is given per channel. A stereo 44100 Hz one-second file
                        // has Length 44100*2*4 = 352800 bytes, which gives 88200 floats and
                        // 88200/2 = 44100 sample frames per channel. The last argument makes it a
                        // non-streamed clip that holds all data at once.
                        AudioClip audioClip = AudioClip.Create(
                            "foo",
                            samples.Length / mpegFile.Channels,
                            mpegFile.Channels,
                            mpegFile.SampleRate,
                            false);
                        
                        // Copies the decoded interleaved samples into the clip from its first
                        // sample frame.
                        audioClip.SetData(samples, 0);
                        callback(audioClip);
                    } else
                    {
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"),
                               LanguageHandler.Instance.GetString("error_loading_check"), delegate
                               {
                                   Debug.LogError("error when loading audio file: ");
                                   callback.Invoke(null);
                               });
                    }

                }
            }
			else
			{
                // AudioType.UNKNOWN leaves Unity to pick the format from the data, so wav, ogg and
                // similar files share this path.
                using (UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(_url, AudioType.UNKNOWN))
                {
                    yield return request.SendWebRequest();
                    // Treats a clip that is still unloaded, failed to load, has zero length or has
                    // zero frequency as a load failure, even when the request itself succeeded.
                    if(((DownloadHandlerAudioClip)request.downloadHandler).audioClip.loadState == AudioDataLoadState.Unloaded ||
                            ((DownloadHandlerAudioClip)request.downloadHandler).audioClip.loadState == AudioDataLoadState.Failed ||
                            ((DownloadHandlerAudioClip)request.downloadHandler).audioClip.length == 0 ||
                            ((DownloadHandlerAudioClip)request.downloadHandler).audioClip.frequency == 0)
                    {
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"),
                               LanguageHandler.Instance.GetString("error_loading_check"), delegate
                               {
                                   Debug.LogError("error when loading audio file: ");
                                   callback.Invoke(null);
                               });
                    }
                    else
                    {
                        try
						{
                            // GetContent can still throw for an unusable download; the catch below
                            // sends that case to the same error window.
                            AudioClip aClip = DownloadHandlerAudioClip.GetContent(request);
                            callback.Invoke(aClip);
                        } catch(Exception e)
						{
                            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"),
                                   LanguageHandler.Instance.GetString("error_loading_check"), delegate
                                   {
                                       Debug.LogError("error when loading audio file: " + e.Message);
                                       callback.Invoke(null);
                                   });
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Needs a PDBCreator on _modelGO. On success it waits frame by frame until the
        /// DrawableElements on the holder's first child reports painting, then fixes the pivot and
        /// calls back with true. On failure the callback receives false at once, while the error
        /// window is still open; the window's accept does nothing further.
        /// </summary>
        public IEnumerator LoadPDBMolModels(string _url, GameObject _modelGO, Action<bool> callback)
        {
            PDBCreator pdbCreator = _modelGO.GetComponent<PDBCreator>();
            if (pdbCreator.PaintPDBMolFile(_url))
            {
                yield return new WaitUntil(() => pdbCreator.transform.GetChild(0).GetComponent<DrawableElements>().painting == true);
                CorrectPivotAndPosition(_modelGO);
                callback.Invoke(true);
            }
            else
            {
                ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_model"), delegate
                {
                    return;
                });
                callback.Invoke(false);
            }

        }

        public IEnumerator LoadTrilibModels(string _url, GameObject _modelGO, Action<bool> callback)
        {
            // Set by the success delegate or by either error path, and polled at the end, so the
            // coroutine lasts as long as the asynchronous TriLib load.
            bool finished = false;
            try
            {
                // Kept so that the success delegate can put the holder back once the model is
                // attached; while loading, the holder is parked far away.
                Vector3 pos = _modelGO.transform.position;
                _modelGO.transform.position = new Vector3(2000, 2000, 2000); // Hide the model

                AssetLoaderOptions la = AssetLoader.CreateDefaultLoaderOptions();
                // With this off, TriLib adds no AssetUnloader component to the loaded model, so
                // its allocated resources are not released automatically when the object is
                // destroyed.
                la.AddAssetUnloader = false;
                // Lets materials with alpha be set up as cutout or transparent, so partly
                // see-through models keep their transparency.
                la.AlphaMaterialMode = TriLibCore.General.AlphaMaterialMode.CutoutAndTransparent;


                // The null takes TriLib's first callback slot; the delegate after it runs once
                // materials are loaded. It parents the root under the holder, restores the
                // holder's position, zeroes the model's local position and then normalises pivot
                // and size.
                AssetLoader.LoadModelFromFile(_url, null, delegate (AssetLoaderContext assetLoaderContext)
                {
                    GameObject model = assetLoaderContext.RootGameObject;
                    model.transform.SetParent(_modelGO.transform);
                    _modelGO.transform.position = pos;
                    model.transform.localPosition = Vector3.zero;

                    CorrectPivotAndPosition(_modelGO);
                    callback.Invoke(true);
                    finished = true;
                }, delegate (AssetLoaderContext assetLoaderContext, float count)
                {
                    // TriLib reports progress from 0 to 1; 0.456 becomes 46, which is shown in the
                    // message window as "46%".
                    int percentage = Mathf.RoundToInt(count * 100);
                    ModalWindowHandler.Instance.UpdateMessageWindow("", LanguageHandler.Instance.GetString("message_loading_model") + " " + percentage.ToString() + "%");
                }, delegate (IContextualizedError contextualizedError)
                {
                    // Load errors are logged, and the callback receives false and the coroutine is
                    // released only after the user accepts the window.
                    Debug.Log(contextualizedError.ToString());
                    ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_model"), delegate
                    {
                        callback.Invoke(false);
                        finished = true;
                    });
                }, null, la);

            }
            catch(Exception e)
            {
                Debug.Log(e.Message);
                // Exceptions thrown while starting the load take the same path as TriLib's error
                // callback: false once the window is accepted.
                ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_model"), delegate
                {
                    callback.Invoke(false);
                    finished = true;
                });
            }
            yield return new WaitUntil(() => finished);
        }
        /// <summary>
        /// Not a coroutine: it returns at once and the callback fires later from the importer. The
        /// catch covers only exceptions thrown while starting the import. Passing false to
        /// SetParent keeps the imported object's local transform, so it sits at the holder's
        /// origin.
        /// </summary>
        public void LoadGLTFModel(string _url, GameObject _modelGO, Action<bool> callback)
        {
            try
            {
                Importer.ImportGLTFAsync(_url, new ImportSettings(), (GameObject obj) =>
                {
                    obj.transform.SetParent(_modelGO.transform, false);
                    CorrectPivotAndPosition(_modelGO);
                    callback.Invoke(true);
                });
            }
            catch(Exception e)
            {
                callback.Invoke(false);
                Debug.LogError(e.Message);
            }
        }



        /// <summary>
        /// Builds a new loader with the medium avatar configuration from Resources and keeps it in
        /// myAvatarLoader for a following LoadAvatar. Then it yields each frame until the download
        /// event fires or AvatarLoadFail sets the flag; a failure also ends the wait.
        /// </summary>
        public IEnumerator DownloadAvatarFromReadyPlayerMe(string _url)
        {
            avatarDownloaded = false;
            myAvatarLoader = new MyAvatarLoader();
            
            AvatarConfig avatarConfig = Resources.Load("Data/Avatar Configurations/Avatar Configuration Medium") as AvatarConfig;
            myAvatarLoader.AvatarConfig = avatarConfig;
            myAvatarLoader.SaveInProjectFolder = false;
            myAvatarLoader.OnDownloaded += (_, args) =>
            {
                avatarDownloaded = true;
            };
            myAvatarLoader.OnFailed += AvatarLoadFail;
            myAvatarLoader.DownloadAvatar(_url);


            while (!avatarDownloaded)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Clears both result fields and reuses the loader from a previous download, creating one
        /// when there is none. It then waits for the OnCompleted handler or AvatarLoadFail, and on
        /// success adds eye animation and voice components before attaching the avatar to the
        /// holder.
        /// </summary>
        public IEnumerator LoadAvatar(string _url, GameObject _modelGO, Action<bool> callback)
        {
            avatarLoaded = false;
            avatar = null;

            if (myAvatarLoader == null)
            {
                myAvatarLoader = new MyAvatarLoader();

                AvatarConfig avatarConfig = Resources.Load("Data/Avatar Configurations/Avatar Configuration Medium") as AvatarConfig;
                myAvatarLoader.AvatarConfig = avatarConfig;
                myAvatarLoader.SaveInProjectFolder = false;
                myAvatarLoader.OnFailed += AvatarLoadFail;
            }
            // Subscribed on each call; the loader is set to null below, so each load gets its
            // handler on its own loader. The handler also sets up the animator for the avatar's
            // body type before the flag is read.
            myAvatarLoader.OnCompleted += (_, args) =>
            {
                avatarLoaded = true;
                avatar = args.Avatar;
                AvatarAnimatorHelper.SetupAnimator(args.Metadata.BodyType, avatar);
            };


            myAvatarLoader.LoadAvatar(_url);

            while (!avatarLoaded)
            {
                yield return null;
            }
            // Dropping the loader makes the next download or load build a new one instead of
            // stacking handlers on this one.
            myAvatarLoader = null;

            // Reached after AvatarLoadFail, which sets the flag but never assigns an avatar.
            if (avatar == null)
            {
                callback.Invoke(false);
                yield break;
            }

            avatar.AddComponent<EyeAnimationHandler>();

            VoiceHandler voiceHandler = avatar.AddComponent<VoiceHandler>();
            voiceHandler.AudioProvider = AudioProviderType.AudioClip;
            // The voice handler's initialisation has to finish before the avatar is parented and
            // the callback reports success.
            yield return StartCoroutine(voiceHandler.Initialize());

            avatar.transform.SetParent(_modelGO.transform, false);
            CorrectPivotAndPosition(_modelGO);
            // CorrectPivotAndPosition has just set the holder's local Y to half its scaled height;
            // this lowers it by a further 0.55 units.
            _modelGO.transform.localPosition = new Vector3(_modelGO.transform.localPosition.x, _modelGO.transform.localPosition.y -0.55f, _modelGO.transform.localPosition.z);
            callback.Invoke(true);
        }
        
        /// <summary>
        /// Sets both flags so that either waiting coroutine stops. LoadAvatar then sees a null
        /// avatar and reports false, while the download coroutine simply ends; the window's accept
        /// does nothing further.
        /// </summary>
        private void AvatarLoadFail(object sender, FailureEventArgs args)
        {
            avatarLoaded = true;
            avatarDownloaded = true;
            Debug.Log("Avatar loading failed with error message: " + args.Message);
            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_avatar"), delegate
            {
                return;
            });
        }


        /// <summary>
        /// Normalises a loaded model in order: removes old colliders, adds new ones, moves the
        /// origin to the renderer bounds center and scales so that the largest side becomes 7
        /// units. With a largest side of 14, scaleF is 0.5. DestroyImmediate matters because the
        /// new colliders and the bounds are computed in the same frame.
        /// </summary>
        public void CorrectPivotAndPosition(GameObject _gameObject)
        {
            // Remove the previous colliders since they are around the wrong pivot
            Collider[] colliders = _gameObject.GetComponentsInChildren<Collider>();
            foreach (Collider col in colliders)
            {
                DestroyImmediate(col);
            }

            // Add the colliders around the actual mesh
            AddCollider(_gameObject);

            // Correct the pivot and export the bounds
            Bounds bounds = CorrectPivot(_gameObject);

            // Calculate if it is too small or too big
            float MaxD = Math.Max(Math.Max(bounds.size.x, bounds.size.y), bounds.size.z);
            // A zero size comes from CalculateBounds when there are no renderers; returning early
            // prevents dividing 7 by zero.
            if(MaxD == 0)
				return;

            // scaleF drops below 0.001 only when the largest side exceeds 7000 units. For 10000 it
            // is 0.0007, ResizeMesh shrinks the vertices a hundredfold, and the repeated call sees
            // 100 and scales the transform by 0.07.
            float scaleF = 7f / MaxD;

            // Resize the mesh vertices in case it's too small; when that leaves the bounds as they
            // were, the transform is scaled instead
            if (scaleF > 0 && scaleF < 0.001f && ResizeMesh(_gameObject))
            {
                // Correct the pivot again after the resizing 
                CorrectPivotAndPosition(_gameObject);
            }
			else
			{
                // Sets the scale outright instead of multiplying it, so the transform ends with
                // exactly the factor computed from the measured bounds.
                _gameObject.transform.localScale = new Vector3(scaleF, scaleF, scaleF);
                // After CorrectPivot the origin is at the bounds center, so lifting by half the
                // scaled height puts the bottom at the parent's Y zero. A 2-unit-tall model scaled
                // by 3.5 is lifted to 3.5.
                _gameObject.transform.localPosition = new Vector3(0.0f, bounds.extents.y * scaleF, 0.0f);
            }
            
        }


        /// <summary>
        /// Rescales the vertices of every MeshFilter in the hierarchy by 0.01. Reading .mesh gives
        /// each renderer its own mesh copy, so shared assets are left unchanged. Returns false
        /// when the bounds stay as they were, for example when skinned meshes make them large.
        /// </summary>
        private bool ResizeMesh(GameObject _gameObject)
        {
            MeshFilter[] meshFilters = _gameObject.GetComponentsInChildren<MeshFilter>();
            // Measured before any change so the return value can tell whether the shrink had any
            // effect on the renderer bounds.
            Vector3 sizeBefore = CalculateBounds(_gameObject).size;

            // Every mesh is resized, since any of them can be the one that makes the bounds large
            foreach (MeshFilter child in meshFilters)
            {
                // Meshes without vertices are skipped; the rest are all scaled by the same factor.
                if (child.mesh == null || child.mesh.vertices.Length == 0)
                    continue;

                Mesh theMesh = child.mesh;

                // A vertex at 500 units ends up at 5.
                float scale_factor = 0.01f;

                Vector3[] meshVertices = theMesh.vertices;
                Vector3[] verticesResized = new Vector3[meshVertices.Length];
                for (int i = 0; i < verticesResized.Length; i++)
                {
                    // Calculate new dimensions
                    Vector3 newVector = meshVertices[i];
                    newVector.x = newVector.x * scale_factor;
                    newVector.y = newVector.y * scale_factor;
                    newVector.z = newVector.z * scale_factor;
                    verticesResized[i] = newVector;
                }

                // Apply the vertices to the mesh
                theMesh.vertices = verticesResized;
                // Recalculating the bounds lets the renderer bounds, and so the comparison below
                // and the next CalculateBounds, reflect the smaller vertices.
                theMesh.RecalculateBounds();
            }
            // Returns true when the overall bounds changed; CorrectPivotAndPosition then measures
            // again, and otherwise it scales the transform instead.
            return CalculateBounds(_gameObject).size != sizeBefore;
        }

        /// <summary>
        /// Creates a temporary child at the world-space center of the renderer bounds, lets
        /// SetParentPivot move the object's origin there, and destroys the helper again. The
        /// returned bounds are the ones measured before the move, which CorrectPivotAndPosition
        /// uses for size and height.
        /// </summary>
        public Bounds CorrectPivot(GameObject _gameObject)
        {
            Bounds bounds = CalculateBounds(_gameObject);
            GameObject pivot = new GameObject();
            pivot.transform.SetParent(_gameObject.transform);
            pivot.transform.position = bounds.center;
            // A world rotation of zero means SetParentPivot also leaves the object with identity
            // world rotation, undoing any rotation the model came with.
            pivot.transform.rotation = Quaternion.Euler(Vector3.zero);
            SetParentPivot(pivot.transform);
            DestroyImmediate(pivot);
            return bounds;

        }

        /// <summary>
        /// Returns the world-space union of all collider bounds in the hierarchy. With no colliders
        /// it returns a zero-size box at the origin.
        /// </summary>
        public Bounds CalculateColliderBounds(GameObject _go)
        {
            Collider[] renderers = _go.GetComponentsInChildren<Collider>();

            float max_x = 0, max_y = 0, max_z = 0;
            float min_x = 0, min_y = 0, min_z = 0;

            bool isFirst = true;
            // The first collider starts the extremes, and each later one can only widen them.
            foreach (Collider renderer in renderers)
            {
                Bounds rendererBounds = renderer.bounds;
                if (isFirst)
                {
                    max_x = rendererBounds.center.x + (rendererBounds.size.x / 2);
                    min_x = rendererBounds.center.x - (rendererBounds.size.x / 2);
                    max_y = rendererBounds.center.y + (rendererBounds.size.y / 2);
                    min_y = rendererBounds.center.y - (rendererBounds.size.y / 2);
                    max_z = rendererBounds.center.z + (rendererBounds.size.z / 2);
                    min_z = rendererBounds.center.z - (rendererBounds.size.z / 2);
                    isFirst = false;
                }
                else
                {
                    max_x = rendererBounds.center.x + (rendererBounds.size.x / 2) > max_x ? rendererBounds.center.x + (rendererBounds.size.x / 2) : max_x;
                    min_x = rendererBounds.center.x - (rendererBounds.size.x / 2) < min_x ? rendererBounds.center.x - (rendererBounds.size.x / 2) : min_x;
                    max_y = rendererBounds.center.y + (rendererBounds.size.y / 2) > max_y ? rendererBounds.center.y + (rendererBounds.size.y / 2) : max_y;
                    min_y = rendererBounds.center.y - (rendererBounds.size.y / 2) < min_y ? rendererBounds.center.y - (rendererBounds.size.y / 2) : min_y;
                    max_z = rendererBounds.center.z + (rendererBounds.size.z / 2) > max_z ? rendererBounds.center.z + (rendererBounds.size.z / 2) : max_z;
                    min_z = rendererBounds.center.z - (rendererBounds.size.z / 2) < min_z ? rendererBounds.center.z - (rendererBounds.size.z / 2) : min_z;
                }
            }
            // The center is the midpoint of each axis: min_x -1 and max_x 3 give center 1 and size
            // 4.
            Vector3 bCenter = new Vector3((max_x - min_x) / 2 + min_x, (max_y - min_y) / 2 + min_y, (max_z - min_z) / 2 + min_z);
            Vector3 bSize = new Vector3(max_x - min_x, max_y - min_y, max_z - min_z);
            return new Bounds(bCenter, bSize);
        }

        /// <summary>
        /// Returns the world-space union of the bounds of every renderer on active objects in the
        /// hierarchy. With no renderers the result is zero-size at the origin, which
        /// CorrectPivotAndPosition treats as a signal to stop.
        /// </summary>
        public Bounds CalculateBounds(GameObject _gameObject)
        {
            Renderer[] renderers = _gameObject.GetComponentsInChildren<Renderer>();

            float max_x = 0, max_y = 0, max_z = 0;
            float min_x = 0, min_y = 0, min_z = 0;

            // Starting from the first renderer instead of zero keeps the world origin out of the
            // box for models that lie away from it.
            bool isFirst = true;
            foreach (Renderer renderer in renderers)
            {
                Bounds rendererBounds = renderer.bounds;
                if (isFirst)
                {
                    max_x = rendererBounds.center.x + (rendererBounds.size.x / 2);
                    min_x = rendererBounds.center.x - (rendererBounds.size.x / 2);
                    max_y = rendererBounds.center.y + (rendererBounds.size.y / 2);
                    min_y = rendererBounds.center.y - (rendererBounds.size.y / 2);
                    max_z = rendererBounds.center.z + (rendererBounds.size.z / 2);
                    min_z = rendererBounds.center.z - (rendererBounds.size.z / 2);
                    isFirst = false;
                }
                else
                {
                    max_x = rendererBounds.center.x + (rendererBounds.size.x / 2) > max_x ? rendererBounds.center.x + (rendererBounds.size.x / 2) : max_x;
                    min_x = rendererBounds.center.x - (rendererBounds.size.x / 2) < min_x ? rendererBounds.center.x - (rendererBounds.size.x / 2) : min_x;
                    max_y = rendererBounds.center.y + (rendererBounds.size.y / 2) > max_y ? rendererBounds.center.y + (rendererBounds.size.y / 2) : max_y;
                    min_y = rendererBounds.center.y - (rendererBounds.size.y / 2) < min_y ? rendererBounds.center.y - (rendererBounds.size.y / 2) : min_y;
                    max_z = rendererBounds.center.z + (rendererBounds.size.z / 2) > max_z ? rendererBounds.center.z + (rendererBounds.size.z / 2) : max_z;
                    min_z = rendererBounds.center.z - (rendererBounds.size.z / 2) < min_z ? rendererBounds.center.z - (rendererBounds.size.z / 2) : min_z;
                }
            }
            Vector3 center = new Vector3((max_x - min_x) / 2 + min_x, (max_y - min_y) / 2 + min_y, (max_z - min_z) / 2 + min_z);
            Vector3 size = new Vector3(max_x - min_x, max_y - min_y, max_z - min_z);
            return new Bounds(center, size);
        }

        /// <summary>
        /// Sets the band sizes that make the visible area square, 4:3, 16:9 or at most 1.5:1. Both
        /// bands are cleared first, so any other value means full screen with no crop.
        /// </summary>
        public void ChangeAspectRatio(int _val)
        {
            BlackPanelsWidth = 0;
            BlackPanelsHeight = 0;
            switch (_val)
            {
                case 1: // Square
                    // The longer side is cut. For 1920 x 1080 each side band is (1920-1080)/2 = 420;
                    // for 1080 x 1920 the top and bottom bands are 420.
                    int max = Screen.width - Screen.height;
                    // A landscape or square screen gets side bands; a portrait screen gets top and
                    // bottom bands.
                    if (max >= 0)
                        BlackPanelsWidth = (int)((float)max / 2);
                    else
                        BlackPanelsHeight = (int)((float)-max / 2);
                    break;

                case 2: // 4:3
                    // To make a vertical panel, we divide Width/Height to supose a 1080x1080 resolution but the aspect is 1920x1080
                    // For a 4:3 resolution, this factor must be 4:3 = 1.33333333
                    if ((float)Screen.width / (float)Screen.height < (4.0f / 3.0f))
                    {
                        // A screen narrower than 4:3 keeps its full width, and the bands go above
                        // and below. For 1080x1920 the 4:3 height is 810 and each band is
                        // (1920-810)/2 = 555. The cast truncates the difference before the integer
                        // halving.
                        float percentFactor = (Screen.width * 3.0f / 4.0f);
                        BlackPanelsHeight = (int)(Screen.height - percentFactor) / 2;
                    }
                    else
                    {
                        // A wider screen keeps its full height: for 1920x1080 the 4:3 width is
                        // 1440 and each side band is (1920-1440)/2 = 240.
                        float percentFactor = (Screen.height * 4.0f / 3.0f);
                        BlackPanelsWidth = (int)(Screen.width - percentFactor) / 2;
                    }
                    break;

                case 3: // 16:9
                    // For a screen of exactly 16:9, either branch yields bands of 0. For 2560x1080
                    // the 16:9 width is 1920 and each side band is 320.
                    if ((float)Screen.width / (float)Screen.height < (16.0f / 9.0f))
                    {
                        float percentFactor = (Screen.width * 9.0f / 16.0f);
                        BlackPanelsHeight = (int)(Screen.height - percentFactor) / 2;
                    }
                    else
                    {
                        float percentFactor = (Screen.height * 16.0f / 9.0f);
                        BlackPanelsWidth = (int)(Screen.width - percentFactor) / 2;
                    }
                    break;

                // Caps the width at 1.5 times the height while the height never changes, so only
                // side bands appear. For 1920x1080 the width becomes 1620 and each band is 150;
                // portrait screens get none.
                case 4: // AR Prism Screen
                    int width = Screen.width;
                    int height = Screen.height;
                    if (width > height * 1.5f)
                    {
                        width = (int)(height * 1.5f);
                    }

                    BlackPanelsWidth = (Screen.width - width) / 2;
                    BlackPanelsHeight = (Screen.height - height) / 2;
                    break;
            }
        }

        /// <summary>
        /// Empties the screenshot folder first, so only the new picture stays there, and then
        /// forwards the cropped texture, or null on failure, from TakeScreenshot.
        /// </summary>
        public IEnumerator TakePicture(Action<Texture2D> callback)
        {

            DeletePreviousPictures();

            yield return StartCoroutine(TakeScreenshot((Texture2D screenshot) =>
            {
                callback.Invoke(screenshot);
            }));
        }

        /// <summary>
        /// Shares the file named by Data.LastScreenshot, so TakeScreenshot must have run first. It
        /// returns true once the share sheet has been requested, and false only when setting up the
        /// share throws.
        /// </summary>
        public bool SharePicture()
        {
            try
            {
                NativeShare nativeShare = new NativeShare();
                nativeShare.AddFile(Data.LastScreenshot);
                nativeShare.SetTitle(LanguageHandler.Instance.GetString("message_share"));
                nativeShare.SetSubject(LanguageHandler.Instance.GetString("aclass"));
                nativeShare.SetText(LanguageHandler.Instance.GetString("message_share_text"));
                nativeShare.SetCallback((result, shareTarget) => {
                    // After sharing, a reminder about gallery files appears until the user ticks
                    // the window's checkbox, which stores 1 in the preference and hides it from
                    // then on.
                    if (PlayerPrefs.GetInt(Prefs.PPrefs_showShare, 0) == 0)
                    {
                        ModalWindowHandler.Instance.ShowAcceptWindowWithButton(LanguageHandler.Instance.GetString("remember"), LanguageHandler.Instance.GetString("message_gallery_files"), delegate (bool dontShow)
                        {
                            if (dontShow)
                            {
                                PlayerPrefs.SetInt(Prefs.PPrefs_showShare, 1);
                            }
                        });
                    }
                });
                nativeShare.Share();
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
                return false;
            }
        }

        public void RemoveSharedPicture()
        {
            if (File.Exists(Data.LastScreenshot))
                File.Delete(Data.LastScreenshot);
        }

        /// <summary>
        /// Deletes only files at the top level of the folder; subfolders and their contents stay.
        /// </summary>
        public void DeletePreviousPictures()
        {
            if (Directory.Exists(Utils.screenshot_path))
            {
                string[] filePaths = Directory.GetFiles(Utils.screenshot_path, "*.*", SearchOption.TopDirectoryOnly);
                foreach (string filePath in filePaths)
                {
                    File.Delete(filePath);
                }
            }
        }

        /// <summary>
        /// Returns false after opening the error window when the recorder is not ready; the call
        /// does not wait for the user. Otherwise it names the file "VID-" followed by the date and
        /// time to the minute and starts recording. A second recording in the same minute gets a
        /// counter with no separator, such as "…1.mp4" and then "…2.mp4".
        /// </summary>
        public bool RecordVideo(bool _watermark = false)
        {
            if (!videoRecorder.IsReady)
            {
                Debug.LogError("Recording error: not ready \n");
                ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_record_video"), delegate
               {
                   return;
               });
            }
            else
            {
                string fileName = "VID-" + DateTime.Now.ToString("yyyyMMdd_HHmm");
                if (File.Exists(Utils.video_path + fileName + ".mp4"))
                {
                    int counter = 1;
                    while (File.Exists(Utils.video_path + fileName + counter.ToString() + ".mp4"))
                    {
                        counter += 1;
                    }
                    fileName = fileName + counter.ToString() + ".mp4";
                }
                else
                {
                    fileName = fileName + ".mp4";
                }

                // The folder is created before FilePath is set, so the recorder writes into an
                // existing directory.
                if (!Directory.Exists(Utils.video_path))
                    Directory.CreateDirectory(Utils.video_path);

                videoRecorder.FilePath = Utils.video_path + fileName;
                videoRecorder.StartRecording();

                // Camera.main needs a camera tagged MainCamera. A new CameraRecorder is added for
                // each recording and removed by StopVideoRecording.
                cameraRecorder = Camera.main.gameObject.AddComponent<VideoRecording.CameraRecorder>();
                cameraRecorder.Setup(videoRecorder, null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the recorded file path and stores it in Data.LastVideo for ShareVideo and
        /// RemoveSharedVideo. When the recorder reports a failed stop, it returns an empty string
        /// and keeps the previous LastVideo.
        /// </summary>
        public string StopVideoRecording()
        {
            string videoPath = "";
            if (videoRecorder.StopRecording())
            {
                Data.LastVideo = videoRecorder.FilePath;
                videoPath = videoRecorder.FilePath;
            }
            else
            {
                Debug.Log($"Recording failed at stop\n");
                return "";
            }

            // Unity's bool test on a component is false both for null and for an already destroyed
            // object.
            if (cameraRecorder)
            {
                cameraRecorder.Destroy();
            }

            return videoPath;
        }

        /// <summary>
        /// Shares Data.LastVideo with the same texts and reminder as SharePicture, but reports no
        /// result; a failure only reaches the log.
        /// </summary>
        public void ShareVideo()
        {
            try
            {
                NativeShare nativeShare = new NativeShare();
                nativeShare.AddFile(Data.LastVideo);
                nativeShare.SetTitle(LanguageHandler.Instance.GetString("message_share"));
                nativeShare.SetSubject(LanguageHandler.Instance.GetString("aclass"));
                nativeShare.SetText(LanguageHandler.Instance.GetString("message_share_text"));
                nativeShare.SetCallback((result, shareTarget) => {
                    if (PlayerPrefs.GetInt(Prefs.PPrefs_showShare, 0) == 0)
                    {
                        ModalWindowHandler.Instance.ShowAcceptWindowWithButton(LanguageHandler.Instance.GetString("remember"), LanguageHandler.Instance.GetString("message_gallery_files"), delegate (bool dontShow)
                        {
                            if (dontShow)
                            {
                                PlayerPrefs.SetInt(Prefs.PPrefs_showShare, 1);
                            }
                        });
                    }
                });
                nativeShare.Share();
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// Deletes only the file from the last successful StopVideoRecording and leaves older
        /// recordings alone.
        /// </summary>
        public void RemoveSharedVideo()
        {
            if (File.Exists(Data.LastVideo))
                File.Delete(Data.LastVideo);
        }

        public void DeletePreviousVideos()
        {
            if (Directory.Exists(Utils.video_path))
            {
                string[] filePaths = Directory.GetFiles(Utils.video_path, "*.*", SearchOption.TopDirectoryOnly);
                foreach (string filePath in filePaths)
                {
                    File.Delete(filePath);
                }
            }
        }

        /// <summary>
        /// Plays the recorder's current FilePath, which is the file named by the last RecordVideo,
        /// on the VideoPlayer of the object tagged "VideoPreview". A missing object or any other
        /// error is only logged.
        /// </summary>
        public void SetVideoPreview()
        {
            string videoPath = videoRecorder.FilePath;

            try
            {
                VideoPlayer previewPlayer = GameObject.FindGameObjectWithTag("VideoPreview").GetComponent<VideoPlayer>();
                if (previewPlayer.isPlaying)
                {
                    previewPlayer.Stop();
                }
                previewPlayer.url = Utils.PathToUrl(videoPath, true);
                previewPlayer.Play();
                previewPlayer.targetTexture.width = Screen.width;
                previewPlayer.targetTexture.height = Screen.height;
            }
            catch (Exception e)
            {
                Debug.LogError("SetVideoPreview: " + e.Message + "\n");
            }
        }

        /// <summary>
        /// Records from the default device (null), without looping, into a 30-second clip at 44100
        /// Hz; the clip stops filling when the time is up.
        /// </summary>
        public void StartRecordingAudio()
        {
            recordedAudio = Microphone.Start(null, false, 30, 44100);
        }

        /// <summary>
        /// The device is stopped before trimming, so the trim works on the finished clip; the
        /// trimmed result replaces the stored one.
        /// </summary>
        public void StopRecordingAudio()
        {
            Microphone.End(null);
            recordedAudio = AudioRecorder.TrimSilence(recordedAudio, 0);
        }

        /// <summary>
        /// The object needs an AudioSource; the current recording replaces whatever clip that
        /// source held.
        /// </summary>
        public void ListenToRecordedAudio(GameObject _go)
        {
            AudioSource aSource = _go.GetComponent<AudioSource>();
            aSource.clip = recordedAudio;
            aSource.Play();

        }

        public void StopListeningToRecordedAudio(GameObject _go)
        {
            AudioSource aSource = _go.GetComponent<AudioSource>();
            aSource.Stop();
        }

        /// <summary>
        /// Needs a recording from StartRecordingAudio: with none, recordedAudio is null and setting
        /// its name throws. The name defaults to an empty string, and listeners receive the same
        /// clip object that is kept here.
        /// </summary>
        public void SaveAudio(string _audioName = "")
        {
            
            audioName = _audioName;
            
            recordedAudio.name = audioName;

            onFinished.Invoke(recordedAudio);
        }

        /// <summary>
        /// Only stops the device: the partial clip stays in recordedAudio, and onFinished is not
        /// invoked.
        /// </summary>
        public void CancelRecording()
        {
            Microphone.End(null);
        }

        /// <summary>
        /// Applies the current scene's background type. For a plain color the camera colors are
        /// written only while switching away from a skybox, and values that match no case leave the
        /// settings as they are.
        /// </summary>
        public void ChangeSkybox()
        {
            switch (Data.CurrentScene.bgType)
            {
                case (int)MenuSceneController.EnvironmentType.bgcolor:                  
                    if (RenderSettings.skybox != null)
                    {
                        RenderSettings.skybox = null;
                        GameObject[] cams = GameObject.FindGameObjectsWithTag("MainCamera");
                        foreach(GameObject cam in cams)
						{
                            cam.GetComponent<Camera>().backgroundColor = Data.CurrentScene.bgColor;
                        }
                    }
                    break;
                case (int)MenuSceneController.EnvironmentType.brightSkybox:
                    if (RenderSettings.skybox != skyboxLight)
                    {
                        RenderSettings.skybox = skyboxLight;
                    }
                    break;
                case (int)MenuSceneController.EnvironmentType.darkSkybox:
                    if (RenderSettings.skybox != skyboxDark)
                    {
                        RenderSettings.skybox = skyboxDark;
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes a PNG thumbnail 128 pixels wide for a gif or mp4 under the local archive and
        /// calls back with its file name only. A gif failure calls back with null, an mp4 failure
        /// with "error", and any other extension with an empty string. Names that already exist get
        /// a counter, so "clip.png" becomes "clip1.png", then "clip2.png".
        /// </summary>
        public IEnumerator ExtractFirstFrame(string _path, Action<string> callback)
        {
            string fileNameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(_path);
            string thumbName = fileNameWithoutExt + ".png";
            string archivePath = Utils.local_server_archive;

            if (_path.EndsWith(".gif"))
            {
                GameObject gifGO = Instantiate(Resources.Load<GameObject>("Elements/Gif"));
                GifImage gif = gifGO.GetComponent<GifImage>();

                ModalWindowHandler.Instance.ShowMessageWindow("", LanguageHandler.Instance.GetString("message_copying"));
                // Both outcomes set Finished on the modal handler and destroy the temporary gif
                // object; the thumbnail is written inside the callback.
                yield return StartCoroutine(gif.SetGifFromUrlCoroutine(_path, (bool ok) => {
                    if (!ok)
                    {
                        ModalWindowHandler.Instance.Finished = true;
                        Destroy(gifGO);
                        callback.Invoke(null);
                    }
                    else
                    {
                        Texture2D tex = gif.FirstTexture;
                        // Height keeps the aspect ratio using integer math: a 400x300 gif asks for
                        // 128x96.
                        TextureScale.Bilinear(tex, 128, 128 * tex.height / tex.width);

                        archivePath = archivePath + "images/thumbnails/";
                        if (File.Exists(archivePath + thumbName))
                        {
                            string ext = ".png";
                            int counter = 1;
                            while (File.Exists(archivePath + fileNameWithoutExt + counter.ToString() + ext))
                            {
                                counter += 1;
                            }
                            thumbName = fileNameWithoutExt + counter.ToString() + ext;
                        }
                        archivePath = archivePath + thumbName;

                        byte[] bytes = tex.EncodeToPNG();
                        File.WriteAllBytes(archivePath, bytes);
                        Destroy(gifGO);
                        ModalWindowHandler.Instance.Finished = true;
                        callback.Invoke(thumbName);
                    }
                }));
            }
            else if (_path.EndsWith(".mp4"))
			{

                // A temporary object with an API-only player decodes the video into its texture
                // without drawing it to any camera.
                GameObject videoGO = new GameObject();
                VideoPlayer videoPlayer = videoGO.AddComponent<VideoPlayer>();
                videoPlayer.renderMode = VideoRenderMode.APIOnly;
                videoPlayer.url = _path;

                videoFailed = false;
                videoPlayer.errorReceived += VideoErrorReceived;

                videoPlayer.Prepare();
                // videoFailed turns true only after the user accepts the error window, so on
                // failure this wait also lasts as long as that window is open.
                yield return new WaitUntil(() => videoPlayer.isPrepared || videoFailed);

                if (videoFailed)
                {
                    Destroy(videoGO);
                    callback.Invoke("error");
                    yield break;
                }



                yield return new WaitForEndOfFrame();
                videoPlayer.Pause();

                yield return new WaitForEndOfFrame();

                try
                {
                    Texture videoTexture = videoPlayer.texture;
                    Texture2D imageTexture = new Texture2D(videoTexture.width, videoTexture.height, TextureFormat.RGBA32, false);
                    RenderTexture currentRT = RenderTexture.active;
                    RenderTexture renderTexture = new RenderTexture(videoTexture.width, videoTexture.height, 32);
                    // ReadPixels reads from the active render texture, so the video frame is first
                    // copied into a render texture of the same size and made active.
                    Graphics.Blit(videoTexture, renderTexture);

                    RenderTexture.active = renderTexture;
                    imageTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
                    imageTexture.Apply();

                    // Portrait video rounds down: 1080x1920 asks for 128 by 128*1920/1080 = 227.
                    TextureScale.Bilinear(imageTexture, 128, 128 * imageTexture.height / imageTexture.width);

                    // archivePath already ends in the local archive folder, so video thumbnails go
                    // to its videos/thumbnails subfolder.
                    archivePath += "videos/thumbnails/";
                    if (File.Exists(archivePath + thumbName))
                    {
                        string ext = ".png";
                        int counter = 1;
                        while (File.Exists(archivePath + fileNameWithoutExt + counter.ToString() + ext))
                        {
                            counter += 1;
                        }
                        thumbName = fileNameWithoutExt + counter.ToString() + ext;
                    }
                    archivePath = archivePath + thumbName;

                    byte[] bytes = imageTexture.EncodeToPNG();
                    File.WriteAllBytes(archivePath, bytes);

                    RenderTexture.active = null;
                    Destroy(renderTexture);
                    Destroy(imageTexture);
                    Destroy(videoGO);
                    callback.Invoke(thumbName);
                }
                catch (Exception e)
                {
                    // Any failure while reading, scaling or writing removes the temporary player
                    // and reports "error", like a failed prepare.
                    Debug.LogError(e.Message);
                    Destroy(videoGO);
                    callback.Invoke("error");
                }

            }
			else
			{
                callback.Invoke("");
            }
		}

        private IEnumerator KillAfterTime(Thread _thread, Action<bool> callback)
        {
            while (_thread.IsAlive && !ModalWindowHandler.Instance.Finished)
            {
                yield return null;
            }
            if (ModalWindowHandler.Instance.Finished && _thread.IsAlive)
            {
                _thread.Abort();
                callback.Invoke(false);
            }
        }

        /// <summary>
        /// Expects a horizontal cross four tiles wide and three tall, with tileSize = width / 4, so
        /// a 2048x1536 image gives 512-pixel faces. GetPixels counts rows from the bottom, so row 2
        /// is the top face (+Y) and row 0 the bottom face (-Y). Left to right, the middle row holds
        /// -X, +Z, +X and -Z.
        /// </summary>
        public Cubemap CubemapFromTexture2D(Texture2D texture)
        {
            int tileSize = texture.width / 4;
            Cubemap cubemap = new Cubemap(tileSize, TextureFormat.ARGB32, false);
            cubemap.SetPixels(texture.GetPixels(tileSize * 2, tileSize, tileSize, tileSize), CubemapFace.PositiveX);
            cubemap.SetPixels(texture.GetPixels(tileSize, tileSize * 2, tileSize, tileSize), CubemapFace.PositiveY);
            cubemap.SetPixels(texture.GetPixels(tileSize, tileSize, tileSize, tileSize), CubemapFace.PositiveZ);
            cubemap.SetPixels(texture.GetPixels(tileSize, 0, tileSize, tileSize), CubemapFace.NegativeY);
            cubemap.SetPixels(texture.GetPixels(0, tileSize, tileSize, tileSize), CubemapFace.NegativeX);
            cubemap.SetPixels(texture.GetPixels(tileSize * 3, tileSize, tileSize, tileSize), CubemapFace.NegativeZ);
            cubemap.Apply();
            return cubemap;
        }

        /// <summary>
        /// Gives every object that has a MeshRenderer a MeshCollider and every object that has a
        /// SkinnedMeshRenderer a BoxCollider. An exception is logged and stops the rest, so a model
        /// can end up with only some colliders.
        /// </summary>
        private void AddCollider(GameObject go)
        {

            try
            {

                foreach (MeshRenderer child in go.GetComponentsInChildren<MeshRenderer>())
                {
                    child.gameObject.AddComponent<MeshCollider>();
                }
                foreach (SkinnedMeshRenderer child in go.GetComponentsInChildren<SkinnedMeshRenderer>())
                {
                    child.gameObject.AddComponent<BoxCollider>();
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        }

        /// <summary>
        /// Moves _pivot's parent to the pivot's position and rotation while the visible geometry
        /// stays in place. A copy of the parent's own mesh is shifted and rotated the opposite way,
        /// so the shared asset stays untouched. Children are detached and re-attached so they keep
        /// their world placement. A pivot at local (0,1,0) shifts the vertices down by 1 while the
        /// parent moves up by 1.
        /// </summary>
        private void SetParentPivot(Transform _pivot)
        {
            Transform _parent = _pivot.parent;

            // Nothing to change? Skip
            if (_pivot.localPosition == Vector3.zero && _pivot.localEulerAngles == Vector3.zero)
            {
                Debug.LogWarning("Pivot hasn't changed!");
                return;
            }

            MeshFilter parentMeshFilter = _parent.GetComponent<MeshFilter>();
            Mesh oldMesh = null;
            if (parentMeshFilter != null && parentMeshFilter.sharedMesh != null)
            {
                oldMesh = parentMeshFilter.sharedMesh;

                // The copy is edited in place of the shared mesh, so other objects that use the
                // original mesh do not move.
                Mesh sharedMesh = Instantiate(parentMeshFilter.sharedMesh);
                parentMeshFilter.sharedMesh = sharedMesh;

                Vector3[] vertices = sharedMesh.vertices;
                Vector3[] normals = sharedMesh.normals;
                Vector4[] tangents = sharedMesh.tangents;

                if (_pivot.localPosition != Vector3.zero)
                {
                    Vector3 delta = -_pivot.localPosition;
                    for (int i = 0; i < vertices.Length; i++)
                    {
                        vertices[i] += delta;
                    }
                }

                if (_pivot.localEulerAngles != Vector3.zero)
                {
                    // Applying the inverse rotation to vertices, normals and tangents counters the
                    // parent taking on the pivot's rotation. The tangent w, which stores
                    // handedness, is kept as it was.
                    Quaternion rotation = Quaternion.Inverse(_pivot.localRotation);
                    for (int i = 0; i < vertices.Length; i++)
                    {
                        vertices[i] = rotation * vertices[i];
                        normals[i] = rotation * normals[i];
                        Vector3 value = rotation * (Vector3)tangents[i];
                        tangents[i] = new Vector4(value.x, value.y, value.z, tangents[i].w);
                    }
                }
                sharedMesh.vertices = vertices;
                sharedMesh.normals = normals;
                sharedMesh.tangents = tangents;
                sharedMesh.RecalculateBounds();
            }

            // A MeshCollider still using the original mesh would keep the old shape around the old
            // origin, so it is pointed at the edited copy.
            foreach (Collider collider in _parent.GetComponents<Collider>())
            {
                MeshCollider c = collider as MeshCollider;
                if (c != null && oldMesh != null)
                {
                    if (c.sharedMesh == oldMesh)
                    {
                        c.sharedMesh = parentMeshFilter.sharedMesh;
                    }
                }
            }


            Transform[] children = new Transform[_parent.childCount];
            Vector3[] localScales = new Vector3[children.Length];
            // Detaching from the last index down keeps GetChild indices valid while the list
            // shrinks. The pivot is among these children, and its world position is read only
            // after all of them have been detached.
            for (int i = children.Length - 1; i >= 0; i--)
            {
                children[i] = _parent.GetChild(i);
                // Local scales are saved and restored after re-parenting, so each child ends up
                // with the same local scale it had before.
                localScales[i] = children[i].localScale;
                children[i].SetParent(null, true);
            }

            _parent.position = _pivot.position;
            _parent.rotation = _pivot.rotation;

            for (int i = 0; i < children.Length; i++)
            {
                children[i].SetParent(_parent, true);
                children[i].localScale = localScales[i];
            }

            // After re-attaching, the pivot sits on the parent's origin; writing an exact zero and
            // identity leaves no leftover offset in it.
            _pivot.localPosition = Vector3.zero;
            _pivot.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Waits for the end of the frame so the capture contains the fully rendered image. The
        /// picture is cropped by the band sizes: with 1920x1080 and side bands of 420, it keeps the
        /// 1080x1080 area that starts at x = 420.
        /// </summary>
        private IEnumerator TakeScreenshot(Action<Texture2D> callback)
        {
            yield return new WaitForEndOfFrame();

            try
            {
                if (!System.IO.Directory.Exists(Utils.screenshot_path))
                    System.IO.Directory.CreateDirectory(Utils.screenshot_path);

                // The full-screen capture is only needed for its pixels and is destroyed straight
                // after they are read.
                Texture2D originalScreenshot = ScreenCapture.CaptureScreenshotAsTexture();
                Texture2D screenshot = new Texture2D(Screen.width - BlackPanelsWidth * 2, Screen.height - BlackPanelsHeight * 2);
                Color[] pixels = originalScreenshot.GetPixels(BlackPanelsWidth, BlackPanelsHeight, Screen.width - BlackPanelsWidth * 2, Screen.height - BlackPanelsHeight * 2);
                Destroy(originalScreenshot);
                screenshot.SetPixels(pixels);
                screenshot.Apply();

                byte[] bytes = screenshot.EncodeToPNG();

                // Named "PIC" followed by the date and time to the minute, with a counter and no
                // separator for further pictures in the same minute, matching the scheme in
                // RecordVideo.
                string fileName = "PIC" + DateTime.Now.ToString("yyyyMMdd_HHmm");
                if (File.Exists(Utils.screenshot_path + fileName + ".png"))
                {
                    int counter = 1;
                    while (File.Exists(Utils.screenshot_path + fileName + counter.ToString() + ".png"))
                    {
                        counter += 1;
                    }
                    fileName = fileName + counter.ToString() + ".png";
                }
                else
                {
                    fileName = fileName + ".png";
                }

                // The PNG is written to the screenshot folder, which LastScreenshot points to; in
                // the scene with build index 1 it is also saved where a save dialog says.
                File.WriteAllBytes(Utils.screenshot_path + fileName, bytes);
                if (SceneManager.GetActiveScene().buildIndex == 1)
				{
					FileBrowser.SetFilters(false, new FileBrowser.Filter[] { new FileBrowser.Filter("Image", ".png") });
					FileBrowser.SetDefaultFilter(".png");
					// The dialog returns at once, so the callback below runs before the user has
					// chosen; the same PNG bytes are written to the first chosen path later, or
					// not at all on cancel.
					FileBrowser.ShowSaveDialog((path) =>
					{
						File.WriteAllBytes(path[0], bytes);
					},
					() => {

						Debug.Log("Canceled");
					},
					FileBrowser.PickMode.Files, false, null, null, LanguageHandler.Instance.GetString("save"), LanguageHandler.Instance.GetString("save"), LanguageHandler.Instance.GetString("cancel"), "Pick folder");
				}

                // SharePicture and RemoveSharedPicture act on this path.
                Data.LastScreenshot = Utils.screenshot_path + fileName;
                callback(screenshot);
            }
            catch (Exception e)
            {
                // Any failure, such as a crop wider than the capture, passes null to the callback.
                Debug.LogError(e.Message);
                callback(null);
            }
        }

        /// <summary>
        /// Unsubscribing first stops further errors from the same player from opening more windows.
        /// The flag that ends the prepare wait in ExtractFirstFrame is set only when the user
        /// accepts.
        /// </summary>
        private void VideoErrorReceived(VideoPlayer _videoPlayer, string _message)
        {
            _videoPlayer.errorReceived -= VideoErrorReceived;
            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_loading_check"), 
                delegate 
                {
                    Debug.LogError("error when loading video");
                    videoFailed = true;
                });
        }



        private void CorrectMaterials(GameObject _modelGo)
        {
            Renderer[] renderers = _modelGo.GetComponentsInChildren<Renderer>();
            List<Material> materialsInUse = new List<Material>();
            foreach (Renderer r in renderers)
            {
                for (int i = r.sharedMaterials.Length - 1; i >= 0; i--)
                {
                    if (r.sharedMaterials[i].shader.name == "Standard" && r.sharedMaterials[i].color.a > 0 
											&& r.sharedMaterials[i].color.a < 1 && r.sharedMaterials[i].mainTexture.name == "TriLibWhite") // transparent
                    {
                        Utils.ToTransparentMode(r.sharedMaterials[i]);
                    }

                }
            }         
		}
        /// <summary>
        /// Drops every listener still attached to the recording event when this component is
        /// destroyed.
        /// </summary>
        private void OnDestroy()
        {
            onFinished.RemoveAllListeners();
        }

		#region Experimental

        void CreateAnimationStates()
        {
        }

		#endregion
	}
}
