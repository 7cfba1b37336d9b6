/*
 * Records the match into a fixed byte ring as a sequence of snapshots and plays them back with
 * seeking, frame stepping and variable or reverse speed. RecordSnapshot appends one snapshot per
 * call through the nested codecs: sound cues, animator slots, umpire head, per-player pose or
 * animation state, ball and meters. RestoreSnapshot reads them back in the same field order
 * through the matching Load methods. Start records a full snapshot of the live state and saves
 * poses; UpdatePlaybackInput and ApplySeek drive playback; End restores that full snapshot and
 * drops it. The playback rate and normalized position persist between calls in
 * CGameTe.ButtonBinding04 and CGameTe.LodToggle.
 */
using System;
using UnityEngine;

internal partial class ReplayRecorder
{
	/// <summary>
	/// Animator slots stored per snapshot. Indices 0..4 map to scene.Animators slots 0..4, and
	/// indices 5..6 map to slots 8..9.
	/// </summary>
	internal const int ControlSlotCount = 7;

	/// <summary>
	/// Capacity of Stream in bytes (10 × 1024 × 1024). RecordSnapshot wraps to offset 0 when the
	/// estimated next snapshot would end past it.
	/// </summary>
	internal const int MaxReplayBytes = 10485760;

	/// <summary>
	/// Player slots scanned per snapshot. It also caps the input cues QueueInput holds between two
	/// snapshots and sizes InputEntries and ActionCodecs.
	/// </summary>
	internal const int PlayerSlots = 4;

	/// <summary>
	/// Estimated size of one snapshot, computed once in InitializeReplay, from which MaxSnapshots
	/// is derived.
	/// </summary>
	internal static int BytesPerSnapshot;

	/// <summary>
	/// How many estimated snapshots fit in MaxReplayBytes. WriteIndex wraps to 0 on reaching it.
	/// </summary>
	internal static int MaxSnapshots;

	/// <summary>
	/// Byte offset of each snapshot in Stream. Entry WriteIndex is where the next snapshot starts,
	/// so the array has MaxSnapshots + 1 entries.
	/// </summary>
	internal int[] SnapshotOffsets;

	/// <summary>
	/// Oldest kept snapshot. It stays 0 until the ring first wraps, then moves forward past
	/// snapshots that new writes overwrite.
	/// </summary>
	internal int BaseIndex;

	/// <summary>
	/// Slot the next snapshot goes to; the newest snapshot is WriteIndex - 1.
	/// </summary>
	internal int WriteIndex;

	/// <summary>
	/// Snapshots currently held: incremented per write and decremented for each one a wrap drops.
	/// </summary>
	internal int SnapshotCount;

	/// <summary>
	/// Slots in use when the ring wrapped (the WriteIndex at that moment); 0 while no wrap has
	/// happened.
	/// </summary>
	internal int WrapIndex;

	/// <summary>
	/// Sound cues queued since the last snapshot, from 0 to PlayerSlots.
	/// </summary>
	internal int PendingInputCount;

	/// <summary>
	/// Players with nonzero Profile.Soul at InitializeReplay. Record and restore assert that they
	/// handled exactly this many.
	/// </summary>
	internal int ActivePlayerCount;

	/// <summary>
	/// Span that playback indices are wrapped into, set in Start: WrapIndex after a wrap, otherwise
	/// SnapshotCount.
	/// </summary>
	internal int WindowSize;

	/// <summary>
	/// ApplySeek recomputes this from the stored position, restores it, then moves it one snapshot
	/// in the play direction.
	/// </summary>
	internal int CurrentIndex;

	internal int LastIndex;

	/// <summary>
	/// Active-player bit mask read from the header of the last restored snapshot.
	/// </summary>
	internal int LoadedMode;

	/// <summary>
	/// True between Start and End; QueueInput drops cues while it is set.
	/// </summary>
	internal bool IsReplaying;

	internal bool HasPendingSeek;

	/// <summary>
	/// Active state of DangerZoneObject saved by Start and put back by End.
	/// </summary>
	internal bool WasHudVisible;

	/// <summary>
	/// Set when a seek or step changes the position and on full restores. While paused it makes
	/// UpdatePlaybackInput call ApplySeek, and it makes restores jump rather than blend.
	/// RestoreSnapshot clears it.
	/// </summary>
	internal bool NeedsRefresh;

	/// <summary>
	/// Once true, snapshots store animation and action state instead of limb poses. Outside dev
	/// mode it also blocks backward play, backward steps and the jump to the end. Reset sets it
	/// when CGameTe.euc is not ReplayKind.bdo.
	/// </summary>
	internal bool IsSkipLocked;

	/// <summary>
	/// Header flag of the last restored snapshot, which records IsSkipLocked at the time that
	/// snapshot was recorded.
	/// </summary>
	internal bool LoadedKeyFrame;

	/// <summary>
	/// Set while playing. The next backward frame step while paused moves two positions instead of
	/// one and clears it.
	/// </summary>
	internal bool SkipPending;

	/// <summary>
	/// Selected rate: one of RateSteps or the value read back from ButtonBinding04. A value of 0
	/// means paused.
	/// </summary>
	internal float PlaybackRate;

	/// <summary>
	/// Effective signed rate for this frame: PlaybackRate plus any trigger override, zeroed at the
	/// ends. Its magnitude becomes the time scale.
	/// </summary>
	internal float RateDelta;

	/// <summary>
	/// Last nonzero RateDelta. Its sign is compared with the new one to detect a change of
	/// direction.
	/// </summary>
	internal float PreviousRate;

	/// <summary>
	/// Per-slot player positions and headings saved by SwapPoses(false).
	/// </summary>
	private ReplayRecorder.SavedPosition[] savedPositions;

	/// <summary>
	/// Ball pose and its first history snapshot saved by SwapPoses(false).
	/// </summary>
	private ReplayRecorder.SavedPoseBuffer savedPoses;

	/// <summary>
	/// Time scale in effect before Start, put back by End.
	/// </summary>
	private float savedTimeScale;

	/// <summary>
	/// Ring storage. Every codec writes and reads it relative to the base offset set through
	/// ByteBuffer.SetBaseOffset.
	/// </summary>
	internal ByteBuffer Stream = new ByteBuffer(MaxReplayBytes);

	internal ReplayRecorder.InputEntry[] InputEntries = ArrayFactory.bwx<ReplayRecorder.InputEntry>(PlayerSlots);

	internal ReplayRecorder.InputEntry ScratchEntry = new ReplayRecorder.InputEntry();

	internal ReplayRecorder.ActionCodec[] ActionCodecs = ArrayFactory.bwx<ReplayRecorder.ActionCodec>(PlayerSlots);

	/// <summary>
	/// Ascending rate list walked by the step inputs. Keyboard keys 9..17 select entries 0..8, so 2
	/// is reachable only by stepping up.
	/// </summary>
	private static readonly float[] RateSteps = new float[]
	{
		-2f, -1f, -0.5f, -0.25f, 0f, 0.125f, 0.25f, 0.5f, 1f, 2f
	};

	internal ReplayRecorder()
	{
		this.IsReplaying = false;
	}

	/// <summary>
	/// Stores a Scalar in tenths as an int16, limiting values to about ±3276.7; for example 12.3 is
	/// stored as 123.
	/// </summary>
	internal static int EncodeTenths(Scalar value)
	{
		return (value * 10).cly();
	}

	/// <summary>
	/// Six bytes as three int16 tenths in x, y, z order, the order ReadIntVector reads them.
	/// </summary>
	internal static void WriteIntVector(ByteBuffer stream, FixedVector vector)
	{
		stream.WriteInt16(EncodeTenths(vector.x), 0, true);
		stream.WriteInt16(EncodeTenths(vector.y), 0, true);
		stream.WriteInt16(EncodeTenths(vector.z), 0, true);
	}

