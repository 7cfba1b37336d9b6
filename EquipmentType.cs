/// <summary>
/// The 21 pieces of equipment of the coach centre (CCoachCenter.m_Equipment[i].m_Type = i).
/// dep (0) is checked first by CoachRoster.FirstActiveFlag, then dem..dfr; bas is "no
/// requirement".
/// </summary>
internal enum EquipmentType : sbyte
{
	bas = -1,
	dep = 0,
	dem = 1,
	dfr = 20
}
