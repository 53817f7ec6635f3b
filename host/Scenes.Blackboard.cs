// The Blackboard screen (build index 4), the scene editor, as its scene holds it: the 3D board with
// its four markers, the editor's canvas (tool bars, thumbnail menu, camera, audio, video, avatar,
// AR/VR and name panels, the XYZ fields, the code blocks) and the main handler, made after the
// scripts its Start uses (Start runs in the order the objects were made).
//
//   Main Camera        + CameraPanZoomOrbit (off until the view starts it), OutlineEffect, TransformGizmo
//   Scene3D            View3DHandler; Marker0..3 (child 0 Far, 1 Close, 2 Concept plane), MarkerBoard
//   PivotPoint, ModelCamera/ModelRoot (the model thumbnail camera), Selection3D (the selection handles)
//   View               BBViewHandler, ButtonsHandler; child 1 is the MainPanel that a marker pick locks
//   Main               ElementLoader, SceneHelper, DuplicatedConceptsHandler, BBMainHandler
using System.Collections.Generic;
using com.pelvania.blackboard;
using com.pelvania.blackboard.code;
using com.pelvania.common.data;
using com.pelvania.common.utils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;
using static Player.Build;

namespace Player
{
    static partial class Scenes
    {
        /// <summary>
        /// Builds the scene in a fixed order: the 3D board, then the view canvas, then Main and the
        /// panels that need the handlers already made. CodePanel runs before Options because
        /// Options wires its actions button to view.codePanel. The keepButtons lists at the end
        /// read lists that SelectionMenu, BottomTools and Options fill, so those calls must come
        /// first.
        /// </summary>
        static void Blackboard()
        {
            ARVRScene();
            Common();
            var camera = GameObject.Find("Main Camera");
            // The three camera components are added switched off, so the camera does nothing extra
            // until another script enables them.
            camera.AddComponent<CameraPanZoomOrbit>().enabled = false;
            camera.AddComponent<cakeslice.OutlineEffect>().enabled = false;
            camera.AddComponent<RuntimeGizmos.TransformGizmo>().enabled = false;

            // The board stands in front of every camera pose BBViewHandler uses; a marker is 12.8
            // board units from the next.
            var view3D = Obj("Scene3D").AddComponent<View3DHandler>();
            // With scale 50, the marker local x values of -19.2, -6.4, 6.4 and 19.2 land at world
            // x -1460, -820, -180 and 460, at y -300 and z 1200.
            view3D.transform.position = new Vector3(-500, -300, 1200);
            view3D.transform.localScale = Vector3.one * 50;
            // The list and the event are created here, so View3DHandler never starts with a null
            // markers list or a null onMarkerSelected.
            view3D.markers = new List<GameObject>();
            view3D.onMarkerSelected = new UnityEvent();
            for (int i = 0; i < 4; i++)
            {
                var marker = Obj("Marker" + i, view3D.transform);
                // Trace: i = 0 gives -19.2 and i = 3 gives 19.2, so the four markers are centred
                // on the Scene3D origin.
                marker.transform.localPosition = new Vector3(-19.2f + 12.8f * i, 0, 0);
                Obj("Far", marker.transform);
                Obj("Close", marker.transform);
                // The concept plane is a unit quad with an unlit textured material and a box
                // collider of the same 1 by 1 size and zero depth.
                var concept = Obj("Concept", marker.transform, typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider));
                concept.GetComponent<MeshFilter>().sharedMesh = Mesh.Primitive(PrimitiveType.Quad);
                concept.GetComponent<MeshRenderer>().material = new Material(Shader.Find("Unlit/Texture"));
                concept.GetComponent<BoxCollider>().size = new Vector3(1, 1, 0);
                // The collider starts disabled, so the concept plane takes no raycast hits until
                // some other code turns the collider on.
                concept.GetComponent<BoxCollider>().enabled = false;
                // The concept quad sits 0.05 along local z, in front of the marker board at 0.1,
                // so the two surfaces are not in the same plane.
                concept.transform.localPosition = new Vector3(0, 0, 0.05f);
                // Only Marker0 starts active, and the other three start hidden.
                marker.SetActive(i == 0);
                view3D.markers.Add(marker);
            }
            // The marker backgrounds (a world-space canvas, 640 units a marker) under the markers.
            var board = Ui("MarkerBoard", view3D.transform, typeof(Canvas));
            board.transform.localPosition = new Vector3(-29.44f, 0, 0.1f);
            // A scale of 0.02 turns the 640 canvas units between backgrounds into 12.8 board
            // units, the marker spacing.
            board.transform.localScale = Vector3.one * 0.02f;
            var markerBgs = new List<GameObject>();
            for (int i = 0; i < 4; i++)
            {
                var bg = Ui("MarkerBg" + i, board.transform, typeof(Image));
                ((RectTransform)bg.transform).anchoredPosition = new Vector2(512 + 640 * i, 0);
                markerBgs.Add(bg);
            }
            // The marker area label belongs to the first background only.
            var markerArea = Text("MarkerArea", markerBgs[0].transform);
            var pivot = Obj("PivotPoint");
            var modelCamera = Obj("ModelCamera", null, typeof(Camera));
            // ModelRoot sits 10 units along the thumbnail camera's local z, so a model placed
            // under it appears in that camera's view.
            var modelRoot = Obj("ModelRoot", modelCamera.transform);
            modelRoot.transform.localPosition = new Vector3(0, 0, 10);
            // The thumbnail camera starts inactive and renders nothing until something activates
            // it.
            modelCamera.SetActive(false);

