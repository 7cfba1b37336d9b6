namespace Game.Tests
{
	using UnityEngine;
	using Xunit;

	// The instant replay's snapshot codecs (ReplayRecorder): what one snapshot writes into the ring
	// buffer reads back the same, within the precision each codec keeps.
	public class ReplayTests
	{
		// The ring shares ByteBuffer's static cursor: each pass starts from offset 0.
		private static void Rewind()
		{
			ByteBuffer.SetBaseOffset(0);
		}

		[Fact]
		public void SnapshotWrittenAndReadBack()
		{
			// One player's body, its head, a queued sound and the ball, written in the order
			// RecordSnapshot uses and read back into fresh objects.
			AiController player = new AiController();
			player.Anchor5 = new FixedVector(new Scalar("250.5"), (Scalar)(-1100), (Scalar)0);
			player.Heading = new Scalar("1024.25");
			Transform head = new GameObject("Head").transform;
			head.localEulerAngles = new Vector3(0f, 30f, 12.5f);
			ReplayRecorder.InputEntry sound = new ReplayRecorder.InputEntry { Num = 17, PlayerSlot = 2, Intensity = 200, Duration = 1500 };
			BallController ball = new BallController();
			ball.Position = new FixedVector((Scalar)(-300), new Scalar("800.5"), (Scalar)95);
			ball.Orientation = new Quaternion(0f, 0.6f, 0f, 0.8f);
			ball.AngularVelocity = new Vector3(10f, -25.5f, 3f);
			ball.ShadowIsAttack = false;
			ball.ShadowPosition = new FixedVector((Scalar)(-300), new Scalar("800.5"), (Scalar)0);
			ball.FadeTimer = 0.75f;
			for (int i = 0; i < 3; i++)
			{
				ball.Snapshots[i].Pos = new FixedVector((Scalar)(10 * i), (Scalar)(-20 * i), (Scalar)(5 + i));
				ball.Snapshots[i].Rotation = Quaternion.identity;
				ball.Snapshots[i].AngularVelocity = new Vector3(i, 0f, -i);
			}

			ByteBuffer stream = new ByteBuffer(256);
			Rewind();
			ReplayRecorder.BodyCodec.WriteBody(stream, player);
			ReplayRecorder.HeadRotationCodec.WriteRotation(stream, head);
			sound.WriteEntry(stream);
			ReplayRecorder.SceneCodec.WriteScene(stream, ball);
			int written = ByteBuffer.ResolveOffset(0, true, 0);
			Assert.True(written <= ReplayRecorder.BodyCodec.GetBodySize() + ReplayRecorder.HeadRotationCodec.GetRotationSize()
				+ ReplayRecorder.InputEntry.GetEntrySize() + ReplayRecorder.SceneCodec.GetSceneSize());

			AiController player2 = new AiController();
			Transform head2 = new GameObject("Head").transform;
			ReplayRecorder.InputEntry sound2 = new ReplayRecorder.InputEntry();
			BallController ball2 = new BallController();
			ball2.ShadowIsAttack = true;
			Rewind();
			ReplayRecorder.BodyCodec.Load(stream, player2);
			ReplayRecorder.HeadRotationCodec.Load(stream, head2);
			sound2.Load(stream);
			ReplayRecorder.SceneCodec.Load(stream, ball2);
			Assert.Equal(written, ByteBuffer.ResolveOffset(0, true, 0));

			Assert.Equal(player.Anchor5.x, player2.Anchor5.x);
			Assert.Equal(player.Anchor5.y, player2.Anchor5.y);
			Assert.Equal(player.Heading, player2.Heading);
			Assert.Equal(30f, head2.localEulerAngles.y, 1);
			Assert.Equal(12.5f, head2.localEulerAngles.z, 1);
			Assert.Equal(17, sound2.Num);
			Assert.Equal(2, sound2.PlayerSlot);
			Assert.Equal(200, sound2.Intensity);
			Assert.Equal(1500, sound2.Duration);
			Assert.Equal(ball.Position.x, ball2.Position.x);
			Assert.Equal(ball.Position.y, ball2.Position.y);
			Assert.Equal(ball.Position.z, ball2.Position.z);
			Assert.Equal(0.6f, ball2.Orientation.y, 3);
			Assert.Equal(0.8f, ball2.Orientation.w, 3);
			Assert.Equal(-25.5f, ball2.AngularVelocity.y, 2);
			Assert.False(ball2.ShadowIsAttack);
			Assert.Equal(ball.ShadowPosition.y, ball2.ShadowPosition.y);
			Assert.Equal(0.75f, ball2.FadeTimer, 3);
			for (int i = 0; i < 3; i++)
			{
				Assert.Equal(ball.Snapshots[i].Pos.x, ball2.Snapshots[i].Pos.x);
				Assert.Equal(ball.Snapshots[i].Pos.z, ball2.Snapshots[i].Pos.z);
				// A component of exactly 1 wraps to -1 in 16 bits: -q is the same rotation as q.
				Assert.Equal(1f, Mathf.Abs(ball2.Snapshots[i].Rotation.w), 3);
				Assert.Equal(-i, ball2.Snapshots[i].AngularVelocity.z, 2);
			}

			// A player's pending action: its delay is stored in milliseconds, less the time gone
			// since it was set (0.25 s of 0.5 s).
			ReplayRecorder.ActionCodec action = new ReplayRecorder.ActionCodec { bfg = ActionId.tz };
			action.ActionSlots[0].Action = ActionId.Idle;
			action.ActionSlots[0].Delay = -0.5f;
			action.ActionSlots[0].Offset = CGameTe.GameClock - CGameTe.SecondsPerTick - new Scalar("0.25");
			Rewind();
			action.WriteAction(stream);
			Rewind();
			stream.ReadSByte(0, true);
			stream.ReadInt16(0, true);
			Assert.Equal((int)ActionId.Idle, stream.ReadSByte(0, true));
			Assert.Equal(-250, stream.ReadInt16(0, true));
		}
	}

	// The character sheet (data/Menu/CharSheet.menu, reached from Extras) in the one started game of the
	// test process (SystemTests' start): a skill raised with the keys spends the sheet's points, the
	// player is saved to its file, its statistics reset, and the file deleted. Leaves the main menu.
	public class CharacterSheetTests
	{
		static CharacterSheetTests()
		{
			Assert.NotNull(SystemTests.StartedGame());
		}

		static void Press(KeyCode key, int count = 1)
		{
			for (int i = 0; i < count; i++)
			{
				EngineHost.PressKey(key);
				EngineHost.RunFrames(12);
			}
		}

		[Fact]
		public void ASkillIsRaisedSavedResetAndThePlayerFileDeleted()
		{
			SystemTests.UsePaths();
			Helpers.Settings.SetString("Intern", "SheetFile", "SheetTest");
			string file = CGameSys.BuildProfilePath("SheetTest.Ini", null);
			EngineHost.MouseMove(0, 0);
			Assert.True(MenuSystem.OpenMenuByName("CharSheet"));
			EngineHost.RunFrames(20);
			Assert.Equal(5, Helpers.Settings.GetInt("Intern", "EditSheet", 0, false)); // the sheet spends what is left of the maximum
			EngineHost.Click(640, 190); // Load: the preview player is rebuilt (updatecharsheet) from the first court's model sections
			EngineHost.RunFrames(12);
			Assert.NotNull(CGameTe.MainGame.Players[0].ModelConfig);
			Press(KeyCode.DownArrow); // the first skill
			Press(KeyCode.RightArrow, 3);
			Assert.Equal(3.0, Helpers.Settings.GetDouble("Sheet_p1", "Skill00", -1), 3);
			double points = Helpers.Settings.GetDouble("Sheet_p1", "TotalPoints", -1);
			Press(KeyCode.RightArrow);
			Assert.Equal(points - 1, Helpers.Settings.GetDouble("Sheet_p1", "TotalPoints", -1), 3);
			Assert.Contains("\"4\"", string.Join("\n", EngineHost.Screen()));
			Press(KeyCode.DownArrow); // skill 6, scored through ScoreToPercent: a point above 90 costs 3
			Helpers.Settings.SetDouble("Sheet_p1", "Skill06", 95);
			Press(KeyCode.RightArrow);
			points = Helpers.Settings.GetDouble("Sheet_p1", "TotalPoints", -1);
			Press(KeyCode.RightArrow);
			Assert.Equal(97.0, Helpers.Settings.GetDouble("Sheet_p1", "Skill06", -1), 3);
			Assert.Equal(points - 3, Helpers.Settings.GetDouble("Sheet_p1", "TotalPoints", -1), 3);
			Press(KeyCode.DownArrow, 6); // Save
			Press(KeyCode.Return);
			Assert.Equal(4.0, new IniFile(file).GetDouble("Sheet_p1", "Skill00", -1), 3);
			Helpers.Settings.SetDouble("Sheet_p1", "ST_Ace", 12);
			Press(KeyCode.UpArrow); // Reset the statistics
			Press(KeyCode.Return);
			Assert.Equal(0.0, Helpers.Settings.GetDouble("Sheet_p1", "ST_Ace", -1), 3);
			Press(KeyCode.DownArrow, 2); // Delete the player file
			Press(KeyCode.Return);
			Assert.False(System.IO.File.Exists(file));
			Assert.True(MenuSystem.OpenMenuByName("Main"));
			EngineHost.RunFrames(20);
		}
	}
}
