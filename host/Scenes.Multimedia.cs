// The Multimedia screen (build index 5), the media library, as its scene holds it.
using com.pelvania.common.server;
using com.pelvania.common.utils;
using com.pelvania.multimedia;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using static Player.Build;

namespace Player
{
    static partial class Scenes
    {
        /// <summary>
        /// Builds the Multimedia scene's object tree in one pass. The shared AR/VR and common setup
        /// run first, then the main handler, the view canvas and the selection handler are created
        /// and linked, so the persistent listeners added later can name them as targets. The
        /// library, camera, screenshot, video preview, audio and avatar URL panels follow in that
        /// order.
        /// </summary>
        static void Multimedia()
        {
            ARVRScene();
            Common();
            Obj("Demo3DModelHandler").AddComponent<Demo3DModelHandler>();
            Obj("ModelRoot");
            var main = Obj("Main", null, typeof(SceneHelper)).AddComponent<MMainHandler>();
            var helper = main.GetComponent<SceneHelper>();
            // GameObject.Find looks the object up by name and returns only active objects, so the
            // "ModelRoot" object created two lines above must exist first.
            helper.modelRoot = GameObject.Find("ModelRoot");
            var view = Ui("View", null, typeof(Canvas)).AddComponent<MViewHandler>();
            var selection = view.gameObject.AddComponent<SelectionHandler>();
            // Main and selection share this one view handler; main reaches the selection handler
            // through the next line.
            main.viewHandler = selection.viewHandler = view;
            main.selectionHandler = selection;
            var v = view.transform;

            // The library: category tabs, the grid, the action bar.
            view.mainPanel = Panel("MainPanel", v);
            ((RectTransform)view.mainPanel.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            // Library controls go under m, while the hidden panels built later go directly under
            // the canvas v.
            var m = view.mainPanel.transform;
            Button("BackButton", m, view, "LoadScene", 0, "back");
            view.selectionPanel = Ui("Tabs", m);
            selection.selectionButtons = new System.Collections.Generic.List<GameObject>();
            // This order fixes each tab's index in selectionButtons; index 4 is "models", which
            // the starter-kit wiring further down relies on.
            string[] tabs = { "markers", "images", "audios", "videos", "models", "avatars" };
            for (int i = 0; i < tabs.Length; i++)
            {
                // Each tab name is the label with its first letter raised, so "audios" becomes
                // "AudiosTab". The tab gets no direct target; the next line passes the tab's own
                // GameObject to OnSelection so the handler can tell the tabs apart.
                var tab = Button(char.ToUpper(tabs[i][0]) + tabs[i].Substring(1) + "Tab", view.selectionPanel.transform, null, null, null, tabs[i]);
                tab.onClick.AddPersistentListener(selection, "OnSelection", tab.gameObject);
                // The tint shifts across the six tabs: red rises and blue falls by 0.08 per index,
                // so i = 0 gives (0.5, 0.7, 0.9) and i = 5 gives (0.9, 0.7, 0.5).
                Ui("bg", tab.transform, typeof(Image)).GetComponent<Image>().color = new Color(0.5f + i * 0.08f, 0.7f, 0.9f - i * 0.08f);
                selection.selectionButtons.Add(tab.gameObject);
            }
            // The paging buttons get no listener here and start hidden.
            selection.previousButton = Button("PreviousButton", m, null, null).gameObject;
            selection.nextButton = Button("NextButton", m, null, null).gameObject;
            selection.previousButton.SetActive(false);
            selection.nextButton.SetActive(false);

            var scroll = Ui("SelectionScroll", m).AddComponent<ScrollRect>();
            selection.selectionSVRect = scroll;
            // One rect is both the ScrollRect's content and the selection handler's grid, so items
            // added to the grid scroll with it.
            selection.selectionSV = scroll.content = (RectTransform)Ui("SelectionContent", scroll.transform, typeof(GridLayoutGroup), typeof(GridResize)).transform;
            // GridLayoutGroup applies this count of 5 only when its constraint is set to a fixed
            // column or row count.
            selection.selectionSV.GetComponent<GridLayoutGroup>().constraintCount = 5;
            // The grid's vertical scroll bar, kept thin.
            scroll.verticalScrollbar = Ui("Scrollbar Vertical", scroll.transform, typeof(Image)).AddComponent<Scrollbar>();
            // ScrollBarSize is handed the scrollbar's RectTransform.
            scroll.gameObject.AddComponent<ScrollBarSize>().scrollBarV = (RectTransform)scroll.verticalScrollbar.transform;
            var grid = selection.selectionSV;
            // The twelve fixed buttons, in the order FillThumbnailGrid shows them by category.
            (string name, string method, string label)[] fixedButtons =
            {
                ("LoadMarkerButton", "LoadMarker", "load_marker"), ("MarkerPictureButton", "MarkerPicture", "take_marker"),
                ("LoadImageButton", "LoadImage", "load_image"), ("ImagePictureButton", "ImagePicture", "take_image"),
                ("LoadAudioButton", "LoadAudio", "load_audio"), ("AudioRecordButton", "AudioRecord", "record_audio"),
                ("LoadVideoButton", "LoadVideo", "load_video"), ("VideoRecordButton", "VideoRecord", "record_video"),
                ("LoadModelButton", "LoadModel", "load_model"),
                ("LoadAvatarButton", "LoadAvatar", "load_avatar"), ("CreateAvatarButton", "CreateAvatar", "create_avatar"),
                ("SpareButton", null, null),
            };
            // Each fixed button is built hidden inside the grid. An entry with no method gets a
            // null target, so SpareButton carries no click call.
            foreach (var b in fixedButtons)
                Button(b.name, grid, b.method == null ? null : main, b.method, null, b.label).gameObject.SetActive(false);
            // The starter kit button sits on the main panel, not in the grid, and starts hidden.
            selection.starterKitButton = Button("StarterKitButton", m, selection, "OnDemoModelsShowHidePressed");
            Ui("Icon", selection.starterKitButton.transform, typeof(Image));
            Text("starter_kit", selection.starterKitButton.transform);
            selection.starterKitButton.gameObject.SetActive(false);
            // Only the models tab offers the starter kit.
            selection.selectionButtons[4].GetComponent<Button>().onClick.AddPersistentListener(selection.starterKitButton.gameObject, "SetActive", true);

            // MultipleSelection works on the same grid content and is the long-press target handed
            // to the element template.
            var multiple = view.gameObject.AddComponent<MultipleSelection>();
            multiple.content = grid;
            selection.multipleSel = multiple;
            // Both templates are built under the canvas. DemoModel gets null handlers, so it
            // carries none of the click, edit or check-box wiring that Element gets.
            selection.elementGO = Item("Element", v, selection, multiple);
            selection.modelDemoElementGO = Item("DemoModel", v, null, null);

            selection.buttonsP = Ui("ActionPanel", m, typeof(HorizontalLayoutGroup));
            selection.buttonsP.GetComponent<HorizontalLayoutGroup>().spacing = 20;
            ((RectTransform)selection.buttonsP.transform).sizeDelta = new Vector2(600, 120);
            // Delete goes to the main handler and Cancel to the selection handler.
            selection.deleteButton = Button("DeleteButton", selection.buttonsP.transform, main, "DeleteElements", null, "delete").gameObject;
            selection.cancelButton = Button("CancelButton", selection.buttonsP.transform, selection, "OnCancelPressed", null, "cancel").gameObject;
            // Both buttons get identical resize settings: xMax 0.5, onlyChild off, removeSpacing
            // on.
            foreach (var half in new[] { selection.deleteButton, selection.cancelButton })
            {
                var resize = half.AddComponent<HLayoutElementResize>();
                resize.xMax = 0.5f;
                resize.onlyChild = false;
                resize.removeSpacing = true;
            }
            selection.buttonsP.SetActive(false);

            // The camera: bands of the aspect ratio, shoot, record, switch camera.
            (view.cameraPanel, view.aspectRatioPanel, view.cameraButton, view.videoButton, view.stopButton, view.cameraRotButton) = CameraPanel(v, main);
            // A click on the video button also hides that button, alongside whatever CameraPanel
            // wired to it.
            view.videoButton.GetComponent<Button>().onClick.AddPersistentListener(view.videoButton, "SetActive", false);
            Button("CancelVideoButton", view.cameraPanel.transform, main, "CancelVideo", null, "cancel");

            view.screenshotPanel = Panel("ScreenshotPanel", v, false);
            Ui("Screenshot", view.screenshotPanel.transform, typeof(RawImage));
            Button("SavePictureButton", view.screenshotPanel.transform, main, "SavePicture", null, "save");
            // Retake passes true to CancelPicture.
            Button("RetakePictureButton", view.screenshotPanel.transform, main, "CancelPicture", true, "cancel");

            view.videoPreviewPanel = VideoPreviewPanel(v);
            // The field itself is the argument for both the name button and the save button, so
            // SetVideoName and SaveVideo receive the same input field.
            var videoName = Input("VideoNameInput", view.videoPreviewPanel.transform, "video_name");
            Button("VideoNameButton", view.videoPreviewPanel.transform, main, "SetVideoName", videoName, "default_name");
            Button("SaveVideoButton", view.videoPreviewPanel.transform, main, "SaveVideo", videoName, "save");
            Button("DiscardVideoButton", view.videoPreviewPanel.transform, main, "CancelVideo", null, "cancel").onClick.AddPersistentListener(view.videoPreviewPanel, "SetActive", false);
            view.videoPreviewPanel.transform.Find("SaveVideoButton").GetComponent<Button>().onClick.AddPersistentListener(view.videoPreviewPanel, "SetActive", false);

            // playOnAwake is off, so showing the panel plays nothing until a replay is asked for.
            view.audioPanel = Cover(Panel("AudioPanel", v, false), 3);
            view.audioPanel.AddComponent<AudioSource>().playOnAwake = false;
            var a = view.audioPanel.transform;
            Button("StartAudioButton", a, main, "StartAudioRecording", null, "record");
            Button("StopAudioButton", a, main, "StopAudioRecording", null, "stop");
            Button("ReplayAudioButton", a, main, "ReplayAudio", null, "play");
            Button("StopReplayButton", a, main, "StopAudio", null, "stop_play");
            var audioName = Input("AudioNameInput", a, "audio_name");
            Button("AudioNameButton", a, main, "SetAudioName", audioName, "default_name");
            // Saving and cancelling each hide the audio panel after the main handler's call.
            Button("SaveAudioButton", a, main, "SaveAudio", audioName, "save").onClick.AddPersistentListener(view.audioPanel, "SetActive", false);
            Button("CancelAudioButton", a, main, "CancelAudio", null, "cancel").onClick.AddPersistentListener(view.audioPanel, "SetActive", false);

            // Avatars from the creator: its address opens in the browser, the avatar's address is pasted back.
            view.avatarUrlPanel = Cover(Panel("AvatarUrlPanel", v, false), 3);
            var u = view.avatarUrlPanel.transform;
            Button("OpenCreatorButton", u, main, "CreateAvatarFromWeb", null, "open_creator");
            var url = Input("AvatarUrlInput", u, "avatar_url");
            // The accept button hands the URL field to OnAvatarCreatedFromWeb, then hides the
            // panel.
            Button("AvatarUrlButton", u, main, "OnAvatarCreatedFromWeb", url, "accept").onClick.AddPersistentListener(view.avatarUrlPanel, "SetActive", false);
            // The close button targets the panel itself with SetActive(false), so it needs no
            // handler method.
            Button("CloseAvatarUrlButton", u, view.avatarUrlPanel, "SetActive", false, "close");
            // The web view starts inactive.
            Ui("AvatarWebView", v).AddComponent<AvatarWebView>().gameObject.SetActive(false);
        }

        /// <summary>A grid item: its button, picture, editable name and the check box of a multiple selection.</summary>
        static GameObject Item(string name, Transform grid, SelectionHandler selection, MultipleSelection multiple)
        {
            // The item button gets no target of its own; its calls come only from the listeners
            // added below.
            var button = Button(name, grid, null, null);
            Ui("image", button.transform, typeof(RawImage), typeof(RawImageFitter));
            var field = Input("NameInput", button.transform);
            // With a null selection handler, the item stays a bare button with a picture and a
            // name field.
            if (selection != null)
            {
                button.onClick.AddPersistentListener(selection, "OnButtonPressed", button);
                field.onEndEdit.AddPersistentListener(selection, "ChangeElementName", field);
                // The check box starts hidden; a long press on the item passes its GameObject to
                // ShowCheckBoxes.
                var toggle = Toggle("Toggle", button.transform);
                toggle.onValueChanged.AddPersistentListener(selection, "OnTogglePressed", toggle);
                toggle.gameObject.SetActive(false);
                button.gameObject.AddComponent<ButtonLongPress>().onLongPress.AddPersistentListener(multiple, "ShowCheckBoxes", button.gameObject);
            }
            // The template is returned hidden; the caller stores it on the selection handler.
            button.gameObject.SetActive(false);
            return button.gameObject;
        }
    }
}
