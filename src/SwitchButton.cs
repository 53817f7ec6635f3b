using UnityEngine;

/// <summary>
/// The two-way switch on the project editor that shows the project's type.
/// </summary>
public class SwitchButton : MonoBehaviour
{
}
