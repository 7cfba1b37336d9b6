/// <summary>Camera choice of the "Camera" setting (CGameTe.CameraController), 0 to 7.</summary>
internal enum CameraMode
{
	beo, bep, beq, ber, Top, bet, beu, bev
}
