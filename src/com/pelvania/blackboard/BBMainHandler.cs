using easyar;
using RuntimeGizmos;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using com.pelvania.arvr;
using com.pelvania.blackboard.code;
using com.pelvania.common.data;
using com.pelvania.common.localization;
using com.pelvania.common.utils;

namespace com.pelvania.blackboard
{
	/// <summary>
	/// Main handler. It controls all the UI and the ElementLoader where 
	/// each Concept/Content is selected and loaded, the BBScene is saved (or changed) 
	/// and the Selection Script is activated.
	/// </summary>
	public class BBMainHandler : MainHandler
    {
        public BBViewHandler viewHandler;
        public View3DHandler view3DHandler;
        public SelectionHandler selectionHandler;
        public OptionsHandler optionsHandler;
        public TopToolsHandler topToolsHandler;
        public BottomToolsHandler bottomToolsHandler;
        public XYZPanelHandler xyzPanelHandler;
        public AnimationsPanelHandler animationsPanelHandler;
        public TalkPanelHandler talkPanelHandler;
        public FlexibleColorPicker colorPicker;
        public CodeHandler codeHandler;

        private ARVRSceneHandler arvrSceneHandler;
		private ElementLoader elementLoader;
		private SceneHelper sceneHelper;
		private TransformGizmo transformGizmo;
        private Selection3DHandler selection3DHandler;
        private DuplicatedConceptsHandler duplicatedConceptsHandler;

        private bool allMarkersSelected;
		private bool arPreview;
		private bool markerRepeated;
		private bool editing;

        // AVATAR
        private AvatarWebView avatarView;
        private Transform currentAvatar;

        // OPTIONAL
        private bool arFoundationCam;

        /// <summary> event Start </summary>
        private IEnumerator Start()
		{
			arvrSceneHandler = FindObjectOfType<ARVRSceneHandler>();
			elementLoader = GetComponent<ElementLoader>();
			sceneHelper = GetComponent<SceneHelper>();
			transformGizmo = FindObjectOfType<TransformGizmo>();
            selection3DHandler = FindObjectOfType<Selection3DHandler>();
            duplicatedConceptsHandler = FindObjectOfType<DuplicatedConceptsHandler>();
            avatarView = FindObjectOfType<AvatarWebView>(true);

            colorPicker.Initialize();

            #region Listeners

            // Choosing an item from the selection menu clears the gizmo targets.
            selectionHandler.onSelected.AddListener(delegate {
                transformGizmo.ClearTargets(true);
            });

            elementLoader.onElementLoaded.AddListener(delegate (GameObject go) {
                OnElementLoadingFinished(go);
            });

            elementLoader.onElementFailed.AddListener(delegate (int goID) {
                // An element that failed to load is removed from the data, and the selection menu
                // is refreshed only if that worked.
                if (sceneHelper.DeleteElementFromDDBB(goID.ToString()))
                    selectionHandler.UpdateSelectionSV();
            });

			elementLoader.onAvatarAudioLoaded.AddListener(delegate (int id) {
                OnAvatarAudioLoaded(id);
            });

            sceneHelper.onSceneLoaded.AddListener(delegate {
                CheckIfAllMarkersLoaded();
                StartCoroutine(codeHandler.EditScene());
            });

            view3DHandler.onMarkerSelected.AddListener(delegate {
                OnMarkerSelected();
            });

            view3DHandler.onMarkerRepeated.AddListener(delegate (bool _repeatedinScene) {
                // Marker-repeated events that fire while Start is rebuilding a saved scene are
                // ignored, so the stored far-layer elements are not deleted and loaded again.
                if (!editing)
                    StartCoroutine(OnMarkerRepeated(_repeatedinScene));
            });

            selection3DHandler.onNewTargetSelected.AddListener(delegate {
                StartCoroutine(OnNewTargetSelected());
            });

            selection3DHandler.onNoTargetSelected.AddListener(delegate {
                HideButtons();
            });

            colorPicker.onValueChanged.AddListener(delegate {
                SetColor();
            });

            avatarView.onAvatarCreated.AddListener(delegate {
                elementLoader.LoadCreatedAvatar();
            });

            #endregion Listeners

            // An id of -1 means a new scene; any other id means a saved scene is loaded for
            // editing.
            if (Data.CurrentScene.id != -1) //edit scene
            {
                // While this is true, marker-repeated events are ignored.
                editing = true;
                yield return StartCoroutine(sceneHelper.EditScene());
                // Runs only after EditScene has finished, because the marker concepts compared
                // there must already be loaded.
                AddToDuplicatedConceptsHandler();
                topToolsHandler.ShowDelete();
                optionsHandler.ActionsButton = true;
                editing = false;
            }
        }


        /// <summary> Update is called once per frame(only used for backbutton on Android) </summary>
        private void Update()
        {
            // Escape closes the topmost open panel first. Only when no panel is open does it go
            // back from the scene.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (avatarView.gameObject.activeSelf)
                {
                    avatarView.HideWebView();
                    Screen.orientation = Utils.screenOrientation;
                }
                else if (viewHandler.cameraPanel.activeSelf)
                    CancelPicture(false);
                else if (viewHandler.screenshotPanel.activeSelf)
                {
                    viewHandler.screenshotPanel.SetActive(false);
                    CancelPicture(true);
                }
                else if (viewHandler.videoPreviewPanel.activeSelf)
                {
                    viewHandler.videoPreviewPanel.SetActive(false);
                    CancelVideo();
                }
                else if (!viewHandler.videoNamePanel.activeSelf && !viewHandler.projNamePanel.activeSelf)
                {
                    if (viewHandler.audioPanel.activeSelf)
                    {
                        // The first child's third child is the close button of the audio panel.
                        viewHandler.audioPanel.transform.GetChild(0).GetChild(2).GetComponent<Button>().onClick.Invoke(); //close button  
                        CancelAudio();
                    }
                    else if (viewHandler.arvrPanel.activeSelf)
                        StopARVRPreview();
                    else
                        GoBack();
                }
            }
        }

        /// <summary> Called by the BACK button when the scene is untouched. </summary>
        public void GoBack()
        {
            // A save button that is not interactable means there are no unsaved changes, so the
            // editor can leave without asking.
            if (!topToolsHandler.save.interactable)
            {
                // A project that has scenes but an empty name asks for a name before going to the
                // projects scene.
                if (Data.CurrentProject.scenes != null && Data.CurrentProject.scenes.Length > 0 && Data.CurrentProject.name == "")
                    viewHandler.projNamePanel.SetActive(true);
                else
                    viewHandler.LoadProjectsScene();
            }
            else
            {
                ModalWindowHandler.Instance.ShowCancelOkWindowWithTwoButtons(LanguageHandler.Instance.GetString("warning"),
					LanguageHandler.Instance.GetString("message_save_before_quit"), delegate { },
                    delegate { SaveScene(true); },
                    delegate
                    {
                        if (Data.CurrentProject.scenes != null && Data.CurrentProject.scenes.Length > 0 && Data.CurrentProject.name == "")
                            viewHandler.projNamePanel.SetActive(true);
                        else
                            viewHandler.LoadProjectsScene();
                    },
					LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("save"), LanguageHandler.Instance.GetString("exit"));
            }
        }

        /// <summary> Changes the project name and goes to ProjectsScene </summary>
        public void SetProjNameAndGoBack(TMP_InputField _if)
        {
            Data.CurrentProject.name = _if.text;
            Data.SaveProjects();
            viewHandler.LoadProjectsScene();
        }

