// Stand-in for UnityEngine (AnimationCurve, Keyframe, Gradient, Animation) and UnityEngine.Animations: plain engine replacement so the game's scripts run on .NET.
using System;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time { get; set; }
        public float value { get; set; }
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_Keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }
        public Keyframe[] keys { get => (Keyframe[])m_Keys.Clone(); set { m_Keys = (Keyframe[])value.Clone(); Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time)); } }
        /// <summary>
        /// Interpolates linearly between neighbouring keys; Unity evaluates a Hermite curve using
        /// each key's tangents, so its results differ.
        /// </summary>
        public float Evaluate(float time)
        {
            var k = m_Keys;
            if (k.Length == 0) return 0f;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 1; while (k[i].time < time) i++;
            var a = k[i - 1]; var b = k[i]; float dt = b.time - a.time;
            return dt <= 0f ? b.value : Mathf.Lerp(a.value, b.value, (time - a.time) / dt);
        }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) => new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
    }

    public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color col, float time) { color = col; this.time = time; } }
    public struct GradientAlphaKey { public float alpha; public float time; public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; } }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        private static T Eval<T>(float t, int n, Func<int, float> time, Func<int, T> val, Func<T, T, float, T> lerp)
        {
            if (n == 0) return default;
            if (t <= time(0)) return val(0);
            for (int i = 1; i < n; i++) if (t <= time(i)) { float d = time(i) - time(i - 1); return lerp(val(i - 1), val(i), d <= 0f ? 1f : (t - time(i - 1)) / d); }
            return val(n - 1);
        }
        public Color Evaluate(float time)
        {
            var c = Eval(time, colorKeys.Length, i => colorKeys[i].time, i => colorKeys[i].color, Color.Lerp);
            c.a = Eval(time, alphaKeys.Length, i => alphaKeys[i].time, i => alphaKeys[i].alpha, Mathf.Lerp);
            return c;
        }
    }

    public class RuntimeAnimatorController : Object { }

    public class Animation : Behaviour
    {
        /// <summary>
        /// Plays nothing and always returns true; Unity's Animation.Play returns false when there
        /// is no default clip.
        /// </summary>
        public bool Play() => true;
    }
}

namespace UnityEngine.Animations
{
    [Flags] public enum Axis { None = 0, X = 1, Y = 2, Z = 4 }
}
