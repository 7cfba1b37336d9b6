/// <summary>
/// HUD information state sent by CourtScene.SendHudState (written as the number "[Intern]HudInfo"
/// for the Hud menu). bay/baz and bbd/bbe are set and match point for either side, bbo none.
/// </summary>
internal enum BallState
{
	bay, baz, bba, bbb, bbc, bbd, bbe, bbf, bbg, bbh, bbi, bbj, bbk, bbl, bbm, bbn, bbo
}
