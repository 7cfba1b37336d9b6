// The services from the shared start (SystemTests' one CGameTe start a process): screenshots,
// licence and trial, Steam, crash report, mods, privacy, the online rating file.
using System;
using System.IO;
using UnityEngine;

namespace Game.Tests
{
	using Xunit;

	public class ServicesTests
	{
		// SystemTests' start (run once a process) and its run folder, reused here.
		static CGameSys Start() => SystemTests.StartedGame();
		static string Run => SystemTests.Run;

		static string Screen() => string.Join("\n", EngineHost.Screen());

		static void BackToMain()
		{
			MenuSystem.OpenMenu(MenuSystem.FindMenu("Main"));
			EngineHost.RunFrames(2);
		}

		static void Press(params KeyCode[] keys)
		{
			foreach (KeyCode key in keys) { EngineHost.PressKey(key); EngineHost.RunFrames(3); }
		}

		static string Logged(Action action)
		{
			TextWriter log = EngineHost.Log;
			StringWriter w = new StringWriter();
			EngineHost.Log = w;
			try { action(); } finally { EngineHost.Log = log; }
			return w.ToString();
		}

		[Fact]
		public void TheScreenshotKeyWritesImagesToTheRunFolder()
		{
			Start();
			BackToMain();
			Press(KeyCode.F12); // [Keys0] Screenshot = F12
			EngineHost.RunFrames(3);
			string jpg = Directory.GetFiles(Run, "*_Screenshot*.jpg")[0], png = Path.ChangeExtension(jpg, ".png");
			Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(jpg)[..2]); // JPEG
			Assert.Equal(new byte[] { 0x89, (byte)'P' }, File.ReadAllBytes(png)[..2]); // PNG
		}

		[Fact]
		public void KeyRequestAndVersionCheckFailOverHttpAndStayTrial()
		{
			Start();
			Menu register = MenuSystem.FindMenu("Register");
			MenuSystem.OpenMenu(register);
			EngineHost.RunFrames(2);
			Press(KeyCode.DownArrow, KeyCode.Return); // "Request a key"
			EngineHost.RunFrames(20);
			MenuItem request = register.FindItem("RequestKey");
			Assert.Equal(3, request.Actions[0].Parameters.GetInt(-1)); // no "MG-Sign" reply
			Press(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return); // "Check for a new version"
			EngineHost.RunFrames(20);
			MenuItem version = register.FindItem("CheckVersion");
			Assert.Equal((int)MenuSystem.VersionResult.hft, version.Actions[0].Parameters.GetInt(-1));
			Assert.False(MenuSystem.IsLatestBuild);
			Assert.False(File.Exists(Path.Combine(Run, "Key.txt")));
			Assert.Equal(MenuSystem.KeyResult.hfw, MenuSystem.RequestKey(false)); // no key file
			Assert.True(CGameSys.m_Trial);
			BackToMain();
		}

		[Fact]
		public void AnInvalidKeyStaysTrial()
		{
			Start();
			string key = Path.Combine(Run, "Key.txt");
			File.WriteAllText(key, "Tester\r\ntester@example.com\r\nABCDEFGHIJKLMNOPQRSTUVWXYZ0123\r\n");
			try
			{
				Assert.True(CGameSys.CheckTrialStatus(true));
				Assert.Equal(MenuSystem.KeyResult.hfz, MenuSystem.RequestKey(false));
				Assert.True(CGameSys.m_Trial);
			}
			finally { File.Delete(key); }
			Assert.True(CGameSys.CheckTrialStatus(true));
		}

		[Fact]
		public void ACrashInTheMenuLoopAsksBeforeSendingAndTheSendingFails()
		{
			Start();
			Directory.CreateDirectory(Path.Combine(Run, "Menu"));
			File.WriteAllText(Path.Combine(Run, "Menu", "CrashTest.menu"), "Item Boom\n{\nPos 640 300 Center\nText Quit\nOnAction\n{\nCrash\n}\n}\n");
			Menu test = new Menu();
			test.LoadMenu("CrashTest.menu");
			MenuSystem.OpenMenu(test);
			EngineHost.RunFrames(2);
			string log = Logged(() => { EngineHost.PressKey(KeyCode.Return); EngineHost.RunFrames(10); });
			Assert.Contains("Crashing in Menu Process", log);
			Assert.Equal("CrashLog", MenuSystem.CurrentMenu.Name); // the prompt, over the 001 crash overlay
			Assert.Contains("The game met an error: send a report?", Screen());
			Assert.Null(CGameTe.CrashUploadRequest); // nothing sent yet
			log = Logged(() => { Press(KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.Return); EngineHost.RunFrames(60); }); // "Send the report"
			Assert.True(CGameTe.CrashUploadRequest.isError); // no network: the code logs the error and goes on
			Assert.Contains(CGameTe.CrashUploadRequest.error, log);
			Assert.False(CGameTe.IsCrashUploading);
			LoopTracker.LastLoopTime = -99999; // no crash any more: the overlay ends (the other tests run on)
			BackToMain();
		}

