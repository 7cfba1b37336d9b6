/// <summary>
/// Index into Menu.ActiveItems and Menu.SubMenus: which item of a menu a selection or activation
/// works on. gwl (None) means no slot.
/// </summary>
public enum ActivationSlot
{
    gwl = -1,       // none
    gwm = 0,        // the selected item
    gwn = 1,        // the item being drawn or entered (the pointer's target)
    gwo = 2,        // the item under the mouse
    gwp = 3,        // the menu's back item
    gwq = 4,        // the item pressed with the mouse
    None = gwl,
    Pointer = gwn,
    Hover = gwo,
    Press = gwq
}
