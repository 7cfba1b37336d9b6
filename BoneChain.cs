/*
 * BoneChain loads an object through Create, wraps every Transform under Root in a BoneNode, and
 * links each node to the node whose name matches its parent's. ActiveCount bounds the pose and
 * scale loops, which start at index 1 because index 0 is Root's own transform. The pose methods
 * work as a sequence: SnapshotTargets records targets, CommitStarts turns them into starts,
 * RecaptureTargets does both at once, and TryBlend lerps between them. Scale changes follow a
 * similar split: SetNodeScale only stores factors, and ApplyScales writes them to localScale.
 */
using UnityEngine;
using UnityEngine.Rendering;

class BoneChain : TweenObject
{
    /// <summary>
    /// Built in GetComponentsInChildren order, so Nodes[0] is Root itself; FindNode and most loops
    /// skip it.
    /// </summary>
    internal BoneNode[] Nodes;
    internal int ActiveCount;
    internal float Stretch = 1;
    public BoneChain()
    {
    }
    /// <summary>
    /// Restores the fields to their construction values before the base release runs.
    /// </summary>
    internal override void Release()
    {
        Nodes       = null;
        Stretch     = 1;
        ActiveCount = 0;
        base.Release();
    }
    /// <summary>
    /// The material mode passed to Create is always hs; et only decides whether each node keeps
    /// its renderer materials.
    /// </summary>
    internal void Build(string path, SceneObject.MaterialMode et = SceneObject.MaterialMode.hs, bool isnp = false, bool isdicing = false)
    {
        Create(path, SceneObject.MaterialMode.hs, isdicing);
        // With the default arguments this returns Root's own Transform first and leaves out
        // inactive children.
        var trfs = Root.GetComponentsInChildren<Transform>();
        Nodes    = new BoneNode[trfs.Length];
        for (int i = 0; i < trfs.Length; i++)
        {
            Nodes[i] = new BoneNode(trfs[i], et, isnp);
        }
        bool  bGetSkin = true;
        // ActiveCount stays -1 while scanning; if no second top-level skinned renderer is found it
        // becomes the node count, so every loop bounded by it covers all nodes.
        ActiveCount = -1;
        // FindNode never returns Nodes[0], so a direct child of Root gets a null Parent. The first
        // such child with a SkinnedMeshRenderer is passed over, and the index of the second one
        // ends the active range. Example: Root, Body(skinned), Hip, Spine, Extra(skinned) gives
        // ActiveCount 4, so loops cover Body, Hip and Spine.
        for (int i = 1; i < trfs.Length; i++)
        {
            BoneNode bone = Nodes[i];
            if (bone.Bone.parent != null)
            {
                bone.Parent = FindNode(bone.Bone.parent.name);
                if (bone.Parent == null && ActiveCount < 0 && bone.Bone.GetComponent<SkinnedMeshRenderer>() != null)
                {
                    if (bGetSkin)
                    {
                        bGetSkin = false;
                    }
                    else
                    {
                        ActiveCount = i;
                    }
                }
            }
        }
        if (ActiveCount < 0)
        {
            ActiveCount = trfs.Length;
        }
    }
    /// <summary>
    /// Calls the base CaptureTarget, then makes each active node's pose record its current local
    /// position and rotation. It needs Pose, which exists only when Build ran with isnp true.
    /// </summary>
    internal void SnapshotTargets()
    {
        CaptureTarget();

        for (int i = 1; i < ActiveCount; i++)
        {
            BoneNode bone = Nodes[i];
            bone.Pose.CaptureTarget(bone.Bone);
        }
    }
    /// <summary>
    /// Each active node's recorded target becomes its start, so the next TryBlend begins from it.
    /// </summary>
    internal void CommitStarts()
    {
        SnapToTarget();
        for (int i = 1; i < ActiveCount; i++)
        {
            Nodes[i].Pose.CommitStart();
        }
    }
    /// <summary>
    /// Chains segments: the previous target becomes the start, and the current transform becomes
    /// the new target.
    /// </summary>
    internal void RecaptureTargets()
    {
        SnapAndCapture();

        for (int i = 1; i < ActiveCount; i++)
        {
            BoneNode bone = Nodes[i];
            bone.Pose.Recapture(bone.Bone);
        }
    }

