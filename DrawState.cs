/// <summary>
/// The draw-sheet view's state (Draw2.LoadView): which event, sex, tour and round is shown, and
/// the preference section the view writes its cells to.
/// </summary>
internal class DrawState
{
	internal DrawMode Mode;
	internal IniFile.IniSection Data;
	internal int TrnNum;
	internal int Sex;
	internal TourType Tour;
	internal bool Qualif;
	internal int NbScrollRound;
	internal int NbRound;
	internal int Scroll;
	internal int BPP;
	internal int BestSeed;
	internal int SubDraw;
	internal int NbDrawPage;
	internal int TrueNbDrawPage;
	internal int YeGrPartNum;
	internal Draw2.CategoryKind CatType;
	internal Draw2.Bracket BnkAcce;
	internal Draw2.PairRecord[] Records;
}