            // BBViewHandler and ButtonsHandler share the View canvas object, and v is the parent
            // of every screen panel below.
            var view = Ui("View", null, typeof(Canvas)).AddComponent<BBViewHandler>();
            var buttons = view.gameObject.AddComponent<ButtonsHandler>();
            var v = view.transform;
            view.scene3D = view3D.gameObject;
            view.pivotPoint = pivot;
            view.markerBgs = markerBgs;
            view.markerArea = markerArea;

            // Child 0: shown while the user picks the marker for a new element (a tap on it).
            view.selectMarkerPanel = Panel("SelectMarkerPanel", v, false);
            Text("select_marker", view.selectMarkerPanel.transform);
            // MainPanel is the second child of View because SelectMarkerPanel was created first.
            view.mainPanel = Panel("MainPanel", v);
            var m = view.mainPanel.transform;

            // The selection handles are made before the XYZ panel, and the XYZ handler is then
            // given to them.
            var selection3D = Selection3D(view);
            var xyz = XYZPanel(m);
            selection3D.xyzHandler = xyz;
            view.gizmoPanel = selection3D.gameObject;

            // Main comes after the scripts its Start uses (the board, the view, the selection) and
            // carries the loader, the scene helper and the linked-markers handler before BBMainHandler.
            var mainGO = Obj("Main", null, typeof(ElementLoader), typeof(SceneHelper), typeof(DuplicatedConceptsHandler));
            var main = mainGO.AddComponent<BBMainHandler>();
            var loader = mainGO.GetComponent<ElementLoader>();
            var helper = mainGO.GetComponent<SceneHelper>();
            // A single chained assignment gives the loader and the scene helper the same
            // View3DHandler.
            loader.view3DHandler = helper.view3DHandler = view3D;
            loader.modelRoot = modelRoot.transform;
            // onSceneLoaded is created empty here, so subscribers can attach without a null check.
            helper.onSceneLoaded = new UnityEvent();
            main.viewHandler = view;
            main.view3DHandler = view3D;

            // Top tools: leave, preview in AR or VR, save, start again.
            var top = Ui("TopTools", m).AddComponent<TopToolsHandler>();
            main.topToolsHandler = top;
            Button("BackButton", top.transform, main, "GoBack", null, "back");
            // Each Button call here passes its owning object, method name, argument and label. The
            // returned button is also kept on TopToolsHandler, which then resets them together.
            top.previewAR = Button("PreviewARButton", top.transform, main, "PreviewAR", 0, "preview_ar");
            top.previewVR = Button("PreviewVRButton", top.transform, main, "PreviewVR", null, "preview_vr");
            top.save = Button("SaveButton", top.transform, main, "SaveScene", false, "save");
            top.deleteAll = Button("DeleteSceneButton", top.transform, main, "DeleteScene", null, "delete_scene");
            top.ResetButtons();
            // The project type image gets six empty sprite slots.
            Ui("ProjectType", m, typeof(Image)).AddComponent<ProjectType>().sprites = new Sprite[6];

            // Far/close (separated/together) switch; BBViewHandler labels it by scene type.
            view.farClosePanel = Ui("FarClosePanel", m);
            // Both buttons call the same method, SwitchFarClose, with true for far and false for
            // close.
            Button("FarButton", view.farClosePanel.transform, main, "SwitchFarClose", true, "far");
            Button("CloseButton", view.farClosePanel.transform, main, "SwitchFarClose", false, "close");

            main.codeHandler = CodePanel(view, view3D);
            var selection = SelectionMenu(m, main, buttons);
            main.selectionHandler = selection;
            main.optionsHandler = Options(m, main, view, buttons);
            // BottomTools also returns the colour picker it created inside the colour panel,
            // through the out parameter.
            main.bottomToolsHandler = BottomTools(m, main, buttons, out var picker);
            main.colorPicker = picker;
            main.xyzPanelHandler = xyz;
            main.animationsPanelHandler = AnimationsPanel(m, main);
            main.talkPanelHandler = TalkPanel(m, main);

            CameraPanels(view, main);
            OtherPanels(view, main);
            // The avatar web view is created inactive on View and not on MainPanel.
            Ui("AvatarWebView", v).AddComponent<AvatarWebView>().gameObject.SetActive(false);
            // The tool buttons that stay pressed, each in its family; every other family is empty.
            buttons.keepButtons = new List<Button>(buttons.selectionButtons);
            // The keep list is built from the menu's eight type buttons, then the two bottom bar
            // lists, then the mirror button from Options.
            buttons.keepButtons.AddRange(main.bottomToolsHandler.keepButtons);
            buttons.keepButtons.AddRange(main.bottomToolsHandler.keepButtons2);
            buttons.keepButtons.AddRange(main.optionsHandler.keepButtons);
            // GetFields returns the public fields of ButtonsHandler. Each one still null at this
            // point gets an empty List<Button>, and the families already assigned above keep their
            // lists.
            foreach (var f in typeof(ButtonsHandler).GetFields())
                if (f.GetValue(buttons) == null) f.SetValue(buttons, new List<Button>());
        }

