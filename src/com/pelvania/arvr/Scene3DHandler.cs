/*
 * Builds a 3D scene under a root object from a Contents description. Create3DScene goes through
 * each content kind in a fixed sequence: images, gifs, audio, video, models, texts, shapes and
 * avatars. For each item it instantiates a prefab from Resources, fills it, and records every
 * object that loaded against its content record in goContentDictionary. That map then feeds the
 * root's ContentsHandler with order, interaction and visibility data, the content transforms are
 * applied, and loadingFinished fires. CopyScene3D instead clones an existing root's children and
 * reads the same settings from each clone's ElementDataHandler. RootGO must be set before either
 * path runs, because both write into its ContentsHandler.
 */
using System.Collections;
using System.Collections.Generic;
using Siccity.GLTFUtility;
using com.pelvania.common.data;
using com.pelvania.common.localization;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Video;

namespace com.pelvania.arvr
{
    /// <summary>
    /// Coroutines are started with this component's own StartCoroutine, so it must sit on an active
    /// object while a scene loads.
    /// </summary>
    public class Scene3DHandler : MonoBehaviour
    {
        /// <summary>
        /// FindFont searches these by a substring test on the requested name, and the last match in
        /// the list wins.
        /// </summary>
        [Header("Fonts")]
        public List<TMP_FontAsset> fonts;
        /// <summary>
        /// Searched the same way as fonts; the matching material is written onto whichever font
        /// asset FindFont chose.
        /// </summary>
        public List<Material> fontMaterials;

        [Space]
        [Header("Events")]
        public UnityEvent loadingFinished;

        /// <summary>
        /// Slot count for the order list: the FilesHelper count for a loaded scene, or the previous
        /// root's child count for a copy.
        /// </summary>
        private int totalContents;
        /// <summary>
        /// Holds only nulls and serves as the seed that gives a new order list totalContents empty
        /// slots.
        /// </summary>
        private GameObject[] totalGameObjects;

        /// <summary>
        /// Only objects whose load succeeded are added, so the later passes never see a destroyed
        /// or null object.
        /// </summary>
        private Dictionary<GameObject, Content> goContentDictionary;

        private GameObject rootGO;
        private ContentsHandler contentsHandler;
        /// <summary>
        /// Assigning a root also caches its ContentsHandler, so the value must be an object that
        /// carries one; every build writes into that handler.
        /// </summary>
        public GameObject RootGO
        {
            get
            {
                return this.rootGO;
            }
            set
            {
                rootGO  = value;
                contentsHandler = rootGO.GetComponent<ContentsHandler>();
            }
        }
        /// <summary>
        /// Applied through SetActive by the image, gif, audio, video and text loaders; LoadModel
        /// and LoadAvatar leave the active state as the prefab has it.
        /// </summary>
        public bool ActivateGOs { get; set; }
        /// <summary>
        /// Denominator of the loading message; this class reads it but never sets it.
        /// </summary>
        public int ModalWindowTotalContents { get; set; }
        /// <summary>
        /// Shown in the loading message and then incremented after each message; nothing here
        /// resets it, so it keeps counting across calls.
        /// </summary>
        public int ModalWindowContentIndex { get; set; }

        /// <summary>
        /// Gives the map a value before any build; ResetDictionaryValues replaces it at the start
        /// of every build.
        /// </summary>
        private void Start()
        {
            goContentDictionary = new Dictionary<GameObject, Content>();
        }
        