        /// <summary> Deletes and exits the scene </summary>
        public void DeleteScene()
        {
            ModalWindowHandler.Instance.ShowCancelOkWindow(LanguageHandler.Instance.GetString("warning"), LanguageHandler.Instance.GetString("message_delete_scene"),
                delegate { Debug.Log("canceled deleting scene"); },
                delegate
                {
                    // A new scene of the same type (id -1) and reloading the Blackboard scene makes
                    // Start treat it as new; the saved copy stays in the project as it was.
                    Data.CurrentScene = new com.pelvania.common.server.Scene() { type = Data.CurrentScene.type };
                    viewHandler.LoadScene(ViewHandler.SCENES.Blackboard);
                },
				"", LanguageHandler.Instance.GetString("delete"));
        }

        /// <summary> Saves the scene </summary>
        public void SaveScene(bool _andExit = false)
        {
            // The gizmo, selection and main panel are hidden first, so they do not appear in the
            // thumbnail.
            transformGizmo.ClearTargets(true);
            selectionHandler.OnUnselected();
            viewHandler.mainPanel.SetActive(false);
            viewHandler.ResetCameraView();
            // Aspect ratio 4 is set before the thumbnail is taken.
            MultimediaHelper.Instance.ChangeAspectRatio(4); //set aspect ratio to original
            StartCoroutine(MultimediaHelper.Instance.TakePicture(delegate (Texture2D texture)
            {
                if (texture == null)
                {
                    Debug.LogError("error taking the scene screenshot");
					ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_saving_scene"), delegate { });
                }
                else
                {
					ModalWindowHandler.Instance.ShowMessageWindow(LanguageHandler.Instance.GetString(""), LanguageHandler.Instance.GetString("message_saving_scene"));
                    // A scene with an id other than -1 is saved as an edit of an existing scene.
                    bool edit = (Data.CurrentScene.id == -1) ? false : true;
                    // The scene data is saved only if the thumbnail was saved.
                    if (elementLoader.SaveSceneThumbnail(texture))
                    {
                        if (sceneHelper.SaveScene(edit))
                        {
                            ModalWindowHandler.Instance.Finished = true;
                            if (_andExit)
                            {
                                if (Data.CurrentProject.scenes != null && Data.CurrentProject.scenes.Length > 0 && Data.CurrentProject.name == "")
                                    viewHandler.projNamePanel.SetActive(true);
                                else
                                    viewHandler.LoadProjectsScene();
                            }
                            else
                            {
                                viewHandler.mainPanel.SetActive(true);
                                topToolsHandler.HideAll();
                            }
                        }
                        else
                            ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_saving_scene"), delegate { });
                    }
                    else
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_saving_scene"), delegate { });
                }
            }));
        }

        /// <summary> Starts an AugmentedReality preview of the scene. </summary>
        public void PreviewAR(int _camIndex = 0)
        {
            transformGizmo.ClearTargets(true);
            viewHandler.ShowARVRPanel(true);
            view3DHandler.gameObject.SetActive(false);
            // Free unused assets before the AR session starts loading.
            Resources.UnloadUnusedAssets();

            List<GameObject> markers = new List<GameObject>();
            for (int i = 0; i < view3DHandler.MarkerCount; i++)
                markers.Add(view3DHandler.markers[i]);

            StartCoroutine(arvrSceneHandler.InitializeBBARScene(markers, _camIndex));
            arPreview = true;
        }

        /// <summary> Starts a Virtual Reality preview of the scene. </summary>
        public void PreviewVR()
        {
            transformGizmo.ClearTargets(true);
            viewHandler.ShowARVRPanel(false);
            view3DHandler.gameObject.SetActive(false);

            List<GameObject> markers = new List<GameObject>();
            for (int i = 0; i < view3DHandler.MarkerCount; i++)
                markers.Add(view3DHandler.markers[i]);

            StartCoroutine(arvrSceneHandler.InitializeBBVRScene(markers));
            arPreview = false;
        }

        /// <summary> Changes from back to front camera </summary>
        public void SwitchCamera()
        {
            if (Data.CurrentContentType == Data.ContentType.concept)
                arvrSceneHandler.easyARGO.GetComponent<EasyARVRHandler>().SwitchCamera(false, 1);
            else
                arvrSceneHandler.easyARGO.GetComponent<EasyARVRHandler>().SwitchCamera(false, -1);
        }


        #region AR COMPETION

        /// <summary> Changes from back to front camera </summary>
        public void SwitchARCamera()
        {
			// IF BBFOUNDATION --> BBEascARSurface
            if (Data.CurrentProject.type == 1 && arvrSceneHandler.ARTools == ARVRSceneHandler.ARVRTYPE.ARFoundation)
            {
                arvrSceneHandler.ResetARScene();
                arvrSceneHandler.ARTools = ARVRSceneHandler.ARVRTYPE.EasyARSurface;
                arFoundationCam = true; //optional
                PreviewAR(1);
            }
			// IF BBEASYSURFACE && LAST = BBFOUNDATION --> BBFOUNDATION
            else if (Data.CurrentProject.type == 1 && 
                arvrSceneHandler.ARTools != ARVRSceneHandler.ARVRTYPE.ARFoundation && arFoundationCam)
            {
                arvrSceneHandler.ResetARScene();
                arvrSceneHandler.ARTools = ARVRSceneHandler.ARVRTYPE.ARFoundation;
                PreviewAR(0);
            }
			// OTHERWISE
            else
            {
                arvrSceneHandler.easyARGO.GetComponent<EasyARVRHandler>().SwitchCamera(false, -1);
                if (Data.CurrentProject.type == 0)
                    arvrSceneHandler.easyARGO.GetComponent<EasyARVRHandler>().CheckAndMirrorTargets(true);
            }
        }
        #endregion



        /// <summary> Returns from the Augmented or Virtual Reality Scene. </summary>
        public void StopARVRPreview()
        {
            // Target mirroring is turned off before the scene is reset, so the next preview starts
            // without it.
            arvrSceneHandler.easyARGO.GetComponent<EasyARVRHandler>().CheckAndMirrorTargets(false);
            // arPreview tells which preview is active: PreviewAR sets it to true and PreviewVR to
            // false.
            if (arPreview)
                arvrSceneHandler.ResetARScene();
            else
                arvrSceneHandler.ResetVRScene();
            viewHandler.ShowMainPanel();
            view3DHandler.gameObject.SetActive(true);

            // OPTIONAL
            if (arFoundationCam)
            {
                // When leaving the preview, the AR tool goes back to ARFoundation if the preview
                // had switched away from it.
                arvrSceneHandler.ARTools = ARVRSceneHandler.ARVRTYPE.ARFoundation; //go back to arFoundationType
                arFoundationCam = false;
            }
        }


        #region Images

        /// <summary> Shows the preview window for taking a picture. </summary>
        public void MarkerPicture()
        {
			if(CheckMaxContentsReached())
                return;
            OnElementSelected();
            view3DHandler.gameObject.SetActive(false);
            arvrSceneHandler.ShowCameraForPictureOnBB();
            viewHandler.ShowPicturePanel();
            // Marker pictures are taken without horizontal flipping on either camera.
            arvrSceneHandler.easyARHandler.GetComponent<ARSession>().HorizontalFlipFront = ARSession.ARHorizontalFlipMode.None;
            arvrSceneHandler.easyARHandler.GetComponent<ARSession>().HorizontalFlipNormal = ARSession.ARHorizontalFlipMode.None;
        }

