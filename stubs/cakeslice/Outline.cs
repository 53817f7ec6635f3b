// Plain stand-in for the cakeslice Outline Effect plug-in, written for this project: the outline
// component marks a renderer as outlined and the camera effect only holds its switch; nothing is
// drawn.
using UnityEngine;

namespace cakeslice
{
    /// <summary>Marks its renderer as outlined.</summary>
    public class Outline : MonoBehaviour
    {
        public int color;
    }

    /// <summary>The camera's outline pass: draws nothing here.</summary>
    public class OutlineEffect : MonoBehaviour
    {
    }
}
