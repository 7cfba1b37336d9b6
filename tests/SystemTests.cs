// The start: CGameTe, the game's component, in the scene example/Program.cs builds (Program.Start), driven through the
// stand-in engine with data/ and a temporary run folder. One test a job (start, menus,
// settings, key bindings, profiles) and the rules they rest on; each leaves the game at the main menu.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)] // the engine stand-in and the game keep static state

namespace Game.Tests
{
	using Xunit;
	using static CareerTests; // the menu helpers

	public class SystemTests
	{
		internal static readonly string Run = Path.Combine(Path.GetTempPath(), "SystemTests-" + Environment.ProcessId);
		static string s_Intro, s_Log; // the first frame's drawing, and the log of the start

		// The start runs once per process (the game keeps static state), on the scene of example/Program.cs.
		internal static readonly Lazy<CGameSys> Started = new Lazy<CGameSys>(() =>
		{
			string root = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "Game.csproj"))) root = Path.GetDirectoryName(root.TrimEnd('/', '\\'));
			if (Directory.Exists(Run)) Directory.Delete(Run, true);
			s_Root = root;
			TextWriter log = EngineHost.Log;
			EngineHost.Log = new StringWriter();
			CGameSys te = Program.Start(root, Run); // the start's own scene
			EngineHost.RunFrames(1);
			s_Intro = string.Join("\n", EngineHost.Screen()); // not CareerTests.Shot: its class start waits for this start
			EngineHost.RunFrames(60);
			s_Log = EngineHost.Log.ToString();
			EngineHost.Log = log;
			return te;
		});

		// The other test classes' way in: the one started game, with the run folder's paths set again.
		internal static CGameSys StartedGame()
		{
			CGameSys sys = Started.Value;
			UsePaths();
			return sys;
		}

		internal static string s_Root; // the folder of Game.csproj, found by the start
		internal static void UsePaths()
		{
			EngineHost.SetDataPath(Path.Combine(s_Root, "data"));
			EngineHost.SetPersistentDataPath(Run);
		}

		[Fact]
		public void StartGoesThroughTheIntroToTheMainMenu()
		{
			Assert.NotNull(Started.Value);
			Assert.Contains("\"Intro\"", s_Intro); // the intro screen, drawn before the init runs
			Assert.Contains("\"Loading...\"", s_Intro);
			Assert.Equal(CGameTe.TeamKind.eqn, CGameTe.eur); // init done, the game running
			string screen = Shot();
			Assert.Contains("\"Main menu\"", screen);
			Assert.Contains("\"Options\"", screen);
			Assert.Contains("\"Quit\"", screen);
			Assert.Contains("\"Trial version\"", screen);
			Assert.Contains("\tTrial version", s_Log);
			Assert.True(File.Exists(Path.Combine(Run, "Tennis.Ini"))); // first run: Default.ini copied in
		}

		[Fact]
		public void WithoutKeyFileTheGameStaysInTrial()
		{
			Assert.NotNull(Started.Value);
			UsePaths();
			Assert.False(File.Exists(Path.Combine(Run, "Key.txt")) || File.Exists(Path.Combine(Run, "KeyStore.txt")));
			Assert.True(CGameSys.CheckTrialStatus(true));
			Assert.True(CGameSys.m_Trial);
			Assert.True(Helpers.Settings.GetBool("Intern", "Trial", false));
		}

		[Fact]
		public void MenuScriptItemsFollowTheSettings()
		{
			Assert.NotNull(Started.Value);
			Menu options = MenuSystem.FindMenu("Options");
			MenuItem volume = options.FindItem("FxVolume");
			Assert.Equal(MenuItem.ItemKind.SlideButton, volume.Kind);
			Assert.Equal(MenuItem.ActionKind.SlideCfg, volume.Actions[0].Kind);
			Helpers.Settings.SetDouble("Sound", "FxVolume", 0.3);
			Assert.Equal(0.3, volume.ActionChain.GetDouble(-1), 3); // the slider mirrors /Sound/FxVolume
			Helpers.Settings.SetBool("Sound", "SoundOn", true);
			Assert.True(volume.UpdateVisibility()); // ShowIf /Sound/SoundOn 1
			Helpers.Settings.SetBool("Sound", "SoundOn", false);
			Assert.False(volume.UpdateVisibility());
			Helpers.Settings.SetBool("Sound", "SoundOn", true);
			// The scripts' expressions, evaluated and compiled: divisions from the left, a bracketed
			// negative value subtracted, a function's call as another's argument, a negative factor.
			Assert.Equal(1, ExpressionEvaluator.Evaluate("8/4/2"));
			Assert.Equal(4, ExpressionEvaluator.Evaluate("2-(0-2)"));
			Assert.Equal(3, ExpressionEvaluator.CompileExpression("min(max(1,5),3)").Evaluate());
			Assert.Equal(-6, ExpressionEvaluator.CompileExpression("2*-3").Evaluate());
		}

		// The menu, settings and key tests drive the menus as the start does: open a menu, point at a row and press keys. The
		// values stand at x 880 (right-aligned), one row every 60 pixels from y 250.
		static void PointAt(int row, float x = 860) { EngineHost.MouseMove(0, 0); Frames(2); EngineHost.MouseMove(x, 270 + row * 60); Frames(10); }
		static void Press(KeyCode key, int frames = 20) { EngineHost.PressKey(key); Frames(frames); }
		static string Selected() { return Array.Find(EngineHost.Screen().ToArray(), l => l.StartsWith("Label  \"▶\"")); } // the selection marker

		[Fact]
		public void MenusAreWalkedByKeysAndMouse()
		{
			Assert.NotNull(Started.Value);
			UsePaths();
			Open("Main");
			EngineHost.MouseMove(640, 320); // the pointer over Options selects it
			Frames();
			Assert.Contains(", 300, ", Selected());
			Press(KeyCode.DownArrow);
			Assert.Contains(", 360, ", Selected()); // Keys
			Press(KeyCode.Return);
			Assert.Equal("Keys", MenuSystem.CurrentMenu.Name);
			Assert.Contains("\"UpArrow\"", Shot());
			Click(640, 650); // Back
			Assert.Equal("Main", MenuSystem.CurrentMenu.Name);
			Click(640, 440); // Profile
			Assert.Equal("Profile", MenuSystem.CurrentMenu.Name);
			Assert.Contains("\"New profile\"", Shot());
			Press(KeyCode.Escape); // the menu's back item
			Assert.Equal("Main", MenuSystem.CurrentMenu.Name);
			Assert.Contains("\"Main menu\"", Shot());
		}

		[Fact]
		public void SettingsChangedInTheMenusAreSavedAndReadBack()
		{
			Assert.NotNull(Started.Value);
			UsePaths();
			Helpers.Settings.SetBool("Sound", "SoundOn", true);
			Helpers.Settings.SetBool("Sound", "MusicOn", true);
			Helpers.Settings.SetDouble("Sound", "FxVolume", 1);
			Open("Options");
			PointAt(0);
			EngineHost.Click(860, 270); // the Music check button
			Frames();
			PointAt(1);
			Press(KeyCode.LeftArrow); // the effects volume slider, 10 steps
			string screen = Shot();
			Assert.Contains("\"Off\"", screen);
			Assert.Contains("\"90%\"", screen);
			Helpers.Settings.Save(null); // as OnApplicationQuit does
			IniFile saved = new IniFile(Helpers.Settings.FilePath);
			Assert.False(saved.GetBool("Sound", "MusicOn", true));
			Assert.Equal(0.9, saved.GetDouble("Sound", "FxVolume", 0), 3);
			PointAt(3);
			Press(KeyCode.RightArrow); // language: French
			Assert.Equal("French", Helpers.Settings.GetString("Menu", "Language", null));
			Assert.Contains("\"Musique\"", Shot());
			Press(KeyCode.LeftArrow);
			Assert.Contains("\"Music\"", Shot());
			Open("Main");
		}

		[Fact]
		public void AKeyIsBoundAndSavedAndEscapeCancelsTheCapture()
		{
			Assert.NotNull(Started.Value);
			UsePaths();
			Helpers.Settings.SetString("Keys1", "Up", "UpArrow");
			Open("Keys");
			EngineHost.MouseMove(400, 180); Frames(10); // Keys1 Up
			Press(KeyCode.Return, 30);
			Assert.Contains("\"Press a key\"", Shot());
			Press(KeyCode.Escape, 30); // the code's answer: capture refused, old key back, menu stays
			Assert.False(MenuSystem.IsWaitingInput);
			Assert.Equal("UpArrow", Helpers.Settings.GetString("Keys1", "Up", null));
			Assert.Contains("\"Keys\"", Shot());
			Press(KeyCode.Return, 30);
			Press(KeyCode.K, 30);
			Assert.Equal("K", Helpers.Settings.GetString("Keys1", "Up", null));
			Assert.Contains("\"K\"", Shot());
			Helpers.Settings.Save(null);
			Assert.Equal("K", new IniFile(Helpers.Settings.FilePath).GetString("Keys1", "Up", null));
			Click(640, 650); // Back: the bindings are read again (UpdateControllers)
			je input = CGameSys.m_pInput[0]; // player 1's device, that the match input reads
			Assert.Equal(KeyCode.K, input.bis[0].gku);
			Press(KeyCode.K, 1);
			Assert.Equal(1f, input.cii(0));
			AiController player = CGameTe.MainGame.Players[0];
			player.UpdatePlayerInput(input);
			Assert.True(player.InputY > 0); // K pushes player 1 up the court
			Frames();
			Helpers.Settings.SetString("Keys1", "Up", "UpArrow");
			Helpers.Settings.SetString("Keys2", "Button7", "K"); // K's place, that the capture gave the old key
			CGameSys.m_pCurrent.ReloadInputBindings();
			Assert.Equal("Main", MenuSystem.CurrentMenu.Name);
		}

		[Fact]
		public void ASecondProfileIsCreatedAndSwitchedTo()
		{
			Assert.NotNull(Started.Value);
			UsePaths();
			Open("Profile");
			PointAt(1, 640);
			Press(KeyCode.Return, 40); // New profile: the name box (Return is taken after half a second)
			EngineHost.TypeText("Bob");
			Frames(2);
			Press(KeyCode.Return);
			string bob = Path.Combine(Run, "Profiles", "Bob.ini");
			Assert.True(File.Exists(bob));
			Assert.Equal("Bob", Helpers.Settings.GetString("Game", "Profile", null));
			Assert.Contains("\"Bob\"", Shot());
			Helpers.Settings.SetBool("Gui", "AltSkin", true); // a setting of Bob's own
			PointAt(0);
			Press(KeyCode.RightArrow); // cycle back to the default profile
			Assert.Contains("\"Default\"", Shot());
			Assert.False(Helpers.Settings.GetBool("Gui", "AltSkin", false));
			Assert.True(new IniFile(bob).GetBool("Gui", "AltSkin", false)); // Bob's ini written on the switch
			Press(KeyCode.RightArrow);
			Assert.Contains("\"Bob\"", Shot());
			Assert.True(Helpers.Settings.GetBool("Gui", "AltSkin", false)); // and read back
			Press(KeyCode.RightArrow); // back to the default profile
			Open("Main");
		}
	}
}
