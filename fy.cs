/// <summary>The outfit slot an animation takes its clip set from (AiController.ShotAnimation.bsl, an
/// index of Player.CurrentOutfit); eft (255) means none, the slot-1 outfit is used instead.</summary>
internal enum fy : byte
{
	eex = 0, eey, eez, efa, efb, efc, efd, efe, eff, efg, efh, efi, efj, efk, efl, efm, efn, efo, efp, efq, efr,
	eft = 255
}
