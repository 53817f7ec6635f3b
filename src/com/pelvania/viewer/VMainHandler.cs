/*
 * Drives the viewer screen by routing UI actions to a shared AR/VR scene handler, a QR scanner, a
 * project importer and a multimedia helper, while tracking which project is built and in which
 * mode. AR and VR loads reuse the running scene when the same project is reopened in the same
 * mode. Otherwise they reset the previous scene and start a fresh initialization coroutine. QR
 * results arrive through a listener added in Awake and removed in OnDestroy, and lead to a
 * download and import. Start also deletes leftover PDF files and shared media from earlier runs.
 */
using System.Collections;
using SimpleFileBrowser;
using UnityEngine;
using UnityEngine.Video;
using com.pelvania.common.utils;
using com.pelvania.common.localization;
using com.pelvania.inventor;
using com.pelvania.arvr;
using com.pelvania.common.server;
using System.Collections.Generic;
using System.IO;
using System;

namespace com.pelvania.viewer {
	public class VMainHandler : MainHandler {
		public VViewHandler viewHandler;
        /// <summary>
        /// The project whose scene is currently built; it is compared by reference with
        /// Data.CurrentProject to choose between resuming tracking and rebuilding, and
        /// StartQRScanner sets it to null.
        /// </summary>
        Project lastLoaded;
        ARVRSceneHandler arvrSceneHandler;
        QRHandler qrHandler;
        /// <summary>
        /// -1 until a project is loaded, then 0 after an AR load and 1 after a VR load; it picks
        /// the reset method to call and gates the VR scene stepping.
        /// </summary>
        int arvr = -1;
        /// <summary>
        /// Set when SwitchARCamera leaves the ARFoundation backend for the front camera, so the
        /// next press switches back; only BackToMainMenu clears it.
        /// </summary>
        bool arFoundationCam=false;
        int camIndex = 0; //0 back, 1 front

        #region Messages
        void Awake() {
            // GameObject.Find returns null when no active object has this name, and the chained
            // GetComponent would then throw.
            arvrSceneHandler = GameObject.Find("ARVR Scene").GetComponent<ARVRSceneHandler>();
            qrHandler = arvrSceneHandler.GetComponent<QRHandler>();
            qrHandler.onQRFound.AddListener(DownloadProjectFromQR);
        }

		IEnumerator Start() {
            string pdfsToDelete = PlayerPrefs.GetString(Prefs.PPrefs_pdfsToDelete, "");

            if (pdfsToDelete != "") {
                // Entries are stored with a ';;' separator, so splitting on the ';' character
                // leaves empty entries between them; File.Exists rejects those and they are
                // skipped.
                string[] pdfs = pdfsToDelete.Split(';',';');
                pdfsToDelete = "";
                foreach(string url in pdfs) {
                    if (File.Exists(url)){
                        try {
                            File.Delete(url);
                        } catch (Exception e) {
                            Debug.LogError(e.Message);
                            // Files that still cannot be deleted are kept for the next start,
                            // while entries whose file no longer exists drop out of the list.
                            pdfsToDelete += url + ";;";
                        }
                    }
                }
                PlayerPrefs.SetString(Prefs.PPrefs_pdfsToDelete, pdfsToDelete);                
            }

            RemoveSharedPicture();
            RemoveSharedVideo();

            // The wait keeps the panels untouched until the view handler has initialized, and
            // clearing the flag makes the scanner open only once per request.
            if (Utils.showQRScan) {
				yield return new WaitUntil(() => { return viewHandler.initialized; });
				Utils.showQRScan = false;
				viewHandler.HideMainPanel();
				ModalWindowHandler.Instance.Finished = true;
				StartQRScanner();
			}
        }

        void OnDestroy() {
            // The QR handler lives on the persistent "ARVR Scene": a listener left there would
            // answer the scans of the next visit for this closed screen too.
            qrHandler.onQRFound.RemoveListener(DownloadProjectFromQR);
        }

		/// <summary>
		/// On Android the back button arrives as Escape.
		/// </summary>
		void Update() {
			if (Input.GetKeyDown(KeyCode.Escape)) {
				GoHome();
			}
		}
		#endregion

		public void GoToInventor() {
			ResetARVRScene();
			viewHandler.LoadScene(2);
		}

		public void GoHome() {
			ResetARVRScene();
			viewHandler.LoadScene(0);
		}

		public void SelectProject(GameObject _proj) {
			int id;
			// A name that does not parse leaves id at 0; if no project matches,
			// Data.CurrentProject keeps its previous value.
			int.TryParse(_proj.name, out id);
			foreach (Project p in Data.AllProjects.projects) {
				if (p.id == id) {
					Data.CurrentProject = p;
					break;
				}
			}
		}