	/// <summary>
	/// Inverse of EncodeTenths: 123 is converted through Tuning.cmn and divided by 10, giving 12.3.
	/// </summary>
	internal static Scalar DecodeTenths(int value)
	{
		return Tuning.cmn(value) / 10;
	}

	internal static FixedVector ReadIntVector(ByteBuffer stream)
	{
		return new FixedVector
		{
			x = DecodeTenths(stream.ReadInt16(0, true)),
			y = DecodeTenths(stream.ReadInt16(0, true)),
			z = DecodeTenths(stream.ReadInt16(0, true))
		};
	}

	/// <summary>
	/// Rounds to the nearest integer; for example 1.2345 at scale 100 gives 123.
	/// </summary>
	internal static int ScaleRound(float value, float scale)
	{
		return Mathf.RoundToInt(value * scale);
	}

	/// <summary>
	/// The scale must be the reciprocal of the one later passed to ReadVector. The default 100
	/// keeps hundredths within about ±327.67; limbs use 10000 (about ±3.2767) and ball spin uses
	/// 200 (about ±163.8).
	/// </summary>
	internal static void WriteVector(ByteBuffer stream, Vector3 vector, float scale = 100f)
	{
		stream.WriteInt16(ScaleRound(vector.x, scale), 0, true);
		stream.WriteInt16(ScaleRound(vector.y, scale), 0, true);
		stream.WriteInt16(ScaleRound(vector.z, scale), 0, true);
	}

	internal static float ScaleFloat(int value, float scale)
	{
		return value * scale;
	}

	/// <summary>
	/// The default 0.01 undoes WriteVector's default scale of 100.
	/// </summary>
	internal static Vector3 ReadVector(ByteBuffer stream, float scale = 0.01f)
	{
		return new Vector3
		{
			x = ScaleFloat(stream.ReadInt16(0, true), scale),
			y = ScaleFloat(stream.ReadInt16(0, true), scale),
			z = ScaleFloat(stream.ReadInt16(0, true), scale)
		};
	}

	/// <summary>
	/// Maps a quaternion component from [-1, 1] onto the int16 range; for example 0.5 becomes
	/// round(16383.995) = 16384.
	/// </summary>
	internal static int QuantizeComponent(float value)
	{
		return Mathf.RoundToInt(value * 32767.99f);
	}

	/// <summary>
	/// Writes x, y, z, w through the indexer, 8 bytes in the order ReadQuaternion assigns them.
	/// </summary>
	internal static void WriteQuaternion(ByteBuffer stream, Quaternion rotation)
	{
		for (int i = 0; i < 4; i++)
		{
			stream.WriteInt16(QuantizeComponent(rotation[i]), 0, true);
		}
	}

	/// <summary>
	/// For example 16384 / 32767 gives about 0.50002. ReadQuaternion assigns the components as
	/// read.
	/// </summary>
	internal static float DequantizeComponent(int value)
	{
		return value / 32767f;
	}

	internal static Quaternion ReadQuaternion(ByteBuffer stream)
	{
		return new Quaternion
		{
			x = DequantizeComponent(stream.ReadInt16(0, true)),
			y = DequantizeComponent(stream.ReadInt16(0, true)),
			z = DequantizeComponent(stream.ReadInt16(0, true)),
			w = DequantizeComponent(stream.ReadInt16(0, true))
		};
	}

	/// <summary>
	/// Computes BytesPerSnapshot, MaxSnapshots and the offset array on the first call only, and
	/// recounts active players on every call. It needs at least two players and must run before
	/// Reset, which writes SnapshotOffsets[0].
	/// </summary>
	internal void InitializeReplay(AiController[] players)
	{
		if (this.SnapshotOffsets == null)
		{
			// Limb size depends on each player's ActiveCount, so the first two players set this
			// estimate.
			BytesPerSnapshot = ReplayRecorder.SlotCodec.GetSlotHeaderSize() * ControlSlotCount + ReplayRecorder.HeadRotationCodec.GetRotationSize() + ReplayRecorder.BodyCodec.GetBodySize() + ReplayRecorder.BodyCodec.GetBodySize() + ReplayRecorder.LimbCodec.GetLimbSize(players[0]) + ReplayRecorder.LimbCodec.GetLimbSize(players[1]) + ReplayRecorder.SceneCodec.GetSceneSize() + 2;
			// Integer division; for example an estimate of 1000 bytes gives 10485 snapshots.
			MaxSnapshots = MaxReplayBytes / BytesPerSnapshot;
			this.SnapshotOffsets = new int[MaxSnapshots + 1];
			Debug.LogFormat("Replay Max Snapshots = {0}", new object[] { MaxSnapshots });
		}
		this.ActivePlayerCount = 0;
		for (int i = 0; i < players.Length; i++)
		{
			if ((byte)players[i].Profile.Soul == 0)
			{
				continue;
			}
			this.ActivePlayerCount++;
		}
	}

	/// <summary>
	/// With restore false, saves the ball's pose, ball.Snapshots[0] and each active player's
	/// Anchor5 and Heading, turns off their animators and calls bsh(). With restore true, writes
	/// the same values back and turns the animators on. The buffers are allocated on the first
	/// call, which Start makes with false before End makes it with true.
	/// </summary>
	internal void SwapPoses(bool restore)
	{
		if (this.savedPositions == null)
		{
			this.savedPositions = ArrayFactory.bwx<ReplayRecorder.SavedPosition>(PlayerSlots);
			this.savedPoses = new ReplayRecorder.SavedPoseBuffer();
		}
		BallController ball = CGameTe.MainGame.Ball;
		BallController.BallSnapshot snapshot = ball.Snapshots[0];
		if (restore)
		{
			ball.Position = this.savedPoses.FirstPose.Pos;
			ball.Orientation = this.savedPoses.FirstPose.Rotation;
			ball.AngularVelocity = this.savedPoses.FirstPose.AngularVelocity;
			snapshot.Pos = this.savedPoses.SecondPose.Pos;
			snapshot.Rotation = this.savedPoses.SecondPose.Rotation;
			snapshot.AngularVelocity = this.savedPoses.SecondPose.AngularVelocity;
		}
		else
		{
			this.savedPoses.FirstPose.Pos = ball.Position;
			this.savedPoses.FirstPose.Rotation = ball.Orientation;
			this.savedPoses.FirstPose.AngularVelocity = ball.AngularVelocity;
			this.savedPoses.SecondPose.Pos = snapshot.Pos;
			this.savedPoses.SecondPose.Rotation = snapshot.Rotation;
			this.savedPoses.SecondPose.AngularVelocity = snapshot.AngularVelocity;
		}
		for (int i = 0; i < CGameTe.MainGame.Players.Length; i++)
		{
			AiController player = CGameTe.MainGame.Players[i];
			if ((byte)player.Profile.Soul != 0)
			{
				// SavedPosition is a class, so writing through saved updates the array entry.
				ReplayRecorder.SavedPosition saved = this.savedPositions[i];
				if (restore)
				{
					player.Anchor5 = saved.Position;
					player.Heading = saved.Rotation;
				}
				else
				{
					saved.Position = player.Anchor5;
					saved.Rotation = player.Heading;
				}
				// Animators stay off during playback; RestoreSnapshot turns them on only for
				// snapshots that carry animation state.
				player.Animator.Animator.enabled = player.Audio.Animator.Animator.enabled = restore;
				if (!restore)
				{
					player.bsh();
				}
			}
		}
	}

