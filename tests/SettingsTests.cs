// Settings, keys, music and sound effects, and the character sheet's outfit, from the shared start (SystemTests): what a user
// changes in the menus comes back. Each test leaves the game at the main menu.
using System.Linq;
using UnityEngine;

namespace Game.Tests
{
	using Xunit;
	using static CareerTests; // the menu helpers

	public class SettingsTests
	{
		static void PointAt(float x, float y) { EngineHost.MouseMove(0, 0); Frames(2); EngineHost.MouseMove(x, y); Frames(10); }
		static void Press(KeyCode key, int frames = 20) { EngineHost.PressKey(key); Frames(frames); }

		[Fact]
		public void TheKeysMenuOffersTheGamesKeyListForBothSets()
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
		}

		[Fact]
		public void MenusPlayTheMenuMusicAgainAfterMusicOffThenOnAndTheirEffects()
		{
			SystemTests.StartedGame();
			Open("Main");
			AudioSource music = SoundEngine.MusicChannel().Source;
			Helpers.Settings.SetBool("Sound", "MusicOn", false);
			CGameSys.InitSound();
			CGameSys.m_CurrentMusic = MusicId.bas; // as at the start: no music yet
			music.clip = null;
			Helpers.Settings.SetBool("Sound", "MusicOn", true);
			CGameSys.InitSound();
			Assert.Null(music.clip); // no track loaded at sound init
			Open("Options"); // a menu without ForceMusic
			Assert.Equal(MusicId.Menu, CGameSys.m_CurrentMusic);
			Click(860, 270); // Music: Off
			music.clip = null;
			Click(860, 270); // Music: On
			Assert.Equal(MusicId.Menu, CGameSys.m_CurrentMusic);
			Assert.Contains(music.clip.name, new[] { "MenuTheme1", "MenuTheme2" }); // Music.ini [Menu]
			Assert.Equal(Helpers.Settings.GetFloat("Sound", "MusicVolume", 1f), music.volume, 3);
			CGameSys.PlaySoundEffect(SoundEffect.fuq, false);
			Assert.Equal("MenuMove", SoundEngine.CurrentClip.name); // Sound.ini [Menu] Sound02
			CGameTe.PlaySound(SoundEffect.ud); // a match cue: effect 7 (+ the court's base sound, 0 by default)
			Assert.Equal("Hit", SoundEngine.CurrentClip.name); // Sound.ini [SoundFxAc] Sound04
			Open("Main");
		}

		[Fact]
		public void ACopiedOutfitColourIsPastedBackAndSavedAsSet()
		{
			SystemTests.StartedGame();
			Helpers.Settings.SetDouble("Sheet_p1", "Outfit_00Hue", 90);
			Open("CharSheet"); // names Outfit_00 only, no Outfit_00Num
			PointAt(960, 390);
			Press(KeyCode.RightArrow); // hue 120
			Click(400, 440); // Copy the outfit
			PointAt(960, 390);
			Press(KeyCode.RightArrow); // hue 150
			Assert.Equal(150.0, Helpers.Settings.GetDouble("Sheet_p1", "Outfit_00Hue", -1));
			Click(850, 440); // Paste the outfit
			Assert.Equal(120.0, Helpers.Settings.GetDouble("Sheet_p1", "Outfit_00Hue", -1)); // not 119.97 (4096ths)
			Assert.Equal(1, Helpers.Settings.GetInt("Sheet_p1", "Outfit_00Num", -1, false));
			Open("Main");
		}
	}
}
