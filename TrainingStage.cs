// The talents kept in online play (OnlineState.bjs, read by AiController.ClearInvalidTalents): the
// value is a talent index. Master is 0, the one talent ClearInvalidTalents keeps.
internal enum TrainingStage
{
	Master, Pro, Junior, Club, Novice
}