	/// <summary>
	/// Sets the 10 line-judge animators, and the 8 crowd rigs when BallController.fw is
	/// ViewKind.bdl, to speed 1 for forward play or 0.01 for reverse. Called on a change of
	/// direction and from End.
	/// </summary>
	internal void SetAnimationSpeeds(bool forward)
	{
		CourtScene scene = CGameTe.MainGame;
		for (int i = 0; i < 10; i++)
		{
			scene.LineJudgeAnimators[i].Animator.speed = forward ? 1f : 0.01f;
		}
		if (scene.BallController.fw == ViewKind.bdl)
		{
			for (int i = 0; i < 8; i++)
			{
				scene.CrowdAnimatorRigs[i].Animator.speed = forward ? 1f : 0.01f;
			}
		}
	}

	/// <summary>
	/// Does nothing on an empty recording. The full snapshot recorded here captures the live state
	/// at WriteIndex; End restores it and then discards it.
	/// </summary>
	internal void Start()
	{
		if (this.SnapshotCount == 0)
		{
			return;
		}
		if (CGameSys.m_Pause)
		{
			CGameSys.m_pCurrent.SetPause(false, 1);
		}
		CGameTe.SetCurrentMode(ReplayKind.bdo);
		this.RecordSnapshot(true);
		this.SwapPoses(false);
		this.CurrentIndex = this.BaseIndex;
		this.IsReplaying = true;
		this.PreviousRate = this.PlaybackRate = 1f;
		this.savedTimeScale = CGameSys.m_TimeScale;
		this.NeedsRefresh = true;
		CGameTe.ButtonBinding04.SetDouble((double)this.PlaybackRate);
		CGameTe.LodToggle.SetDouble(0d);
		// Before a wrap the indices run 0..SnapshotCount-1; after it they run modulo WrapIndex.
		this.WindowSize = (this.WrapIndex != 0) ? this.WrapIndex : this.SnapshotCount;
		this.LastIndex = -1;
		// The count includes the full snapshot just recorded, so at least one earlier snapshot is
		// available to show.
		Assert.Check(this.SnapshotCount >= 2, string.Empty);
		CourtScene scene = CGameTe.MainGame;
		this.WasHudVisible = scene.DangerZoneObject.Root.activeSelf;
		scene.ix();
		// Stores IsSkipLocked under Intern/ReplaySkippedPoint.
		Helpers.Settings.SetBool("Intern", "ReplaySkippedPoint", this.IsSkipLocked);
	}

	/// <summary>
	/// Runs once per frame. It takes the rate from ButtonBinding04, applies pad input from slots
	/// 1..6, keyboard keys and rate steps, then resolves RateDelta into the time scale. While
	/// paused it applies any pending seek at once.
	/// </summary>
	internal void UpdatePlaybackInput()
	{
		if (CSteam.m_OverlayOn)
		{
			return;
		}
		this.PlaybackRate = CGameTe.ButtonBinding04.GetFloat();
		this.RateDelta = 0f;
		int step = 0;
		// Attached inputs 1 through 6 are polled; a later slot's step press overrides an earlier
		// slot's.
		for (int slot = 1; slot < 7; slot++)
		{
			je input = (je)CGameSys.m_pAttachedInput[slot];
			if (input.cij(0) == (ho.b)2)
			{
				step = 1;
			}
			if (input.cij(1) == (ho.b)2)
			{
				step = -1;
			}
			float trigger = input.cii(3) - input.cii(2);
			if (trigger != 0f)
			{
				// A trigger overrides the rate without changing PlaybackRate. At rate 1 the range
				// doubles: a full trigger gives RateDelta 2 - 1 = 1, which becomes an effective 2
				// once PlaybackRate is added back below. At rate 0.5 the same trigger gives an
				// effective 1.
				if (this.PlaybackRate == 1f)
				{
					this.RateDelta = trigger * 2f - this.PlaybackRate;
				}
				else
				{
					this.RateDelta = trigger - this.PlaybackRate;
				}
			}
			if (this.PlaybackRate == 0f)
			{
				int frameStep = 0;
				if (input.cij(4) == (ho.b)2)
				{
					frameStep = 1;
				}
				if (input.cij(5) == (ho.b)2)
				{
					if (!this.IsSkipLocked || CGameSys.m_pDevMode.GetBool())
					{
						// While playing forward, ApplySeek stores a position already one snapshot
						// past the restored one, so the first backward step after playback moves
						// two positions.
						if (this.SkipPending)
						{
							this.SkipPending = false;
							frameStep = -2;
						}
						else
						{
							frameStep = -1;
						}
					}
				}
				if (frameStep != 0)
				{
					// The scale is SnapshotCount - 2 because the last snapshot is Start's full
					// one. For example, with SnapshotCount 12 and LodToggle 0.5 the position is 5;
					// stepping forward gives 6, stored as 0.6.
					int position = Mathf.RoundToInt(CGameTe.LodToggle.GetFloat() * (this.SnapshotCount - 2));
					position = Mathf.Clamp(position + frameStep, 0, this.SnapshotCount - 2);
					CGameTe.LodToggle.SetDouble((double)((this.SnapshotCount > 2) ? position / (this.SnapshotCount - 2f) : 0f));
					this.NeedsRefresh = true;
				}
			}
			else if (input.cij(4) == (ho.b)2 || input.cij(5) == (ho.b)2)
			{
				this.PlaybackRate = 0f;
			}
			// Holding inputs 4 and 5 together, or pressing input 7, routes through the focused
			// menu's activation slot 3. If ExecuteItems returns false, m_Menu is cleared and the
			// rest of this frame's update is skipped.
			if ((input.cih(4) != 0 && input.cih(5) != 0) || (input.cih(6) != 0 && slot == 0) || input.cij(7) == (ho.b)2)
			{
				if (MenuSystem.FocusedMenu != null && MenuSystem.FocusedMenu.ActiveItems[3] != null && !MenuSystem.ExecuteItems((MenuItem)null, (ActivationSlot)3, 1, (MenuItem.ItemFlags)0, (MenuItem)null, 0))
				{
					CGameSys.m_Menu = (hb)0;
					return;
				}
			}
		}
		// Keys 9..17 choose RateSteps[0..8], that is -2 up to 1. Key 7 seeks to the start, and key
		// 8 seeks to the end unless skip-locked.
		if (InputBuffer.ciq())
		{
			for (hq key = (hq)9; (int)key < 18; key = (hq)((int)key + 1))
			{
				if (InputBuffer.cjd(key))
				{
					this.PlaybackRate = RateSteps[(int)key - 9];
				}
			}
			if (InputBuffer.cjd((hq)7))
			{
				CGameTe.LodToggle.SetDouble(0d);
				this.NeedsRefresh = true;
			}
			else if (InputBuffer.cjd((hq)8) && !this.IsSkipLocked)
			{
				CGameTe.LodToggle.SetDouble(1d);
				this.NeedsRefresh = true;
			}
		}
		// Stepping up scans from the slowest rate for the first one above the current rate;
		// stepping down scans from 1 for the first one below it. For example, stepping down from
		// 0.5 skips 1 and 0.5 and lands on 0.25.
		if (step != 0)
		{
			int index = (step == 1) ? 0 : 8;
			while (true)
			{
				if (step == -1)
				{
					if (this.PlaybackRate > RateSteps[index])
					{
						this.PlaybackRate = RateSteps[index];
						break;
					}
				}
				else if (this.PlaybackRate < RateSteps[index])
				{
					this.PlaybackRate = RateSteps[index];
					break;
				}
				index += step;
				// Stepping past the fastest or slowest rate jumps to the end or the start instead.
				if (index == 10)
				{
					CGameTe.LodToggle.SetDouble(1d);
					this.NeedsRefresh = true;
					break;
				}
				if (index == -1)
				{
					CGameTe.LodToggle.SetDouble(0d);
					this.NeedsRefresh = true;
					break;
				}
			}
		}
		// RateDelta now holds the effective signed rate.
		this.RateDelta += this.PlaybackRate;
		// Forward motion stops at the end. Backward motion stops at the start, or at once when
		// skip-locked outside dev mode.
		if (this.RateDelta > 0f)
		{
			if (CGameTe.LodToggle.GetFloat() >= 1f)
			{
				this.RateDelta = 0f;
			}
		}
		else if (this.RateDelta < 0f)
		{
			if ((this.IsSkipLocked && !CGameSys.m_pDevMode.GetBool()) || CGameTe.LodToggle.GetFloat() <= 0f)
			{
				this.RateDelta = 0f;
			}
		}
		// The time scale carries the speed only; the direction stays in RateDelta's sign.
		CGameSys.m_TimeScale = Mathf.Abs(this.RateDelta);
		CGameTe.ButtonBinding04.SetDouble((double)this.PlaybackRate);
		if (this.RateDelta == 0f)
		{
			if (this.NeedsRefresh)
			{
				this.ApplySeek();
			}
		}
		else
		{
			// A negative product means the direction flipped since the last moving frame.
			if (this.PreviousRate * this.RateDelta < 0f)
			{
				this.SetAnimationSpeeds(this.RateDelta >= 0f);
			}
			this.PreviousRate = this.RateDelta;
			this.SkipPending = true;
		}
	}

