// How MenuSystem.WaitForInputCoroutine captures a key. Mode 0 stores the held modifier with the
// key and ignores modifier keys alone.
public enum WaitMode {
    hgb = 1,    // a plain key: modifier keys are taken as keys, nothing is added to the name
    glc = 2     // also accepts the key bound to the menu slot (hq.glc)
}
