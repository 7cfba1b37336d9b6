public partial class CCoachCenter
{
	public partial class CEquipement
	{
		internal EquipmentType m_Type;

		internal EquipmentType m_Require;

		/// <summary>The "on" object under its serialized-style name (WorldTourHandler reads it).</summary>
		internal UnityEngine.GameObject m_On => OnObject;
	}

	/// <summary>CGameTe.OnGameReady calls this after a resolution change: the FOV follows the new aspect.</summary>
	internal void OnCoachCenterUpdate() { UpdateCameraFov(); }

}