	/// <summary>
	/// Converts the normalized position into a ring index and restores that snapshot, then moves
	/// one snapshot in the play direction and writes the new position back, pausing at either end.
	/// Sound cues play only above rate 0.25.
	/// </summary>
	internal void ApplySeek()
	{
		this.CurrentIndex = this.BaseIndex + Mathf.RoundToInt(CGameTe.LodToggle.GetFloat() * (this.SnapshotCount - 2));
		this.CurrentIndex = MathUtil.WrapIndex(this.CurrentIndex, this.WindowSize);
		this.RestoreSnapshot(this.CurrentIndex, this.RateDelta);
		this.LastIndex = this.CurrentIndex;
		if (this.RateDelta < 0f)
		{
			// The condition holds only when CurrentIndex equals BaseIndex: at the oldest snapshot,
			// playback holds there and reverse play stops.
			if (this.CurrentIndex >= this.BaseIndex && this.CurrentIndex - 1 < this.BaseIndex)
			{
				this.CurrentIndex = this.BaseIndex;
				if (this.PlaybackRate < 0f)
				{
					this.PlaybackRate = 0f;
				}
			}
			else
			{
				this.CurrentIndex--;
				if (this.CurrentIndex < 0)
				{
					this.CurrentIndex += this.WrapIndex;
				}
			}
		}
		else if (this.RateDelta > 0f)
		{
			// WriteIndex - 2 is the last snapshot before Start's full one. For example, with
			// BaseIndex 0 and WriteIndex 11, stepping from 8 gives 9 ≥ 9, so the index holds at 9
			// and the position becomes 9/9 = 1.
			if (this.CurrentIndex < this.WriteIndex && this.CurrentIndex + 1 >= this.WriteIndex - 2)
			{
				this.CurrentIndex = this.WriteIndex - 2;
				if (this.PlaybackRate > 0f)
				{
					this.PlaybackRate = 0f;
				}
			}
			else
			{
				this.CurrentIndex++;
				if (this.CurrentIndex >= this.WrapIndex)
				{
					this.CurrentIndex -= this.WrapIndex;
				}
			}
		}
		// Position is measured from BaseIndex and normalized by SnapshotCount - 2, or set to 0
		// when there are two or fewer snapshots.
		float position = MathUtil.WrapIndex(this.CurrentIndex - this.BaseIndex, this.WindowSize);
		if (this.SnapshotCount > 2)
		{
			position /= this.SnapshotCount - 2f;
		}
		else
		{
			position = 0f;
		}
		CGameTe.LodToggle.SetDouble((double)position);
		CGameTe.ButtonBinding04.SetDouble((double)this.PlaybackRate);
	}

	/// <summary>
	/// Restores the newest snapshot (Start's full one) before SwapPoses(true) puts back the saved
	/// poses. It then drops that snapshot so recording resumes where it stopped.
	/// </summary>
	internal void End()
	{
		this.IsReplaying = false;
		this.RestoreSnapshot(-1, 0f);
		this.SwapPoses(true);
		this.WriteIndex--;
		this.SnapshotCount--;
		// If the dropped snapshot sat at slot 0 after a wrap, WriteIndex returns to WrapIndex.
		if (this.WriteIndex < 0)
		{
			this.WriteIndex = this.WrapIndex;
		}
		CourtScene scene = CGameTe.MainGame;
		BallController ball = scene.Ball;
		// Takes the ball's previous velocity from the trajectory point at its elapsed time.
		BallController.TrajectoryPoint point = ball.Trajectory[ball.FindTrajectoryIndex(ball.ElapsedTime, false, true)];
		ball.PreviousVelocity = point.Speed;
		scene.DangerZoneObject.Root.SetActive(this.WasHudVisible);
		CGameSys.m_TimeScale = this.savedTimeScale;
		// Puts speeds back to forward if playback ended while running backward.
		if (this.PreviousRate < 0f)
		{
			this.SetAnimationSpeeds(true);
		}
	}

	/// <summary>
	/// Empties the ring. SnapshotOffsets must already exist, so InitializeReplay comes first.
	/// </summary>
	internal void Reset()
	{
		this.BaseIndex = this.WriteIndex = this.SnapshotCount = this.WrapIndex = this.WindowSize = 0;
		this.PendingInputCount = 0;
		this.SnapshotOffsets[this.WriteIndex] = 0;
		this.IsSkipLocked = CGameTe.euc != ReplayKind.bdo;
	}

