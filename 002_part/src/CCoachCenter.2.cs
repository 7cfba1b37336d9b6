public partial class CCoachCenter
{
	public partial class CEquipement
	{
		internal EquipmentType m_Type;

		internal EquipmentType m_Require;

		/// <summary>The "on" object under its serialized-style name (WorldTourHandler reads it).</summary>
		internal UnityEngine.GameObject m_On => OnObject;
	}
}