        /// <summary>
        /// Each asynchronous loader is awaited with yield return before the next item starts, so
        /// items load one at a time and the progress counter stays in step; _active sets
        /// ActivateGOs for the whole run.
        /// </summary>
        public IEnumerator Create3DScene(Contents _contents, bool _active = false)
        {
            ActivateGOs = _active;

            // This count sizes the order list, so any order value at or above it makes
            // SetContentsHandlerParams throw.
            totalContents = FilesHelper.CalculateFarCloseContents(_contents);
            totalGameObjects = new GameObject[totalContents];

            // Clears the interaction and visibility data and the map so nothing from an earlier
            // build is mixed in; the handler's order list is left as it is.
            ResetDictionaryValues();

            string url = "";
            if (_contents.imageContents != null && _contents.imageContents.Length > 0)
            {
                foreach (ImageContent image in _contents.imageContents)
                {
                    // The message shows the counter before it is incremented: with the index at 0
                    // and a total of 5, the first image shows 0 and 5, and then the index becomes
                    // 1.
                    ModalWindowHandler.Instance.UpdateMessageWindow(
                        string.Format(LanguageHandler.Instance.GetString("message_loading_contents"), ModalWindowContentIndex, ModalWindowTotalContents),
                        LanguageHandler.Instance.GetString("message_loading_image"),
                        ""
                    );
                    ModalWindowContentIndex++;
                    url = FilesHelper.GetImageURL(image);
                    // LoadImage runs the callback before its coroutine ends, so the map entry
                    // exists before the loop moves on; a null object means the load failed and the
                    // object was already destroyed.
                    yield return StartCoroutine(LoadImage(url, imageGO =>
                    {
                        if (imageGO != null)
                        {
                            goContentDictionary.Add(imageGO, image);
                        }
                    }));
                }
            }

            if (_contents.gifContents != null && _contents.gifContents.Length > 0)
            {
                foreach (GifContent gif in _contents.gifContents)
                {
                    ModalWindowHandler.Instance.UpdateMessageWindow(
                        string.Format(LanguageHandler.Instance.GetString("message_loading_contents"), ModalWindowContentIndex, ModalWindowTotalContents),
                        LanguageHandler.Instance.GetString("message_loading_gif"),
                        ""
                    );
                    ModalWindowContentIndex++;
                    url = FilesHelper.GetGifURL(gif);
                    // On failure, the null callback comes only after the user accepts the error
                    // window, so the loop can continue before it; either way nothing is added for
                    // that gif.
                    yield return StartCoroutine(LoadGif(url, gifGO =>
                    {
                        if (gifGO != null)
                        {
                            goContentDictionary.Add(gifGO, gif);
                        }
                    }));
                }
            }

            if (_contents.audioContents != null && _contents.audioContents.Length > 0)
            {
                foreach (AudioContent audio in _contents.audioContents)
                {
                    ModalWindowHandler.Instance.UpdateMessageWindow(
                        string.Format(LanguageHandler.Instance.GetString("message_loading_contents"), ModalWindowContentIndex, ModalWindowTotalContents),
                        LanguageHandler.Instance.GetString("message_loading_audio"),
                        ""
                    );
                    ModalWindowContentIndex++;
                    url = FilesHelper.GetAudioURL(audio);
                    yield return StartCoroutine(LoadAudio(url, audioGO =>
                    {
                        if (audioGO != null)
                        {
                            // The loop flag is applied only once the clip has loaded and the
                            // object exists.
                            audioGO.GetComponent<AudioSource>().loop = audio.loop;
                            goContentDictionary.Add(audioGO, audio);
                        }
                    }));
                }
            }

            if (_contents.videoContents != null && _contents.videoContents.Length > 0)
            {
                foreach(VideoContent video in _contents.videoContents)
                {
                    ModalWindowHandler.Instance.UpdateMessageWindow(
                        string.Format(LanguageHandler.Instance.GetString("message_loading_contents"), ModalWindowContentIndex, ModalWindowTotalContents),
                        LanguageHandler.Instance.GetString("message_loading_video"),
                        ""
                    );
                    ModalWindowContentIndex++;
                    url = FilesHelper.GetVideoURL(video);
                    // Video is not awaited: LoadVideo returns at once while the player prepares,
                    // and OnVideoCreated adjusts the stored scale later.
                    GameObject videoGO = LoadVideo(url);
                    videoGO.GetComponent<VideoPlayer>().isLooping = video.loop;
                    goContentDictionary.Add(videoGO, video);
                }
            }

            if (_contents.modelContents != null && _contents.modelContents.Length > 0)
            {
                foreach (ModelContent model in _contents.modelContents)
                {
                    ModalWindowHandler.Instance.UpdateMessageWindow(
                        string.Format(LanguageHandler.Instance.GetString("message_loading_contents"), ModalWindowContentIndex, ModalWindowTotalContents),
                        LanguageHandler.Instance.GetString("message_loading_model"),
                        ""
                    );
                    ModalWindowContentIndex++;
                    url = FilesHelper.GetModelURL(model);
                    // LoadModel picks its loader from the URL extension, so the URL must keep the
                    // real extension.
                    yield return StartCoroutine(LoadModel(url, modelGO =>
                    {
                        if (modelGO != null)
                        {
                            goContentDictionary.Add(modelGO, model);
                        }
                    }));
                }
            }

            if (_contents.textContents != null && _contents.textContents.Length > 0)
            {
                foreach (TextContent text in _contents.textContents)
                {
                    ModalWindowHandler.Instance.UpdateMessageWindow(
                        string.Format(LanguageHandler.Instance.GetString("message_loading_contents"), ModalWindowContentIndex, ModalWindowTotalContents),
                        LanguageHandler.Instance.GetString("message_loading_text"),
                        ""
                    );
                    ModalWindowContentIndex++;
                    // Text needs no download; the object is built at once and styled from the
                    // content record.
                    GameObject textGO = LoadText();
                    TextMeshPro textMeshPro = textGO.GetComponentInChildren<TextMeshPro>();
                    textMeshPro.text = text.text;
                    textMeshPro.font = FindFont(text.font);
                    textMeshPro.fontSize = text.size;
                    // Style and alignment are stored as integers and cast straight to the
                    // TextMeshPro enums, so stored values must match those enum values.
                    textMeshPro.fontStyle = (FontStyles)text.style;
                    textMeshPro.alignment = (TextAlignmentOptions)text.align;
                    textMeshPro.color = text.color;
                    goContentDictionary.Add(textGO, text);
                }
            }

            if(_contents.shapeContents != null && _contents.shapeContents.Length > 0)
            {
                foreach (ShapeContent shapeContent in _contents.shapeContents)
                {
                    ModalWindowHandler.Instance.UpdateMessageWindow(
                        string.Format(LanguageHandler.Instance.GetString("message_loading_contents"), ModalWindowContentIndex, ModalWindowTotalContents),
                        LanguageHandler.Instance.GetString("message_loading_model"),
                        ""
                    );
                    ModalWindowContentIndex++;
                    // A shape named cube resolves to shapes_folder + "cube/cube.obj"; since that
                    // path ends in neither .pdb nor .mol, LoadModel sends it to the general model
                    // loader.
                    url = Utils.shapes_folder + shapeContent.name + "/" + shapeContent.name + ".obj";
                    yield return StartCoroutine(LoadModel(url, modelGO =>
                    {
                        if (modelGO != null)
                        {
                            // Colours the first renderer found in the hierarchy; Renderer.material
                            // gives that renderer its own material instance, so other shapes keep
                            // their colours.
                            modelGO.GetComponentInChildren<Renderer>().material.color = shapeContent.color;
                            goContentDictionary.Add(modelGO, shapeContent);
                        }
                    }));
                }
            }

            if (_contents.avatarContents != null && _contents.avatarContents.Length > 0)
            {
                foreach (AvatarContent avatar in _contents.avatarContents)
                {
                    ModalWindowHandler.Instance.UpdateMessageWindow(
                        string.Format(LanguageHandler.Instance.GetString("message_loading_contents"), ModalWindowContentIndex, ModalWindowTotalContents),
                        LanguageHandler.Instance.GetString("message_loading_model"),
                        ""
                    );
                    ModalWindowContentIndex++;
                    url = FilesHelper.getAvatarURL(avatar);
                    yield return StartCoroutine(LoadAvatar(url, avatarGO =>
                    {
                        if (avatarGO != null)
                        {
                            avatarGO.GetComponent<AvatarDataHandler>().LoopAnimations = avatar.loopAnimations;
                            // new List copies the content's arrays into fresh lists before they
                            // are handed to the avatar handler.
                            avatarGO.GetComponent<AvatarDataHandler>().Animations = new List<int>(avatar.animations);
                            avatarGO.GetComponent<AvatarDataHandler>().TalkAudios = new List<int>(avatar.talkAudios);
                            avatarGO.GetComponent<AvatarDataHandler>().LoopAudios = avatar.loopAudios;
                            goContentDictionary.Add(avatarGO, avatar);
                        }
                    }));
                }
            }

            // Runs only after every load has finished, so the map is complete; transforms are
            // applied last and override any pose the loaders set.
            SetContentsHandlerParams();
            SetContentsTransformValues();

            loadingFinished.Invoke();
        }

