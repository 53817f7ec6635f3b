using com.pelvania.common.localization;
using com.pelvania.common.utils;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using com.pelvania.common.server;
using System;

namespace com.pelvania.viewer
{
    /// <summary>
    /// Viewer screen handler. Child 0 of projectsSV is a fixed item that is never removed, and
    /// project buttons are added after it, newest project first.
    /// </summary>
    public class VViewHandler : ViewHandler
    {
        public GameObject mainPanel;
        public GameObject arPanel;
        public GameObject screenshotPanel;
        public GameObject videoPreviewPanel;
        public GameObject qrPanel;

        public GameObject projectsSV;
        public GameObject projectButton;
        public GameObject menuButton;
        public GameObject vrButton;
        public GameObject picButton;
        public GameObject videoButton;
        public GameObject stopButton;
        public GameObject markerlessButtons;
        public GameObject logoPanel;

        public GameObject cameraRotButton;

        public Button viewARButton;
        public Button viewVRButton;
        public Button importButton;
        public Button printButton;

        /// <summary>
        /// Set to true once Start has built the grid and selected the first project, if any.
        /// </summary>
        public bool initialized;

        /// <summary>
        /// When awake initialize all variables
        /// </summary>
        private void Awake()
        {
            initialized = false;
        }

        /// <summary>
        /// Initialize options when the script has been loaded, and generate the project thumbnails grid
        /// </summary>
        /// <returns></returns>
        private IEnumerator Start()
        {
            // Wait for previous frame
            yield return null;
            // The grid is built inside Initialize, so the child count checked below already
            // includes the new project buttons.
            yield return Initialize();

            // If there isn't any project loaded return
            if (projectsSV.transform.childCount == 1)
            {
                // A child count of 1 means only the fixed item remains, so no project exists to
                // select. The view is ready all the same: a QR scan asked from Home waits for it.
                initialized = true;
                yield break;
            }

            // Select the first not empty button
            EventSystem.current.SetSelectedGameObject(null);
            // Index 1 is the first project button, which is the last entry of AllProjects because
            // the grid is built in reverse.
            EventSystem.current.SetSelectedGameObject(projectsSV.transform.GetChild(1).gameObject);
            // Invoking onClick runs the same handler a tap would, so the first project is loaded
            // as well as highlighted.
            projectsSV.transform.GetChild(1).GetComponent<ButtonLongPress>().onClick.Invoke();
            initialized = true;
        }

        /// <summary>
        /// If the screen is touched and the selected gameobject is null, disable the options buttons
        /// </summary>
        private void Update()
        {
            // A click that leaves nothing selected counts as deselecting, so the options buttons
            // are locked again.
            if (Input.GetMouseButtonDown(0) && EventSystem.current.currentSelectedGameObject == null)
            {
                SetMainButtons(false);
            }
        }

        /// <summary>
        /// Allow or restric the interaction with the options buttons
        /// </summary>
        /// <param name="_isenabled"></param>
        public void SetMainButtons(bool _isenabled)
        {
            viewARButton.interactable = _isenabled;
            viewVRButton.interactable = _isenabled;
            // Print is only allowed for projects of type 0. With no current project it stays
            // disabled even when _isenabled is true.
            if (Data.CurrentProject != null && Data.CurrentProject.type == 0)
            {
                printButton.interactable = _isenabled;
            } else
            {
                printButton.interactable = false;
            }
        }

        /// <summary>
        /// Hide the main panel
        /// </summary>
        public void HideMainPanel()
        {
            mainPanel.SetActive(false);
        }

        /// <summary>
        /// Show the ar related buttons
        /// </summary>
        public void ShowARPanel()
        {
            menuButton.SetActive(true);
            vrButton.SetActive(false);
            stopButton.SetActive(false);
            picButton.SetActive(true);
            cameraRotButton.SetActive(true);
            videoButton.SetActive(false);
            logoPanel.SetActive(true);
            // The scene counter is only shown for type 1 projects with two or more scenes, and it
            // always starts at scene 1.
            if (Data.CurrentProject.type == 1 && Data.CurrentProject.scenes.Length > 1)
            {
                markerlessButtons.SetActive(true);
                markerlessButtons.GetComponentInChildren<TextMeshProUGUI>().text = String.Format(LanguageHandler.Instance.GetString("markerless_scenes"), "1", Data.CurrentProject.scenes.Length.ToString());
            }
        }

