/*
 * Switches the scene between a coach center view and the regular game view. Start registers this
 * component as the shared coach center and ball controller description, adds disabled menu objects
 * to equipment, measures the camera's base focal length and then calls Set. Set and Deactivate
 * form a pair: Set saves the quality level and shadow distance, hides the game camera and audio
 * and restores any saved skybox, while Deactivate reverses these and swaps in the 2D court skybox.
 * Equipment on/off state always comes from the first coach roster's flags.
 */
using System;
using UnityEngine;

public partial class CCoachCenter : CStadiumDesc
{
	private void Start()
	{
		CGameTe.MainGame.BallController.Desc = (CGame.CoachCenter = this);
		CGameTe.MainGame.SetCameraMode(-1);
		this.coachCamera = this.m_Extra.GetComponentInChildren<Camera>();
		// Focal length for a unit-wide frame from the vertical field of view, in degrees converted
		// to radians; a 60° view gives 0.5 / tan(30°) ≈ 0.866. Set calls UpdateCameraFov, which
		// needs this value, so it must be computed before Set.
		this.baseFocalLength = 0.5f / Mathf.Tan(this.coachCamera.fieldOfView * 0.5f * 0.0174532924f);
		for (int i = 0; i < this.m_Equipment.Length; i++)
		{
			CCoachCenter.CEquipement cequipement = this.m_Equipment[i];
			if (cequipement.OnObject != null)
			{
				C3dMenuObject c3dMenuObject = cequipement.OnObject.AddComponent<C3dMenuObject>();
				c3dMenuObject.enabled = false;
			}
		}
		this.Set();
	}

	private void OnDestroy()
	{
		if (CGame.CoachCenter == this)
		{
			CGame.CoachCenter = null;
		}
	}

	internal void Set()
	{
		this.savedQualityLevel = QualitySettings.GetQualityLevel();
		this.savedShadowDistance = QualitySettings.shadowDistance;
		CGameTe.ActiveCamera.ActiveCamera.enabled = (CGameTe.GameAudioListener.enabled = false);
		QualitySettings.shadowDistance = 1000f;
		base.gameObject.SetActive(true);
		this.m_Extra.SetActive(true);
		CGameTe.MainGame.SetFrame(-1, true);
		MenuSystem.CanShowGui = false;
		CGameTe.eur = CGameTe.TeamKind.eqn;
		this.UpdateEquipmentVisibility();
		this.UpdateCameraFov();
		if (this.savedSkybox != null)
		{
			RenderSettings.skybox = this.savedSkybox;
		}
		DynamicGI.UpdateEnvironment();
	}

	internal void Deactivate()
	{
		CGameTe.ActiveCamera.ActiveCamera.enabled = (CGameTe.GameAudioListener.enabled = true);
		// The saved shadow distance is put back only when the quality level still matches the one
		// saved in Set; otherwise the current level's value stays.
		if (QualitySettings.GetQualityLevel() == this.savedQualityLevel)
		{
			QualitySettings.shadowDistance = this.savedShadowDistance;
		}
		base.gameObject.SetActive(false);
		this.m_Extra.SetActive(false);
		CGameTe.MainGame.SetFrame(-111, true);
		if (this.m_SkyboxMaterialFor2dCourt != null)
		{
			// Kept so the next Set can put the regular skybox back.
			this.savedSkybox = RenderSettings.skybox;
			RenderSettings.skybox = this.m_SkyboxMaterialFor2dCourt;
			DynamicGI.UpdateEnvironment();
		}
	}

	internal void UpdateEquipmentVisibility()
	{
		CoachRoster coachRoster = CGame.WorldTour.Coaches[0];
		for (int i = 0; i < this.m_Equipment.Length; i++)
		{
			CCoachCenter.CEquipement cequipement = this.m_Equipment[i];
			bool flag = coachRoster.HasFlag(cequipement.m_Type);
			if (cequipement.OnObject != null)
			{
				cequipement.OnObject.SetActive(flag);
			}
			if (cequipement.m_Off != null)
			{
				cequipement.m_Off.SetActive(!flag);
			}
		}
	}

	internal void UpdateCameraFov()
	{
		// Screens narrower than 16:9 shorten the focal length to keep the horizontal view. At 4:3
		// the factor is 0.75, so 0.866 becomes about 0.65, and 114.59156 (two times degrees per
		// radian) × atan(0.5 / 0.65) gives about 75°.
		float num = this.baseFocalLength * Mathf.Min(1f, this.coachCamera.aspect / 1.7777778f);
		this.coachCamera.fieldOfView = 114.59156f * Mathf.Atan(0.5f / num);
	}

	internal void WriteEquipmentState(IniFile.IniSection section)
	{
		CoachRoster coachRoster = CGame.WorldTour.Coaches[0];
		for (int i = 0; i < this.m_Equipment.Length; i++)
		{
			CCoachCenter.CEquipement cequipement = this.m_Equipment[i];
			bool isOn = coachRoster.HasFlag(cequipement.m_Type);
			// An entry with no on-object (allowed, as in Start and UpdateEquipmentVisibility) has no
			// screen place.
			Vector3 vector = (cequipement.OnObject != null) ? CustomGui.WorldToScreen(cequipement.OnObject.transform.position, this.coachCamera) : Vector3.zero;
			// Keys look like "Equipment3", with "_x", "_y" and "_Req" suffixes for screen place
			// and requirement.
			string key = "Equipment" + ((int)cequipement.m_Type).ToString();
			section.SetBool(key, isOn, Helpers.Settings);
			section.SetDouble(key + "_x", (double)vector.x, Helpers.Settings);
			section.SetDouble(key + "_y", (double)vector.y, Helpers.Settings);
			section.SetDouble(key + "_Req", (double)((int)cequipement.m_Require), Helpers.Settings);
		}
	}

	[ContextMenu("Populate Equipment List")]
	private void PopulateEquipmentList()
	{
		// Resizes the list to 21 entries and keeps existing ones up to the old length. New entries
		// get a type equal to their index, and every entry's requirement is reset to bas.
		int num;
		if (this.m_Equipment == null)
		{
			num = 0;
			this.m_Equipment = new CCoachCenter.CEquipement[21];
		}
		else
		{
			num = this.m_Equipment.Length;
			if (this.m_Equipment.Length != 21)
			{
				Array.Resize<CCoachCenter.CEquipement>(ref this.m_Equipment, 21);
			}
		}
		for (int i = num; i < this.m_Equipment.Length; i++)
		{
			this.m_Equipment[i] = new CCoachCenter.CEquipement();
			this.m_Equipment[i].m_Type = (EquipmentType)i;
		}
		for (int j = 0; j < this.m_Equipment.Length; j++)
		{
			this.m_Equipment[j].m_Require = EquipmentType.bas;
		}
	}

	public Material m_SkyboxMaterialFor2dCourt;

	public CCoachCenter.CEquipement[] m_Equipment;

	private Camera coachCamera;

	private float savedShadowDistance;

	private float baseFocalLength;

	private int savedQualityLevel;

	private Material savedSkybox;

	[Serializable]
	public partial class CEquipement
	{
		public GameObject OnObject;

		public GameObject m_Off;
	}
}
