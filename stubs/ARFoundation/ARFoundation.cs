// Plain stand-in for Unity's AR Foundation plug-in (namespaces UnityEngine.XR.ARFoundation and
// UnityEngine.XR.ARSubsystems), written for this project from the calls its scripts make. This
// device has no AR Foundation support: the availability check ends Unsupported, no plane is ever
// found and a raycast hits nothing.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.XR.ARSubsystems
{
    [System.Flags]
    public enum TrackableType
    {
        None = 0,
        PlaneWithinPolygon = 1,
        PlaneWithinBounds = 2,
        PlaneWithinInfinity = 4,
        PlaneEstimated = 8,
        Planes = PlaneWithinPolygon | PlaneWithinBounds | PlaneWithinInfinity | PlaneEstimated,
        FeaturePoint = 16,
        Image = 32,
        Face = 64,
        Depth = 128,
        AllTypes = Planes | FeaturePoint | Image | Face | Depth,
    }
}

namespace UnityEngine.XR.ARFoundation
{
    using UnityEngine.XR.ARSubsystems;

    public enum ARSessionState { None, Unsupported, CheckingAvailability, NeedsInstall, Installing, Ready, SessionInitializing, SessionTracking }

    public class ARSession : MonoBehaviour
    {
        /// <summary>None until CheckAvailability runs, then Unsupported.</summary>
        public static ARSessionState state { get; private set; } = ARSessionState.None;

        /// <summary>Checks whether the device supports AR Foundation: it does not.</summary>
        public static IEnumerator CheckAvailability()
        {
            if (state != ARSessionState.None) yield break;
            state = ARSessionState.CheckingAvailability;
            yield return null;
            state = ARSessionState.Unsupported;
        }

        public void Reset() { }
    }

    public struct ARRaycastHit
    {
        public Pose pose { get; }
    }

    public class ARRaycastManager : MonoBehaviour
    {
        /// <summary>There are no planes or features here: the list is emptied and nothing is hit.</summary>
        public bool Raycast(Vector2 screenPoint, List<ARRaycastHit> hitResults, TrackableType trackableTypes = TrackableType.AllTypes)
        {
            hitResults?.Clear();
            return false;
        }
    }

    public class ARPlaneManager : MonoBehaviour
    {
    }
}
