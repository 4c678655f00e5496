using UnityEngine;

namespace ELRITRA.Utils
{
    /// <summary>
    /// Base for a component of which one is awake at a time; instance is the one that woke last.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        public static T instance;

        protected virtual void Awake()
        {
            instance = (T)this;
        }
    }
}
