using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles sound.<br />
/// <br />
/// Usage:<br />
/// -  call <seealso cref="SoundEngine.Initialize"/> from within gameobject-bound code<br />
/// -  use SoundEngine.Play / SoundEngine.PlayEffect to play a sound<br />
/// -  use SoundEngine.Stop  to stop a sound<br />
/// </summary>
public static partial class SoundEngine
{
    #region app
    /// <summary>
    /// Writes the state of all channels except the fading one.
    /// </summary>
    /// <param name="_wo"></param>
    public static void Save(DataFile _wo)
    {
        // A negative first byte marks the versioned format
        int nIndex = -2;
        // -2 fits in a byte as 254. Load reads it back as a signed byte, and a negative value
        // tells it apart from the old format, which began with the attached count.
        _wo.WriteByte((byte)nIndex);
        _wo.WriteByte((byte)AttachedCount);

        // The last channel, the fading one, is not saved. Load loops over the same range and must
        // read fields in exactly this order.
        for (int i = 0; i < Channels.Length - 1; i++)
        {
            Channel channel = Channels[i];

            #region config

            bool bIsPlaying = channel.IsActive();
            bool bIsMusic = i == AmbienceIndex();
            _wo.WriteBool(bIsPlaying);
            // The music channel always writes its block, even when it is silent, so that Load can
            // compare the stored music name.
            if (bIsPlaying || bIsMusic)
            {
                if (!bIsMusic)
                {
                    _wo.WriteString(channel.Category);
                    _wo.WriteString(channel.ClipKey);
                    _wo.WriteString(channel.Variant ?? string.Empty);
                    // Stores the loaded clip's full path so that Load can reload the exact file
                    // instead of picking a new random variant.
                    _wo.WriteString(channel.Source.clip != null && channel.Source.clip.name != null ? channel.Source.clip.name : string.Empty);
                }
                else
                {
                    _wo.WriteString(channel.ClipKey ?? string.Empty);
                }

                _wo.WriteBool(channel.KeepPlaying);
                _wo.WriteBool(channel.IsExclusive);
                _wo.WriteFloat(channel.Source.time);
                if (bIsMusic)
                {
                    // For the music channel the mix mode takes the place of the volume.
                    _wo.WriteInt((int)hox);
                }
                else
                {
                    _wo.WriteFloat(channel.Source.volume);
                }
                _wo.WriteBool(channel.Source.loop);
            }

            #endregion

            channel.Emitter.SaveState(_wo);
            _wo.WriteVector3((channel.Source).transform.localPosition);
        }
    }

    /// <summary>
    /// Restores the state of all channels written by <see cref="Save"/>
    /// </summary>
    /// <param name="_ro"></param>
    public static void Load(DataFile _ro)
    {
        // Reading as sbyte turns 254 back into -2. A non-negative value is the old format, in
        // which this byte was the attached count.
        int version = (sbyte)_ro.ReadByte();

        // Negative: versioned format, followed by the attached count
        if (version < 0)
        {
            version = -version;
            AttachedCount = _ro.ReadByte();
        }
        else
        {
            AttachedCount = version;
            version = 0;
        }

        for (int i = 0; i < (Channels.Length - 1); i++)
        {
            #region

            Channel channel = Channels[i];
            PendingLoad = null;
            // This is the playing flag written by Save. It decides whether a config block follows.
            bool bConfigChanged = _ro.ReadBool();
            bool bIsMusic = i == AmbienceIndex();
            bool bUpdateTime = true;

            if (bConfigChanged || bIsMusic)
            {
                if (!bIsMusic)
                {
                    #region config + clip

                    // remember which clip it is and its configuration
                    channel.Category = _ro.ReadString();
                    channel.ClipKey = _ro.ReadString();
                    channel.Variant = _ro.ReadString();
                    if (channel.Variant.Length == 0)
                    {
                        channel.Variant = null;
                    }

                    string clipname = string.Empty;
                    // Only version 1 and later saves contain the clip path.
                    if (version > 0)
                    {
                        clipname = _ro.ReadString();
                    }

                    // tries to load clip from disk
                    if (clipname.Length > 0)
                    {
                        channel.Source.clip = LoadClip(System.IO.Path.ChangeExtension(DataFile.GetFileName(clipname), null), false);
                    }
                    else
                    {
                        channel.Source.clip = ResolveClip(channel.Category, channel.ClipKey, channel.Variant);
                    }

                    #endregion
                }
                else
                {
                    #region music only

                    string musicName = _ro.ReadString();
                    // The music channel's ClipKey holds the music name, not a folder.
                    if (musicName != channel.ClipKey)
                    {
                        channel.ClipKey = musicName;
                    }
                    else
                    {
                        // the same music keeps playing from where it is
                        bUpdateTime = false;
                    }

                    #endregion
                }

                channel.KeepPlaying = _ro.ReadBool();
                // Saves older than version 2 have no exclusive flag and default to exclusive.
                channel.IsExclusive = version > 1 ? _ro.ReadBool() : true;

                if (bUpdateTime)
                {
                    channel.Source.time = _ro.ReadFloat();
                }
                else
                {
                    _ro.ReadFloat();   // discard
                }
                if (!bIsMusic)
                {
                    channel.Source.volume = _ro.ReadFloat();
                }
                else
                {
                    // The stored mode is read to keep the stream position. It is replaced just
                    // below.
                    hox = (MixMode)_ro.ReadInt();
                }
                channel.Source.loop = _ro.ReadBool();

                if (bIsMusic)
                {
                    hox = MixMode.hnv;
                    channel.Source.volume = GetMixVolume();
                    // Music plays only when the resulting volume is non-zero. Otherwise the
                    // channel is stopped below.
                    bConfigChanged = !MathUtil.IsNearZero(channel.Source.volume);

                    if (bConfigChanged && channel.ClipKey.Length > 0 && bUpdateTime)
                        channel.Source.clip = LoadClip(channel.ClipKey, true);
                }
            }

            #endregion

            // Emitter state is read for every channel, whether or not it was playing, matching
            // Save.
            if (!channel.Emitter.Load(_ro))
                bConfigChanged = false;

            // Emitter.Load clears Owner, so channels are reparented under EngineRoot here.
            if (channel.Emitter.Owner != null)
                channel.ChannelObject.transform.parent = channel.Emitter.Owner.transform;
            else
                channel.ChannelObject.transform.parent = EngineRoot.transform;

            channel.ChannelObject.transform.localPosition = _ro.ReadVector3();

            // Music that was already running with the same name is left untouched.
            if (bUpdateTime)
            {
                if (bConfigChanged)
                {
                    channel.PendingLoad = PendingLoad;
                    channel.Play(channel.KeepPlaying);
                }
                else
                {
                    channel.Source.Stop();
                }
            }

        }
    }

