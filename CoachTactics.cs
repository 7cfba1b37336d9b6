/// <summary>Tactic style of a coached player's tactic slot (TacticChoice.Style), saved as a byte.</summary>
internal enum dz : byte
{
	dfi = 0, dfj = 1, dfk = 2, dfl = 3, dfm = 4, dfn = 5, dfo = 6, dfp = 7, dfq = 8, dfr = 9, dfs = 10
}

/// <summary>Placement of a tactic slot (TacticChoice.Placement).</summary>
internal enum ea : byte
{
	dft = 0, dfu = 1, dfv = 2, dfw = 3
}

/// <summary>Intensity of a tactic slot (TacticChoice.Intensity).</summary>
internal enum eb : byte
{
	dfx = 0, dfy = 1, dfz = 2
}

/// <summary>Statistics column: bag this match (0), dgi the totals (1); bas writes none.</summary>
internal enum ed : sbyte
{
	bas = -1,
	bag = 0,
	dgi = 1
}

/// <summary>Outcome of a coach plan (CoachPlan.Result), saved as a byte.</summary>
internal enum ei : byte
{
	None = 0
}

/// <summary>Gravity of a coached player's injury; dgc is none.</summary>
internal enum InjurySeverity : byte
{
	dgc = 0,
	Minor = 1,
	Major = 2
}

/// <summary>How an injured coached player leaves an event.</summary>
internal enum ForfeitKind : byte
{
	None = 0,
	Withdrawal = 1
}
