// The start's scene table, by build index, as the Unity scenes hold them: root objects, their
// scripts, and only the children, names and wiring that the code looks up or that a job needs.
// Texts named after a localization key are translated when the scene loads.
using com.pelvania.common.utils;
using com.pelvania.home;
using com.pelvania.inventor;
using com.pelvania.projects;
using com.pelvania.settings;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Player.Build;

namespace Player
{
    static partial class Scenes
    {
        /// <summary>
        /// Builds the prefabs first, then fills SceneManager.Table so that slot i holds the name
        /// and builder of the scene with build index i. The LoadScene and CheckProjectName
        /// arguments in the builders below are these slot numbers. For example, 0 returns to Home
        /// and 3 opens Projects, so renumbering a slot means changing those arguments too.
        /// </summary>
        public static void Register()
        {
            // Both prefab builds run before any table entry is set.
            Build.PdbPrefab();
            Build.Prefabs();
            SceneManager.Table[0] = ("Home", Home);
            SceneManager.Table[1] = ("Viewer", Viewer);
            SceneManager.Table[2] = ("Inventor", Inventor);
            SceneManager.Table[3] = ("Projects", Projects);
            SceneManager.Table[4] = ("Blackboard", Blackboard);
            SceneManager.Table[5] = ("Multimedia", Multimedia);
            SceneManager.Table[6] = ("Settings", Settings);
        }

        /// <summary>
        /// Builds the Home scene. It adds the shared objects, a Main object with HMainHandler and a
        /// Canvas View with HViewHandler. Then come the buttons, the licence, version and social
        /// panels, and the banners. Each button is wired by naming a target and a method. Where a
        /// listener passes an int to LoadScene, that int is a slot number from Register.
        /// </summary>
        static void Home()
        {
            Common();
            var main = Obj("Main").AddComponent<HMainHandler>();
            var view = Ui("View", null, typeof(Canvas)).AddComponent<HViewHandler>();
            // Links the handler to the view it drives. Every scene builder here sets this field
            // the same way, right after creating both.
            main.viewHandler = view;
            var v = view.transform;

            Text("aclass", v);
            Text("home_title", v);
            // The whole view gets the first of TextFonts through a FontAssigner on its root.
            view.gameObject.AddComponent<FontAssigner>().font = TextFont(TextFonts[0]);
            view.infoPanel = (RectTransform)Ui("InfoPanel", v).transform;
            Button("LogoButton", v, main, "OnLogoClick");
            // The int is the table slot from Register: 2 opens Inventor, although this button's
            // label string is projects. The next three buttons follow the same pattern with 1
            // Viewer, 5 Multimedia and 6 Settings.
            Button("InventorButton", v, view, "LoadScene", 2, "projects");
            Button("ViewerButton", v, view, "LoadScene", 1, "viewer");
            Button("MultimediaButton", v, view, "LoadScene", 5, "multimedia");
            Button("SettingsButton", v, view, "LoadScene", 6, "settings");
            Button("ScanButton", v, main, "ScanProjects", null, "scan_projects");
            Button("AvatarButton", v, main, "OnCreateAvatarClicked", null, "create_avatar");
            view.exitButton = Button("ExitButton", v, main, "Exit", null, "exit").gameObject;

            // Licence panel: the code field, validate, guest.
            view.loginPanel = Cover(Panel("LoginPanel", v), 1);
            var login = view.loginPanel.AddComponent<CodeValidator>();
            Text("code_title", view.loginPanel.transform);
            var code = Input("CodeInput", view.loginPanel.transform, "code_placeholder");
            // Every edit calls SetCode on the validator, with the input field itself wired as the
            // argument.
            code.onValueChanged.AddPersistentListener(login, "SetCode", code);
            login.codeIF = code.gameObject;
            // The validate button is kept on the validator. The guest button below is only wired,
            // not stored.
            login.validateButton = Button("ValidateButton", view.loginPanel.transform, login, "ValidateCode", null, "validate");
            login.error_text = Text("ErrorText", view.loginPanel.transform);
            Button("GuestButton", view.loginPanel.transform, login, "EnterAsGuest", null, "enter_guest");

            view.versionPanel = Cover(Panel("VersionPanel", v, false), 2);
            Text("version_news", view.versionPanel.transform);
            // Closing needs no handler method: the button calls SetActive(false) on the version
            // panel's own GameObject.
            Button("VersionCloseButton", view.versionPanel.transform, view.versionPanel, "SetActive", false, "close");

            view.buyProBanner = Button("BuyProBanner", v, main, "Unlock", null, "buy_pro").gameObject;
            view.trialBanner = Button("TrialBanner", v, main, "AppsAndPricing", null, "trial").gameObject;
            // Only the trial banner starts hidden. The buy-pro and release-code banners are left
            // as built.
            view.trialBanner.SetActive(false);
            view.releaseCodeBanner = Button("ReleaseCodeButton", v, main, "ReleaseCode", null, "release_code").gameObject;

            // Banner0, Banner1 and Banner2 each pass their own index to OnBannerClicked. That
            // index is the only thing that tells them apart.
            for (int i = 0; i < 3; i++)
                Button("Banner" + i, v, main, "OnBannerClicked", i);
            Button("UnlockButton", v, main, "Unlock", null, "unlock");
            Button("PricingButton", v, main, "AppsAndPricing", null, "apps_pricing");
            Button("WindowsButton", v, main, "GetWindows", null, "get_windows");
            Button("AndroidButton", v, main, "GetAndroid", null, "get_android");
            Button("ContactButton", v, main, "ContactUs", null, "contact_us");
            Button("ExamplesButton", v, main, "DownloadExamples", null, "examples");
            Button("InAppsButton", v, main, "OnInAppsClicked", null, "in_apps");

            Button("SocialButton", v, view, "ShowHideSocialPanel", null, "social");
            view.socialPanel = Panel("SocialPanel", v, false);
            // The array order is the index OpenLink receives: Facebook is 0 and Mail is 5, so
            // reordering the names changes which link each button opens. Each button is named from
            // its entry, e.g. YouTubeButton.
            string[] links = { "Facebook", "YouTube", "Twitter", "Instagram", "LinkedIn", "Mail" };
            for (int i = 0; i < links.Length; i++)
                Button(links[i] + "Button", view.socialPanel.transform, main, "OpenLink", i);
        }

