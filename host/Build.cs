// The start's helpers for its scene and prefab table: UI objects, controls and their wiring, as a
// Unity scene would hold them.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Player
{
    static partial class Build
    {
        /// <summary>Panels that cover the screen while visible, with their level: a higher one is in front.</summary>
        public static readonly System.Collections.Generic.Dictionary<GameObject, int> Covers = new System.Collections.Generic.Dictionary<GameObject, int>();

        public static GameObject Cover(GameObject panel, int level)
        {
            Covers[panel] = level;
            return panel;
        }

        /// <summary>A plain object under a parent (or a root).</summary>
        public static GameObject Obj(string name, Transform parent = null, params Type[] components)
        {
            var go = new GameObject(name, false, components);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>A UI object (RectTransform) under a parent.</summary>
        public static GameObject Ui(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name, true, components);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>A text object; a text named after a localization key is translated on load.</summary>
        public static TextMeshProUGUI Text(string name, Transform parent, string text = "")
        {
            var t = Ui(name, parent).AddComponent<TextMeshProUGUI>();
            t.text = text;
            return t;
        }

        /// <summary>A button that calls target.method(arg) when clicked, with a label text named after a key.</summary>
        public static Button Button(string name, Transform parent, Object target, string method, object arg = null, string label = null)
        {
            var go = Ui(name, parent, typeof(Image));
            var b = go.AddComponent<UnityEngine.UI.Button>();
            b.targetGraphic = go.GetComponent<Image>();
            if (target != null) b.onClick.AddPersistentListener(target, method, arg);
            if (label != null) Text(label, go.transform);
            return b;
        }

        /// <summary>A toggle that calls target.method with its value (or with arg) when it changes.</summary>
        public static Toggle Toggle(string name, Transform parent, Object target = null, string method = null, object arg = null, string label = null)
        {
            var go = Ui(name, parent, typeof(Image));
            var t = go.AddComponent<UnityEngine.UI.Toggle>();
            t.graphic = Ui("Checkmark", go.transform, typeof(Image)).GetComponent<Image>();
            t.graphic.enabled = false;
            if (target != null) t.onValueChanged.AddPersistentListener(target, method, arg, arg == null);
            if (label != null) Text(label, go.transform);
            return t;
        }

        /// <summary>An input field with its text and placeholder children.</summary>
        public static TMP_InputField Input(string name, Transform parent, string placeholder = null)
        {
            var go = Ui(name, parent, typeof(Image));
            var f = go.AddComponent<TMP_InputField>();
            var area = Ui("Text Area", go.transform);
            if (placeholder != null) f.placeholder = Text(placeholder, area.transform);
            f.textComponent = Text("Text", area.transform);
            return f;
        }

        /// <summary>A panel with a CanvasGroup.</summary>
        public static GameObject Panel(string name, Transform parent, bool active = true)
        {
            var go = Ui(name, parent, typeof(Image), typeof(CanvasGroup));
            go.SetActive(active);
            return go;
        }

        /// <summary>The camera panel of the media screens: aspect-ratio bands and buttons, shoot, record, stop, switch, cancel.</summary>
        public static (GameObject panel, GameObject ratios, GameObject shoot, GameObject record, GameObject stop, GameObject rotate) CameraPanel(Transform view, Object main)
        {
            var panel = Panel("CameraPanel", view, false);
            var c = panel.transform;
            foreach (var band in new[] { "BlackTop", "BlackBottom", "BlackRight", "BlackLeft" }) Ui(band, c, typeof(Image));
            var ratios = Ui("AspectRatioPanel", c);
            string[] names = { "ratio_free", "ratio_square", "ratio_4_3", "ratio_16_9", "ratio_prism" };
            for (int i = 0; i < names.Length; i++) Button("Ratio" + i, ratios.transform, main, "ChangeAspectRatio", i, names[i]);
            var shoot = Button("TakePictureButton", c, main, "TakePicture", null, "take_picture").gameObject;
            var record = Button("StartVideoButton", c, main, "StartVideoRecording", null, "record");
            var stop = Button("StopVideoButton", c, main, "StopVideoRecording", null, "stop");
            record.onClick.AddPersistentListener(stop.gameObject, "SetActive", true);
            stop.onClick.AddPersistentListener(stop.gameObject, "SetActive", false);
            var rotate = Button("SwitchCameraButton", c, main, "SwitchCamera", null, "switch_camera").gameObject;
            Button("CancelCameraButton", c, main, "CancelPicture", false, "cancel");
            return (panel, ratios, shoot, record.gameObject, stop.gameObject, rotate);
        }

        /// <summary>A hidden panel holding the recorded video's preview (the player tagged VideoPreview).</summary>
        public static GameObject VideoPreviewPanel(Transform view)
        {
            var panel = Panel("VideoPreviewPanel", view, false);
            var preview = Ui("VideoPreview", panel.transform, typeof(RawImage), typeof(UnityEngine.Video.VideoPlayer));
            preview.tag = "VideoPreview";
            preview.GetComponent<UnityEngine.Video.VideoPlayer>().targetTexture = new RenderTexture(640, 360, 0);
            return panel;
        }

        /// <summary>What every screen holds: camera, event system, translations and the modal window.</summary>
        public static void Common()
        {
            foreach (var gone in Covers.Keys.Where(k => k == null).ToList()) Covers.Remove(gone);
            var cam = Obj("Main Camera", null, typeof(Camera), typeof(AudioListener));
            cam.tag = "MainCamera";
            Obj("EventSystem", null, typeof(EventSystem));
            Obj("LanguageHandler", null, typeof(com.pelvania.common.localization.LanguageHandler));
            ModalWindow();
        }

        static void ModalWindow()
        {
            var root = Ui("ModalWindow", null, typeof(Canvas));
            var m = root.AddComponent<ModalWindowHandler>();

            m.messageWindow = Cover(Panel("MessageWindow", root.transform), 10);
            m.messageTitle = Text("MessageTitle", m.messageWindow.transform);
            m.messageText = Text("MessageText", m.messageWindow.transform);
            m.messageExtra = Text("MessageExtra", m.messageWindow.transform);

            m.dialogWindow = Cover(Panel("DialogWindow", root.transform), 11);
            var d = m.dialogWindow.transform;
            m.dialogTitle = Text("DialogTitle", d);
            m.dialogText = Text("DialogText", d);
            m.acceptButton = Button("AcceptButton", d, m, "Accept", null, "accept");
            m.cancelButton = Button("CancelButton", d, m, "Cancel", null, "cancel");
            m.cancelLabel = m.cancelButton.GetComponentInChildren<TextMeshProUGUI>();
            m.okButton = Button("OkButton", d, m, "Ok", null, "ok");
            m.okLabel = m.okButton.GetComponentInChildren<TextMeshProUGUI>();
            m.thirdButton = Button("ThirdButton", d, m, "Third", null, "exit");
            m.thirdLabel = m.thirdButton.GetComponentInChildren<TextMeshProUGUI>();
            m.dontShowToggle = Toggle("DontShowToggle", d, null, null, null, "dont_show");
        }
    }
}