        /// <summary> Changes the resolution aspect ratio of the next texture to take. </summary>
        public void ChangeAspectRatio(int _val)
        {
            MultimediaHelper.Instance.ChangeAspectRatio(_val);
            viewHandler.ChangeAspectRatio();
        }

        /// <summary> Takes a picture and saves it. </summary>
        public void TakePicture()
        {
			StartCoroutine(MultimediaHelper.Instance.TakePicture(delegate(Texture2D screenshot)
            {
                viewHandler.screenshotPanel.SetActive(true);
                viewHandler.SetScreenshot(screenshot);
            }));
        }

        /// <summary> Called when accepting the screenshot picture. </summary>
        public void SavePicture()
        {
            elementLoader.SavePicture();
            arvrSceneHandler.ResetARScene();
            viewHandler.ShowMainPanel();
            view3DHandler.gameObject.SetActive(true);
        }

        /// <summary> Called when cancelling the screenshot picture. </summary>
        public void CancelPicture(bool _picTaken)
        {
            if (_picTaken)
                viewHandler.ShowPicturePanel();
            else
            {
                arvrSceneHandler.ResetARScene();
                viewHandler.ShowMainPanel();
                DeletePreviousPictures();
                Data.LastScreenshot = "";
            }
            elementLoader.CancelLoading();
            view3DHandler.gameObject.SetActive(true);
        }

        /// <summary> Deletes previous images </summary>
        public void DeletePreviousPictures()
        {
            MultimediaHelper.Instance.DeletePreviousPictures();
        }

        /// <summary> Shows the preview window for loading a Marker picture. </summary>
        public void LoadMarker()
        {
			if(CheckMaxContentsReached())
                return;
            OnElementSelected();
            StartCoroutine(elementLoader.LoadMarkerCoroutine());
        }

        /// <summary> Shows the preview window for loading an Image picture. </summary>
        public void ImagePicture()
        {
			if(CheckMaxContentsReached())
                return;
            OnElementSelected();
            view3DHandler.gameObject.SetActive(false);
            arvrSceneHandler.ShowCameraForPictureOnBB();
            viewHandler.ShowPicturePanel();
            // For image pictures, the front camera flips the target and the normal camera does not
            // flip.
            arvrSceneHandler.easyARHandler.GetComponent<ARSession>().HorizontalFlipFront = ARSession.ARHorizontalFlipMode.Target;
            arvrSceneHandler.easyARHandler.GetComponent<ARSession>().HorizontalFlipNormal = ARSession.ARHorizontalFlipMode.None;
        }

        /// <summary> Shows the preview window for loading an Imagepicture. </summary>
        public void LoadImage()
        {
			if(CheckMaxContentsReached())
                return;
            OnElementSelected();
            StartCoroutine(elementLoader.LoadImageCoroutine());
        }

        #endregion Images

        #region Audios

        /// <summary> Shows the preview window for recording audios. </summary>
        public void AudioRecord()
        {
			if(CheckMaxContentsReached())
                return;
            OnElementSelected();
            viewHandler.audioPanel.SetActive(true);
        }

        /// <summary> Starts recording audio. </summary>
        public void StartAudioRecording()
        {
            if (Microphone.devices.Length == 0)
            {
                Debug.LogError("no microphones");
                return;
            }
            MultimediaHelper.Instance.StartRecordingAudio();
        }

        /// <summary> Stops recording audio. </summary>
        public void StopAudioRecording()
        {
            MultimediaHelper.Instance.StopRecordingAudio();
        }

        /// <summary> Listens to the audio recorded. </summary>
        public void ReplayAudio()
        {
            MultimediaHelper.Instance.ListenToRecordedAudio(viewHandler.audioPanel);
        }

        /// <summary> Stops listening the audio recorded. </summary>
        public void StopAudio()
        {
            MultimediaHelper.Instance.StopListeningToRecordedAudio(viewHandler.audioPanel);
        }

        /// <summary> Sets a name for the audio. </summary>
        public void SetAudioName(TMP_InputField _if)
        {
            _if.text = "REC-" + DateTime.Now.ToString("yyyyMMdd_HHmm");
        }

        /// <summary> Saves and closes the audio recording window. </summary>
        public void SaveAudio(TMP_InputField _if)
        {
            MultimediaHelper.Instance.SaveAudio(_if.text);
        }

        /// <summary> Cancels the audio recording, closes the window and deletes the audio. </summary>
        public void CancelAudio()
        {
            MultimediaHelper.Instance.CancelRecording();
            elementLoader.CancelLoading();
        }

        /// <summary> Shows the preview window for loading an audio. </summary>
        public void LoadAudio()
        {
			if(CheckMaxContentsReached())
                return;
            OnElementSelected();
            StartCoroutine(elementLoader.LoadAudioCoroutine());
        }

        #endregion Audios

        #region VIDEOS

        /// <summary> Shows the preview window for recording Videos. </summary>
        public void VideoRecord()
        {
			if(CheckMaxContentsReached())
                return;
            OnElementSelected();
            viewHandler.ShowVideoPanel();
            arvrSceneHandler.ShowCameraForPictureOnBB();
        }

        /// <summary> Starts recording a video. </summary>
        public void StartVideoRecording()
        {
            if (!MultimediaHelper.Instance.RecordVideo(false))
            {
                arvrSceneHandler.ResetARScene();
                viewHandler.stopButton.SetActive(false);
                viewHandler.ShowMainPanel();
                Debug.LogError("Recording Error: not ready \n");
            }
        }

