// Binding slots of an input device (je.bis), in the order of CGameSys.m_pKeyIniString:
// Up, Down, Left, Right, Button1..Button3; slot 7 is the menu button.
public enum InputAction {
    ftu,    // up
    ftv,    // down
    ftw,    // left
    ftx,    // right
    fty,    // button 1
    ftz,    // button 2
    fua     // button 3
}
