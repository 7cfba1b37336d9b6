/// <summary>
/// Screen layout of a menu, an index into CustomGui.m_ScreenConfig: hle 4:3 (the default), hlf
/// 16:9 (WideScreen), hlg fitted to the screen height (FitScreen). yx is "no layout yet", so the
/// next UpdateMenuLayout always applies one.
/// </summary>
public enum MenuLayer
{
    hle = 0,
    hlf = 1,
    hlg = 2,
    yx = 3
}
