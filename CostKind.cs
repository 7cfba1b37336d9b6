/// <summary>What a stamina cost is paid for: the index of the rate (AiController.Rates, 3 entries) it is scaled by.
/// 0 a shot, a serve or a steered step; 1 a special shot; 2 running (a per-step rate), also tested as Sprint.</summary>
internal enum CostKind { Normal = 0, Special = 1, Stamina = 0, Running = 2, Sprint = 2, Steering = 0 }
