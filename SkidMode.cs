/// <summary>The sign of a shot's skid.</summary>
internal enum SkidMode { Random = 0, Positive = 1, Negative = 2 }
