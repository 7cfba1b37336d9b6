using UnityEngine;

// Forwards the camera's pre-render event to the current game system.
public class CUnityEventRedirect : MonoBehaviour {
  /// <summary>
  /// Called by Unity on a camera's object before it renders; CGameSys.m_pCurrent must be set by
  /// then.
  /// </summary>
  void OnPreRender() {
    CGameSys.m_pCurrent.OnPreRender();
  }
}