        /// <summary>The selection handles (a world-space canvas that follows the selected element).</summary>
        static Selection3DHandler Selection3D(BBViewHandler view)
        {
            // The handles canvas is a root object with no parent, separate from the View canvas.
            var root = Ui("Selection3D", null, typeof(Canvas));
            var selection = root.AddComponent<Selection3DHandler>();
            // Both selection events are created here, so listeners can subscribe as soon as the
            // handler exists.
            selection.onNewTargetSelected = new UnityEvent();
            selection.onNoTargetSelected = new UnityEvent();
            selection.normalColor = Color.white;
            selection.selectedColor = Color.yellow;
            var panel = Ui("Panel", Ui("Handles", root.transform).transform, typeof(CanvasGroup));
            // The handles and presses arrays are paired by index: ScaleHandle goes with OnScale,
            // RotateVHandle with OnRotateV, and RotateHHandle with OnRotateH.
            string[] handles = { "ScaleHandle", "RotateVHandle", "RotateHHandle" };
            string[] presses = { "OnScale", "OnRotateV", "OnRotateH" };
            for (int i = 0; i < 3; i++)
            {
                var handle = Ui(handles[i], panel.transform, typeof(CanvasGroup)).AddComponent<Selection3DButton>();
                Ui("Icon", Ui("Frame", handle.transform).transform, typeof(Image));
                // Trace: for i = 0, button down calls OnScalePressed and button up calls
                // OnScaleReleased on the selection handler.
                handle.onButtonDown.AddPersistentListener(selection, presses[i] + "Pressed");
                handle.onButtonUp.AddPersistentListener(selection, presses[i] + "Released");
            }
            return selection;
        }

        /// <summary>The XYZ fields: move (X, Y, Z) or rotate, and scale (U); hidden until the gizmo moves something.</summary>
        static XYZPanelHandler XYZPanel(Transform parent)
        {
            var panel = Panel("XYZPanel", parent);
            var group = panel.GetComponent<CanvasGroup>();
            // Alpha 0 with blocksRaycasts false keeps the panel active but invisible and lets
            // pointer input pass through it. The selection panel, the bottom bar, the animations
            // panel and the talk panel start the same way.
            group.alpha = 0;
            group.blocksRaycasts = false;
            var xyz = panel.AddComponent<XYZPanelHandler>();
            xyz.move_P = Ui("MovePanel", panel.transform);
            xyz.rotScale_P = Ui("ScalePanel", panel.transform);
            // The icons list holds move, rotate and scale in that order.
            xyz.icons = new List<GameObject> { Ui("MoveIcon", panel.transform), Ui("RotateIcon", panel.transform), Ui("ScaleIcon", panel.transform) };
            // The local helper wires one field. Select and deselect call the UserSelected
            // property's setter, by its method name, with true and false, and ending an edit calls
            // the named handler with the field itself.
            TMP_InputField Field(string name, Transform p, string changed)
            {
                var f = Input(name, p);
                f.onSelect.AddPersistentListener(xyz, "set_UserSelected", true);
                f.onDeselect.AddPersistentListener(xyz, "set_UserSelected", false);
                f.onEndEdit.AddPersistentListener(xyz, changed, f);
                return f;
            }
            // X, Y and Z go under the move panel, while U goes under the rotate/scale panel.
            xyz.x_IF = Field("X", xyz.move_P.transform, "XChanged");
            xyz.y_IF = Field("Y", xyz.move_P.transform, "YChanged");
            xyz.z_IF = Field("Z", xyz.move_P.transform, "ZChanged");
            xyz.u_IF = Field("U", xyz.rotScale_P.transform, "UChanged");
            return xyz;
        }