        /// <summary>
        /// Runs synchronously and rebuilds the handler data from each clone's ElementDataHandler
        /// instead of from Content records; the clones keep the transforms they copied.
        /// </summary>
        public void CopyScene3D(GameObject _previousRoot)
        {
            // The copy's order list gets one slot per child of the previous root.
            totalContents = _previousRoot.transform.childCount;
            totalGameObjects = new GameObject[totalContents];

            ResetDictionaryValues();

            foreach (Transform child in _previousRoot.transform)
            {
                GameObject go = Instantiate(child.gameObject);
                // Clones start inactive whatever ActivateGOs holds.
                go.SetActive(false);
                // Only one branch applies per clone: an object with a Canvas anywhere below it,
                // inactive ones included, only has that canvas hidden.
                if (go.GetComponentInChildren<Canvas>(true) != null)
                {
                    go.GetComponentInChildren<Canvas>(true).gameObject.SetActive(false);
                }
                else if (go.GetComponent<GifImage>() != null)
                {
                    // The clone reloads its frames on start from the source object's gif URL.
                    go.GetComponent<GifImage>().LoadOnStart = true;
                    go.GetComponent<GifImage>().LoadOnStartURL = child.gameObject.GetComponent<GifImage>().gifUrl;
                }
                else if (go.GetComponent<AvatarDataHandler>() != null)
                {
                    // The voice handler's Initialize coroutine is started without waiting, and the
                    // four avatar settings are then read from the source child's handler.
                    StartCoroutine(go.GetComponentInChildren<ReadyPlayerMe.VoiceHandler>().Initialize());
                    go.GetComponent<AvatarDataHandler>().TalkAudios = child.GetComponent<AvatarDataHandler>().TalkAudios;
                    go.GetComponent<AvatarDataHandler>().LoopAudios = child.GetComponent<AvatarDataHandler>().LoopAudios;
                    go.GetComponent<AvatarDataHandler>().Animations = child.GetComponent<AvatarDataHandler>().Animations;
                    go.GetComponent<AvatarDataHandler>().LoopAnimations = child.GetComponent<AvatarDataHandler>().LoopAnimations;
                }

                // Passing false keeps the clone's local position, rotation and scale under the new
                // root.
                go.transform.SetParent(RootGO.transform, false);
                // Each child of the previous root must carry an ElementDataHandler, because its
                // order, interaction and visibility are read from it.
                SetContentsHandlerParams(go, go.GetComponent<ElementDataHandler>());
            }
            // Drops order slots that no copied child filled.
            contentsHandler.order?.RemoveAll(go => go == null);
            loadingFinished.Invoke();
        }

