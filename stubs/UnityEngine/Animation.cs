// Stand-in for UnityEngine (Unity engine API): animation. No poses are computed: an Animator keeps the
// state it is told to play, its parameters and its time.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public float frameRate { get; set; } = 30f;
        public WrapMode wrapMode { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        private AnimationClip[] m_Clips = new AnimationClip[0];
        /// <summary>
        /// Holds an empty array unless code in this assembly sets it, whereas in Unity a
        /// controller's animationClips lists the clips its states use.
        /// </summary>
        public virtual AnimationClip[] animationClips { get { return (AnimationClip[])m_Clips.Clone(); } internal set { m_Clips = value; } }
    }

    public sealed class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<string, AnimationClip> m_Overrides = new Dictionary<string, AnimationClip>();
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        /// <summary>The clip standing in for the original clip of that name (the original when not overridden).</summary>
        public AnimationClip this[string name]
        {
            get
            {
                if (m_Overrides.TryGetValue(name, out AnimationClip c)) return c;
                if (runtimeAnimatorController != null) foreach (AnimationClip o in runtimeAnimatorController.animationClips) if (o != null && o.name == name) return o;
                return null;
            }
            set { m_Overrides[name] = value; }
        }

        public override AnimationClip[] animationClips
        {
            get
            {
                AnimationClip[] src = runtimeAnimatorController != null ? runtimeAnimatorController.animationClips : new AnimationClip[0];
                for (int i = 0; i < src.Length; i++) if (src[i] != null && m_Overrides.TryGetValue(src[i].name, out AnimationClip c) && c != null) src[i] = c;
                return src;
            }
        }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Hash;
        internal float m_Time, m_Length;
        public int fullPathHash => m_Hash;
        public float normalizedTime => m_Time;
        public float length => m_Length;
    }

    public sealed class Animator : Behaviour
    {
        private readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
        private readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, AnimatorStateInfo> m_Current = new Dictionary<int, AnimatorStateInfo>();

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public float speed { get; set; } = 1f;

        private static uint[] s_Crc;
        /// <summary>Unity's state hash: CRC-32 of the UTF-8 name.</summary>
        public static int StringToHash(string name)
        {
            if (s_Crc == null)
            {
                s_Crc = new uint[256];
                for (uint n = 0; n < 256; n++) { uint c = n; for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1; s_Crc[n] = c; }
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? string.Empty)) crc = s_Crc[(crc ^ b) & 0xFF] ^ (crc >> 8); // null hashes as the empty name: 0
            return (int)(crc ^ 0xFFFFFFFFu);
        }

        public void SetFloat(string name, float value) { m_Floats[StringToHash(name)] = value; }
        public void SetFloat(int id, float value) { m_Floats[id] = value; }
        public float GetFloat(int id) => m_Floats.TryGetValue(id, out float v) ? v : 0f;
        public void SetBool(string name, bool value) { m_Bools[StringToHash(name)] = value; }
        public void SetBool(int id, bool value) { m_Bools[id] = value; }
        public bool GetBool(int id) => m_Bools.TryGetValue(id, out bool v) && v;

        private void Enter(int stateHash, int layer, float normalizedTime)
        {
            if (layer < 0) layer = 0;
            // Every state gets length 1 here, where Unity takes the length from the state's clip,
            // so Update raises normalizedTime by deltaTime times speed, e.g. to 0.5 after 0.25 s
            // at speed 2.
            m_Current[layer] = new AnimatorStateInfo { m_Hash = stateHash, m_Time = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime, m_Length = 1f };
        }
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { Enter(stateNameHash, layer, normalizedTime); }
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Enter(StringToHash(stateName), layer, normalizedTime); }
        /// <summary>State lengths are 1 s in the stand-in, so fixed time equals normalized time.</summary>
        public void PlayInFixedTime(int stateNameHash, int layer = -1, float fixedTime = float.NegativeInfinity) { Enter(stateNameHash, layer, fixedTime); }
        /// <summary>
        /// Both cross-fades ignore the transition duration and enter the new state at once, whereas
        /// Unity blends from the current state over that duration.
        /// </summary>
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity) { Enter(stateHashName, layer, normalizedTimeOffset); }
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) { Enter(stateHashName, layer, fixedTimeOffset); }

        /// <summary>
        /// A layer never played gives the default struct, with hash 0 and time 0, while Unity
        /// reports the controller's default state from the start.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => m_Current.TryGetValue(layerIndex, out AnimatorStateInfo s) ? s : default;
        /// <summary>Transitions end at once here, so there is never a next state.</summary>
        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) => default;
        /// <summary>The layer names a stand-in prefab gives (its "m_Layers" line), else Unity's defaults.</summary>
        internal string[] m_Layers;
        public string GetLayerName(int layerIndex) => m_Layers != null && layerIndex < m_Layers.Length ? m_Layers[layerIndex] : layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex;
        /// <summary>Each instance keeps its own states and parameters (the prefab's controller and layers are shared).</summary>
        internal override Object CloneAsset()
        {
            Animator a = new Animator { runtimeAnimatorController = runtimeAnimatorController, updateMode = updateMode, speed = speed, m_Layers = m_Layers };
            return a;
        }

        /// <summary>Advances every layer's state time by deltaTime (times speed).</summary>
        public void Update(float deltaTime)
        {
            foreach (int layer in new List<int>(m_Current.Keys))
            {
                AnimatorStateInfo s = m_Current[layer];
                s.m_Time += deltaTime * speed / (s.m_Length > 0f ? s.m_Length : 1f);
                m_Current[layer] = s;
            }
        }
    }
}
