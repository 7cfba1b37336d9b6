/*
 * Derives center and rear channels from the front left and right of interleaved multichannel audio
 * in Unity's filter callback, choosing the slot layout by channel count; buffers with fewer than
 * four channels pass through unchanged.
 */
using UnityEngine;

public class CDspStereoUpmix : MonoBehaviour {
  public float m_GlobalScale  = 0.9f;
  public float m_BackScale    = 0.9f;
  public float m_CenterScale  = 0.5f;
  public float m_BassScale    = 0.5f;
  public float m_StereoScale  = 1.0f;
  
  void OnAudioFilterRead(float[] Data, int ChannelCount) {
    if (ChannelCount >= 6) {
      // 6 channel audio
      for (int i=0; i<Data.Length; i+=ChannelCount){
        // The fronts are scaled first so the derived channels inherit m_GlobalScale: with the
        // defaults, left 1.0 and right 0.5 become 0.9 and 0.45, giving center 0.675 and rears 0.81
        // and 0.405.
        Data[i] *= m_GlobalScale;
        Data[i+1] *= m_GlobalScale;
        // avg left and right over center channel
        Data[i+2] = (Data[i] + Data[i+1])*m_CenterScale;
        Data[i+4] = Data[i]*m_BackScale;
        Data[i+5] = Data[i+1]*m_BackScale;
      }
    } else if (ChannelCount >= 5) {
      // 5 channel audio
      for (int i=0; i<Data.Length; i+=ChannelCount){
        Data[i] *= m_GlobalScale;
        Data[i+1] *= m_GlobalScale;
        Data[i+2] = (Data[i] + Data[i+1])*m_CenterScale;
        Data[i+3] = Data[i]*m_BackScale;
        Data[i+4] = Data[i+1]*m_BackScale;
      }
    } else if (ChannelCount >= 4) {
      // 4 channel audio
      for (int i=0; i<Data.Length; i+=ChannelCount){
        Data[i] *= m_GlobalScale;
        Data[i+1] *= m_GlobalScale;
        Data[i+2] = Data[i]*m_BackScale;
        Data[i+3] = Data[i+1]*m_BackScale;
      }
    }
  }
}
