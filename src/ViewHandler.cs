using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Base of every screen's view: loads a screen by its build index.
/// </summary>
public class ViewHandler : MonoBehaviour
{
    /// <summary>Build indexes of the screens.</summary>
    public enum SCENES
    {
        Login = 0,
        Viewer = 1,
        Inventor = 2,
        Projects = 3,
        Blackboard = 4,
        Multimedia = 5,
        Settings = 6
    }

    public void LoadScene(int _buildIndex)
    {
        SceneManager.LoadScene(_buildIndex);
    }

    public void LoadScene(SCENES _scene)
    {
        LoadScene((int)_scene);
    }
}