    /// <summary>
    /// Nodes move only when TweenStep returns true, and that result is what this method returns.
    /// Time is the lerp factor, and both Lerp calls clamp it to the range 0 to 1.
    /// </summary>
    internal bool TryBlend(float Time, float speed = 1)
    {
        if (TweenStep(Time, speed))
        {
            for (int i = 1; i < ActiveCount; i++)
            {
                BoneNode bone = Nodes[i];
                bone.Pose.Interpolate(bone.Bone, Time);
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// Compares names without case and returns the first match, so with duplicate names the lowest
    /// index wins. Root is never found because index 0 is skipped.
    /// </summary>
    internal BoneNode FindNode(string name)
    {
        for (int i = 1; i < Nodes.Length; i++)
        {
            BoneNode bone = Nodes[i];
            if (string.Equals(bone.Bone.name, name, System.StringComparison.OrdinalIgnoreCase))
            {
                return bone;
            }
        }
        return null;
    }
    /// <summary>
    /// Uses the same rules as FindNode but returns the index, or -1 if no name matches.
    /// </summary>
    internal int FindNodeIndex(string name)
    {
        for (int i = 1; i < Nodes.Length; i++)
        {
            BoneNode bone = Nodes[i];
            if (string.Equals(bone.Bone.name, name, System.StringComparison.OrdinalIgnoreCase))
            {
                return i;
            }
        }
        return -1;
    }
    internal void SetNodeActive(string name, bool bAcitve, bool isLike = false)
    {
        for (int i = 1; i < Nodes.Length; i++)
        {
            BoneNode  bone = Nodes[i];
            Transform rB   = bone.Bone;
            // Only nodes that kept materials, which happens only when Build ran with a non-hs
            // mode, can be toggled.
            if (bone.Materials == null)
            {
                continue;
            }
            // A prefix match toggles every node that matches, while an exact match stops after the
            // first one.
            if (isLike)
            {
                if (!Helpers.StartsWithIgnoreCase(rB.name, name))
                {
                    continue;
                }
            }
            else
            {
                if (!string.Equals(rB.name, name, System.StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
            }
            rB.gameObject.SetActive(bAcitve);
            if (!isLike)
            {
                break;
            }
        }
    }
    /// <summary>
    /// An unknown name is ignored. The isMul option compounds, so two calls with 2 leave Scale at
    /// 4. Nothing changes on screen until ApplyScales runs.
    /// </summary>
    internal void SetNodeScale(string name, float scale, bool isMul)
    {
        var bone = FindNode(name);
        if (bone != null)
        {
            if (isMul)
            {
                bone.Scale *= scale;
            }
            else
            {
                bone.Scale = scale;
            }
        }
    }
    internal static float GetNodeScale(BoneNode bone)
    {
        return bone.Scale;
    }
    internal void ApplyScales()
    {
        for (int i = 1; i < ActiveCount; i++)
        {
            Nodes[i].ApplyScale();
        }
    }
    /// <summary>
    /// Includes Root at index 0, unlike the pose and scale loops.
    /// </summary>
    internal void SetLayer(string LayerName)
    {
        int LayerIndex = LayerMask.NameToLayer(LayerName);
        for (int i = 0; i < Nodes.Length; i++)
        {
            Nodes[i].Bone.gameObject.layer = LayerIndex;
        }
    }
    internal void ResetLayer(string mode)
    {
    }
    /// <summary>
    /// Applies to every node that has a Renderer, Root included.
    /// </summary>
    internal void SetProbeUsage(LightProbeUsage lp, ReflectionProbeUsage rp)
    {
        for (int i = 0; i < Nodes.Length; i++)
        {
            Renderer renderer = Nodes[i].Bone.GetComponent<Renderer>();
            if (renderer != null)
            {
                renderer.lightProbeUsage = lp;
                renderer.reflectionProbeUsage = rp;
            }
        }
    }


    /// <summary>
    /// Holds one transform with its scale factors, optional materials and optional pose, plus a
    /// link to the node that matches its parent.
    /// </summary>
    internal class BoneNode
    {
        internal Transform Bone;
        internal bool      IsScaleLinked, KeepPosition;
        internal Vector3   BaseScale;
        internal float     Scale, UniformScale;
        internal Material[] Materials; //Renderers materials
        internal bool[]     MaterialFlags;
        internal BoneNode   Parent;
        internal BonePose   Pose;
        internal BoneNode(Transform tr, SceneObject.MaterialMode et, bool isnp)
        {
            Bone      = tr;
            // BaseScale is captured once here, and every ApplyScale works from it, not from the
            // current localScale.
            BaseScale = tr.localScale;
            Scale = UniformScale = 1;
            if (et != SceneObject.MaterialMode.hs)
            {
                var rd = tr.GetComponent<Renderer>();
                if (rd != null)
                {
                    // The cvv mode takes the renderer's materials property, which Unity gives as
                    // per-renderer instances; other non-hs modes take the shared assets.
                    Materials = et == SceneObject.MaterialMode.cvv ? rd.materials : rd.sharedMaterials;
                }
                if (Materials != null)
                {
                    MaterialFlags = new bool[Materials.Length];
                }
            }
            if (isnp)
            {
                Pose = new BonePose();
            }
        }
        /// <summary>
        /// Index of the axis that uniform scaling leaves alone; -1 matches no axis, so all three
        /// are scaled.
        /// </summary>
        internal int Axis = -1;
        public override string ToString()
        {
            return Bone != null ? Bone.name : "--null--";
        }
        /// <summary>
        /// Gives BaseScale times Scale, with each axis except Axis also times UniformScale, divided
        /// by the parent's UniformScale when the parent is scale-linked. Example: base (1,1,1),
        /// Scale 2, UniformScale 3, linked parent 1.5, Axis 1 gives (4,2,4).
        /// </summary>
        internal void ApplyScale()
        {
            Vector3 Pos = BaseScale * Scale;
            float superScale = UniformScale;
            if (Parent != null)
            {
                if (Parent.IsScaleLinked)
                {
                    superScale /= Parent.UniformScale;
                }
                // Divides the current localPosition, leaving out the parent's Axis, so the
                // division happens again every time ApplyScale runs.
                if (KeepPosition)
                {
                    Vector3 vector = Bone.localPosition;
                    for (int i = 0; i < 3; i++)
                    {
                        if (i != Parent.Axis)
                        {
                            vector[i] /= Parent.UniformScale;
                        }
                    }
                    Bone.localPosition = vector;
                }
            }
            for (int i = 0; i < 3; i++)
            {
                if (i != Axis)
                {
                    Pos[i] *= superScale;
                }
            }
            Bone.localScale = Pos;
        }
        /// <summary>
        /// Holds a start and target pair of local position and rotation, used by the BoneChain pose
        /// methods.
        /// </summary>
        internal class BonePose
        {
            internal Vector3    StartPosition, TargetPosition;
            internal Quaternion StartRotation, TargetRotation;
            internal void CaptureTarget(Transform tr)
            {
                TargetPosition = tr.localPosition;
                TargetRotation = tr.localRotation;
            }
            internal void CommitStart()
            {
                StartPosition = TargetPosition;
                StartRotation = TargetRotation;
            }
            internal void Recapture(Transform tr)
            {
                CommitStart();
                CaptureTarget(tr);
            }
            internal void Interpolate(Transform tr, float time)
            {
                tr.localPosition = Vector3.Lerp(StartPosition, TargetPosition, time);
                tr.localRotation = Quaternion.Lerp(StartRotation, TargetRotation, time);
            }
        }
    }
}
