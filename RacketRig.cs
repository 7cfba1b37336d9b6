/*
 * RacketRig loads a rig, wraps its Animator in an AnimatorPlayer under a per-instance override
 * controller, and Bind maps each rig node to the same-named node of an AiController. Update moves
 * Progress between 0 and 1 according to the state, then pulls the user's bones toward the rig. It
 * blends local rotations by Progress, can twist the pelvis, restores both thigh world poses,
 * copies the racket bone's local position, and blends node 1's local position one axis at a time.
 * Update with a state other than none needs Bind first, since it reads baseBones and
 * impactModelUser.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
internal partial class RacketRig : BoneChain
{
    internal readonly AnimatorPlayer Animator;
    internal readonly AnimatorOverrideController OverrideController;
    internal RacketState fdi;
    private readonly string resPath;
    private BoneNode[] baseBones;
    private AiController impactModelUser;
    internal BoneNode PivotBone;
    internal BoneNode TwistBone;
    internal float Progress;
    internal RacketRig(string path, SceneObject.MaterialMode et = SceneObject.MaterialMode.hs)
    {
        // Uses the default isnp false, so the nodes have no BonePose.
        this.Build(path, et);
        this.resPath = path;
        this.Animator = new AnimatorPlayer(this.Root);
        // Wraps the existing controller and puts the wrapper in its place, so clip overrides apply
        // to this instance only.
        this.OverrideController = new AnimatorOverrideController(this.Animator.Animator.runtimeAnimatorController);
        this.Animator.Animator.runtimeAnimatorController = this.OverrideController;
        this.ResetAnimator();
    }
    internal void ResetAnimator()
    {
        this.fdi = RacketState.none;
        this.Animator.ctp = ActionId.None;
    }
    /// <summary>
    /// baseBones is allocated once and reused when the rig is bound to another user.
    /// </summary>
    internal void Bind(AiController user)
    {
        if (this.baseBones == null)
        {
            this.baseBones = new BoneNode[this.Nodes.Length];
        }
        this.Root.name = user.Root.name + '.' + this.resPath;
        this.impactModelUser = user;
        this.PivotBone = (this.TwistBone = null);
        for (int i = 0; i < this.Nodes.Length; i++)
        {
            BoneNode bone = this.Nodes[i];
            var name   = bone.Bone.name;
            this.baseBones[i] = null;
            // The root maps to the user's root whatever its name. The other nodes need an exact,
            // case-sensitive name match, and the first one found is used.
            if (i == 0)
            {
                BoneNode bone2    = user.Nodes[0];
                this.baseBones[i] = bone2;
                bone.Bone.localScale = bone2.Bone.localScale;
            }
            else
            {
                for (int j = 0; j < user.Nodes.Length; j++)
                {
                    BoneNode bone3 = user.Nodes[j];
                    if (bone3.Bone.name == name)
                    {
                        this.baseBones[i] = bone3;
                        bone.Bone.localScale = bone3.Bone.localScale;
                        break;
                    }
                }
            }
            if (this.baseBones[i] == user.BoneRacket)
            {
                this.PivotBone = bone;
            }
            else
            {
                if (this.baseBones[i] == user.BonePelvis)
                {
                    this.TwistBone = bone;
                }
            }
            Assert.Check(this.baseBones[i] != null, "Can't find base bone!");
        }
        if (this.PivotBone == null)
        {
            Debug.LogWarningFormat("Can't find Racket Bone in {0}", this.resPath);
        }
    }
    internal void SetState(RacketState sbs)
    {
        this.fdi = sbs;
    }
    /// <summary>
    /// Blend adds deltaTime/0.075 each frame, so a full sweep takes 0.075 s; at 60 fps that is
    /// about 0.22 per frame, reaching 1 in five frames. Locked matches no case, so Progress stays
    /// where it is. When Follow reaches 0 it returns before applying anything, and bBreak also
    /// skips applying.
    /// </summary>
    internal void Update(bool bBreak = false)
    {
        switch (this.fdi)
        {
            case RacketState.none:
                return;
            case RacketState.Blend:
                this.Progress += Time.deltaTime / 0.075f;
                if (this.Progress >= 1f)
                {
                    this.Progress = 1f;
                    this.fdi = RacketState.Locked;
                }
                break;
            case RacketState.Follow:
                this.Progress -= Time.deltaTime / 0.075f;
                if (this.Progress <= 0f)
                {
                    this.Progress = 0f;
                    this.fdi = RacketState.none;
                    this.Animator.ctp = ActionId.None;
                    return;
                }
                break;
        }
        if (bBreak)
        {
            return;
        }
        // The thigh world poses are saved before their ancestors are blended, then restored below
        // so the blend leaves them where they were.
        Vector3 fp_pos = this.impactModelUser.BoneThighL.Bone.position;
        Vector3 mb_pos = this.impactModelUser.BoneThighR.Bone.position;
        Quaternion fp_rotation = this.impactModelUser.BoneThighL.Bone.rotation;
        Quaternion mb_rotation = this.impactModelUser.BoneThighR.Bone.rotation;
        // The pelvis rotation is saved before the loop, which may overwrite it, so the twist
        // starts from the user's own pose.
        Quaternion base_rksRb_rotation = this.impactModelUser.BonePelvis.Bone.localRotation;
        for (int i = 1; i < this.Nodes.Length; i++)
        {
            BoneNode bone = this.baseBones[i];
            if (bone != null)
            {
                // With Progress 0 the user's rotation is kept; with 1 the rig's rotation is
                // copied.
                bone.Bone.localRotation = Quaternion.Lerp(bone.Bone.localRotation, this.Nodes[i].Bone.localRotation, this.Progress);
            }
        }
        if (this.impactModelUser.Heading)
        {
            // The twist is a quarter of Progress scaled by SlowFactor. TwistBone is assumed non-null
            // whenever Heading is set.
            float   t   = Progress * this.impactModelUser.SlowFactor * 0.25f;
            this.impactModelUser.BonePelvis.Bone.localRotation = Quaternion.Lerp(base_rksRb_rotation, this.TwistBone.Bone.localRotation, t);
        }
        this.impactModelUser.BoneThighL.Bone.position   = fp_pos;
        this.impactModelUser.BoneThighR.Bone.position   = mb_pos;
        this.impactModelUser.BoneThighL.Bone.rotation   = fp_rotation;
        this.impactModelUser.BoneThighR.Bone.rotation   = mb_rotation;
        if (this.PivotBone != null)
        {
            this.impactModelUser.BoneRacket.Bone.localPosition = this.PivotBone.Bone.localPosition;
        }
        BoneNode bone2 = this.baseBones[1];
        BoneNode bone3 = this.Nodes[1];
        Vector3 baseLp = bone2.Bone.localPosition;
        Vector3 curLp  = bone3.Bone.localPosition;
        // Height follows the rig only for actions from Smash_R onward or when the rig's node is
        // higher.
        if (this.impactModelUser.Timeline.Action >= ActionId.Smash_R || curLp.y > baseLp.y)
        {
            baseLp.y = Mathf.Lerp(baseLp.y, curLp.y, this.Progress);
        }
        // -1000 marks no aim. Otherwise the factor shrinks as AimTimer grows and reaches 0 once
        // AimTimer*m_SecondByFrame is at least 1/6. With Progress 1 and a product of 0.1 it is
        // 0.4.
        if (this.impactModelUser.AimTimer != -1000)
        {
            float lerpFactor = Progress * Mathf.Clamp01(1f - this.impactModelUser.AimTimer * CGameSys.m_SecondByFrame * 6f);
            baseLp.x = Mathf.Lerp(baseLp.x, curLp.x, lerpFactor);
            baseLp.z = Mathf.Lerp(baseLp.z, curLp.z, lerpFactor);
        }
        else
        {
            baseLp.x = Mathf.Lerp(baseLp.x, curLp.x, Progress);
            baseLp.z = Mathf.Lerp(baseLp.z, curLp.z, Progress);
        }
        bone2.Bone.localPosition = baseLp;
    }
}
