/// <summary>Replay / demo mode of CGameTe (euc, eud): bdo is normal play.</summary>
internal enum ReplayKind
{
	None = -1,
	bdn, bdo, bdp, bdq, bdr, bds, bdt
}
