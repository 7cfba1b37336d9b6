/// <summary>Bits for play styles and conditions (AiController.fmn = 1 &lt;&lt; style).</summary>
[System.Flags]
internal enum Conditions { ebx = 4, Fast = 16, ecf = 32, Hard = 64, Injured = 512 }
