/// <summary>
/// A music slot: index into CGameSys.m_pMusicFile, whose lists are read from the Music.ini sections
/// named by CGameSys.m_pMusicMask (Game, Win, Lost, Menu, Menu_Ingame, then the game's MatchEnd).
/// Menu scripts name slots by number ("ForceMusic n").
/// </summary>
public enum MusicId
{
	ht		= -2,	// a menu that sets no music of its own (Menu.ian without ForceMusic)
	bas		= -1,	// no music: nothing is played or replayed for it (CGameSys.InitSound, ProcessFrameInput); m_CurrentMusic's value at the start
	fvf		= 0,	// "Game": the in-game music, back after leaving the in-game menus
	Win		= 1,	// "Win": the music played for a won match or tournament
	Menu	= 3,	// "Menu": the menu music, what a menu without ForceMusic plays (MenuSystem.OpenMenu)
	fvj		= 4,	// "Menu_Ingame": the music of the in-game menus
}
