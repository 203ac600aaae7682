// Stands in for Unity: AudioSource, AudioClip, Microphone and UnityEngine.Audio. Nothing is heard; a source keeps
// its settings and counts as playing from Play until Stop; a clip keeps its samples. There is no sound card: the
// microphone records silence.
namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object { }
}

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] m_Data = new float[0];
        int m_Channels;
        internal int m_Frequency;

        public int samples { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, m_Channels = channels, m_Frequency = frequency, m_Data = new float[lengthSamples * channels] };
        }

        // Both read and write from offsetSamples on and wrap round to the clip's start, as in Unity.
        public bool GetData(float[] data, int offsetSamples)
        {
            if (m_Data.Length == 0) return false;
            for (int i = 0; i < data.Length; i++) data[i] = m_Data[(offsetSamples * m_Channels + i) % m_Data.Length];
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (m_Data.Length == 0) return false;
            for (int i = 0; i < data.Length; i++) m_Data[(offsetSamples * m_Channels + i) % m_Data.Length] = data[i];
            return true;
        }
    }

    // One device (any name): from Start it records silence into a looping clip at the asked frequency, its
    // position moving on in real time, until End.
    public static class Microphone
    {
        static AudioClip s_Clip;
        static float s_Start;

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            s_Start = Time.realtimeSinceStartup;
            return s_Clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
        }

        public static int GetPosition(string deviceName)
        {
            return s_Clip == null ? 0 : (int)((long)((Time.realtimeSinceStartup - s_Start) * s_Clip.m_Frequency) % s_Clip.samples);
        }

        public static void End(string deviceName) { s_Clip = null; }
    }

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