        /// <summary>The content-type menu and its thumbnail panel (fixed buttons, archive items, fonts, shapes).</summary>
        static SelectionHandler SelectionMenu(Transform m, BBMainHandler main, ButtonsHandler buttons)
        {
            var panelGO = Panel("SelectionPanel", m);
            panelGO.GetComponent<CanvasGroup>().alpha = 0;
            panelGO.GetComponent<CanvasGroup>().blocksRaycasts = false;
            var panel = panelGO.AddComponent<SelectionPanelHandler>();
            var scroll = Ui("ThumbScroll", panelGO.transform).AddComponent<ScrollRect>();
            // One RectTransform serves as both the scroll view's content and the panel's
            // selectionSV, so the thumbnails placed there are the ones that scroll.
            panel.selectionSV = scroll.content = (RectTransform)Ui("ThumbContent", scroll.transform, typeof(GridLayoutGroup)).transform;
            // The fourteen fixed buttons, in the order FillThumbnailGrid shows them by content type.
            (string name, string method, string label)[] fixedButtons =
            {
                ("LoadMarkerButton", "LoadMarker", "load_marker"), ("MarkerPictureButton", "MarkerPicture", "take_marker"),
                ("LoadImageButton", "LoadImage", "load_image"), ("ImagePictureButton", "ImagePicture", "take_image"),
                ("LoadAudioButton", "LoadAudio", "load_audio"), ("AudioRecordButton", "AudioRecord", "record_audio"),
                ("VideoRecordButton", "VideoRecord", "record_video"), ("LoadVideoButton", "LoadVideo", "load_video"),
                ("LoadModelButton", "LoadModel", "load_model"),
                ("LoadAvatarButton", "LoadAvatar", "load_avatar"), ("CreateAvatarButton", "CreateAvatar", "create_avatar"),
                ("SpareButton1", null, null), ("SpareButton2", null, null), ("SpareButton3", null, null),
            };
            // The three spare buttons have no method, so they get no target object.
            foreach (var b in fixedButtons)
            {
                var button = Button(b.name, panel.selectionSV, b.method == null ? null : main, b.method, null, b.label);
                Ui("bg", button.transform, typeof(Image));
                // Every fixed button starts inactive.
                button.gameObject.SetActive(false);
            }

            // An archive item: clicked it is placed; a long press shows the delete buttons.
            var thumb = Button("Thumbnail", m, null, null);
            // A click calls LoadElement with the thumbnail's own GameObject.
            thumb.onClick.AddPersistentListener(main, "LoadElement", thumb.gameObject);
            Ui("bg", thumb.transform, typeof(Image));
            Ui("image", thumb.transform, typeof(RawImage), typeof(AspectRatioFitter));
            // The delete button passes the thumbnail's GameObject to DeleteElementFromDDBB and
            // starts hidden.
            Button("delete_b", thumb.transform, main, "DeleteElementFromDDBB", thumb.gameObject).gameObject.SetActive(false);
            Text("Name", thumb.transform);
            thumb.gameObject.AddComponent<ButtonLongPress>().onLongPress.AddPersistentListener(panel, "ShowDeleteButtons");
            thumb.gameObject.SetActive(false);
            panel.thumbGO = thumb.gameObject;

            // Texts: one button a font; shapes: one a shape folder of StreamingAssets/shapes.
            panel.fontsSV = Ui("Fonts", panelGO.transform).transform;
            foreach (var font in TextFonts)
            {
                // The button name is the font name with its spaces removed plus "_b". Each button
                // shows the shared label font_text in its own font.
                var button = Button(font.Replace(" ", "") + "_b", panel.fontsSV, null, null, null, "font_text");
                // LoadElement receives the clicked button's GameObject, as it does for the archive
                // thumbnail.
                button.onClick.AddPersistentListener(main, "LoadElement", button.gameObject);
                // The background is moved to first child, so it draws behind the button's other
                // children, including the label whose font is set next.
                Ui("bg", button.transform, typeof(Image)).transform.SetAsFirstSibling();
                button.GetComponentInChildren<TextMeshProUGUI>().font = TextFont(font);
            }
            // Both the fonts list and the shapes list start inactive.
            panel.fontsSV.gameObject.SetActive(false);
            panel.shapesSV = Ui("Shapes", panelGO.transform).transform;
            foreach (var shape in new[] { "cube", "sphere", "pyramid" })
            {
                // The button names are cube_b, sphere_b and pyramid_b, with labels shape_cube and
                // the like.
                var button = Button(shape + "_b", panel.shapesSV, null, null, null, "shape_" + shape);
                button.onClick.AddPersistentListener(main, "LoadElement", button.gameObject);
                Ui("bg", button.transform, typeof(Image));
            }
            panel.shapesSV.gameObject.SetActive(false);

            // The menu: marker, image, audio, video, model, text, shape, avatar (named type + 2 characters).
            var left = Ui("LeftPanel", m);
            var menu = Ui("Menu", left.transform, typeof(VerticalLayoutGroup));
            var selection = menu.AddComponent<SelectionHandler>();
            selection.onSelected = new UnityEvent();
            selection.selectionPanel = panelGO;
            selection.buttonsHandler = buttons;
            selection.selections = new List<GameObject>();
            buttons.selectionButtons = new List<Button>();
            // The types and labels arrays are paired by index. The type "concept" is the one
            // labelled "markers".
            string[] types = { "concept", "image", "audio", "video", "model", "text", "shape", "avatar" };
            string[] labels = { "markers", "images", "audios", "videos", "models", "text", "shape", "avatars" };
            for (int i = 0; i < types.Length; i++)
            {
                // Each button name is its type plus "_b", for example concept_b or avatar_b.
                var button = Button(types[i] + "_b", menu.transform, null, null, null, labels[i]);
                // The fonts and shapes lists belong to their own buttons: each button hides them.
                button.onClick.AddPersistentListener(panel.fontsSV.gameObject, "SetActive", false);
                button.onClick.AddPersistentListener(panel.shapesSV.gameObject, "SetActive", false);
                // OnSelected receives the clicked button.
                button.onClick.AddPersistentListener(selection, "OnSelected", button);
                // Trace: i = 0 gives (0.4, 0.6, 0.9) and i = 7 gives (0.89, 0.6, 0.41), so the
                // tint moves from blue toward orange down the menu.
                Ui("bg", button.transform, typeof(Image)).GetComponent<Image>().color = new Color(0.4f + i * 0.07f, 0.6f, 0.9f - i * 0.07f);
                selection.selections.Add(button.gameObject);
                // The same eight buttons go into selections, as GameObjects, and into the
                // ButtonsHandler selection family.
                buttons.selectionButtons.Add(button);
            }
            // The Next and Previous buttons are added to the menu layout after the eight type
            // buttons.
            selection.next = Button("NextButton", menu.transform, selection, "Next", null, "next").gameObject;
            selection.previous = Button("PreviousButton", menu.transform, selection, "Previous", null, "previous").gameObject;
            return selection;
        }

