/// <summary>
/// A sound effect played by CGameSys.PlaySoundEffect: 0 to 3 are Sound01 to Sound04 of the "Menu"
/// section of Sound.ini; from 4 on, n is Sound(n-3) of the "SoundFxAc" section (the menu scripts'
/// sound numbers and the game's cues).
/// </summary>
public enum SoundEffect
{
	bas		= -1,	// none
	fup		= 0,	// enter a submenu
	fuq,
	fur,
	fus,
	// The game's cues. 4 to 11 are shifted by the court's base sound; 13 to 16 and 49 to 51 are
	// crowd sounds (played at the crowd volume); 52 and up are grunts.
	ua		= 4,	// ball bounce, slow
	ub		= 5,	// ball bounce, medium
	uc		= 6,	// ball bounce, fast
	ud		= 7,
	ue		= 8,
	uj		= 13,	// applause, four levels
	uk		= 14,
	ul		= 15,
	um		= 16,
	vn		= 43,	// end of a set (the set statistics follow)
	vo		= 44,
	vu		= 50,
	vv		= 51,
	vy		= 54,	// ball bounce: replaced by ua, ub or uc after the ball's speed
	// No number in the code for these two: CourtInit (end of the game's init) plays the menus'
	// first sound; bix (an online match gets ready) is SoundFxAc Sound28.
	CourtInit	= fup,
	bix		= 31,
}
