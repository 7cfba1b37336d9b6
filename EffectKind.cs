/// <summary>A maneuver started by AiController.ApplyManeuver.</summary>
internal enum EffectKind { cvw = 0, cvx = 1, Reposition = 1, cvy = 2, cvz = 3, cwa = 4, cwb = 5, ServeHit = 5 }
