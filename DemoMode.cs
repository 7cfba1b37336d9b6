// What the match does with the demo file (CGameSys.m_DemoMode).
public enum DemoMode {
    bci = 0,        // no demo
    bcj = 1,        // recording
    Playback = 2,   // playing a demo back
    Finished = 3    // the demo played back has ended (CourtScene.EndDemo)
}
