// Stands in for Unity: UnityEngine.SceneManagement. A scene is the builder Host.scenes holds at its index.
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int m_Index;

        public int buildIndex { get { return m_Index; } }
    }

    public class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return new Scene { m_Index = Host.s_ActiveScene }; }

        // Loads at the start of the next frame: what DontDestroyOnLoad did not keep is destroyed, then the
        // scene's builder runs and sceneLoaded is raised.
        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Host.scenes.Count)
            {
                Debug.LogError("Scene with build index: " + sceneBuildIndex + " couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            Host.s_PendingScene = sceneBuildIndex;
        }

        internal static void RaiseLoaded(int index)
        {
            try { sceneLoaded?.Invoke(new Scene { m_Index = index }, LoadSceneMode.Single); }
            catch (System.Exception e) { Debug.LogException(e); }
        }
    }
}
