using System.Collections;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using com.pelvania.common.utils;
using com.pelvania.common.localization;
using com.pelvania.common.server;

namespace com.pelvania.inventor
{
    /// <summary>
    /// Manages UI screen navigation through all the app
    /// </summary>
    public class IViewHandler : ViewHandler
    {
        //overlay elements
        public GameObject mainPanel;
        public GameObject qrPanel;

        //my designs elements
        public GameObject projectsSV;
        public GameObject projectButton;

        public Button editButton;
        public Button printButton;
        public Button deleteButton;
        public Button sendButton;
        public Button importButton;
        public Button cancelButton;

        public bool IsMultiple { get; set; }

        private int selectedProjCount = 0;

        // The grid load still running, stopped when a reload starts so only one fills the grid.
        private Coroutine loadGrid;

        // Initialise of the sceen structure of the app.
        private IEnumerator Start()
        {
            //let's wait a frame
            yield return null;

            //start not multiple
            IsMultiple = false;

            loadGrid = StartCoroutine(LoadProjectGridCoroutine());

            // The beta limit notice appears only when the max is 2 and the user has not ticked
            // "don't show". The flag is stored only when dontShow is true.
            if (PlayerPrefs.GetInt(Prefs.PPrefs_betaMaxProjects, 0) == 0 && Utils.inapp_maxProjects == 2)
            {
                ModalWindowHandler.Instance.ShowAcceptWindowWithButton
                (
                    LanguageHandler.Instance.GetString("hello"),
                    LanguageHandler.Instance.GetString("message_beta_max"),
                    (bool dontShow) =>
                    {
                        if (dontShow)
                        {
                            PlayerPrefs.SetInt(Prefs.PPrefs_betaMaxProjects, 1);
                        }
                    }
                );
            }
        }

        private void Update()
        {
            if (Input.touchCount == 1 || Input.GetMouseButtonDown(0))
            {
                // A touch or click that lands on no selected UI element clears the single
                // selection. This is skipped in multi mode so that selections made there survive.
                if (EventSystem.current.currentSelectedGameObject == null && !IsMultiple)
                {
                    StartCoroutine(ResetButtons());
                }
            }
        }

        public void LoadProjectGrid()
        {
            if (loadGrid != null)
            {
                StopCoroutine(loadGrid);
            }
            loadGrid = StartCoroutine(LoadProjectGridCoroutine());
        }                            

		#region pressed_events

        public void OnTogglePressed(Toggle _toggle, int _count)
        {
			selectedProjCount = _count;

            // The first toggle press only switches into multi-selection mode and returns without
            // refreshing the toolbar. The count is still stored, so the next press in multi mode
            // shows the right buttons.
            if (!IsMultiple)
            {
                IsMultiple = true;
                return;
            }

            if (_toggle.isOn)
            {
                OnProjectSelected();
            }
            else
            {
                OnProjectDeselected();
            }
        }

        public void OnButtonPressed(Button _button, int _count)
        {
			selectedProjCount = _count;

            if (IsMultiple)
            {
                // In multi mode a button press flips its child Toggle. Setting isOn is expected to
                // raise the toggle's handler, which then updates the toolbar through
                // OnTogglePressed.
                _button.GetComponentInChildren<Toggle>().isOn = !(_button.GetComponentInChildren<Toggle>().isOn);
                return;
            }

            if (selectedProjCount == 1)
            {
                OnProjectSelected();
            }
        }

        public void ResetProjects()
        {
            IsMultiple = false;
			selectedProjCount = 0;

            ShowToolBarButtons();
        }

        public void ShowQRPanel()
        {
            mainPanel.SetActive(false);
            qrPanel.SetActive(true);
        }

        public void HideQRPanel()
        {
            mainPanel.SetActive(true);
            qrPanel.SetActive(false);
        }

        #endregion

        #region private_methods

        private void EmptyGrid()
        {
            // Loop stops above index 2, so the first three children of projectsSV are kept and
            // only the project buttons created by LoadProjectGridCoroutine are destroyed. Anything
            // else added under projectsSV must sit in those first three slots or it will be
            // deleted on reload.
            for (int i = projectsSV.transform.childCount - 1; i > 2; --i)
            {
                Destroy(projectsSV.transform.GetChild(i).gameObject);
            }
        }

