/// <summary>
/// A player's mood (AiController.Mood). It is only saved and restored with a match (one signed
/// byte in Draw2's match data); no code sets a value other than the starting one.
/// </summary>
internal enum PlayerMood : sbyte
{
	Neutral = 0
}
