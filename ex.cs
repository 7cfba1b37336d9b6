/// <summary>A coaching slot of a player in a match (AiController.Limits index): dux is the XP boost
/// slot, whose setting is named "XpBoost"; duy means none.</summary>
internal enum ex { duy = -1, dux = 0 }