        #endregion

        #region private_events

        private void OnProjectSelected()
        {
            ShowToolBarButtons();
        }

        private void OnProjectDeselected()
        {
            ShowToolBarButtons();
        }

        private void ShowToolBarButtons()
        {
            // Zero selected projects leaves only Import enabled. More than one allows only Delete
            // and Send. A negative count changes no button states.
            if (selectedProjCount == 0)
            {
                editButton.interactable = false;
                printButton.interactable = false;
                deleteButton.interactable = false;
                sendButton.interactable = false;
                importButton.interactable = true;

                return;
            }

            if (selectedProjCount == 1)
            {
                editButton.interactable = true;

				// With one project selected, Print is enabled only for marker projects. This reads
				// Data.CurrentProject, so that must already point at the selected project.
				if (Data.CurrentProject.type == (int)Data.ProjectType.Marker)
				{
					printButton.interactable = true;
				}
				else
				{
					printButton.interactable = false;
				}

                deleteButton.interactable = true;
                sendButton.interactable = true;
                importButton.interactable = false;

                return;
            }

            if (selectedProjCount > 1)
            {
                editButton.interactable = false;
                printButton.interactable = false;
                deleteButton.interactable = true;
                sendButton.interactable = true;
                importButton.interactable = false;

                return;
            }
        }


        private IEnumerator LoadProjectGridCoroutine()
        {
            EmptyGrid();
            if (Data.AllProjects == null || Data.AllProjects.projects == null || Data.AllProjects.projects.Length == 0)
            {
                yield break;
            }

            // Iterates from the last project to the first, so the newest entries in AllProjects
            // appear first in the grid.
            for (int i = Data.AllProjects.projects.Length - 1; i >= 0; --i)
			{
				Project currentProj = Data.AllProjects.projects[i];

                GameObject proj_button = Instantiate(projectButton);
                //set active first
                proj_button.SetActive(true);
                proj_button.transform.SetParent(projectsSV.transform, false);
                //set name
                proj_button.name = currentProj.id.ToString();
                //disable RawImage at first
                proj_button.GetComponentInChildren<RawImage>().enabled = false;

                //get actual name
                string name = currentProj.name.ToString();
                // Projects with an empty name show the localized default name instead.
                if (name == "")//if empty put default name
                {
                    name = LanguageHandler.Instance.GetString("new_project");
                }
                //set name
                proj_button.GetComponentInChildren<TextMeshProUGUI>().text = name;

                //if no image, set it as default image
                string imgUrl = FilesHelper.GetProjectURL(currentProj.thumbnail);
                // An empty URL means the project has no thumbnail, so the prefab's default image
                // is shown.
                if (imgUrl != "")
                {
                    // Waits for each thumbnail before creating the next button, so buttons show up
                    // one at a time in order. If the texture comes back null, the RawImage stays
                    // disabled for that button. A reload may have destroyed the button meanwhile.
                    yield return StartCoroutine(Singleton<MultimediaHelper>.Instance.LoadImage(imgUrl, delegate (Texture2D texture)
                    {
                        if (texture != null && proj_button != null)
                        {
                            //and then put material as first image
                            proj_button.GetComponentInChildren<RawImage>().texture = texture;
                            proj_button.GetComponentInChildren<RawImage>().GetComponent<RawImageFitter>().FitImage();

                            proj_button.GetComponentInChildren<RawImage>().enabled = true;
                        }
                    }));
                }
                else//otherwise, it means it has no image so keep with the default
                {
                    proj_button.GetComponentInChildren<RawImage>().enabled = true;
                }
            }

            yield break;
        }

		private IEnumerator ResetButtons()
		{
			// The short delay lets a button's own press handler run before the selection count is
			// reset to zero.
			yield return new WaitForSeconds(0.2f);

			selectedProjCount = 0;
			ShowToolBarButtons();
		}
		#endregion
	}
}