    /// <summary>
    /// Creates the sound engine object, its channels and reads the sound settings.
    /// </summary>
    public static void Initialize(int _empty = 16)
    {
        // The settings, cache and voice lists are built once. Channels and the root object are
        // created on every call.
        if (SoundSettings == null)
        {
            SoundSettings = new IniFile("Specifics/Ini/Sound.ini", true);

            ClipCache = new Dictionary<string, Dictionary<string, ClipSet>>();
            VoiceNames = new string[2][];

            VoiceNames[0] = Helpers.SplitTrimmed(SoundSettings.GetString("Voices", "Male", "01"), ',');
            VoiceNames[1] = Helpers.SplitTrimmed(SoundSettings.GetString("Voices", "Female", "01"), ',');
        }

        EngineRoot = new GameObject("SoundEngine");
        GameObject.DontDestroyOnLoad(EngineRoot);
        // _empty sound channels, plus the music channel at Length - 2 and the fading channel at
        // Length - 1.
        Channels = new Channel[_empty + 2];

        Object sjasjaLetsGo = Resources.Load("Specifics/Data/AudioSource", typeof(GameObject));

        UnityEngine.Debug.Log("Initializing Sound with " + _empty + " Channels\n");
        for (int i = 0; i < Channels.Length; i++)
        {
            Channels[i] = new Channel();
            GameObject go = (Object.Instantiate(sjasjaLetsGo) as GameObject);
            Channels[i].ChannelObject = go;

            go.transform.parent = EngineRoot.transform;

            if (i < _empty)
            {
                go.name = ChannelPrefix + i;
            }
            else
            {
                // the music channels get a stereo upmix
                if (i == Channels.Length - 1)
                {
                    go.name = "FadingOut";
                    go.AddComponent<CDspStereoUpmix>();
                }
                else
                {
                    go.name = "Ambience";
                    go.AddComponent<CDspStereoUpmix>();
                }
            }

            Channels[i].Source = go.GetComponent<AudioSource>();
            Channels[i].Source.priority = 50;
            Channels[i].Emitter = new Emitter();
        }

        AttachedCount = 0;
        // Free-channel searches stop before the two music channels.
        ChannelLimit = Channels.Length - 2;

        Emitter.Shared = new Emitter();

        AudioListener.volume = Helpers.Settings.GetFloat("Sound", "MasterVol", 1f);
        AmbienceVolume = Helpers.Settings.GetFloat("Sound", "AmbienceVol", 0.6f);
        MusicVolume = Helpers.Settings.GetFloat("Sound", "MusicVolume", 1f);
        MusicPath = Helpers.Settings.GetString("Sound", "MusicPath", "Music") + '/';

        // This needs Channels to exist, because SetSpeakerMode touches the music and fading
        // channels.
        ApplySpeakerSettings();
    }