        public void ResetARVRScene() {
            // With arvr still at -1 nothing is reset.
            if (arvr == 0)
                arvrSceneHandler.ResetARScene();

            if (arvr == 1)
                arvrSceneHandler.ResetVRScene();
        }
        public void BackToMainMenu() {
            StopTracking();
            // Leaving the viewer drops the front-camera detour, so the next AR load starts on the
            // back camera.
            arFoundationCam = false;
            camIndex = 0;
            viewHandler.HideARPanel();
            viewHandler.mainPanel.SetActive(true);
            viewHandler.EnableLastProject();
        }

        public void LoadARProject(bool _forceRedo = false) {
            // Type 0 projects first show a reminder. One choice starts the print coroutine and
            // then loads without waiting for it, the other loads directly.
            if (Data.CurrentProject.type == 0)  //AR
            {
                ModalWindowHandler.Instance.ShowCancelOkWindow(LanguageHandler.Instance.GetString("remember"), LanguageHandler.Instance.GetString("print_markers"), () =>
                {
                    PrintPDF();
                    LoadARProjectAfterPrinting(_forceRedo);
                }, () =>
                {
                    LoadARProjectAfterPrinting(_forceRedo);
                }, LanguageHandler.Instance.GetString("modal_print"), LanguageHandler.Instance.GetString("modal_continue"), ModalWindowHandler.WindowType.CancelOk);
            }
            else
                LoadARProjectAfterPrinting(_forceRedo);
        }

        void LoadARProjectAfterPrinting(bool _forceRedo = false) {
            viewHandler.HideMainPanel();
            viewHandler.ShowARPanel();

            // The ARFoundation backend is always rebuilt, so the resume path below never applies
            // to it.
            if (arvrSceneHandler.ARVRType == ARVRSceneHandler.ARVRTYPE.ARFoundation)
                _forceRedo = true;

            // Resume only when the same project object is already built in AR mode; for example,
            // reopening AR for the same project after BackToMainMenu just restarts tracking.
            if (!_forceRedo && lastLoaded == Data.CurrentProject && arvr==0) {
                StartTracking();
            }
            else {
                ModalWindowHandler.Instance.ShowMessageWindow(LanguageHandler.Instance.GetString(""), LanguageHandler.Instance.GetString("message_preparing_project"));
                arvrSceneHandler.easyARGO.GetComponent<EasyARVRHandler>().CheckAndMirrorTargets(false);
                // The previous scene is torn down in its own mode before arvr is overwritten,
                // because the choice of reset method depends on arvr.
                if (lastLoaded != null) {
                    if (arvr == 0)
                        arvrSceneHandler.ResetARScene();
                    else if (arvr == 1)
                        arvrSceneHandler.ResetVRScene();
                }
                arvr = 0;
                StartCoroutine(arvrSceneHandler.InitializeViewerARScene(camIndex));
                lastLoaded = Data.CurrentProject;
            }
        }

        public void LoadVRProject() {
            viewHandler.HideMainPanel();
            viewHandler.ShowVRPanel();

            // Unlike the AR path there is no forced rebuild here, so a VR scene built for the same
            // project is simply resumed.
            if (lastLoaded == Data.CurrentProject && arvr == 1) {
                StartTracking();
            }
            else {
                ModalWindowHandler.Instance.ShowMessageWindow(LanguageHandler.Instance.GetString(""), LanguageHandler.Instance.GetString("message_preparing_project"));
                arvrSceneHandler.easyARGO.GetComponent<EasyARVRHandler>().CheckAndMirrorTargets(false);
                if (lastLoaded != null) {
                    if (arvr == 0)
                        arvrSceneHandler.ResetARScene();
                    else if (arvr == 1)
                        arvrSceneHandler.ResetVRScene();
                }
                arvr = 1;
                StartCoroutine(arvrSceneHandler.InitializeViewerVRScene());
                lastLoaded = Data.CurrentProject;
            }
        }

