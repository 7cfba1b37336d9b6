/// <summary>How a player reached the ball (AiController.fkq).</summary>
internal enum FallMode { None = 0, czc = 0, czd = 1, Lunge = 1, cze = 2, Stretch = 2 }