    private static void ApplySpeakerSettings()
    {
        AudioConfig = AudioSettings.GetConfiguration();
        SpeakerModeIndex = FindSpeakerMode(AudioConfig.speakerMode);

        // the speaker mode the driver supports
        DriverSpeakerModeIndex = FindSpeakerMode(AudioSettings.driverCapabilities);

        // Applies the configured speaker mode without saving it
        SetSpeakerMode(Helpers.Settings.GetInt("Audio", "SpeakerMode", DriverSpeakerModeIndex, true), false);
    }

    /// <summary>
    /// Returns the position of _max in SpeakerModes, or 0 (mono) after asserting if the mode is not
    /// listed.
    /// </summary>
    private static int FindSpeakerMode(AudioSpeakerMode _max)
    {
        for (int i = 0; i < (int)(SpeakerModes.Length); i++)
        {
            if (SpeakerModes[i] == _max)
            {
                return i;
            }
        }

        Assert.Check(false, string.Format("Not a supported Speaker Mode '{0}' ?!?", _max));

        return 0;
    }

    /// <summary>
    /// Takes a speaker mode index within SpeakerModes and applies it through AudioSettings
    /// </summary>
    /// <param name="_smode"></param>
    public static void SetSpeakerMode(int _smode, bool _save = true)
    {
        // The upmix is switched on for Quad and wider layouts. This runs even when the mode is
        // unchanged, so the initial call sets it up.
        MusicChannel().Source.GetComponent<CDspStereoUpmix>().enabled = (int)SpeakerModes[_smode] >= (int)AudioSpeakerMode.Quad;
        FadingChannel().Source.GetComponent<CDspStereoUpmix>().enabled = (int)SpeakerModes[_smode] >= (int)AudioSpeakerMode.Quad;

        if (_smode == SpeakerModeIndex)
        {
            return;
        }

        AudioConfig.speakerMode = SpeakerModes[_smode];
        SpeakerModeIndex = _smode;

        // Resetting the audio configuration restarts the audio system, which is why the music is
        // restarted below when saving.
        bool success = AudioSettings.Reset(AudioConfig);
        Debug.LogFormat("Change to Speaker Mode {0}: {1}", AudioConfig.speakerMode, success ? "Success" : "Failure");

        if (_save)
        {
            // Speaker modes are stored as an index into SpeakerModes, so reordering that array
            // changes saved settings.
            Helpers.Settings.SetDouble("Audio", "SpeakerMode", _smode);

            // restart the music after the audio reset
            SoundEngine.PlayMusic(SoundEngine.MusicChannel().ClipKey, SoundEngine.hox, true, true, true);
        }
    }

    /// <summary>
    /// Detaches the channels attached to _Blocker, or to any object if _Blocker is null, and stops them.
    /// </summary>
    /// <param name="_Blocker"></param>
    public static void DetachEmitter(GameObject _Blocker)
    {
        // Nothing is attached, so the scan over all channels can be skipped.
        if (AttachedCount <= 0)
        {
            return;
        }

        for (int i = 0; i < ChannelLimit; i++)
        {
            // A null _Blocker matches every channel that has any owner.
            if (_Blocker == null)
            {
                if (Channels[i].Emitter.Owner == null)
                {
                    continue;
                }
            }
            else
            {
                if (Channels[i].Emitter.Owner != _Blocker)
                {
                    continue;
                }
            }

            Channel channel = Channels[i];
            channel.Emitter.Set(null);
            channel.ChannelObject.transform.parent = EngineRoot.transform;
            if (channel.IsActive())
                channel.Stop();

            // This keeps AttachedCount equal to the number of channels with an owner. Play
            // increments it when it attaches a channel.
            AttachedCount--;
        }
    }

    /// <summary>
    /// Unlinks every gameobject from the channels tied to it and stops those channels.
    /// </summary>
    public static void DetachAll()
    {
        DetachEmitter(null);
    }

    /// <summary>
    /// Index of the ambience / music channel
    /// </summary>
    /// <returns></returns>
    public static int AmbienceIndex()
    {
        // This must stay in step with the layout built in Initialize.
        return Channels.Length - 2;
    }

    /// <summary>
    /// Ambience / music channel
    /// </summary>
    /// <returns></returns>
    public static Channel MusicChannel()
    {
        return Channels[AmbienceIndex()];
    }

    /// <summary>
    /// Fade Audio Source
    /// </summary>
    /// <returns></returns>
    public static Channel FadingChannel()
    {
        return Channels[Channels.Length - 1];
    }

    /// <summary>
    /// Music volume in the default mix mode, scaled ambience volume otherwise
    /// </summary>
    /// <returns></returns>
    public static float GetMixVolume()
    {
        if (hox == MixMode.hnu)
        {
            return MusicVolume;
        }
        return AmbienceVolume * AmbienceScale;
    }

    public static bool IsMusicPlaying()
    {
        Channel channel = MusicChannel();
        return channel.Source.clip != null && (channel.Source.isPlaying);
    }

