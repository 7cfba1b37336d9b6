// The loops LoopTracker watches; the values index its tables ("LoopGame", "LoopGuiRender",
// "LoopGuiProcess", "LoopInit", "LoopTour").
public enum @in { hqi = 1, hqj = 2, hqk = 3 }
