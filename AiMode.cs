/// <summary>The computer's positioning mode.</summary>
internal enum AiMode { None = 0, tz = 0, cyn = 1, cyo = 2, cyp = 3, cyq = 4 }