	/// <summary>
	/// Appends one snapshot at SnapshotOffsets[WriteIndex]. It estimates the size, wraps or drops
	/// old snapshots to make room, writes the header and blocks in the fixed order RestoreSnapshot
	/// reads, then stores the next offset using ByteBuffer.Adjust, the bytes actually written.
	/// Passing full (as Start does) writes animation, limb and action data for every active player.
	/// </summary>
	internal void RecordSnapshot(bool full = false)
	{
		CourtScene scene = CGameTe.MainGame;
		// True when not yet locked and CGameTe.euc is not ReplayKind.bdo, or when locked and
		// WriteIndex equals BaseIndex. A true value sets IsSkipLocked, which stays set until
		// Reset.
		bool withAnimation = (!this.IsSkipLocked && CGameTe.euc != ReplayKind.bdo) || (this.IsSkipLocked && this.WriteIndex == this.BaseIndex);
		// Upper estimate of this snapshot's bytes; the later assertion checks the real length
		// against it.
		int size = ReplayRecorder.InputEntry.GetEntrySize() * this.PendingInputCount + ReplayRecorder.SlotCodec.GetSlotHeaderSize() * ControlSlotCount + ReplayRecorder.HeadRotationCodec.GetRotationSize() + ReplayRecorder.SceneCodec.GetSceneSize() + 5;
		for (int i = 0; i < PlayerSlots; i++)
		{
			if ((byte)scene.Players[i].Profile.Soul != 0)
			{
				size += ReplayRecorder.BodyCodec.GetBodySize() + ReplayRecorder.LimbCodec.GetLimbSize(scene.Players[i]);
				if (this.IsSkipLocked)
				{
					size += ReplayRecorder.ActionCodec.GetActionSize();
				}
			}
		}
		if (scene.BallController.Ready)
		{
			size += ReplayRecorder.PowerCodec.GetMeterSize() * 8;
		}
		if (withAnimation)
		{
			this.IsSkipLocked = true;
		}
		// When the slot index or the byte estimate would pass capacity, writing restarts at offset
		// 0. WrapIndex records the slots in use, and slot 0 is about to be overwritten, so
		// BaseIndex becomes 1.
		if (this.WriteIndex >= MaxSnapshots || this.SnapshotOffsets[this.WriteIndex] + size > MaxReplayBytes)
		{
			this.WrapIndex = this.WriteIndex;
			this.WriteIndex = 0;
			this.BaseIndex = 1;
			this.SnapshotCount--;
			Assert.Check(this.SnapshotOffsets[this.WriteIndex] == 0, string.Empty);
		}
		if (this.BaseIndex != 0)
		{
			// After a wrap, drops oldest snapshots until the new data ends before BaseIndex's
			// start offset and BaseIndex is at least WriteIndex + 2. If BaseIndex runs past
			// WrapIndex it returns to 0.
			while (this.SnapshotOffsets[this.WriteIndex] + size > this.SnapshotOffsets[this.BaseIndex] || this.BaseIndex < this.WriteIndex + 2)
			{
				this.BaseIndex++;
				this.SnapshotCount--;
				if (this.BaseIndex >= this.WrapIndex)
				{
					this.BaseIndex = 0;
					break;
				}
			}
		}
		ByteBuffer.SetBaseOffset(this.SnapshotOffsets[this.WriteIndex]);
		ByteBuffer.SetAdjust(0);
		// Bit i is set for an active player when the mode is ReplayKind.bdo, or during a rally for
		// the fault player. For example, players 0 and 2 give 5.
		int activeMask = 0;
		for (int i = 0; i < PlayerSlots; i++)
		{
			AiController player = scene.Players[i];
			if ((byte)player.Profile.Soul != 0)
			{
				if (CGameTe.euc == ReplayKind.bdo || (scene.kq == MatchPhase.Rally && player.Index == scene.FaultPlayer))
				{
					activeMask |= 1 << i;
				}
			}
		}
		this.Stream.WriteByte(activeMask, 0, true);
		this.Stream.WriteBool(this.IsSkipLocked, 0, true);
		this.Stream.WriteBool(withAnimation, 0, true);
		this.Stream.WriteByte((int)(byte)this.PendingInputCount, 0, true);
		for (int i = 0; i < this.PendingInputCount; i++)
		{
			this.InputEntries[i].WriteEntry(this.Stream);
		}
		for (int i = 0; i < ControlSlotCount; i++)
		{
			int slot = i;
			if (i >= 5)
			{
				slot += 3;
			}
			ReplayRecorder.SlotCodec.WriteSlot(this.Stream, scene.Animators[slot]);
		}
		// RestoreSnapshot makes the same null check, so reading stays aligned only if UmpireHead
		// is unchanged between recording and restoring.
		if (scene.UmpireHead != null)
		{
			ReplayRecorder.HeadRotationCodec.WriteRotation(this.Stream, scene.UmpireHead);
		}
		int written = 0;
		for (int i = 0; i < PlayerSlots; i++)
		{
			AiController player = scene.Players[i];
			if ((byte)player.Profile.Soul != 0)
			{
				ReplayRecorder.BodyCodec.WriteBody(this.Stream, player);
				// Locked or full snapshots store action state, plus animation when withAnimation
				// or full is set and limbs too when full. Other snapshots store limb poses only.
				if (this.IsSkipLocked || full)
				{
					if (withAnimation || full)
					{
						ReplayRecorder.AnimationCodec.WriteAnimation(this.Stream, player);
						if (full)
						{
							ReplayRecorder.LimbCodec.WriteLimbs(this.Stream, player);
						}
					}
					this.ActionCodecs[i].WriteAction(this.Stream);
				}
				else
				{
					ReplayRecorder.LimbCodec.WriteLimbs(this.Stream, player);
				}
				written++;
			}
		}
		Assert.Check(written == this.ActivePlayerCount, string.Empty);
		ReplayRecorder.SceneCodec.WriteScene(this.Stream, scene.Ball);
		ReplayRecorder.PowerCodec.WriteMeters(this.Stream);
		this.PendingInputCount = 0;
		this.WriteIndex++;
		this.SnapshotCount++;
		Assert.Check(this.WriteIndex <= MaxSnapshots, string.Empty);
		Assert.Check(ByteBuffer.Adjust <= size, string.Empty);
		// The next snapshot starts right after the bytes this one actually used.
		this.SnapshotOffsets[this.WriteIndex] = this.SnapshotOffsets[this.WriteIndex - 1] + ByteBuffer.Adjust;
	}

	/// <summary>
	/// Queues one sound cue for the next snapshot; cues beyond PlayerSlots per snapshot are
	/// dropped. Intensity 0.5 becomes floor(127 + 0.5) = 127, replayed as 127/254 = 0.5. A negative
	/// intensity is stored as 255 and replayed as -1.
	/// </summary>
	internal void QueueInput(SoundEffect cue, int duration, int playerSlot, float intensity)
	{
		if (this.IsReplaying || this.PendingInputCount >= PlayerSlots)
		{
			return;
		}
		ReplayRecorder.InputEntry entry = this.InputEntries[this.PendingInputCount++];
		entry.Num = (byte)cue;
		entry.PlayerSlot = (byte)playerSlot;
		entry.Duration = (short)duration;
		entry.Intensity = (byte)((intensity < 0f) ? 255f : Mathf.Floor(intensity * 254f + 0.5f));
	}

