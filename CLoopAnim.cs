/*
 * Each frame, replays Cycle's state from the start once it nearly finishes.
 */
using UnityEngine;

public class CLoopAnim : MonoBehaviour
{
	internal AnimatorPlayer Cycle;
	void Update ()
	{
		if (Cycle.GetStateTime (true) > 0.999f) {
			Cycle.PlayImmediate (Cycle.ctp, 0, 0);
		}
	}
}