    /// <summary>
    /// Starts playing a music track. Crossfades from the previous music track when fade is true
    /// </summary>
    public static void PlayMusic(string _name = "MainMenu", MixMode _reason = MixMode.hnu, bool _loop = true, bool _fade = true, bool _ignore_diff = false)
    {
        Channel music = MusicChannel();
        // The mode is stored before the early return, so GetMixVolume follows the latest request
        // even when the track is unchanged.
        hox = _reason; // track last reason
        // skip if this music is already playing
        if (_name == music.ClipKey && !_ignore_diff && IsMusicPlaying())
            return;

        if (_fade)
        {
            // only fade when there is music to fade out
            _fade = IsMusicPlaying();
        }

        music.ClipKey = _name;
        float vol = GetMixVolume();

        // At zero volume no clip is loaded, and IsMusicPlaying then reports false.
        if (MathUtil.IsNearZero(vol))
        {
            music.Source.clip = null;
            return;
        }

        // The current music moves to the fading source, the music source gets the new clip
        Channel fad = null;
        float fade_vol = 0f;
        if (_fade)
        {
            fad = FadingChannel();
            // If the fading source still holds this track from an earlier fade, the new fade
            // starts at its current volume instead of 0.
            if (fad.Source.clip != null && (fad.Source.clip).name == _name)
                fade_vol = fad.Source.volume;
            // Swaps the two AudioSource references, so the old track keeps playing on the fading
            // source.
            Helpers.Swap(ref fad.Source, ref music.Source);

            // The GameObject names are swapped back, so "Ambience" and "FadingOut" keep naming the
            // role, not the object.
            string restore_name = (fad.Source).name;
            (fad.Source).name = (music.Source).name;
            (music.Source).name = restore_name;
        }

        music.Source.clip = LoadClip(_name, true);
        if (music.Source.clip == null)
        {
            UnityEngine.Debug.LogWarningFormat("Couldn't load music '{0}'", _name);
        }
        music.Source.time = 0f;
        // When fading, the track starts quiet and CrossfadeRoutine raises it.
        music.Source.volume = _fade ? fade_vol : vol;
        music.Source.loop = _loop;
        music.Source.spatialBlend = 0f;  // 2D sound
        music.Source.priority = 0;

        music.Play(false);

        if (_fade)
        {
            // This fixes launching a crossfade twice in a row
            if (FadeRoutine != null)
                Helpers.StopCoroutine(FadeRoutine);

            FadeRoutine = Helpers.StartCoroutine(CrossfadeRoutine(vol, music.Source, fad.Source));
        }
    }

    /// <summary>
    /// Fades To in and From out, in unscaled time since the game may be paused
    /// </summary>
    /// <returns></returns>
    public static IEnumerator CrossfadeRoutine(float max_volume, AudioSource To, AudioSource From)
    {
        float min_volume = SoundEngine.GetMixVolume();
        float volume = From.volume;
        // The start is expressed as a fraction of the mix volume. For example, a start of 0.2 with
        // a mix of 0.8 gives 0.25.
        min_volume = min_volume > 0 ? To.volume / min_volume : 0f;
        // Both ramps cover their range at a rate of one third per second, so a full fade takes
        // about 3 seconds of unscaled time.
        float fpoints = (1 - min_volume) / 3f;
        float fpoints2 = (0 - volume) / 3f;

        To.volume = min_volume;
        From.volume = volume;

        while (true)
        {
            To.volume += Time.unscaledDeltaTime * fpoints;
            if (To.volume >= 1)
                break;
            From.volume += Time.unscaledDeltaTime * fpoints2;

            yield return null;
        }

        // The routine ends by restoring the real mix volume, since the ramp runs on fractions.
        To.volume = SoundEngine.GetMixVolume();
        From.Stop();
        SoundEngine.FadeRoutine = null;
    }

    public static void StopMusic()
    {
        MusicChannel().Source.Stop();
    }