		[Fact]
		public void AModOverridesASettingATextAndAMenu()
		{
			Start();
			string mod = Path.Combine(Run, "Mods", "Tester");
			Directory.CreateDirectory(Path.Combine(mod, "Specifics", "Ini"));
			Directory.CreateDirectory(Path.Combine(mod, "Text"));
			Directory.CreateDirectory(Path.Combine(mod, "Menu"));
			File.WriteAllText(Path.Combine(mod, "Specifics", "Ini", "Music_Mod.ini"), "[Menu]\nTracks = ModTheme\n");
			File.WriteAllText(Path.Combine(mod, "Text", "lang_French_Mod.Txt"), "Title Menu du mod\n");
			File.WriteAllText(Path.Combine(mod, "Menu", "Extras.menu"), "Item ModItem\n{\nPos 640 200 Center\nText Title\n}\n");
			try
			{
				DataFile.LoadModConfiguration(); // Mods.ini: Load = <All>
				Assert.Equal("ModTheme", new IniFile("Specifics/Ini/Music.ini").GetString("Menu", "Tracks", null));
				MenuSystem.ShowTextPopup("French", 0, "Text");
				Assert.Equal("Menu du mod", Localization.GetText("Title"));
				Assert.Equal("Quitter", Localization.GetText("Quit")); // the rest stays the language's own
				Menu extras = new Menu();
				extras.LoadMenu("Extras.menu");
				Assert.NotNull(extras.FindItem("ModItem"));
			}
			finally
			{
				Directory.Delete(Path.Combine(Run, "Mods", "Tester"), true);
				DataFile.LoadModConfiguration();
				MenuSystem.ShowTextPopup("English", 0, "Text");
			}
			Assert.Equal("Main menu", Localization.GetText("Title"));
		}

		// A menu track in a mod folder (asked for as "file:///" + its absolute path) loads with its length from
		// its file, and the menu music is chosen once a track: the clip stays while it plays, the next is chosen
		// when it has ended. Without the mod, the data's track (a silent placeholder) has its file's length too.
		[Fact]
		public void AMusicFileLoadsWithItsLengthAndTheMenuMusicIsChosenOnceATrack()
		{
			Start();
			string mod = Path.Combine(Run, "Mods", "Tester");
			Directory.CreateDirectory(Path.Combine(mod, "Music"));
			using (BinaryWriter w = new BinaryWriter(File.Create(Path.Combine(mod, "Music", "MenuTheme1.wav"))))
			{
				w.Write("RIFF".ToCharArray()); w.Write(36 + 16000); w.Write("WAVEfmt ".ToCharArray()); w.Write(16);
				w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(8000); w.Write((short)1); w.Write((short)8);
				w.Write("data".ToCharArray()); w.Write(16000); w.Write(new byte[16000]); // 2 s, 8 kHz, mono, 8 bits
			}
			File.Copy(Path.Combine(mod, "Music", "MenuTheme1.wav"), Path.Combine(mod, "Music", "MenuTheme2.wav"));
			try
			{
				DataFile.LoadModConfiguration();
				CGameSys.m_CurrentMusic = MusicId.bas;
				SoundEngine.MusicChannel().Source.clip = null; // no track plays: the menu chooses one
				Helpers.Settings.SetBool("Sound", "MusicOn", true);
				CGameSys.InitSound();
				BackToMain();
				AudioClip first = SoundEngine.MusicChannel().Source.clip;
				Assert.StartsWith(Path.Combine(mod, "Music"), first.name);
				Assert.Equal(2f, first.length, 3);
				EngineHost.RunFrames(60); // 1 s
				Assert.Same(first, SoundEngine.MusicChannel().Source.clip);
				EngineHost.RunFrames(70); // past its end
				Assert.NotSame(first, SoundEngine.MusicChannel().Source.clip);
				Assert.Equal(2f, SoundEngine.MusicChannel().Source.clip.length, 3);
			}
			finally
			{
				Directory.Delete(mod, true);
				DataFile.LoadModConfiguration();
			}
			CGameSys.m_CurrentMusic = MusicId.bas;
			SoundEngine.MusicChannel().Source.clip = null;
			BackToMain();
			Assert.Equal(60f, SoundEngine.MusicChannel().Source.clip.length, 1); // data/Music/MenuTheme1/2.ogg
		}

