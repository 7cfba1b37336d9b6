// The start of the 001 system part: CGameSys driven through the stand-in engine with data/ and a
// temporary run folder, as example/Program.cs does.
using System;
using System.IO;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)] // the engine stand-in and the game keep static state

namespace Game.Tests
{
	using Xunit;

	public class SystemTests
	{
		static readonly string Run = Path.Combine(Path.GetTempPath(), "SystemTests-" + Environment.ProcessId);

		// The start runs once per process (CGameSys and MenuSystem keep static state).
		static readonly Lazy<CGameSys> Started = new Lazy<CGameSys>(() =>
		{
			string root = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "Game.csproj"))) root = Path.GetDirectoryName(root.TrimEnd('/', '\\'));
			if (Directory.Exists(Run)) Directory.Delete(Run, true);
			UsePaths(root);
			GameObject background = EngineHost.CreateGameObject("Background3D");
			background.AddComponent<MeshFilter>().sharedMesh = Resources.Load<Mesh>("Quad");
			CGameSys sys = EngineHost.CreateGameObject("Game").AddComponent<CGameSys>();
			sys.m_MyGuiSkin = Resources.Load<GUISkin>("Gui/GameSkin");
			sys.m_Background3D = new[] { background };
			sys.m_CameraBackground = EngineHost.CreateGameObject("CameraBackground").AddComponent<Camera>();
			EngineHost.RunFrames(60);
			return sys;
		});

		static string s_Root;
		static void UsePaths(string root = null)
		{
			s_Root = root ?? s_Root;
			EngineHost.SetDataPath(Path.Combine(s_Root, "data"));
			EngineHost.SetPersistentDataPath(Run);
		}

		[Fact]
		public void StartShowsTheMainMenu()
		{
			Assert.NotNull(Started.Value);
			string screen = string.Join("\n", EngineHost.Screen());
			Assert.Contains("\"Main menu\"", screen);
			Assert.Contains("\"Options\"", screen);
			Assert.Contains("\"Quit\"", screen);
			Assert.True(File.Exists(Path.Combine(Run, "MyGame.ini"))); // first run: Default.ini copied in
		}

		[Fact]
		public void WithoutKeyFileTheGameStaysInTrial()
		{
			Assert.NotNull(Started.Value);
			UsePaths();
			Assert.False(File.Exists(Path.Combine(Run, "Key.txt")) || File.Exists(Path.Combine(Run, "KeyStore.txt")));
			Assert.True(CGameSys.CheckTrialStatus(true));
			Assert.True(CGameSys.m_Trial);
			Assert.True(Helpers.feb.GetBool("Intern", "Trial", false));
		}

		[Fact]
		public void MenuScriptItemsFollowTheSettings()
		{
			Assert.NotNull(Started.Value);
			Menu options = MenuSystem.FindMenu("Options");
			MenuItem volume = options.FindItem("FxVolume");
			Assert.Equal(MenuItem.ItemKind.SlideButton, volume.Kind);
			Assert.Equal(MenuItem.ActionKind.SlideCfg, volume.Actions[0].Kind);
			Helpers.feb.SetDouble("Sound", "FxVolume", 0.3);
			Assert.Equal(0.3, volume.ActionChain.GetDouble(-1), 3); // the slider mirrors /Sound/FxVolume
			Helpers.feb.SetBool("Sound", "SoundOn", true);
			Assert.True(volume.UpdateVisibility()); // ShowIf /Sound/SoundOn 1
			Helpers.feb.SetBool("Sound", "SoundOn", false);
			Assert.False(volume.UpdateVisibility());
			Helpers.feb.SetBool("Sound", "SoundOn", true);
		}

		// Jobs 3-5 drive the menus as the start does: open a menu, point at a row and press keys. The
		// values stand at x 880 (right-aligned), one row every 60 pixels from y 250.
		static void Frames(int n = 20) { EngineHost.RunFrames(n); }
		static string Shot() { return string.Join("\n", EngineHost.Screen()); }
		static void Open(string menu) { Assert.True(MenuSystem.OpenMenuByName(menu)); Frames(); }
		static void PointAt(int row, float x = 860) { EngineHost.MouseMove(0, 0); Frames(2); EngineHost.MouseMove(x, 270 + row * 60); Frames(10); }
		static void Press(KeyCode key, int frames = 20) { EngineHost.PressKey(key); Frames(frames); }

		[Fact]
		public void SettingsChangedInTheMenusAreSavedAndReadBack()
		{
			Assert.NotNull(Started.Value);
			UsePaths();
			Helpers.feb.SetBool("Sound", "SoundOn", true);
			Helpers.feb.SetBool("Sound", "MusicOn", true);
			Helpers.feb.SetDouble("Sound", "FxVolume", 1);
			Open("Options");
			PointAt(0);
			EngineHost.Click(860, 270); // the Music check button
			Frames();
			PointAt(1);
			Press(KeyCode.LeftArrow); // the effects volume slider, 10 steps
			string screen = Shot();
			Assert.Contains("\"Off\"", screen);
			Assert.Contains("\"90%\"", screen);
			Helpers.feb.Save(null); // as OnApplicationQuit does
			IniFile saved = new IniFile(Helpers.feb.FilePath);
			Assert.False(saved.GetBool("Sound", "MusicOn", true));
			Assert.Equal(0.9, saved.GetDouble("Sound", "FxVolume", 0), 3);
			PointAt(3);
			Press(KeyCode.RightArrow); // language: French
			Assert.Equal("French", Helpers.feb.GetString("Menu", "Language", null));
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
			Helpers.feb.SetString("Keys1", "Up", "UpArrow");
			Open("Keys");
			PointAt(0);
			Press(KeyCode.Return, 30);
			Assert.Contains("\"Press a key\"", Shot());
			Press(KeyCode.Escape, 30); // the code's answer: capture refused, old key back, menu stays
			Assert.False(MenuSystem.IsWaitingInput);
			Assert.Equal("UpArrow", Helpers.feb.GetString("Keys1", "Up", null));
			Assert.Contains("\"Keys\"", Shot());
			Press(KeyCode.Return, 30);
			Press(KeyCode.K, 30);
			Assert.Equal("K", Helpers.feb.GetString("Keys1", "Up", null));
			Assert.Contains("\"K\"", Shot());
			Helpers.feb.Save(null);
			Assert.Equal("K", new IniFile(Helpers.feb.FilePath).GetString("Keys1", "Up", null));
			Open("Main");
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
			Assert.Equal("Bob", Helpers.feb.GetString("Game", "Profile", null));
			Assert.Contains("\"Bob\"", Shot());
			Helpers.feb.SetBool("Gui", "AltSkin", true); // a setting of Bob's own
			PointAt(0);
			Press(KeyCode.RightArrow); // cycle back to the default profile
			Assert.Contains("\"Default\"", Shot());
			Assert.False(Helpers.feb.GetBool("Gui", "AltSkin", false));
			Assert.True(new IniFile(bob).GetBool("Gui", "AltSkin", false)); // Bob's ini written on the switch
			Press(KeyCode.RightArrow);
			Assert.Contains("\"Bob\"", Shot());
			Assert.True(Helpers.feb.GetBool("Gui", "AltSkin", false)); // and read back
			Press(KeyCode.RightArrow); // back to the default profile
			Open("Main");
		}
	}
}