        /// <summary>Actions on the selected element: code blocks, delete, mirror, duplicate, move/scale.</summary>
        static OptionsHandler Options(Transform m, BBMainHandler main, BBViewHandler view, ButtonsHandler buttons)
        {
            var options = Ui("Options", m).AddComponent<OptionsHandler>();
            var o = options.transform;
            // The actions button turns the code panel on through SetActive(true), and
            // CloseCodeButton turns it off again.
            var actions = Button("ActionsButton", o, view.codePanel, "SetActive", true, "actions");
            var delete = Button("DeleteElementButton", o, main, "DeleteElement", null, "delete");
            var mirror = Button("MirrorButton", o, options, "OpenCloseMirrorPanel", null, "mirror");
            var duplicate = Button("DuplicateButton", o, main, "Duplicate", null, "duplicate");
            var moveScale = Button("MoveScaleButton", o, main, "SwitchMoveScale", null, "move_scale");
            Ui("icon", moveScale.transform);
            // The buttons list holds the five actions in creation order.
            options.buttons = new List<GameObject> { actions.gameObject, delete.gameObject, mirror.gameObject, duplicate.gameObject, moveScale.gameObject };
            options.keepButtons = new List<Button> { mirror };
            // Each action button reports itself to OnSelected before its own listener added above,
            // because that listener was registered first.
            foreach (var b in new[] { actions, delete, mirror, duplicate, moveScale }) b.onClick.AddPersistentListener(options, "OnSelected", b);
            // The mirror button alone forms the ButtonsHandler manipulate family.
            buttons.manipulateButtons = new List<Button> { mirror };
            options.mirrorPanel = Ui("MirrorPanel", o);
            string[] axes = { "MirrorXButton", "MirrorYButton", "MirrorZButton" };
            // Trace: i = 1 creates MirrorYButton with label mirror_y and calls Mirror(1). The axes
            // are 0 for X, 1 for Y and 2 for Z.
            for (int i = 0; i < 3; i++) Button(axes[i], options.mirrorPanel.transform, main, "Mirror", i, "mirror_" + "xyz"[i]);
            options.mirrorPanel.SetActive(false);
            // HideMeOnClick on the mirror button is pointed at the mirror panel, and SwitchButton
            // runs after OnSelected and OpenCloseMirrorPanel on each click.
            var hide = mirror.gameObject.AddComponent<HideMeOnClick>();
            hide.myPanel = options.mirrorPanel;
            mirror.onClick.AddPersistentListener(hide, "SwitchButton");
            // All five action buttons start hidden.
            foreach (var b in options.buttons) b.SetActive(false);
            return options;
        }

