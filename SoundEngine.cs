using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles sound.
/// </summary>
public static partial class SoundEngine
{
    /// <summary>
    /// Sound.ini value that marks a sound as deliberately silent; GetClipSet caches null for it and
    /// logs no warning.
    /// </summary>
    public const string NoneMarker = "<None>";

    /// <summary>
    /// Created within Initialize() from 'Sound.ini'.
    /// </summary>
    public static IniFile SoundSettings;

    /// <summary>
    /// Cache keyed by section name, then by sound key. Null entries are stored too, so a missing
    /// sound is looked up in the INI only once.
    /// </summary>
    private static Dictionary<string, Dictionary<string, ClipSet>> ClipCache = null;

    /// <summary>
    /// The object we control .. parent of all audio sources
    /// </summary>
    public static GameObject EngineRoot = null;

    /// <summary>
    /// Audio source slots. The sound channels are followed by 2 extra audio sources for<br />
    /// -  Ambience / Music<br />
    /// -  Fading out
    /// </summary>
    public static Channel[] Channels = null;

    /// <summary>
    /// Highest channel index reached while looking for a free channel
    /// </summary>
    public static int PeakChannels = 0;

    /// <summary>
    /// # channels currently attached to an emitter object instead of EngineRoot
    /// </summary>
    public static int AttachedCount = 0;

    /// <summary>
    /// Poor man's object pooling: Audio sources from index 0 to this count represent a sound / voice.
    /// </summary>
    public static int ChannelLimit = 0;

    public static float AmbienceVolume, MusicVolume = 0f;

    public static string[][] VoiceNames = null;

    /// <summary>
    /// Folder music is loaded from, ending in '/'
    /// </summary>
    public static string MusicPath = null;

    /// <summary>
    /// Set by LoadClip when a clip is loaded from disk; handed to the channel that plays it.
    /// </summary>
    public static WWW PendingLoad = null;

    public const string ChannelPrefix = "Channel#";
    public static AudioConfiguration AudioConfig;
    public const int ExtraChannels = 2;
    /// <summary>
    /// Index of the current speaker mode within SpeakerModes
    /// </summary>
    public static int SpeakerModeIndex;
    /// <summary>
    /// Index of the driver's speaker mode within SpeakerModes
    /// </summary>
    public static int DriverSpeakerModeIndex;
    /// <summary>
    /// The clip picked by the last call to Play by name
    /// </summary>
    public static AudioClip CurrentClip;
    /// <summary>
    /// All known file extensions in which an AudioClip could be stored in
    /// </summary>
    private static readonly string[] ClipExtensions = new string[] { ".ogg", ".wav", ".mp3" };
    /// <summary>
    /// Why the music channel plays: music at MusicVolume (hnu), or ambience at the scaled ambience volume
    /// </summary>
    public enum MixMode { hnu, hnv }
    /// <summary>
    /// What Play does when the emitter already plays: 0 skips a clip already active, hnx always takes a
    /// free channel, hny takes over the emitter's exclusive channel
    /// </summary>
    public enum PlayMode { hnx = 1, hny }
    /// <summary>
    /// Mix mode of the last PlayMusic request
    /// </summary>
    public static MixMode hox;

    /// <summary>
    /// The weighted variants of one sound, parsed from an INI value such as "a, b 0.5, c . 2".
    /// </summary>
    public class ClipSet
    {
        public ClipSet.ClipEntry[] Clips = null;
        /// <summary>
        /// Sum of all entry weights. It stays 0 for the single-clip constructor, which PickClip
        /// never needs because one entry returns early.
        /// </summary>
        private readonly int TotalWeight;

        /// <summary>
        /// Weights are fixed-point: a percent of 1.0 becomes 1000.
        /// </summary>
        private const int WeightScale = 1000;

        public ClipSet(string _name)
        {
            // Each comma-separated part is one variant, written as "file [volume] [weight]".
            string[] names = Helpers.SplitTrimmed(_name, ',');

            Clips = new ClipEntry[names.Length];

            for (int i = 0; i < names.Length; i++)
            {
                string[] spl = Helpers.SplitTrimmed(names[i], ' ');

                // defaults
                Clips[i] = new ClipEntry
                {
                    FileName = spl[0],
                    Weight = ClipSet.WeightScale,
                    Volume = 1f
                };

                if (spl.Length > 1)
                {
                    // A "." keeps the default volume, so that a weight can be given without a
                    // volume.
                    if (spl[1] != ".")
                    {
                        if (!MathUtil.TryParseFloat(spl[1], out Clips[i].Volume))
                        {
                            Debug.LogWarningFormat("'{0}' isn't a number in '{1}'", spl[1], _name);
                        }
                    }

                    if (spl.Length > 2)
                    {
                        if (MathUtil.TryParseFloat(spl[2], out float percent))
                        {
                            // Clamped to at least 1, so that every listed variant keeps a chance.
                            // For example 0.25 gives 250 and 0 gives 1.
                            Clips[i].Weight = (int)Mathf.Max(1, percent * ClipSet.WeightScale);
                        }
                        else
                        {
                            Debug.LogWarningFormat("'{0}' isn't a number in '{1}'", spl[2], _name);
                        }
                    }
                }

                TotalWeight += Clips[i].Weight;
            }
        }

        public ClipSet(AudioClip _clip)
        {
            Clips = new ClipEntry[1];
            Clips[0] = new ClipEntry
            {
                Clip = _clip,
                Volume = 1f
            };
        }

        /// <summary>
        /// Returns a variant chosen at random in proportion to its weight, and its index in
        /// o_nIndex. The entry's volume is multiplied into _volume.
        /// </summary>
        public AudioClip PickClip(ref float _volume, out int o_nIndex)
        {
            if (Clips.Length == 1)
            {
                o_nIndex = 0;
                return Clips[0].GetClip(ref _volume);
            }

            int i;

            float lottery = Helpers.RandomInt(TotalWeight);
            // Walks the weights until the draw falls inside one. For example, with weights 1000
            // and 500 (total 1500), a draw of 1200 skips the first entry (1200 > 1000), leaving
            // 200, which picks index 1.
            for (i = 0; lottery > Clips[i].Weight; lottery -= Clips[i].Weight, i++)
            {
            }

            o_nIndex = i;

            return Clips[i].GetClip(ref _volume);
        }

        /// <summary>
        /// An index past the end is clamped to the last variant, so a saved or stale ordinal still
        /// plays something.
        /// </summary>
        public AudioClip GetClip(int _index, ref float _volume)
        {
            return Clips[Mathf.Min(_index, Clips.Length - 1)].GetClip(ref _volume);
        }

        public class ClipEntry
        {
            /// <summary>
            /// filename
            /// </summary>
            public string FileName;
            public int Weight;
            public float Volume;
            public AudioClip Clip = null;

            /// <summary>
            /// Loads the clip on first use only, and scales _volume by this variant's volume.
            /// </summary>
            public AudioClip GetClip(ref float _volume)
            {
                if (Clip == null)
                {
                    Clip = SoundEngine.LoadClip(FileName);
                }

                _volume = _volume * Volume;
                return Clip;
            }
        }
    }
}
