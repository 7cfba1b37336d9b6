// Source of the demo played back (CGameSys.m_DemoStreaming): a file read to its end, or a live
// stream whose end only means the next frames have not arrived yet.
public enum StreamingMode {
    File = 0,
    Live = 1
}