        /// <summary>The bottom tool bar, paged by six: play/stop, loop, text, size, bold, italic,
        /// underline, four alignments, colour, shape colour, animations, talk.</summary>
        static BottomToolsHandler BottomTools(Transform m, BBMainHandler main, ButtonsHandler buttons, out FlexibleColorPicker picker)
        {
            var barGO = Panel("BottomTools", m);
            barGO.GetComponent<CanvasGroup>().alpha = 0;
            barGO.GetComponent<CanvasGroup>().blocksRaycasts = false;
            var bar = barGO.AddComponent<BottomToolsHandler>();
            var b = barGO.transform;

            // The text and size panels are filled while hidden, so the text shown (and the size
            // field) sit on the panel object itself: GetComponentInChildren searches an inactive
            // object but not its children.
            bar.textPanel = Text("TextPanel", m).gameObject;
            // The text input sits under the text panel, which is later switched off.
            var text = Input("TextInput", bar.textPanel.transform);
            // Every keystroke calls OnWritingText with the field, and ending an edit calls
            // OnWritingTextEnd.
            text.onValueChanged.AddPersistentListener(main, "OnWritingText", text);
            text.onEndEdit.AddPersistentListener(main, "OnWritingTextEnd", text);
            bar.textPanel.SetActive(false);
            // The size panel is the input field itself, so its plus and minus buttons are children
            // of the field.
            var size = Input("SizePanel", m);
            bar.sizePanel = size.gameObject;
            // Changes call SetSize while typing and SetSizeFinal when editing ends, each with the
            // field.
            size.onValueChanged.AddPersistentListener(main, "SetSize", size);
            size.onEndEdit.AddPersistentListener(main, "SetSizeFinal", size);
            // The plus and minus buttons pass the size field to ScaleSizeUp and ScaleSizeDown.
            Button("SizeUpButton", size.transform, main, "ScaleSizeUp", size, "plus");
            Button("SizeDownButton", size.transform, main, "ScaleSizeDown", size, "minus");
            bar.sizePanel.SetActive(false);
            bar.colorPickerPanel = Panel("ColorPickerPanel", m, false);
            // The colour picker lives on the colour panel, and BottomTools passes it back through
            // picker.
            picker = bar.colorPickerPanel.AddComponent<FlexibleColorPicker>();
            picker.hexInput = Input("ColorHexInput", bar.colorPickerPanel.transform);
            picker.hexInput.onEndEdit.AddPersistentListener(picker, "TypeHex", null, true);

            (string name, string method, object arg, string label)[] tools =
            {
                ("PlayStopButton", "SetPlayPause", null, "play"), ("LoopButton", "SetLoop", null, "loop"),
                ("TextButton", "ShowHideTextPanel", null, "text"), ("SizeButton", "ShowHideSizePanel", null, "size"),
                ("BoldButton", "SetBold", null, "bold"), ("ItalicButton", "SetItalic", null, "italic"), ("UnderlineButton", "SetUnderline", null, "underline"),
                ("AlignLeftButton", "SetFontAlignment", 0, "align_left"), ("AlignCenterButton", "SetFontAlignment", 1, "align_center"),
                ("AlignRightButton", "SetFontAlignment", 2, "align_right"), ("AlignJustifiedButton", "SetFontAlignment", 3, "align_justified"),
                ("ColorButton", "ShowHideColorPicker", bar.colorPickerPanel, "color"), ("ShapeColorButton", "ShowHideColorPicker", bar.colorPickerPanel, "color"),
                ("AnimationsButton", "ShowAnimationsPanel", null, "animations"), ("TalkButton", "ShowTalkPanel", null, "talk"),
            };
            // The tools array holds fifteen entries, and their indices 0 to 14 are the ones used
            // in the lists below.
            bar.buttons = new List<GameObject>();
            var all = new List<Button>();
            foreach (var t in tools)
            {
                var button = Button(t.name, b, null, null);
                // Play/stop and loop skip OnSelected and pass their own GameObject to the main
                // method, so that method can swap their two icon children.
                if (t.name == "PlayStopButton" || t.name == "LoopButton")
                {
                    // Play/stop: child 0 the play icon, 1 the stop icon; loop: child 0 off, 1 on.
                    Ui(t.name == "LoopButton" ? "NoLoopIcon" : "PlayIcon", button.transform);
                    // The second icon starts hidden, so the button starts showing play, or loop
                    // off.
                    Ui(t.name == "LoopButton" ? "LoopIcon" : "StopIcon", button.transform).SetActive(false);
                    button.onClick.AddPersistentListener(main, t.method, button.gameObject);
                }
                else
                {
                    // OnSelected is registered before the tool's own method, so the bar records
                    // the pressed button first.
                    button.onClick.AddPersistentListener(bar, "OnSelected", button);
                    // The alignment tools pass 0 to 3 for left, center, right and justified. Both
                    // colour tools pass the colour panel.
                    button.onClick.AddPersistentListener(main, t.method, t.arg);
                }
                // Each tool's label text object is named after its label key.
                Text(t.label, button.transform);
                bar.buttons.Add(button.gameObject);
                all.Add(button);
            }
            bar.next = Button("NextToolsButton", b, bar, "Next", null, "next").gameObject;
            bar.previous = Button("PreviousToolsButton", b, bar, "Previous", null, "previous").gameObject;
            // Trace: keepButtons holds text, size, bold, italic, underline, colour, shape colour,
            // animations and talk (indices 2 to 6 and 11 to 14). keepButtons2 holds the four
            // alignments (7 to 10).
            bar.keepButtons = new List<Button> { all[2], all[3], all[4], all[5], all[6], all[11], all[12], all[13], all[14] };
            bar.keepButtons2 = new List<Button> { all[7], all[8], all[9], all[10] };
            // Each ButtonsHandler family gets its tool by index: textButtons gets text,
            // textButtons2 size, on through textButtons7, which gets colour.
            buttons.textButtons = new List<Button> { all[2] };
            buttons.textButtons2 = new List<Button> { all[3] };
            buttons.textButtons3 = new List<Button> { all[4] };
            buttons.textButtons4 = new List<Button> { all[5] };
            buttons.textButtons5 = new List<Button> { all[6] };
            buttons.textButtons6 = new List<Button> { all[7], all[8], all[9], all[10] };
            buttons.textButtons7 = new List<Button> { all[11] };
            // Shape colour, animations and talk are the only bottom tools in the shape and avatar
            // families.
            buttons.shapeButtons = new List<Button> { all[12] };
            buttons.avatarButtons = new List<Button> { all[13] };
            buttons.avatarButtons2 = new List<Button> { all[14] };
            // All tools and both paging buttons start hidden.
            foreach (var go in bar.buttons) go.SetActive(false);
            bar.next.SetActive(false);
            bar.previous.SetActive(false);
            return bar;
        }

        /// <summary>An entry of the avatar panels: child 4 is its order badge.</summary>
        static Button Entry(string name, Transform parent, BBMainHandler main, string method, string label)
        {
            var button = Button(name, parent, null, null);
            // Trace: a method starting with "On" gets the entry's GameObject, so
            // OnAnimationClicked receives the entry. LoadAudioForAvatar gets null.
            button.onClick.AddPersistentListener(main, method, method.StartsWith("On") ? button.gameObject : null);
            Ui("bg", button.transform, typeof(Image));
            Ui("image", button.transform, typeof(RawImage));
            Text(label, button.transform);
            Ui("icon", button.transform, typeof(Image));
            // The badge is the fifth child, after bg, image, label and icon.
            var badge = Ui("Order", button.transform, typeof(Image));
            Text("Number", badge.transform);
            // The order badge starts hidden.
            badge.SetActive(false);
            return button;
        }