    /// <summary>
    /// Plays a clip on a channel, attached to _svParent if given.
    /// </summary>
    public static void Play(AudioClip _clip, string _ogg_name, string _sound_folder, string _voice_variation, Vector3 _worldCoords, Emitter _svParent = null, float _vol = 1f, bool _stop_pause = true, PlayMode _when_already_play = PlayMode.hnx, float _stereo_pan = 0f)
    {
        Channel sjasjaPlay = null;

        // Look for a channel of the same emitter that already plays this clip or may be taken over
        if (_when_already_play != PlayMode.hnx)
        {
            // Only sound channels are searched, and only those owned by the same object as
            // _svParent, or unowned ones when _svParent is null.
            for (int i = 0; i < ChannelLimit; i++)
            {
                Channel sjasjaPlay2 = Channels[i];

                if ((_svParent == null && sjasjaPlay2.Emitter.Owner == null) ||
                    (_svParent != null && sjasjaPlay2.Emitter.Owner == _svParent.Owner))
                {
                    // In the default mode, a second request for a clip that is already active on
                    // the same owner is ignored.
                    if (_when_already_play == default(PlayMode))
                    {
                        if (sjasjaPlay2.Source.clip == _clip && sjasjaPlay2.IsActive())
                            return;
                    }
                    else
                    {
                        // Non-exclusive channels are never taken over.
                        if (!sjasjaPlay2.IsExclusive)
                            continue;

                        // An identical looping clip is left running rather than restarted.
                        if ((sjasjaPlay2.Source).clip == _clip && sjasjaPlay2.Source.loop)
                        {
                            return;
                        }

                        if (sjasjaPlay2.IsActive())
                        {
                            // A null _clip still stops a looping sound, so calling Play with no
                            // clip can end a loop.
                            if ((sjasjaPlay2.Source.loop || _clip != null))
                                sjasjaPlay2.Stop();
                        }

                        sjasjaPlay = sjasjaPlay2;
                        break;
                    }
                }
            }
        }

        if (_clip == null)
        {
            return;
        }

        // find a free channel if none was found
        if (sjasjaPlay == null)
        {
            int i = 0;
            for (; i < ChannelLimit; i++)
            {
                Assert.Check(Channels[i].Source != null, "AudioSource #" + i + " is null");
                if (!Channels[i].IsActive())
                {
                    sjasjaPlay = Channels[i];
                    break;
                }
            }

            // When every channel is busy, i ends at ChannelLimit and sjasjaPlay stays null, so the
            // sound is dropped.
            PeakChannels = Mathf.Max(PeakChannels, i);
        }
        // If a channel was found, configure it and start playing it!
        if (sjasjaPlay != null)
        {
            sjasjaPlay.Source.clip = _clip;
            sjasjaPlay.Source.time = 0f;
            sjasjaPlay.KeepPlaying = _stop_pause;
            sjasjaPlay.IsExclusive = _when_already_play == PlayMode.hny;

            // 3D when attached to an emitter or placed in the world
            sjasjaPlay.Source.spatialBlend = _svParent != null || _worldCoords != Vector3.zero ? 1f : 0f;

            // AttachedCount changes only when the channel moves between owned and unowned.
            if ((_svParent == null) ^ (sjasjaPlay.Emitter.Owner == null))
            {
                if (_svParent != null)
                {
                    Assert.Check(_svParent.Owner != null, string.Empty);
                    AttachedCount++;
                }
                else
                {
                    AttachedCount--;
                }
            }

            if (_svParent != null)
            {
                sjasjaPlay.ChannelObject.transform.parent = _svParent.Owner.transform;  // so it moves with its object
                sjasjaPlay.ChannelObject.transform.localPosition = _worldCoords;
            }
            else
            {
                sjasjaPlay.ChannelObject.transform.parent = EngineRoot.transform;
                sjasjaPlay.ChannelObject.transform.localPosition = _worldCoords;
            }

            // These three keys are what Stop and Save use to identify the sound.
            sjasjaPlay.Category = _ogg_name;
            sjasjaPlay.ClipKey = _sound_folder;
            sjasjaPlay.Variant = _voice_variation;
            sjasjaPlay.Source.volume = _vol;
            sjasjaPlay.Source.panStereo = _stereo_pan;
            sjasjaPlay.Emitter.Set(_svParent);

            // Clips whose name ends in "Loop" or "Loop.xxx" loop
            int resultIndex = (_clip).name.IndexOf("Loop.");
            // The clip name is the full file path set by LoadClip. "Loop." at Length - 8 matches a
            // three-letter extension, as in "xLoop.ogg".
            sjasjaPlay.Source.loop = Helpers.EndsWithExact(_clip.name, "Loop") || (resultIndex >= 0 && resultIndex == _clip.name.Length - 8);

            // The channel takes over the pending disk load so it can wait for it. The static field
            // is then cleared for the next call.
            sjasjaPlay.PendingLoad = PendingLoad;
            sjasjaPlay.Play(_stop_pause);
        }

        PendingLoad = null;
    }

    /// <summary>
    /// Stops every channel that plays the given sound
    /// </summary>
    public static void Stop(string _name, string _sound_folder, string _voice_variation = null)
    {
        for (int i = 0; i < ChannelLimit; i++)
        {
            if (Channels[i].Category == _name && Channels[i].ClipKey == _sound_folder
                && Channels[i].Variant == _voice_variation)
            {
                Channels[i].Stop();
            }
        }
    }

    /// <summary>
    /// Plays a sound that is not placed in the world
    /// </summary>
    public static int PlayEffect(string _name, string _folder, string _voice_content = null, float _fVolume = 1f, bool _bStopOnPause = false, float _stereoPan = 0f, int _ordinal = -1, bool _islooping = true)
    {
        // With _islooping the channel may be taken over later; otherwise a repeat of an active
        // clip is skipped.
        return Play(_name, _folder, Vector3.zero, null, _voice_content, _fVolume, _bStopOnPause, _islooping ? PlayMode.hny : default(PlayMode), _stereoPan, _ordinal);
    }

