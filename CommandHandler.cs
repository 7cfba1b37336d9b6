internal partial class CommandHandler : WorldTourHandler
{
	/// <summary>
	/// Set by the UpdateCharSheet action to its first integer parameter modulo 4. Read by the
	/// char-sheet drag and by PlayAnim to index CGameTe.MainGame.Players.
	/// </summary>
	internal static int SelectedCharIndex;

	/// <summary>
	/// Holds player.PrevHeight from the last char-sheet camera layout. TryHandleDrag compares it
	/// with the current value to decide whether the layout must be rebuilt.
	/// </summary>
	internal static Scalar LastBallScale;

	/// <summary>
	/// Stores .dmo file names in up to 100 rows of 1000 entries each, for a capacity of 100000.
	/// LoadDmoInfo allocates the rows on demand and fills them, GetDmoName reads them, and
	/// ReleaseDmoData clears them.
	/// </summary>
	internal static string[][] DmoNames = new string[100][];

	/// <summary>
	/// Starts at -1 so that it can never equal SelectedCharIndex, which starts at 0. The first
	/// char-sheet drag therefore always builds the camera layout.
	/// </summary>
	internal static int LastSelectedIndex = -1;

	/// <summary>
	/// Reusable buffer for the two "Score0N" localization keys that SetInTcMatch builds on each
	/// call.
	/// </summary>
	private static readonly string[] ScoreKeys = new string[2];

	public CommandHandler()
	{
	}

	/// <summary>
	/// Maps a command keyword to a GameCommandId, stores it in entry.Kind as an ActionKind, and
	/// RunItemAction casts it back later. Parameters are read in one of two ways. Some commands
	/// hand parsing to context.ParseActionParams, which returns the new read position. The others
	/// set paramCount and optionalCount for the shared loop below. Keywords not matched here go to
	/// the base handler, and its result is returned. Matched keywords return true even when a
	/// warning was logged.
	/// </summary>
	public override bool TryHandleEvent(MenuItem context, MenuItem.ActionEntry entry, string command, string line, ref int position, Menu parser)
	{
		int paramCount = 0;
		int optionalCount = 0;
		bool handled = true;
		EvalContext.ParseOk = true;
		if (command == "updatestats")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.UpdateStats;
		}
		else if (command == "replay" || command == "startreplay")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.StartReplay;
		}
		else if (command == "stopreplay")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.StopReplay;
		}
		else if (command == "updatecharsheet")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.UpdateCharSheet;
			position = context.ParseActionParams(entry, command, line, position, parser, MenuItem.ActionKind.None, 1, 0);
		}
		else if (command == "traincfg")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.TrainConfig;
			position = context.ParseActionParams(entry, command, line, position, parser, MenuItem.ActionKind.SlideCfg, 1, 0);
		}
		else if (command == "autoretrain")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.AutoRetrain;
			paramCount = 2;
		}
		else if (command == "resetstat")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.ResetStat;
			position = context.ParseActionParams(entry, command, line, position, parser, MenuItem.ActionKind.None, 0, 0);
		}
		else if (command == "deleteplayer")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.DeletePlayer;
			paramCount = 1;
		}
		else if (command == "rejectclient")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.RejectClient;
		}
		else if (command == "rematch")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.Rematch;
		}
		else if (command == "getnbgameelo")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.GetNbGameElo;
			position = context.ParseActionParams(entry, command, line, position, parser, MenuItem.ActionKind.None, 0, 0);
		}
		else if (command == "updatehelper")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.UpdateHelper;
		}
		else if (command == "updatesimpleskill")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.UpdateSimpleSkill;
			paramCount = 2;
		}
		else if (command == "setoutfitcfg")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.SetOutfitConfig;
			paramCount = 2;
		}
		else if (command == "getoutfitcfg")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.GetOutfitConfig;
			paramCount = 1;
		}
		else if (command == "cancelelopenalty")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.CancelEloPenalty;
		}
		else if (command == "playanim")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.PlayAnim;
			paramCount = 1;
		}
		else if (command == "updatecamera3d")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.UpdateCamera3D;
			paramCount = 2;
		}
		else if (command == "updatecrowddensity")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.UpdateCrowdDensity;
			// A count of zero means the shared loop does not run and no parameter chain is created
			// for this command.
			paramCount = 0;
		}
		else if (command == "getmatchlogname")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.GetMatchLogName;
			position = context.ParseActionParams(entry, command, line, position, parser, MenuItem.ActionKind.None, 1, 0);
		}
		else if (command == "formatteamname")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.FormatTeamName;
			position = context.ParseActionParams(entry, command, line, position, parser, MenuItem.ActionKind.None, 2, 0);
		}
		else if (command == "setintcmatch")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.SetInTcMatch;
			position = context.ParseActionParams(entry, command, line, position, parser, MenuItem.ActionKind.None, 0, 0);
		}
		else if (command == "deletetcmatch")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.DeleteTcMatch;
		}
		else if (command == "loaddmoinfo")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.LoadDmoInfo;
			position = context.ParseActionParams(entry, command, line, position, parser, MenuItem.ActionKind.None, 2, 0);
		}
		else if (command == "getdmoname")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.GetDmoName;
			position = context.ParseActionParams(entry, command, line, position, parser, MenuItem.ActionKind.None, 1, 0);
		}
		else if (command == "demoskip")
		{
			// RunItemAction reads slot 0 as the replay kind, slots 1 to 3 as flags and slots 4 to
			// 8 as skill bits. With 8 of the 9 optional, only slot 0 is required.
			entry.Kind = (MenuItem.ActionKind)GameCommandId.DemoSkip;
			paramCount = 9;
			optionalCount = 8;
		}
		else if (command == "getcrashloguploadprogress")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.GetCrashLogUploadProgress;
			position = context.ParseActionParams(entry, command, line, position, parser, MenuItem.ActionKind.None, 0, 0);
		}
		else if (command == "sendcrashreport")
		{
			// With one of the two parameters optional, a single parameter is accepted.
			// RunItemAction then checks NodeCount to choose between starting a report and clearing
			// the pending flag.
			entry.Kind = (MenuItem.ActionKind)GameCommandId.SendCrashReport;
			paramCount = 2;
			optionalCount = 1;
		}
		else if (command == "updatecourtlod")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.UpdateCourtLod;
			paramCount = 1;
		}
		else if (command == "updateshadowcasting")
		{
			entry.Kind = (MenuItem.ActionKind)GameCommandId.UpdateShadowCasting;
			paramCount = 1;
		}
		else
		{
			handled = false;
		}
		// Only the commands that set paramCount get a fresh action chain. Each ParseInto call adds
		// the next parameter read from line and moves position forward.
		if (paramCount != 0)
		{
			entry.Parameters = MenuItem.CreateActionChain(0);
			int parsed = 0;
			while (parsed < paramCount)
			{
				// Each parameter is parsed in turn, and parsing stops at the first one that clears
				// EvalContext.ParseOk. The flag is set to true at entry so that a command with no
				// parameters never warns.
				position = entry.Parameters.ParseInto(line, position, context, parser, -2, false);
				if (!EvalContext.ParseOk)
				{
					break;
				}
				parsed++;
			}
			// A short list still counts as valid once the required part is present. For demoskip
			// the required part is 9 - 8 = 1, so stopping after one parameter restores ParseOk and
			// no warning is logged. Stopping at zero keeps the failure.
			if (parsed >= paramCount - optionalCount)
			{
				EvalContext.ParseOk = true;
			}
		}
		// This check runs for every keyword. An unmatched keyword never touches ParseOk after it
		// is set at entry, so it never logs this warning. The item number shown is
		// parser.ItemTotal + 1.
		if (!EvalContext.ParseOk)
		{
			UnityEngine.Debug.LogFormat("warning: not enough parameters specified after '{0}' in Item '{1}/{2:D}/{3}'\n", new object[]
			{
				command,
				parser.Name,
				parser.ItemTotal + 1,
				context.Display.Name
			});
		}
		bool result;
		if (!handled)
		{
			result = base.TryHandleEvent(context, entry, command, line, ref position, parser);
		}
		else
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Handles only the "imagecharsheet" keyword. It switches the item into CharSheet mode, which
	/// TryHandleDrag then checks for, and reads an optional width token and then an optional height
	/// token. The height is read only when a width was found. Missing tokens log a warning but the
	/// keyword still counts as handled, so the method returns true. Any other keyword goes to the
	/// base handler.
	/// </summary>
	public override bool TryHandleText(MenuItem context, ref string keyword, string line, ref int position, Menu parser, ref int start, ref int end, ref bool modified)
	{
		bool handled = keyword.Equals("imagecharsheet");
		bool result;
		if (handled)
		{
			context.Mode = MenuItem.ConsoleMode.CharSheet;
			context.Params.EnsureNodes(2);
			string text = Helpers.ReadToken(line, ref position, true, false);
			if (text.Length > 0)
			{
				// The size expressions are evaluated by MenuSystem.FocusedMenu, not by the parser
				// menu that is being read.
				context.Display.Bounds.width = MenuSystem.FocusedMenu.EvalFloat(text);
				text = Helpers.ReadToken(line, ref position, true, false);
				if (text.Length > 0)
				{
					context.Display.Bounds.height = MenuSystem.FocusedMenu.EvalFloat(text);
				}
				else
				{
					UnityEngine.Debug.LogFormat("warning: not Height specified after '{0}' in Item '{1}/{2:D}/{3}'\n", new object[]
					{
						keyword,
						parser.Name,
						parser.ItemTotal + 1,
						context.Display.Name
					});
				}
			}
			else
			{
				UnityEngine.Debug.LogFormat("warning: not Width specified after '{0}' in Item '{1}/{2:D}/{3}'\n", new object[]
				{
					keyword,
					parser.Name,
					parser.ItemTotal + 1,
					context.Display.Name
				});
			}
			handled = true;
		}
		if (!handled)
		{
			result = base.TryHandleText(context, ref keyword, line, ref position, parser, ref start, ref end, ref modified);
		}
		else
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// For CharSheet items, fits the 3D menu camera's viewport over the item and places the
	/// selected player in front of it. It then applies the turn angle from settings and returns
	/// false. Items in any other mode are passed to the base handler.
	/// </summary>
	public override bool TryHandleDrag(MenuItem context, UnityEngine.Vector2 offset, ref MenuEntry.DisplayFlags flags, bool visible, Menu parser)
	{
		MenuItem.ConsoleMode mode = context.Mode;
		bool result;
		if (mode != MenuItem.ConsoleMode.CharSheet)
		{
			result = base.TryHandleDrag(context, offset, ref flags, visible, parser);
		}
		else
		{
			AiController[] players = CGameTe.MainGame.Players;
			AiController player = players[CommandHandler.SelectedCharIndex];
			UnityEngine.Rect rect = context.Display.Bounds;
			rect.position += offset + context.Display.Offset;
			UnityEngine.Camera camera = CGameSys.m_pCurrent.m_CameraMenu3D;
			if (camera != null)
			{
				// The viewport and model placement are rebuilt only when the camera object is
				// inactive, the selected player changed, or that player's PrevHeight changed. The
				// caches are updated first so the next call can skip this block. The turn angle
				// below is applied on every call.
				if (!camera.gameObject.activeSelf || CommandHandler.SelectedCharIndex != CommandHandler.LastSelectedIndex || CommandHandler.LastBallScale != player.PrevHeight)
				{
					CommandHandler.LastSelectedIndex = CommandHandler.SelectedCharIndex;
					CommandHandler.LastBallScale = player.PrevHeight;
					float height = 1.71125f;
					float zoom = 2f;
					// 0.017453292 is π/180, so focal is 0.5 / tan(half the field of view in
					// radians). For a 60° field: tan 30° ≈ 0.577, focal ≈ 0.866, and distance ≈ 2
					// × 1.71125 × 1.1 × 0.866 ≈ 3.26.
					float focal = 0.5f / UnityEngine.Mathf.Tan(camera.fieldOfView * 0.5f * 0.017453292f);
					float distance = zoom * height * 1.1f * focal;
					// This runs after distance is computed, so only the vertical offset sees the
					// extra height. It adds 0.02 per unit of PrevHeight above 200. For example,
					// 210 adds 0.2 and any value of 200 or less adds nothing.
					height += 2f * UnityEngine.Mathf.Max(0f, player.PrevHeight.ToFloat() - 200f) * 0.01f;
					// Camera.pixelRect measures from the bottom-left of the screen while GUI rects
					// measure from the top-left. The y coordinate is therefore flipped using the
					// screen height.
					rect = CustomGui.ToScreenRect(rect);
					rect.y = (float)UnityEngine.Screen.height - rect.yMax;
					// Scales the rect by zoom around its center. The position is computed from the
					// old size, and only then is the size multiplied. For example, 100×200
					// centered at (50,100) becomes 200×400 at (-50,-100).
					rect.position = rect.center - rect.size * zoom * 0.5f;
					rect.size *= zoom;
					// Places the anchor distance units ahead of the camera on local z and lowers
					// it by half the height, which centers the model vertically in view.
					player.Anchor.localPosition = camera.transform.localPosition + new UnityEngine.Vector3(0f, -height * 0.5f, distance);
					camera.pixelRect = rect;
					// The clip planes enclose 2 units on either side of the model. The near plane
					// never goes below 0.1.
					camera.nearClipPlane = UnityEngine.Mathf.Max(0.1f, distance - 2f);
					camera.farClipPlane = distance + 2f;
					// Only the selected player's Root stays active. Every other player with a Root
					// is hidden, and its Animator.ctp is set to ActionId.Idle.
					for (int i = 0; i < players.Length; i++)
					{
						AiController other = players[i];
						if (other.Root != null)
						{
							other.Root.SetActive(i == CommandHandler.SelectedCharIndex);
							if (i != CommandHandler.SelectedCharIndex)
							{
								other.Animator.ctp = ActionId.Idle;
							}
						}
					}
				}
			}
			// The setting is measured in 2048 steps per full turn. For example, CharSheetAng 512
			// gives a yaw of 180 - 90 = 90°.
			player.Anchor.localEulerAngles = new UnityEngine.Vector3(0f, 180f - Helpers.Settings.GetFloat("Intern", "CharSheetAng", 0f) * 360f / 2048f, 0f);
			player.MenuObject.crd();
			CGameSys.m_VisibilityCameraMenu3D.crd();
			CGameTe.HasPendingRender = true;
			result = false;
		}
		return result;
	}

	/// <summary>
	/// Demo names and panel resources are released before Shutdown runs.
	/// </summary>
	public override void Unload()
	{
		this.ReleaseDmoData();
		this.Shutdown();
	}

	/// <summary>
	/// Releases LastPanel and sets it to null, then calls ReleaseResources. It clears every name in
	/// every allocated row and then drops the row itself, so the next LoadDmoInfo allocates fresh
	/// rows.
	/// </summary>
	internal void ReleaseDmoData()
	{
		if (this.LastPanel != null)
		{
			this.LastPanel.Release();
			this.LastPanel = null;
		}
		this.ReleaseResources();
		for (int i = 0; i < CommandHandler.DmoNames.Length; i++)
		{
			if (CommandHandler.DmoNames[i] != null)
			{
				for (int j = 0; j < CommandHandler.DmoNames[i].Length; j++)
				{
					CommandHandler.DmoNames[i][j] = null;
				}
				CommandHandler.DmoNames[i] = null;
			}
		}
	}

	public override void RefreshCurrentMenu(Menu.LoadFlags action)
	{
		// The base refresh runs first. The HUD screens are refreshed afterwards only when
		// HudAboveScreen exists.
		base.RefreshCurrentMenu(action);
		if (CGameTe.MainGame.HudAboveScreen != null)
		{
			// HUD screens are refreshed only outside menus, or while no menu covers the screen (IsMenuActive
			// unset) and the menu group is in-game (IsInMenuGroup).
			if ((int)CGameSys.m_Menu <= 0 || (!MenuSystem.IsMenuActive && MenuSystem.IsInMenuGroup))
			{
				MenuSystem.RefreshMenu(CGameTe.MainGame.HudAboveScreen, Menu.LoadFlags.git);
				MenuSystem.RefreshMenu(CGameTe.MainGame.CustomHudScreen, Menu.LoadFlags.git);
			}
		}
	}

	/// <summary>
	/// Runs the action at context.Actions[index] by casting entry.Kind back to GameCommandId.
	/// Commands that produce a value write it to parameter slot -1. Most cases return false
	/// directly. ReadKeys and UpdateVolume break out and also run the base action, as do ids not
	/// listed here.
	/// </summary>
	public override bool RunItemAction(MenuItem context, ref int index, int count, ref bool wait, ref int jump, MenuItem caller = null)
	{
		MenuItem.ActionEntry entry = context.Actions[index];
		GameCommandId command = (GameCommandId)entry.Kind;
		switch (command)
		{
		case GameCommandId.TogglePause:
			CGameSys.m_pCurrent.SetPause(!CGameSys.m_Pause, 1);
			return false;
		case GameCommandId.QuitMatch:
		{
			// When kq is 4 or 5, nothing happens. Otherwise an online session queues
			// PendingSessionAction (2 if fyh is set, else 1) and updates player flags, while any
			// other phase ends the match. Both paths then call SetActive(9, true).
			bool inMatch = (int)CGameTe.MainGame.kq >= 4 && (int)CGameTe.MainGame.kq < 6;
			if (!inMatch)
			{
				if (GameMode.fyf == GameMode.MatchPhase.Online)
				{
					CGameTe.PendingSessionAction = (GameMode.fyh ? 2 : 1);
					CGameTe.UpdatePlayerFlags();
				}
				else
				{
					CGameTe.MainGame.EndMatch(1, true);
				}
				OnlineState.SetActive(9, true);
			}
			return false;
		}
		case GameCommandId.UpdateStats:
			CGameTe.MainGame.UpdateStatistics(false);
			return false;
		case GameCommandId.StartReplay:
			wait = CGameTe.StartReplay();
			return false;
		case GameCommandId.StopReplay:
			CGameTe.EndReplay();
			return false;
		case GameCommandId.UpdateCharSheet:
		{
			string text = entry.Parameters.GetString(-1);
			// The C# remainder keeps its sign, so a negative parameter gives a negative index. The
			// player lookup below clamps that index to 0. The animation-state text comes from slot
			// -1.
			CommandHandler.SelectedCharIndex = entry.Parameters.GetInt(0) % 4;
			AiController player = CGameTe.MainGame.Players[UnityEngine.Mathf.Max(0, CommandHandler.SelectedCharIndex)];
			player.AnimationState = text;
			player.Style.bgk(player.AnimationState);
			player.RebuildModel(true);
			return false;
		}
		case GameCommandId.TrainConfig:
			CGameTe.ApplyEditSheetValue(context, entry, count, ref wait, ref jump);
			return false;
		case GameCommandId.AutoRetrain:
			CGameTe.ApplyTrainingCaps(entry);
			return false;
		case GameCommandId.ResetStat:
		{
			// Reads the current parameter as a string, or an empty string if absent, and saves
			// basic stats for player 0 only.
			string name = entry.Parameters.Current.AsString(string.Empty, false);
			CGameTe.MainGame.Players[0].SaveBasicStats(name);
			return false;
		}
		case GameCommandId.DeletePlayer:
		{
			string fileName = entry.Parameters.GetString(0);
			// Adds the .Ini extension when needed and resolves the name inside the profile folder
			// before deleting the file.
			fileName = DataFile.EnsureExtension(fileName, ".Ini");
			string path = CGameSys.BuildProfilePath(fileName, null);
			DataFile.DeleteFile(path);
			return false;
		}
		case GameCommandId.RejectClient:
		case GameCommandId.Rematch:
		case GameCommandId.CancelEloPenalty:
		case GameCommandId.OnlineDecline:
		case GameCommandId.PlayerReady:
		case GameCommandId.OnlineAccept:
		{
			// Of these six commands, only two set the ready flag here: PlayerReady, and
			// RejectClient when NW_Intern/PlayerCfg equals 4. The other four do nothing.
			bool setReady = command == GameCommandId.PlayerReady || (command == GameCommandId.RejectClient && Helpers.Settings.GetInt("NW_Intern", "PlayerCfg", 0, true) == 4);
			if (setReady)
			{
				OnlineState.SetReadyFlag(true);
			}
			return false;
		}
		case GameCommandId.OnlineIdle:
			return false;
		case GameCommandId.GetNbGameElo:
		{
			int nbGame = Helpers.Settings.GetInt("OnlineRanking", "NbGame", 0, true);
			int nbGiveUp = Helpers.Settings.GetInt("OnlineRanking", "NbGiveUp", 0, true);
			// Gives the give-up percentage rounded to nearest by adding half of nbGame before
			// dividing. For example, 7 of 20 gives (700 + 10) / 20 = 35, so the text is "20 -35%".
			// Zero games gives 0% instead of dividing by zero.
			OnlineState.RankingText = string.Format("{0:D} -{1:D}%", nbGame, (nbGame != 0) ? ((nbGiveUp * 100 + (nbGame >> 1)) / nbGame) : 0);
			entry.Parameters.SetString(OnlineState.RankingText, -1, false);
			return false;
		}
		case GameCommandId.UpdateHelper:
			// Runs only when fyf is at most 0 and the demo mode is bci. For each of the four
			// computer-controlled players, it reloads settings from the section named by that
			// player's AnimationState.
			if ((int)GameMode.fyf <= 0 && CGameSys.m_DemoMode == DemoMode.bci)
			{
				for (int i = 0; i < 4; i++)
				{
					AiController player = CGameTe.MainGame.Players[i];
					if (player.Profile.Soul == PlayerRole.Computer)
					{
						// AutoPos defaults to 2 and is clamped to 0..2. Level is Preview + 1, so
						// the default Preview of 2 gives level 3.
						player.Profile.AutoPos = (AutoPosKind)UnityEngine.Mathf.Clamp(Helpers.Settings.GetInt(player.AnimationState, "AutoPos", 2, true), 0, 2);
						player.Profile.Level = (sbyte)(Helpers.Settings.GetInt(player.AnimationState, "Preview", 2, true) + 1);
						player.RefreshLevelPhase();
						player.Drag = new Scalar(Helpers.Settings.GetString(player.AnimationState, "BallDiffScale", "1"));
						player.Mass = new Scalar(Helpers.Settings.GetString(player.AnimationState, "PrecisionScale", "1"));
						player.Profile.BallDiffScale = player.Drag.ToFloat();
						player.Profile.PrecisionScale = player.Mass.ToFloat();
						if (i == 0)
						{
							// Only player 0 drives the side sync. It passes -1 when Drag is 1 or
							// less and 0 otherwise.
							CGameTe.MainGame.SyncPlayerSides((player.Drag <= 1) ? (-1) : 0);
						}
					}
				}
			}
			return false;
		case GameCommandId.UpdateSimpleSkill:
		{
			string name = entry.Parameters.GetString(0);
			// The player index is clamped to 0..3, as in the other per-player commands. Skills are
			// loaded by name and then written back to that player's save.
			int playerIndex = UnityEngine.Mathf.Clamp(entry.Parameters.GetInt(1), 0, 3);
			AiController player = CGameTe.MainGame.Players[playerIndex];
			player.Load(name);
			player.RefreshLevelPhase();
			player.WriteSkillsToSave(player.foz.Name);
			return false;
		}
		case GameCommandId.SetOutfitConfig:
		{
			int playerIndex = UnityEngine.Mathf.Clamp(entry.Parameters.GetInt(0), 0, 3);
			AiController player = CGameTe.MainGame.Players[playerIndex];
			CGame.WorldTour.um(player.Style, entry.Parameters.GetString(1), Helpers.Settings.GetSection("Outfit_Shortcut", false, false), true);
			player.Style.bhc(player.AnimationState, false);
			return false;
		}
		case GameCommandId.GetOutfitConfig:
		{
			int playerIndex = UnityEngine.Mathf.Clamp(entry.Parameters.GetInt(0), 0, 3);
			AiController player = CGameTe.MainGame.Players[playerIndex];
			CGame.WorldTour.un(player.Style);
			return false;
		}
		case GameCommandId.PlayAnim:
		{
			AiController player = CGameTe.MainGame.Players[CommandHandler.SelectedCharIndex];
			player.Style.bgk(player.AnimationState);
			player.RebuildAnimations(false);
			// The action is clamped to -1..41. A negative value plays Idle and disables the
			// looping component. Any other value plays that action and points the loop at the
			// player's Animator.
			ActionId action = (ActionId)UnityEngine.Mathf.Clamp(entry.Parameters.GetInt(0), -1, 41);
			CGameTe.ero = (((int)action < 0) ? ActionId.Idle : action);
			player.Animator.PlayInFixedTime(CGameTe.ero, 0f, 0);
			CLoopAnim component = ((UnityEngine.Component)CGameSys.m_pCurrent).GetComponent<CLoopAnim>();
			if ((int)action >= 0)
			{
				((UnityEngine.Behaviour)component).enabled = true;
				component.Cycle = player.Animator;
			}
			else
			{
				((UnityEngine.Behaviour)component).enabled = false;
			}
			// Stores the author of the animation being played, or -1.0 when it has none, so the
			// setting always reflects the current action.
			if (player.Actions[(int)CGameTe.ero].Author != null)
			{
				Helpers.Settings.SetString("Intern", "AnimAuthor", player.Actions[(int)CGameTe.ero].Author);
			}
			else
			{
				Helpers.Settings.SetDouble("Intern", "AnimAuthor", -1.0);
			}
			return false;
		}
		case GameCommandId.UpdateCamera3D:
		{
			float height = entry.Parameters.GetFloat(0);
			float distance = entry.Parameters.GetFloat(1);
			// If any of the three compared camera values differs from what the action requests,
			// and Camera/AutoClearCustom is set (default true), Camera/Custom is reset to 0.
			// UpdateCamera runs in every case.
			if (CGameTe.ActiveCamera.fovSmoothing != distance || CGameTe.ActiveCamera.shakeAmount != height || (int)CGameTe.erz != CGameTe.CameraController.GetInt())
			{
				if (Helpers.Settings.GetBool("Camera", "AutoClearCustom", true))
				{
					Helpers.Settings.SetDouble("Camera", "Custom", 0.0);
				}
			}
			CGameTe.UpdateCamera(CGameTe.ActiveCamera, height, distance, true);
			return false;
		}
		case GameCommandId.UpdateCrowdDensity:
			CGameTe.MainGame.BallController.Initialize(false);
			return false;
		case GameCommandId.GetMatchLogName:
		{
			int logIndex;
			// Slot -1 receives the log path, or -1.0 when no path is returned.
			string path = CGameTe.GetMatchLogPath(entry.Parameters.GetBool(0), out logIndex, true);
			if (path != null)
			{
				entry.Parameters.SetString(path, -1, false);
			}
			else
			{
				entry.Parameters.SetDouble(-1.0, -1);
			}
			return false;
		}
		case GameCommandId.FormatTeamName:
			CGameTe.MainGame.FormatScoreText(entry);
			return false;
		case GameCommandId.SetInTcMatch:
			// Builds a score line from the "TrainingClub" match. It lists BallBoyCount + 1 set
			// scores, then the two localized keys built from GameScores2. For example, sets 6/4
			// and 3/2 with GameScores2 {0,1} give "6/4 3/2 - " followed by the localized Score01
			// and Score02 joined by ':'. The line goes to the chat log setting and to slot -1. A
			// failed load writes -1.0 instead.
			if (CGame.WorldTour.LoadMatchFromFile("TrainingClub", false))
			{
				CourtScene scene = CGameTe.MainGame;
				IniFile.IniEntry log = CGameTe.ChatLog.Setting;
				string text = string.Empty;
				for (int j = 0; j < scene.BallBoyCount + 1; j++)
				{
					text += string.Format("{0}{1:D}/{2:D}", (j != 0) ? " " : string.Empty, scene.GameScores[j][0], scene.GameScores[j][1]);
				}
				for (int k = 0; k < 2; k++)
				{
					CommandHandler.ScoreKeys[k] = string.Format("Score0{0:D}", scene.GameScores2[k] + 1);
				}
				text += string.Format(" - {0}:{1}", MenuSystem.GetLocalized(CommandHandler.ScoreKeys[0], true, false), MenuSystem.GetLocalized(CommandHandler.ScoreKeys[1], true, false));
				log.SetValue(text);
				entry.Parameters.SetString(text, -1, false);
			}
			else
			{
				entry.Parameters.SetDouble(-1.0, -1);
			}
			return false;
		case GameCommandId.DeleteTcMatch:
			DataFile.DeleteFile(CGameSys.BuildProfilePath("TrainingClub.match", null));
			return false;
		case GameCommandId.ReadKeys:
			CGameSys.m_pCurrent.ReloadInputBindings();
			// This case and UpdateVolume use break rather than return, so base.RunItemAction also
			// runs after them.
			break;
		case GameCommandId.UpdateVolume:
			CGameTe.ApplyVolumes();
			break;
		case GameCommandId.LoadDmoInfo:
		{
			int dmoCount = 0;
			// A nonzero second parameter lists every .dmo file without testing it. Otherwise each
			// file is set as m_DemoName and must pass TryStartDemoPlayback to be counted. Files
			// that fail are skipped without using a slot.
			bool skipCheck = entry.Parameters.GetDouble(1) != 0.0;
			string folder = CGameSys.m_DataFolder + "Profiles/Demos/";
			string[] files = DataFile.GetFilesInFolder(folder, "*.dmo", true, false, false);
			foreach (string file in files)
			{
				if (!skipCheck)
				{
					CGameSys.m_DemoName = file;
					if (!CGameTe.TryStartDemoPlayback(true))
					{
						continue;
					}
				}
				// The running count is split into a row and a column: the 1235th accepted file
				// (count 1234) lands in row 1, column 234. Reaching row 100 means 100000 names are
				// already stored, so the loop logs a warning and stops.
				int row = dmoCount / 1000;
				if (row >= 100)
				{
					UnityEngine.Debug.LogFormat("Warning: too much .dmo files ! (Max = {0:D})\n", new object[]
					{
						100000
					});
					break;
				}
				if (CommandHandler.DmoNames[row] == null)
				{
					CommandHandler.DmoNames[row] = new string[1000];
				}
				int column = dmoCount % 1000;
				CommandHandler.DmoNames[row][column] = DataFile.EnsureExtension(DataFile.GetFileName(file), string.Empty);
				dmoCount++;
			}
			// Slot -1 receives the number of names stored, not the number of files found.
			entry.Parameters.SetDouble((double)dmoCount, -1);
			return false;
		}
		case GameCommandId.GetDmoName:
		{
			int dmoIndex = (int)entry.Parameters.GetDouble(0);
			// Casting to uint turns a negative index into a huge value, which fails the row check.
			// For example, -1 becomes 4294967295, giving row 4294967.
			uint row = (uint)dmoIndex / 1000u;
			if (row >= 100u)
			{
				UnityEngine.Debug.LogFormat("Warning: GetDmoName requests n°{0:D} => Out of Range ! (Max = {1:D})\n", new object[]
				{
					dmoIndex,
					100000
				});
				entry.Parameters.SetString("OutOfRange", -1, false);
			}
			else
			{
				dmoIndex %= 1000;
				if (CommandHandler.DmoNames[(int)row] == null || CommandHandler.DmoNames[(int)row][dmoIndex] == null)
				{
					UnityEngine.Debug.LogFormat("Warning: GetDmoName requests n°{0:D} => Out of Range ! (Max = {1:D})\n", new object[]
					{
						dmoIndex,
						100000
					});
					entry.Parameters.SetString("OutOfRange", -1, false);
				}
				else
				{
					entry.Parameters.SetString(CommandHandler.DmoNames[(int)row][dmoIndex], -1, false);
				}
			}
			return false;
		}
		case GameCommandId.DemoSkip:
		{
			SkillFlags skills = SkillFlags.None;
			// Parameter 4 + m sets bit m. For example, true in slots 4 and 6 gives 1 | 4 = 5.
			for (int m = 0; m < 5; m++)
			{
				if (entry.Parameters.GetBool(4 + m))
				{
					skills = (skills | (SkillFlags)(1 << m));
				}
			}
			CGameTe.StartDemoMode((ReplayKind)entry.Parameters.GetInt(0), entry.Parameters.GetBool(1), entry.Parameters.GetBool(2), entry.Parameters.GetBool(3), skills);
			return false;
		}
		case GameCommandId.GetCrashLogUploadProgress:
		{
			// Gives a whole percentage rounded down, so 0.456 becomes 45. The value is -1 when
			// there is no upload request, but 0 while an upload is flagged as running.
			float progress = (CGameTe.CrashUploadRequest != null) ? ((float)UnityEngine.Mathf.FloorToInt(CGameTe.CrashUploadRequest.uploadProgress * 100f)) : (-1f);
			if (CGameTe.IsCrashUploading && progress < 0f)
			{
				progress = 0f;
			}
			entry.Parameters.SetDouble((double)progress, -1);
			return false;
		}
		case GameCommandId.SendCrashReport:
			// Exactly two parsed nodes start a report with both strings. Any other count only
			// clears the pending flag.
			if (entry.Parameters.NodeCount == 2)
			{
				CGameTe.StartCrashReport(entry.Parameters.GetString(0), entry.Parameters.GetString(1));
			}
			else
			{
				CGameTe.IsCrashPending = false;
			}
			return false;
		case GameCommandId.UpdateCourtLod:
			CGameTe.MainGame.SetFrame(entry.Parameters.GetInt(0), false);
			return false;
		case GameCommandId.UpdateShadowCasting:
			CGameTe.MainGame.SetCameraMode(entry.Parameters.GetInt(0));
			return false;
		}
		// Reached by ReadKeys, UpdateVolume and ids not listed in the switch.
		return base.RunItemAction(context, ref index, count, ref wait, ref jump, caller);
	}
}
