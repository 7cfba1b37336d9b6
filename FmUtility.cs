/*
 * Holds two frame-rate estimators: FrequencyMeter counts Update calls over a time window and
 * publishes calls per second when the window closes, while RateBuffer keeps a ring of recent frame
 * times and inverts their mean.
 */
using System;

public struct FrequencyMeter {
  public float Interval;
  float Rate;
  float Timer;
  int FrameCount;
  bool bRateUpdatedLastFrame;

  public FrequencyMeter (float valInterval = 1.5f) {
    Interval = valInterval;
    Timer = Rate = 0;
    FrameCount = 0;
    bRateUpdatedLastFrame = false;
  }

	public float GetFrequency() {
    return Rate;
  }

  public bool HasNewSample() {
    return bRateUpdatedLastFrame;
  }
  
  /// <summary>
  /// Returns true only on the call that closes a window, for example when the timer reaches 1.5 s
  /// after 90 calls, giving a rate of 90 / 1.5 = 60.
  /// </summary>
  public bool Update(float DeltaTime) {
    Timer += DeltaTime;
    FrameCount ++;
    if (Timer >= Interval) {
      Rate = FrameCount / Timer;
      Timer = 0;
      FrameCount = 0;
      bRateUpdatedLastFrame = true;
      return true;
    }
    bRateUpdatedLastFrame = false;
    return false;
  }
}

public struct RateBuffer {
  int CurIdx;
  Single[] Fifo; 
  
  /// <summary>
  /// Must run before Update or GetRate, both of which index Fifo.
  /// </summary>
  public void Allocate(int NumFifoElements = 10) { 
    Fifo = new Single[NumFifoElements];
    CurIdx = 0;
  }

  public Single GetRate() {
    Single s = 0;
    for (int i=0; i<Fifo.Length; i++) 
      s += Fifo[i];
    return Fifo.Length / s;
  }
  
  public void Update(float DeltaTime) {
    Fifo[CurIdx++] = DeltaTime;
    if (CurIdx >= Fifo.Length)
      CurIdx = 0;     
  }
}
