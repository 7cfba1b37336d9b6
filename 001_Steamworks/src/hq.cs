// The 72 hotkey slots of section [Keys0], named by InputBuffer.gog (defaults in InputBuffer.goh).
public enum hq {
    glc = 2     // "Menu": opens the menu, cancels an edit or a key capture
}
