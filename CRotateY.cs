using UnityEngine;

// use to spin object round its Y axis
public class CRotateY : MonoBehaviour
{
	public float m_DegreePerSecond;

	void Update()
	{
		Vector3 euler = transform.localEulerAngles;
		// Scaling by deltaTime keeps the spin rate independent of frame rate.
		euler.y += m_DegreePerSecond * Time.deltaTime;
		transform.localEulerAngles = euler;
	}
}
