// Settings, keys, music and the character sheet's outfit, from the shared start (SystemTests): what a user
// changes in the menus comes back. Each test leaves the game at the main menu.
using System.IO;
using System.Linq;
using UnityEngine;

namespace Game.Tests
{
	using Xunit;

	public class SettingsTests
	{
		static void Frames(int n = 20) { EngineHost.RunFrames(n); }
		static void Open(string menu) { Assert.True(MenuSystem.OpenMenuByName(menu)); Frames(); }
		static void Click(float x, float y) { EngineHost.Click(x, y); Frames(); }
		static void PointAt(float x, float y) { EngineHost.MouseMove(0, 0); Frames(2); EngineHost.MouseMove(x, y); Frames(10); }
		static void Press(KeyCode key, int frames = 20) { EngineHost.PressKey(key); Frames(frames); }

		[Fact]
		public void WindowedIsKeptInThePlayersPreferences()
		{
			SystemTests.StartedGame();
			Open("Options");
			Click(860, 390); // Windowed: Off
			Assert.False(Helpers.feb.GetBool("Display", "Window", true));
			string other = Path.Combine(SystemTests.Run, "OtherPlayer");
			EngineHost.SetPersistentDataPath(other);
			Assert.False(Screen.fullScreen); // another run folder's preference: the default, windowed
			SystemTests.UsePaths(); // this run folder's, as the next start reads it (Display/Window = !fullScreen)
			Assert.True(Screen.fullScreen);
			Click(860, 390); // Windowed: On
			Assert.False(Screen.fullScreen);
			Open("Main");
		}

		[Fact]
		public void TheKeysMenuOffersTheGamesKeyListForBothSetsAndAReboundButton1Strikes()
		{
			SystemTests.StartedGame();
			Menu keys = MenuSystem.FindMenu("Keys");
			Assert.Equal(CGameTe.DefaultKeyboardMappings, CGameSys.m_pKeyIniString);
			for (int k = 0; k < CGameSys.m_pKeyIniString.Length; k += 2)
			{
				string name = CGameSys.m_pKeyIniString[k];
				for (int set = 1; set <= 2; set++)
				{
					MenuItem.ActionEntry action = keys.FindItem("Key" + name + set).Actions[0];
					Assert.Equal(MenuItem.ActionKind.KeyCfg, action.Kind);
					Assert.Equal("Keys" + set + "/" + name, action.Parameters.Current.Section.Name + "/" + action.Parameters.Current.Key);
				}
			}
			je input = CGameSys.m_pInput[0];
			Assert.Equal(KeyCode.Z, input.bis[8].gku); // Button4, a slot of the 14 a device has, bound from the list
			Open("Keys");
			PointAt(400, 380); // Keys1 Button1
			Press(KeyCode.Return, 30);
			Press(KeyCode.K, 30);
			Assert.Equal("K", Helpers.feb.GetString("Keys1", "Button1", null));
			Click(640, 650); // Back: the bindings are read again
			Assert.Equal(KeyCode.K, input.bis[4].gku); // the strike button a match reads (AiController.UpdatePlayerInput)
			Helpers.feb.SetString("Keys1", "Button1", "LeftShift");
			Helpers.feb.SetString("Keys2", "Button7", "K"); // K's place, that the capture gave the old key
			CGameSys.m_pCurrent.ReloadInputBindings();
			Open("Main");
		}

		[Fact]
		public void MusicOffThenOnInTheMenusChoosesTheMenuMusicAgain()
		{
			SystemTests.StartedGame();
			Open("Main");
			AudioSource music = SoundEngine.MusicChannel().Source;
			Helpers.feb.SetBool("Sound", "MusicOn", false);
			CGameSys.InitSound();
			CGameSys.m_CurrentMusic = MusicId.bas; // as at the start: no music yet
			music.clip = null;
			Helpers.feb.SetBool("Sound", "MusicOn", true);
			CGameSys.InitSound();
			Assert.Null(music.clip); // no track loaded at sound init
			Open("Options"); // a menu without ForceMusic
			Assert.Equal(MusicId.Menu, CGameSys.m_CurrentMusic);
			Click(860, 270); // Music: Off
			music.clip = null;
			Click(860, 270); // Music: On
			Assert.Equal(MusicId.Menu, CGameSys.m_CurrentMusic);
			Assert.Contains(music.clip.name, new[] { "MenuTheme1", "MenuTheme2" }); // Music.ini [Menu]
			Open("Main");
		}

		[Fact]
		public void ACopiedOutfitColourIsPastedBackAndSavedAsSet()
		{
			SystemTests.StartedGame();
			Helpers.feb.SetDouble("Sheet_p1", "Outfit_00Hue", 90);
			Open("CharSheet"); // names Outfit_00 only, no Outfit_00Num
			PointAt(960, 390);
			Press(KeyCode.RightArrow); // hue 120
			Click(400, 440); // Copy the outfit
			PointAt(960, 390);
			Press(KeyCode.RightArrow); // hue 150
			Assert.Equal(150.0, Helpers.feb.GetDouble("Sheet_p1", "Outfit_00Hue", -1));
			Click(850, 440); // Paste the outfit
			Assert.Equal(120.0, Helpers.feb.GetDouble("Sheet_p1", "Outfit_00Hue", -1)); // not 119.97 (4096ths)
			Assert.Equal(1, Helpers.feb.GetInt("Sheet_p1", "Outfit_00Num", -1, false));
			Open("Main");
		}
	}
}
