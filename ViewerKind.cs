/// <summary>Replay viewer setting (CGameTe.ButtonBinding14): bey always frames the whole court, bex during the serve.</summary>
internal enum ViewerKind
{
	Off = 0,
	bex = 1,
	bey = 2
}
