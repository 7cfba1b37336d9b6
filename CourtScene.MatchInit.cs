/*
 * Builds a new court match from settings and the current scene state, then starts its first point.
 * Most rules, AI tuning and physics come from the level's settings section, global sections and
 * the court's Court.Ini. Network games replace many of these with fixed values, and demo playback
 * skips most reads so the values already held stay in place. The steps run in a set order: players
 * are loaded before stats are clamped or rebalanced, the court config is opened before physics and
 * surface weights are read, and scoring state is cleared before a saved or recorded match may
 * refill it. Names, positions, scene objects and HUD menus follow, and StartPoint runs only once
 * all of that is in place.
 */
using System;
using UnityEngine;

internal partial class CourtScene
{
	/// <summary>
	/// levelName names the settings section for per-level options and is also compared with
	/// "WorldTour" to detect a resumed tour match. When reload is true, the steps that change
	/// values in place (the CounterBalance conversion and court scaling, and the skill rebalance)
	/// are skipped, so calling this again does not apply them twice.
	/// </summary>
	internal void InitMatch(string levelName, bool reload)
	{
		// Any tour screen other than None is forced to Tour, so every later check against Tour
		// treats this match as a tour match.
		if (CGame.WorldTour.TourScreen != Draw2.ScreenState.None)
		{
			CGame.WorldTour.TourScreen = Draw2.ScreenState.Tour;
		}
		Clear(false);
		lk = ViewMode.Normal;
		// Offline games and network hosts read the match rules here. A network client, or a demo
		// being played back, keeps the values it already holds.
		if (GameMode.fyf != GameMode.MatchPhase.Network || GameMode.IsHost)
		{
			if (CGameSys.m_DemoMode != DemoMode.Playback)
			{
				// Flags is decoded bit by bit further down to choose the doubles partners. Network
				// games read it from "NW_Intern" instead of the level section.
				Flags = Helpers.Settings.GetInt((GameMode.fyf == GameMode.MatchPhase.Network) ? "NW_Intern" : levelName, "PlayerCfg", 0, true);
				FlagCount = Helpers.Settings.GetInt(levelName, "GamesPerSet", 6, true);
				lm = (TieBreak)(byte)Helpers.Settings.GetInt(levelName, "TieInLastSet", 0, true);
				Arcade = (ArcadeMode)Helpers.Settings.GetInt("Network", "Arcade", 0, true);
				PlayerOneScore = Helpers.Settings.GetInt("Network", "Preview", 0, true);
				IsDoubles = Helpers.Settings.GetBool("Network", "Tiredness", false);
				// A trial build playing locally outside a tour is held to a single set.
				if (CGameSys.m_Trial && GameMode.fyf != GameMode.MatchPhase.Network && CGame.WorldTour.TourScreen != Draw2.ScreenState.Tour)
				{
					NbSet = 1;
				}
				else
				{
					NbSet = Helpers.Settings.GetInt(levelName, "NbSet", 1, true);
				}
				// Each tuning string is parsed into a Scalar and clamped to
				// Tuning.Hundredth..Tuning.Percent(10000), or Tuning.cmr(1) as the lower bound for
				// SweetSpotGain. A missing key falls back to the string default shown.
				AiController.ForehandPower = MathUtil.Clamp(new Scalar(Helpers.Settings.GetString("Game", "SweetSpotRadius", "2.5")), Tuning.Hundredth, Tuning.Percent(10000));
				AiController.SweetSpotGain = MathUtil.Clamp(new Scalar(Helpers.Settings.GetString("Game", "SweetSpotScale", "0.05")), Tuning.cmr(1), Tuning.Percent(10000));
				AiController.ServePower = MathUtil.Clamp(new Scalar(Helpers.Settings.GetString("Game", "L33tSweetScale", "1.25")), Tuning.Hundredth, Tuning.Percent(10000));
				AiController.ReferenceSpeed = MathUtil.Clamp(new Scalar(Helpers.Settings.GetString("Game", "BallDiffVolley", "1")), Tuning.Hundredth, Tuning.Percent(10000));
				// Unlike the four values above, these two are not clamped.
				AiController.StressLowering = new Scalar(Helpers.Settings.GetString("WT_ScoreSimu", "StressLowering", "1"));
				AiController.SurfaceLowering = new Scalar(Helpers.Settings.GetString("WT_ScoreSimu", "SurfaceLowering", "0.2"));
			}
		}
		// Runs in every mode, playback included, so the first BaseStep entries of RecentShots
		// always start from Draw2.DefaultShots.
		for (int i = 0; i < BaseStep; i++)
		{
			AiController.RecentShots[i] = Scalar.FromFloat(Draw2.DefaultShots[i]);
		}
		HideDangerZone = Helpers.Settings.GetBool("Game", "HideDangerZone", false);
		// During playback these fields keep their current values and only the stored
		// "Intern/GameType" setting is reset to 0.
		if (CGameSys.m_DemoMode != DemoMode.Playback)
		{
			AiController.Guard = new Scalar(Helpers.Settings.GetString("WT_Static", "WtaServeSpeed", "0.85"));
			GameType = Helpers.Settings.GetInt("Intern", "GameType", 1, true);
			DarkMode = Helpers.Settings.GetBool(levelName, "WhiteOutfit", false);
			LastHit = Helpers.Settings.GetInt("WT_ScoreSimu", "StressMinDiff", 1, true);
			BallFrameA = ((CGame.WorldTour.TourScreen == Draw2.ScreenState.Tour) ? Scalar.FromFloat(CGame.WorldTour.TourFactor) : Tuning.Zero);
		}
		else
		{
			Helpers.Settings.SetValue("Intern", "GameType", 0.0);
		}
		AllowDebug = Helpers.Settings.GetBool("Record", "AllowDebug", true);
		IsDirty = Helpers.Settings.GetBool("Record", "RecordDebugInfo", false);
		DebugLog = Helpers.Settings.GetBool("Game", "ExtraDebug", false);
		LastPointIndex = 0;
		CooldownTimer = (EffectCountdown = 0);
		// Every action slot in every row is cleared, so no button state carries over from a
		// previous match.
		foreach (ActionState[] values in ButtonSlots)
		{
			foreach (ActionState slot in values)
			{
				slot.ResetAll();
			}
		}
		CGameTe.ButtonBinding07.Restart(-1.0);
		CameraAngle = -1f;
		// CameraPanX is floored at 1 and CameraDistance is not limited.
		CameraDistance = Helpers.Settings.GetFloat("Menu", "HudI_ShowTime", 2500f);
		CameraPanX = Mathf.Max(1f, Helpers.Settings.GetFloat("Menu", "HudI_AppearTime", 400f));
		BlinkTime = Helpers.Settings.GetBool("Game", "BlinkTime", true);
		// The announcer language is resolved in order: the global Sound setting, then the level's
		// setting, then the UI language. A UI language of "Français" gives 1 and any other gives
		// 0. For example, with neither setting present and an English UI, AnnLang ends as 0.
		AnnLang = Helpers.Settings.GetInt("Sound", "AnnLang", -1, true);
		if (AnnLang == -1)
		{
			AnnLang = Helpers.Settings.GetInt(levelName, "AnnLang", -1, true);
			if (AnnLang == -1)
			{
				if (CGameSys.GetLanguage().Equals("Français", StringComparison.OrdinalIgnoreCase))
				{
					AnnLang = 1;
				}
				else
				{
					AnnLang = 0;
				}
			}
		}
		LevelName = levelName;
		// -1 leaves the opponent helper shown. Only the network branch below sets another value.
		HideOppHelperMode = -1;
		bool hasHuman = false;
		// Local games load each player slot from the level and note whether any slot is human.
		// hasHuman is used again for the court choice and the tour trial check.
		if (!Helpers.Settings.GetBool("Intern", "NwGame", false))
		{
			Helpers.Settings.SetValue("NW_Intern", "Trial", 0.0);
			for (int j = 0; j < CGameSys.m_MaxPlayers; j++)
			{
				LoadPlayerLevel(j, -1);
				if (Players[j].Profile.Soul == PlayerRole.Human)
				{
					hasHuman = true;
				}
			}
			// Locked trial builds are forced onto court 7 unless this is a tour match with only
			// computer players.
			if (CGameSys.m_Trial && (CGame.WorldTour.TourScreen != Draw2.ScreenState.Tour || hasHuman) && !Helpers.IsUnlocked && CGameSys.m_DemoMode != DemoMode.Playback)
			{
				CourtIndex = 7;
			}
			if (CGameSys.m_DemoMode != DemoMode.Playback)
			{
				AiController.RoundClock = new Scalar(Helpers.Settings.GetString("Game", "MinAiServiceTime", "1.5"));
				// Both slow-down settings are stored negated, and the server one is also divided
				// by 100, so "5" becomes -0.05.
				AiController.BaseAcceleration = -new Scalar(Helpers.Settings.GetString("Game", "AiSlowerReturner", "0"));
				AiController.Bonus = -new Scalar(Helpers.Settings.GetString("Game", "AiSlowerServer", "0")) / 100;
				// SkillMode is always Off on any tour screen.
				SkillMode = ((CGame.WorldTour.TourScreen != Draw2.ScreenState.None) ? SkillModeKind.Off : ((SkillModeKind)Helpers.Settings.GetInt("TrainingClub", "SkillMode", 0, true)));
				Feminize = (FeminizeMode)Helpers.Settings.GetInt("TrainingClub", "Feminize", 1, true);
				CounterBalance = new Scalar(Helpers.Settings.GetString("Game", "SpeedConversion", "0.50"));
			}
		}
		else
		{
			// Network games use fixed AI timing instead of settings.
			AiController.RoundClock = Tuning.Percent(25);
			AiController.BaseAcceleration = (Scalar)0;
			AiController.Bonus = (Scalar)0;
			Helpers.Settings.SetBool("NW_Intern", "Trial", OnlineState.IsTrainingMode);
			if (!reload)
			{
				// On a first init the stored CounterBalance is truncated to an int and passed
				// through Tuning.Percent. A reload skips this, so the conversion is not applied
				// twice.
				CounterBalance = Tuning.Percent((int)CounterBalance);
			}
			// Only the value 2 maps to Always; any other value, including a missing key, gives
			// Never.
			Feminize = ((Helpers.Settings.GetInt("Training Club", "Feminize", 0, true) == 2) ? FeminizeMode.Always : FeminizeMode.Never);
			if (Helpers.Settings.GetBool("Network", "HideOppHelper", false))
			{
				// The host always gets 0. A client gets 2 when IsFlagSet() is true and 1
				// otherwise.
				if (IsFlagSet())
				{
					HideOppHelperMode = (GameMode.IsHost ? 0 : 2);
				}
				else
				{
					HideOppHelperMode = (GameMode.IsHost ? 0 : 1);
				}
			}
			ArrayFactory.bxh<int>(ScoreCounts);
			if (OnlineState.IsReady && CGameSys.m_Trial)
			{
				CourtIndex = 7;
				NbSet = 1;
			}
			// Network players have all 42 stats clamped to 0..100 and Toggles[33] clamped to
			// 155..215 before InitGameData uses them.
			for (int k = 0; k < CGameSys.m_MaxPlayers; k++)
			{
				AiController player = Players[k];
				for (int l = 0; l < 42; l++)
				{
					player.Stats[l] = MathUtil.Clamp(player.Stats[l], Tuning.Zero, (Scalar)100);
				}
				player.Toggles[33] = MathUtil.Clamp(player.Toggles[33], (Scalar)155, (Scalar)215);
			}
			SkillMode = (SkillModeKind)Helpers.Settings.GetInt("NW_Intern", "SkillMode", 0, true);
		}
		// Runs for every slot after loading and clamping, on both the local and the network path.
		for (int m = 0; m < CGameSys.m_MaxPlayers; m++)
		{
			Players[m].InitGameData();
		}
		if (CGameSys.m_DemoMode != DemoMode.Playback)
		{
			for (int n = 0; n < CGameSys.m_MaxPlayers; n++)
			{
				AiController player2 = Players[n];
				// Only occupied slots check partner levels.
				if (player2.Profile.Soul != PlayerRole.None)
				{
					player2.CheckPartnerLevels();
				}
			}
			// A trial tour match with a human player is cut to one set. This is checked after the
			// players are loaded, because hasHuman depends on them.
			if (CGame.WorldTour.TourScreen == Draw2.ScreenState.Tour && hasHuman && CGameSys.m_Trial)
			{
				NbSet = 1;
			}
		}
		// Both values come from NbSet. For example, NbSet 3 stores 5 and gives ExtraGameCount 4,
		// while NbSet 1 stores 1 and gives 0.
		Helpers.Settings.SetValue("Intern", "NbSet", (double)(NbSet * 2 - 1));
		ExtraGameCount = NbSet * 2 - 2;
		// The skill rebalance scales each player's skill stats so their scored sum matches a
		// target: 80 per linear stat, and ComputeAngleScore(80) per stat of kind 2. The gap is
		// shared out in proportion across the stats. Afterwards every stat is remapped into its
		// playing range. It runs only on a first, non-playback init.
		if (SkillMode != SkillModeKind.Off && !reload && CGameSys.m_DemoMode != DemoMode.Playback)
		{
			Scalar cap = (Scalar)100;
			Scalar target = (Scalar)80;
			for (int p = 0; p < CGameSys.m_MaxPlayers; p++)
			{
				AiController player3 = Players[p];
				// The pass repeats while stat 6 stays above cap plus Tuning.Percent(BaseStep),
				// because boosting the other stats can raise it again when it was not capped at
				// the start of the pass.
				do
				{
					Scalar total = Tuning.Zero;
					Scalar expected = Tuning.Zero;
					Scalar headroom = Tuning.Zero;
					// Scored values of the target and of the maximum for kind-2 stats, computed
					// once per pass.
					Scalar expectedScored = ComputeAngleScore(target);
					Scalar maxScored = ComputeAngleScore((Scalar)100);
					Scalar capValue = Tuning.Zero;
					Scalar capMax = Tuning.Zero;
					// Stat 6 is clipped to the cap before summing. A clipped stat 6 is then left
					// out of the redistribution.
					bool capped = player3.Stats[6] > cap;
					if (capped)
					{
						player3.Stats[6] = cap;
					}
					// Kind-0 stats are skipped. Kind-2 stats are summed through ComputeAngleScore.
					// headroom collects each stat's distance to its maximum.
					for (int s = 0; s < 42; s++)
					{
						if (Player.SkillKinds[s] == 0)
						{
							continue;
						}
						Scalar value = player3.Stats[s];
						Scalar max;
						if (Player.SkillKinds[s] == 2)
						{
							value = ComputeAngleScore(value);
							expected += expectedScored;
							max = maxScored;
						}
						else
						{
							expected += target;
							max = (Scalar)100;
						}
						if (s == 6)
						{
							capValue = value;
							capMax = max;
						}
						total += value;
						headroom += max - value;
					}
					if (expected != total)
					{
						Scalar gap = MathUtil.Abs(total - expected);
						bool lower;
						// When the stats are over target, cuts are shared in proportion to each
						// scored value, and a capped stat 6 leaves the total so the others absorb
						// its share. When under target, boosts are shared in proportion to
						// remaining room, and the capped stat's room leaves headroom.
						if (expected < total)
						{
							lower = true;
							if (capped)
							{
								total -= capValue;
							}
						}
						else
						{
							lower = false;
							if (capped)
							{
								headroom -= capMax - capValue;
							}
						}
						for (int s2 = 0; s2 < 42; s2++)
						{
							if (Player.SkillKinds[s2] == 0 || (s2 == 6 && capped))
							{
								continue;
							}
							Scalar raw = player3.Stats[s2];
							Scalar scored = raw;
							Scalar max2;
							if (Player.SkillKinds[s2] == 2)
							{
								scored = ComputeAngleScore(scored);
								max2 = maxScored;
							}
							else
							{
								max2 = (Scalar)100;
							}
							if (lower)
							{
								// For example, a gap of 10, a scored value of 40 and a total of
								// 200 give a cut of 2.
								Scalar cut = gap * scored / total;
								if (Player.SkillKinds[s2] == 2)
								{
									// A kind-2 cut is converted back to raw units band by band.
									// Each AnimationIndices step holds a threshold [0] and a slope
									// [1]. Raw is lowered by cut divided by slope while it stays
									// above the threshold. Otherwise raw is set to the threshold
									// and the cut left over passes to the next step.
									for (int step = 0; step < 3; step++)
									{
										if (raw >= AnimationIndices[step][0])
										{
											if (cut < (raw - AnimationIndices[step][0]) * AnimationIndices[step][1])
											{
												raw -= cut / AnimationIndices[step][1];
												break;
											}
											cut -= (raw - AnimationIndices[step][0]) * AnimationIndices[step][1];
											raw = (Scalar)AnimationIndices[step][0];
										}
									}
								}
								else
								{
									raw -= cut;
								}
								player3.Stats[s2] = raw;
							}
							else
							{
								Scalar room = max2 - scored;
								// For example, a gap of 10, room of 30 and headroom of 150 give a
								// boost of 2.
								Scalar boost = gap * room / headroom;
								if (Player.SkillKinds[s2] == 2)
								{
									// Raising walks the bands in reverse. Step 0 is limited by
									// threshold 1 and uses slope 2, step 1 is limited by threshold
									// 0 and uses slope 1, and step 2 has no limit and uses slope
									// 0. Any excess past a threshold is turned back into scored
									// units and carried on.
									for (int step2 = 0; step2 < 3; step2++)
									{
										if (step2 >= 2 || raw < AnimationIndices[1 - step2][0])
										{
											raw += boost / AnimationIndices[2 - step2][1];
											if (step2 >= 2 || raw < AnimationIndices[1 - step2][0])
											{
												break;
											}
											boost = (raw - AnimationIndices[1 - step2][0]) * AnimationIndices[2 - step2][1];
											raw = (Scalar)AnimationIndices[1 - step2][0];
										}
									}
								}
								else
								{
									raw += boost;
								}
								player3.Stats[s2] = raw;
							}
						}
						// The total is recomputed after the adjustment, and the assert expects it
						// to land within 1 of the expected sum.
						total = (Scalar)0;
						for (int s3 = 0; s3 < 42; s3++)
						{
							if (Player.SkillKinds[s3] == 0)
							{
								continue;
							}
							Scalar current = player3.Stats[s3];
							if (Player.SkillKinds[s3] == 2)
							{
								current = ComputeAngleScore(current);
							}
							total += current;
						}
						Assert.Check(MathUtil.Abs(expected - total) < 1, string.Empty);
					}
				}
				while (player3.Stats[6] > cap + Tuning.Percent(BaseStep));
				// Kind-0 stats are skipped here, except index 9 and indices 27..34. Simplified
				// mode maps every value to BaseTimeOffset plus 60 times value times
				// Tuning.Hundredth. Otherwise the offset is 20 for groundstrokes, DefaultLayers
				// for volleys and smash, and 25 for the rest, each plus 50 times value times
				// Tuning.Hundredth.
				for (int s4 = 0; s4 < 42; s4++)
				{
					if (Player.SkillKinds[s4] == 0 && s4 != 9 && (s4 < 27 || s4 > 34))
					{
						continue;
					}
					if (SkillMode == SkillModeKind.Simplified)
					{
						player3.Stats[s4] = BaseTimeOffset + 60 * player3.Stats[s4] * Tuning.Hundredth;
						continue;
					}
					switch ((AnimationClip2)s4)
					{
					case AnimationClip2.ForehandFlat:
					case AnimationClip2.ForehandTopspin:
					case AnimationClip2.ForehandSlice:
					case AnimationClip2.BackhandFlat:
					case AnimationClip2.BackhandTopspin:
					case AnimationClip2.BackhandSlice:
						player3.Stats[s4] = 20 + 50 * player3.Stats[s4] * Tuning.Hundredth;
						break;
					case AnimationClip2.ForehandVolley:
					case AnimationClip2.BackhandVolley:
					case AnimationClip2.Smash:
						player3.Stats[s4] = DefaultLayers + 50 * player3.Stats[s4] * Tuning.Hundredth;
						break;
					default:
						player3.Stats[s4] = 25 + 50 * player3.Stats[s4] * Tuning.Hundredth;
						break;
					}
				}
				// Five stat slots are all overwritten with stat 19's remapped value.
				player3.Stats[21] = (player3.Stats[22] = (player3.Stats[9] = (player3.Stats[BackhandTalentSlot] = (player3.Stats[CrowdSlots] = player3.Stats[19]))));
			}
		}
		// The court path comes from CourtIndex, so any override of CourtIndex above must happen
		// before this line.
		CourtPrefix = GetCourtPath(CourtIndex);
		Config = new IniFile(CourtPrefix + "Court.Ini", true);
		CGameTe.ActiveCourtSetup = Config; // the active court's setup: its model sections and [PlayerBones] (all keys default)
		Ball.Facing.Set(1);
		HudLayer.Lens.Set(1);
		for (int a1 = 0; a1 < 18; a1++)
		{
			Animators[a1].Reset();
		}
		// Both court cameras and the active camera get zoom 1 and zero shift. The active camera's
		// view offset z is forced to be non-positive.
		CGameTe.ActiveCamera.zoomScale = (CGameTe.CourtCameras[0].zoomScale = (CGameTe.CourtCameras[1].zoomScale = 1f));
		CGameTe.ActiveCamera.shiftY = (CGameTe.CourtCameras[0].shiftY = (CGameTe.CourtCameras[1].shiftY = 0f));
		CGameTe.ActiveCamera.shiftX = (CGameTe.CourtCameras[0].shiftX = (CGameTe.CourtCameras[1].shiftX = 0f));
		CGameTe.ActiveCamera.ViewOffset.z = 0f - Mathf.Abs(CGameTe.ActiveCamera.ViewOffset.z);
		CGameTe.ActiveCamera.ViewRotation.y = 0f;
		Ball.LoadCourtCache("Ini/Court.Cache"); // court-independent (its header holds only the ball's FrameStep, ServeLine, DragFactor), a played-back demo needs it too
		if (CGameSys.m_DemoMode != DemoMode.Playback)
		{
			// Outside playback, physics, surface speed and sound indices come from the court
			// config. The sound keys default to CourtIndex, and BreakPoints is that value minus 1.
			Ball.LoadPhysicsSettings(Config, false);
			ScratchX = new Scalar(Config.GetString("Physics", "SurfaceSpeed", "0"));
			BottomFrame = new Scalar(Config.GetString("Physics", "HiDeceleration", "0.65"));
			BreakPoints = Config.GetInt("Physics", "Sound", CourtIndex, true) - 1;
			GameCount = Config.GetInt("Physics", "SkidSound", CourtIndex, true);
			if (!reload)
			{
				// A zero CounterBalance becomes 50 percent. It is then scaled by the court's
				// SpeedConversion, clamped to 75..115 percent.
				if (!(bool)CounterBalance)
				{
					CounterBalance = Tuning.Percent(50);
				}
				CounterBalance *= MathUtil.Clamp(new Scalar(Config.GetString("Physics", "SpeedConversion", "1")), Tuning.Percent(75), Tuning.Percent(115));
			}
			// 43 surface weights are derived from the surface speed and copied into
			// AnimationWeights.
			float[] weights = new float[43];
			CGame.WorldTour.FillSurfaceWeights(weights, ScratchX.ToFloat());
			for (int a2 = 0; a2 < 43; a2++)
			{
				AiController.AnimationWeights[a2] = Scalar.FromFloat(weights[a2]);
			}
		}
		else
		{
			Ball.LoadPhysicsSettings(Config, true);
		}
		// The court's BaseSoundNum wins. It defaults to the global CourtBaseSound, and the result
		// is reduced by 1 and floored at 0.
		BaseSoundNum = Mathf.Max(0, Config.GetInt("Physics", "BaseSoundNum", Helpers.Settings.GetInt("Sound", "CourtBaseSound", 1, true), true) - 1);
		// EdgeOffset maps ScratchX onto a 0..4 scale; for example, a ScratchX of 0 gives (0+1)/2*4
		// = 2. IsFault takes the rounded index, clamped to 0..4, and EdgeOffset keeps the
		// remainder.
		EdgeOffset = (ScratchX + 1) / 2 * 4;
		IsFault = Mathf.Clamp((int)(EdgeOffset + Tuning.Percent(49)), 0, 4);
		EdgeOffset -= IsFault;
		IsFault += 37;
		// A small remainder is dropped to zero.
		if (MathUtil.Abs(EdgeOffset) < Tuning.Percent(20))
		{
			EdgeOffset = (Scalar)0;
		}
		CheatBuffer = string.Empty;
		IsServing = Helpers.Settings.GetBool("Game", "SwapChairUmpire", true);
		if (CGameSys.m_DemoMode != DemoMode.Playback)
		{
			// Local games read tiebreak lengths, keep only the Persistent bits of lj and may add
			// FastRun. Network games use fixed rules and overwrite the AI tuning read earlier.
			if (GameMode.fyf != GameMode.MatchPhase.Network)
			{
				ServeTarget = Helpers.Settings.GetInt("Game", "NbTieBreakPoint", 7, true);
				LightLevel = Helpers.Settings.GetInt("Game", "NbMasterTbPoint", BaseStep, true);
				lj &= ButtonMask.Persistent;
				if (Helpers.Settings.GetBool("Game", "FastRun", false))
				{
					lj |= ButtonMask.FastRun;
				}
			}
			else
			{
				ServeTarget = 7;
				LightLevel = BaseStep;
				lj = ButtonMask.None;
				AiController.ForehandPower = Tuning.Percent(250);
				AiController.SweetSpotGain = Tuning.Percent(5);
				AiController.ServePower = Tuning.Percent(125);
				AiController.ReferenceSpeed = Tuning.Percent(100);
				AiController.StressLowering = (Scalar)1;
				AiController.SurfaceLowering = (Scalar)1;
			}
			Acceleration = new Scalar(Helpers.Settings.GetString("MtRun", "Acceleration", "1.75"));
			FlagFrame = new Scalar(Helpers.Settings.GetString("MtRun", "MaxSpeed", "2"));
			AiAcceleration = new Scalar(Helpers.Settings.GetString("MtRun", "AiAcceleration", "1"));
			AiMaxSpeed = new Scalar(Helpers.Settings.GetString("MtRun", "AiMaxSpeed", "1"));
			// Tour matches take Alpha from the tour, kept below 0.99. Other matches get a random
			// value.
			if (CGame.WorldTour.TourScreen != Draw2.ScreenState.None)
			{
				BallController.Alpha = Mathf.Min(0.99f, CGame.WorldTour.Alpha);
			}
			else
			{
				BallController.Alpha = 0.3f + Draw2.RandomUnit() * 0.3f;
			}
		}
		MatchMode = ((GameType != 0) ? 1 : 0);
		no = PlayState.wy;
		PendingStatus = ServeFlag.None;
		if (CGameSys.m_DemoMode != DemoMode.Playback)
		{
			// Bit 3 of a random value below 16 picks which slot receives. Playback skips this and
			// keeps the recorded sides.
			if ((CGameTe.RandomIntBelow(16) & 8) != 0)
			{
				ReceiverSlot = 1;
				LeftSide = 0;
			}
			else
			{
				ReceiverSlot = 0;
				LeftSide = 1;
			}
		}
		GameScores2[0] = (GameScores2[1] = (BallBoyCount = (ActiveServes = 0)));
		FaultCount = 0;
		foreach (PlayerStats[] row in CourtSlotGrid)
		{
			foreach (PlayerStats stats in row)
			{
				stats.ClearAll();
			}
		}
		ArrayFactory.ClearJagged<int>(GameScores);
		// PointScores starts filled with -1, not 0.
		ArrayFactory.FillJagged<int>(PointScores, -1);
		ArrayFactory.bxh<int>(RallyLog);
		ArrayFactory.bxh<int>(ErrorCounts);
		GiveUpTeam = -1;
		LastActionIndex = 0;
		LastGameIndex = 0;
		DeuceCount = 0;
		HistoryCount = 0;
		foreach (PlayerStats[] row2 in CourtSlotTable)
		{
			foreach (PlayerStats stats2 in row2)
			{
				stats2.ClearAll();
			}
		}
		foreach (PlayerStats stats3 in AverageStats)
		{
			stats3.ClearAll();
		}
		foreach (PlayerStats stats4 in BaselineStats)
		{
			stats4.ClearAll();
		}
		Ladder[0] = (Ladder[1] = 0);
		ResetStats(false);
		// Even slots face -1 and odd slots face +1. BaseDrag and BaseMass snapshot the values
		// before any per-role scaling.
		for (int a3 = 0; a3 < 4; a3++)
		{
			AiController player4 = Players[a3];
			player4.TopSpeed = (player4.PeakSpeed = (Scalar)0);
			player4.Direction.Set(((a3 & 1) == 0) ? (-1) : 1);
			player4.Reset(true);
			player4.Timeline.Reset();
			player4.Profile.Dist[0] = 0;
			player4.Profile.Ace[0] = 0;
			for (int a4 = 0; a4 < 7; a4++)
			{
				player4.Profile.StatTable[a4][0] = 0;
				player4.Profile.StatTable[a4][2] = 0;
				player4.Profile.StatTable[a4][4] = 0;
			}
			player4.BaseDrag = player4.Drag;
			player4.BaseMass = player4.Mass;
			player4.RecoveryTimer.Restart(2.0);
		}
		Camera.Set(1);
		Ball.LastVelocity.x = (Ball.LastVelocity.y = (Ball.LastVelocity.z = (Scalar)0));
		UpdateSpeedDisplay();
		kt = SoundEffect.bas;
		CrowdCount = 1;
		px = BallState.bbo;
		BaseSoundIndex = 0;
		ElapsedTime = (BonusScore = 0);
		MatchPhase phase = MatchPhase.Starting;
		// A tour match is resumed only when the save flag is set and the level is "WorldTour",
		// compared case-insensitively. A training match requires a local, non-playback game with
		// GameType 1 and TcMatch equal to -2.
		bool resumeTour = Helpers.Settings.GetBool("WT_Sav", "InMatch", false) && levelName.Equals("WorldTour", StringComparison.OrdinalIgnoreCase);
		bool trainingMatch = GameMode.fyf != GameMode.MatchPhase.Network && CGameSys.m_DemoMode != DemoMode.Playback && GameType == 1 && Helpers.Settings.GetInt("Intern", "TcMatch", -1, false) == -2;
		if (CGameSys.m_DemoMode != DemoMode.Playback)
		{
			DemoPending = false;
		}
		if (!resumeTour)
		{
			// The seed is kept only when resuming a tour, where the saved state supplies it.
			BallController.Seed = 0u;
		}
		// A recorded demo, a saved tour match or a training match refills the scoring state
		// cleared above. For the file loads, NbSet is restored afterwards. The InMatch flag is
		// cleared before the saved tour match is loaded.
		if (DemoPending || resumeTour || trainingMatch)
		{
			int savedSets = NbSet;
			if (DemoPending)
			{
				CGame.WorldTour.ReadMatchData(CGameSys.m_pDemoFile, CGameSys.m_DemoName, false);
				DemoPending = false;
			}
			else
			{
				if (trainingMatch)
				{
					CGame.WorldTour.LoadMatchFromFile("TrainingClub", false);
				}
				else
				{
					Helpers.Settings.SetValue("WT_Sav", "InMatch", 0.0);
					CGame.WorldTour.LoadMatchFromFile("LastLoaded.match", true);
				}
				NbSet = savedSets;
			}
			IsLineVisible = true;
			// CrowdCount becomes 1 plus every game won in the sets up to BallBoyCount, bounded by
			// the length of GameScores.
			for (int a5 = 0; a5 < Mathf.Min(BallBoyCount + 1, GameScores.Length); a5++)
			{
				for (int a6 = 0; a6 < 2; a6++)
				{
					CrowdCount += GameScores[a5][a6];
				}
			}
			UpdateBoardState(GameScores2[0] == 0 && GameScores2[1] == 0);
			// The starting phase comes from the loaded state.
			phase = kq;
			for (int a7 = 0; a7 < 4; a7++)
			{
				AiController player5 = Players[a7];
				Assert.Check((bool)player5.MaxFatigue, string.Empty);
				if (!(bool)player5.MaxFatigue)
				{
					// A zero MaxFatigue after loading is replaced by 20 percent.
					player5.MaxFatigue = Tuning.Percent(20);
				}
			}
		}
		else
		{
			px = BallState.bbo;
			IsLineVisible = false;
		}
		int humanSlot = -1;
		ForcePreview = Helpers.Settings.GetInt("Record", "ForcePreview", -1, true);
		CGameSys.m_NbPlayer = 2;
		// A value of 4 enables both partners. Bit 1 adds slot 2 to team 0 and bit 2 adds slot 3 to
		// team 1, and an unused partner slot is emptied.
		if (Flags == 4)
		{
			Flags |= 3;
		}
		if ((Flags & 1) != 0)
		{
			Flags2[0] = true;
			CGameSys.m_NbPlayer = 4;
		}
		else
		{
			Players[2].Profile.Soul = PlayerRole.None;
			Flags2[0] = false;
		}
		if ((Flags & 2) != 0)
		{
			Flags2[1] = true;
			CGameSys.m_NbPlayer = 4;
		}
		else
		{
			Players[3].Profile.Soul = PlayerRole.None;
			Flags2[1] = false;
		}
		// Country tour matches keep their existing names, but the names are still written to
		// settings below.
		bool keepNames = CGame.WorldTour.TourScreen != Draw2.ScreenState.None && CGame.WorldTour.CountryMatch;
		for (int team = 0; team < 2; team++)
		{
			if (!keepNames)
			{
				if (!Flags2[team])
				{
					// Singles use the short name, with the tag cut to 5 characters.
					PlayerNames[team] = (PlayerTags[team] = Players[team].Style.ShortName);
					if (PlayerTags[team].Length > 5)
					{
						PlayerTags[team] = PlayerTags[team].Substring(0, 5);
					}
				}
				else
				{
					PlayerNames[team] = Players[team].Style.ShortName + " / " + Players[team + 2].Style.ShortName;
					PlayerTags[team] = string.Empty;
					// For each partner the tag takes up to 3 characters of the last word of the
					// full name. For example, "Xa Yzw" gives "Yzw", and the two parts are joined
					// with "/".
					for (int member = 0; member < 2; member++)
					{
						string text = Players[team + member * 2].Style.Name;
						int lastSpace = -1;
						int length = text.Length;
						for (int c = 0; c < length - 1; c++)
						{
							if (text[c] == ' ')
							{
								lastSpace = c;
							}
						}
						// A last word shorter than 2 characters falls back to the short name. For
						// example, "Xa Y" has length 4 and its last space at 2, and 4-2 is below
						// 3.
						if (length - lastSpace < 3)
						{
							text = Players[team + member * 2].Style.ShortName;
							lastSpace = -1;
							length = text.Length;
							for (int c2 = 0; c2 < length - 1; c2++)
							{
								if (text[c2] == ' ')
								{
									lastSpace = c2;
								}
							}
						}
						PlayerTags[team] += text.Substring(lastSpace + 1, Mathf.Min(text.Length - (lastSpace + 1), 3));
						if (member == 0)
						{
							PlayerTags[team] += "/";
						}
					}
				}
			}
			Helpers.Settings.SetString("Intern", (team == 0) ? "Team1" : "Team2", PlayerNames[team]);
			Helpers.Settings.SetString("Intern", (team == 0) ? "Team1s" : "Team2s", PlayerTags[team]);
		}
		// A setting of 0 always gives IsLoaded true. A setting of 1 gives true only if some slot
		// is human. Any other value gives false, and a false IsLoaded sets RoundClock to -1.
		int noPause = Helpers.Settings.GetInt("Game", "NoPauseInCPUvsCPU", 1, true);
		if (noPause != 0)
		{
			IsLoaded = false;
			if (noPause == 1)
			{
				for (int a8 = 0; a8 < 4; a8++)
				{
					if (Players[a8].Profile.Soul == PlayerRole.Human)
					{
						IsLoaded = true;
					}
				}
			}
			if (!IsLoaded)
			{
				AiController.RoundClock = (Scalar)(-1);
			}
		}
		else
		{
			IsLoaded = true;
		}
		for (int a9 = 0; a9 < 4; a9++)
		{
			AiController player6 = Players[a9];
			player6.Settings.SetDouble("Soul", (double)(byte)player6.Profile.Soul, Helpers.Settings);
			if (player6.Profile.Soul == PlayerRole.None)
			{
				continue;
			}
			player6.SimulateRun();
			player6.UpdateCoachingDisplay();
			// Players start at Y = 1220 times their direction. In doubles X is 250 times the
			// direction, otherwise 0, and slots 2 and 3 are mirrored.
			player6.ArcTarget.y = (player6.PosY = (Scalar)(1220 * player6.Direction));
			player6.PosZ = (Scalar)0;
			player6.PosX = (Scalar)(Flags2[a9 & 1] ? (250 * player6.Direction) : 0);
			if ((a9 & 2) != 0)
			{
				player6.PosX = -player6.PosX;
			}
			player6.ArcTarget.x = player6.PosX;
			player6.BaseDrag = player6.Drag;
			player6.BaseMass = player6.Mass;
			// Network players take drag and mass from the Arcade setting, tiredness from
			// IsDoubles, and a human's level is capped at PlayerOneScore + 1.
			if (GameMode.fyf == GameMode.MatchPhase.Network)
			{
				player6.Drag = MaterialsA[(int)Arcade];
				player6.Mass = MaterialsB[(int)Arcade];
				player6.Profile.Tiredness = (byte)Helpers.ToInt(IsDoubles);
				if (player6.Profile.Soul == PlayerRole.Human)
				{
					if (CGameSys.m_DemoMode != DemoMode.Playback)
					{
						player6.Profile.Level = (sbyte)Mathf.Min(PlayerOneScore + 1, (int)player6.Profile.Level);
					}
					if (SkillMode != SkillModeKind.Off)
					{
						player6.Profile.AutoPos = AutoPosKind.Auto;
					}
				}
			}
			else if (humanSlot == -1 && player6.Profile.Soul == PlayerRole.Human && player6.Drag > 1)
			{
				humanSlot = a9;
			}
			if (CGameSys.m_DemoMode == DemoMode.Playback && ForcePreview != -1 && player6.Profile.Soul == PlayerRole.Human)
			{
				player6.Profile.Level = (sbyte)ForcePreview;
			}
			player6.RefreshLevelPhase();
			// Computer players get 125 percent drag and 90 percent mass, applied after BaseDrag
			// and BaseMass were captured.
			if (CGameSys.m_DemoMode != DemoMode.Playback && player6.Profile.Soul == PlayerRole.Computer)
			{
				player6.Drag *= Tuning.Percent(125);
				player6.Mass *= Tuning.Percent(90);
			}
		}
		if (CGameSys.m_DemoMode != DemoMode.Playback && humanSlot != -1 && CGame.WorldTour.TourScreen == Draw2.ScreenState.None)
		{
			SyncPlayerSides(humanSlot);
		}
		kq = MatchPhase.Starting;
		HasBackhandOverride = GameMode.fyf == GameMode.MatchPhase.Network || IsFollowing;
		// In tour matches each team's rank and rating are averaged over its partners. A strong
		// computer player facing a much lower-ranked team gets Limits[0] of 50 or 75, depending on
		// its Confidence. For example, with its own rank 10, the first rule needs an opposing rank
		// above 130 and a rating over 130 percent of the opponents'.
		if (CGame.WorldTour.TourScreen == Draw2.ScreenState.Tour)
		{
			int[] ranks = new int[2];
			Scalar[] ratings = new Scalar[2] { (Scalar)0, (Scalar)0 };
			for (int b1 = 0; b1 < CGameSys.m_MaxPlayers; b1++)
			{
				AiController player7 = Players[b1];
				if (player7.Profile.Soul == PlayerRole.None)
				{
					continue;
				}
				player7.UpdateFormModifiers();
				if (b1 >= 2)
				{
					// The averaging uses integer division, and it relies on slots 0 and 1 being
					// filled before slots 2 and 3.
					ranks[b1 & 1] = (player7.Style.Rank + ranks[b1 & 1]) / 2;
					ratings[b1 & 1] = (player7.Rating + ratings[b1 & 1]) / 2;
				}
				else
				{
					ranks[b1] = player7.Style.Rank;
					ratings[b1] = player7.Rating;
				}
			}
			for (int b2 = 0; b2 < CGameSys.m_MaxPlayers; b2++)
			{
				AiController player8 = Players[b2];
				if (player8.Profile.Soul != PlayerRole.Computer || player8.Style.TourNum == -1 || player8.IsLocked)
				{
					continue;
				}
				if (ranks[(b2 & 1) ^ 1] > player8.Style.Rank * 3 + 100 && player8.Rating > ratings[(b2 & 1) ^ 1] * Tuning.Percent(130))
				{
					if (player8.Confidence > Tuning.Percent(95))
					{
						player8.Limits[0] = 50;
					}
					else if (player8.Confidence > Tuning.Percent(85))
					{
						player8.Limits[0] = 75;
					}
				}
				else if (ranks[(b2 & 1) ^ 1] > player8.Style.Rank * 2 + 50 && player8.Confidence > Tuning.Percent(95) && player8.Rating > ratings[(b2 & 1) ^ 1] * Tuning.Percent(120))
				{
					player8.Limits[0] = 75;
				}
			}
		}
		// The scene objects are created only on the first init. Render queue 2990 draws the trace
		// before the preview at 3010.
		if (DangerZoneObject == null)
		{
			DangerZoneObject = new SceneObject("DangerZone", SceneObject.MaterialMode.Transparent, false);
			BallTraceObject = new SceneObject("BallTrace", SceneObject.MaterialMode.Transparent, false);
			if (BallTraceObject.Material != null)
			{
				BallTraceObject.Material.renderQueue = 2990;
			}
			BallPreviewObject = new SceneObject("BallPreview", SceneObject.MaterialMode.Transparent, false);
			BallPreviewObject.SetVisible(false);
			if (BallPreviewObject.Material != null)
			{
				BallPreviewObject.Material.renderQueue = 3010;
			}
			BallShadowObject = new SceneObject("BallShadow", SceneObject.MaterialMode.Transparent, false);
			BallShadowObject.SetVisible(false);
			Aim.Pointer = new SceneObject("Aiming", SceneObject.MaterialMode.Transparent, true); // the human's aiming markers, on the aim marks' model
			Aim.Center = new SceneObject("Aiming", SceneObject.MaterialMode.Transparent, true);
			Aim.Arrow = new SceneObject("Aiming", SceneObject.MaterialMode.Transparent, true);
		}
		BallController.Load(Helpers.Settings.GetInt(levelName, "Stadium", -1, true)); // the level's stadium, as SetupCourt reads it
		BallController.ChangeMode(CGameTe.GetStadiumType(), true);
		// Players are reset before the replay is initialized and the court mesh is built. Skill
		// levels, scores and the first point follow.
		ResetAllPlayers();
		CGameTe.ReplayController.InitializeReplay(Players);
		BuildCourtMesh(false);
		CrowdNoise = (HasBackhandOverride ? GameMode.DefaultCrowdNoise : 0);
		for (int b3 = 0; b3 < 4; b3++)
		{
			AiController player9 = Players[b3];
			if (player9.Profile.Soul != PlayerRole.None)
			{
				player9.UpdateSkillLevels(false, false);
			}
		}
		ReportScores();
		BottomFrame = MathUtil.Max(Tuning.Percent(BaseStep), BottomFrame);
		StartPoint(MatchMode != 0, true);
		UpdateStatistics(false);
		for (int b4 = 0; b4 < 4; b4++)
		{
			AiController player10 = Players[b4];
			if (player10.Profile.Soul != PlayerRole.None)
			{
				// Each occupied player's animator is updated at zero time, so the pose is applied
				// before targets are snapshotted and starts committed.
				player10.PlayAnimation(-1, false);
				player10.Animator.Animator.Update(0f);
				player10.SnapshotTargets();
				player10.CommitStarts();
			}
		}
		SubmitMatchReport();
		CustomHudScreen = null;
		// Each HUD menu found is made current and entered in turn. The previously current menu is
		// restored at the end.
		if ((int)CGameSys.m_Menu != -2)
		{
			Menu previous = MenuSystem.CurrentMenu;
			HudScreen = MenuSystem.FindMenu("Hud");
			if (HudScreen != null)
			{
				MenuSystem.CurrentMenu = HudScreen;
				HudScreen.OnEnter(false);
			}
			HudAboveScreen = MenuSystem.FindMenu("HudAbove");
			if (HudAboveScreen != null)
			{
				MenuSystem.CurrentMenu = HudAboveScreen;
				HudAboveScreen.OnEnter(false);
			}
			AnnounceScreen = MenuSystem.FindMenu("InGameAnnounce");
			if (FxNumHandle == null)
			{
				FxNumHandle = CGameSys.CreateTrackEntry("Intern", "FxNum", -2f);
				EndTimer = CGameSys.CreateTrackEntry("Intern", "FxSubNum", -2f);
			}
			if (CGame.WorldTour.TourScreen != Draw2.ScreenState.None)
			{
				// The tournament's own custom HUD is used when it is not empty; otherwise its
				// category's HUD is used.
				Draw2.Tournament tournament = CGame.WorldTour.Banks[Helpers.Settings.GetInt("WT_Intern", "TrnNum", 0, true)];
				Draw2.TournamentCategory category = CGame.WorldTour.Categories[(int)tournament.Category];
				CGameTe.MainGame.CourtId = ((tournament.CustomHud.Length > 0) ? tournament.CustomHud : category.CustomHud);
			}
			else
			{
				CourtId = Helpers.Settings.GetString("Menu", "CustomHud", null);
			}
			if (CourtId != null && CourtId != null)
			{
				CustomHudScreen = MenuSystem.FindMenu(CourtId);
				if (CustomHudScreen != null)
				{
					MenuSystem.CurrentMenu = CustomHudScreen;
					CustomHudScreen.OnEnter(false);
				}
			}
			MenuSystem.CurrentMenu = previous;
		}
		CGameTe.RefreshCursorState();
		Aim.Aiming = AimMode.Off;
		Aim.Progress = 0;
		ClipIndex = -1;
		HeldButtons = ButtonMask.None;
		ActionMode = 0;
		ApplauseTimer = (ExtraCueTime = (Scalar)(AudioDeadline = 0));
		GameMode.PointCounter = 0;
		FirstServeFlag = false;
		ArrowFrame = (Scalar)0;
		ElapsedTime2 = 0f;
		CameraHeight = Draw2.RandomUnit();
		InjuredPlayer = -1;
		IsMuted = false;
		CGameTe.ButtonBinding15.Restart(0.0);
		Helpers.Settings.SetValue("StatTeam1Set5", "Score", 0.0);
		Helpers.Settings.SetValue("StatTeam2Set5", "Score", 0.0);
		CGameSys.m_Random.Reseed();
		// A match resumed in one of these phases restores the server from the Ladder comparison,
		// with team 0 chosen only when it leads. The second argument tells whether a team gave up.
		if (phase == MatchPhase.wg || phase == MatchPhase.SetBreak)
		{
			RestoreServer((Ladder[0] > Ladder[1]) ? 0 : 1, GiveUpTeam != -1);
			CameraAngle = -1f;
		}
		InputScale = 1f;
		CGameTe.ActiveCamera.Update(1f, true);
		if (CGameTe.LodSetting.GetValue() < 4 || BallController.fw != ViewKind.bdl)
		{
			SetFrame(NoFrame, false);
		}
		if ((int)CGameTe.ShadowQuality < 4)
		{
			SetCameraMode(-1);
		}
	}

	/// <summary>
	/// Writes the shader float "_ColorScale" on the target's material. Both the target and its
	/// Material must be non-null.
	/// </summary>
	internal static void SetColorScale(SceneObject target, float scale)
	{
		target.Material.SetFloat("_ColorScale", scale);
	}
}
