/*
 * Lazily creates one component of type T on a new GameObject the first time Instance is read while
 * none is stored; Unity runs Awake during AddComponent, and Awake records the component in the
 * static field, optionally keeping its object across scene loads. Each closed type T has its own
 * static state.
 */
using UnityEngine;

namespace LanvaTor.Utility 
{
    public class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T instance;
        private static readonly object instanceLock = new object();

        protected virtual bool DontDestroy { get { return false; } }
        public static T Instance 
        {
            get 
            {
                if (instance == null) 
                {
                    lock (instanceLock) 
                    {
                        Instantiate();
                    }
                }
                return instance;
            }
        }
        public static void Instantiate()
        {
            if (instance == null)
            {
                new GameObject
                {
                    name = typeof(T).Name,
                    layer = LayerIndex.UILayer,
                    isStatic = true
                }.AddComponent<T>();
            }
        }
        protected virtual void Awake()
        {
            // Any T that awakens later replaces the stored instance.
            instance = GetComponent<T>();
            if (DontDestroy)
            {
                DontDestroyOnLoad(gameObject);
            }
        }
    }
}