	/// <summary>
	/// Reads a snapshot in RecordSnapshot's field order. Index -1 selects the newest snapshot and
	/// restores it fully. The index is clamped into the window after the assertion.
	/// </summary>
	internal void RestoreSnapshot(int index = -1, float rate = 0f)
	{
		bool restoreFull = false;
		if (index == -1)
		{
			index = this.WriteIndex - 1;
			this.NeedsRefresh = true;
			restoreFull = true;
		}
		Assert.Check(index >= 0 && index < this.WindowSize, string.Empty);
		index = Mathf.Clamp(index, 0, this.WindowSize - 1);
		CourtScene scene = CGameTe.MainGame;
		ByteBuffer.SetBaseOffset(this.SnapshotOffsets[index]);
		ByteBuffer.SetAdjust(0);
		this.LoadedMode = this.Stream.ReadByte(0, true);
		this.LoadedKeyFrame = this.Stream.ReadBool(0, true);
		bool withAnimation = this.Stream.ReadBool(0, true);
		int inputCount = this.Stream.ReadByte(0, true);
		for (int i = 0; i < inputCount; i++)
		{
			this.ScratchEntry.Load(this.Stream);
			// Cues replay only while playing forward faster than 0.25, and never from the newest
			// snapshot.
			if (rate > 0.25f && index != this.WriteIndex - 1)
			{
				CGameTe.PlaySound((SoundEffect)this.ScratchEntry.Num, this.ScratchEntry.Duration, true, 0, this.ScratchEntry.PlayerSlot, (this.ScratchEntry.Intensity == 255) ? -1f : (this.ScratchEntry.Intensity / 254f));
			}
		}
		// Recorded slots are 0..4 and 8..9. Slots 0..2 also drive slots 5..7 with the action
		// mapped by CourtScene.iu, so those three are never stored.
		for (int i = 0; i < ControlSlotCount; i++)
		{
			int slot = i;
			if (i >= 5)
			{
				slot += 3;
			}
			MotionState state = scene.Animators[slot];
			ReplayRecorder.SlotCodec.Load(this.Stream, state);
			if (state.Action == ActionId.tz)
			{
				continue;
			}
			AnimationInfo info = CGameTe.MainGame.CrowdPlacements[MotionState.ToSlot(state.Action)];
			scene.LineJudgeAnimators[slot].PlayImmediate(state.Action, state.Progress.ToFloat() / info.Length, 0);
			if (i <= 2)
			{
				slot += 5;
				ActionId mirrored = CourtScene.iu(state.Action);
				info = CGameTe.MainGame.CrowdPlacements[MotionState.ToSlot(mirrored)];
				scene.LineJudgeAnimators[slot].PlayImmediate(mirrored, state.Progress.ToFloat() / info.Length, 0);
			}
		}
		if (scene.UmpireHead != null)
		{
			ReplayRecorder.HeadRotationCodec.Load(this.Stream, scene.UmpireHead);
		}
		int restored = 0;
		for (int i = 0; i < PlayerSlots; i++)
		{
			AiController player = scene.Players[i];
			if ((byte)player.Profile.Soul == 0)
			{
				continue;
			}
			ReplayRecorder.BodyCodec.Load(this.Stream, player);
			// The sign of PosY sets Direction: positive gives 1, otherwise -1.
			player.Direction.Set((player.PosY > 0) ? 1 : -1);
			player.bsk(-1);
			if (this.LoadedKeyFrame || restoreFull)
			{
				if (withAnimation || restoreFull)
				{
					player.Audio.Animator.Animator.enabled = true;
					player.Animator.Animator.enabled = true;
					ReplayRecorder.AnimationCodec.Load(this.Stream, player);
					if (restoreFull)
					{
						ReplayRecorder.LimbCodec.Load(this.Stream, player, -1f);
					}
				}
				this.ActionCodecs[i].Load(this.Stream, player);
				if (restoreFull)
				{
					this.ActionCodecs[i].ApplyAction(player);
				}
				// On seeks and full restores only fhw is set; during continuous playback
				// CommitStarts runs directly.
				if (restoreFull || this.NeedsRefresh)
				{
					player.fhw = true;
				}
				else
				{
					player.CommitStarts();
				}
			}
			else
			{
				// Limb snapshots turn the animators off while the recorder is locked, so the
				// loaded bone rotations stand.
				if (this.IsSkipLocked)
				{
					player.Audio.Animator.Animator.enabled = false;
					player.Animator.Animator.enabled = false;
				}
				ReplayRecorder.LimbCodec.Load(this.Stream, player, -1f);
				if (!this.NeedsRefresh)
				{
					player.RecaptureTargets();
				}
				else
				{
					player.SnapshotTargets();
					player.CommitStarts();
				}
			}
			restored++;
		}
		Assert.Check(restored == this.ActivePlayerCount, string.Empty);
		BallController ball = scene.Ball;
		ReplayRecorder.SceneCodec.Load(this.Stream, ball);
		// Velocity is derived from the restored position and the first history snapshot, divided
		// by FrameStep.
		ball.PreviousVelocity = (ball.Position - ball.Snapshots[0].Pos) / ball.FrameStep;
		// On a seek the crowd rigs jump to the stored state; during playback they crossfade.
		ReplayRecorder.PowerCodec.Load(this.Stream, this.NeedsRefresh);
		this.NeedsRefresh = false;
	}

	/// <summary>
	/// Two bytes per slot: the action as an sbyte and the progress fraction as a byte. A negative
	/// progress with a pending ctx action is stored as that action at its full length.
	/// </summary>
	internal class SlotCodec
	{
		public SlotCodec()
		{
		}

		internal static int GetSlotHeaderSize()
		{
			return 2;
		}

		internal static void WriteSlot(ByteBuffer stream, MotionState state)
		{
			global::Assert.Check(state.Action != ActionId.tz, string.Empty);
			ActionId action = state.Action;
			float time = state.Progress.ToFloat();
			AnimationInfo info;
			if (time < 0f && state.ctx != ActionId.tz)
			{
				action = state.ctx;
				info = CGameTe.MainGame.CrowdPlacements[MotionState.ToSlot(action)];
				time = info.Length;
			}
			else
			{
				info = CGameTe.MainGame.CrowdPlacements[MotionState.ToSlot(action)];
			}
			stream.WriteSByte((int)((sbyte)action), 0, true);
			// For example, time 1 of a clip of length 2 gives 0.5 × 255.9 = 127.95, stored as 127.
			stream.WriteByte((int)((byte)(UnityEngine.Mathf.Clamp01(time / info.Length) * 255.9f)), 0, true);
		}

		internal static void Load(ByteBuffer stream, MotionState state)
		{
			state.Action = (ActionId)stream.ReadSByte(0, true);
			global::Assert.Check(state.Action != ActionId.tz, string.Empty);
			// For example, 127 × (2 - 0.001) / 255 ≈ 0.9956. The 0.001 keeps byte 255 just under
			// the clip length.
			state.Progress = Scalar.FromFloat((float)stream.ReadByte(0, true) * (CGameTe.MainGame.CrowdPlacements[(int)state.Action - 41].Length - 0.001f) / 255f);
		}
	}

	internal class ShortBlockSize
	{
		public ShortBlockSize()
		{
		}

		internal static int GetBlockSize()
		{
			// Three int16 components of a vector.
			return 6;
		}
	}

	internal class LongBlockSize
	{
		public LongBlockSize()
		{
		}

		internal static int GetLongBlockSize()
		{
			// Four int16 components of a quaternion.
			return 8;
		}
	}

	internal class BodyCodec
	{
		public BodyCodec()
		{
		}

		internal static int GetBodySize()
		{
			// The added 2 bytes hold the heading.
			return FixedVector.ccq() + 2;
		}

		internal static void WriteBody(ByteBuffer stream, AiController player)
		{
			ReplayRecorder.WriteIntVector(stream, player.Anchor5);
			// Heading is stored times 4 as an int16 and divided by 4 on load.
			stream.WriteInt16((player.Heading * 4).cly(), 0, true);
		}

		internal static void Load(ByteBuffer stream, AiController player)
		{
			player.Anchor5 = ReplayRecorder.ReadIntVector(stream);
			player.Heading = Tuning.cmn((int)stream.ReadInt16(0, true)) / 4;
		}
	}

	internal class LimbCodec
	{
		private const int BoneCount = 2;

		private const float PositionScale = 10000f;

		public LimbCodec()
		{
		}

		/// <summary>
		/// Two bone positions plus one quaternion per node after the first; for example,
		/// ActiveCount 20 gives 12 + 152 = 164 bytes. Writing and loading must see the same
		/// ActiveCount.
		/// </summary>
		internal static int GetLimbSize(BoneChain chain)
		{
			return ReplayRecorder.ShortBlockSize.GetBlockSize() * 2 + ReplayRecorder.LongBlockSize.GetLongBlockSize() * (chain.ActiveCount - 1);
		}

		/// <summary>
		/// Writes the racket bone then the base bone local positions at 1/10000, then the local
		/// rotations of Nodes 1..ActiveCount-1.
		/// </summary>
		internal static void WriteLimbs(ByteBuffer stream, AiController player)
		{
			for (int i = 0; i < 2; i++)
			{
				BoneChain.BoneNode node = (i > 0) ? player.BoneBase : player.BoneRacket;
				ReplayRecorder.WriteVector(stream, node.Bone.localPosition, PositionScale);
			}
			for (int j = 1; j < player.ActiveCount; j++)
			{
				ReplayRecorder.WriteQuaternion(stream, player.Nodes[j].Bone.localRotation);
			}
		}

