// Keyboard hook, created once the game is up and disposed on quit. It keeps the system from acting
// on keys the game binds (a Windows key is a default button). The stand-in engine has no system
// shortcuts to hold back, so the hook records its mode while it is installed.
public class hs : System.IDisposable {
    public enum a {
        guw
    }
    public static hs Current;
    public hs.a Mode;
    public hs(hs.a mode) {
        Mode = mode;
        Current = this;
    }
    public void Dispose() {
        if (Current == this) {
            Current = null;
        }
    }
}
