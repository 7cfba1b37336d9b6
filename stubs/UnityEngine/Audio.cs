// Stand-in for UnityEngine (Unity engine API): audio. Nothing is heard: an AudioSource keeps its clip and
// settings and counts as playing for the clip's length (read from the WAV/OGG header when the file exists).
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Stores clips and playback settings without producing any sound. AudioClip takes its length,
    /// rate and channels from a WAV file's fmt and data chunks, or from an Ogg file's
    /// identification header and the granule position of its last page. AudioSource measures
    /// playback on Time.unscaledTime, divides the clip's length by the absolute pitch, and moves
    /// its start time across Pause and UnPause.
    /// </summary>
    public enum AudioSpeakerMode { Raw = 0, Mono = 1, Stereo = 2, Quad = 3, Surround = 4, Mode5point1 = 5, Mode7point1 = 6, Prologic = 7 }
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }
    public enum AudioClipLoadType { DecompressOnLoad = 0, CompressedInMemory = 1, Streaming = 2 }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        public int frequency { get; private set; } = 44100;
        public int channels { get; private set; } = 2;
        public int samples => (int)(length * frequency);
        public AudioDataLoadState loadState { get; private set; } = AudioDataLoadState.Loaded;
        public AudioClipLoadType loadType { get; private set; } = AudioClipLoadType.DecompressOnLoad;

        /// <summary>A clip for a file (null: a blank placeholder clip of length 0).</summary>
        internal static AudioClip FromFile(string name, string file)
        {
            return file == null ? new AudioClip { name = name } : FromBytes(name, File.ReadAllBytes(file));
        }

        /// <summary>Reads length, rate and channels from WAV or Ogg Vorbis data; other data fails to load.</summary>
        internal static AudioClip FromBytes(string name, byte[] d)
        {
            AudioClip c = new AudioClip { name = name };
            if (d != null && d.Length > 44 && Encoding.ASCII.GetString(d, 0, 4) == "RIFF" && Encoding.ASCII.GetString(d, 8, 4) == "WAVE")
            {
                int p = 12, byteRate = 0;
                while (p + 8 <= d.Length)
                {
                    string id = Encoding.ASCII.GetString(d, p, 4);
                    int len = BitConverter.ToInt32(d, p + 4);
                    if (id == "fmt ") { c.channels = BitConverter.ToInt16(d, p + 10); c.frequency = BitConverter.ToInt32(d, p + 12); byteRate = BitConverter.ToInt32(d, p + 16); }
                    else if (id == "data" && byteRate > 0) { c.length = Math.Min(len, d.Length - p - 8) / (float)byteRate; break; }
                    p += 8 + len + (len & 1);
                }
                return c;
            }
            if (d != null && d.Length > 58 && Encoding.ASCII.GetString(d, 0, 4) == "OggS" && d[28] == 1 && Encoding.ASCII.GetString(d, 29, 6) == "vorbis")
            {
                c.channels = d[39];
                c.frequency = BitConverter.ToInt32(d, 40);
                c.loadType = AudioClipLoadType.Streaming;
                // The last page's granule position is the stream's length in samples.
                for (int p = d.Length - 14; p >= 0; p--)
                {
                    if (d[p] == 'O' && d[p + 1] == 'g' && d[p + 2] == 'g' && d[p + 3] == 'S')
                    {
                        long granule = BitConverter.ToInt64(d, p + 6);
                        if (c.frequency > 0 && granule > 0) c.length = granule / (float)c.frequency;
                        break;
                    }
                }
                return c;
            }
            c.loadState = AudioDataLoadState.Failed;
            return c;
        }
    }

    public sealed class AudioSource : Behaviour
    {
        private bool m_Playing, m_Paused;
        private float m_StartTime, m_PausedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float panStereo { get; set; }
        public int priority { get; set; } = 128;

        private float Elapsed => (m_Paused ? m_PausedAt : Time.unscaledTime) - m_StartTime;
        private float ClipLength => clip != null ? clip.length / Math.Max(0.01f, Math.Abs(pitch)) : 0f;

        /// <summary>Playing from Play until the clip's length has passed (forever when looping), as time goes by.</summary>
        public bool isPlaying => m_Playing && !m_Paused && clip != null && (loop ? clip.length > 0f : Elapsed < ClipLength);
        public float time
        {
            get { if (!m_Playing || clip == null || clip.length <= 0f) return 0f; float t = Elapsed * pitch; return loop ? t % clip.length : Math.Min(t, clip.length); }
            set { m_StartTime = (m_Paused ? m_PausedAt : Time.unscaledTime) - value / Math.Max(0.01f, Math.Abs(pitch)); }
        }

        public void Play() { m_Playing = true; m_Paused = false; m_StartTime = Time.unscaledTime; }
        public void Stop() { m_Playing = false; m_Paused = false; }
        public void Pause() { if (m_Playing && !m_Paused) { m_Paused = true; m_PausedAt = Time.unscaledTime; } }
        public void UnPause() { if (m_Paused) { m_Paused = false; m_StartTime += Time.unscaledTime - m_PausedAt; } }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        /// <summary>
        /// Only stored here: no AudioSource reads it, so isPlaying and time keep running, whereas
        /// setting it in Unity pauses the audio system.
        /// </summary>
        public static bool pause { get; set; }
    }

    public struct AudioConfiguration
    {
        public AudioSpeakerMode speakerMode;
    }

    public static class AudioSettings
    {
        private static AudioConfiguration s_Config = new AudioConfiguration { speakerMode = AudioSpeakerMode.Stereo };
        /// <summary>The stand-in output device is stereo.</summary>
        public static AudioSpeakerMode driverCapabilities => AudioSpeakerMode.Stereo;
        public static AudioSpeakerMode speakerMode { get { return s_Config.speakerMode; } set { s_Config.speakerMode = value; } }
        public static AudioConfiguration GetConfiguration() => s_Config;
        /// <summary>Takes the new configuration (playing sources would restart in Unity; nothing plays here).</summary>
        public static bool Reset(AudioConfiguration config) { s_Config = config; return true; }
    }
}
