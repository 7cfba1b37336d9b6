/// <summary>
/// A music slot: index into CGameSys.m_pMusicFile, whose lists are read from the Music.ini sections
/// named by CGameSys.m_pMusicMask (default: Game, Win, Lost, Menu, Menu_Ingame). Menu scripts name
/// slots by number ("ForceMusic n").
/// </summary>
public enum MusicId
{
	ht		= -2,	// a menu that sets no music of its own
	bas		= 3,		// "Menu": the menu music, what a menu without ForceMusic plays (MenuSystem.OpenMenu)
	fvf		= 0,	// "Game": the in-game music, back after leaving the in-game menus
	Win		= 1,	// "Win": the music played for a won match or tournament
	fvj		= 4,	// "Menu_Ingame": the music of the in-game menus
}
