/// <summary>The result of a MotionState step: still running, at its end, or moved on to the queued action.</summary>
internal enum ActionResult { ctr = 0, Running = 0, cts = 1, Finished = 1, ctt = 2, Looped = 2 }