        static AnimationsPanelHandler AnimationsPanel(Transform m, BBMainHandler main)
        {
            var panel = Panel("AnimationsPanel", m);
            panel.GetComponent<CanvasGroup>().alpha = 0;
            panel.GetComponent<CanvasGroup>().blocksRaycasts = false;
            var animations = panel.AddComponent<AnimationsPanelHandler>();
            animations.content = Ui("AnimationsContent", Ui("AnimationsScroll", panel.transform, typeof(ScrollRect)).transform).transform;
            foreach (var clip in new[] { "anim_idle", "anim_wave", "anim_dance" })
                Entry(clip.Substring(5) + "_b", animations.content, main, "OnAnimationClicked", clip);
            // defButton is the first child of the content, the idle entry made first by the loop
            // above.
            animations.defButton = animations.content.GetChild(0).gameObject;
            animations.loop = Toggle("LoopAnim_t", panel.transform, null, null, null, "loop");
            // SetLoopAvatar receives the toggle itself. The talk panel's loop toggle calls the
            // same method with its own toggle.
            animations.loop.onValueChanged.AddPersistentListener(main, "SetLoopAvatar", animations.loop);
            Button("CloseAnimationsButton", panel.transform, animations, "HideAnimations", null, "close");
            return animations;
        }

        static TalkPanelHandler TalkPanel(Transform m, BBMainHandler main)
        {
            var panel = Panel("TalkPanel", m);
            panel.GetComponent<CanvasGroup>().alpha = 0;
            panel.GetComponent<CanvasGroup>().blocksRaycasts = false;
            var talk = panel.AddComponent<TalkPanelHandler>();
            talk.content = Ui("TalkContent", Ui("TalkScroll", panel.transform, typeof(ScrollRect)).transform).transform;
            // Three fixed entries: the two ways to add a talk audio, then the audio template.
            Entry("LoadAudioForAvatarButton", talk.content, main, "LoadAudioForAvatar", "load_audio");
            Entry("AudioRecordForAvatarButton", talk.content, main, "AudioRecordForAvatar", "record_audio");
            // The audio template is the third entry and calls OnAudioClicked with its own
            // GameObject.
            talk.defButton = Entry("AudioEntry", talk.content, main, "OnAudioClicked", "audio").gameObject;
            // The template starts hidden.
            talk.defButton.SetActive(false);
            talk.loop = Toggle("LoopAudio_t", panel.transform, null, null, null, "loop");
            talk.loop.onValueChanged.AddPersistentListener(main, "SetLoopAvatar", talk.loop);
            Button("CloseTalkButton", panel.transform, talk, "HidePanel", null, "close");
            return talk;
        }

        /// <summary>The code blocks: the palette (from) and the scene's blocks (to), with the drag handler.</summary>
        static CodeHandler CodePanel(BBViewHandler view, View3DHandler view3D)
        {
            var panel = view.codePanel = Ui("CodePanel", view.transform);
            var dragDrop = panel.AddComponent<DragAndDropHandler>();
            // The drag handler's canvas is the code panel's own transform.
            dragDrop.canvas = panel.transform;
            dragDrop.guideGO = Ui("Guide", panel.transform, typeof(Image));
            dragDrop.guideGO.SetActive(false);

            var from = Ui("FromPanel", panel.transform, typeof(VerticalLayoutGroup));
            ((RectTransform)from.transform).sizeDelta = new Vector2(360, 600);
            // A width of 360 with 20 of padding on each side leaves 320 for the palette blocks,
            // which are stacked 10 apart.
            from.GetComponent<VerticalLayoutGroup>().padding = new RectOffset(20, 20, 20, 20);
            from.GetComponent<VerticalLayoutGroup>().spacing = 10;
            var palette = from.AddComponent<FromPanelHandler>();
            palette.prefabs = new List<GameObject>();
            foreach (var name in new[] { "OnTimer", "OnTouch", "KeepVisible", "HideOnNext" })
                palette.prefabs.Add(Resources.Load<GameObject>("Code/" + name));
            dragDrop.fromPanel = from;

            var scroll = Ui("ToScroll", panel.transform, typeof(ScrollRect));
            ((RectTransform)scroll.transform).sizeDelta = new Vector2(1200, 900);
            var to = Ui("ToPanel", scroll.transform);
            to.AddComponent<ToPanelHandler>();
            var container = Ui("Container", to.transform, typeof(Drop));
            ((RectTransform)container.transform).sizeDelta = new Vector2(1160, 860);
            var drop = container.GetComponent<Drop>();
            // The container starts unlocked, and its children condition lists only TYPES.Start.
            drop.locked = false;
            drop.conditions.children = new List<DragAndDropHandler.TYPES> { DragAndDropHandler.TYPES.Start };
            dragDrop.toPanel = to;

            var code = panel.AddComponent<CodeHandler>();
            code.dragDropHandler = dragDrop;
            code.view3DHandler = view3D;
            // CodeHandler is given the container, not ToPanel, as its toPanel, while the drag
            // handler keeps ToPanel.
            code.toPanel = container;
            code.prefabGOs = new List<GameObject>();
            // The block prefabs load from the same Resources/Code folder, named by the CodeBlocks
            // list.
            foreach (var name in CodeBlocks)
                code.prefabGOs.Add(Resources.Load<GameObject>("Code/" + name));
            // The close button targets the code panel, which is also this method's return object's
            // host, with SetActive(false).
            Button("CloseCodeButton", panel.transform, panel, "SetActive", false, "close");
            return code;
        }