        /// <summary>
        /// Builds the project browser. It runs the AR/VR setup and the shared objects, adds a
        /// PdfHandler and the handler pair, then a main panel with a scrolling project grid, the
        /// action buttons and a QR panel. The grid's first children are the two new-project
        /// buttons, followed by a hidden project button kept in view.projectButton. Edit, print,
        /// delete and send start disabled.
        /// </summary>
        static void Inventor()
        {
            ARVRScene();
            Common();
            Obj("PdfHandler").AddComponent<PdfHandler>();
            var main = Obj("Main").AddComponent<IMainHandler>();
            var view = Ui("View", null, typeof(Canvas)).AddComponent<IViewHandler>();
            main.viewHandler = view;

            view.mainPanel = Panel("MainPanel", view.transform);
            var m = view.mainPanel.transform;
            Button("BackButton", m, view, "LoadScene", 0, "back");
            var projectsScroll = Ui("ProjectsScroll", m, typeof(ScrollRect));
            ((RectTransform)projectsScroll.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
            // The grid sits under Viewport inside ProjectsScroll. The next line makes it the
            // ScrollRect's content, so scrolling moves the grid.
            view.projectsSV = Ui("ProjectsContent", Ui("Viewport", projectsScroll.transform).transform, typeof(GridLayoutGroup), typeof(GridResize));
            projectsScroll.GetComponent<ScrollRect>().content = (RectTransform)view.projectsSV.transform;
            view.projectsSV.GetComponent<GridLayoutGroup>().constraintCount = 4;
            var grid = view.projectsSV.transform;
            // Both new-project buttons are created before the project button, so they come first
            // in the grid's child order.
            Button("NewMarkerButton", grid, main, "CreateMarkerProject", null, "new_marker_project");
            Button("NewMarkerlessButton", grid, main, "CreateMarkerLessProject", null, "new_markerless_project");
            // The project button: clicked, it selects its project; its toggle adds it to a multiple selection.
            var project = Button("ProjectButton", grid, null, null);
            // The button passes itself to OnButtonPressed, so the handler gets the pressed button
            // rather than a bare click.
            project.onClick.AddPersistentListener(main, "OnButtonPressed", project);
            Ui("Thumbnail", project.transform, typeof(RawImage), typeof(RawImageFitter));
            Text("Name", project.transform);
            var toggle = Toggle("Toggle", project.transform);
            toggle.onValueChanged.AddPersistentListener(main, "OnTogglePressed", toggle);
            // Hidden and kept in view.projectButton; it stays a grid child after the two
            // new-project buttons.
            project.gameObject.SetActive(false);
            view.projectButton = project.gameObject;

            view.editButton = Button("EditButton", m, main, "EditProject", null, "edit");
            // Persistent listeners run in the order they were added. So EditProject on main runs
            // before the view loads slot 3, the Projects scene.
            view.editButton.onClick.AddPersistentListener(view, "LoadScene", 3);
            view.printButton = Button("PrintButton", m, main, "PrintPDF", null, "print");
            view.deleteButton = Button("DeleteButton", m, main, "DeleteProjects", null, "delete");
            // SendProjects receives the main panel as its argument, unlike the other actions here.
            view.sendButton = Button("SendButton", m, main, "SendProjects", view.mainPanel, "export");
            Button("ShareButton", m, main, "ShareProjects", null, "share");
            view.importButton = Button("ImportButton", m, main, "ImportProjects", null, "import");
            Button("ScanQRButton", m, main, "StartQRScanner", null, "scan_qr");
            view.cancelButton = Button("CancelButton", m, main, "ResetProjects", null, "cancel");
            // Cancel calls ResetProjects on main and then LoadProjectGrid on the view, in that
            // order.
            view.cancelButton.onClick.AddPersistentListener(view, "LoadProjectGrid");
            // These four start disabled, while share, import, QR scan and cancel stay usable.
            foreach (var b in new[] { view.editButton, view.printButton, view.deleteButton, view.sendButton }) b.interactable = false;

            // The QR panel hangs off the view root rather than the main panel. Its stop button
            // calls StopQRScanner on main.
            view.qrPanel = Panel("QRPanel", view.transform, false);
            Text("scan_qr_tip", view.qrPanel.transform);
            Button("StopQRButton", view.qrPanel.transform, main, "StopQRScanner", null, "cancel");
        }

        /// <summary>
        /// Builds the editor for one project: its title, type switch, picture, tags, scene
        /// thumbnails and the templates for a new scene. Leaving goes through main.CheckProjectName
        /// with the slot to load. The tag row and scene button are hidden objects kept on the view
        /// and their handlers. Selecting a scene thumbnail enables its edit and delete buttons
        /// through persistent listeners.
        /// </summary>
        static void Projects()
        {
            ARVRScene();
            Common();
            Obj("PdfHandler").AddComponent<PdfHandler>();
            var main = Obj("Main").AddComponent<PMainHandler>();
            var view = Ui("View", null, typeof(Canvas)).AddComponent<PViewHandler>();
            main.viewHandler = view;
            var v = view.transform;
            // Back and Home don't load directly. Both call CheckProjectName with the target slot:
            // 2 for Inventor and 0 for Home.
            Button("BackButton", v, main, "CheckProjectName", 2, "back");
            Button("HomeButton", v, main, "CheckProjectName", 0, "home");

            view.projTitle = Input("ProjectTitle", v, "project_name");
            // The title field reports to main on every change and again when editing ends, passing
            // itself each time.
            view.projTitle.onValueChanged.AddPersistentListener(main, "ChangeProjectName", view.projTitle);
            view.projTitle.onEndEdit.AddPersistentListener(main, "ChangeProjectNameEnded", view.projTitle);
            view.projType = Ui("ProjectType", v).AddComponent<SwitchButton>();

            // The picture, its change button, and the two placeholders a new project shows.
            var image = Ui("ImagePanel", v);
            view.projImage = Ui("ProjectImage", image.transform, typeof(RawImage), typeof(RawImageFitter)).GetComponent<RawImage>();
            Button("ChangeImageButton", image.transform, main, "ChangeProjectImage", null, "change_image");
            // Both placeholders start hidden.
            Ui("ImagePlaceholder", image.transform, typeof(Image)).SetActive(false);
            Text("add_image", image.transform).gameObject.SetActive(false);

            // Tags: a hidden row template, then one row per tag and an empty row to type a new one.
            var tags = Ui("HashtagContent", v).AddComponent<HashtagSVHandler>();
            var row = Ui("Hashtag", tags.transform);
            var tag = Input("HashtagInput", row.transform, "add_tag");
            // Ending an edit hands the whole row to CheckIfEmpty on the tag handler.
            tag.onEndEdit.AddPersistentListener(tags, "CheckIfEmpty", row);
            row.SetActive(false);
            // The one hidden row is shared by the tag handler and the view.
            tags.hashtag = view.hashtag = row;

            // Scenes: the template stays as child 0, copies are named after their scene.
            view.noScenesMessage = Text("no_scenes", v).gameObject;
            // The no-scenes message starts hidden.
            view.noScenesMessage.SetActive(false);
            view.scenesSV = Ui("ScenesContent", v, typeof(GridLayoutGroup));
            var scenesUI = view.scenesSV.AddComponent<ScenesUIHandler>();
            var edit = Button("EditSceneButton", v, main, "EditScene", null, "edit");
            var delete = Button("DeleteSceneButton", v, main, "DeleteScene", null, "delete");
            // Both start disabled. ScenesUIHandler holds them through edit and delete, and a click
            // on the scene thumbnail enables them.
            edit.interactable = delete.interactable = false;
            scenesUI.edit = edit;
            scenesUI.delete = delete;
            var scene = Ui("SceneButton", view.scenesSV.transform, typeof(RawImage)).AddComponent<Button>();
            // The RawImage is the button's target graphic, so the button's transitions tint the
            // thumbnail.
            scene.targetGraphic = scene.GetComponent<RawImage>();
            scene.tag = "SceneThumb";
            // SelectScene on main receives the thumbnail's GameObject and runs before the two
            // enabling listeners below.
            scene.onClick.AddPersistentListener(main, "SelectScene", scene.gameObject);
            // set_interactable is the setter of Button.interactable, called by name with true.
            scene.onClick.AddPersistentListener(edit, "set_interactable", true);
            scene.onClick.AddPersistentListener(delete, "set_interactable", true);
            scene.gameObject.SetActive(false);
            view.sceneButton = scene.gameObject;

            // Templates of a new scene: five for marker projects, the surface one for markerless projects.
            var templates = Ui("TemplatesContent", v).AddComponent<TemplatesLayout>().transform;
            // The order here is the index SelectTemplate receives: 0 to 4 are the marker templates
            // and 5 is template_surface.
            string[] names = { "template_simple", "template_camera", "template_interaction2", "template_interaction3", "template_interaction4", "template_surface" };
            view.markerButtons = new System.Collections.Generic.List<UnityEngine.UI.Button>();
            view.markerlessButtons = new System.Collections.Generic.List<UnityEngine.UI.Button>();
            for (int i = 0; i < names.Length; i++)
            {
                // By the i < 5 test, Template0 to Template4 go to markerButtons and Template5 to
                // markerlessButtons.
                var t = Button("Template" + i, templates, main, "SelectTemplate", i, names[i]);
                (i < 5 ? view.markerButtons : view.markerlessButtons).Add(t);
            }
            // markerlessButtons[0] is Template5, the surface template, which starts hidden. The
            // five marker templates are left as built.
            view.markerlessButtons[0].gameObject.SetActive(false);
        }

        /// <summary>
        /// Builds the smallest scene: the shared objects, the handler pair, a title, and a settings
        /// tab kept on the view, built with null target and method. A back button returns to slot
        /// 0.
        /// </summary>
        static void Settings()
        {
            Common();
            var main = Obj("Main").AddComponent<SMainHandler>();
            var view = Ui("View", null, typeof(Canvas)).AddComponent<SViewHandler>();
            main.viewHandler = view;
            Text("settings", view.transform);
            view.settingsButton = Button("SettingsTab", view.transform, null, null, null, "settings").gameObject;
            Button("BackButton", view.transform, view, "LoadScene", 0, "back");
        }
    }
}