        /// <summary>
        /// Show the vr related buttons
        /// </summary>
        public void ShowVRPanel()
        {
            menuButton.SetActive(true);
            vrButton.SetActive(false);
            stopButton.SetActive(false);
            picButton.SetActive(false);
            videoButton.SetActive(false);
            // Unlike the AR panel, the counter appears here for any project type with more than
            // one scene.
            if (Data.CurrentProject.scenes.Length > 1)
            {
                markerlessButtons.SetActive(true);
                markerlessButtons.GetComponentInChildren<TextMeshProUGUI>().text = String.Format(LanguageHandler.Instance.GetString("markerless_scenes"), "1", Data.CurrentProject.scenes.Length.ToString());
            }
        }

        /// <summary>
        /// Hide the ar related buttons
        /// </summary>
        public void HideARPanel()
        {
            menuButton.SetActive(false);
            vrButton.SetActive(false);
            stopButton.SetActive(false);
            picButton.SetActive(false);
            videoButton.SetActive(false);
            markerlessButtons.SetActive(false);
            cameraRotButton.SetActive(false);
            // Resets the camera aspect ratio so later panels do not keep the AR setting.
            MultimediaHelper.Instance.ChangeAspectRatio(0);
        }

        /// <summary>
        /// Show the screenshot panel
        /// </summary>
        public void ShowScreenshotPanel()
        {
            screenshotPanel.SetActive(true);
        }

        /// <summary>
        /// Sets the screenshot taken to the panel
        /// </summary>
        /// <param name="_screenshot"></param>
        public void SetScreenshot(Texture2D _screenshot)
        {
            screenshotPanel.GetComponentInChildren<RawImage>().texture = _screenshot;
        }

        /// <summary>
        /// Hide the screenshot panel
        /// </summary>
        public void HideScreenshotPanel()
        {
            screenshotPanel.SetActive(false);
        }

        /// <summary>
        /// Show the video panel
        /// </summary>
        public void ShowVideoPreviewPanel()
        {
            videoPreviewPanel.SetActive(true);
        }

        /// <summary>
        /// Hide the video panel
        /// </summary>
        public void HideVideoPreviewPanel()
        {
            videoPreviewPanel.SetActive(false);
        }

        /// <summary>
        /// Show the qr panel
        /// </summary>
        public void ShowQRPanel()
        {
            mainPanel.SetActive(false);
            arPanel.SetActive(false);
            qrPanel.SetActive(true);
        }

        /// <summary>
        /// Hide the qr panel
        /// </summary>
        public void HideQRPanel()
        {
            qrPanel.SetActive(false);
            arPanel.SetActive(true);
            mainPanel.SetActive(true);
        }

        /// <summary>
        /// Select the corresponding project
        /// </summary>
        public void EnableLastProject()
        {
            // Buttons are named after project ids, so the match is done on the name. If nothing
            // matches, nothing is selected.
            foreach (Transform child in projectsSV.transform)
            {
                if (child.name == Data.CurrentProject.id.ToString())
                {
                    EventSystem.current.SetSelectedGameObject(null);
                    EventSystem.current.SetSelectedGameObject(child.gameObject);
                    child.GetComponent<ButtonLongPress>().onClick.Invoke();
                    break;
                }
            }
        }

        /// <summary>
        /// Show the next scene in the markerless mode
        /// </summary>
        public void ShowNextScene()
        {
            // Reads the label's first word, so this assumes the localized text starts with the
            // scene number. If parsing fails, scene is 0.
            int.TryParse(markerlessButtons.GetComponentInChildren<TextMeshProUGUI>().text.Split(' ')[0], out int scene);
            scene++;
            // Wraps around after the last scene. For example, with 3 scenes, going next from 3
            // gives 4, which becomes 1.
            if (scene == Data.CurrentProject.scenes.Length + 1)
            {
                scene = 1;
            }
            markerlessButtons.GetComponentInChildren<TextMeshProUGUI>().text = markerlessButtons.GetComponentInChildren<TextMeshProUGUI>().text = String.Format(LanguageHandler.Instance.GetString("markerless_scenes"), scene.ToString(), Data.CurrentProject.scenes.Length.ToString());
        }

