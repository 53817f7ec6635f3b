using UnityEngine;
using UnityEngine.UI;

namespace com.pelvania.multimedia
{
    /// <summary>
    /// Multiple selection in the media grid: a long press on an item shows the check box of every
    /// item and ticks the pressed one; HideCheckBoxes hides and clears them again.
    /// </summary>
    public class MultipleSelection : MonoBehaviour
    {
        public Transform content;

        public void ShowCheckBoxes(GameObject _pressed)
        {
            foreach (Toggle toggle in content.GetComponentsInChildren<Toggle>(true))
                toggle.gameObject.SetActive(true);

            _pressed.GetComponentInChildren<Toggle>().isOn = true;
        }

        public void HideCheckBoxes()
        {
            foreach (Toggle toggle in content.GetComponentsInChildren<Toggle>(true))
            {
                toggle.SetIsOnWithoutNotify(false);
                toggle.gameObject.SetActive(false);
            }
        }
    }
}
