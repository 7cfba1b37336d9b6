/*
 * Animator player for the Bip01 rig that also finds the left and right clavicle transforms.
 */
using UnityEngine;

class ArmAnimator : AnimatorPlayer
{
	internal Transform[] Hands = new Transform[2];

	internal ArmAnimator(GameObject a) : base(a)
	{
		this.Hands[0] = a.transform.Find("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Neck/Bip01 L Clavicle/");
		this.Hands[1] = a.transform.Find("Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Neck/Bip01 R Clavicle/");
	}

}