    /// <summary>
    /// Looks up the sound by name and folder, picks a clip (random unless _ordinal is given) and plays it.
    /// Returns the index of the picked clip.
    /// </summary>
    public static int Play(string _name, string _folder, Vector3 _worldCoords, Emitter _sibling = null, string _voice_content = null, float _fVolume = 1f, bool _bStopOnPause = true, PlayMode _when_already_play = PlayMode.hny, float _stereoPan = 0f, int _ordinal = -1)
    {
        // Cleared so that only a load triggered by this lookup is handed to the channel.
        PendingLoad = null;

        #region Compile sound

        ClipSet array = GetClipSet(_name, _folder, _voice_content);

        if (array != null)
        {
            if (_ordinal < 0)
            {
                // A negative ordinal means a random pick, and the picked index is returned so the
                // caller can replay the same variant.
                CurrentClip = array.PickClip(ref _fVolume, out _ordinal);
            }
            else
            {
                CurrentClip = array.GetClip(_ordinal, ref _fVolume);
            }
        }
        else
        {
            CurrentClip = null;
        }
        #endregion

        // The clip is resolved and the ordinal returned even when effects are off.
        if (CGameSys.m_SoundFx)
        {
            SoundEngine.Play(CurrentClip, _name, _folder, _voice_content, _worldCoords, _sibling, _fVolume, _bStopOnPause, _when_already_play, _stereoPan);
        }

        return _ordinal;
    }

    /// <summary>
    /// Finds the clips of a sound in the sound settings, following 'Redir' entries, and caches them.
    /// </summary>
    /// <param name="_name">The name of the kind of sound</param>
    /// <param name="_b">The sound within that kind</param>
    /// <param name="_c">Optional group to fall back to</param>
    /// <returns></returns>
    public static ClipSet GetClipSet(string _name, string _b, string _c = null)
    {
        // anything up to '^' is ignored
        int phs = _name.IndexOf('^');
        // A prefix up to '^' lets callers pass a decorated name that still shares a section.
        if (phs >= 0)
        {
            _name = _name.Substring(phs + 1);
        }

        #region retrieve from cache

        if (!ClipCache.TryGetValue(_name, out var sound))
        {
            ClipCache[_name] = sound = new Dictionary<string, ClipSet>();
        }

        // The key is not yet cached, so it is resolved from the INI. The result is stored even
        // when it is null.
        if (!sound.TryGetValue(_b, out var ambie))
        {
            ambie = null;

            string filenames = null;

            string tmp_backup = _name;
            while (true)
            {
                // Without an INI entry, the section name followed by the key is used as the file
                // name.
                filenames = _name + _b;

                IniFile.IniSection section = SoundSettings.GetSection(_name, false, false);
                if (section != null)
                {
                    filenames = section.GetString(_b, filenames, true);
                    if (filenames == NoneMarker)
                    {
                        break;
                    }
                }

                // A bare name is loaded directly, and a missing file leaves ambie null. Any comma
                // or space means a variant list, which is parsed without checking that the files
                // exist.
                if (filenames.IndexOf(',') < 0 && filenames.IndexOf(' ') < 0)
                {
                    AudioClip loop = LoadClip(filenames);

                    if (loop != null)
                    {
                        ambie = new ClipSet(loop);
                    }
                }
                else
                {
                    ambie = new ClipSet(filenames);
                }

                // follow redirections to other sections
                int n = 0;
                while (ambie == null && section != null)
                {
                    string redir = section.GetString("Redir", null, true);
                    if (redir == null)
                        break;

                    // Redirections are followed at most 9 times, which also stops a redirect
                    // cycle.
                    if ((n += 1) == 10)
                    {
                        Debug.LogError($"Too much recursion to get AudioClip '{filenames}' (/{tmp_backup}/{_b}) ; Max = {n}");
                        break;
                    }

                    section = SoundSettings.GetSection(redir, false, false);
                    filenames = redir + _b;

                    if (section != null)
                    {
                        filenames = section.GetString(_b, filenames, true);
                        if (filenames == NoneMarker)
                        {
                            break;
                        }
                    }

                    if (filenames.IndexOf(',') < 0 && filenames.IndexOf(' ') < 0)
                    {
                        AudioClip loop = LoadClip(filenames);

                        if (loop != null)
                        {
                            ambie = new ClipSet(loop);
                        }
                    }
                    else
                    {
                        ambie = new ClipSet(filenames);
                    }
                }

                // fall back to the optional group
                if (ambie == null && _c != null)
                {
                    _name = _c;
                    _c = null;
                    continue;
                }
                break;
            }

            if (ambie == null && filenames != NoneMarker)
            {
                // Keys ending in "Stop", "Dot" and "DotEnd" are expected to be missing, so they
                // are not reported.
                if (!Helpers.EndsWithExact(_b, "Stop")
                    && _b != "Dot" && _b != "DotEnd"
                )
                    UnityEngine.Debug.LogWarningFormat("Can't find AudioClip '{0}' (/{1}/{2})", filenames, tmp_backup, _b);
            }
            // Add to dictionary
            sound[_b] = ambie;

            #endregion
        }
        return ambie;
    }
    /// <summary>
    /// Picks an audio clip of the given sound.
    /// </summary>
    public static AudioClip ResolveClip(string _name, string _folder, string _voice_content)
    {
        // The volume factor of the chosen variant is ignored here.
        ClipSet comp = GetClipSet(_name, _folder, _voice_content);
        float dummy = 1f;
        if (comp != null)
        {
            return comp.PickClip(ref dummy, out int o_random);
        }
        return null;
    }