        /* load image functions */
        public IEnumerator LoadImage(string _url, System.Action<GameObject> callback)
        {
            // The prefab exists before the download so the callback can fill it; on failure it is
            // destroyed and the caller gets null.
            GameObject imageGO = Instantiate(Resources.Load<GameObject>("Elements/Image"));

            yield return StartCoroutine(Singleton<MultimediaHelper>.Instance.LoadImage(_url, texture2D =>
            {
                if(texture2D != null)
                {
                    imageGO.GetComponent<Renderer>().material.mainTexture = texture2D;
                    imageGO.transform.SetParent(RootGO.transform, false);
                    // Must follow the texture assignment, because the ratio is read from
                    // mainTexture.
                    ImageAspectRatio(imageGO);
                    imageGO.SetActive(ActivateGOs);
                    callback(imageGO);
                }
                else
                {
                    Destroy(imageGO);
                    Debug.LogError("error when loading image");
                    callback(null);
                }
            }));
        }
        public IEnumerator LoadGif(string _url, System.Action<GameObject> callback)
        {
            // The gif prefab's GifImage does the download and reports only success or failure to
            // this callback.
            GameObject gifGO = Instantiate(Resources.Load<GameObject>("Elements/Gif"));

            yield return StartCoroutine(gifGO.GetComponent<GifImage>().SetGifFromUrlCoroutine(_url, ok =>
            {
                if (ok)
                {
                    gifGO.transform.SetParent(RootGO.transform, false);
                    gifGO.SetActive(ActivateGOs);
                    callback(gifGO);
                }
                else
                {
                    // The failing gif object is destroyed only after the user accepts the error
                    // window.
                    ModalWindowHandler.Instance.ShowAcceptWindow(
                        LanguageHandler.Instance.GetString("error"),
                        LanguageHandler.Instance.GetString("error_loading_check"),
                        () =>
                        {
                            Destroy(gifGO);
                            Debug.LogError("gif did not load correctly");
                            callback(null);
                        });
                }
            }));
        }
        public IEnumerator LoadAudio(string _url, System.Action<GameObject> callback)
        {
            // Same pattern as images: the clip goes onto the prefab's AudioSource, and a failed
            // load destroys the object and passes null.
            GameObject audioGO = Instantiate(Resources.Load<GameObject>("Elements/Audio"));

            yield return StartCoroutine(Singleton<MultimediaHelper>.Instance.LoadAudio(_url, audioClip =>
            {
                if(audioClip != null)
                {
                    audioGO.transform.SetParent(RootGO.transform, false);
                    audioGO.GetComponent<AudioSource>().clip = audioClip;
                    audioGO.SetActive(ActivateGOs);
                    callback(audioGO);
                }
                else
                {
                    Destroy(audioGO);
                    Debug.LogError("error when loading audio file");
                    callback(null);
                }
            }));
        }
        public GameObject LoadVideo(string _url)
        {
            // Parented and activated before the URL is set; the player's preparation finishes
            // after this method returns.
            GameObject video = Instantiate(Resources.Load<GameObject>("Elements/Video"));
            video.transform.SetParent(RootGO.transform, false);
            video.SetActive(ActivateGOs);

            VideoPlayer videoPlayer = video.GetComponent<VideoPlayer>();
            videoPlayer.url = _url;
            // OnVideoCreated unsubscribes itself, so it runs once for each player.
            videoPlayer.prepareCompleted += OnVideoCreated;
            return video;
        }
        public IEnumerator LoadModel(string _url, System.Action<GameObject> callback)
        {
            // The extension decides the loader: a URL ending in .mol uses the PDB prefab and the
            // molecule loader, while one ending in .obj or any other extension uses the Model
            // prefab and the general loader.
            if (_url.EndsWith(".pdb") || _url.EndsWith(".mol"))
            {
                GameObject modelGO = Instantiate(Resources.Load<GameObject>("Elements/PDB"));

                yield return StartCoroutine(Singleton<MultimediaHelper>.Instance.LoadPDBMolModels(_url, modelGO, ok =>
                {
                    if (ok)
                    {
                        modelGO.transform.SetParent(RootGO.transform, false);
                        callback(modelGO);
                    }
                    else
                    {
                        Destroy(modelGO);
                        callback(null);
                        Debug.LogError("error loading model file");
                    }
                }));
            }
            else
            {
                GameObject modelGO = Instantiate(Resources.Load<GameObject>("Elements/Model"));
                // Gives the new object a zero local pose before loading;
                // SetContentsTransformValues still sets the final pose.
                modelGO.transform.localPosition = new Vector3(0f, 0f, 0f);
                modelGO.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));

