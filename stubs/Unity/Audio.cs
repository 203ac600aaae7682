// Stands in for Unity: AudioSource, AudioClip and UnityEngine.Audio. Nothing is heard; a source keeps
// its settings and counts as playing from Play until Stop.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine
{
    public sealed class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool isPlaying { get; private set; }

        // As in Unity, a disabled source does not start.
        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            isPlaying = true;
        }

        public void Stop() { isPlaying = false; }
    }
}
