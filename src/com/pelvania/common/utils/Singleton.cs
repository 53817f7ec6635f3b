using UnityEngine;

namespace com.pelvania.common.utils
{
    /// <summary>
    /// One instance per type: the one in the scene, else one made on first use on a new
    /// GameObject named after the type.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<T>();
                    if (instance == null)
                        instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return instance;
            }
        }
    }
}
