// The loops LoopTracker watches; the values index its tables ("LoopGame", "LoopGuiRender",
// "LoopGuiProcess", "LoopInit", "LoopTour").
public enum @in { hqr = 0, hqi = 1, hqj = 2, hqk = 3, hqs = 4 }
