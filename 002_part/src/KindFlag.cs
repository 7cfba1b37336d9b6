/// <summary>A planned approach of the computer (AiController.fms).</summary>
internal enum KindFlag { None = 0, cyv = 1, Short = 2, Wide = 3 }
