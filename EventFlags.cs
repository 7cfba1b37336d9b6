/// <summary>A player's play style: an index of AiController.BaseCosts/CostScales (9 styles).</summary>
internal enum EventFlags
{
	AllCourt = 0, Baseline = 1, ebm = 2, Defensive = 2, Counter = 3, Aggressive = 4, ebr = 5, Flat = 5, Heavy = 6,
	ebu = 7, Loop = 7, Quick = 8
}
