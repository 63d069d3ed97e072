using UnityEngine;

namespace Selmezo.Utils
{
    /// <summary>
    /// Base of a component placed once in the scene. Instance finds that component; it is never
    /// created here, so Instance reads null while none exists.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                // Unity's == reads a destroyed object as null, so a destroyed instance is looked
                // up again instead of being returned.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                }

                return _instance;
            }
        }
    }
}
