// Stand-in for UnityEngine.SceneManagement (SceneManager, Scene): plain engine replacement so the game's scripts run on .NET.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene : IEquatable<Scene>
    {
        internal string m_Name;
        public string name => m_Name;
        public int buildIndex => EngineHost.sceneNames.IndexOf(m_Name);
        public bool isLoaded => m_Name != null && m_Name == EngineHost.activeScene;
        public bool IsValid() => m_Name != null;
        public GameObject[] GetRootGameObjects() => EngineHost.roots.Where(g => !g.dontDestroy && !g.destroyed).ToArray();
        public static bool operator ==(Scene a, Scene b) => a.m_Name == b.m_Name;
        public static bool operator !=(Scene a, Scene b) => a.m_Name != b.m_Name;
        public bool Equals(Scene o) => m_Name == o.m_Name;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => m_Name?.GetHashCode() ?? 0;
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        internal static void RaiseLoaded(Scene s, LoadSceneMode m) => sceneLoaded?.Invoke(s, m);
        public static int sceneCount => 1;
        public static int sceneCountInBuildSettings => EngineHost.sceneNames.Count;
        public static Scene GetActiveScene() => new Scene { m_Name = EngineHost.activeScene };
        public static Scene GetSceneByName(string name) => new Scene { m_Name = name };
        static string NameOf(int index) => index >= 0 && index < EngineHost.sceneNames.Count ? EngineHost.sceneNames[index] : "#" + index;
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => EngineHost.RequestScene(sceneName, mode, null);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { var op = new AsyncOperation(); EngineHost.RequestScene(sceneName, mode, op); return op; }
    }
}