    /// <summary>
    /// Loads a sound file from the mod folders or the persistent folder, favouring OGG over WAV over MP3,
    /// and falls back to the built-in resources.
    /// </summary>
    /// <param name="_file">name of the file without extension</param>
    /// <param name="path_music">true to look in the music folder</param>
    public static AudioClip LoadClip(string _file, bool path_music = false)
    {
        // Music names are relative to the configured folder, and everything else to "Sounds/".
        if (path_music)
        {
            _file = MusicPath + _file;
        }
        else
        {
            _file = "Sounds/" + _file;
        }

        WorkshopItem2 prop = DataFile.ModFolderList != null ? DataFile.ModFolderList.First as WorkshopItem2 : null;
        while (true)
        {
            // Mods are searched in list order, then the persistent folder, and finally the
            // built-in resources.
            string dir_mods = prop != null ? prop.Path : DataFile.GetPersistentPath();

            // '#' is escaped for the file URL, while the existence check uses the plain path.
            string dir_filename = dir_mods + _file.Replace("#", "%23");
            dir_mods += _file;
            // Extension order gives the preference: .ogg, then .wav, then .mp3.
            for (int i = 0; i < ClipExtensions.Length; i++)
            {
                string path_filename = dir_mods + ClipExtensions[i];
                if (DataFile.FileExists(path_filename, false))
                {
                    // The loader is kept in PendingLoad so that the channel can wait for it to
                    // finish.
                    PendingLoad = new WWW("file:///" + dir_filename + ClipExtensions[i]);
                    AudioClip clip = PendingLoad.GetAudioClip();

                    if (clip.loadState != AudioDataLoadState.Failed)
                    {
                        clip.name = path_filename;      // full path to avoid name collisions
                        return clip;
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarningFormat("Could find {0} but couldn't load it!", path_filename);
                    }
                }
            }

            if (prop == null)
                break;

            prop = prop.Next as WorkshopItem2;
        }

        return Resources.Load(_file) as AudioClip;
    }

    /// <summary>
    /// Pauses or resumes the channels that should stop on pause
    /// </summary>
    /// <param name="_bpause"></param>
    public static void Pause(bool _bpause)
    {
        for (int i = 0; i < ChannelLimit; i++)
        {
            Channel channel = Channels[i];
            // Channels without a clip, including those cleared on an earlier pause, are skipped.
            if (channel.Source.clip == null)
                continue;

            // Only channels played with _stop_pause true are paused. Effects that are allowed to
            // keep playing are left alone.
            if (channel.KeepPlaying)
            {
                if (_bpause)
                {
                    // a channel that is not playing is cleared, so it won't be resumed
                    if (!channel.Source.isPlaying)
                    {
                        // A channel that had already finished loses its clip, so unpausing cannot
                        // restart it.
                        channel.Source.clip = null;
                    }
                    else
                    {
                        channel.Source.Pause();
                        channel.IsPaused = true;
                    }
                }
                else
                {
                    channel.Source.UnPause();
                    channel.IsPaused = false;
                }
            }
        }
    }
    #endregion

    #region settings
    /// <summary>
    /// Speaker modes that can be selected
    /// </summary>
    public static AudioSpeakerMode[] SpeakerModes = new AudioSpeakerMode[] {
       AudioSpeakerMode.Mono,
       AudioSpeakerMode.Stereo,
       AudioSpeakerMode.Quad,
       AudioSpeakerMode.Surround,
       AudioSpeakerMode.Mode5point1,
       AudioSpeakerMode.Mode7point1
   };

    /// <summary>
    /// Scale applied to the ambience volume outside the default mix mode
    /// </summary>
    public static float AmbienceScale = 0.4f;

    private static Coroutine FadeRoutine = null;
    #endregion

    #region nested
    public class Channel
    {
        public GameObject ChannelObject = null;
        public string Category = null;
        public string ClipKey = null;
        public string Variant = null;
        /// <summary>
        /// The object this channel is attached to.
        /// </summary>
        public Emitter Emitter = null;
        public bool KeepPlaying = false;

