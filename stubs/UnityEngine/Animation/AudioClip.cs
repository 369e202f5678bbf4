// Stand-in for Unity's UnityEngine.AudioClip: a sound asset's name, length and format; no samples are decoded or played.
using System;

namespace UnityEngine {
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

    public sealed class AudioClip : Object {
        int m_Samples, m_Channels = 1, m_Frequency = 44100;
        float[] m_Data;

        AudioClip() { }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {
            return new AudioClip { name = name, m_Samples = lengthSamples, m_Channels = channels, m_Frequency = frequency };
        }
        public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }
        public int samples { get { return m_Samples; } }
        public int channels { get { return m_Channels; } }
        public int frequency { get { return m_Frequency; } }
        public AudioDataLoadState loadState { get { return AudioDataLoadState.Loaded; } }
        public bool preloadAudioData { get { return true; } }
        public bool LoadAudioData() { return true; }
        public bool UnloadAudioData() { return true; }
        public bool GetData(float[] data, int offsetSamples) {
            var d = m_Data ?? new float[m_Samples * m_Channels];
            Array.Copy(d, Math.Min(offsetSamples * m_Channels, d.Length), data, 0, Math.Max(0, Math.Min(data.Length, d.Length - offsetSamples * m_Channels)));
            return true;
        }
        public bool SetData(float[] data, int offsetSamples) {
            if (m_Data == null) m_Data = new float[m_Samples * m_Channels];
            Array.Copy(data, 0, m_Data, Math.Min(offsetSamples * m_Channels, m_Data.Length), Math.Max(0, Math.Min(data.Length, m_Data.Length - offsetSamples * m_Channels)));
            return true;
        }
    }
}
