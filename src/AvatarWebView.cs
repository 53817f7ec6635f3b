using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The in-app avatar creator's web view. It raises onAvatarCreated once a created avatar is left
/// at Utils.avatar_path; HideWebView closes it.
/// </summary>
public class AvatarWebView : MonoBehaviour
{
    public UnityEvent onAvatarCreated = new UnityEvent();

    public void HideWebView()
    {
        gameObject.SetActive(false);
    }
}
