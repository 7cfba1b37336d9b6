/*
 * Recolours a player's outfit textures, turns saved profile data into the controller's working
 * skill arrays, and writes skills, form and a checksum back to settings. ApplyOutfit keeps two
 * caches across calls: Skins maps a texture name to its ini and two writable textures, and
 * Materials maps a material name to its "Custom-" clone. Load fills Gains and Stats from
 * Style.Skill, then runs UpdateSkillLevels with its last argument true and averages 100 minus each
 * active stat into fna. InitGameData assigns the per-player section foz, which UpdateSkillLevels,
 * UpdateCoachingDisplay and Reset later write into. WriteSkillsToSave stores per-group averages
 * together with the value from ComputeSkillChecksum.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

internal partial class AiController : BoneChain
{
	/// <summary>
	/// Returns false without touching anything when the dark-mode flag equals fht and none of the
	/// 14 outfit slots changed. Otherwise it swaps materials for cached clones, repaints every
	/// configured section and copies Style.Outfit into OutfitSlots. With a = -1 every section is
	/// painted. With any other value, only section a (counted from the last section) is painted,
	/// plus sections whose second tint number equals a, plus sections whose position falls inside
	/// the rectangle recorded for section a earlier in the same pass.
	/// </summary>
	internal bool ApplyOutfit (int a = -1)
	{
		if (GameMode.fyf != GameMode.MatchPhase.Custom && CGameSys.m_DemoMode != DemoMode.Playback) SaveOutfit ();
		int i;
		// The last three characters are dropped to get the settings section; for example, a
		// 10-character name keeps its first 7. A name of three or fewer characters is used whole.
		string str = AnimationState.Length > 3 ? AnimationState.Substring (0, AnimationState.Length - 3) : AnimationState;
		Game.DarkMode = Helpers.Settings.GetBool (str, "WhiteOutfit", false);
		if (fht == Game.DarkMode) {
			// The loop breaks at the first changed slot, so i reaches 14 only when every slot is
			// unchanged.
			for (i = 0; i < 14; i++) {
				if (IsOutfitChanged (Style.Outfit [i], i))
					break;
			}
			if (i == 14) return false;
		}
		// Stores the mode used for this paint, so the next call's early-exit test can compare
		// against it.
		fht = Game.DarkMode;
		FloatRect Scre = new FloatRect ();
		// Requires the Flags2 entry for this side, kq not equal to we, and bit 1 of Index set; it
		// enables the shoe comparison with the partner below.
		bool DoubleOutfit = Game.Flags2[Index & 1] && Game.kq != MatchPhase.we && (Index & 2) != 0;
		for (i = 0; i < Nodes.Length; i++) {
			BoneChain.BoneNode node = Nodes [i];
			// Scale and the linked flag are reset on every node, including nodes without
			// materials, before any recolouring.
			node.Bone.localScale = node.BaseScale;
			node.IsScaleLinked = false;
			if (node.Materials == null) continue;
			for (int m = 0; m < node.Materials.Length; m++) {
				Material NewMat, mat = node.Materials [m];
				// Materials already replaced by a clone are skipped, so repeated calls never clone
				// a clone.
				if (Helpers.MatchesAt (mat.name, "Custom-", 0))
					continue;
				Texture2D Tex = mat.GetTexture (Drawable.hyb[0]) as Texture2D;
				if (Tex == null) continue;
				SkinSet Inf = null;
				// The Skins cache is keyed by texture name and also stores null when the matching
				// .ini has no usable content. Each texture's config is therefore read only once,
				// even when it gives no recolouring.
				if (!Skins.TryGetValue (Tex.name, out Inf)) {
					string str2 = "Models/Textures/" + DataFile.EnsureExtension (Tex.name, ".ini");
					IniFile Fil = new IniFile (str2, true);
					if (Fil.Sections.NodeCount != 0) {
						// Portrait receives mip 0 of the original texture through CopyTexture and
						// is painted over later. Thumbnail is not copied from anything and only
						// gets the per-pixel metallic and smoothness colours.
						Inf = new SkinSet () {
							Portrait = new Texture2D (Tex.width, Tex.height, TextureFormat.RGBA32, true),
							Thumbnail = new Texture2D (Tex.width, Tex.height, TextureFormat.RGBA32, true),
							ColorSet = Fil
						};
						Graphics.CopyTexture (Tex, 0, 0, Inf.Portrait, 0, 0);
					}
					Skins.Add (Tex.name, Inf);
				}
				if (Inf != null) {
					// The clone is cached by material name, so every node using the same material
					// shares one clone and one pair of painted textures.
					if (!Materials.TryGetValue (mat.name, out NewMat)) {
						NewMat = new Material (mat);
						Materials.Add (mat.name, NewMat);
						NewMat.name = "Custom-" + mat.name;
						NewMat.SetTexture (Drawable.hyb[0], Inf.Portrait);
						NewMat.SetTexture ("_MetallicGlossMap", Inf.Thumbnail);
					}
					node.Materials [m] = NewMat;
					var Mod = node.Bone.GetComponent<Renderer> ();
					// Assigning the whole array is what gives the renderer the swapped entry,
					// because node.Materials is a separate array.
					if (Mod != null) Mod.materials = node.Materials;
				}
			}
		}
		float Hue1 = 0;
		float Sat1 = 1, Bri1 = 1, Min1 = 0;
		bool Invert1 = false;
		NamedTint TmpCol0 = new NamedTint ();
		NamedTint TmpCol1 = new NamedTint ();

		foreach (KeyValuePair<string, SkinSet> entry in Skins) {
			SkinSet inf = entry.Value;
			if (inf == null) continue;
			// Starts from IsUnlocked and then clears it, so a pending Apply from an earlier pass
			// is still carried out here.
			bool hasChanged = inf.IsUnlocked;

			Texture2D Tex = inf.Portrait;
			Texture2D EmpTex2 = inf.Thumbnail;
			IniFile ini = inf.ColorSet;
			IniFile.IniSection sec0 = ini.GetLastSection ();
			inf.IsUnlocked = false;

			// Sections are walked from the last to the first through Previous, so cntSect 0 is the
			// file's last section.
			for (int cntSect = 0; sec0 != null; cntSect++, sec0 = sec0.Previous as IniFile.IniSection) {
				string AlphaOther = sec0.GetString ("AlphaOther", null);
				Color color1 = new Color ();
				bool noDel = sec0.GetBool ("AlphaLeave");
				TmpCol0.Reset ();
				TmpCol1.Reset ();
				LoadOutfitSlot (sec0, ref TmpCol0);
				// AlphaOther names a second section whose tint is used for low-alpha pixels. Its
				// name is resolved with the first tint's number.
				if (AlphaOther != null && TryResolveVariant (out string sectName, ref TmpCol0.Num,
						AlphaOther, VariantMode.Base)) {
					Assert.Check (sectName.IndexOf ('\\') < 0, string.Empty);
					IniFile.IniSection AlphaSect = ini.GetSection (sectName);
					if (AlphaSect != null) {
						LoadOutfitSlot (AlphaSect, ref TmpCol1);
						// Hue is divided by 4096 and the other parts by PercentScale. Invert1 is
						// set whenever any part differs from the identity values 0, 1 and 1, or
						// the second tint is inverted.
						Hue1 = TmpCol1.Hue / 4096f;
						Sat1 = TmpCol1.Saturation / PercentScale;
						Bri1 = TmpCol1.Brightness / PercentScale;
						Min1 = TmpCol1.MinSat / PercentScale;
						Invert1 = Hue1 != 0 || Sat1 != 1 || Bri1 != 1 || TmpCol1.Invert;
						// Unless AlphaNeeded is set, having a second tint forces noDel. Pixels
						// with alpha below 0.5 then take the second tint instead of the first.
						if (!sec0.GetBool ("AlphaNeeded"))
							noDel = true;
						color1 = new Color (AlphaSect.GetFloat ("Metallic", 0), 0, 0, AlphaSect.GetFloat ("Smoothness", 1));
					} else {
						UnityEngine.Debug.LogFormat ("Warning: can't find AlphaOther Section '{0}' from '{1}' in '{2}'\n",
							AlphaOther, sec0.Name, ini.FilePath);
						// Clearing the name makes the pixel loop treat this section as having no
						// second tint.
						AlphaOther = null;
					}
				} else
					AlphaOther = null;
				// When both this player's and the partner's shoes have brightness below 48 (for
				// example 40 and 30), this player's brightness becomes 192. When the two tints
				// match on number, preset, invert and model and are close in every component, this
				// player's shoes are inverted.
				if (DoubleOutfit && sec0.Name == "Shoes") {
					NamedTint TmpCol2 = new NamedTint ();
					Game.Players [Index & 1].LoadOutfitSlot (sec0, ref TmpCol2);
					if (TmpCol0.Brightness < 48 && TmpCol2.Brightness < 48)
						TmpCol0.Brightness = 192;
					else if (TmpCol0.Num == TmpCol2.Num && TmpCol0.Preset == TmpCol2.Preset &&
							TmpCol0.Invert == TmpCol2.Invert && TmpCol0.Model == TmpCol2.Model &&
							Mathf.Abs (TmpCol0.Saturation - TmpCol2.Saturation) < 32 &&
							Mathf.Abs (TmpCol0.Brightness - TmpCol2.Brightness) < 64 &&
							Mathf.Abs (TmpCol0.MinSat - TmpCol2.MinSat) < 32 &&
							Mathf.Abs (TmpCol0.Hue - TmpCol2.Hue) < 32 &&
							Mathf.Abs (TmpCol0.MinSat - TmpCol2.MinSat) < 32)
						TmpCol0.Invert = true;
				}
				int x = sec0.GetInt ("PosX", 0);
				int y = sec0.GetInt ("PosY", 0);
				// This is the section filter for a single-section repaint (a != -1). Scre still
				// holds the rectangle of section a if that section was painted earlier in this
				// pass.
				if (a != -1 && cntSect != a &&
						TmpCol1.Num != a && !Scre.Contains (x, y))
					continue;
				// A section is skipped when neither tint changed and it has no DependOf section.
				// It is also skipped when its DependOf section's tint is unchanged.
				if (!IsOutfitChanged (TmpCol0))
					if (AlphaOther == null || !IsOutfitChanged (TmpCol1))
					{
						string str2 = sec0.GetString ("DependOf", null);
						if (str2 != null)
						{
							NamedTint dependTint = new NamedTint ();
							IniFile.IniSection sec1 = ini.GetSection (str2);
							LoadOutfitSlot (sec1, ref dependTint);
							if (!IsOutfitChanged (dependTint)) continue;
						}
						else
							continue;
					}
				bool Independant = sec0.GetBool ("IndependantModel");
				ushort Num = TmpCol0.Num;
				// IndependantModel makes Model + 1 the variant number to resolve, and the result
				// is written back to Model. For example, Model 2 resolves as 3 and is stored back
				// as 2 when unchanged. Otherwise the result replaces Num.
				if (Independant) Num = (ushort)(TmpCol0.Model + 1);
				TryResolveVariant (out string ModStr, ref Num,
					sec0.GetString ("Model", null), VariantMode.Return, ini, sec0);
				if (Independant)
					TmpCol0.Model = (byte)(Num - 1);
				else
					TmpCol0.Num = Num;
				// A resolved number of 0 leaves this section unpainted.
				if (TmpCol0.Num == 0) continue;
				float hue0 = TmpCol0.Hue / 4096f;
				float sat0 = TmpCol0.Saturation / PercentScale;
				float bri0 = TmpCol0.Brightness / PercentScale;
				float min0 = TmpCol0.MinSat / PercentScale;
				int num1 = TmpCol0.Num;
				string texName = sec0.GetString ("Texture", null);
				// The file number defaults to the tint number. A Texture key that resolves gives a
				// name whose characters after the first are parsed instead. With D2 padding, 7
				// becomes "Shoes07" for a section named Shoes.
				if (texName != null && TryResolveVariant (out string tmpStr, ref TmpCol0.Num,
					texName, VariantMode.Base))
					num1 = Convert.ToInt32 (tmpStr.Substring (1));
				string str3 = "Models/Textures/" + sec0.Name + num1.ToString ("D2");
				Texture2D SrcTex = DataFile.LoadTexture (str3, false, false, false);
				// LoadedFromResources is read straight after each load and later passed to cwr when the texture is
				// released.
				bool NoA = DataFile.LoadedFromResources;
				if (SrcTex == null) {
					UnityEngine.Debug.LogFormat ("Warning: Outfit file '{0}' not found\n", str3);
					continue;
				}
				// When all parts are identity values and the tint is not inverted, AdjustColor is
				// told not to adjust the colour.
				bool oto0 = hue0 != 0 || sat0 != 1 || bri0 != 1 || TmpCol0.Invert;
				str3 = DataFile.EnsureExtension (str3, "_mask");
				Texture2D SrcTex2 = DataFile.LoadTexture (str3, false, false, false);
				bool NoM = DataFile.LoadedFromResources;
				// When no "_mask" file exists, the Mask key can name another file in the same
				// folder.
				if (SrcTex2 == null &&
					TryResolveVariant (out string tmpStr3, ref TmpCol0.Num,
					sec0.GetString ("Mask", null), VariantMode.Base)) {
					str3 = DataFile.ReplaceFileName (str3, tmpStr3);
					SrcTex2 = DataFile.LoadTexture (str3, false, false, false);
					NoM = DataFile.LoadedFromResources;
				}
				if (SrcTex2 != null) {
					// A size mismatch is only logged, and both textures are still read at the same
					// coordinates.
					if (SrcTex.width != SrcTex2.width || SrcTex.height != SrcTex2.height)
						UnityEngine.Debug.LogFormat (
							"Warning: sizes of texture and mask don't match ({0:g}x{1:g} vs {2:g}x{3:g} for '{4}')\n",
							SrcTex.width, SrcTex.height, SrcTex2.width, SrcTex2.height, str3);
				}
				ColorBlend mode;
				// noDel keeps the target's existing alpha (Return). A source with alpha or a mask
				// uses Base, and any other source is Opaque.
				if (noDel)
					mode = ColorBlend.Return;
				else if (HasAlphaChannel (SrcTex.format) || SrcTex2 != null)
					mode = ColorBlend.Base;
				else
					mode = ColorBlend.Opaque;
				// The painted area is clipped to the target. For example, with Tex.width 1024, x
				// 900 and a source 256 wide, w is 124.
				int w = Mathf.Min (SrcTex.width, Tex.width - x);
				int h = Mathf.Min (SrcTex.height, Tex.height - y);
				// The rectangle is recorded in ini coordinates, before the vertical flip below.
				if (a == cntSect) {
					Scre.Left = x;
					Scre.Top = y;
					Scre.Right = x + w;
					Scre.Bottom = y + h;
				}
				color1.g = 1;
				Color color2 = new Color (sec0.GetFloat ("Metallic", 0), 0, 0, sec0.GetFloat ("Smoothness", 1));
				color2.g = 1;
				// PosY counts from the top, but texture rows count from the bottom. For example,
				// height 1024, y 100 and h 200 give a start row of 724.
				y = Tex.height - (y + h);
				for (int sy = 0; sy < h; sy++)
					for (int sx = 0; sx < w; sx++)
					{
						Color source = SrcTex.GetPixel (sx, sy);
						if (SrcTex2 != null)
							source.a = SrcTex2.GetPixel (sx, sy).a;
						bool SetPix = true;
						// There are three cases. Opaque enough or not noDel uses the first tint.
						// Otherwise, a second tint paints the pixel fully opaque. Otherwise, the
						// pixel is left as it was.
						if (!noDel || source.a >= 0.5f)
						{
							source = AdjustColor (source, hue0, sat0, bri0, min0,
								TmpCol0.Invert, oto0 && Mathf.RoundToInt (source.a * 255f) != 127, mode);
							if (mode == ColorBlend.Return)
								source.a = Tex.GetPixel (x + sx, y + sy).a;
							EmpTex2.SetPixel (x + sx, y + sy, color2);
						}
						else if (AlphaOther != null)
						{
							source = AdjustColor (source, Hue1, Sat1, Bri1, Min1,
								TmpCol1.Invert, Invert1, ColorBlend.Opaque);
							source.a = 1;
							EmpTex2.SetPixel (x + sx, y + sy, color1);
						}
						else
							SetPix = false;
						if (SetPix)
							Tex.SetPixel (x + sx, y + sy, source);
					}
				// Each source is released with the flag read right after its own load.
				Helpers.DestroyTexture (ref SrcTex, NoA);
				Helpers.DestroyTexture (ref SrcTex2, NoM);
				hasChanged = true;
			}
			if (hasChanged)
			{
				hasChanged = false;
				// Apply runs at most once per texture per call, after all sections are painted.
				Tex.Apply();
				EmpTex2.Apply();
			}
		}
		for (i = 0; i < OutfitSlots.Length; i++)
		{
			OutfitSlots[i].CopyFrom(Style.Outfit[i]);
		}
		return true;
	}

	/// <summary>
	/// With cnt fixed at 1, only the talent whose index equals OnlineState.bjs[0] survives; the
	/// other 17 are set to 0. This happens from the Selection phase on, or when a is true.
	/// Toggles[0] is then cleared unless the role is djw and the phase is still before Selection.
	/// </summary>
	internal void ClearInvalidTalents (bool a = false)
	{
		if ((int)GameMode.fyf >= (int)GameMode.MatchPhase.Selection || a)
		{
			int cnt = 1;
			for (var u = 0; u < 18; u++)
			{
				int v = 0;
				for (; v < cnt; v++)
				{
					if ((int)OnlineState.bjs[v] == u) break;
				}
				if (v == cnt) Toggles[u] = (Scalar)0;
			}
		}
		if (Profile.Soul == PlayerRole.djw)
		{
			if ((int)GameMode.fyf >= (int)GameMode.MatchPhase.Selection)
				Toggles[0] = (Scalar)0;
		}
		else Toggles[0] = (Scalar)0;
	}

	/// <summary>
	/// Style.Grunt is 1-based, so 0 gives -1. The index wraps modulo the count for the player's sex
	/// and is offset by 52, with female types placed after all male types. For example, Grunt 5, 3
	/// female types and 4 male types give 4 % 3 + 52 + 4 = 57. A count of 0 disables it.
	/// </summary>
	internal void SetGruntIndex ()
	{ // InitGrunt
		Target = Style.Grunt - 1;
		int Num = Helpers.Settings.GetInt (Profile.Female ? "Female_Grunt" : "Male_Grunt",
			"NbType", 0);
		if (Num == 0)
			Target = -1;
		else if (Target != -1)
		{
			Target %= Num;
			Target += 52;
			if (Profile.Female)
				Target += Helpers.Settings.GetInt ("Male_Grunt", "NbType", 0);
		}
	}

	/// <summary>
	/// Returns 1 once the non-negative grip value reaches fhp. Otherwise, with d = fhp - MaxFat, it
	/// shifts (1 - d) + (1 - d / fhp) right by one to average the two terms. For example, fhp 0.8
	/// and MaxFat 0.4 give (0.6 + 0.5) / 2 = 0.55.
	/// </summary>
	internal Scalar GetEnergyLimit ()
	{
		Scalar MaxFat = MathUtil.Max (Tuning.Zero, WheelGrip (AnimationClip2.dym));
		if (MaxFat >= fhp)
			return (Scalar)1;
		return ((1 - (fhp - MaxFat)) + (1 - (fhp - MaxFat) / fhp)) >> 1;
	}

	/// <summary>
	/// Builds Stats from Gains for entries enabled in Draw2.chf only. A negative bzn copies them
	/// unchanged. A bzn from 0 to 1 scales them down, with ehv entries getting the milder (bzn + 1)
	/// / 2. Above 1, a share of the room to 100 is added: with bzn 1.2 and Gains 60 that is 60 + 40
	/// × 0.2 = 68, or 64 for ehv entries.
	/// </summary>
	internal void UpdateSkillLevels (bool a = true, bool b = false)
	{
		if (bzn >= 0)
		{
			if (bzn <= 1)
			{
				Scalar h0 = (bzn + 1) / 2;
				for (var u = 0; u < 42; u++)
				{
					if (Draw2.chf[u])
						Stats[u] = Gains[u] * (Player.ehv[u] ? h0 : bzn);
				}
			}
			else
			{
				Scalar h0 = bzn - 1, h1 = h0 / 2;
				for (var v = 0; v < 42; v++)
				{
					if (Draw2.chf[v])
					{
						Scalar h2 = Player.ehv[v] ? h1 : h0;
						Stats[v] = Gains[v] + MathUtil.Max(Tuning.gwg, 100 - Gains[v]) * h2;
					}
				}
			}
		}
		else
		{
			for (var w = 0; w < 42; w++)
			{
				if (Draw2.chf[w])
					Stats[w] = Gains[w];
			}
		}

		// Each stat loses the share (1 - fhq) weighted by its VolleyStrokeMask entry, so fhq equal
		// to 1 removes nothing.
		Scalar h3 = 1 - fhq;
		for (var x = 0; x < 42; x++)
		{
			if (Draw2.chf[x])
			{
				Scalar h4 = Stats[x] * h3 * VolleyStrokeMask[x];
				Stats[x] -= h4;
			}
		}

		Scalar mulsp = Game.EdgeOffset, h5 = Stats[Game.IsFault];
		// A nonzero EdgeOffset blends the IsFault stat toward its neighbour on the offset's side,
		// by the offset's magnitude.
		if ((bool)mulsp)
		{
			int h6 = mulsp < 0 ? -1 : 1;
			h5 = MathUtil.Lerp (h5, Stats[Game.IsFault + h6], MathUtil.Abs (mulsp));
		}

		// The blended stat, capped at 100, becomes 1 - stat/100. That value is raised to the
		// BaseHeight percentage and multiplied by cnv to give the per-stat reduction weight.
		h5 = 1 - MathUtil.Min ((Scalar)100, h5) / 100;
		h5 = MathUtil.Pow (h5, Tuning.Percent (BaseHeight)) * cnv;
		for (var y = 0; y < 42; y++)
		{
			if (Draw2.chf[y])
			{
				Scalar h7 = Stats[y] * h5 * BackhandStrokeMask[y];
				Stats[y] -= h7;
			}
		}

		// Load passes b true, which skips the fnb reduction, recovery and the MaxEnergyLimit
		// write, because foz is only assigned later in InitGameData.
		if (!b)
		{
			// fnb / 100 is clamped between zero and the DampingFactor percentage; ehv entries lose
			// half as much.
			Scalar h8 = MathUtil.Clamp (fnb * Tuning.Hundredth, Tuning.Zero, Tuning.Percent (DampingFactor));
			Scalar h9 = h8 / 2;
			for (var z = 0; z < 42; z++)
			{
				if (Draw2.chf[z])
				{
					Scalar i0 = Stats[z] * (Player.ehv[z] ? h9 : h8);
					Stats[z] -= i0;
				}
			}

			ApplyRecovery ();
		}

		// fhp is recomputed before the caps, so GetEnergyLimit already uses the new value when it
		// limits Boost.
		fhp = MathUtil.Lerp (Tuning.Percent (80), Tuning.Percent (HandIndex), WheelGrip (AnimationClip2.dyi));
		Boost = MathUtil.Min (Boost, GetEnergyLimit ());
		Fatigue = MathUtil.Min (Fatigue, GetMaxBoost ());
		if (!b)
			foz.SetDouble ("MaxEnergyLimit", fhp.ToFloat (), Helpers.Settings);
		if (a)
			SimulateRun ();
	}

	/// <summary>
	/// Adds bzw of each active stat's room to 100, or half of it for ehv entries. For example, with
	/// bzw 0.1 a stat of 70 becomes 73, or 71.5 for an ehv entry. Nothing changes when bzw is zero
	/// or negative.
	/// </summary>
	internal void ApplyRecovery ()
	{
		if (bzw > 0)
		{
			Scalar h0 = bzw / 2;
			for (var u = 0; u < 42; u++)
			{
				if (Draw2.chf[u])
				{
					Scalar h1 = Player.ehv[u] ? h0 : bzw;
					Stats[u] += MathUtil.Max (Tuning.gwg, 100 - Stats[u]) * h1;
				}
			}
		}
	}

	internal void Load (string a)
	{
		// Copies Height and Weight into the Pro keys, using defaults of 185 and 85 when those keys
		// are absent.
		Helpers.Settings.SetDouble (a,
			"ProHeight", Helpers.Settings.GetDouble (a, "Height", 185));
		Helpers.Settings.SetDouble (a,
			"ProWeight", Helpers.Settings.GetDouble (a, "Weight", 85));

		Style.Load (a, true);
		Profile.Load (a);
		if (Profile.Soul == PlayerRole.djw) Profile.AutoPos = AutoPosKind.djr;

		for (int i = 0; i < 42; i++)
		{
			Gains[i] = Stats[i] = Scalar.FromFloat (Style.Skill[i]);
		}

		fhq = Tuning.One;
		fnh = false;
		// fnc starts at -5 scaled by 1 + Toggles[9] × Tuning.Hundredth. The tour branch below can
		// raise or lower it.
		fnc = -5 * (1 + Toggles[9] * Tuning.Hundredth);

		if (Style.TourNum != -1)
		{
			Player Dom = CGame.WorldTour.GetPlayer (Style.TourNum);
			ArrayFactory.bxm<short> (Style.eib, Dom.eib, 0);
			Style.RankPerYear = Dom.RankPerYear;
			Stats[34] = Gains[34] = Scalar.FromFloat (CGame.WorldTour.vn (Dom.TourNum));
			TournamentEntry OP = CGame.WorldTour.GetEntrant (Style.TourNum);
			if (OP.Human)
			{
				CoachRoster.CoachTournament coachSlot = CGame.WorldTour.GetCoachSlot (OP);
				fhq = Scalar.FromFloat (coachSlot.GetInjuryEfficiency ());
				fnh = true;
				CoachRoster Coa = CGame.WorldTour.Coaches [OP.CoachNum];
				if (!Coa.IsHumanCoached (Style.TourNum))
				{
					float Pts = CGame.WorldTour.GetStatValue (Dom, StatKind.ddx, Draw2.ValueKind.bka);
					// With Pts 20 the term is (25 - 20) × 0.04 = 0.2, so fnc rises by 1. Pts above
					// 25 lower fnc.
					fnc -= -5 * Scalar.FromFloat ((25f - Pts) * 4f * 0.01f);
				}
			}
		}
		RefreshLevelPhase ();

		for (int i = 0; i < 35; i++) Toggles[i] = Scalar.FromFloat (Style.Talent[i]);
		// As in the menus' profiles, only a hand of -1 is left-handed (a tour player's unset 0 too is right-handed).
		if (Toggles[HandIndex] != -1) Toggles[HandIndex] = (Scalar)1;

		LevelBonus = new Scalar ((int)Profile.Tiredness) / LargeStep;
		Drag = Scalar.FromFloat (Profile.BallDiffScale);
		Mass = Scalar.FromFloat (Profile.PrecisionScale);

		ForceReload = Helpers.Settings.GetBool (a, "NoAltAcc", false);

		SetGruntIndex ();

		// Outside the tour screen, bzn is -1, so UpdateSkillLevels copies Gains unchanged. With
		// FormOfDay active, the stored value is used instead. It is then blended by BlendRandom
		// toward 1 plus a random step drawn from the Bad or Good keys, picked by whether the
		// stored value is below 1. A blend of 0 keeps the stored value.
		if (CGame.WorldTour.TourScreen == Draw2.ScreenState.None)
		{
			bzn = (Scalar)(-1);
			ClearInvalidTalents ();
		}
		else if (Helpers.Settings.GetBool ("WT_FormOfDay", "Active", false))
		{
			bzn = new Scalar (Helpers.Settings.GetString (a, "FormOfDay", "1"));
			Scalar blend = new Scalar (Helpers.Settings.GetString ("WT_FormOfDay", "BlendRandom", "0"));
			Scalar max = new Scalar (Helpers.Settings.GetString ("WT_FormOfDay", bzn < 1 ? "BadMax" : "GoodMax", "0"));
			Scalar av = new Scalar (Helpers.Settings.GetString ("WT_FormOfDay", bzn < 1 ? "BadAverage" : "GoodAverage", "0"));
			Scalar gauss = CGameTe.RandomStep ((bool)max ? max : Tuning.Percent (SmallStep), av);
			bzn = MathUtil.Lerp (bzn, 1 + gauss, blend);
		}
		else bzn = (Scalar)(-1);

		Velocity2.x = Velocity2.y = (Scalar)0;
		Heading = (Scalar)0;
		fjt = fju = 0f;
		MaxFatigue = Tuning.Percent (25);
		// The floor is one percent. The result grows with the mean of stats 19 and 21 and shrinks
		// with stat 34.
		MaxFatigue = MathUtil.Max (Tuning.Percent (1), MaxFatigue + ((Stats[19] + Stats[21]) / 2 - Stats[34])
			* Tuning.Percent (SmallStep) / 20);

		for (int i = 0; i < SmallStep; i++) Limits[i] = 0;
		Limits[0] = 100;

		bzw = fna = (Scalar)0;
		UpdateSkillLevels (false, true);
		// fna is the mean shortfall from 100 over active stats. For example, stats of 70 and 90
		// give 20. The count check avoids dividing by zero when no stat is active.
		int cnt = 0;
		for (int i = 0; i < 42; i++)
		{
			if (Draw2.chf[i])
			{
				fna += 100 - Stats[i];
				cnt++;
			}
		}
		if (cnt > 0) fna /= cnt;
	}

	internal void InitGameData ()
	{
		// Index 0 gives the section name "InGame_p1".
		string str = string.Format ("InGame_p{0:D}", (Index + 1));
		foz = Helpers.Settings.GetSection (MenuSystem.Identity (str), true);
		foz.IsDeleted = true;
		foz.SetDouble ("InjuryNum", -1, Helpers.Settings);
		foz.SetString ("NameS", Style.btz, Helpers.Settings);
		foz.SetString ("NameVS", Style.bua, Helpers.Settings);
		bzw = (Scalar)(fmx = 0);
		Fatigue = (Scalar)1;
		Boost = (Scalar)1;
		Bonus2 = (Scalar)0;
		SecondLearnScale = (Scalar)0;
		Brake = Feminize () && Profile.Female ? Tuning.Percent (25) : Tuning.Zero;
		fne = (Scalar)NoTarget;
		fnf = ex.duy;
		fng = false;
		fnd = (Scalar)0;
		// fnb starts from the coaching value computed in Load, so Load must run first.
		fnb = fnc;
		foz.SetDouble ("XpBoostBonus", Mathf.Round (fna.ToFloat ()), Helpers.Settings);
		foz.SetDouble ("CoachingMalusStart", fnc.ToFloat (), Helpers.Settings);
	}

	internal void CheckPartnerLevels ()
	{
		// ((Index & 1) + 1) & 1 maps side 0 to 1 and side 1 to 0. A left-handed partner (hand -1)
		// lowers stat 31 in both arrays by SmallStep.
		if (!Game.Flags2[((Index & 1) + 1) & 1])
		{
			AiController PA = Game.Players[((Index & 1) + 1) & 1];
			if (PA.Toggles[HandIndex] < 0)
			{
				Stats[31] -= SmallStep;
				Gains[31] -= SmallStep;
			}
		}
		IsAssisted = false;
		// Visits both players of the other side, i and i + 2. IsAssisted is set when any of them
		// has role djw at level 3 or higher.
		for (var i = ((Index & 1) + 1) & 1; i < 4; i += 2)
		{
			AiController PB = Game.Players[i];
			if (PB.Profile.Soul == PlayerRole.djw)
			{
				if (PB.Profile.Level >= 3) IsAssisted = true;
			}
		}
	}

	internal void UpdateCoachingDisplay ()
	{
		// Creates the effect and the track entries only on the first call. Every call then pushes
		// the current Limits, the boost choice and fnb.
		if (Effects == null)
		{
			Effects = new SceneObject ("Smoke", SceneObject.MaterialMode.cvu);
			Sparks = Effects.Root.GetComponent<ParticleSystem> ();
			Effects.SetVisible (false);
			Effects.SetPrefix (Index, null);
		}
		Scalar bb = bzw * fna;
		foz.SetDouble ("XpBoostChoice", Mathf.Round (bb.ToFloat ()), Helpers.Settings);
		for (int i = 0; i < SmallStep; i++)
		{
			if (fmy[i] == null)
			{
				string str;
				switch (i)
				{
					// Only the ex.dux slot is named XpBoost; every other slot is named Coaching_
					// plus its index.
					case (int)ex.dux:
						str = "XpBoost";
						break;
					default:
						str = string.Format ("Coaching_{0:D}", i);
						break;
				}
				fmy[i] = CGameSys.CreateTrackEntry (foz.Name, MenuSystem.Identity (str));
			}
			fmy[i].SetDouble (Limits[i]);
		}
		if (fmz == null)
			fmz = CGameSys.CreateTrackEntry (foz.Name, "CoachingMalus");
		if (Display == null)
			Display = CGameSys.CreateTrackEntry (foz.Name, "StrikeSpeed");
		fmz.SetDouble (fnb.ToFloat ());
	}

	internal void SaveSkillsToTour ()
	{ // PlayerSave
		// Skipped for role 0 and for players outside the tour. Only the indices listed in
		// Draw2.che are copied, and negative values are clamped to 0.
		if ((byte)Profile.Soul == 0 || Style.TourNum == -1) return;
		Player Dom = CGame.WorldTour.GetPlayer (Style.TourNum);
		for (int i = 0; i < Draw2.che.Length; i++)
		{
			int j = (int)Draw2.che[i];
			Dom.Skill[j] = Mathf.Max (0f, Stats[j].ToFloat ());
		}
	}

	internal void WriteSkillsToSave (string a)
	{ // PlayerSaveSI
		float NS = 0;
		for (int z = 0; z < ShotClipGroups.Length; z++)
		{
			int cnt = 0;
			int c2 = 0;
			for (; c2 < ShotClipGroups[z].Length; c2++)
			{
				cnt += (int)Stats[(int)ShotClipGroups[z][c2]];
			}
			// Each stat is truncated to an int before summing, and the sum is integer-divided. For
			// example, 71, 74 and 80 give 225 / 3 = 75. An empty group divides by 1 and gives 0.
			fkz[z] = Mathf.RoundToInt (cnt / (c2 != 0 ? c2 : 1));
			if (ShotNames[z] != null)
			{
				string str = "Skill_" + ShotNames[z];
				Helpers.Settings.SetDouble (a,
					MenuSystem.Identity (str), Mathf.Floor (fkz[z] + 0.5f));
				// Only named groups add to Skill_Total, each weighted by its fps entry.
				NS += fkz[z] * fps[z];
			}
		}
		Helpers.Settings.SetDouble (a, "Skill_Total", Mathf.Floor (NS + 0.5f));
		Helpers.Settings.SetULong (a, "Skill_Crc", ComputeSkillChecksum ());
		string str2 = (bzn.ToFloat () * PercentScale).ToString ("0.0");
		Helpers.Settings.SetString (a, "FormOfDay", str2);
		// The tip shows "100" when bzn is negative, meaning no form value was set.
		Helpers.Settings.SetString (a, "FormOfDayTip", bzn < 0 ? "100" : str2);
	}

	internal uint ComputeSkillChecksum ()
	{ // CalcCRC
		uint CCrc = 0;
		// Covers indices 0 to 44, or 0 to 45 for role djw, and skips 37 to 41. Stats are doubled
		// and truncated. Indices 42 and up hash Toggles[33], the style, AutoPos and the level.
		// Each value is XORed with an index-dependent constant, the sum is shifted left 3 with its
		// top bits folded back in, and the result is kept to 24 bits. Any change of order or
		// fields changes the stored Skill_Crc.
		int Max = 45;
		if (Profile.Soul == PlayerRole.djw) Max++;
		for (int i = 0; i < Max; i++)
		{
			if (i >= 37 && i <= 41) continue;
			uint h0;
			if (i < 42)
			{
				h0 = (uint)(long)(Stats[i] * 2);
			}
			else
			{
				switch (i - 42)
				{
					case 0:
						h0 = (uint)Mathf.RoundToInt (Toggles[33].ToFloat ());
						break;
					case 1:
						h0 = (byte)(Style.Style); // Style
						break;
					case 2:
						h0 = (uint)Profile.AutoPos;
						break;
					case 3:
					default:
						h0 = (uint)((Profile.Level + LevelBonus) * 20)
							.cly ();
						break;
				}
			}
			CCrc += (h0 ^ (uint)(3504573 + i * 67));
			CCrc <<= 3;
			CCrc += (CCrc >> 24);
			CCrc &= 16777215;
		}
		return CCrc;
	}

	internal void SavePlayer (string a,
		ed b = ed.dgi,
		bool c = false)
	{
		// Only bag and bas select dcg, and only dcg writes the skill summary.
		Player.PlayerFlag d = (b == ed.bag || b == ed.bas)
			? Player.PlayerFlag.dcg : Player.PlayerFlag.dch;
		Style.bgl (a, d);
		Profile.SaveStats (a, b, c);
		if (d == Player.PlayerFlag.dcg) WriteSkillsToSave (a);
	}

	internal void SaveBasicStats (string a)
	{
		// Clears the stat tables before saving, so SaveStats writes emptied values.
		ArrayFactory.ClearJagged<int> (Profile.StatTable);
		ArrayFactory.bxh<int> (Profile.Ace);
		ArrayFactory.bxh<int> (Profile.Dist);
		Profile.SaveStats (a, ed.dgi, true);
	}

	internal Scalar GetStyleFactor ()
	{
		return SpinCurve[(byte)Style.Style];
	}

	internal Scalar GetRecoveryRate ()
	{
		// Pace is reduced only when tiredness is in use and Bonus2 is nonzero. The reduction grows
		// with Bonus2 and with how far Boost is below gwg, and is capped at gwg.
		if (Profile.UseTiredness && (bool)Bonus2)
		{
			Scalar b = Bonus2 * Tuning.Percent (16);
			b += MathUtil.Max (Tuning.Zero, Tuning.Percent (SmallStep) * (Tuning.gwg - Boost) << 1);
			return Pace * (Tuning.One - MathUtil.Min (b, Tuning.gwg));
		}
		return Pace;
	}

	internal Scalar GetStaminaCost (Scalar a)
	{
		return Tuning.Percent (BaseHeight) + a * Tuning.Percent (75);
	}

	internal void ComputeRanges (Scalar a, out Scalar b, out Scalar c)
	{
		b = a * Tuning.Percent (100) + 9;
		c = a * Tuning.Percent (120) + 9;
		// Only c is scaled by BottomFrame and floored at 9; b keeps its plain offset of 9.
		c = MathUtil.Max (new Scalar (9), c * Game.BottomFrame);
	}

	internal void Reset (bool a)
	{
		int start;
		// With a true, movement, timeline and lane state are also reset and fnn becomes cyn; with
		// a false, only fnn changes, to cyo. A role of 0 returns before the audio, skill and
		// maneuver updates.
		AltAimTimer = start = NoTarget;
		AimTimer = start;
		BaseFrontCode = BaseRightCode = BaseLeftCode = (Scalar)0;
		Flags = StateFlags.cyd;
		BrakeTime = (Scalar)0;
		fkr = PhaseKind.cxz;
		fks = ActionId.tz;
		Strike = false;
		Anchor3 = BackReach = (Scalar)75;
		ActionKind kind = ActionKind.crh;
		fop = foq = kind;
		IsCharging = Flagged = false;
		Height = (Scalar)1189;
		fkq = FallMode.czc;
		fkv = -1;
		Pending = false;
		PressCount = 0;
		Aim = Timer = (Scalar)0;
		fms = KindFlag.cyv;
		Finished = Dashing = false;
		Step = 0;
		LastBrakeTick = (Scalar)(-1);
		ReplayIndex = -100;
		ReplayOffset = 0;
		PreviousPos = fjh = new FixedVector ((Scalar)0, (Scalar)0, (Scalar)0);
		Ready.Set (0);
		fmj = fmi = (Scalar)0;
		flb = 0;
		fkb = fka = (Scalar)0;
		fkx = 0;
		fky = 0;
		Cooldown2 = ActionTimer = (Scalar)0;
		LastAction = -1;
		CurrentAction = ActionId.tz;
		Cursor = null;
		Adjust = AdjustA;
		LastPrecisionValue = (Scalar)0;
		fmn = (Conditions)(1 << (byte)Style.Style);
		Ghost = ArrayFactory.bwx<GhostFrame> (Ghost.Length);
		foreach (ActionState[] row in ActionStates) foreach (ActionState slot in row) slot.ResetAll();
		Frames = Stage = 0;
		fot = Bonus3 = false;
		// The two aiming objects are created once and kept across resets.
		if (AimLeft == null)
		{
			AimLeft = new TweenObject ("Aiming", SceneObject.MaterialMode.cvv);
			AimRight = new TweenObject ("Aiming", SceneObject.MaterialMode.cvv);
			AimLeft.SetPrefix (Index, "-Front");
			AimRight.SetPrefix (Index, "-Back");
		}
		bsh ();

		if (a)
		{
			fnn = AiMode.cyn;
			Velocity2.x = Velocity2.y = (Scalar)0;
			Timeline.BeginTransition (ActionId.Wait, false, new Scalar ());
			HeadingBase = Heading = (Scalar)0;
			ArcTarget.z = (Scalar)0;
			Cooldown = 0;

			Timeline.ctx = ActionId.tz;
			Timeline.QueuedBlend = false;
			CurrentLane.ctx = CurrentLane.Action = CurrentLane.cty = ActionId.None;
			CurrentLane.Progress = (Scalar)0;
			SteerTimer = (Scalar)0;
			CurrentLane.QueuedBlend = false;
			LastHit = LastScore = (Scalar)0;
			foo = -1;
			fon = 0;
			Timeline.cty = ActionId.tz;
			ArcTarget.y = (Scalar)(1220 * Direction);
			Clamp = (Scalar)0;
			SlowTimer = SlowFactor = 0f;
		}
		else
		{
			fnn = AiMode.cyo;
		}
		Countdown = Armed = (Scalar)0;

		if ((byte)Profile.Soul == 0) return;

		if (Audio != null)
		{
			Audio.Anchor.localRotation = Quaternion.Euler (0,
				1024
				* (1 + Direction.Sign) * .087890625f, 0);
		}

		// Passing !a means SimulateRun runs only on a partial reset.
		UpdateSkillLevels (!a, false);
		foz.SetDouble ("Experience", Stats[35].ToFloat (), Helpers.Settings);
		ApplyManeuver (EffectKind.cvw);
		bsj (true);
	}

	internal void UpdateFormModifiers ()
	{
		// The score is computed against Index ^ 1 when the partner side's flag is set. Otherwise
		// it uses the first player of the other side.
		bool id = Game.Flags2[(Index & 1) + 1 & 1];
		so = ComputeScore (id ? 1 : 0, AnimationWeights,
			(Scalar)0, Game.Players[id ? Index ^ 1 : (Index & 1) + 1 & 1], true);
		Scalar grip = WheelGrip (AnimationClip2.dyr);
		bzs = Tuning.Percent (BaseHeight) - grip * Tuning.Percent (75);
		// fhm rises from zero at grip 0.5, with (grip - 0.5) × 2 as the blend factor.
		fhm = MathUtil.Lerp (Tuning.Zero, Tuning.Percent (SmallStep), (grip
			- Tuning.Percent (50)) * 2);
		LearnScale = (Scalar)0;
		// For example, bzn 0.8 and Skill[29] 50 give 0.2 × 50 / 100 × 5 = 0.5.
		bzl = (1f - bzn.ToFloat ()) * 50f / (Style.Skill[29] + 50f) * 5f;
		if (Gains[29] < Game.BallFrameA)
		{
			// When Gains[29] is below BallFrameA, the gap over 100 is capped at SpeedRange, and
			// MinSpeed is added before the value joins bzl. The value is halved when this side's
			// board index is lower than the other side's.
			LearnScale = MathUtil.Min (SpeedRange, (Game.BallFrameA - Gains[29]) * Tuning.Hundredth);
			LearnScale += MinSpeed;
			bzl += LearnScale.ToFloat () * PercentScale;
			if (CourtScene.BoardIndices[Index & 1] < CourtScene.BoardIndices[((Index & 1) + 1) & 1])
				LearnScale >>= 1;
		}
	}
}
