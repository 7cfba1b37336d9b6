// State of the menu layer (CGameSys.m_Menu). Values <= 0 mean no menu is being processed;
// -2 (no value name) is set when the menus are not to be initialised at all.
public enum hb {
    fvl = -1,   // menus not initialised yet (ShowMenuPage initialises them first)
    hha = 0,    // menus closed
    hhc = 1     // menus open and processed each frame
}
