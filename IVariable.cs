/// <summary>
/// A named menu-script variable: the base of NumberVariable (local "def name value") and
/// EntryVariable (persistent "$name", kept in a settings entry).
/// </summary>
public class IVariable
{
    public string Name;
}