        /// <summary>Camera (pictures, video), screenshot, video preview and name, and the audio recorder.</summary>
        static void CameraPanels(BBViewHandler view, BBMainHandler main)
        {
            var v = view.transform;
            (view.cameraPanel, view.aspectRatioPanel, view.cameraButton, view.videoButton, view.stopButton, view.cameraRotButtonPic) = CameraPanel(v, main);

            view.screenshotPanel = Panel("ScreenshotPanel", v, false);
            Ui("Screenshot", view.screenshotPanel.transform, typeof(RawImage), typeof(RawImageFitter));
            Button("SavePictureButton", view.screenshotPanel.transform, main, "SavePicture", null, "save");
            // CancelPicture receives true from the retake button.
            Button("RetakePictureButton", view.screenshotPanel.transform, main, "CancelPicture", true, "cancel");

            view.videoPreviewPanel = VideoPreviewPanel(v);
            view.videoNamePanel = Panel("VideoNamePanel", v, false);
            var videoName = Input("VideoNameInput", view.videoNamePanel.transform, "video_name");
            // The name button and the save button both pass the video name field to main.
            Button("VideoNameButton", view.videoNamePanel.transform, main, "SetVideoName", videoName, "default_name");
            // Saving calls SaveVideo first, then hides the name panel and the preview panel, in
            // that order.
            var saveVideo = Button("SaveVideoButton", view.videoNamePanel.transform, main, "SaveVideo", videoName, "save");
            saveVideo.onClick.AddPersistentListener(view.videoNamePanel, "SetActive", false);
            saveVideo.onClick.AddPersistentListener(view.videoPreviewPanel, "SetActive", false);
            // Keep opens the name panel without hiding the preview, which is hidden only on save
            // or discard.
            Button("KeepVideoButton", view.videoPreviewPanel.transform, view.videoNamePanel, "SetActive", true, "save");
            var discard = Button("DiscardVideoButton", view.videoPreviewPanel.transform, main, "CancelVideo", null, "cancel");
            discard.onClick.AddPersistentListener(view.videoPreviewPanel, "SetActive", false);

            // Audio recorder: child 0 holds its buttons, the third of them closes it.
            view.audioPanel = Cover(Panel("AudioPanel", v, false), 3);
            // playOnAwake is off, so activating the panel does not start playback.
            view.audioPanel.AddComponent<AudioSource>().playOnAwake = false;
            var a = Ui("AudioWindow", view.audioPanel.transform).transform;
            Button("StartAudioButton", a, main, "StartAudioRecording", null, "record");
            Button("StopAudioButton", a, main, "StopAudioRecording", null, "stop");
            // Cancel calls CancelAudio and then hides the panel.
            var close = Button("CloseAudioButton", a, main, "CancelAudio", null, "cancel");
            close.onClick.AddPersistentListener(view.audioPanel, "SetActive", false);
            Button("ReplayAudioButton", a, main, "ReplayAudio", null, "play");
            Button("StopReplayButton", a, main, "StopAudio", null, "stop_play");
            var audioName = Input("AudioNameInput", a, "audio_name");
            Button("AudioNameButton", a, main, "SetAudioName", audioName, "default_name");
            // Saving calls SaveAudio with the name field and then hides the panel.
            Button("SaveAudioButton", a, main, "SaveAudio", audioName, "save").onClick.AddPersistentListener(view.audioPanel, "SetActive", false);
        }

        /// <summary>AR/VR preview, avatar address, and the project name asked on leaving.</summary>
        static void OtherPanels(BBViewHandler view, BBMainHandler main)
        {
            var v = view.transform;
            view.arvrPanel = Panel("ARVRPanel", v, false);
            Button("StopPreviewButton", view.arvrPanel.transform, main, "StopARVRPreview", null, "back");
            // The AR camera switch is stored on the view as a GameObject.
            view.cameraRotButton = Button("SwitchARCameraButton", view.arvrPanel.transform, main, "SwitchARCamera", null, "switch_camera").gameObject;

            view.avatarUrlPanel = Cover(Panel("AvatarUrlPanel", v, false), 3);
            var u = view.avatarUrlPanel.transform;
            Button("OpenCreatorButton", u, main, "CreateAvatarFromWeb", null, "open_creator");
            var url = Input("AvatarUrlInput", u, "avatar_url");
            // Accept calls OnAvatarCreatedFromWeb with the URL field and then hides the panel.
            Button("AvatarUrlButton", u, main, "OnAvatarCreatedFromWeb", url, "accept").onClick.AddPersistentListener(view.avatarUrlPanel, "SetActive", false);
            // The close button hides the panel without calling main.
            Button("CloseAvatarUrlButton", u, view.avatarUrlPanel, "SetActive", false, "close");

            view.projNamePanel = Cover(Panel("ProjectNamePanel", v, false), 3);
            var p = view.projNamePanel.transform;
            var name = Input("ProjectNameInput", p, "project_name");
            // Every change to the name field calls ChangeProjectName with the field.
            name.onValueChanged.AddPersistentListener(view, "ChangeProjectName", name);
            view.projNameSaveB = Button("ProjectNameSaveButton", p, main, "SetProjNameAndGoBack", name, "save");
            // The save button starts non-interactable, so it cannot be pressed until some other
            // code enables it.
            view.projNameSaveB.interactable = false;
        }
    }
}
