/// <summary>How much of the draws Draw2.UpdateDraws refreshes: Full recounts every bracket.</summary>
internal enum UpdateKind
{
	Full
}
