using UnityEngine;

namespace com.pelvania.arvr
{
    /// <summary>
    /// Marks the VR page of an interaction scene. Its targets are always seen there, so a group
    /// goes close when the user moves them side by side (Element3DHandler drags each target).
    /// </summary>
    public class TargetsInteractionVRSimulator : MonoBehaviour
    {
    }
}
