/// <summary>What a stamina cost is paid for.</summary>
internal enum CostKind { Normal = 0, Special = 1, Stamina = 2, Running = 3, Sprint = 4, Steering = 5 }