        public void SwitchARCamera() {
            
            // For type 1 projects on ARFoundation, the backend is replaced with the surface
            // tracker on the front camera and the project is rebuilt.
            if (Data.CurrentProject.type==1 && arvrSceneHandler.ARTools == ARVRSceneHandler.ARVRTYPE.ARFoundation) {
                StopTracking();
                arvrSceneHandler.ARTools = ARVRSceneHandler.ARVRTYPE.EasyARSurface;
                arFoundationCam = true;
                camIndex = 1; //front
                LoadARProject(true);
            }
            else if (Data.CurrentProject.type == 1 && arvrSceneHandler.ARTools != ARVRSceneHandler.ARVRTYPE.ARFoundation && arFoundationCam) {
                StopTracking();
                arvrSceneHandler.ARTools = ARVRSceneHandler.ARVRTYPE.ARFoundation;
                camIndex = 0;//back
                LoadARProject(true);
            }
            else {
                // Otherwise the tracker switches camera in place, and type 0 projects re-mirror
                // their targets with true, where loads pass false.
                arvrSceneHandler.easyARGO.GetComponent<EasyARVRHandler>().SwitchCamera(false, -1);
                if (Data.CurrentProject.type == 0)
                    arvrSceneHandler.easyARGO.GetComponent<EasyARVRHandler>().CheckAndMirrorTargets(true);
            }
        }

        public void PrintPDF() {
            StartCoroutine(PdfHandler.Instance.PrintPdf());
        }

        public void ImportProjects() {
            FileBrowser.SetFilters(false, new FileBrowser.Filter("PelvaNia", ".aclass"));
            FileBrowser.SetDefaultFilter(".aclass");

            FileBrowser.ShowLoadDialog((path) => {
                // Multiple selection is off, so only the first picked path is used.
                ImportFromDisk(path[0]);
            },
            () => { Debug.Log("Canceled"); },
			FileBrowser.PickMode.Files, false, null, null,
			LanguageHandler.Instance.GetString("select_project"),
			LanguageHandler.Instance.GetString("select"), LanguageHandler.Instance.GetString("cancel"), LanguageHandler.Instance.GetString("pick_folder"));
        }

        void ImportFromDisk(string _path) {
			// The file is copied to Utils.shared_file, overwriting it; the helper copy is used
			// when it can resolve a file name, and the plain file copy otherwise.
			if ( FileBrowserHelpers.GetFilename(_path)!=null)
				FileBrowserHelpers.CopyFile(_path, Utils.shared_file);
			else
				File.Copy(_path, Utils.shared_file, true);

			// The importer reports how many projects it added, and 0 shows nothing. With count 3
			// the message gets "3" and the suffix "s"; with count 1 the suffix is empty.
			StartCoroutine(ProjectsImporter.Instance.ImportAClassFile((int count) => {
				if (count != 0) {
					ModalWindowHandler.Instance.ShowAcceptWindow("", string.Format(LanguageHandler.Instance.GetString("message_imported"), count.ToString(), (count == 1 ? "" : "s")), () => {
						StartCoroutine(viewHandler.LoadProjectGrid());
					});
				}
			}));
        }

        public void StartQRScanner() {
            if (lastLoaded != null) {
                if (arvr == 0)
                    arvrSceneHandler.ResetARScene();
                else if (arvr == 1)
                    arvrSceneHandler.ResetVRScene();
            }
            // Clearing lastLoaded makes the next AR or VR load rebuild its scene instead of
            // resuming it.
            lastLoaded = null;
            arvrSceneHandler.ShowCameraForPictureOnBB();
            StartCoroutine(StartQRWithDelay());
        }

        IEnumerator StartQRWithDelay() {
            // The camera view is shown first, and the panel and scanning follow one second later.
            yield return new WaitForSeconds(1.0f);
            viewHandler.ShowQRPanel();
            qrHandler.StartScanning();
        }

        public void StopQRScanner() {
            // The AR scene is reset whatever arvr holds.
            arvrSceneHandler.ResetARScene();
            qrHandler.StopScanning();
            viewHandler.HideQRPanel();
        }

        public void TakePicture() {
            viewHandler.HideARPanel();
            StartCoroutine(MultimediaHelper.Instance.TakePicture((screenshot) => {
                viewHandler.SetScreenshot(screenshot);
                viewHandler.ShowARPanel();
            }));
        }

        public void SharePicture() {
            MultimediaHelper.Instance.SharePicture();
            viewHandler.HideScreenshotPanel();
        }

        public void RemoveSharedPicture() {
            MultimediaHelper.Instance.RemoveSharedPicture();
        }

        public void RecordVideo() {
            // The AR panel and logo are hidden and the stop button shown before recording starts;
            // if the helper reports it is not ready, the same UI is put back.
            viewHandler.HideARPanel();
            viewHandler.logoPanel.SetActive(false);
            viewHandler.stopButton.SetActive(true);

            if (!MultimediaHelper.Instance.RecordVideo(true)) {
                viewHandler.stopButton.SetActive(false);
                viewHandler.logoPanel.SetActive(true);
                viewHandler.ShowARPanel();
                Debug.Log("Recording Error: not ready \n");
            }
        }