        public bool IsPaused = false;
        /// <summary>
        /// Whether a later sound of the same emitter may take over this channel
        /// </summary>
        public bool IsExclusive = false;
        public AudioSource Source = null;
        public WWW PendingLoad = null;

        public Channel() { }

        /// <summary>
        /// A channel counts as busy while it is paused, playing, loading or waiting on a file load.
        /// Busy channels are not reused.
        /// </summary>
        public bool IsActive()
        {
            return IsPaused || Source.isPlaying || (Source.clip != null && Source.clip.loadState == AudioDataLoadState.Loading) || PendingLoad != null;
        }

        public void Stop()
        {
            Source.Stop();
            IsPaused = false;
        }

        /// <summary>
        /// Plays the clip now, or once it has been loaded
        /// </summary>
        /// <param name="_loop"></param>
        /// <returns></returns>
        public void Play(bool _loop)
        {
            if (Source.clip == null)
            {
                return;
            }

            // Streamed clips can start at once, while others are started from a coroutine once
            // loaded.
            if (Source.clip.loadType != AudioClipLoadType.Streaming)
            {
                if (PendingLoad != null || Source.clip.loadState == AudioDataLoadState.Loading || Source.clip.loadState == AudioDataLoadState.Unloaded)
                {
                    Helpers.StartCoroutine(WaitThenPlay(_loop));
                    return;
                }
            }

            Source.Play();
            IsPaused = false;
        }

        /// <summary>
        /// Play coroutine that is used when the clip is loading asynchronously
        /// </summary>
        /// <param name="_loop"></param>
        /// <returns></returns>
        public IEnumerator WaitThenPlay(bool _loop)
        {
            // Waits at least one frame, then until both the file load and the clip data are ready.
            do
            {
                yield return null;
            }
            while ((PendingLoad != null && PendingLoad.isDone == false) || (Source.clip.loadState == AudioDataLoadState.Loading || Source.clip.loadState == AudioDataLoadState.Unloaded));

            if (PendingLoad != null)
            {
                PendingLoad = null;
            }

            Play(_loop);
        }
    }
    #endregion
}

public partial class Emitter
{
    public enum EmitterGroup { bas }
    public EmitterGroup gkt;
    public static Emitter Shared = null;
    public GameObject Owner = null;

    public Emitter()
    {
        gkt = EmitterGroup.bas;
        Owner = null;
    }

    public void SaveState(DataFile _rw)
    {
        _rw.WriteByte((byte)this.gkt);
    }

    /// <summary>
    /// This always returns true and always clears Owner, because owners are not saved.
    /// </summary>
    public bool Load(DataFile _rp)
    {
        bool num = true;
        this.gkt = (EmitterGroup)_rp.ReadByte();
        Owner = null;

        return num;
    }

    /// <summary>
    /// A null parent resets the emitter to the default group with no owner.
    /// </summary>
    public void Set(Emitter _svParent)
    {
        if (_svParent != null)
        {
            this.gkt = _svParent.gkt;
            Owner = _svParent.Owner;
        }
        else
        {
            Owner = null;
            gkt = EmitterGroup.bas;
        }
    }
}
/// <summary>
/// This custom class keeps track of everything required to manage a mod's content
/// </summary>
public class WorkshopItem
{
    public string ItemName = null;
    public string ItemPath = null;
    public string Description = null;

    public string Tag = null;
    /// <summary>
    /// Agree: installed with a Desc.ini (a mod); NoFile: installed without one; NoItem: not installed
    /// </summary>
    public enum WorkshopItemState { Agree, NoFile, NoItem }
    public WorkshopItemState m_DescOk;

    /// <summary>
    /// This is a unique index associated with each mod
    /// </summary>
    public Steamworks.PublishedFileId_t FileId;

    public WorkshopItem() { }

    /// <summary>
    /// Tells whether the item is neither downloading nor installed with a pending update
    /// </summary>
    /// <returns></returns>
    public bool IsReady()
    {
        Steamworks.EItemState state = (Steamworks.EItemState)Steamworks.SteamUGC.GetItemState(FileId);

        if ((state & Steamworks.EItemState.k_EItemStateDownloading) != 0)
            return false;

        if ((state & Steamworks.EItemState.k_EItemStateInstalled) != 0
            && (state & Steamworks.EItemState.k_EItemStateNeedsUpdate) != 0)
            return false;

        return true;
    }

    /// <summary>
    /// Tells whether the item is installed
    /// </summary>
    /// <returns></returns>
    public bool IsInstalled()
    {
        Steamworks.EItemState state = (Steamworks.EItemState)Steamworks.SteamUGC.GetItemState(FileId);

        return (state & Steamworks.EItemState.k_EItemStateInstalled) != 0;
    }
}
