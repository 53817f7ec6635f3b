// Plain stand-in for the Runtime Transform Gizmos plug-in in the project's modified form, written
// for this project. Nothing is drawn. A press (not on a UI control) on an element selects it; a
// press on the selected element and a move of the pointer drags it in the camera's plane (or scales
// it in Scale mode); a drag on a rotation ring (outside Scale mode) turns it about that axis. As the
// project's copy does, selection sets Selection3DHandler.Target and the drags go through
// Selection3DHandler.OnGizmoMoved / OnGizmoScaled / OnGizmoRotated, so the XYZ panel follows.
using com.pelvania.blackboard;
using com.pelvania.common.data;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RuntimeGizmos
{
    public enum TransformType { Move, Rotate, Scale, All }

    public class TransformGizmo : MonoBehaviour
    {
        public TransformType transformType = TransformType.All;
        public bool IsTransforming { get; private set; }
        public Transform mainTargetRoot { get; private set; }

        Camera myCamera;
        Vector3 planeNormal, planePoint;
        Vector3 lastPoint;

        void Awake() { myCamera = GetComponent<Camera>(); }

        public void AddTarget(Transform target)
        {
            mainTargetRoot = target;
            var s = Selection(); if (s != null) s.Target = target;
        }

        public void ClearTargets(bool addCommand = true)
        {
            mainTargetRoot = null;
            IsTransforming = false;
            var s = Selection(); if (s != null) s.Target = null;
        }

        static Selection3DHandler Selection() { return FindObjectOfType<Selection3DHandler>(true); }

        /// <summary>
        /// One frame's step of a drag on the rotation ring of that axis (the selection's local x, y
        /// or z): the turn in degrees is reported to OnGizmoRotated, which turns the selection.
        /// False with nothing selected, or in Scale mode, which shows no rings.
        /// </summary>
        public bool DragRing(Vector3 axis, float degrees)
        {
            if (mainTargetRoot == null || transformType == TransformType.Scale) return false;
            Selection()?.OnGizmoRotated(axis, degrees);
            return true;
        }

        void Update()
        {
            if (IsTransforming)
            {
                if (!Input.GetMouseButton(0) || mainTargetRoot == null) { IsTransforming = false; return; }
                var ray = myCamera.ScreenPointToRay(Input.mousePosition);
                float facing = Vector3.Dot(ray.direction, planeNormal);
                if (Mathf.Abs(facing) < 1e-6f) return;
                var point = ray.GetPoint(Vector3.Dot(planePoint - ray.origin, planeNormal) / facing);
                var delta = point - lastPoint;
                lastPoint = point;
                if (delta == Vector3.zero) return;
                if (transformType == TransformType.Scale)
                    Selection()?.OnGizmoScaled(Vector3.Dot(delta, myCamera.transform.up) / Mathf.Max(1e-6f, Mathf.Abs(mainTargetRoot.lossyScale.y)) * Mathf.Abs(mainTargetRoot.localScale.y));
                else
                    Selection()?.OnGizmoMoved(mainTargetRoot.InverseTransformDirection(delta));
                return;
            }

            // A press on a UI control leaves it selected; only a press in the 3D view reaches the gizmo.
            if (!Input.GetMouseButtonDown(0) || myCamera == null) return;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != null) return;
            var press = myCamera.ScreenPointToRay(Input.mousePosition);
            if (!Physics.Raycast(press, out RaycastHit hit)) return;
            var element = hit.transform.GetComponentInParent<ElementDataHandler>();
            if (element == null) return;
            if (mainTargetRoot == element.transform)
            {
                IsTransforming = true;
                planeNormal = myCamera.transform.forward;
                planePoint = hit.point;
                lastPoint = hit.point;
            }
            else
            {
                ClearTargets();
                AddTarget(element.transform);
            }
        }
    }
}