        public void StopRecording() {
            MultimediaHelper.Instance.StopVideoRecording();
            viewHandler.ShowARPanel();
        }

        public void ShareVideo() {
            StopVideoPreview();
            MultimediaHelper.Instance.ShareVideo();
            viewHandler.HideVideoPreviewPanel();
        }

        public void RemoveSharedVideo() {
            MultimediaHelper.Instance.RemoveSharedVideo();
        }

        public void StopVideoPreview() {
            // This throws if no object carries the VideoPreview tag.
            VideoPlayer vp = GameObject.FindGameObjectWithTag("VideoPreview").GetComponent<VideoPlayer>();
            if (vp.isPlaying) {
                vp.Stop();
            }
        }

        public void ShowNextScene() {
            arvrSceneHandler.ShowNextScene();
            viewHandler.ShowNextScene();
            // In VR mode the current scene also advances and wraps at the end: with 3 scenes,
            // index 2 becomes 3 and wraps to 0. A scene missing from the array gives IndexOf -1,
            // so the step lands on 0.
            if (arvr == 1) {
                int index = new List<Scene>(Data.CurrentProject.scenes).IndexOf(Data.CurrentScene);
                index++;
                if (index > Data.CurrentProject.scenes.Length - 1)
                    index = 0;
                Data.CurrentScene = Data.CurrentProject.scenes[index];
                MultimediaHelper.Instance.ChangeSkybox();
            }
        }

        public void ShowPreviousScene() {
            arvrSceneHandler.ShowPreviousScene();
            viewHandler.ShowPreviousScene();
            if (arvr == 1) {
                int index = new List<Scene>(Data.CurrentProject.scenes).IndexOf(Data.CurrentScene);
                // Stepping back from index 0 wraps to the last scene. A current scene missing from
                // the array gives -1, then -2, which also wraps to the last scene.
                index--;
                if (index < 0)
                    index = Data.CurrentProject.scenes.Length - 1;
                Data.CurrentScene = Data.CurrentProject.scenes[index];
                MultimediaHelper.Instance.ChangeSkybox();
            }
        }

        void StartTracking() {
            arvrSceneHandler.StartTracking();
        }

        void StopTracking() {
            arvrSceneHandler.StopTracking();
        }

        void DownloadProjectFromQR(string _url) {
            ModalWindowHandler.Instance.ShowMessageWindow("", LanguageHandler.Instance.GetString("message_downloading_archive"));
            // Scanning stops before the download starts, and the import result is reported the
            // same way as an import from disk.
            StopQRScanner();

            StartCoroutine(ProjectsImporter.Instance.DownloadProjectFromQR(_url, (count) => {
                if (count != 0) {
                    ModalWindowHandler.Instance.ShowAcceptWindow("", string.Format(LanguageHandler.Instance.GetString("message_imported"), count.ToString(), (count == 1 ? "" : "s")), () => {
                        StartCoroutine(viewHandler.LoadProjectGrid());
                    });
                }
            }));
        }
        
        void OpenFileAndroid(string _url) {
            // Opens the file in an external viewer through an ACTION_VIEW intent that carries the
            // read-grant flag and the PDF MIME type.
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            using (AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent")) {
                intentObject.Call<AndroidJavaObject>("addFlags", intentObject.GetStatic<int>("FLAG_GRANT_READ_URI_PERMISSION"));
                intentObject.Call<AndroidJavaObject>("setAction", intentObject.GetStatic<string>("ACTION_VIEW"));

                AndroidJavaClass version = new AndroidJavaClass("android.os.Build$VERSION");
                int SDK_INT = version.GetStatic<int>("SDK_INT");
                AndroidJavaObject fileObject;
                if (SDK_INT >= 24) {
                    AndroidJavaObject context = currentActivity.Call<AndroidJavaObject>("getApplicationContext");
                    AndroidJavaClass fileProvider = new AndroidJavaClass("com.yasirkula.unity.NativeShareContentProvider");
                    AndroidJavaObject javaFile = new AndroidJavaObject("java.io.File", _url);
                    fileObject = fileProvider.CallStatic<AndroidJavaObject>("getUriForFile", context, Application.identifier + ".NativeShareContentProvider", javaFile);
                }
                else {
                    AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
                    AndroidJavaObject javaFile = new AndroidJavaObject("java.io.File", _url);
                    fileObject = uriClass.CallStatic<AndroidJavaObject>("fromFile", javaFile);
                }

                intentObject.Call<AndroidJavaObject>("setDataAndType", fileObject, "application/pdf");
                currentActivity.Call("startActivity", intentObject);
            }
        }
	}
}
