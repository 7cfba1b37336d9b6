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
	}
}
