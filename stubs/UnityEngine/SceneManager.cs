// Stand-in for UnityEngine.SceneManagement (SceneManager, Scene): plain engine replacement so the game's scripts run on .NET.
using System;

namespace UnityEngine.SceneManagement
{
    public struct Scene : IEquatable<Scene>
    {
        internal string m_Name;
        public string name => m_Name;
        public bool Equals(Scene o) => m_Name == o.m_Name;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => m_Name?.GetHashCode() ?? 0;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() => new Scene { m_Name = EngineHost.activeScene };
        public static void LoadScene(string sceneName) => EngineHost.RequestScene(sceneName);
    }
}