		/// <summary>
		/// A negative blend replaces the values; a blend from 0 to 1 interpolates toward them.
		/// Every call here passes -1.
		/// </summary>
		internal static void Load(ByteBuffer stream, AiController player, float blend = -1f)
		{
			for (int i = 0; i < 2; i++)
			{
				BoneChain.BoneNode node = (i > 0) ? player.BoneBase : player.BoneRacket;
				Vector3 vector = ReplayRecorder.ReadVector(stream, 0.0001f);
				node.Bone.localPosition = ((blend >= 0f) ? Vector3.Lerp(node.Bone.localPosition, vector, blend) : vector);
			}
			for (int j = 1; j < player.ActiveCount; j++)
			{
				Quaternion quaternion = ReplayRecorder.ReadQuaternion(stream);
				player.Nodes[j].Bone.localRotation = ((blend >= 0f) ? Quaternion.Lerp(player.Nodes[j].Bone.localRotation, quaternion, blend) : quaternion);
			}
		}
	}

	/// <summary>
	/// For each of the two animators: an sbyte state and, unless it is ActionId.tz, an int16
	/// normalized time × 32767. Then the racket state byte and an int16 progress follow, at most 9
	/// bytes. For example, time 0.25 is stored as 8191.
	/// </summary>
	internal class AnimationCodec
	{
		private const float TimeScale = 32767f;

		public AnimationCodec()
		{
		}

		internal static int GetAnimationSize()
		{
			return 9;
		}

		internal static void WriteAnimation(ByteBuffer stream, AiController player)
		{
			for (int i = 0; i < 2; i++)
			{
				AnimatorPlayer animator = (i == 0) ? player.Animator : player.Audio.Animator;
				stream.WriteSByte((int)((sbyte)animator.ctp), 0, true);
				if (animator.ctp != ActionId.tz)
				{
					stream.WriteInt16((int)((short)(animator.GetStateTime(true) * TimeScale)), 0, true);
				}
			}
			stream.WriteByte((int)((byte)player.Audio.fdi), 0, true);
			stream.WriteInt16((int)((short)(player.Audio.Progress * TimeScale)), 0, true);
		}

		internal static void Load(ByteBuffer stream, AiController player)
		{
			for (int i = 0; i < 2; i++)
			{
				AnimatorPlayer animator = (i == 0) ? player.Animator : player.Audio.Animator;
				animator.ctp = (ActionId)stream.ReadSByte(0, true);
				if (animator.ctp != ActionId.tz)
				{
					float time = (float)stream.ReadInt16(0, true) / TimeScale;
					animator.Animator.Play(AiController.AnimHashes[(int)animator.ctp], 0, time);
				}
			}
			player.Audio.fdi = (RacketRig.RacketState)stream.ReadByte(0, true);
			player.Audio.Progress = (float)stream.ReadInt16(0, true) / TimeScale;
		}
	}

	internal partial class ActionCodec
	{
		/// <summary>
		/// CurrentLane action captured by Set. When it is ActionId.tz only the first transition
		/// slot is stored.
		/// </summary>
		internal ActionId bfg;

		internal short ActionTime;

		/// <summary>
		/// Slot 0 mirrors Timeline.Transition and slot 1 mirrors CurrentLane.Transition.
		/// </summary>
		internal PendingTransition[] ActionSlots = ArrayFactory.bwx<PendingTransition>(2);

		public ActionCodec()
		{
		}

		internal static int GetActionSize()
		{
			return 13;
		}

		/// <summary>
		/// During a rally with scene.no below 3, a slot is copied only when its source carries an
		/// action; otherwise the previous contents stay.
		/// </summary>
		internal void Set(AiController player)
		{
			CourtScene scene = CGameTe.MainGame;
			bool limited = scene.kq == MatchPhase.Rally && (int)scene.no < 3;
			this.bfg = player.CurrentLane.Action;
			if (!limited || player.Timeline.Transition.Action != ActionId.tz)
			{
				this.ActionSlots[0].CopyFrom(player.Timeline.Transition);
			}
			if (this.bfg != ActionId.tz && (!limited || player.CurrentLane.Action != ActionId.tz))
			{
				this.ActionSlots[1].CopyFrom(player.CurrentLane.Transition);
			}
			// SlowFactor is stored in thousandths, like Speed below, and must fit in a short. ApplyAction scales it
			// back.
			this.ActionTime = (short)((float)player.SlowFactor * 1000f);
		}

		/// <summary>
		/// Writes the captured state back into the player: lane action, both transitions and
		/// SlowFactor.
		/// </summary>
		internal void ApplyAction(AiController player)
		{
			player.CurrentLane.Action = this.bfg;
			player.Timeline.Transition.CopyFrom(this.ActionSlots[0]);
			if (this.bfg != ActionId.tz)
			{
				player.CurrentLane.Transition.CopyFrom(this.ActionSlots[1]);
			}
			player.SlowFactor = this.ActionTime * 0.001f;
		}

		/// <summary>
		/// The stored delay has the time since the transition's Offset (less one tick) added to it;
		/// for example, Delay 0.2 with 0.05 elapsed is written as 250.
		/// </summary>
		internal void WriteAction(ByteBuffer stream)
		{
			stream.WriteSByte((int)((sbyte)this.bfg), 0, true);
			stream.WriteInt16((int)this.ActionTime, 0, true);
			int count = (this.bfg != ActionId.tz) ? 2 : 1;
			for (int i = 0; i < count; i++)
			{
				PendingTransition transition = this.ActionSlots[i];
				stream.WriteSByte((int)((sbyte)transition.Action), 0, true);
				if (transition.Action != ActionId.tz)
				{
					float elapsed = (CGameTe.GameClock - CGameTe.SecondsPerTick - transition.Offset).ToFloat();
					stream.WriteInt16((int)((short)((transition.Delay + elapsed) * 1000f)), 0, true);
					stream.WriteBool(transition.Crossfade, 0, true);
				}
				stream.WriteInt16((int)((short)(transition.Speed * 1000f)), 0, true);
			}
		}

		/// <summary>
		/// Reads WriteAction's layout. After each transition slot it applies the state and replays
		/// the animation, and SlowFactor takes effect as soon as it is read.
		/// </summary>
		internal void Load(ByteBuffer stream, AiController player)
		{
			this.bfg = (ActionId)stream.ReadSByte(0, true);
			this.ActionTime = stream.ReadInt16(0, true);
			player.SlowFactor = (float)this.ActionTime * 0.001f;
			int count = (this.bfg != ActionId.tz) ? 2 : 1;
			for (int i = 0; i < count; i++)
			{
				PendingTransition transition = this.ActionSlots[i];
				transition.Action = (ActionId)stream.ReadSByte(0, true);
				if (transition.Action != ActionId.tz)
				{
					transition.Delay = stream.ReadInt16(0, true) * 0.001f;
					transition.Crossfade = stream.ReadBool(0, true);
				}
				transition.Speed = stream.ReadInt16(0, true) * 0.001f;
				this.ApplyAction(player);
				player.PlayAnimation(false);
			}
		}
	}

	internal class SceneCodec
	{
		private const float AngularScale = 200f;

		private const float FadeScale = 100f;

		public SceneCodec()
		{
		}

		internal static int GetSceneSize()
		{
			// Upper estimate that RecordSnapshot and InitializeReplay add to the snapshot size.
			return BallController.BallSnapshot.GetSnapshotSize() * 4 + 16 + MatchState.cbm() + 8;
		}