        /// <summary>
        /// Show the previous scene in the markerless mode
        /// </summary>
        public void ShowPreviousScene()
        {
            int.TryParse(markerlessButtons.GetComponentInChildren<TextMeshProUGUI>().text.Split(' ')[0], out int scene);
            scene--;
            // Wraps to the last scene. For example, with 3 scenes, going back from 1 gives 0,
            // which becomes 3.
            if (scene == 0)
            {
                scene = Data.CurrentProject.scenes.Length;
            }
            markerlessButtons.GetComponentInChildren<TextMeshProUGUI>().text = markerlessButtons.GetComponentInChildren<TextMeshProUGUI>().text = String.Format(LanguageHandler.Instance.GetString("markerless_scenes"), scene.ToString(), Data.CurrentProject.scenes.Length.ToString());
        }

        /// <summary>
        /// Update the project list and generate the new buttons
        /// </summary>
        /// <returns></returns>
        public IEnumerator LoadProjectGrid()
        {
            // Empty the previous projects
            EmptyGrid();
            // For each project, generate a new button containing its thumbnail and name
            for (int i = Data.AllProjects.projects.Length - 1; i >= 0; i--)
            {
                // Starting from the end of the array puts the newest project right after the fixed
                // child 0.
                GameObject proj_button = Instantiate(projectButton);
                proj_button.SetActive(true);
                proj_button.transform.SetParent(projectsSV.transform, false);
                proj_button.name = Data.AllProjects.projects[i].id.ToString();
                // The image stays hidden until its texture has loaded, so an empty frame is never
                // shown.
                proj_button.GetComponentInChildren<RawImage>().enabled = false;
                string proj_name = Data.AllProjects.projects[i].name.ToString();
                if (proj_name == "")
                {
                    // Projects with an empty name show the localized placeholder instead of a
                    // blank label.
                    proj_name = LanguageHandler.Instance.GetString("new_project");
                }
                proj_button.GetComponentInChildren<TextMeshProUGUI>().text = proj_name;
                string thumbnail_path = FilesHelper.GetProjectURL(Data.AllProjects.projects[i].thumbnail);
                // If the project doesn't have thumbnail or is empty don't request it
                if (thumbnail_path != "")
                {
                    // Each thumbnail is awaited before the next button is created, so the buttons
                    // appear one at a time in order.
                    yield return StartCoroutine(MultimediaHelper.Instance.LoadImage(thumbnail_path, (Texture2D texture) =>
                    {
                        // If the load fails, the image stays disabled and the button shows only
                        // its name.
                        if (texture != null)
                        {
                            proj_button.GetComponentInChildren<RawImage>().texture = texture;
                            proj_button.GetComponentInChildren<RawImage>().GetComponent<RawImageFitter>().FitImage();
                            proj_button.GetComponentInChildren<RawImage>().enabled = true;
                        }
                    }));
                }
                else
                {
                    proj_button.GetComponentInChildren<RawImage>().enabled = true;
                }
            }
        }

        /// <summary>
        /// Initialize variables
        /// </summary>
        /// <returns></returns>
        private IEnumerator Initialize()
        {
            SetMainButtons(false);
            yield return StartCoroutine(LoadProjectGrid());
        }

        /// <summary>
        /// Remove all projects
        /// </summary>
        private void EmptyGrid()
        {
            // Stops at index 1, so child 0 is kept. DestroyImmediate removes each child at once,
            // which keeps childCount correct for Start straight after the rebuild.
            for (int i = projectsSV.transform.childCount - 1; i > 0; i--)
            {
                DestroyImmediate(projectsSV.transform.GetChild(i).gameObject);
            }
        }
    }
}