		[Fact]
		public void SteamStoresStatsAndAchievementsAndRefusesTheLicence()
		{
			CGame game = (CGame)Start();
			// Behind the key check: what CheckTrialStatus does for a key naming the Steam store, then
			// CGame's set-up of the achievements.
			Environment.SetEnvironmentVariable("SteamAppId", CGameSys.m_SteamAppIdNum.ToString());
			GameObject steam = new GameObject("SteamManager");
			steam.AddComponent<SteamManager>();
			steam.AddComponent<CSteam>();
			try
			{
				Assert.True(SteamManager.Initialized);
				string said = Logged(() =>
				{
					SteamAchievements.Initialize(2, CGame.AchievementNames, CGame.StatsKeys, game.StoredSlots, null);
					EngineHost.RunFrames(2); // the stats request answered through RunCallbacks
					SteamAchievements.SetIntStat(j.EAchievementStat.NbAce, 7, true);
					SteamAchievements.UnlockAchievement(j.EAchievement.NbAce_1);
					CSteam.BeginAuthSessionWithTicket();
					EngineHost.RunFrames(2);
				});
				// Steam's stats were of another version: reset to this one, then asked for again.
				Assert.Equal(2, said.Split("Received stats and achievements from Steam").Length - 1);
				Assert.True(Steamworks.SteamUserStats.GetStat("NbAce", out int aces) && aces == 7);
				Assert.True(Steamworks.SteamUserStats.GetAchievement("NbAce_1", out bool unlocked) && unlocked);
				Assert.Contains("k_EUserHasLicenseResultDoesNotHaveLicense", said); // the licence refused
				Assert.Contains("Auth NoTicket", said); // and the auth session
				Assert.Equal(0, CSteam.RefreshWorkshopItems()); // no workshop items
			}
			finally
			{
				UnityEngine.Object.Destroy(steam);
				EngineHost.RunFrames(1);
				typeof(SteamManager).GetField("s_Initialized", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
				Environment.SetEnvironmentVariable("SteamAppId", null);
			}
		}

		[Fact]
		public void ThePrivacyPageIsAskedForAndItsFailureHandled()
		{
			Start();
			MenuItem privacy = MenuSystem.FindMenu("Extras").FindItem("Privacy");
			string log = Logged(() => { MenuSystem.ExecuteItems(privacy); EngineHost.RunFrames(1); });
			Assert.Contains("Failed to get data privacy url", log); // no network: Unity's privacy service can't be reached
			Assert.False(PrivacyManager.PrivacyRequestPending);
		}

		[Fact]
		public void AQuitPenaltyRewritesTheRatingFileWithItsChecksum()
		{
			Start();
			Helpers.Settings.SetDouble("OnlineRanking", "Elo", 1500);
			Helpers.Settings.SetDouble("OnlineRanking", "NbGame", 20);
			Helpers.Settings.SetDouble("OnlineRanking", "NbGiveUp", 2);
			Helpers.Settings.SetDouble("NW_Intern", "QuitPenalty", -40);
			CGameTe.ApplyQuitPenalty();
			IniFile mana = new IniFile(Path.Combine(Run, "Profiles", "Mana.dat"), true);
			Assert.Equal(1460, mana.GetInt("OnlineRanking", "Elo", 0, true));
			Assert.Equal(1, mana.GetInt("OnlineRanking", "NbGiveUp", 0, true));
			Assert.Equal(((1460 + 1) * (20 + 1) + 1) & 0xFFFF ^ 4664, mana.GetInt("OnlineRanking", "Mana", 0, true));
			Assert.Equal(2, mana.GetInt("OnlineRanking", "Level", 0, true)); // 1460: under Pro (1800), over Junior (1300)
			Assert.Equal(0, Helpers.Settings.GetInt("NW_Intern", "QuitPenalty", 0, true));
		}
	}
}
