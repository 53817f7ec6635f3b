// The Viewer screen (build index 1) as its scene holds it: the project grid with view, print,
// import and QR scan; over the AR or VR view, the tool bar (back, picture or video, camera switch,
// scene pages, recording stop); the video preview to share; the QR panel.
using com.pelvania.common.utils;
using com.pelvania.viewer;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using static Player.Build;

namespace Player
{
    static partial class Scenes
    {
        static void Viewer()
        {
            ARVRScene();
            Common();
            Obj("PdfHandler").AddComponent<PdfHandler>();
            var helper = Obj("MultimediaHelper").AddComponent<MultimediaHelper>();
            var main = Obj("Main").AddComponent<VMainHandler>();
            var view = Ui("View", null, typeof(Canvas)).AddComponent<VViewHandler>();
            main.viewHandler = view;
            var v = view.transform;

            // The project list: child 0 of the grid (the import tile) stays, project buttons follow it.
            view.mainPanel = Panel("MainPanel", v);
            var m = view.mainPanel.transform;
            Button("BackButton", m, main, "GoHome", null, "back");
            Button("InventorButton", m, main, "GoToInventor", null, "projects");
            var projectsScroll = Ui("ProjectsScroll", m, typeof(ScrollRect));
            ((RectTransform)projectsScroll.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            view.projectsSV = Ui("ProjectsContent", Ui("Viewport", projectsScroll.transform).transform, typeof(GridLayoutGroup), typeof(GridResize));
            projectsScroll.GetComponent<ScrollRect>().content = (RectTransform)view.projectsSV.transform;
            view.projectsSV.GetComponent<GridLayoutGroup>().constraintCount = 4;
            view.importButton = Button("ImportButton", view.projectsSV.transform, main, "ImportProjects", null, "import");
            Button("ScanQRButton", m, main, "StartQRScanner", null, "scan_qr");
            view.viewARButton = Button("ViewARButton", m, main, "LoadARProject", false, "view_ar");
            view.viewVRButton = Button("ViewVRButton", m, main, "LoadVRProject", null, "view_vr");
            view.printButton = Button("PrintButton", m, main, "PrintPDF", null, "print");

            // The project button: a click or a long press selects its project. The button selects
            // it on the click, its long-press twin on the release (the view invokes that one).
            var project = Button("ProjectButton", v, null, null);
            var press = project.gameObject.AddComponent<ButtonLongPress>();
            foreach (var e in new UnityEngine.Events.UnityEvent[] { project.onClick, press.onClick, press.onLongPress })
            {
                e.AddPersistentListener(main, "SelectProject", project.gameObject);
                e.AddPersistentListener(view, "SetMainButtons", true);
            }
            Ui("Thumbnail", project.transform, typeof(RawImage), typeof(RawImageFitter));
            Text("Name", project.transform);
            project.gameObject.SetActive(false);
            view.projectButton = project.gameObject;

            // The tool bar over the AR or VR view: its buttons show as the mode has them.
            view.arPanel = Panel("ARPanel", v);
            var a = view.arPanel.transform;
            view.menuButton = Button("MenuButton", a, main, "BackToMainMenu", null, "back").gameObject;
            view.vrButton = Button("VRButton", a, main, "LoadVRProject", null, "view_vr").gameObject;
            // The shutter: a click takes a picture, a long press records a video.
            var shutter = Button("PictureButton", a, main, "TakePicture", null, "take_picture");
            shutter.onClick.AddPersistentListener(view, "ShowScreenshotPanel");
            shutter.gameObject.AddComponent<ButtonLongPress>().onLongPress.AddPersistentListener(main, "RecordVideo");
            view.picButton = shutter.gameObject;
            view.videoButton = Button("VideoButton", a, main, "RecordVideo", null, "record").gameObject;
            var stop = Button("StopButton", a, main, "StopRecording", null, "stop");
            stop.onClick.AddPersistentListener(view, "ShowVideoPreviewPanel");
            stop.onClick.AddPersistentListener(helper, "SetVideoPreview");
            view.stopButton = stop.gameObject;
            view.cameraRotButton = Button("SwitchCameraButton", a, main, "SwitchARCamera", null, "switch_camera").gameObject;
            view.markerlessButtons = Ui("ScenePages", a);
            Text("PageCounter", view.markerlessButtons.transform);
            Button("PreviousSceneButton", view.markerlessButtons.transform, main, "ShowPreviousScene", null, "previous_scene");
            Button("NextSceneButton", view.markerlessButtons.transform, main, "ShowNextScene", null, "next_scene");
            view.logoPanel = Ui("LogoPanel", a, typeof(Image));
            foreach (var go in new[] { view.menuButton, view.vrButton, view.picButton, view.videoButton, view.stopButton, view.cameraRotButton, view.markerlessButtons, view.logoPanel })
                go.SetActive(false);

            view.screenshotPanel = Panel("ScreenshotPanel", v, false);
            Ui("Screenshot", view.screenshotPanel.transform, typeof(RawImage));
            Button("SharePictureButton", view.screenshotPanel.transform, main, "SharePicture", null, "share");
            Button("CloseScreenshotButton", view.screenshotPanel.transform, view, "HideScreenshotPanel", null, "close");

            view.videoPreviewPanel = VideoPreviewPanel(v);
            Button("ShareVideoButton", view.videoPreviewPanel.transform, main, "ShareVideo", null, "share");
            var close = Button("CloseVideoButton", view.videoPreviewPanel.transform, main, "StopVideoPreview", null, "close");
            close.onClick.AddPersistentListener(view, "HideVideoPreviewPanel");

            view.qrPanel = Panel("QRPanel", v, false);
            Text("scan_qr_tip", view.qrPanel.transform);
            Button("StopQRButton", view.qrPanel.transform, main, "StopQRScanner", null, "cancel");
        }
    }
}
