using UnityEngine;

namespace LorreNix.PlatformPackage
{
    /// <summary>
    /// One instance per type in the scene. The first to wake up is kept and later ones are
    /// destroyed. Instance follows Unity's null rules: it compares equal to null when there is
    /// none or once it has been destroyed, for example when its scene is unloaded.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : Singleton<T>
    {
        private static T _instance;

        public static T Instance
        {
            get { return _instance; }
        }

        protected virtual void Awake()
        {
            if (_instance != null && _instance != this)
            {
                Destroy(gameObject);
                return;
            }
            _instance = (T)this;
        }
    }
}
