// The attached input devices, in the order of CGameSys.m_pAttachedInput: the mouse, two keyboard
// layouts ("Keys1", "Keys2") and four joysticks ("Joy1".."Joy4", values 3 to 6).
public enum gu {
    fue = 0,    // mouse
    fuf = 1,    // keyboard layout 1
    fug = 2,    // keyboard layout 2
    fuh = 3     // first joystick
}
