// Stand-in for UnityEngine (AudioSource, AudioClip, AudioListener) and UnityEngine.Audio: plain engine replacement so the game's scripts run on .NET.

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        private bool m_Playing, m_Paused;
        private float m_Start;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public float maxDistance { get; set; } = 500f;
        public float time { get; set; }
        public bool isPlaying => m_Playing && !m_Paused && isActiveAndEnabled && (loop || clip == null || clip.length <= 0f || pitch == 0f || Time.unscaledTime - m_Start < clip.length / Mathf.Abs(pitch));
        public void Play() { if (clip == null) return; m_Playing = true; m_Paused = false; time = 0f; m_Start = Time.unscaledTime; }
        public void Stop() { m_Playing = false; m_Paused = false; time = 0f; }
        public void Pause() { if (m_Playing) m_Paused = true; }
        public void UnPause() { m_Paused = false; }
        /// <summary>
        /// Does nothing here; Unity plays the clip once without changing the source's own clip.
        /// </summary>
        public void PlayOneShot(AudioClip clip) { }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object { }
}