        /// <summary> Stops recording the video. </summary>
        public void StopVideoRecording()
        {
            if(MultimediaHelper.Instance.StopVideoRecording() != "")
            {
                viewHandler.videoPreviewPanel.SetActive(true);
                MultimediaHelper.Instance.SetVideoPreview();
            }
            else
                ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("error"), LanguageHandler.Instance.GetString("error_video"), delegate { });
        }

        /// <summary> Sets a name for the video. </summary>
        public void SetVideoName(TMP_InputField _if)
        {
            _if.text = Path.GetFileNameWithoutExtension(Data.LastVideo);
        }

        /// <summary> Saves and closes the video recording window. </summary>
        public void SaveVideo(TMP_InputField _if)
        {
            string newName = _if.text;
            // An empty name keeps the recorded file's own name.
            if (newName == "")
                newName = Path.GetFileNameWithoutExtension(Data.LastVideo);
            string path = Path.GetFullPath(Path.GetDirectoryName(Data.LastVideo)) + "/" + newName + ".mp4";
            // File.Move throws an IOException if a file with that name already exists in the
            // folder, so a leftover recording of that name (the folder is emptied after each
            // save) is deleted first.
            if (!string.Equals(newName, Path.GetFileNameWithoutExtension(Data.LastVideo), StringComparison.OrdinalIgnoreCase))
                File.Delete(path);
            File.Move(Data.LastVideo, path);
            Data.LastVideo = path;
            elementLoader.SaveVideo();
            arvrSceneHandler.ResetARScene();
            viewHandler.ShowMainPanel();
        }

        /// <summary> Cancels the video recording, closes the window and deletes the video. </summary>
        public void CancelVideo()
        {
            arvrSceneHandler.ResetARScene();
            viewHandler.ShowMainPanel();
            DeletePreviousVideos();
            elementLoader.CancelLoading();
        }

        /// <summary> Deletes previous videos </summary>
        public void DeletePreviousVideos()
        {
            MultimediaHelper.Instance.DeletePreviousVideos();
        }

        /// <summary> Shows the preview window for loading a Video. </summary>
        public void LoadVideo()
        {
			if(CheckMaxContentsReached())
                return;
            OnElementSelected();
            StartCoroutine(elementLoader.LoadVideoCoroutine());
        }

        #endregion Videos

        #region Model

        /// <summary> Shows the preview window for loading a Model. </summary>
        public void LoadModel()
        {
			if(CheckMaxContentsReached())
                return;
            OnElementSelected();
            StartCoroutine(elementLoader.LoadModelCoroutine());
        }

        #endregion Model

        #region AVATAR

        /// <summary> Shows the preview window for creating an avatar. </summary>
        public void CreateAvatar()
        {
            if (CheckMaxContentsReached())
                return;
            OnElementSelected();
            viewHandler.avatarUrlPanel.SetActive(true);
        }

        /// <summary> Links to AVTAR_URL y. </summary>
        public void CreateAvatarFromWeb()
        {
            Application.OpenURL(Utils.ready_player_me);
        }

        /// <summary> Once we have pasted the URL. </summary>
        public void OnAvatarCreatedFromWeb(TMP_InputField _if)
        {
            // An empty URL is ignored.
            if (_if.text == "") return;

            ModalWindowHandler.Instance.ShowMessageWindow("", LanguageHandler.Instance.GetString("message_loading_model"));
            StartCoroutine(DownloadAvatarFromWeb(_if.text));
        }

        /// <summary> Shows the preview window for loading an Avatar. </summary>
        public void LoadAvatar()
        {
            if (CheckMaxContentsReached())
                return;
            OnElementSelected();
            elementLoader.LoadAvatarFromRPM();
        }

        #endregion AVATAR

        #region TALK_TO_AVATAR

        /// <summary> Shows the preview window for recording audios. </summary>
        public void AudioRecordForAvatar()
        {
            // The avatar is remembered because the selection changes while the audio loads.
            // OnAvatarAudioLoaded selects it again.
            currentAvatar = selection3DHandler.Target;
            Data.CurrentContentType = Data.ContentType.audio;
            elementLoader.IsAvatarAudio = true;
            talkPanelHandler.HidePanel();
            AudioRecord();
        }

        /// <summary> Shows the preview window for loading an audio. </summary>
        public void LoadAudioForAvatar()
        {
            currentAvatar = selection3DHandler.Target;
            Data.CurrentContentType = Data.ContentType.audio;
            elementLoader.IsAvatarAudio = true;
            talkPanelHandler.HidePanel();
            LoadAudio();
        }

        #endregion TALK_TO_AVATAR

        #region Elements
        #region load

        /// <summary> Loads an element and shows it in the current scene & creates the corresponding Concept in DDBB. </summary>
        public void LoadElement(GameObject _element)
        {
            if (CheckMaxContentsReached())
                return;

            if (Data.CurrentContentType == Data.ContentType.concept)
            {
                if (view3DHandler.CheckUsedConcepts(_element))
                    return;
            }
            OnElementSelected();
            StartCoroutine(view3DHandler.LoadElement(_element, delegate (GameObject go)
            {
                OnElementLoadingFinished(go, true);
            }));
        }

        /// <summary> Deletes the replica of a concept/content in the DDBB for saving new scenes when unsaved. </summary>
        public void DeleteElementFromDDBB(GameObject _element)
        {
			ModalWindowHandler.Instance.ShowCancelOkWindow(LanguageHandler.Instance.GetString("warning"), LanguageHandler.Instance.GetString("message_delete_element"),
                delegate { },
                delegate
				{
					if(sceneHelper.DeleteElementFromDDBB(_element.name))
						selectionHandler.UpdateSelectionSV();
					Resources.UnloadUnusedAssets();
				},
				LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("delete"));
        }

        /// <summary> Duplicates the selected (Target) element </summary>
        public void Duplicate()
        {
            GameObject target = selection3DHandler.Target.gameObject;
            Transform go = view3DHandler.DuplicateElement(selection3DHandler.Target);
            transformGizmo.ClearTargets(true);
            transformGizmo.AddTarget(go);
            codeHandler.DuplicateElement(go.gameObject, target);

            if (view3DHandler.isFar)
            {
                List<GameObject> markersArray = view3DHandler.GetDuplicatedFarGOs();
                if (markersArray.Count > 0)
                {
                    GameObject currentMarker = view3DHandler.CurrentMarker;
                    foreach (GameObject marker in markersArray)
                    {
                        // Each linked marker gets its own copy of the original target. The local
                        // transform is copied after parenting with worldPositionStays false, so
                        // the copy sits at the same spot on its own marker.
                        go = view3DHandler.DuplicateElement(target.transform); 
                        go.SetParent(marker.transform, false);
                        go.localPosition = target.transform.localPosition;
                        go.localRotation = target.transform.localRotation;
                        go.localScale = target.transform.localScale;

                        // Point CurrentMarker at the copy's marker while codeHandler and
                        // duplicatedConceptsHandler register the copy. The marker is the parent of
                        // the far-layer object.
                        view3DHandler.CurrentMarker = marker.transform.parent.gameObject;
                        codeHandler.OnElementAdded(go.gameObject, true, 0, true);
                        duplicatedConceptsHandler.AddElementToMarker(marker.transform.parent.gameObject, go.gameObject);
                    }
                    // Put back the marker that was selected before the copies were made.
                    view3DHandler.CurrentMarker = currentMarker;
                }
            }
            topToolsHandler.ShowSave();
        }

        /// <summary> Mirrors the selected (Target) element </summary>
        public void Mirror(int _axis)
        {
            Vector3 localScale = selection3DHandler.Target.GetComponent<ElementDataHandler>().ScaleXYZ;
            switch (_axis)
            {
                case 0: //x
                    // Mirroring negates one axis of the scale, so mirroring the same axis twice
                    // gives the original scale back. Any other axis value changes nothing.
                    localScale.x = -localScale.x;
                    break;
                case 1: //y
                    localScale.y = -localScale.y;
                    break;
                case 2: //z
                    localScale.z = -localScale.z;
                    break;
            }
            selection3DHandler.Target.GetComponent<ElementDataHandler>().ScaleXYZ = localScale;
            topToolsHandler.ShowSave();
        }

        /// <summary> Deletes the selected element </summary>
        public void DeleteElement()
        {
            GameObject target = selection3DHandler.Target.gameObject;
            transformGizmo.ClearTargets(true);
            codeHandler.OnElementDeleted(target);

            if (view3DHandler.isFar && !markerRepeated)
            {
                List<GameObject> markersArray = view3DHandler.GetDuplicatedFarGOs();
                if (markersArray.Count > 0)
                {
                    GameObject currentMarker = view3DHandler.CurrentMarker;
                    // Position of the target among the far-layer elements. Each linked marker is
                    // expected to hold its copies in the same child order, so the same index finds
                    // the matching copy there.
                    int index = new List<ElementDataHandler>(view3DHandler.FarClose.GetComponentsInChildren<ElementDataHandler>()).IndexOf(target.GetComponent<ElementDataHandler>());
                    foreach (GameObject marker in markersArray)
                    {                        
                        // GetChild(index) throws if a linked marker holds fewer children than the
                        // current far layer.
                        GameObject go = marker.transform.GetChild(index).gameObject;
                        // CurrentMarker and the far layer are switched to each linked marker so
                        // codeHandler deletes the copy in that marker's context.
                        view3DHandler.CurrentMarker = marker.transform.parent.gameObject;
                        view3DHandler.SwitchFarClose(true);
                        codeHandler.OnElementDeleted(go);
                        DestroyImmediate(go);
                    }
                    // Put the marker and far layer back as they were before the loop, so the user
                    // keeps working on the marker they had selected.
                    view3DHandler.CurrentMarker = currentMarker;
                    view3DHandler.SwitchFarClose(true);
                }
            }

            DestroyImmediate(target);
            if (!CheckElementsInScene())
                topToolsHandler.HideAll();
            else
                Resources.UnloadUnusedAssets();
        }
        #endregion load

        #region Toggles
        /// <summary> Changes the looping for videos and audios. </summary>
        public void SetLoop(GameObject _button)
        {
            // The active state of the button's first child is the toggle state: when it is shown,
            // looping is turned on.
            if (_button.transform.GetChild(0).gameObject.activeSelf)
            {
                if (Data.CurrentContentType == Data.ContentType.audio)
                    selection3DHandler.Target.GetComponent<AudioDataHandler>().Loop = true;
                else if (Data.CurrentContentType == Data.ContentType.video)
                    selection3DHandler.Target.GetComponent<VideoDataHandler>().Loop = true;
                bottomToolsHandler.ShowLoop(true);
            }

            else
            {
                if (Data.CurrentContentType == Data.ContentType.audio)
                    selection3DHandler.Target.GetComponent<AudioDataHandler>().Loop = false;
                else if (Data.CurrentContentType == Data.ContentType.video)
                    selection3DHandler.Target.GetComponent<VideoDataHandler>().Loop = false;
                bottomToolsHandler.ShowLoop(false);
            }
            topToolsHandler.ShowSave();
        }

        /// <summary> Changes the looping for avatars animations and audios </summary>
        public void SetLoopAvatar(Toggle _toggle)
        {
            if (_toggle.name == "LoopAnim_t")
                selection3DHandler.Target.GetComponent<AvatarDataHandler>().LoopAnimations = _toggle.isOn;
            else // LoopAudio_t
                selection3DHandler.Target.GetComponent<AvatarDataHandler>().LoopAudios = _toggle.isOn;
            topToolsHandler.ShowSave();
        }

        /// <summary> Changes the play/paused for an element </summary>
        public void SetPlayPause(GameObject _button)
        {
            // Same rule as SetLoop: when the first child is shown, the element is started.
            if (_button.transform.GetChild(0).gameObject.activeSelf)
            {
                if (Data.CurrentContentType == Data.ContentType.audio)
                {
                    AudioSource audio = selection3DHandler.Target.GetComponent<AudioSource>();
                    audio.Play();
                    if (!selection3DHandler.Target.GetComponent<AudioDataHandler>().Loop)
                        StartCoroutine(WaitUntilAudioFinishes(audio));
                }
                else if (Data.CurrentContentType == Data.ContentType.video)
                {
                    VideoPlayer video = selection3DHandler.Target.GetComponent<VideoPlayer>();
                    // Video always restarts from the first frame. The stop branch only pauses the
                    // video.
                    video.frame = 0;
                    video.Play();
                    if (!selection3DHandler.Target.GetComponent<VideoDataHandler>().Loop)
                        StartCoroutine(WaitUntilVideoFinishes(video));
                }
                bottomToolsHandler.ShowPlayStop(false);
            }
            else
            {
                if (Data.CurrentContentType == Data.ContentType.audio)
                    selection3DHandler.Target.GetComponent<AudioSource>().Stop();
                else if (Data.CurrentContentType == Data.ContentType.video)
                    selection3DHandler.Target.GetComponent<VideoPlayer>().Pause();
                bottomToolsHandler.ShowPlayStop(true);
            }
            topToolsHandler.ShowSave();
        }

        #endregion Toggles

        #region bottomPanels
        /// <summary> Shows/hides the text panel when the element is a text. </summary>
        public void ShowHideTextPanel()
        {
            xyzPanelHandler.OnUnselected();
            bottomToolsHandler.ShowHideTextPanel(selection3DHandler.Target.GetComponent<TextDataHandler>().Text);
        }

        /// <summary> Shows/hides the size panel. </summary>
        public void ShowHideSizePanel()
        {
            xyzPanelHandler.OnUnselected();
            bottomToolsHandler.ShowHideSizePanel(selection3DHandler.Target.gameObject);
        }

        /// <summary> Shows the animations panel when the element is an avatar. </summary>
        public void ShowAnimationsPanel()
        {
            xyzPanelHandler.OnUnselected();
            animationsPanelHandler.ShowAnimations(selection3DHandler.Target);
        }

        /// <summary> Shows the talking panel when the element is an avatar. </summary>
        public void ShowTalkPanel()
        {
            xyzPanelHandler.OnUnselected();
            talkPanelHandler.ShowAudioFiles(selection3DHandler.Target);
        }
        #endregion bottomPanels

        #region OptionsAndSize

        /// <summary> Called when selecting an avatar animation </summary>
        public void OnAnimationClicked(GameObject _button)
        {
            animationsPanelHandler.OnAnimationClicked(_button);
            topToolsHandler.ShowSave();
        }

        /// <summary> Called when selecting an avatar audio </summary>
        public void OnAudioClicked(GameObject _button)
        {
            talkPanelHandler.OnAudioClicked(_button);
            topToolsHandler.ShowSave();
        }

        #region TextOptions
        /// <summary> Called when writing a text while the user is writing. </summary>
        public void OnWritingText(TMP_InputField _if)
        {
            selection3DHandler.Target.GetComponent<TextDataHandler>().Text = _if.text;
            StartCoroutine(WaitAndAdjustText());
            codeHandler.ChangeText(selection3DHandler.Target.gameObject);
        }

        /// <summary> Called when writing a text and the inputField is deselected. </summary>
        public void OnWritingTextEnd(TMP_InputField _if)
        {
            selection3DHandler.Target.GetComponent<TextDataHandler>().Text = _if.text;
            StartCoroutine(WaitAndAdjustText());
            if (_if.text == "")
                selection3DHandler.Target.GetComponent<TextDataHandler>().Text = LanguageHandler.Instance.GetString("font_text");
            codeHandler.ChangeText(selection3DHandler.Target.gameObject);
            topToolsHandler.ShowSave();
        }

        #endregion TextOptions

        #region Size options

        public void ScaleSizeUp(TMP_InputField _if)
        {
            float size;
            if (float.TryParse(_if.text, out size))
            {
                if (selection3DHandler.Target.GetComponent<TextDataHandler>() != null)
                {
                    size += 1;
                    _if.text = size.ToString();
                }
                else if (selection3DHandler.Target.GetComponent<ModelDataHandler>() != null)
                {
                    size += 0.1f;
                    // Model sizes are shown with two decimals, for example 1.10.
                    _if.text = size.ToString("F2");
                }
            }
            topToolsHandler.ShowSave();
        }

        /// <summary> Reduces the size of the speciffic element that is being manipulated. </summary>
        public void ScaleSizeDown(TMP_InputField _if)
        {
            float size;
            if (float.TryParse(_if.text, out size))
            {
                if (selection3DHandler.Target.GetComponent<TextDataHandler>() != null)
                {
                    size -= 1;
                    // Text size does not go below 1. For example, 1 minus 1 gives 0, which is set
                    // back to 1.
                    if (size == 0)
                        size = 1;
                    _if.text = size.ToString();
                }
                else if (selection3DHandler.Target.GetComponent<ModelDataHandler>() != null)
                {
                    size -= 0.1f;
                    // Model size is kept above 0. For example, 0.1 minus 0.1 gives at most 0,
                    // which is set back to 0.1.
                    if (size <= 0)
                        size = 0.1f;
                    _if.text = size.ToString("F2");
                }
            }
            topToolsHandler.ShowSave();
        }

        /// <summary> Sets the size of the speciffic element that is being manipulated by writing a value on the sizeInputField. </summary>
        public void SetSize(TMP_InputField _if)
        {
            float size;
            if (float.TryParse(_if.text, out size))
            {
                if (selection3DHandler.Target.GetComponent<TextDataHandler>() != null)
                    selection3DHandler.Target.GetComponent<TextDataHandler>().FontSize = Mathf.CeilToInt(size);
                else if (selection3DHandler.Target.GetComponent<ModelDataHandler>() != null)
                {
                    // A size of 0 or less is ignored, because it would flatten or flip the model.
                    if (size <= 0) return;
                    Vector3 newScale = selection3DHandler.Target.GetComponent<ModelDataHandler>().ScaleXYZ;
                    // Only the Y scale changes, as a multiple of the original Y. For example, size
                    // 2 with originalScale.y 0.5 gives y = 1.
                    newScale.y = (size * selection3DHandler.Target.GetComponent<ModelDataHandler>().originalScale.y);
                    selection3DHandler.Target.GetComponent<ModelDataHandler>().ScaleXYZ = newScale;
                }
            }
            topToolsHandler.ShowSave();
        }

        /// <summary> Sets the size of the speciffic element that is being manipulated by writing a value on the sizeInputField when ended. </summary>
        public void SetSizeFinal(TMP_InputField _if)
        {
            SetSize(_if);
            float size;
            // SetSize has already used the typed value. Afterwards, a value of 0 or less is shown
            // as 1 in the field.
            if (float.TryParse(_if.text, out size))
                if(size <= 0)
                    _if.text = "1";
            topToolsHandler.ShowSave();
        }
        #endregion Textsizes

        #region FontStyles
        /// <summary> Sets if the text is bold. </summary>
        public void SetBold()
        {
            // Each call switches bold between on and off.
            selection3DHandler.Target.GetComponent<TextDataHandler>().Bold = !selection3DHandler.Target.GetComponent<TextDataHandler>().Bold;
            topToolsHandler.ShowSave();
        }

        /// <summary> Sets if the text is italic. </summary>
        public void SetItalic()
        {
            selection3DHandler.Target.GetComponent<TextDataHandler>().Italic = !selection3DHandler.Target.GetComponent<TextDataHandler>().Italic;
            topToolsHandler.ShowSave();
        }

        /// <summary> Sets if the text is underlined. </summary>
        public void SetUnderline()
        {
            selection3DHandler.Target.GetComponent<TextDataHandler>().Underline = !selection3DHandler.Target.GetComponent<TextDataHandler>().Underline;
            topToolsHandler.ShowSave();
        }

        /// <summary> Sets the alignment of the text. </summary>
        public void SetFontAlignment(int _align)
        {
            TextDataHandler textDataHandler = selection3DHandler.Target.GetComponent<TextDataHandler>();
            switch (_align)
            {
                case 0:
                    textDataHandler.Alignment = TMPro.TextAlignmentOptions.Left;
                    break;
                case 1:
                    textDataHandler.Alignment = TMPro.TextAlignmentOptions.Center;
                    break;
                case 2:
                    textDataHandler.Alignment = TMPro.TextAlignmentOptions.Right;
                    break;
                case 3:
                    textDataHandler.Alignment = TMPro.TextAlignmentOptions.Justified;
                    break;
            }
            StartCoroutine(WaitAndAdjustText());
            topToolsHandler.ShowSave();
        }

        #endregion FontStyles

        #region ColorOptions

        /// <summary> Shows/hides the ColorPicker panel. </summary>
        public void ShowHideColorPicker(GameObject _picker)
        {
            xyzPanelHandler.OnUnselected();
            if (selection3DHandler.Target.GetComponent<TextDataHandler>() != null)
                bottomToolsHandler.ShowHideColorPicker(selection3DHandler.Target.GetComponent<TextDataHandler>().FontColor);
            else
                bottomToolsHandler.ShowHideColorPicker(selection3DHandler.Target.GetComponentInChildren<Renderer>().material.color);
        }

        /// <summary> Sets the color of the text when changed </summary>
        public void SetColor()
        {
            if (selection3DHandler.Target.GetComponent<TextDataHandler>() != null)
                selection3DHandler.Target.GetComponent<TextDataHandler>().FontColor = colorPicker.color;
            else
                selection3DHandler.Target.GetComponentInChildren<Renderer>().material.color = colorPicker.color;
            topToolsHandler.ShowSave();
        }
        #endregion ColorOptions

        #region Others
        /// <summary> Sets if the element is in the near or far layer. </summary>
        public void SwitchFarClose(bool _isFar)
        {
            view3DHandler.SwitchFarClose(_isFar);
            viewHandler.SwitchFarClose(_isFar);
            transformGizmo.ClearTargets(true);
        }

        /// <summary> Sets if the user is moving or scaling an element </summary>
        public void SwitchMoveScale()
        {
            optionsHandler.SwitchMoveScale();
            // Toggles the gizmo between all transform modes and scale only.
            if (transformGizmo.transformType == TransformType.All)
                transformGizmo.transformType = TransformType.Scale;
            else
                transformGizmo.transformType = TransformType.All;
        }

        #endregion Others

        #endregion OptionsAndSize
        #endregion Elements


        #region auxiliar methods

        /// <summary> Called when an element has been selected (pre loaded) </summary>
        private void OnElementSelected()
        {
            transformGizmo.ClearTargets(true);
            // With more than one marker, the UI stays disabled until a marker is chosen.
            // OnMarkerSelected turns it back on.
            if (view3DHandler.MarkerCount > 1)
                viewHandler.DisableUIElements();
        }

        /// <summary> Shows the save button when all the markers have a content loaded (as marker) </summary>
        private bool CheckIfAllMarkersLoaded()
        {
            // Cleared first, so the flag only stays true when this check passes.
            allMarkersSelected = false;
            switch (Data.CurrentScene.type)
            {
                case (int)Data.SceneType.Simple:
                case (int)Data.SceneType.Camera:
                    // Each scene type needs a set number of markers: one for Simple and Camera,
                    // and two, three or four for the Interaction types. MarkersInScene must have
                    // at least that many entries.
                    if (view3DHandler.MarkersInScene[0])
                    {
                        selectionHandler.AllMarkersSelected();
                        allMarkersSelected = true;
                        return true;
                    }
                    break;
                case (int)Data.SceneType.Interaction2:
                    if (view3DHandler.MarkersInScene[0] && view3DHandler.MarkersInScene[1])
                    {
                        selectionHandler.AllMarkersSelected();
                        allMarkersSelected = true;
                        return true;
                    }
                    break;
                case (int)Data.SceneType.Interaction3:
                    if (view3DHandler.MarkersInScene[0] && view3DHandler.MarkersInScene[1] && view3DHandler.MarkersInScene[2])
                    {
                        selectionHandler.AllMarkersSelected();
                        allMarkersSelected = true;
                        return true;
                    }
                    break;
                case (int)Data.SceneType.Interaction4:
                    if (view3DHandler.MarkersInScene[0] && view3DHandler.MarkersInScene[1] && view3DHandler.MarkersInScene[2] && view3DHandler.MarkersInScene[3])
                    {
                        selectionHandler.AllMarkersSelected();
                        allMarkersSelected = true;
                        return true;
                    }
                    break;
            }
            return false;
        }

        /// <summary> Checks if there are elements in the scene. </summary>
        private bool CheckElementsInScene()
        {
            switch (Data.CurrentScene.type)
            {
                case (int)Data.SceneType.Simple:
                    // Child 0 and child 1 of a marker are its two element layers.
                    if (view3DHandler.markers[0].transform.GetChild(0).childCount > 0)
                        return true;
                    break;
                case (int)Data.SceneType.Camera:
                    // Camera scenes count as having elements only when both layers of marker 0
                    // hold children; the Interaction types need any single layer.
                    if (view3DHandler.markers[0].transform.GetChild(0).childCount > 0 && view3DHandler.markers[0].transform.GetChild(1).childCount > 0)
                        return true;
                    break;
                case (int)Data.SceneType.Interaction2:
                    if (view3DHandler.markers[0].transform.GetChild(0).childCount > 0 || view3DHandler.markers[0].transform.GetChild(1).childCount > 0 ||
                        view3DHandler.markers[1].transform.GetChild(0).childCount > 0 || view3DHandler.markers[1].transform.GetChild(1).childCount > 0)
                        return true;
                    break;
                case (int)Data.SceneType.Interaction3:
                    if (view3DHandler.markers[0].transform.GetChild(0).childCount > 0 || view3DHandler.markers[0].transform.GetChild(1).childCount > 0 ||
                        view3DHandler.markers[1].transform.GetChild(0).childCount > 0 || view3DHandler.markers[1].transform.GetChild(1).childCount > 0 ||
                        view3DHandler.markers[2].transform.GetChild(0).childCount > 0 || view3DHandler.markers[2].transform.GetChild(1).childCount > 0)
                        return true;
                    break;
                case (int)Data.SceneType.Interaction4:
                    if (view3DHandler.markers[0].transform.GetChild(0).childCount > 0 || view3DHandler.markers[0].transform.GetChild(1).childCount > 0 ||
                        view3DHandler.markers[1].transform.GetChild(0).childCount > 0 || view3DHandler.markers[1].transform.GetChild(1).childCount > 0 ||
                        view3DHandler.markers[2].transform.GetChild(0).childCount > 0 || view3DHandler.markers[2].transform.GetChild(1).childCount > 0 ||
                        view3DHandler.markers[3].transform.GetChild(0).childCount > 0 || view3DHandler.markers[3].transform.GetChild(1).childCount > 0)
                        return true;
                    break;
                case (int)Data.SceneType.Surface:
                    if (view3DHandler.markers[0].transform.GetChild(0).childCount > 0)
                        return true;
                    break;
            }
            return false;
        }

        /// <summary> Called when the loading process of an element (concept or content) has finished and it exists. </summary>
        private void OnElementLoadingFinished(GameObject _go, bool _isInDDBB = false)
        {
            // A null element means the load produced nothing, so no UI is changed.
            if (_go == null) return;
            ModalWindowHandler.Instance.Finished = true;
            // Elements that already exist in the data are already in the selection menu.
            if (!_isInDDBB)
                selectionHandler.UpdateSelectionSV();   //add it to selection menu
			// Only contents get default settings; concepts keep their own.
			if(Data.CurrentContentType != Data.ContentType.concept)
				_go.GetComponent<ElementDataHandler>().Initialize(); //set default params
			transformGizmo.ClearTargets(true);
			transformGizmo.AddTarget(_go.transform); //add it to Target attribute
			topToolsHandler.ShowDelete();
			if (CheckElementsInScene())
				topToolsHandler.ShowAll();

			codeHandler.OnElementAdded(_go, true, 0, true);

			// DUPLICATE CONCEPT //
			if (Data.CurrentContentType != Data.ContentType.concept && view3DHandler.isFar && !markerRepeated)
			{
				List<GameObject> markersArray = view3DHandler.GetDuplicatedFarGOs();
				if (markersArray.Count > 0)
				{
					// The gizmo is cleared while copies are made and then given the new element
					// again, so the selection stays on the element the user loaded.
					transformGizmo.ClearTargets(true);
					GameObject currentMarker = view3DHandler.CurrentMarker;
					foreach (GameObject marker in markersArray)
					{
						// Same copying as in Duplicate: one copy per linked far layer, parented
						// without keeping world position, then given the original's local
						// transform.
						Transform go = view3DHandler.DuplicateElement(_go.transform);
						go.SetParent(marker.transform, false);
						go.localPosition = _go.transform.localPosition;
						go.localRotation = _go.transform.localRotation;
						go.localScale = _go.transform.localScale;

						view3DHandler.CurrentMarker = marker.transform.parent.gameObject;
						view3DHandler.SwitchFarClose(true);
						codeHandler.OnElementAdded(go.gameObject, true, 0, true);
						duplicatedConceptsHandler.AddElementToMarker(marker.transform.parent.gameObject, go.gameObject);
					}
					view3DHandler.CurrentMarker = currentMarker;
					transformGizmo.AddTarget(_go.transform);
				}
			}

			if (Data.CurrentContentType == Data.ContentType.concept)
			{
				// CHECK ACTIONS //
				if (!allMarkersSelected)
					CheckIfAllMarkersLoaded();
			}
		}

        /// <summary> Called when an element has been created but with other target. </summary>
        private IEnumerator OnNewTargetSelected()
        {
            string type = FilesHelper.GetType(selection3DHandler.Target.name);
            // GIF files are handled as image content.
            if (type == "gif") type = "image";
            // Enum.Parse throws an ArgumentException if the type taken from the name is not a
            // ContentType name.
            Data.CurrentContentType = (Data.ContentType)Enum.Parse(typeof(Data.ContentType), type);
            selectionHandler.OnUnselected();
            if (Data.CurrentContentType == Data.ContentType.video)
            {
                // Wait until the VideoPlayer is prepared, so the isPlaying check below sees its
                // real state.
                while (!selection3DHandler.Target.GetComponent<VideoPlayer>().isPrepared)
                    yield return null;
            }
            // Non-looping media that is already playing gets a watcher, so the Play button comes
            // back when playback ends. Looping media never ends, so it needs none.
            if (Data.CurrentContentType == Data.ContentType.audio && selection3DHandler.Target.GetComponent<AudioSource>().isPlaying && !selection3DHandler.Target.GetComponent<AudioDataHandler>().Loop)
                StartCoroutine(WaitUntilAudioFinishes(selection3DHandler.Target.GetComponent<AudioSource>()));
            else if (Data.CurrentContentType == Data.ContentType.video && selection3DHandler.Target.GetComponent<VideoPlayer>().isPlaying && !selection3DHandler.Target.GetComponent<VideoDataHandler>().Loop)
                StartCoroutine(WaitUntilVideoFinishes(selection3DHandler.Target.GetComponent<VideoPlayer>()));
            ShowButtons(selection3DHandler.Target.gameObject);

            // SEARCH CURRENT MARKER //
            // An element sits in its marker's far or close layer; a concept plane is the marker's own child.
            view3DHandler.CurrentMarker = Data.CurrentContentType == Data.ContentType.concept ? selection3DHandler.Target.parent.gameObject : selection3DHandler.Target.parent.parent.gameObject;
            topToolsHandler.ShowSave();
        }


        /// <summary> Called when we want to download an Avatar link from Ready Player Me </summary>
        private IEnumerator DownloadAvatarFromWeb(string _url)
        {
            // The avatar is loaded only after the download coroutine has finished.
            yield return StartCoroutine(MultimediaHelper.Instance.DownloadAvatarFromReadyPlayerMe(_url));
            elementLoader.LoadCreatedAvatar();  //"downloaded"
        }

        /// <summary> Called when the audio has been loaded by the avatarDataHandler </summary>
        private void OnAvatarAudioLoaded(int _id)
        {
            // Ends the avatar-audio mode set in AudioRecordForAvatar and LoadAudioForAvatar, and
            // selects the remembered avatar again.
            elementLoader.IsAvatarAudio = false;
            Data.CurrentContentType = Data.ContentType.avatar;
            selection3DHandler.Target = currentAvatar;
            talkPanelHandler.ShowAudioFiles(selection3DHandler.Target);
            talkPanelHandler.SelectAudio(_id);
        }

        /// <summary> Shows the buttons when a new target is selected </summary>
        private void ShowButtons(GameObject _go)
        {
            if (_go == null) return;
            bottomToolsHandler.ShowToolButtons(_go);
            optionsHandler.ShowButtons();
        }

        /// <summary> Hides the buttons when a target is unselected </summary>
        private void HideButtons()
        {
            optionsHandler.ResetButtons();
            bottomToolsHandler.ResetButtons();
            xyzPanelHandler.OnUnselected(); // hide xyz panel in the selection panel
        }

        /// <summary> Called when a marker has been "read" by the camera </summary>
        private void OnMarkerSelected()
        {
            viewHandler.EnableUIElements();
        }

        /// <summary> Called when a Marker has been read for the first time or repeated. Copy the elements in the near or far layer. </summary>
        private IEnumerator OnMarkerRepeated(bool _repeatedinScene)
        {
            // While this flag is set, DeleteElement and OnElementLoadingFinished skip copying
            // changes to the linked far layers, so clearing and reloading this marker's layer does
            // not spread to the other markers.
            markerRepeated = true;
            Transform currentOddLayer = view3DHandler.CurrentFar.transform;
            //Destroy previous encodings
            for (int i = currentOddLayer.childCount - 1; i >= 0; i--)
            {   
                transformGizmo.ClearTargets(true);
                transformGizmo.AddTarget(currentOddLayer.GetChild(i));
                DeleteElement();
            }

            // The concept id is taken from the concept object's name.
            int id = FilesHelper.GetID(view3DHandler.CurrentConcept.name);
            //Load new Conceptcontents
            GameObject currentFarClose = view3DHandler.FarClose;
            // The far layer is forced on so new contents go into it.
            view3DHandler.SwitchFarClose(true);

            if (_repeatedinScene) //encoding already in scene as another marker
            {
                // Keep the content type so it can be restored after the copying below, which may
                // change it.
                Data.ContentType currentContent = Data.CurrentContentType;
                for (int j = 0; j < view3DHandler.MarkerCount; j++)
                {
                    // Look for another marker with the same concept, skipping the current marker,
                    // and copy its child-0 elements into the current far layer.
                    if (view3DHandler.markers[j].transform.GetChild(2).gameObject.name == view3DHandler.CurrentConcept.name && j != view3DHandler.GetCurrentMarkerIndex())
                    {
                        foreach (Transform go in view3DHandler.markers[j].transform.GetChild(0))
                        {
                            Transform localGo = view3DHandler.DuplicateElement(go); 
                            localGo.SetParent(view3DHandler.FarClose.transform, false);
                            localGo.localPosition = go.localPosition;
                            localGo.localRotation = go.localRotation;
                            localGo.localScale = go.localScale;

                            transformGizmo.ClearTargets(true);
                            transformGizmo.AddTarget(localGo);
                            codeHandler.DuplicateElement(localGo.gameObject, go.gameObject);
                        }
                        // Wait one frame so the new copies are in place before the two markers are
                        // linked.
                        yield return null;
                        duplicatedConceptsHandler.AddDuplicatedMarker(view3DHandler.markers[j], view3DHandler.CurrentMarker);
                        Data.CurrentContentType = currentContent;
                        break;
                    }
                }
            }
            else //encoding not in scene
            {
                // The concept is not used by any other marker, so its stored contents are loaded
                // from the data by concept id.
                yield return StartCoroutine(sceneHelper.LoadContentsForConceptID(id));
                codeHandler.AddElements();
                Data.CurrentContentType = Data.ContentType.concept;
            }
            // Switch back to the near layer only if the user was on it before. The far layer was
            // forced on above.
            if (currentFarClose != view3DHandler.FarClose) //small optimization for not calling actions in two faces
                view3DHandler.SwitchFarClose(false);

            // SHOW SAVE BUTTON
            if (allMarkersSelected && CheckElementsInScene())
            {
                topToolsHandler.ShowAll();
                // Set a content type other than concept, so later loads are not handled as marker
                // concepts.
                Data.CurrentContentType = Data.ContentType.image; //a content other than a marker
            }
            // Clear the flag only after all loading has finished, so the elements added above are
            // not copied to other markers.
            markerRepeated = false;
        }

        /// <summary> When we are loading an scene for editing it, the Duplicated Elemnts are "saved" </summary>
        private void AddToDuplicatedConceptsHandler()
        {
            int index = 0;
            GameObject currentMarker = view3DHandler.CurrentMarker;
            // Only markers 0 to 2 need checking, because each is compared with the markers after
            // it. With at most 4 markers, marker 3 has nothing after it.
            for (; index < 3; index++) //markes before 3 (only 4 can be)
            {
                view3DHandler.CurrentMarker = view3DHandler.markers[index];
                for (int indexFor = index + 1; indexFor < view3DHandler.MarkerCount; indexFor++) //repeated names after index
                {
                    // Child 2 of a marker holds its concept. Two markers count as linked when
                    // their concept objects have the same name, and only the first later match is
                    // registered.
                    if (view3DHandler.markers[indexFor].transform.GetChild(2).gameObject.name == view3DHandler.CurrentConcept.name)
                    {
                        duplicatedConceptsHandler.AddDuplicatedMarker(view3DHandler.CurrentMarker, view3DHandler.markers[indexFor]);
                        break;
                    }
                }
            }
            // The loop changed CurrentMarker on purpose; put back the value it had before.
            view3DHandler.CurrentMarker = currentMarker; //reset to Start value     
        }

        /// <summary> Shows the PlayPause button when the audio finished </summary>
        private IEnumerator WaitUntilAudioFinishes(AudioSource _audio)
        {
            while (_audio != null && _audio.isPlaying) yield return null;
            if (_audio == null) yield break;
            // Reset the button only if the finished clip still belongs to the selected element, so
            // another element's controls are left alone.
            if (selection3DHandler.Target == _audio.gameObject.transform)
                bottomToolsHandler.ShowPlayStop(true);
        }

        /// <summary> Shows the PlayPause button when the video finished </summary>
        private IEnumerator WaitUntilVideoFinishes(VideoPlayer _video)
        {
            // Wait for preparation first; before that, isPlaying reads false and the loop would
            // end at once.
            while (!_video.isPrepared)  //avoid else
                yield return null;
            while (_video != null && _video.isPlaying) yield return null;
            if (_video == null) yield break;
            if (selection3DHandler.Target == _video.gameObject.transform)
                bottomToolsHandler.ShowPlayStop(true);
        }

        /// <summary> Adjust the element parent size after a frame </summary>
        private IEnumerator WaitAndAdjustText()
        {
            //not now, wait for the correct recalculation
            yield return null;
            selection3DHandler.FollowGO();            
        }

        /// <summary> Checks if the maximum amount of contents per scene has been reached </summary>
        private bool CheckMaxContentsReached()
        {
            view3DHandler.GetContentsInScene();
            return false;
        }
        #endregion auxiliar methods

    }

}// namespace
