/// <summary>How AiController.AdjustColor treats alpha: Base uses it as a mask, Return keeps it, Opaque ignores it.</summary>
internal enum ColorBlend { Base, Return, Opaque }
