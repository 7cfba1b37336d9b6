/*
 * Oscillates the local rotation around its starting pose, with each Euler axis following its own
 * sine of the time since enabling, scaled by speed, shifted by offset and bounded by m_MaxRotation
 * degrees.
 */
using UnityEngine;

public class WobbleRotation : MonoBehaviour {
  public Vector3 m_Speed = new Vector3(0.3f, 1, 0.5f);
  public Vector3 m_MaxRotation = new Vector3(30, 10, 3);
  public Vector3 m_Offset = new Vector3(0, 0, 0);

  Quaternion FirstRotation = Quaternion.identity;
  double FirstTime;

  void Start() {
    // Captured once in Start, so re-enabling restarts the phase but keeps the original pose.
    FirstRotation = transform.localRotation;
  }

  void OnEnable() {
    FirstTime = Helpers.GameTime;
  }

  void Update() {
    Vector3 Rotation = new Vector3();
    float Angle = (float) (Helpers.GameTime - FirstTime);
    for (int Axis=0; Axis<3; Axis++)
      Rotation[Axis] = Mathf.Sin(Angle*m_Speed[Axis] + m_Offset[Axis])*m_MaxRotation[Axis];
    transform.localRotation = Quaternion.Euler(Rotation)*FirstRotation;
  }
}
