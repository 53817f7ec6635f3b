// Plain stand-in for the EasyAR plug-in side of the project, written for this project. These two
// components are named by the scripts (ARVRSceneHandler, with `using easyar;`) but are not in src:
// TargetsVRSimulator makes a VR target behave as seen (InteractionHandler reads VR targets through
// easyar.TargetController), TargetsInteractionVRSimulator only has to exist on the VR scene object.
// A type of the same name declared in the global namespace or in com.pelvania.arvr takes precedence
// over these without a clash.
using UnityEngine;

namespace easyar
{
    /// <summary>A VR target: Show() makes it seen where it stands and shows its FarClose.</summary>
    public class TargetsVRSimulator : TargetController
    {
        public void Show() { See(); }
    }

    /// <summary>Sits on the VR scene object of interaction scenes; the player moves the targets (drag) instead.</summary>
    public class TargetsInteractionVRSimulator : MonoBehaviour
    {
    }
}
