/*
 * Places archive content into a 3D scene built from up to four markers. Each marker's first three
 * children are a far container, a close container and a concept plane. Unless Editing is set, the
 * Load coroutines first wait for the user to click a marker when more than one is active. They
 * then make the far or close container of that marker the scene3DHandler root and pass the created
 * object to the caller's callback. Concept loads also keep per-scene counts of concept ids per
 * marker, which CheckUsedConcepts, blockThisMarker and blockedFarContents use to warn about or
 * block repeated concepts. Start must run before any loader, since it finds the helper handlers,
 * sets the marker count from the scene type and selects the first marker.
 */
using com.pelvania.arvr;
using com.pelvania.common.data;
using com.pelvania.common.localization;
using com.pelvania.common.server;
using com.pelvania.common.utils;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace com.pelvania.blackboard
{
    public class View3DHandler : ViewHandler
    {
        /// <summary>
        /// Marker roots, indexed in step with markersFar, markersClose, MarkersInScene and
        /// blockedFarContents, which each hold four entries. Children 0, 1 and 2 of each marker are
        /// the far container, the close container and the concept plane.
        /// </summary>
        public List<GameObject> markers;

        [NonSerialized]
        public Scene3DHandler scene3DHandler;

        /// <summary>
        /// Picks which container loads go into and which one is shown. Change it through
        /// SwitchFarClose so that visibility and marker positions follow.
        /// </summary>
        public bool isFar;

        ARVRSceneHandler arvrSceneHandler;
        DuplicatedConceptsHandler duplicatedConceptsHandler;

        /// <summary>
        /// Local x positions of markers 0 to 3 in far mode, evenly 12.8 apart.
        /// </summary>
        readonly List<float> markersFar = new List<float>() { -19.2f, -6.4f, 6.4f, 19.2f };
        /// <summary>
        /// Close mode keeps marker 0 at -19.2 and spaces the rest 11.52 apart: -7.68, 3.84, 15.36.
        /// </summary>
        readonly List<float> markersClose = new List<float>() { -19.2f, -7.68f, 3.84f, 15.36f };

        /// <summary>
        /// Counter behind GetNextTextID. It starts at 0 and only decreases, so text ids run -1, -2,
        /// and so on.
        /// </summary>
        int textID;
        /// <summary>
        /// Per-marker flag telling GetDuplicatedFarGOs that the marker's concept also appears on
        /// another marker.
        /// </summary>
        List<bool> blockedFarContents;
        /// <summary>
        /// Set by CheckUsedConcepts when a concept may be placed but must be blocked. The next
        /// LoadConcept callback reads it and clears it.
        /// </summary>
        bool blockThisMarker;

        GameObject currentMarker;


        /// <summary>
        /// True while WaitForMarkerSelection lets Update turn clicks into marker picks.
        /// </summary>
        public bool WaitingForMarker { get; set; }
        public bool MarkerSelected { get; set; }
        /// <summary>
        /// Setting the marker also refreshes FarClose and the far/close visibility through
        /// SetFarCloseGO.
        /// </summary>
        public GameObject CurrentMarker
        {
            get { return currentMarker; }
            set { currentMarker = value; SetFarCloseGO(); }
        }
        public GameObject CurrentFar
        {
            get { return currentMarker.transform.GetChild(0).gameObject; }
        }
        public GameObject CurrentClose
        {
            get { return currentMarker.transform.GetChild(1).gameObject; }
        }
        public GameObject CurrentConcept
        {
            get { return currentMarker.transform.GetChild(2).gameObject; }
        }
        /// <summary>
        /// The far or close container of the current marker, used as the load root for every
        /// content type except concepts.
        /// </summary>
        public GameObject FarClose { get; set; }
        /// <summary>
        /// Per-marker flag set once a concept has loaded on that marker; RemoveSceneConcepts resets
        /// it.
        /// </summary>
        public List<bool> MarkersInScene { get; set; }
        /// <summary>
        /// Concept uses across all project scenes, built once in Start.
        /// </summary>
        public List<UsedConcept> UsedConcepts { get; set; }
        /// <summary>
        /// Concept uses in the scene being edited, updated as concepts are placed or replaced.
        /// </summary>
        public List<UsedConcept> UsedConceptsInScene { get; set; }
        public int MarkerCount { get; set; }
        public bool Editing { get; set; }

        /// <summary>
        /// One concept id, with the scene type it was used in and its use count. Because this is a
        /// struct, an entry read from a list is a copy, so updates build a new value and write it
        /// back by index.
        /// </summary>
        public struct UsedConcept
        {
            public int id;
            public int type;
            public int repeated;
        }

        public UnityEvent onMarkerSelected;
        /// <summary>
        /// Invoked with true when a placed concept already sits on another marker. Invoked with
        /// false when the placement was blocked because of another scene.
        /// </summary>
        public MarkerRepeatedEvent onMarkerRepeated = new MarkerRepeatedEvent();
        void Start()
        {
            arvrSceneHandler = FindObjectOfType<ARVRSceneHandler>();
            duplicatedConceptsHandler = FindObjectOfType<DuplicatedConceptsHandler>();
            // scene3DHandler is taken from the object that carries ARVRSceneHandler, so that
            // object needs both components.
            scene3DHandler = arvrSceneHandler.GetComponent<Scene3DHandler>();
            MarkersInScene = new List<bool>() { false, false, false, false };
            Initialize();
            UsedConcepts = new List<UsedConcept>();
            UsedConceptsInScene = new List<UsedConcept>();
            blockedFarContents = new List<bool>() { false, false, false, false };
            FillUsedConcepts();
        }
        void Update()
        {
            // Only the frame of the press counts. Clicks over UI return early, so button presses
            // do not pick a marker.
            if (WaitingForMarker && Input.GetMouseButtonDown(0))
            {
                if (EventSystem.current.IsPointerOverGameObject())
                {
                    return;
                }
                else
                {
                    RaycastHit hit;
                    if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit))
                    {
                        // The hit collider belongs to a marker child (the concept plane, whose
                        // collider WaitForMarkerSelection enables), so its parent is compared with
                        // the marker list.
                        if (markers.Contains(hit.transform.parent.gameObject))
                        {
                            CurrentMarker = hit.transform.parent.gameObject;
                            MarkerSelected = true;
                        }
                    }
                }
            }
        }

        #region LOADERS
        /// <summary>
        /// Turns a 2D UI element into its 3D counterpart according to Data.CurrentContentType. Text
        /// copies the UI text and font onto a new 3D text, shapes load by name, and other types
        /// parse the element name as an archive id. An element whose name is not a number yields no
        /// callback.
        /// </summary>
        public IEnumerator LoadElement(GameObject _element, Action<GameObject> callback)
        {
            if (Data.CurrentContentType == Data.ContentType.text)
            {
                // The -1 is never looked up, because the text branch of LoadElementByID does not
                // use the id.
                yield return StartCoroutine(LoadElementByID(-1, (GameObject go) =>
                {
                    go.GetComponentInChildren<TextMeshPro>().text = _element.GetComponentInChildren<TextMeshProUGUI>().text;
                    // FindFont is given the UI font's asset name to find the matching 3D font.
                    go.GetComponentInChildren<TextMeshPro>().font = scene3DHandler.FindFont(_element.GetComponentInChildren<TextMeshProUGUI>().font.name);
                    callback(go);
                }));
            }
            else if (Data.CurrentContentType == Data.ContentType.shape)
            {
                // Drops the last two characters of the name, e.g. "cone01" gives "cone", which
                // becomes the shape folder and file name.
                string fileName = _element.name.Remove(_element.name.Length - 2);
                yield return StartCoroutine(LoadElementByName(fileName, (GameObject go) => { callback(go); }));
            }
            else
            {
                if (int.TryParse(_element.name, out int id))
                {
                    yield return StartCoroutine(LoadElementByID(id, (GameObject go) => { callback(go); }));
                }
            }
        }
        public IEnumerator LoadElementByName(string _name, Action<GameObject> callback)
        {
            if (Data.CurrentContentType == Data.ContentType.shape)
            {
                // For example, _name "cone" gives shapes_folder + "cone/cone.obj". Other content
                // types load nothing here.
                string url = Utils.shapes_folder + _name + @"/" + _name + ".obj";
                yield return StartCoroutine(LoadShape(url, _name, (GameObject go) => { callback(go); }));
            }
        }
        /// <summary>
        /// Searches the archive list of the current content type for the id, builds the entry's URL
        /// and runs the matching loader. Only the first entry with that id is loaded. If no entry
        /// matches, nothing loads and callback is never called.
        /// </summary>
        public IEnumerator LoadElementByID(int _id, Action<GameObject> callback)
        {
            string url = "";

            switch (Data.CurrentContentType)
            {
                case Data.ContentType.concept:
                    foreach (ArchiveContent concept in Data.ArchiveConcepts)
                    {
                        if (concept.id == _id)
                        {
                            url = FilesHelper.GetContentURL(concept);
                            yield return StartCoroutine(LoadConcept(url, concept.id, (GameObject go) => { callback(go); }));
                            break;
                        }
                    }
                    break;
                case Data.ContentType.image:
                    foreach (ArchiveContent image in Data.ArchiveImages)
                    {
                        if (image.id == _id)
                        {
                            url = FilesHelper.GetContentURL(image);

                            // A case-insensitive extension check sends animated GIFs to the GIF
                            // loader.
                            if(url.ToLower().EndsWith(".gif"))
                            {
                                yield return StartCoroutine(LoadGif(url, image.id, (GameObject go) => { callback(go); }));
                            }
                            else
                            {
                                yield return StartCoroutine(LoadImage(url, image.id, (GameObject go) => { callback(go); }));
                            }
                            break;
                        }
                    }
                    break;
                case Data.ContentType.audio:
                    foreach (ArchiveContent audio in Data.ArchiveAudios)
                    {
                        if (audio.id == _id)
                        {
                            url = FilesHelper.GetContentURL(audio);
                            yield return StartCoroutine(LoadAudio(url, audio.id, (GameObject go) => { callback(go); }));
                            break;
                        }
                    }
                    break;
                case Data.ContentType.video:
                    foreach (ArchiveContent video in Data.ArchiveVideos)
                    {
                        if (video.id == _id)
                        {
                            url = FilesHelper.GetContentURL(video);
                            yield return StartCoroutine(LoadVideo(url, video.id, (GameObject go) => { callback(go); }));
                            break;
                        }
                    }
                    break;
                case Data.ContentType.model:
                    foreach (ArchiveContent model in Data.ArchiveModels)
                    {
                        if (model.id == _id)
                        {
                            url = FilesHelper.GetContentURL(model);
                            yield return StartCoroutine(LoadModel(url, model.id, (GameObject go) => { callback(go); }));
                            break;
                        }
                    }
                    break;
                // Text has no archive entry. A blank text object is made on the chosen marker and
                // named with the next negative id: "-1_text", then "-2_text".
                case Data.ContentType.text:
                    if(!Editing)
                    {
                        yield return StartCoroutine(WaitForMarkerSelection());
                    }

                    SetScene3DParams();
                    GameObject text = scene3DHandler.LoadText();
                    text.name = GetNextTextID() + "_text";
                    callback(text);
                    break;
                case Data.ContentType.avatar:
                    foreach (ArchiveContent avatar in Data.ArchiveAvatars)
                    {
                        if (avatar.id == _id)
                        {
                            url = FilesHelper.GetContentURL(avatar);
                            yield return StartCoroutine(LoadAvatar(url, avatar.id, (GameObject go) => { callback(go); }));
                            break;
                        }
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Loads the image at _url onto the current marker's concept plane rather than into a
        /// container. Before the plane is renamed, the concept it showed before is released from
        /// UsedConceptsInScene. Afterwards the new id is counted, and blocking and onMarkerRepeated
        /// are set to match. Any exception is logged and reported through a null callback.
        /// </summary>
        public IEnumerator LoadConcept(string _url, int _id, Action<GameObject> callback)
        {
            if (!Editing)
            {
                yield return StartCoroutine(WaitForMarkerSelection());
            }

            SetScene3DParams();
            GameObject concept = CurrentConcept;
            // The concept plane itself is the root while the image loads; the loaded object only
            // lends its texture and scale.
            scene3DHandler.RootGO = concept;

            yield return StartCoroutine(scene3DHandler.LoadImage(_url, (GameObject imageGO) =>
            {
                try
                {
                    // The plane's name still holds the previous concept id here. A result of -1
                    // means there is no earlier concept to release.
                    int currentID = FilesHelper.GetID(concept.name);

                    if (currentID != -1)
                    {
                        for (int i = 0; i < UsedConceptsInScene.Count; i++)
                        {
                            if (UsedConceptsInScene[i].id == currentID)
                            {
                                // Example: concept 5 on two markers has repeated 2. Replacing one
                                // copy drops the count to 1, and since only one copy is left, its
                                // marker is unblocked. This runs before the rename below, so the
                                // plane being replaced still matches id 5.
                                if (UsedConceptsInScene[i].repeated > 1)
                                {
                                    int countRepeated = UsedConceptsInScene[i].repeated - 1;
                                    UsedConcept newValues = new UsedConcept()
                                    {
                                        id = currentID,
                                        repeated = countRepeated,
                                        type = UsedConceptsInScene[i].type
                                    };
                                    UsedConceptsInScene[i] = newValues;

                                    if (countRepeated == 1)
                                    {
                                        SetBlockedFarContents(currentID, false);
                                    }

                                    // This marker had held a copy of a repeated concept, so the
                                    // duplicate handler drops it.
                                    duplicatedConceptsHandler.RemoveDuplicatedMarker(CurrentMarker);
                                }
                                else
                                {
                                    // That was the last copy, so its blocking is cleared and its
                                    // entry removed.
                                    SetBlockedFarContents(currentID, false);
                                    UsedConceptsInScene.RemoveAt(i);
                                }
                                break;
                            }
						}
                    }

                    // For example, id 5 gives "5_concept". SetBlockedFarContents and
                    // GetDuplicatedFarGOs compare against this name.
                    concept.name = _id + "_concept";
                    concept.GetComponent<Renderer>().material.mainTexture = imageGO.GetComponent<Renderer>().material.mainTexture;
                    concept.transform.localScale = imageGO.transform.localScale;
                    // The loaded image object is no longer needed once its texture and scale are
                    // copied.
                    Destroy(imageGO);

                    for(int i = 0; i < markers.Count; i++)
                    {
                        if(markers[i] == CurrentMarker)
                        {
                            MarkersInScene[i] = true;
							break;
                        }
                    }

                    // The callback runs before the new id is counted, so listeners see
                    // UsedConceptsInScene without it.
                    callback(concept);

                    bool added = false;

					for (int i = 0; i < UsedConceptsInScene.Count; i++)
					{
						// The concept is already on another marker. Its count goes up and every
						// marker now showing it, including this renamed one, is blocked.
						if (UsedConceptsInScene[i].id == _id)
						{
                            UsedConcept newValues = new UsedConcept()
                            {
                                id = _id,
                                repeated = UsedConceptsInScene[i].repeated + 1,
                                type = UsedConceptsInScene[i].type
                            };
                            UsedConceptsInScene[i] = newValues;
                            added = true;

                            SetBlockedFarContents(_id, true);

                            onMarkerRepeated.Invoke(true);
                            break;
						}                            
					}
                    // First use in this scene. The type comes from the current scene, and the
                    // marker is blocked only if CheckUsedConcepts flagged the concept.
                    if (!added)
                    {
						UsedConceptsInScene.Add(new UsedConcept()
						{
							id = _id,
							repeated = 1,
                            type = (int)Data.CurrentScene.type,
						});

						if (blockThisMarker)
                        {
                            SetBlockedFarContents(_id, true);
                            onMarkerRepeated.Invoke(false);
                        }                            
					}
                    
                    // The flag applies to one placement only.
                    blockThisMarker = false;
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex.Message);
                    callback(null);
                }
            }));
        }

        /// <summary>
        /// If any far or close child of any marker already has the name, numbered suffixes are
        /// tried from 0. With "12_image" and "12.0_image" present, the new image is "12.1_image".
        /// </summary>
        public IEnumerator LoadImage(string _url, int _id, Action<GameObject> callback)
        {
            if (!Editing)
            {
                yield return StartCoroutine(WaitForMarkerSelection());
            }
            SetScene3DParams();

            // The loading message is shown before the download starts.
            ModalWindowHandler.Instance.UpdateMessageWindow("", LanguageHandler.Instance.GetString("message_loading_image"), "");

            yield return StartCoroutine(scene3DHandler.LoadImage(_url, (GameObject imageGO) =>
            {
                // A picture that does not load comes back null, as the other loaders' objects do.
                if (imageGO == null) { callback(null); return; }
                string elementName = _id + "_image";

                if(CheckIfNameExists(elementName))
                {
					int countExisting = 0;

					while (CheckIfNameExists(_id + "." + countExisting + "_image"))
					{
						countExisting++;
					};

                    elementName = _id + "." + countExisting + "_image";
				}

                imageGO.name = elementName;

                callback(imageGO);
            }));
        }
        /// <summary>
        /// Same flow as LoadImage, but the name uses the id with no numbered suffix, and a null
        /// result is passed on unnamed.
        /// </summary>
        public IEnumerator LoadGif(string _url, int _id, Action<GameObject> callback)
        {
            if (!Editing)
            {
                yield return StartCoroutine(WaitForMarkerSelection());
            }
            SetScene3DParams();

            ModalWindowHandler.Instance.UpdateMessageWindow("", LanguageHandler.Instance.GetString("message_loading_gif"), "");

            yield return StartCoroutine(scene3DHandler.LoadGif(_url, (GameObject gifGO) =>
            {
                if(gifGO != null)
                {
                    gifGO.name = _id + "_gif";
                }
                
                callback(gifGO);
            }));
        }
        /// <summary>
        /// Also shows the object's Canvas child, found even when inactive, and starts the
        /// AudioSource right away.
        /// </summary>
        public IEnumerator LoadAudio(string _url, int _id, Action<GameObject> callback)
        {
            if (!Editing)
            {
                yield return StartCoroutine(WaitForMarkerSelection());
            }
            
            SetScene3DParams();

            ModalWindowHandler.Instance.UpdateMessageWindow("", LanguageHandler.Instance.GetString("message_loading_audio"), "");

            yield return StartCoroutine(scene3DHandler.LoadAudio(_url, (GameObject audioGO) =>
            {
                if(audioGO != null)
                {
                    audioGO.GetComponentInChildren<Canvas>(true).gameObject.SetActive(true);
                    audioGO.name = _id + "_audio";
                    audioGO.GetComponent<AudioSource>().Play();
                }
                
                callback(audioGO);
            }));
        }
        public IEnumerator LoadVideo(string _url, int _id, Action<GameObject> callback)
        {
            if (!Editing)
            {
                yield return StartCoroutine(WaitForMarkerSelection());
            }
            SetScene3DParams();

            ModalWindowHandler.Instance.UpdateMessageWindow("", LanguageHandler.Instance.GetString("message_loading_video"), "");
            // The video object is created synchronously, so the callback runs in the same frame
            // the message is shown.
            GameObject videoGO = scene3DHandler.LoadVideo(_url);
            videoGO.name = _id + "_video";
            callback(videoGO);
        }
        /// <summary>
        /// Same flow as LoadGif, using the model loader and naming the result "&lt;id&gt;_model".
        /// </summary>
        public IEnumerator LoadModel(string _url, int _id, Action<GameObject> callback)
        {
            if (!Editing)
            {
                yield return StartCoroutine(WaitForMarkerSelection());
            }
            SetScene3DParams();

            ModalWindowHandler.Instance.UpdateMessageWindow("", LanguageHandler.Instance.GetString("message_loading_model"), "");

            yield return StartCoroutine(scene3DHandler.LoadModel(_url, (GameObject modelGO) =>
            {
                if(modelGO != null)
                {
                    modelGO.name = _id + "_model";
                }

                callback(modelGO);
            }));
        }
        /// <summary>
        /// Shapes reuse the model loader and message and are named by shape name, e.g.
        /// "cone_shape".
        /// </summary>
        public IEnumerator LoadShape(string _url, string _name, Action<GameObject> callback)
        {
            if (!Editing)
            {
                yield return StartCoroutine(WaitForMarkerSelection());
            }
            SetScene3DParams();

            ModalWindowHandler.Instance.UpdateMessageWindow("", LanguageHandler.Instance.GetString("message_loading_model"), "");

            yield return StartCoroutine(scene3DHandler.LoadModel(_url, (GameObject modelGO) =>
            {
                if (modelGO != null)
                {
                    modelGO.name = _name + "_shape";
                }

                callback(modelGO);
            }));
        }
        public IEnumerator LoadAvatar(string _url, int _id, Action<GameObject> callback)
        {
            if (!Editing)
            {
                yield return StartCoroutine(WaitForMarkerSelection());
            }
            SetScene3DParams();

            ModalWindowHandler.Instance.UpdateMessageWindow("", LanguageHandler.Instance.GetString("message_loading_model"), "");
            // Yielding to the end of the frame lets the message window be drawn before the avatar
            // load starts.
            yield return new WaitForEndOfFrame();

            yield return StartCoroutine(scene3DHandler.LoadAvatar(_url, (GameObject avatarGO) =>
            {
                if (avatarGO != null)
                {
                    avatarGO.name = _id + "_avatar";
                }

                callback(avatarGO);
            }));
        }
        #endregion

        #region FAR/CLOSE
        public void SwitchFarClose(bool _far)
        {
            isFar = _far;
            SetFarCloseGO();
        }
        /// <summary>
        /// Shows the chosen container on every active marker, hides the other one and makes the
        /// chosen one the load root. Outside Camera scenes it also moves all markers along x to the
        /// far or close layout, keeping y and z.
        /// </summary>
        public void SetFarCloseGO()
        {
            if (isFar)
            {
                HideFarCloseElements(1);
                FarClose = CurrentFar;

                if (Data.CurrentScene.type != (int)Data.SceneType.Camera)
                {
                    for (int i = 0; i < markers.Count; i++)
                    {
                        markers[i].transform.localPosition = new Vector3(markersFar[i], markers[i].transform.localPosition.y, markers[i].transform.localPosition.z);
                    }
                }
            }
            else
            {
                HideFarCloseElements(0);
                FarClose = CurrentClose;

                if (Data.CurrentScene.type != (int)Data.SceneType.Camera)
                {
                    for (int i = 0; i < markers.Count; i++)
                    {
                        markers[i].transform.localPosition = new Vector3(markersClose[i], markers[i].transform.localPosition.y, markers[i].transform.localPosition.z);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Clones _tr into the same parent under a free name: "12_image" becomes "12.0_image", or
        /// the next free suffix. Shapes instead drop any suffix, so "cone.0_shape" gives
        /// "cone_shape", and copies of a shape share one name.
        /// </summary>
        public Transform DuplicateElement(Transform _tr)
        {
            Transform duplicated = Instantiate(_tr);
            int currentID = FilesHelper.GetID(_tr.name);
            string currentType = "_" + FilesHelper.GetType(_tr.name);
            string newName = currentID + currentType;

            if (Data.CurrentContentType == Data.ContentType.shape)
            {
                newName = _tr.name.Split('_')[0].Split('.')[0] + currentType;
            }
            else
            {
                if (CheckIfNameExists(newName))
                {
                    int countExisting = 0;

                    while (CheckIfNameExists(currentID + "." + countExisting + currentType))
                    {
                        countExisting++;
                    };

                    newName = currentID + "." + countExisting + currentType;
                }
            }
            
            duplicated.name = newName;
            // With worldPositionStays false, the clone keeps the original's local transform values
            // under the same parent.
            duplicated.SetParent(_tr.parent, false);
            duplicated.GetComponent<ElementDataHandler>().SetValuesForDuplicateGO();

            // GIF copies get their animation set again from the source's URL.
            if (Data.CurrentContentType == Data.ContentType.image && duplicated.GetComponent<GifImage>() != null)
            {
                duplicated.GetComponent<GifImage>().SetGifFromUrl(_tr.GetComponent<GifImage>().gifUrl);
            }

            return duplicated;
        }

        #region UTILS
        /// <summary>
        /// Decides whether the concept element may be placed. True means it is refused with a
        /// warning. False means it is allowed, possibly with blockThisMarker set for the next
        /// LoadConcept. The element name is compared with concept ids as text, so "7" matches id 7.
        /// </summary>
        public bool CheckUsedConcepts(GameObject _element)
        {
            List<int> types = new List<int>();

            foreach (UsedConcept concept in UsedConcepts)
            {
                UsedConcept _concept = concept;

                if (_concept.id.ToString() == _element.name)
                {
                    types.Add(_concept.type);
                }
            }

            // The concept is used somewhere in the project. Simple scenes refuse it if any use was
            // Simple or Camera, and otherwise block it. Camera scenes refuse it. Other types
            // refuse only a Camera use, and otherwise block it and show a notice.
            if (types.Count > 0)
            {
                if (Data.CurrentScene.type == (int)Data.SceneType.Simple)
                {
                    if (types.Contains((int)Data.SceneType.Simple) || types.Contains((int)Data.SceneType.Camera))
                    {
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("warning"),
                        LanguageHandler.Instance.GetString("error_marker_repeated"),
                        () => { });

                        return true;
                    }
                    else
                    {
                        blockThisMarker = true;
						return false;
                    }
                }
                else if(Data.CurrentScene.type == (int)Data.SceneType.Camera)
				{
					ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("warning"),
					LanguageHandler.Instance.GetString("error_marker_repeated"),
					() => { });

					return true;
				}
                else
                {
                    if (types.Contains((int)Data.SceneType.Camera))
                    {
                        ModalWindowHandler.Instance.ShowAcceptWindow(LanguageHandler.Instance.GetString("warning"),
                        LanguageHandler.Instance.GetString("error_marker_repeated"),
                        () => { });

                        return true;
                    }
                    else
                    {
                        blockThisMarker = true;
                        ModalWindowHandler.Instance.ShowAcceptWindow("",
                        LanguageHandler.Instance.GetString("error_marker_blocked_inter"),
                        () => { });

                        return false;
                    }
                }
            }
            else if (Data.CurrentScene.type == (int)Data.SceneType.Interaction2 ||
                Data.CurrentScene.type == (int)Data.SceneType.Interaction3 ||
                Data.CurrentScene.type == (int)Data.SceneType.Interaction4)
            {
                if (UsedConceptsInScene.Count > 0)
                {
                    int counter = 0;
                    foreach (UsedConcept concept in UsedConceptsInScene)
                    {
                        UsedConcept _concept = concept;
                        if (_concept.id.ToString() == _element.name)
                        {
                            blockThisMarker = true;

                            ModalWindowHandler.Instance.ShowAcceptWindow("",
                            LanguageHandler.Instance.GetString("error_marker_blocked_inter"),
                            () => { });
                            return false;
                        }
                        counter++;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Empties both containers of all markers and resets each concept plane to no texture, unit
        /// scale and the name "Concept". It then clears the per-scene tracking.
        /// </summary>
        public void DeleteScene()
        {
            foreach (GameObject marker in markers)
            {
                foreach (Transform child in marker.transform.GetChild(0))
                {
                    // Unity's Destroy takes effect at the end of the frame, so CheckIfNameExists
                    // still sees these children until then.
                    Destroy(child.gameObject);
                }
                
                foreach (Transform child in marker.transform.GetChild(1))
                {
                    Destroy(child.gameObject);
                }
                
                // CONCEPT
                marker.transform.GetChild(2).GetComponent<Renderer>().material.mainTexture = null;
                marker.transform.GetChild(2).localScale = Vector3.one;
                marker.transform.GetChild(2).name = "Concept";
            }

            RemoveSceneConcepts();
        }

        /// <summary>
        /// Returns markers.Count when CurrentMarker is not in the list.
        /// </summary>
        public int GetCurrentMarkerIndex()
        {
            int index = 0;

            foreach (GameObject marker in markers)
            {
                if (CurrentMarker == marker)
                {
                    break;
                }
                index++;
            }

            return index;
        }
        /// <summary>
        /// Counts the items in the far and close containers of the first MarkerCount markers;
        /// inactive items count too.
        /// </summary>
        public int GetContentsInScene()
        {
            int contents = 0;
            for (int i = 0; i < MarkerCount; i++)
            {
                for (int j = 0; j < 2; j++)
                {
                    foreach (Transform item in markers[i].transform.GetChild(j))
                    {
                        contents++;
                    }
                }
            }
            return contents;
        }

        /// <summary>
        /// Returns an empty list unless the current marker is blocked. Otherwise it lists the far
        /// containers of other active markers whose concept plane has the same name, e.g.
        /// "5_concept".
        /// </summary>
        public List<GameObject> GetDuplicatedFarGOs()
        {
            List<GameObject> _gameobjects = new List<GameObject>();

            int index = GetCurrentMarkerIndex();
            if (blockedFarContents[index])
            {
                for (int i = 0; i < MarkerCount; i++)
                {
                    if (index != i && markers[i].transform.GetChild(2).name == CurrentConcept.name)
                    {
                        _gameobjects.Add(markers[i].transform.GetChild(0).gameObject);
                    }
                }
            }

            return _gameobjects;
        }
        #endregion

        #region PRIVATE METHODS
        /// <summary>
        /// Marker 0 is used in every listed type. Interaction scenes activate markers 1 to n-1, and
        /// Surface hides marker 0's concept plane. A type not listed leaves MarkerCount at 0. It
        /// ends in far mode on marker 0, and the setter lays the markers out in far positions.
        /// </summary>
        void Initialize()
        {
            switch ((Data.SceneType)Data.CurrentScene.type)
            {
                case Data.SceneType.Simple:
                    MarkerCount = 1;
                    break;
                case Data.SceneType.Camera:
                    MarkerCount = 1;
                    break;
                case Data.SceneType.Interaction2:
                    markers[1].SetActive(true);
                    MarkerCount = 2;
                    break;
                case Data.SceneType.Interaction3:
                    markers[1].SetActive(true);
                    markers[2].SetActive(true);
                    MarkerCount = 3;
                    break;
                case Data.SceneType.Interaction4:
                    markers[1].SetActive(true);
                    markers[2].SetActive(true);
                    markers[3].SetActive(true);
                    MarkerCount = 4;
                    break;
                case Data.SceneType.Surface:
                    markers[0].transform.GetChild(2).GetComponent<Renderer>().enabled = false;
                    MarkerCount = 1;

                    break;
            }

            isFar = true;
            CurrentMarker = markers[0];
        }

        void SetScene3DParams()
        {
            // Called after marker selection, so FarClose already points at the picked marker.
            scene3DHandler.RootGO = FarClose;
            scene3DHandler.ActivateGOs = true;
        }

        int GetNextTextID()
        {
            textID--;
            return textID;
        }

        /// <summary>
        /// Hides every item in child _index of each active marker and shows every item in the other
        /// container. HideFarCloseElements(1) therefore leaves the far contents visible.
        /// </summary>
        void HideFarCloseElements(int _index)
        {
            for (int i = 0; i < MarkerCount; i++)
            {
                foreach (Transform item in markers[i].transform.GetChild(_index))
                {
                    item.gameObject.SetActive(false);
                }
            }

            if (_index == 0)
            {
                _index = 1;
            }
            else
            {
                _index = 0;
            }

            for (int i = 0; i < MarkerCount; i++)
            {
                foreach (Transform item in markers[i].transform.GetChild(_index))
                {
                    item.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// With a single marker it returns at once and leaves CurrentMarker unchanged. Otherwise it
        /// greys out the items in the shown container and enables the concept plane colliders so
        /// Update's raycast can hit them. It then waits until Update sets MarkerSelected.
        /// </summary>
        IEnumerator WaitForMarkerSelection()
        {
            MarkerSelected = false;

            if (MarkerCount == 1)
            {
                yield break;
            }
            else
            {
                int _index = 0;
                if (!isFar)
                {
                    _index = 1;
                }

                for (int i = 0; i < MarkerCount; i++)
                {
                    foreach (Transform item in markers[i].transform.GetChild(_index))
                    {
                        item.GetComponent<ElementDataHandler>().SetGreyscaleShader();
                    }
                    markers[i].transform.GetChild(2).GetComponent<Collider>().enabled = true;
                }

                WaitingForMarker = true;

                yield return new WaitUntil(() => MarkerSelected == true);

                // If WaitingForMarker was cleared elsewhere in the meantime, the colliders and
                // shaders are not restored here.
                if (WaitingForMarker)
                {
                    WaitingForMarker = false;
                    OnMarkerSelected();
                }
            }
        }

        /// <summary>
        /// Undoes WaitForMarkerSelection on all markers by turning colliders off and resetting
        /// shaders in the shown container. It then notifies listeners.
        /// </summary>
        public void OnMarkerSelected()
        {
            foreach (GameObject marker in markers)
            {
                marker.transform.GetChild(2).GetComponent<Collider>().enabled = false;

                int _index = 0;
                if (!isFar)
                {
                    _index = 1;
                }

                foreach (Transform item in marker.transform.GetChild(_index))
                {
                    item.GetComponent<ElementDataHandler>().ResetShaders();
                }
            }

            onMarkerSelected.Invoke();
        }

        /// <summary>
        /// Resets per-scene tracking for four markers. UsedConcepts, built from all project scenes,
        /// is left as it is.
        /// </summary>
        void RemoveSceneConcepts()
        {
            UsedConceptsInScene = new List<UsedConcept>();
            blockedFarContents = new List<bool>() { false, false, false, false };
            MarkersInScene = new List<bool>() { false, false, false, false };
        }

        /// <summary>
        /// Searches the far and close containers of all markers, active or not, by exact name.
        /// Concept planes are not checked.
        /// </summary>
        bool CheckIfNameExists(string _name)
        {
            foreach (GameObject marker in markers)
            {
                foreach (Transform child in marker.transform.GetChild(0))
                {
                    if(child.name == _name)
                    {
                        return true;
                    }
                }

                foreach (Transform child in marker.transform.GetChild(1))
                {
                    if (child.name == _name)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Builds one entry per distinct concept id in each scene, counting repeats within that
        /// scene. The same id in two scenes gives two entries, each with its own scene type.
        /// Nothing is added when the project has no scenes.
        /// </summary>
        void FillUsedConcepts()
        {
            if (Data.CurrentProject.scenes != null && Data.CurrentProject.scenes.Length > 0)
            {
                foreach (Scene myScene in Data.CurrentProject.scenes)
                {
                    List<UsedConcept> newUsedConcepts = new List<UsedConcept>();

                    foreach (Concept _concept in myScene.concepts)
                    {
                        if (newUsedConcepts.Count == 0)
                        {
                            newUsedConcepts.Add(new UsedConcept()
                            {
                                id = _concept.id,
                                repeated = 1,
                                type = myScene.type
                            });
                        }
                        else
                        {
                            bool found = false;
                            for(int i = 0; i < newUsedConcepts.Count; i++)
                            {
                                if (_concept.id == newUsedConcepts[i].id)
                                {
                                    UsedConcept newValues = new UsedConcept()
                                    {
                                        id = newUsedConcepts[i].id,
                                        type = newUsedConcepts[i].type,
                                        repeated = newUsedConcepts[i].repeated + 1
                                    };

                                    newUsedConcepts[i] = newValues;
                                    found = true;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                newUsedConcepts.Add(new UsedConcept()
                                {
                                    id = _concept.id,
                                    repeated = 1,
                                    type = myScene.type
                                });
                            }
                        }
                    }
                    UsedConcepts.AddRange(newUsedConcepts);
                }
            }
        }

        /// <summary>
        /// Sets the flag for every marker whose concept plane name gives _id, so all copies of a
        /// concept are blocked or unblocked together.
        /// </summary>
        void SetBlockedFarContents(int _id, bool block)
        {
            for(int i = 0; i < markers.Count; i++)
            {
                if (FilesHelper.GetID(markers[i].transform.GetChild(2).name) == _id)
                {
                    blockedFarContents[i] = block;
                }
            }
        }
        #endregion
    
        /// <summary>
        /// Clears both events' listeners when the handler is destroyed.
        /// </summary>
        void OnDestroy()
        {
            onMarkerSelected.RemoveAllListeners();
            onMarkerRepeated.RemoveAllListeners();
        }
    }
}
