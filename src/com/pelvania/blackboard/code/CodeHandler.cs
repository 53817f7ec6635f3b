/*
 * Builds and maintains a block-style code panel that mirrors a 3D scene: one marker block per
 * detected marker (or one surface block), group blocks for far/close or separated/together, and
 * for each content element a trigger block (OnTimer or OnTouch) followed by a Show block holding a
 * KeepVisible or HideOnNext block. Every block is made by instantiating a named prefab, assigning
 * it to the drag-and-drop handler's DragGO and dropping it through DropElement. Update builds the
 * marker skeleton once the drag-and-drop handler is initialized, and EditScene waits for that
 * before filling in blocks from the 3D elements. Edits flow both ways: block changes write
 * Interaction and Visible back to the matching ElementDataHandler, and element changes rebuild the
 * matching blocks. Both directions rely on element i mapping to trigger child 2*i and Show child
 * 2*i+1 of its group's drop slot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static com.pelvania.common.utils.Data;
using com.pelvania.common.data;
using com.pelvania.common.localization;
using com.pelvania.common.utils;
using System;
using com.pelvania.common.server;
using UnityEngine.Events;

namespace com.pelvania.blackboard.code
{
    /// <summary>
    /// Update must build markers before EditScene or any marker-indexed method runs. Code-panel
    /// markers and view3DHandler.markers are matched by index, so they must stay in the same order.
    /// </summary>
    public class CodeHandler : MonoBehaviour
    {
        public DragAndDropHandler dragDropHandler;
        public View3DHandler view3DHandler;
        /// <summary>
        /// Slot that receives the marker or surface blocks.
        /// </summary>
        public GameObject toPanel;
        /// <summary>
        /// Keyed by GameObject name in Awake, so two prefabs with the same name make Dictionary.Add
        /// throw.
        /// </summary>
        public List<GameObject> prefabGOs;
        Dictionary<string, GameObject> prefabs;
        /// <summary>
        /// Marker blocks in creation order; entry i pairs with view3DHandler.markers[i].
        /// </summary>
        List<GameObject> markers;
        /// <summary>
        /// Marker block that GetDropContainer and UpdateConceptName work in; each entry point sets
        /// it from the 3D view's current marker index before use.
        /// </summary>
        GameObject currentMarker;
        /// <summary>
        /// Set once Update has built the markers and cleared by DeleteScene; EditScene waits on it.
        /// </summary>
        bool sceneInitialized;
        /// <summary>
        /// True while EditScene replays elements, so element-change callbacks do nothing during the
        /// replay.
        /// </summary>
        bool isEditing;
        /// <summary>
        /// True while OnConceptDuplicated rebuilds blocks; makes OnDropped move a replacement
        /// trigger into duplicatedSlot and skip the data write-back.
        /// </summary>
        bool isDuplicated;
        int duplicatedSlot;   // the trigger slot (2*i) that a resync refills

        void Awake()
        {
            // Localizes the prefab assets themselves, so every instance cloned later already
            // carries translated text.
            foreach (var go in prefabGOs) LanguageHandler.Instance.SetAllMyStrings(go);

            prefabs = new Dictionary<string, GameObject>();
            foreach (var go in prefabGOs) prefabs.Add(go.name, go);

            // The Show prefab's dropdown is filled once here; Show instances inherit the seven
            // options, whose order matches the _type values passed to AddShowElement.
            InitializeDropDownMenu(prefabs["Show"]);
            dragDropHandler.onDroppedEvent.AddListener(OnDropped);
        }

        void Update()
        {
            // One-shot gate: the flag is cleared at once, so the skeleton is rebuilt only when
            // something sets IsInitialized again, as DeleteScene does.
            if (!dragDropHandler.IsInitialized) return;
            
            dragDropHandler.IsInitialized = false;
            markers = new List<GameObject>();

            // Scene types not listed here add no blocks, but sceneInitialized is still set.
            switch ((SceneType)CurrentScene.type)
            {
                case SceneType.Simple: AddMarkers(1); break;
                case SceneType.Camera: AddMarkers(1); break;
                case SceneType.Interaction2: AddMarkers(2); break;
                case SceneType.Interaction3: AddMarkers(3); break;
                case SceneType.Interaction4: AddMarkers(4); break;
                case SceneType.Surface: AddSurface(); break;
            }

            sceneInitialized = true;
        }

        public void AddSurface()
        {
            // Surface scenes get one plane-detection block and no group blocks, so
            // GetDropContainer falls back to that block's own slot.
            dragDropHandler.DragGO = Instantiate( prefabs["OnPlaneDetection"] );
            dragDropHandler.DragGO.name = "OnPlaneDetection";
            dragDropHandler.DragGO.GetComponent<Drag>().locked = true;
            markers.Add(dragDropHandler.DragGO);

            DropElement(toPanel);
        }

        public void AddMarkers(int _count)
        {
            for (int i = 0; i < _count; i++)
            {
                // Kept in a local so the marker can be put back into DragGO after DropElement.
                var marker = Instantiate( prefabs["OnMarkerDetection"] );
                dragDropHandler.DragGO = marker;
                dragDropHandler.DragGO.name = "OnMarkerDetection";
                dragDropHandler.DragGO.GetComponent<Drag>().locked = true;
                markers.Add(marker);

                DropElement(toPanel);

                // Every marker in a simple or camera scene gets Far and Close groups. Separated and
                // Together groups are added only when the scene has more than one marker.
                if (CurrentScene.type == (int)SceneType.Camera || CurrentScene.type == (int)SceneType.Simple)
                {
                    // AddCameraInteractions finds its target slot through DragGO, so the marker is
                    // put back there first.
                    dragDropHandler.DragGO = marker;
                    AddCameraInteractions();
                }
                else if (_count > 1)
                {
                    dragDropHandler.DragGO = marker;
                    AddGroupInteractions();
                }
            }
        }

        public void AddCameraInteractions()
        {
            // Captured before DragGO is replaced, because both group blocks go into the marker's
            // own slot. Far must come before Close: OnDropped locks the marker slot when Close
            // lands.
            var dropSlot = dragDropHandler.DragGO.GetComponentInChildren<Drop>();
            
            dragDropHandler.DragGO = Instantiate(prefabs["Far"]);
            dragDropHandler.DragGO.name = "Far";
            dragDropHandler.DragGO.GetComponent<Drag>().locked = true;
            DropElement(dropSlot.gameObject);

            dragDropHandler.DragGO = Instantiate(prefabs["Close"]);
            dragDropHandler.DragGO.name = "Close";
            dragDropHandler.DragGO.GetComponent<Drag>().locked = true;
            DropElement(dropSlot.gameObject);
        }

        public void AddGroupInteractions()
        {
            // Same pattern as AddCameraInteractions. Together comes second, and its drop locks the
            // marker slot.
            var dropSlot = dragDropHandler.DragGO.GetComponentInChildren<Drop>();

            dragDropHandler.DragGO = Instantiate(prefabs["Separated"]);
            dragDropHandler.DragGO.name = "Separated";
            dragDropHandler.DragGO.GetComponent<Drag>().locked = true;
            DropElement(dropSlot.gameObject);

            dragDropHandler.DragGO = Instantiate(prefabs["Together"]);
            dragDropHandler.DragGO.name = "Together";
            dragDropHandler.DragGO.GetComponent<Drag>().locked = true;
            DropElement(dropSlot.gameObject);
        }

        /// <summary>
        /// Coroutine that rebuilds blocks for every element already in the 3D view. For each marker
        /// it sets the concept label (not for surface scenes), then replays the far group's
        /// elements, then the close group's.
        /// </summary>
        public IEnumerator EditScene()
        {
            // Set before waiting, so listeners attached during the replay stay inert until it
            // ends.
            isEditing = true;
            while (!sceneInitialized) yield return null;

            for(int i = 0; i < markers.Count; i++)
            {
                // Expects view3DHandler.markers to have at least as many entries as markers.
                view3DHandler.CurrentMarker = view3DHandler.markers[i];
                
                if (CurrentScene.type != (int)SceneType.Surface)
                {
                    // Concept type makes OnElementAdded only relabel the marker block from the
                    // concept's name, with no trigger or Show block.
                    CurrentContentType = ContentType.concept;
                    OnElementAdded(view3DHandler.CurrentConcept, true, 0, true);
                }
                // Each group is replayed after switching the 3D view to it, since AddElements
                // reads view3DHandler.FarClose and GetDropContainer reads view3DHandler.isFar.
                view3DHandler.SwitchFarClose(true);
                AddElements();
                view3DHandler.SwitchFarClose(false);
                AddElements();
            }

            // Leaves the view on the first marker's far group, with image as the default content
            // type.
            view3DHandler.CurrentMarker = view3DHandler.markers[0];
            view3DHandler.SwitchFarClose(true);

            CurrentContentType = ContentType.image;
            isEditing = false;
        }

        public void AddElements()
        {
            // Children are visited in sibling order, so element i produces trigger 2*i and Show
            // 2*i+1 in the drop slot.
            foreach (Transform element in view3DHandler.FarClose.transform)
            {
                var elementDataHandler = element.GetComponent<ElementDataHandler>();

                // An unrecognised type string leaves CurrentContentType unchanged, so the previous
                // element's type is reused.
                SetElementType( FilesHelper.GetType(elementDataHandler.name) );

                // Interaction -1 means on touch; any other value is timer seconds, e.g.
                // Interaction 5 gives an OnTimer block showing "5".
                bool timer = (elementDataHandler.Interaction == -1 ? false : true);
                int seconds = elementDataHandler.Interaction;
                bool visible = elementDataHandler.Visible;

                OnElementAdded(element.gameObject, timer, seconds, visible);
            }
        }

        /// <summary>
        /// Uses the original's type, interaction and visibility, while the Show label and change
        /// listener belong to the copy.
        /// </summary>
        public void DuplicateElement(GameObject _duplicated, GameObject _original)
        {
            var elementDataHandler = _original.GetComponent<ElementDataHandler>();
            SetElementType( FilesHelper.GetType(elementDataHandler.name) );

            bool timer = (elementDataHandler.Interaction == -1 ? false : true);
            int seconds = elementDataHandler.Interaction;
            bool visible = elementDataHandler.Visible;

            OnElementAdded(_duplicated, timer, seconds, visible);
        }

        /// <summary>
        /// gif counts as image; any other unlisted string leaves CurrentContentType as it was.
        /// </summary>
        public void SetElementType(string _type)
        {
            switch (_type)
            {
                case "image":
                case "gif":
                    CurrentContentType = ContentType.image; break;
                case "audio":
                    CurrentContentType = ContentType.audio; break;
                case "video":
                    CurrentContentType = ContentType.video; break;
                case "model":
                    CurrentContentType = ContentType.model; break;
                case "text":
                    CurrentContentType = ContentType.text; break;
                case "shape":
                    CurrentContentType = ContentType.shape; break;
                case "avatar":
                    CurrentContentType = ContentType.avatar; break;
            }
        }

        /// <summary>
        /// Concept type only relabels the marker. Every other type appends a trigger block, then a
        /// Show block with dropdown index 0 to 6, then subscribes to the element's change event.
        /// Any exception is logged and the remaining steps are skipped.
        /// </summary>
        public void OnElementAdded(GameObject _go, bool _onTimer = true, int _time = 0, bool _visible = true)
        {
            try
            {
                // currentMarker must be set here because GetDropContainer and UpdateConceptName
                // read it.
                currentMarker = markers[view3DHandler.GetCurrentMarkerIndex()];

                if (CurrentContentType != ContentType.concept)
                {
                    // The group slot may be locked, so it is unlocked before blocks are dropped
                    // into it.
                    if (GetDropContainer().GetComponent<Drop>().locked) GetDropContainer().GetComponent<Drop>().locked = false;
                }

                switch (CurrentContentType)
                {
                    case ContentType.concept: UpdateConceptName(GetElementRealName(_go.name)); break;
                    // The trigger always goes in before the Show block, which creates the 2*i /
                    // 2*i+1 pairing the other methods index by.
                    case ContentType.image: if (_onTimer) AddOnTimerElement(_time); else AddOnTouchElement(); AddShowElement(0, _go, _visible); break;
                    case ContentType.audio: if (_onTimer) AddOnTimerElement(_time); else AddOnTouchElement(); AddShowElement(1, _go, _visible); break;
                    case ContentType.video: if (_onTimer) AddOnTimerElement(_time); else AddOnTouchElement(); AddShowElement(2, _go, _visible); break;
                    case ContentType.model: if (_onTimer) AddOnTimerElement(_time); else AddOnTouchElement(); AddShowElement(3, _go, _visible); break;
                    case ContentType.text: if (_onTimer) AddOnTimerElement(_time); else AddOnTouchElement(); AddShowElement(4, _go, _visible); break;
                    case ContentType.shape: if (_onTimer) AddOnTimerElement(_time); else AddOnTouchElement(); AddShowElement(5, _go, _visible); break;
                    case ContentType.avatar: if (_onTimer) AddOnTimerElement(_time); else AddOnTouchElement(); AddShowElement(6, _go, _visible); break;
                }

                if (CurrentContentType != ContentType.concept)
                {
                    // A listener is added on every call for this element; while isEditing is true
                    // the callback does nothing.
                    _go.GetComponent<ElementDataHandler>().onCodeElementChanged.AddListener(delegate (GameObject go) 
                    { 
                        if(!isEditing) OnConceptDuplicated(go); 
                    });
                }
            }
            catch (Exception e) { Debug.LogError(e.Message); }
        }

        /// <summary>
        /// Resyncs an element's trigger and visibility blocks with its ElementDataHandler after the
        /// element changes. A block is replaced only when its kind differs; a matching OnTimer just
        /// gets new text. Example: an element at sibling 2 with Interaction -1 and an OnTimer at
        /// slot 4 has that block destroyed, and OnTouch appended, then moved to slot 4 by
        /// OnDropped.
        /// </summary>
        void OnConceptDuplicated(GameObject _go)
        {
            isDuplicated = true;
            // The element's grandparent is its marker in the 3D view (marker, group, element), the
            // same hierarchy GetElementDataHandler reads.
            view3DHandler.CurrentMarker = _go.transform.parent.parent.gameObject;
            currentMarker = markers[view3DHandler.GetCurrentMarkerIndex()];

            var ieh = _go.GetComponent<ElementDataHandler>();
            try
            {
                // Points at the Show block; e.g. sibling 2 gives Show at 5 and trigger at 4.
                int index = _go.transform.GetSiblingIndex() * 2 + 1;
                duplicatedSlot = index - 1;

                var drop = GetDropContainer().transform.GetChild(index).gameObject;
                var element = GetDropContainer().transform.GetChild(index - 1).gameObject;

                if (ieh.Interaction == -1)
                {
                    if (element.name == "OnTimer")
                    {
                        // DestroyImmediate removes the old trigger at once, so the child order is
                        // right when the replacement is appended and moved into duplicatedSlot. A
                        // deferred Destroy would keep it until the end of the frame.
                        DestroyImmediate(element);
                        AddOnTouchElement();
                    }
                }
                else
                {
                    if ( element.name == "OnTimer" )
                    {
                        element.GetComponentInChildren<TMP_InputField>().text = ieh.Interaction.ToString();
                    }
                    else
                    {
                        DestroyImmediate(element);
                        AddOnTimerElement(ieh.Interaction);
                    }
                }

                if (ieh.Visible)
                {
                    // The visibility block sits inside the Show block's Drop; it is swapped only
                    // when its kind differs from Visible.
                    if (drop.GetComponentInChildren<Drop>().transform.Find("HideOnNext") != null)
                    {
                        DestroyImmediate(drop.GetComponentInChildren<Drop>().transform.Find("HideOnNext").gameObject);
                        AddKeepVisible(drop.GetComponentInChildren<Drop>().gameObject);
                    }
                }
                else
                {
                    if (drop.GetComponentInChildren<Drop>().transform.Find("KeepVisible") != null)
                    {
                        DestroyImmediate(drop.GetComponentInChildren<Drop>().transform.Find("KeepVisible").gameObject);
                        AddHideOnNext(drop.GetComponentInChildren<Drop>().gameObject);
                    }
                }

            }
            catch(Exception e) { Debug.LogError(e.Message); }
            // Reset after the try, so a caught failure does not leave OnDropped in resync mode.
            isDuplicated = false;

        }

        /// <summary>
        /// Destroying the marker blocks takes their nested blocks with them. The flag makes the
        /// next Update rebuild the skeleton, and sceneInitialized makes EditScene wait for that.
        /// </summary>
        public void DeleteScene()
        { 
            foreach(var marker in markers) DestroyImmediate( marker );

            sceneInitialized = false;
            dragDropHandler.IsInitialized = true;
        }

        /// <summary>
        /// Removes the trigger and Show pair for the element at the same sibling position.
        /// </summary>
        public void OnElementDeleted(GameObject _go)
        {
            currentMarker = markers[view3DHandler.GetCurrentMarkerIndex()];

            try
            {
                int index = _go.transform.GetSiblingIndex() * 2 + 1;
                // The Show block goes first: DestroyImmediate shifts later children down at once,
                // so removing the trigger first would make index hit the next pair's trigger.
                // Example: sibling 1 removes child 3, then child 2.
                DestroyImmediate(GetDropContainer().transform.GetChild(index).gameObject);
                DestroyImmediate(GetDropContainer().transform.GetChild(index - 1).gameObject);
            }
            catch (Exception e) { Debug.LogError(e.Message); }
        }

        /// <summary>
        /// Relabels a text element's Show block; unlike its neighbours this has no try, so an
        /// element without TextDataHandler throws to the caller.
        /// </summary>
        public void ChangeText(GameObject _go)
        {
            currentMarker = markers[view3DHandler.GetCurrentMarkerIndex()];

            int index = _go.transform.GetSiblingIndex() * 2 + 1;
            GetDropContainer().transform.GetChild(index).GetComponentInChildren<Button>().GetComponentInChildren<TextMeshProUGUI>().text = _go.GetComponent<TextDataHandler>().Text;
        }

        /// <summary>
        /// Option order sets the _type index: image 0, audio 1, video 2, model 3, text 4, shape 5,
        /// avatar 6.
        /// </summary>
        void InitializeDropDownMenu(GameObject _go)
        {
            _go.GetComponentInChildren<TMP_Dropdown>().options.Clear();
            _go.GetComponentInChildren<TMP_Dropdown>().options.Add(new TMP_Dropdown.OptionData() { text = LanguageHandler.Instance.GetString("image")});
            _go.GetComponentInChildren<TMP_Dropdown>().options.Add(new TMP_Dropdown.OptionData() { text = LanguageHandler.Instance.GetString("audio")});
            _go.GetComponentInChildren<TMP_Dropdown>().options.Add(new TMP_Dropdown.OptionData() { text = LanguageHandler.Instance.GetString("video")});
            _go.GetComponentInChildren<TMP_Dropdown>().options.Add(new TMP_Dropdown.OptionData() { text = LanguageHandler.Instance.GetString("model")});
            _go.GetComponentInChildren<TMP_Dropdown>().options.Add(new TMP_Dropdown.OptionData() { text = LanguageHandler.Instance.GetString("text")});
            _go.GetComponentInChildren<TMP_Dropdown>().options.Add(new TMP_Dropdown.OptionData() { text = LanguageHandler.Instance.GetString("shape") });
            _go.GetComponentInChildren<TMP_Dropdown>().options.Add(new TMP_Dropdown.OptionData() { text = LanguageHandler.Instance.GetString("avatar") });
        }

        /// <summary>
        /// Returns the name of the first archive item with the ID parsed from _nameID, or the type
        /// string when no item matches.
        /// </summary>
        string GetElementRealName(string _nameID)
        {
            string name = FilesHelper.GetType(_nameID);
            int id = FilesHelper.GetID(_nameID);

            foreach (var item in Data.Archive.items)
            {
                if (item.id == id)
                {
                    name = item.name;
                    break;
                }
            }

            return name;
        }

        /// <summary>
        /// Writes to the first Button found under the marker block, which serves as the concept
        /// label.
        /// </summary>
        void UpdateConceptName(string _name)
        {
            currentMarker.GetComponentInChildren<Button>().GetComponentInChildren<TextMeshProUGUI>().text = _name;
        }

        /// <summary>
        /// The field is preset with the seconds; OnDropped attaches the listener that handles later
        /// edits.
        /// </summary>
        void AddOnTimerElement(int _time)
        {
            var element = Instantiate(prefabs["OnTimer"]);
            dragDropHandler.DragGO = element;
            dragDropHandler.DragGO.name = "OnTimer";
            dragDropHandler.DragGO.GetComponent<Drag>().locked = true;
            dragDropHandler.DragGO.GetComponentInChildren<TMP_InputField>().enabled = true;
            dragDropHandler.DragGO.GetComponentInChildren<TMP_InputField>().text = _time.ToString();

            DropElement(GetDropContainer());
        }

        void AddOnTouchElement()
        {
            var element = Instantiate(prefabs["OnTouch"]);
            dragDropHandler.DragGO = element;
            dragDropHandler.DragGO.name = "OnTouch";
            dragDropHandler.DragGO.GetComponent<Drag>().locked = true;

            DropElement(GetDropContainer());
        }

        /// <summary>
        /// Labels default to the archive name. Text uses the displayed text, and shapes use the key
        /// "shape_" plus the name without its last six characters, lowercased, e.g. "StarXXXXXX"
        /// gives "shape_star". The visibility block goes into the new Show block's own Drop.
        /// </summary>
        void AddShowElement(int _type, GameObject _go, bool _keepVisible)
        {
            string name = GetElementRealName(_go.name);

            if (_type == 4) name = _go.GetComponentInChildren<TextMeshPro>().text;
            if (_type == 5) name = LanguageHandler.Instance.GetString("shape_" + _go.name.Remove(_go.name.Length - 6).ToLower());

            var element = Instantiate(prefabs["Show"]);
            dragDropHandler.DragGO = element;
            // Named after the element, not "Show", so OnDropped's name checks fall through to its
            // early return for this block.
            dragDropHandler.DragGO.name = _go.name;
            dragDropHandler.DragGO.GetComponent<Drag>().locked = true;
            dragDropHandler.DragGO.GetComponentInChildren<TMP_Dropdown>().value = _type;
            dragDropHandler.DragGO.GetComponentInChildren<Button>().GetComponentInChildren<TextMeshProUGUI>().text = name;

            DropElement(GetDropContainer());

            if (_keepVisible) AddKeepVisible(element.GetComponentInChildren<Drop>().gameObject);
            else  AddHideOnNext(element.GetComponentInChildren<Drop>().gameObject);
        }

        GameObject GetDropContainer()
        {
            // The first Drop under the marker is the marker's own slot, which holds the group
            // blocks; surface scenes use it directly.
            var dropContainer = currentMarker.GetComponentInChildren<Drop>().gameObject;

            // Simple and camera scenes split content into Far and Close groups; interaction scenes
            // split it into Separated and Together. The current far/close toggle in the 3D view
            // picks which group receives the block. Other scene types use the marker's slot directly.
            switch ((SceneType)CurrentScene.type)
            {
                case SceneType.Simple:
                case SceneType.Camera:
                    if (view3DHandler.isFar) return dropContainer.transform.Find("Far").GetComponentInChildren<Drop>().gameObject;
                    else return dropContainer.transform.Find("Close").GetComponentInChildren<Drop>().gameObject;

                case SceneType.Interaction2:
                case SceneType.Interaction3:
                case SceneType.Interaction4:
                    if (view3DHandler.isFar) return dropContainer.transform.Find("Separated").GetComponentInChildren<Drop>().gameObject;
                    else return dropContainer.transform.Find("Together").GetComponentInChildren<Drop>().gameObject;
            }

            return dropContainer;
        }

        void AddKeepVisible(GameObject _drop)
        {
            dragDropHandler.DragGO = Instantiate(prefabs["KeepVisible"]);
            dragDropHandler.DragGO.name = "KeepVisible";
            dragDropHandler.DragGO.GetComponent<Drag>().locked = true;
            DropElement(_drop);

        }

        void AddHideOnNext(GameObject _drop)
        {
            dragDropHandler.DragGO = Instantiate(prefabs["HideOnNext"]);
            dragDropHandler.DragGO.name = "HideOnNext";
            dragDropHandler.DragGO.GetComponent<Drag>().locked = true;
            DropElement(_drop);
        }

        void DropElement(GameObject _element)
        {
            // OnDrop puts the block at the guide's index; the guide goes to the end of the target
            // first, so the block is appended.
            dragDropHandler.guideGO.transform.SetParent(_element.transform, false);
            dragDropHandler.OnDrop(_element);
            dragDropHandler.OnEndDrag();
        }

        /// <summary>
        /// Locks each dropped block. A group block also locks its own slot, and the second group of
        /// a pair (Close or Together) also locks the marker slot, so no further group can land
        /// there. Trigger and visibility blocks then write their setting to the element data.
        /// </summary>
        void OnDropped()
        {
            dragDropHandler.DragGO.GetComponent<Drag>().locked = true;

            if (dragDropHandler.DragGO.name == "Separated" || dragDropHandler.DragGO.name == "Together" || dragDropHandler.DragGO.name == "Far" || dragDropHandler.DragGO.name == "Close")
            {
                dragDropHandler.DragGO.GetComponentInChildren<Drop>().locked = true;
                if (dragDropHandler.DragGO.name == "Close" || dragDropHandler.DragGO.name == "Together")
                    dragDropHandler.DragGO.transform.parent.GetComponentInParent<Drop>().locked = true;
            }

            if(dragDropHandler.DragGO.name == "OnTimer")
            {
                // Captured in a local so each listener edits its own timer block even after DragGO
                // moves on.
                GameObject timerElement = dragDropHandler.DragGO;
                dragDropHandler.DragGO.GetComponentInChildren<TMP_InputField>().enabled = true;
                dragDropHandler.DragGO.GetComponentInChildren<TMP_InputField>().onEndEdit.AddListener(delegate (string val) { OnTimerChanged(timerElement, val); });
            }

            if (isDuplicated)
            {
                // While a duplicate is being resynced, the replacement trigger block is appended
                // after the last block, so it is moved to the slot of the trigger it replaces to
                // restore the trigger-then-Show pairing that the 2*i / 2*i+1 indexing relies on.
                if (dragDropHandler.DragGO.name == "OnTimer" || dragDropHandler.DragGO.name == "OnTouch") dragDropHandler.DragGO.transform.SetSiblingIndex(duplicatedSlot);
                return;
            }

            int childIndex;
            // Triggers sit at 2*i and Show blocks at 2*i+1, e.g. trigger sibling 6 gives element
            // 3. A visibility block's grandparent is its Show block, so Show sibling 7 gives
            // (7-1)/2 = 3.
            if (dragDropHandler.DragGO.name == "OnTimer" || dragDropHandler.DragGO.name == "OnTouch") childIndex = dragDropHandler.DragGO.transform.GetSiblingIndex() / 2;
            else if (dragDropHandler.DragGO.name == "KeepVisible" || dragDropHandler.DragGO.name == "HideOnNext") childIndex = (dragDropHandler.DragGO.transform.parent.parent.GetSiblingIndex() - 1) / 2;
            else return;

            // Relies on DragGO still being the dropped block, which GetElementDataHandler walks up
            // from.
            var ieh = GetElementDataHandler(childIndex);

            // The field text is the value AddOnTimerElement wrote or the default in the prefab.
            if (dragDropHandler.DragGO.name == "OnTimer") ieh.Interaction = int.Parse( dragDropHandler.DragGO.GetComponentInChildren<TMP_InputField>().text );
            else if(dragDropHandler.DragGO.name == "OnTouch") ieh.Interaction = -1;
            else if(dragDropHandler.DragGO.name == "KeepVisible") ieh.Visible = true;
            else if(dragDropHandler.DragGO.name == "HideOnNext") ieh.Visible = false;
        }

        /// <summary>
        /// Clamps the edited timer and writes it to the element the trigger belongs to.
        /// </summary>
        void OnTimerChanged(GameObject _element, string _value)
        {
            int value;
            // Out-of-range input such as "150" becomes 0 and the field shows "0". Non-numeric
            // input also gives 0, since TryParse sets value to 0 on failure.
            if (int.TryParse(_value, out value)) { if (value < 0 || value > 99) { value = 0; _element.GetComponentInChildren<TMP_InputField>().text = "0"; } }
            else _element.GetComponentInChildren<TMP_InputField>().text = "0";

            int markerIndex = 0;
            int childIndex = _element.transform.GetSiblingIndex() / 2;
            int farCloseIndex = 0;

            // Surface scenes skip this and use marker 0, group 0.
            if(CurrentScene.type == (int)SceneType.Camera || CurrentScene.type == (int)SceneType.Simple || markers.Count > 1)
            {
                // The trigger's parent is the group's Drop, and the nearest Drag above it is the
                // group block; Close and Together map to child 1.
                if (_element.transform.parent.GetComponentInParent<Drag>().name == "Together" || _element.transform.parent.GetComponentInParent<Drag>().name == "Close") farCloseIndex = 1; // 1 = close

                // The group block's parent leads to the marker block; single-marker scenes keep
                // index 0.
                if (markers.Count > 1) markerIndex = markers.IndexOf(_element.transform.parent.GetComponentInParent<Drag>().transform.parent.GetComponentInParent<Drag>().gameObject);
            }

            // Same marker, group, child path as GetElementDataHandler.
            view3DHandler.markers[markerIndex].transform.GetChild(farCloseIndex).GetChild(childIndex).GetComponent<ElementDataHandler>().Interaction = value;
        }

        /// <summary>
        /// Walks up from DragGO's parent to the group block to choose child 0 (Far, Separated) or 1
        /// (Close, Together) of the 3D marker. The walk stops at the root if no group is found,
        /// leaving 0. Camera and simple scenes use marker 0, and surface scenes use marker 0, group
        /// 0.
        /// </summary>
        ElementDataHandler GetElementDataHandler(int _childIndex)
        {
            int markerIndex = 0;
            int farCloseIndex = 0;

            if (CurrentScene.type == (int)SceneType.Camera || CurrentScene.type == (int)SceneType.Simple)
            {
                var parent = dragDropHandler.DragGO.transform.parent;
                while (parent.name != "Far" && parent.name != "Close" && parent != dragDropHandler.DragGO.transform.root) parent = parent.parent;
                if (parent.name == "Close") farCloseIndex = 1;
            }
            else if(CurrentScene.type == (int)SceneType.Interaction2 || CurrentScene.type == (int)SceneType.Interaction3 || CurrentScene.type == (int)SceneType.Interaction4)
            {
                var parent = dragDropHandler.DragGO.transform.parent;
                while (parent.name != "Separated" && parent.name != "Together" && parent != dragDropHandler.DragGO.transform.root)
                    parent = parent.parent;
                if (parent.name == "Together") farCloseIndex = 1;

                // The group's parent is the marker's Drop, so the nearest Drag above it is the
                // marker block.
                markerIndex = markers.IndexOf(parent.parent.GetComponentInParent<Drag>().gameObject);
            }

            return view3DHandler.markers[markerIndex].transform.GetChild(farCloseIndex).GetChild(_childIndex).GetComponent<ElementDataHandler>();
        }
    }
}