                yield return StartCoroutine(Singleton<MultimediaHelper>.Instance.LoadTrilibModels(_url, modelGO, ok =>
                {
                    if (ok)
                    {
                        modelGO.transform.SetParent(RootGO.transform, false);
                        callback(modelGO);
                    }
                    else
                    {
                        Destroy(modelGO);
                        callback(null);
                        Debug.LogError("error loading model file");
                    }
                }));
            } 
        }
        public IEnumerator LoadAvatar(string _url, System.Action<GameObject> callback)
        {
            // On success the avatar is parented to the root; on failure it is destroyed and the
            // caller gets null.
            GameObject avatarGO = Instantiate(Resources.Load<GameObject>("Elements/Avatar"));

            yield return StartCoroutine(Singleton<MultimediaHelper>.Instance.LoadAvatar(_url, avatarGO, ok =>
            {
                if (ok)
                {
                    avatarGO.transform.SetParent(rootGO.transform, false);
                    callback(avatarGO);
                }
                else
                {
                    Destroy(avatarGO);
                    callback(null);
                    Debug.LogError("error loading model file");
                }
            }));
        }
        public GameObject LoadText()
        {
            // Returns synchronously; the caller fills in the text and its style afterwards.
            GameObject text = Instantiate(Resources.Load<GameObject>("Elements/Text"));
            text.transform.SetParent(RootGO.transform, false);
            text.SetActive(ActivateGOs);

            TextMeshPro textMeshPro = text.GetComponentInChildren<TextMeshPro>();
            // Works on fontSharedMaterial, so these settings apply to every text that uses the
            // same material; the outline is enabled with width 0.
            textMeshPro.fontSharedMaterial.EnableKeyword("OUTLINE_ON");
            textMeshPro.fontSharedMaterial.SetColor("_OutlineColor", Color.black);
            textMeshPro.fontSharedMaterial.SetFloat(ShaderUtilities.ID_OutlineWidth, 0f);

            return text;
        }

        /// <summary>
        /// Each search uses a substring test and keeps the last match, so a request for Sans
        /// matches both Sans and SansBold and keeps whichever comes later; with no font match it
        /// returns a new empty font asset.
        /// </summary>
        public TMP_FontAsset FindFont(string _fontName)
        {
            TMP_FontAsset tmp_font = null;
            foreach (TMP_FontAsset font in fonts)
            {
                if(font.name.Contains(_fontName))
                {
                    tmp_font = font;
                }
            }
            if (tmp_font == null)
            {
                // The fallback is a bare asset created at runtime, and the material search below
                // still runs for it.
                tmp_font = ScriptableObject.CreateInstance<TMP_FontAsset>();
            }

            Material mat = null;
            foreach(Material font in fontMaterials)
            {
                if(font.name.Contains(_fontName))
                {
                    mat = font;
                }
            }
            // Writes onto the font asset itself, so any other text using that asset sees the new
            // material, which is null if no material name matched.
            tmp_font.material = mat;

            return tmp_font;
        }

        /* support methods */
        private void ResetDictionaryValues()
        {
            // Fresh containers replace the handler's interaction and visibility data; the null
            // checks in SetContentsHandlerParams create their lists when they are unset.
            contentsHandler.interactionDic = new ContentsHandler.InteractionDictionary();
            contentsHandler.visibleDic = new ContentsHandler.VisibleDictionary();

            goContentDictionary = new Dictionary<GameObject, Content>();
        }
        /// <summary>
        /// Runs once preparation completes, when the player's texture exists and its size can be
        /// read.
        /// </summary>
        private void OnVideoCreated(VideoPlayer _video)
        {
            Debug.Log("video created");
            _video.prepareCompleted -= OnVideoCreated;
            VideoAspectRatio(_video);
        }
        /// <summary>
        /// Pauses the player after waiting until the end of the current frame.
        /// </summary>
        private IEnumerator PlayOneFrame(VideoPlayer _video)
        {
            yield return new WaitForEndOfFrame();
            _video.Pause();  
        }
        /// <summary>
        /// In each interaction and visibility container, index i of go pairs with index i of val.
        /// Example: with 3 slots, A at order 1, B at -1 and C at 0 give [null,A,null], then
        /// [null,A,null,B], then [C,A,null,B], and after nulls are removed [C,A,B].
        /// </summary>
        private void SetContentsHandlerParams()
        {
            foreach (KeyValuePair<GameObject, Content> pair in goContentDictionary)
            {
                // An order of -1 means the item has no fixed place; it is appended after whatever
                // the list already holds, which is at least the slots of the ordered items.
                if (pair.Value.order == -1)
                {
                    // An unordered item that comes first still seeds the list with empty slots, so
                    // later indexed items have room.
                    if (contentsHandler.order == null)
                    {
                        contentsHandler.order = new List<GameObject>(totalGameObjects);
                    }
                    contentsHandler.order.Add(pair.Key);
                }
                else
                {
                    if (contentsHandler.order == null || contentsHandler.order.Count == 0)
                    {
                        // A list built from an array copies its elements, so this gives
                        // totalContents null slots that the indexed assignment below can fill.
                        contentsHandler.order = new List<GameObject>(totalGameObjects);
                    }

                    // Order values index a list pre-sized to totalContents slots, so each must lie
                    // in 0..totalContents-1; a larger value throws. Slots with no content are
                    // dropped once every item is placed, and a duplicate order value overwrites
                    // the earlier object in that slot.
                    contentsHandler.order[pair.Value.order] = pair.Key;
                }

                // The go and val lists grow in step, one entry for each object, which keeps their
                // indices aligned.
                if (contentsHandler.interactionDic.go == null)
                {
                    contentsHandler.interactionDic.go = new List<GameObject>();
                }
                contentsHandler.interactionDic.go.Add(pair.Key);

                if (contentsHandler.interactionDic.val == null)
                {
                    contentsHandler.interactionDic.val = new List<int>();
                }
                contentsHandler.interactionDic.val.Add(pair.Value.interaction);

                if (contentsHandler.visibleDic.go == null)
                {
                    contentsHandler.visibleDic.go = new List<GameObject>();
                }
                contentsHandler.visibleDic.go.Add(pair.Key);

                if (contentsHandler.visibleDic.val == null)
                {
                    contentsHandler.visibleDic.val = new List<bool>();
                }
                contentsHandler.visibleDic.val.Add(pair.Value.visible);
            }
            // Removes every empty slot, so the final order keeps only placed objects, ordered
            // items first in index order.
            contentsHandler.order?.RemoveAll(go => go == null);
        }
        /// <summary>
        /// Same steps as the loader version, with Order, Interaction and Visible read from the
        /// clone's ElementDataHandler.
        /// </summary>
        private void SetContentsHandlerParams(GameObject _go, ElementDataHandler _handler)
        {
            if (_handler.Order == -1)
            {
                if (contentsHandler.order == null)
                {
                    contentsHandler.order = new List<GameObject>(totalGameObjects);
                }
                contentsHandler.order.Add(_go);
            }
            else
            {
                if (contentsHandler.order == null || contentsHandler.order.Count == 0)
                {
                    contentsHandler.order = new List<GameObject>(totalGameObjects);
                }

                // Same indexing rule as the freshly loaded scene: Order must be below the copied
                // root's child count, empty slots are dropped once every copy is placed, and a
                // repeated Order replaces the earlier object.
                contentsHandler.order[_handler.Order] = _go;
            }

            if (contentsHandler.interactionDic.go == null)
            {
                contentsHandler.interactionDic.go = new List<GameObject>();
            }
            contentsHandler.interactionDic.go.Add(_go);

            if (contentsHandler.interactionDic.val == null)
            {
                contentsHandler.interactionDic.val = new List<int>();
            }
            contentsHandler.interactionDic.val.Add(_handler.Interaction);

            if (contentsHandler.visibleDic.go == null)
            {
                contentsHandler.visibleDic.go = new List<GameObject>();
            }
            contentsHandler.visibleDic.go.Add(_go);

            if (contentsHandler.visibleDic.val == null)
            {
                contentsHandler.visibleDic.val = new List<bool>();
            }
            contentsHandler.visibleDic.val.Add(_handler.Visible);
        }
        /// <summary>
        /// Rotation values are Euler angles in degrees; the local scale set here replaces what the
        /// loaders set, including the image aspect scale, so the stored sx, sy and sz are final.
        /// </summary>
        private void SetContentsTransformValues()
        {
            foreach (KeyValuePair<GameObject, Content> pair in goContentDictionary)
            {
                pair.Key.transform.localPosition = new Vector3(pair.Value.x, pair.Value.y, pair.Value.z);
                pair.Key.transform.localRotation = Quaternion.Euler(new Vector3(pair.Value.rx, pair.Value.ry, pair.Value.rz));
                pair.Key.transform.localScale = new Vector3(pair.Value.sx, pair.Value.sy, pair.Value.sz);
            }
        }
        /// <summary>
        /// Keeps x and y and sets z to x times height over width: a 1920 by 1080 texture with x
        /// scale 2 gets z = 2 × 0.5625 = 1.125.
        /// </summary>
        private void ImageAspectRatio(GameObject _go)
        {
            Texture texture = _go.GetComponent<Renderer>().material.mainTexture;
            float aspectRatio = (float)texture.height / texture.width;
            _go.transform.localScale = new Vector3(
                _go.transform.localScale.x,
                _go.transform.localScale.y,
                _go.transform.localScale.x * aspectRatio
                );
        }
        /// <summary>
        /// Uses the same ratio as images, but stores the result in the ElementDataHandler's
        /// ScaleXYZ and leaves the transform as it is.
        /// </summary>
        private void VideoAspectRatio(VideoPlayer _player)
        {
            float aspectRatio = (float)_player.texture.height / _player.texture.width;
            _player.gameObject.GetComponent<ElementDataHandler>().ScaleXYZ = new Vector3(
                _player.gameObject.transform.localScale.x,
                _player.gameObject.transform.localScale.y,
                _player.gameObject.transform.localScale.x * aspectRatio
                );
        }
        /// <summary>
        /// Removes listeners added at runtime so they do not outlive this component.
        /// </summary>
        private void OnDestroy()
        {
            loadingFinished.RemoveAllListeners();
        }
    }
}
