/*
 * Keeps an on-screen manipulation gizmo attached to a selected Transform and lets the user move,
 * rotate and scale that object, either by dragging gizmo controls or by typing into an XYZ panel.
 * Assigning Target runs InitializeTarget, which removes Outline components from the previous
 * target, outlines the new one, fires the selection events, snaps the gizmo onto the target and
 * sizes and turns the control rect from collider bounds and camera angle. Press handlers hide the
 * control groups, keep input on the dragged one and pick a rotation axis from CurrentView; release
 * handlers show the groups again and re-snap the gizmo. Gizmo callbacks push changes into
 * ElementDataHandler and mirror the values into xyzHandler, whose events come back through
 * OnXYZMove, OnXYZRotate and OnXYZScale. panel and rect are only assigned in Start, so Target
 * should not be assigned before Start has run.
 */
using com.pelvania.common.data;
using com.pelvania.common.utils;
using cakeslice;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace com.pelvania.blackboard
{
    /// <summary>
    /// Has reference to the main selection indicator and its controls, as well as 
    /// other functionalities that are triggers to GUI and stuff. 
    /// </summary>
    public class Selection3DHandler : MonoBehaviour
    {
        //references

        /// <summary>
        /// Tiggered into handling the mutation event triggered by the 3d handler and adjusts
        /// the necessary states in their corresponding GameObject counterparts.
        /// </summary>
        public XYZPanelHandler xyzHandler;

        /// <summary>
        /// General button color when no input is received
        /// </summary>
        public Color normalColor;

        /// <summary>
        /// Button color when player clicks a button (OnMouseDown)
        /// </summary>
        public Color selectedColor;

        //The aspect ratio between rl width and controls size
        readonly float aspectRatio = 4.5f;

        /// <summary>
        /// Backing field for Target; only the property setter should write it, so that
        /// InitializeTarget runs on every change.
        /// </summary>
        private Transform target;

        /// <summary>
        /// Current selected axis
        /// </summary>
        private Vector3 currentAxis = Vector3.zero;

        /// <summary>
        /// Previous Mouse Position
        /// </summary>
        private Vector2 mouseLastPostion = new Vector2(-1000.0f, -1000.0f);

        /// <summary>
        /// Last target that received Outline components; used to strip them again and to detect
        /// that the same object was assigned twice.
        /// </summary>
        private Transform previousTarget;

        /// <summary>
        /// Fetched from the new target in InitializeTarget; every move, rotate and scale goes
        /// through it, and its originalPos and originalScale turn panel values into absolute ones
        /// and back.
        /// </summary>
        private ElementDataHandler elementDataHandler;

        /// <summary>
        /// RectTransform of the first child; UpdatePanelTransform sets its size and rotation.
        /// </summary>
        private RectTransform rect;

        /// <summary>
        /// First grandchild; its children by index are the scale group (0), the vertical rotate
        /// group (1) and the horizontal rotate group (2), each with a CanvasGroup.
        /// </summary>
        private Transform panel;

        /// <summary>
        /// Camera sector picked by UpdatePanelTransform from the main camera's pitch and yaw;
        /// GetCurrentAxis turns it into a rotation axis, and NONE is the value before any sector is
        /// found.
        /// </summary>
        public enum VIEW
        {
            front = 0,
            back = 1,
            right = 2,
            left = 3,

            topFront = 4,
            topBack = 5,
            topRight = 6,
            topLeft = 7,

            bottomFront = 8,
            bottomBack = 9,
            bottomRight = 10,
            bottomLeft = 11,

            NONE = 12
        }

        /// <summary>
        /// Every assignment calls InitializeTarget, even with the same object; InitializeTarget
        /// then returns early.
        /// </summary>
        public Transform Target { get => target; 
            set
            {
                target = value;
                InitializeTarget();
            }
        }

        /// <summary>
        /// Set by the rotate press handlers: true after the vertical control, false after the
        /// horizontal one.
        /// </summary>
        bool isVertical = true;

        public VIEW CurrentView { get; set; }
        /// <summary>
        /// Rotating and Scaling are true only between a control's press and release handlers.
        /// </summary>
        public bool Rotating { get; set; }
        public bool Scaling { get; set; }

        /// <summary>
        /// Invoked after the new target is outlined, just before the gizmo snaps to it.
        /// </summary>
        public UnityEvent onNewTargetSelected;

        /// <summary>
        /// Invoked when a previous target is deselected and nothing replaces it.
        /// </summary>
        public UnityEvent onNoTargetSelected;

        readonly float scaleSpeed = 0.001f;

        readonly float rotateSpeed = 6.0f;

        /// <summary>
        /// Lower limit for each half-extent in UpdatePanelTransform; extents (20, 300, 50) become
        /// (100, 300, 100), so the rect is never smaller than 4.5 × 100 = 450 units on a side.
        /// </summary>
        readonly float boundsMin = 100.0f;

        // Start is called before the first frame update
        void Start()
        {

            // Depends on the prefab hierarchy order; ResetButtons and InitializeButtons fail if
            // this child is missing.
            panel = transform.GetChild(0).GetChild(0);

            rect = transform.GetChild(0).GetComponent<RectTransform>();
            CurrentView = VIEW.NONE;
            // Controls start hidden and take no input until a target is selected.
            ResetButtons();
            Rotating = false;
            Scaling = false;

            // Listeners are added here, so xyzHandler events raised before Start are not handled.
            xyzHandler.moveEvent.AddListener(delegate(Vector3 vector) { OnXYZMove(vector);  } );
            xyzHandler.rotateEvent.AddListener(delegate(Vector3 value) { OnXYZRotate(value);  });
            xyzHandler.scaleEvent.AddListener(delegate(float value) { OnXYZScale(value); } );
        }

        // Update is called once per frame
        void Update()
        {
        }

        /// <summary>
        /// Hides every group, then lets only the vertical rotate group (1) take raycasts; it stays
        /// at zero alpha but keeps receiving the drag.
        /// </summary>
        public void OnRotateVPressed()
        {
            ResetButtons();
            panel.GetChild(1).GetComponent<CanvasGroup>().blocksRaycasts = true;
            currentAxis = GetCurrentAxis(true);
            Rotating = true;
            isVertical = true;
        }

        /// <summary>
        /// Puts mouseLastPostion back to the (-1000, -1000) sentinel, shows every group again and
        /// re-snaps the gizmo to the target, whose pose may have changed during the drag.
        /// </summary>
        public void OnRotateVReleased()
        {
            Rotating = false;
            mouseLastPostion = new Vector2(-1000.0f, -1000.0f);
            InitializeButtons();

            FollowGO();
        }

        /// <summary>
        /// Same as the vertical press, but for group 2, with the horizontal axis for CurrentView.
        /// </summary>
        public void OnRotateHPressed()
        {
            ResetButtons();
            panel.GetChild(2).GetComponent<CanvasGroup>().blocksRaycasts = true;
            currentAxis = GetCurrentAxis(false);
            Rotating = true;
            isVertical = false;
        }

        public void OnRotateHReleased()
        {
            Rotating = false;
            mouseLastPostion = new Vector2(-1000.0f, -1000.0f);
            InitializeButtons();

            FollowGO();
        }

        /// <summary>
        /// Scaling needs no axis, so currentAxis keeps its last value.
        /// </summary>
        public void OnScalePressed()
        {
            ResetButtons();
            panel.GetChild(0).GetComponent<CanvasGroup>().blocksRaycasts = true;
            Scaling = true;

        }

        public void OnScaleReleased()
        {
            Scaling = false;
            mouseLastPostion = new Vector2(-1000.0f, -1000.0f);
            InitializeButtons();

            FollowGO();
        }

        /// <summary>
        /// Copies the target's world position and rotation; for text content it then adds
        /// TextColliderHandler.Center to localPosition, so that offset is applied in parent space
        /// after the world position is set.
        /// </summary>
        public void FollowGO()
        {
            this.transform.position = target.position;
            this.transform.rotation = target.rotation;

            if (Data.CurrentContentType == Data.ContentType.text)
            {
                this.transform.localPosition += target.GetComponentInChildren<TextColliderHandler>().Center;
            }
        }

        #region XYZ Panel Callbacks
        /// <summary>
        /// The panel shows Y relative to the original local height: with originalPos.y = 2 and
        /// localPosition.y = 5 it shows 3, and OnXYZMove adds the 2 back.
        /// </summary>
        public void OnGizmoMoved(Vector3 _pos)
        {
            elementDataHandler.Translate(_pos);
            xyzHandler.MoveRotScale = XYZPanelHandler.MOVEROTSCALE.Move;
            xyzHandler.X = Target.localPosition.x;
            xyzHandler.Y = Target.localPosition.y - elementDataHandler.originalPos.y;
            xyzHandler.Z = Target.localPosition.z;
            xyzHandler.ShowPanel();
        }

        /// <summary>
        /// _scale is a delta added to the absolute x scale: localScale.x = -2 and _scale = 0.5 give
        /// Scale(2.5). U is then read back as localScale.x / originalScale.x, so if the scale
        /// becomes 2.5 with an original of 2, U shows 1.25.
        /// </summary>
        public void OnGizmoScaled(float _scale)
        {
            float currentScale = Mathf.Abs(target.localScale.x) + _scale;
            elementDataHandler.Scale(currentScale);
            xyzHandler.MoveRotScale = XYZPanelHandler.MOVEROTSCALE.Scale;
            xyzHandler.U = Target.localScale.x / elementDataHandler.originalScale.x;
            xyzHandler.ShowPanel();
        }

        /// <summary>
        /// Only the first non-zero component of _axis, checked x then y then z, chooses the
        /// rotation; a zero axis rotates nothing, but the panel is still refreshed with the current
        /// angles.
        /// </summary>
        public void OnGizmoRotated(Vector3 _axis, float _rot)
        {
            if (_axis.x != 0.0f)
            {
                elementDataHandler.RotateX(_rot);
            }
            else if (_axis.y != 0.0f)
            {
                elementDataHandler.RotateY(_rot);
            }
            else if (_axis.z != 0.0f)
            {
                elementDataHandler.RotateZ(_rot);
            }

            xyzHandler.MoveRotScale = XYZPanelHandler.MOVEROTSCALE.Rot;
            xyzHandler.X = elementDataHandler.RotationX;
            xyzHandler.Y = elementDataHandler.RotationY;
            xyzHandler.Z = elementDataHandler.RotationZ;
            xyzHandler.ShowPanel();
        }

        public float CheckTranslateBelowMarker(float _movement)
        {
            // A move that would take the target below its original world height returns
            // originalPosW.y - target.position.y instead of the requested move, so the target stops
            // at that height. A move that stays at or above that height is passed through unchanged.
            if (target.position.y + _movement < elementDataHandler.originalPosW.y)
            {
                // Example: position.y = 5, originalPosW.y = 2, _movement = -4 gives 1 < 2, so -3
                // is returned and the target lands at height 2.
                return elementDataHandler.originalPosW.y - target.position.y;
            }

            return _movement;
        }

        #endregion

        /// <summary>
        /// Handles a change of selection: unchanged or null-to-null assignments return early;
        /// otherwise the old outlines go, the controls and XYZ panel are reset, and either the
        /// deselection event fires or the new target is set up.
        /// </summary>
        private void InitializeTarget()
        {
            if (previousTarget == null)
            {
                // With no previous and no new target nothing happens, and onNoTargetSelected is
                // not raised.
                if (Target == null) return;
            }
            else
            {
                if (previousTarget == Target) return;

                // Collects Outline components from the whole child hierarchy of the old target;
                // Destroy removes them at the end of the current frame.
                Outline[] previousOutlines = previousTarget.GetComponentsInChildren<Outline>();

                foreach(Outline outline in previousOutlines)
                {
                    Destroy(outline);
                }

                // Cleared here so that, if the new target is null, no stale reference is left to
                // match or strip later.
                previousTarget = null;
            }

            // Controls are hidden and the XYZ panel is closed before the method checks whether a
            // new target exists.
            ResetButtons();
            xyzHandler.OnUnselected();

            if (Target == null)
            {
                onNoTargetSelected.Invoke();
                return;
            }

            InitializeButtons();

            // Replaced for each new target; after deselection the old reference stays, but the XYZ
            // callbacks return early because target is null.
            elementDataHandler = target.GetComponent<ElementDataHandler>();

            Renderer[] renderers = Target.GetComponentsInChildren<Renderer>();

            foreach (Renderer renderer in renderers)
            {

                // Renderers that carry a TMP_SubMesh get no Outline; every other renderer under
                // the target gets one.
                if (renderer.GetComponent<TMP_SubMesh>() == null)
                {
                    renderer.gameObject.AddComponent<Outline>();
                }
            }

            previousTarget = Target;

            onNewTargetSelected.Invoke();

            FollowGO();
            UpdatePanelTransform();
        }

        /// <summary>
        /// Shows the panel and all three groups, turns their raycasts on and resets the image at
        /// child(0).child(0) of each group to normalColor.
        /// </summary>
        void InitializeButtons()
        {
            panel.GetComponent<CanvasGroup>().alpha = 1.0f;

            for (int i = 0; i < 3; i++)
            {
                panel.GetChild(i).GetComponent<CanvasGroup>().alpha = 1.0f;
                panel.GetChild(i).GetComponent<CanvasGroup>().blocksRaycasts = true;
                panel.GetChild(i).GetChild(0).GetChild(0).GetComponent<Image>().color = normalColor;
            }
        }

        /// <summary>
        /// Hides the panel and the three groups and stops the groups from taking raycasts; the
        /// panel's own raycast flag is left as it is.
        /// </summary>
        void ResetButtons()
        {
            //disables raytraces
            panel.GetComponent<CanvasGroup>().alpha = 0.0f;

            for (int i = 0; i < 3; i++)
            {
                panel.GetChild(i).GetComponent<CanvasGroup>().alpha = 0.0f;
                panel.GetChild(i).GetComponent<CanvasGroup>().blocksRaycasts = false;
            }
        }

        /// <summary>
        /// Does nothing when no MultimediaHelper singleton exists. Otherwise it clamps the collider
        /// extents, then sorts the camera's euler x into level, top or bottom bands and its y into
        /// four 90° sectors centred on 0, 90, 180 and 270.
        /// </summary>
        void UpdatePanelTransform()
        {
            if (Singleton<MultimediaHelper>.Instance == null) return;

            Bounds bounds = Singleton<MultimediaHelper>.Instance.CalculateColliderBounds(Target.gameObject);
            Vector3 extents = bounds.extents;

            if (bounds.extents.x < boundsMin) extents.x = boundsMin;
            if (bounds.extents.y < boundsMin) extents.y = boundsMin;
            if (bounds.extents.z < boundsMin) extents.z = boundsMin;

            // The size calculations below read bounds.extents, which now holds the clamped values.
            bounds.extents = extents;

            Vector3 cameraAngle = Camera.main.transform.rotation.eulerAngles;

            //Vertical vision check
            if (cameraAngle.x >= 315.0f || cameraAngle.x < 45.0f)
            {
                //Horizontal vision checks 
                if (cameraAngle.y >= 315.0f || cameraAngle.y < 45.0f)
                {
                    CurrentView = VIEW.front;
                    // Example: clamped extents (100, 150, 100) give a front rect of 450 × 675,
                    // facing with no rotation.
                    rect.sizeDelta = new Vector2(aspectRatio * bounds.extents.x, aspectRatio * bounds.extents.y);
                    rect.rotation = Quaternion.Euler(Vector3.zero);
                }
                else if (cameraAngle.y >= 45.0f && cameraAngle.y < 135.0f)
                {
                    CurrentView = VIEW.left;
                    // Side sectors turn the rect 90° or 270° about Y, so its width follows the z
                    // extent instead of x.
                    rect.sizeDelta = new Vector2(aspectRatio * bounds.extents.z, aspectRatio * bounds.extents.y);
                    rect.rotation = Quaternion.Euler(new Vector3(0.0f, 90.0f, 0.0f));
                }
                else if (cameraAngle.y >= 135.0f && cameraAngle.y < 225.0f)
                {
                    CurrentView = VIEW.back;
                    rect.sizeDelta = new Vector2(aspectRatio * bounds.extents.x, aspectRatio * bounds.extents.y);
                    rect.rotation = Quaternion.Euler(new Vector3(0.0f, 180.0f, 0.0f));
                }
                else if (cameraAngle.y >= 225.0f && cameraAngle.y < 315.0f)
                {
                    CurrentView = VIEW.right;
                    rect.sizeDelta = new Vector2(aspectRatio * bounds.extents.z, aspectRatio * bounds.extents.y);
                    rect.rotation = Quaternion.Euler(new Vector3(0.0f, 270.0f, 0.0f));
                }
            }
            //TOP VIEW Checks
            else if (cameraAngle.x >= 45.0f && cameraAngle.x < 135.0f)
            {
                //Horizontal vision checks 
                if (cameraAngle.y >= 315.0f || cameraAngle.y < 45.0f)
                {
                    CurrentView = VIEW.topFront;
                    // Top views pitch the rect 90° so it lies flat, and take width and height from
                    // the x and z extents.
                    rect.sizeDelta = new Vector2(aspectRatio * bounds.extents.x, aspectRatio * bounds.extents.z);
                    rect.rotation = Quaternion.Euler(new Vector3(90.0f, 0.0f, 0.0f));
                }
                else if (cameraAngle.y >= 45.0f && cameraAngle.y < 135.0f)
                {
                    CurrentView = VIEW.topLeft;
                    // Yawing a flat rect by 90° swaps its axes, so width comes from z and height
                    // from x.
                    rect.sizeDelta = new Vector2(aspectRatio * bounds.extents.z, aspectRatio * bounds.extents.x);
                    rect.rotation = Quaternion.Euler(new Vector3(90.0f, 90.0f, 0.0f));
                }
                else if (cameraAngle.y >= 135.0f && cameraAngle.y < 225.0f)
                {
                    CurrentView = VIEW.topBack;
                    rect.sizeDelta = new Vector2(aspectRatio * bounds.extents.x, aspectRatio * bounds.extents.z);
                    rect.rotation = Quaternion.Euler(new Vector3(90.0f, 180.0f, 0.0f));
                }
                else if (cameraAngle.y >= 225.0f && cameraAngle.y < 315.0f)
                {
                    CurrentView = VIEW.topRight;
                    rect.sizeDelta = new Vector2(aspectRatio * bounds.extents.z, aspectRatio * bounds.extents.x);
                    rect.rotation = Quaternion.Euler(new Vector3(90.0f, 270.0f, 0.0f));
                }
            }
            //Bottom view checks
            else if (cameraAngle.x >= 225.0f && cameraAngle.x < 315.0f)
            {
                //Horizontal vision checks 
                if (cameraAngle.y >= 315.0f || cameraAngle.y < 45.0f)
                {
                    CurrentView = VIEW.bottomFront;
                    // Bottom views match the top ones, but with the rect pitched -90°.
                    rect.sizeDelta = new Vector2(aspectRatio * bounds.extents.x, aspectRatio * bounds.extents.z);
                    rect.rotation = Quaternion.Euler(new Vector3(-90.0f, 0.0f, 0.0f));
                }
                else if (cameraAngle.y >= 45.0f && cameraAngle.y < 135.0f)
                {
                    CurrentView = VIEW.bottomLeft;
                    rect.sizeDelta = new Vector2(aspectRatio * bounds.extents.z, aspectRatio * bounds.extents.x);
                    rect.rotation = Quaternion.Euler(new Vector3(-90.0f, 90.0f, 0.0f));
                }
                else if (cameraAngle.y >= 135.0f && cameraAngle.y < 225.0f)
                {
                    CurrentView = VIEW.bottomBack;
                    rect.sizeDelta = new Vector2(aspectRatio * bounds.extents.x, aspectRatio * bounds.extents.z);
                    rect.rotation = Quaternion.Euler(new Vector3(-90.0f, 180.0f, 0.0f));
                }
                else if (cameraAngle.y >= 225.0f && cameraAngle.y < 315.0f)
                {
                    CurrentView = VIEW.bottomRight;
                    rect.sizeDelta = new Vector2(aspectRatio * bounds.extents.z, aspectRatio * bounds.extents.x);
                    rect.rotation = Quaternion.Euler(new Vector3(-90.0f, 270.0f, 0.0f));
                }
            }
            else
            {
                // A pitch in [135, 225) matches no band, so CurrentView and the rect keep their
                // previous values.
                Debug.Log("whattt");
            }
        }

        /// <summary>
        /// Maps CurrentView and the vertical/horizontal choice to a unit rotation axis; every level
        /// view gives Vector3.down for vertical drags.
        /// </summary>
        Vector3 GetCurrentAxis(bool _vertical)
        {
            switch (CurrentView)
            {
                case VIEW.front:
                    if (_vertical)
                    {
                        return Vector3.down;
                    }
                    else
                    {
                        return Vector3.right;
                    }
                case VIEW.left:
                    if (_vertical)
                    {
                        return Vector3.down;
                    }
                    else
                    {
                        return Vector3.back;
                    }
                case VIEW.back:
                    if (_vertical)
                    {
                        return Vector3.down;
                    }
                    else
                    {
                        return Vector3.left;
                    }
                case VIEW.right:
                    if (_vertical)
                    {
                        return Vector3.down;
                    }
                    else
                    {
                        return Vector3.forward;
                    }
                case VIEW.topFront:
                    if (_vertical)
                    {
                        return Vector3.back;
                    }
                    else
                    {
                        return Vector3.right;
                    }
                case VIEW.topLeft:
                    if (_vertical)
                    {
                        return Vector3.left;
                    }
                    else
                    {
                        return Vector3.back;
                    }
                case VIEW.topBack:
                    if (_vertical)
                    {
                        return Vector3.forward;
                    }
                    else
                    {
                        return Vector3.left;
                    }
                case VIEW.topRight:
                    if (_vertical)
                    {
                        return Vector3.right;
                    }
                    else
                    {
                        return Vector3.forward;
                    }

                case VIEW.bottomFront:
                    if (_vertical)
                    {
                        return Vector3.forward;
                    }
                    else
                    {
                        return Vector3.right;
                    }
                case VIEW.bottomLeft:
                    if (_vertical)
                    {
                        return Vector3.left;
                    }
                    else
                    {
                        return Vector3.back;
                    }
                case VIEW.bottomBack:
                    if (_vertical)
                    {
                        return Vector3.back;
                    }
                    else
                    {
                        return Vector3.left;
                    }
                case VIEW.bottomRight:
                    if (_vertical)
                    {
                        return Vector3.left;
                    }
                    else
                    {
                        return Vector3.forward;
                    }
            }

            // Reached only for VIEW.NONE, for example when a rotate control is pressed before any
            // view has been set.
            return Vector3.up;
        }

        //XYZ Move controlling callback
        void OnXYZMove(Vector3 _vector)
        {
            // Only the first non-zero component, checked x then y then z, is applied; a zero
            // component counts as no change, and an all-zero vector returns without moving.
            if (target == null)
            {
                return;
            }

            Vector3 posOriginal = target.localPosition;

            if (_vector.x != 0.0f)
            {
                posOriginal.x = _vector.x;
            }
            else if (_vector.y != 0.0f)
            {
                // Turns the panel's relative Y back into local Y: panel 3 with originalPos.y 2
                // gives 5.
                posOriginal.y = _vector.y + elementDataHandler.originalPos.y;
            }
            else if (_vector.z != 0.0f)
            {
                posOriginal.z = _vector.z;
            }
            else
            {
                return;
            }

            elementDataHandler.PositionXYZ = posOriginal;

            // Re-snaps the gizmo so it stays on the moved target.
            FollowGO();
        }

        /// <summary>
        /// Sets an absolute angle on the first non-zero axis only; unlike OnXYZMove it does not
        /// call FollowGO, so the gizmo's rotation is not re-synced here.
        /// </summary>
        void OnXYZRotate(Vector3 _val)
        {
            if (target == null)
            {
                return;
            }

            if (_val.x != 0.0f)
            {
                elementDataHandler.RotationX = _val.x;
            }
            else if (_val.y != 0.0f)
            {
                elementDataHandler.RotationY = _val.y;
            }
            else if (_val.z != 0.0f)
            {
                elementDataHandler.RotationZ = _val.z;
            }
        }

        void OnXYZScale(float _val)
        {
            if (target == null)
            {
                return;
            }

            // The panel value is a ratio of the original x scale: 1.5 with originalScale.x = 2
            // calls Scale(3).
            _val *= elementDataHandler.originalScale.x;

            elementDataHandler.Scale(_val);
            // Resizes the rect because the target's collider bounds change with its scale.
            UpdatePanelTransform();
        }

        #region Cleanup

        // Cleanup events and listeners
        void OnDestroy()
        {
            // Removes only the listeners on this component's own events; the xyzHandler
            // subscriptions made in Start are not touched here.
            onNewTargetSelected.RemoveAllListeners();
            onNoTargetSelected.RemoveAllListeners();
        }
        #endregion
    }

    /// <summary>
    /// Non-generic subclass of UnityEvent&lt;bool&gt;, so an event with one bool argument can be
    /// declared as a concrete field type.
    /// </summary>
    public class MarkerRepeatedEvent : UnityEvent<bool>
    {
    }
}
