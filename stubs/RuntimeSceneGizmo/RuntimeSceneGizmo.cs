// Plain stand-in for the Runtime Scene Gizmo plug-in, written for this project: the gizmo's
// controller with its axis labels (legacy TextMesh children); it draws nothing.
using UnityEngine;

namespace RuntimeSceneGizmo
{
    public class SceneGizmoController : MonoBehaviour { }
}