		/// <summary>
		/// Writes the ball position in tenths, its orientation, and its spin at 1/200. A flag
		/// follows; shadow position and fade time in hundredths come after it only when the flag is
		/// false. Three history snapshots close the block.
		/// </summary>
		internal static void WriteScene(ByteBuffer stream, BallController ball)
		{
			ReplayRecorder.WriteIntVector(stream, ball.Position);
			ReplayRecorder.WriteQuaternion(stream, ball.Orientation);
			ReplayRecorder.WriteVector(stream, ball.AngularVelocity, 200f);
			stream.WriteBool(ball.ShadowIsAttack, 0, true);
			if (!ball.ShadowIsAttack)
			{
				ReplayRecorder.WriteIntVector(stream, ball.ShadowPosition);
				stream.WriteInt16(Mathf.RoundToInt(ball.FadeTimer * 100f), 0, true);
			}
			for (int i = 0; i < 3; i++)
			{
				BallController.BallSnapshot snapshot = ball.Snapshots[i];
				ReplayRecorder.WriteIntVector(stream, snapshot.Pos);
				ReplayRecorder.WriteQuaternion(stream, snapshot.Rotation);
				ReplayRecorder.WriteVector(stream, snapshot.AngularVelocity, 200f);
			}
		}

		internal static void Load(ByteBuffer stream, BallController ball)
		{
			ball.Position = ReplayRecorder.ReadIntVector(stream);
			ball.Orientation = ReplayRecorder.ReadQuaternion(stream);
			ball.AngularVelocity = ReplayRecorder.ReadVector(stream, 0.005f);
			// Loading always clears ShadowIsAttack; the stored flag only decides whether the
			// shadow fields follow.
			ball.ShadowIsAttack = false;
			if (!stream.ReadBool(0, true))
			{
				ball.ShadowPosition = ReplayRecorder.ReadIntVector(stream);
				ball.FadeTimer = (float)stream.ReadInt16(0, true) / 100f;
			}
			for (int i = 0; i < 3; i++)
			{
				BallController.BallSnapshot snapshot = ball.Snapshots[i];
				snapshot.Pos = ReplayRecorder.ReadIntVector(stream);
				snapshot.Rotation = ReplayRecorder.ReadQuaternion(stream);
				snapshot.AngularVelocity = ReplayRecorder.ReadVector(stream, 0.005f);
			}
		}
	}

	internal class InputEntry
	{
		internal byte Num;

		internal byte PlayerSlot;

		internal byte Intensity;

		internal short Duration;

		public InputEntry()
		{
		}

		/// <summary>
		/// Num, PlayerSlot and Intensity bytes plus an int16 Duration.
		/// </summary>
		internal static int GetEntrySize()
		{
			return 5;
		}

		internal void WriteEntry(ByteBuffer stream)
		{
			stream.WriteByte((int)this.Num, 0, true);
			stream.WriteByte((int)this.PlayerSlot, 0, true);
			stream.WriteByte((int)this.Intensity, 0, true);
			stream.WriteInt16((int)this.Duration, 0, true);
		}

		internal void Load(ByteBuffer stream)
		{
			this.Num = stream.ReadByte(0, true);
			this.PlayerSlot = stream.ReadByte(0, true);
			this.Intensity = stream.ReadByte(0, true);
			this.Duration = stream.ReadInt16(0, true);
		}
	}

	internal class HeadRotationCodec
	{
		private const float AngleScale = 50f;

		public HeadRotationCodec()
		{
		}

		internal static int GetRotationSize()
		{
			return 4;
		}

		/// <summary>
		/// Stores the z then y Euler angles at 1/50 degree, truncated; 359.99 becomes 17999, which
		/// fits an int16. Loading leaves x at 0.
		/// </summary>
		internal static void WriteRotation(ByteBuffer stream, Transform head)
		{
			Vector3 localEulerAngles = head.localEulerAngles;
			stream.WriteInt16((int)(localEulerAngles.z * 50f), 0, true);
			stream.WriteInt16((int)(localEulerAngles.y * 50f), 0, true);
		}

		internal static void Load(ByteBuffer stream, Transform head)
		{
			head.localEulerAngles = new Vector3
			{
				z = (float)stream.ReadInt16(0, true) / 50f,
				y = (float)stream.ReadInt16(0, true) / 50f
			};
		}
	}

	internal class PowerCodec
	{
		private const float SpeedScale = 80f;

		public PowerCodec()
		{
		}

		/// <summary>
		/// One blend byte, one spare byte, then 8 slot headers each followed by a speed byte: 2 + 3
		/// × 8 = 26.
		/// </summary>
		internal static int GetMeterSize()
		{
			return 2 + (ReplayRecorder.SlotCodec.GetSlotHeaderSize() + 1) * 8;
		}

		internal static void WriteMeters(ByteBuffer stream)
		{
			CourtScene scene = CGameTe.MainGame;
			Stadium stadium = scene.BallController;
			if (stadium.Ready)
			{
				// At least 1, so a ready stadium never writes 0, the byte written when it is not
				// ready.
				stream.WriteByte((int)((byte)Mathf.Max(1f, stadium.Blend * 100f)), 0, true);
				for (int i = 0; i < 8; i++)
				{
					MotionState state = scene.Animators[10 + i];
					ReplayRecorder.SlotCodec.WriteSlot(stream, state);
					stream.WriteByte((int)((byte)(state.Transition.Speed * 80f)), 0, true);
				}
			}
			else
			{
				stream.WriteByte(0, 0, true);
			}
		}

		/// <summary>
		/// Slot data is read according to the current stadium.Ready, not the stored byte. When not
		/// ready, every rig is driven to ActionId.zk at time 0.
		/// </summary>
		internal static void Load(ByteBuffer stream, bool snap)
		{
			CourtScene scene = CGameTe.MainGame;
			Stadium stadium = scene.BallController;
			stadium.SetBlend((float)stream.ReadByte(0, true) * 0.01f, true);
			for (int i = 0; i < 8; i++)
			{
				MotionState state = scene.Animators[10 + i];
				ArmAnimator rig = scene.CrowdAnimatorRigs[i];
				ActionId action;
				float time;
				if (stadium.Ready)
				{
					ReplayRecorder.SlotCodec.Load(stream, state);
					action = state.Action;
					time = state.Progress.ToFloat();
					rig.SetSpeedParameter((float)stream.ReadByte(0, true) / 80f, ActionId.tz);
				}
				else
				{
					action = ActionId.zk;
					time = 0f;
				}
				float length = scene.CrowdPlacements[MotionState.ToSlot(action)].Length;
				if (rig != null && rig.Target.activeInHierarchy)
				{
					if (action != rig.ctp)
					{
						if (snap)
						{
							// A different action jumps when snap is set and crossfades otherwise.
							rig.PlayImmediate(action, time / length, 0);
						}
						else
						{
							rig.CrossFadeWithInfo(scene.CrowdPlacements, action, time / length, ActionId.yx, true, 0);
						}
					}
					else if (action != ActionId.zk)
					{
						// Resyncs a rig that has drifted from the stored time. For example, length
						// 2 at normalized time 0.5 is 1.0; a stored time of 1.06 drifts 0.06,
						// which exceeds 0.045, so the rig jumps.
						float drift = time - rig.GetStateTime(true) * length;
						if (Mathf.Abs(drift) > 0.045f)
						{
							rig.PlayImmediate(action, time / length, 0);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Player position and heading saved per slot by SwapPoses.
	/// </summary>
	private class SavedPosition
	{
		internal FixedVector Position;

		internal Scalar Rotation;
	}

	/// <summary>
	/// Ball pose and its first history snapshot saved by SwapPoses.
	/// </summary>
	private class SavedPoseBuffer
	{
		internal BallController.BallSnapshot FirstPose = new BallController.BallSnapshot();

		internal BallController.BallSnapshot SecondPose = new BallController.BallSnapshot();
	}
}
