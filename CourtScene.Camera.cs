/*
 * Places the court camera by writing its offset, rotation, zoom and screen shift, moving part of
 * the way toward a goal on each call. UpdateCamera reads camera settings from CGameTe and then
 * takes one of three paths: a chase view that trails the ball; player-follow views anchored on a
 * chosen player's head; or framing views that fit the players and the ball inside the picture. The
 * framing views work in one of two ways. One uses angles in camera space; the other uses
 * rectangles in a 640×480 overlay space, kept in the static CurrentRig and CurrentCamera. State
 * persists between calls in the CameraController fields, in each player's fju/fjt smoothed angles
 * and in the sy latch. ApplyViewMode stores the view mode (lk), which drives the choice of player
 * and side here.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

partial class CourtScene
{
	/// <summary>
	/// Most outputs are blended from their previous values, so the motion settles only over
	/// repeated calls. secondView selects the second viewport's player or side in split layouts.
	/// </summary>
	internal void UpdateCamera(CameraController camera, bool secondView = false)
	{
		// These start at the centre of the 640×480 overlay space and are overwritten by
		// ToOverlayPoint.
		float overlayX = 320f;
		float overlayY = 240f;
		float prevShiftX = 0f;
		float prevShiftY = 0f;
		// Damping is the share of the old value kept per call. With 0.96, zoom moves 4% toward its
		// goal; lower values react faster.
		float yawDamping = 0.96f;
		float zoomDamping = 0.96f;
		camera.CommitView();
		// The numeric order of the mode matters: 5 and above follows a player, 3 and above widens
		// the bounds, above 1 fits zoom to content, and 0 keeps a fixed zoom with no shift.
		CameraMode mode = (CameraMode)CGameTe.CameraController.GetDouble();
		float aperture = Mathf.Max(0f, (float)CGameTe.CameraAperture.GetDouble());
		camera.eyd = (DefaultMode)CGameTe.ButtonBinding21.GetDouble();
		Vector3 ballPos = Tuning.cmw(ref this.Ball.Position);
		// Outside Normal view, PlayerIndex stays 0. In Normal view it takes the first player whose
		// role is djv.
		this.PlayerIndex = 0;
		if (this.lk == CourtScene.ViewMode.Normal)
		{
			for (int i = 0; i < CGameSys.m_MaxPlayers; i++)
			{
				if (this.Players[i].Profile.Soul == PlayerRole.djv)
				{
					this.PlayerIndex = i;
					break;
				}
			}
		}
		// On the first call after euc turns nonzero, the mode is forced to beo. Later calls return
		// at once until euc returns to 0, because sy keeps the previous euc value.
		if (CGameTe.euc != 0)
		{
			if (this.sy != 0)
			{
				return;
			}
			mode = CameraMode.beo;
		}
		this.sy = CGameTe.euc;
		// Chase view: the camera drifts to a point behind the ball, opposite its last velocity.
		if (mode == CameraMode.bev)
		{
			Vector3 target = default(Vector3);
			Vector3 angles = default(Vector3);
			Vector3 direction = -Tuning.cmw(ref this.Ball.PreviousVelocity);
			float distance = direction.magnitude;
			direction /= distance;
			// A zero velocity gives NaN after the division above, so direction is rebuilt from the
			// current camera offset. ViewOffset stores height and depth in the reverse order from
			// ball positions, hence the swap.
			if (distance == 0f)
			{
				target = camera.ViewOffset;
				Helpers.Swap<float>(ref target.y, ref target.z);
				direction = target - ballPos;
				distance = direction.magnitude;
				direction /= distance;
			}
			// If the camera sits exactly on the ball, the else branch falls back to fixed angles
			// chosen by the ball's side.
			if (distance != 0f)
			{
				// Example: velocity length 100 clamps up to 400, so the target lies 100 units from
				// the ball along the reversed velocity.
				distance = Mathf.Clamp(distance, 400f, 5000f);
				target = ballPos + direction * distance * 0.25f;
				target.x = Mathf.Clamp(target.x, -600f, 600f);
				target.y = Mathf.Clamp(target.y, -1400f, 1400f);
				target.z = Mathf.Max(100f, target.z);
				Helpers.Swap<float>(ref target.y, ref target.z);
				// After the swap, index 1 is height. It follows at 2.5% per call and the other
				// axes at 5%.
				for (int j = 0; j < 3; j++)
				{
					camera.ViewOffset[j] = Mathf.Lerp(camera.ViewOffset[j], target[j], (j == 1) ? 0.025f : 0.05f);
				}
				target = camera.ViewOffset;
				Helpers.Swap<float>(ref target.y, ref target.z);
				direction = target - ballPos;
				direction.Normalize();
				// direction points from the ball to the camera, so negating it gives the viewing
				// direction used for yaw and pitch.
				angles.y = -Mathf.Atan2(-direction.x, -direction.y);
				angles.x = -Mathf.Asin(direction.z);
			}
			else
			{
				angles.x = 0f;
				angles.y = ((this.Ball.Side > 0) ? 0f : 3.1415927f);
			}
			angles.z = 0f;
			for (int k = 0; k < 3; k++)
			{
				// Wrapping the difference into [-π, π] makes the turn take the short way. Example:
				// goal 0.1 and current 6.2 give -6.1, which becomes +0.183.
				float delta = angles[k] - camera.ViewRotation[k];
				if (delta > 3.1415927f)
				{
					delta = -(6.2831855f - delta);
				}
				else if (delta < -3.1415927f)
				{
					delta = 6.2831855f + delta;
				}
				// Each frame covers 15% of the remaining angle, and Repeat keeps the result within
				// one 2π turn.
				camera.ViewRotation[k] = MathUtil.Repeat(camera.ViewRotation[k] + delta * 0.15f, 6.2831855f);
			}
			return;
		}
		// Player-follow views: the eye sits at the followed player's head, and the camera looks
		// toward the ball.
		if ((int)mode >= 5)
		{
			float yawSign = 1f;
			Vector3 lookAt = ballPos;
			// aperture is reused here as 0..1 closeness: 1 minus the setting in bet mode,
			// otherwise 1 minus fovSmoothing.
			if (mode == CameraMode.bet)
			{
				aperture = 1f - aperture;
			}
			else
			{
				aperture = 1f - camera.fovSmoothing;
			}
			Vector3 eye = default(Vector3);
			int slot;
			// Panorama gives each viewport its own slot. Otherwise fb and fc pick fixed slots,
			// mirrored for a second split view.
			if (this.lk == CourtScene.ViewMode.Panorama)
			{
				slot = (secondView ? 1 : 0);
			}
			else if (this.lk == CourtScene.ViewMode.Normal || !secondView)
			{
				if (camera.eyd == DefaultMode.fb)
				{
					slot = 0;
				}
				else if (camera.eyd == DefaultMode.fc)
				{
					slot = 1;
				}
				else
				{
					slot = this.PlayerIndex;
					// In phase o with the flag set, when this player has fkp and the partner at
					// (slot+2)&3 does not, the camera follows the partner instead. Example: slot 1
					// becomes 3.
					if (GameMode.fyf == GameMode.MatchPhase.o && this.IsFlagSet() && this.Players[slot].fkp && !this.Players[slot + 2 & 3].fkp)
					{
						slot = (slot + 2 & 3);
					}
				}
			}
			else if (camera.eyd == DefaultMode.fb)
			{
				slot = 1;
			}
			else if (camera.eyd == DefaultMode.fc)
			{
				slot = 0;
			}
			else
			{
				slot = (secondView ? 1 : 0);
				if (GameMode.fyf == GameMode.MatchPhase.o && this.IsFlagSet() && this.Players[slot].fkp && !this.Players[slot + 2 & 3].fkp)
				{
					slot = (slot + 2 & 3);
				}
			}
			AiController follow = this.Players[slot];
			// The eye starts at the head bone, offset along y by BaseStep times the player's Unit.
			follow.bps(follow.BoneHead, new FixedVector(Tuning.Zero, CourtScene.BaseStep * follow.Unit, Tuning.Zero), out eye);
			if (follow.Timeline.Action == ActionId.yc)
			{
				eye.x = follow.PosX.ToFloat();
			}
			if ((int)follow.Direction > 0f)
			{
				yawSign = -1f;
			}
			// beu pushes the eye above and behind the player. Height grows with shakeAmount, and
			// reach runs from 200 up to 650 as aperture goes from 0 to 1; aperture 0.5 gives 425.
			if (mode == CameraMode.beu)
			{
				eye.z += camera.shakeAmount * 150f;
				float reach = 200f + 450f * aperture;
				eye.y += reach * (int)follow.Direction;
				// These adjustments apply only while the ball is live (BounceState below 2) and
				// visible.
				if ((int)this.Ball.BounceState < 2 && !this.Ball.m_Hidden)
				{
					// When the ball is more than 50 units past the player along its Direction, the
					// eye moves beyond the ball, clamped to ±2000.
					if (this.Ball.Y * (int)follow.Direction > follow.PosY * (int)follow.Direction + 50)
					{
						reach = Mathf.Clamp(this.Ball.Y.ToFloat() + (reach * 1.5f + 200f) * (int)follow.Direction, -2000f, 2000f);
						eye.y = reach;
					}
					else if (this.Ball.z > 300 && this.kq != MatchPhase.wk)
					{
						eye.y += reach * 0.5f * (int)follow.Direction;
					}
					else if (this.kq == MatchPhase.wk && Mathf.Abs(eye.y) < 1439f && this.Flags2[follow.Index & 1] && follow.Index != this.ActiveIndex && follow.Index != this.FaultPlayer)
					{
						eye.y = 1439f * (int)follow.Direction;
					}
				}
			}
			eye.x -= camera.shakeSpeed * (int)follow.Direction * 200f;
			// eyeTarget keeps the eye in ViewOffset order. In beu, the lines below use the
			// camera's current depth instead of the goal's when computing the look direction.
			Helpers.Swap<float>(ref eye.y, ref eye.z);
			Vector3 eyeTarget = eye;
			if (mode == CameraMode.beu)
			{
				eye.z = camera.ViewOffset.z;
			}
			Helpers.Swap<float>(ref eye.y, ref eye.z);
			// eye becomes the unit direction from the eye to the ball, in ViewOffset order.
			eye = lookAt - eye;
			Helpers.Swap<float>(ref eye.y, ref eye.z);
			eye.Normalize();
			float blend = (mode == CameraMode.beu) ? 0.15f : 0.4f;
			// When the ball is dead or hidden, the camera looks straight along the player's facing
			// and turns slowly, at 0.025.
			if ((int)this.Ball.BounceState >= 2 || this.Ball.m_Hidden)
			{
				eye.x = (eye.z = (eye.y = 0f));
				eye.z = -follow.Direction;
				blend = 0.025f;
			}
			else if (follow.fkr == PhaseKind.cyb)
			{
				blend = 0.075f;
			}
			float pitchLimit = 0f;
			// Under beu, yaw is clamped to ±60°. pitchLimit is a downward bound of (10 +
			// 10·shakeAmount)°, scaled by 1 − aperture/2. With shakeAmount 0 and aperture 0 it is
			// −10°, about −0.1745 rad.
			float angle = -Mathf.Atan2(eye.x, -eye.z * (int)follow.Direction) * yawSign;
			if (mode == CameraMode.beu)
			{
				pitchLimit = -(10f + camera.shakeAmount * 10f) * 3.1415927f / 180f * (1f - aperture * 0.5f);
				angle = Mathf.Clamp(angle, -1.0471976f, 1.0471976f);
			}
			// The smoothed yaw is stored on the followed player (fju), so switching players
			// resumes that player's own smoothed angle.
			camera.ViewRotation.y = (follow.fju = Mathf.Lerp(follow.fju, angle, blend));
			angle = Mathf.Asin(eye.y);
			if (mode == CameraMode.beu)
			{
				angle = Mathf.Max(-0.5235988f, angle);
				// Pitch follows faster (0.15) when it must rise by at least a quarter of
				// historyA[1]. It drops to 0.01 when the ball is dead, hidden or in replay.
				blend = (((int)this.Ball.BounceState < 2 && !this.Ball.m_Hidden && !CGameTe.ReplayController.IsReplaying) ? ((angle - follow.fjt < camera.historyA[1] * 0.25f) ? 0.05f : 0.15f) : 0.01f);
			}
			camera.ViewRotation.x = (follow.fjt = Mathf.Lerp(follow.fjt, angle, blend));
			float step = (mode == CameraMode.beu) ? (camera.historyA[0] * 0.6f) : 0.5235988f;
			// MoveTowards toward 0 acts as a dead zone. Example: with step 0.5236, a yaw of 0.8
			// becomes 0.2764 and a yaw of 0.3 becomes 0. Facing positive then adds a half turn.
			camera.ViewRotation.y = Mathf.MoveTowards(camera.ViewRotation.y, 0f, step);
			if ((int)follow.Direction > 0f)
			{
				camera.ViewRotation.y -= 3.1415927f;
			}
			step = ((mode == CameraMode.beu) ? (camera.historyA[1] * 0.6f) : 0.34906587f);
			if (mode == CameraMode.beu)
			{
				// Both values are negative here, so subtracting their maximum widens the pitch
				// dead zone.
				if (camera.ViewRotation.x < 0f)
				{
					step -= Mathf.Max(pitchLimit, camera.ViewRotation.x);
				}
				blend = (((int)this.Ball.BounceState < 2 && !this.Ball.m_Hidden && !CGameTe.ReplayController.IsReplaying) ? 0.1f : CourtScene.AttritionStep);
				for (int l = 0; l < 3; l++)
				{
					camera.ViewOffset[l] = Mathf.Lerp(camera.ViewOffset[l], eyeTarget[l], (l == 0) ? 0.1f : blend);
				}
				// The near clip grows with depth past 1950. Example: |z| = 2450 gives 5, and
				// anything below 1975 stays at the 0.25 floor.
				camera.ActiveCamera.nearClipPlane = Mathf.Max(0.25f, 0.01f * (Mathf.Abs(camera.ViewOffset.z) - 1950f));
			}
			else
			{
				// Outside beu, height follows fast at 0.75 and the other axes at 0.4.
				for (int m = 0; m < 3; m++)
				{
					camera.ViewOffset[m] = Mathf.Lerp(camera.ViewOffset[m], eyeTarget[m], (m == 1) ? 0.75f : 0.4f);
				}
			}
			camera.ViewRotation.x = Mathf.MoveTowards(camera.ViewRotation.x, pitchLimit, step);
			// The transition sign is -1 when the goal depth is positive, and 1 otherwise.
			camera.TransitionState.Set((eyeTarget.z > 0f) ? -1 : 1);
			return;
		}
		if (mode == CameraMode.beq)
		{
			aperture = 1f;
		}
		// The wide shot is used in replay, or outside phase wk when the phase is before we or
		// MatchMode is 0.
		bool wideShot = CGameTe.ReplayController.IsReplaying || (this.kq != MatchPhase.wk && (this.kq < MatchPhase.we || this.MatchMode == 0));
		if ((int)mode >= 2)
		{
			ViewerKind viewer = (ViewerKind)CGameTe.ButtonBinding14.GetDouble();
			if (viewer == ViewerKind.bey || (viewer == ViewerKind.bex && this.kq == MatchPhase.wk && (int)this.no >= 3))
			{
				wideShot = true;
			}
		}
		// side -1 means no player was chosen, so facing is set directly to ±1. Once a player is
		// chosen, facing becomes the opposite of that player's Direction.
		int side = -1;
		float facing = 0f;
		if (this.lk == CourtScene.ViewMode.Panorama)
		{
			side = (secondView ? 1 : 0);
		}
		else if (this.lk == CourtScene.ViewMode.Normal || !secondView)
		{
			if (camera.eyd == DefaultMode.fb)
			{
				side = 0;
			}
			else if (camera.eyd == DefaultMode.fc)
			{
				side = 1;
			}
			else if (camera.eyd == DefaultMode.fa)
			{
				side = this.PlayerIndex;
			}
			else if (camera.eyd == DefaultMode.fd)
			{
				facing = 1f;
			}
			else
			{
				facing = -1f;
			}
		}
		else if (camera.eyd == DefaultMode.fb)
		{
			side = 1;
		}
		else if (camera.eyd == DefaultMode.fc)
		{
			side = 0;
		}
		else if (camera.eyd == DefaultMode.fa)
		{
			side = (secondView ? 1 : 0);
		}
		else if (camera.eyd == DefaultMode.fd)
		{
			facing = -1f;
		}
		else
		{
			facing = 1f;
		}
		if (side != -1)
		{
			AiController sidePlayer = this.Players[side];
			facing = -sidePlayer.Direction;
		}
		facing *= this.InputScale;
		// The depth keeps its size and takes the sign −facing. Example: facing 1 and z = 1800 give
		// −1800.
		camera.ViewOffset.z = -Mathf.Abs(camera.ViewOffset.z) * facing;
		// When yaw is more than 90° from the base for this facing (0 or π), it snaps to the base
		// instead of swinging round.
		if (facing > 0f)
		{
			if (Mathf.Abs(camera.ViewRotation.y) > 1.5707964f)
			{
				camera.ViewRotation.y = 0f;
			}
		}
		else if (Mathf.Abs(camera.ViewRotation.y - 3.1415927f) > 1.5707964f)
		{
			camera.ViewRotation.y = 3.1415927f;
		}
		camera.TransitionState.Set((int)facing);
		// Angular framing: players and ball are taken into camera space, and their horizontal and
		// vertical direction bounds set the zoom and aim.
		if (this.BallController.fw == ViewKind.bdl)
		{
			float nearestY = 0f;
			Vector3 focus = new Vector3(0f, 0f, 0f);
			// Bounds start outside [-1, 1], so the first unit direction gathered replaces them.
			Vector3 minDir = new Vector3(10f, 10f, 10f);
			Vector3 maxDir = new Vector3(-10f, -10f, -10f);
			// The half turn is removed while the yaw is solved relative to the facing, and added
			// back at the end.
			if (facing < 0f)
			{
				camera.ViewRotation.y -= 3.1415927f;
			}
			Vector3 local = default(Vector3);
			Vector3 world = default(Vector3);
			Vector3 dir = default(Vector3);
			if ((int)mode >= 1)
			{
				if (!this.Flags2[(facing < 0f) ? 1 : 0])
				{
					// The camera slides toward the x of the player whose Direction opposes facing.
					// That x is eased toward 0 by a slack of up to 300, and it is ignored when the
					// Flags2 bit for this side is set.
					float followWeight = 0.75f * Mathf.Max(camera.fovSmoothing, (0.25f - camera.shakeAmount) * 4f);
					float slack = 300f * (1f - camera.fovSmoothing);
					float followX = ((int)this.Players[0].Direction * facing < 0f) ? this.Players[0].PosX.ToFloat() : this.Players[1].PosX.ToFloat();
					followX = Mathf.MoveTowards(followX, 0f, slack);
					camera.ViewOffset.x = Mathf.Lerp(camera.ViewOffset.x, followX * followWeight + camera.shakeSpeed * facing, 0.05f);
				}
				else
				{
					camera.ViewOffset.x = Mathf.Lerp(camera.ViewOffset.x, camera.shakeSpeed * facing, 0.05f);
				}
			}
			else
			{
				camera.ViewOffset.x = Mathf.Lerp(camera.ViewOffset.x, camera.shakeSpeed * facing, 0.05f);
			}
			// Angles in radians are converted to degrees by 57.29578. The matrix maps court points
			// into camera space.
			Matrix4x4 view = MathUtil.RotationX(camera.baseOffset * 57.29578f) * MathUtil.RotationY((facing < 0f) ? 180f : 0f);
			view *= Matrix4x4.Translate(-camera.ViewOffset);
			for (int n = 0; n < 4; n++)
			{
				AiController player = this.Players[n];
				if (player.Profile.Soul != default(PlayerRole))
				{
					if (CGameTe.ReplayController.IsReplaying)
					{
						world = Tuning.cmw(ref player.Anchor5);
					}
					else
					{
						FixedVector predicted;
						player.bti(out predicted, Tuning.Percent(50));
						world = Tuning.cmw(ref predicted);
					}
					world.z = 0f;
					// A player's height counts (Toggles[33]) when Direction has the same sign as
					// facing, or when the player is deep beyond 80% of the camera depth and the
					// camera sits above twice that height.
					if ((int)player.Direction * facing > 0f || (Mathf.Abs(camera.ViewOffset.z) * 0.8f < MathUtil.Abs(player.PosY).cly() && camera.ViewOffset.y > (player.Toggles[33] << 1).cly()))
					{
						world.z = player.Toggles[33].ToFloat();
					}
					if ((int)player.Direction < 0f)
					{
						world.y = Mathf.Min(world.y, player.PosY.ToFloat());
					}
					else
					{
						world.y = Mathf.Max(world.y, player.PosY.ToFloat());
					}
					Helpers.Swap<float>(ref world.y, ref world.z);
					// The local point is split into a horizontal-plane direction for the x bounds
					// and a vertical-plane direction for the y bounds.
					local = view.MultiplyPoint3x4(world);
					dir.x = local.x;
					dir.y = 0f;
					dir.z = local.z;
					dir.Normalize();
					minDir.x = Mathf.Min(minDir.x, dir.x);
					maxDir.x = Mathf.Max(maxDir.x, dir.x);
					dir.x = 0f;
					dir.y = local.y;
					dir.z = local.z;
					dir.Normalize();
					minDir.y = Mathf.Min(minDir.y, dir.y);
					maxDir.y = Mathf.Max(maxDir.y, dir.y);
					// Players on the side opposite facing set nearestY and add their unit
					// direction to focus.
					if ((int)player.Direction * facing < 0f)
					{
						nearestY = Mathf.Min(player.PosY.ToFloat() * facing, nearestY);
						local.Normalize();
						focus += local;
					}
				}
			}
			if (!this.Ball.m_Hidden)
			{
				focus.Normalize();
				// The look-ahead time wraps past the next bounce. TryGetPosition receives the
				// wrapped flag.
				Scalar lookAhead = this.Ball.ElapsedTime + CourtScene.BaseFrame;
				bool wrapped = lookAhead >= this.Ball.NextBounceTime;
				if (wrapped)
				{
					lookAhead -= this.Ball.NextBounceTime;
				}
				for (int pass = 0; pass < 2; pass++)
				{
					int sample;
					// Pass 0 tries the predicted position (sample 1). Pass 1, a dead ball or a
					// replay uses the current position (sample 2) and ends the loop. A failed
					// prediction (sample 0) just skips to pass 1.
					if ((int)this.Ball.BounceState >= 2 || CGameTe.ReplayController.IsReplaying || pass != 0)
					{
						sample = 2;
						world = Tuning.cmw(ref this.Ball.Position);
					}
					else
					{
						FixedVector ahead;
						sample = (this.Ball.TryGetPosition(lookAhead, out ahead, wrapped, false) ? 1 : 0);
						if (sample != 0)
						{
							world = Tuning.cmw(ref ahead);
						}
					}
					if (sample != 0)
					{
						// The ball is clamped to the court box so a stray ball cannot drag the
						// framing too far.
						world.x = Mathf.Clamp(world.x, -800f, 800f);
						world.y = Mathf.Clamp(world.y, -1800f, 1800f);
						world.z = Mathf.Max(0f, world.z);
						Helpers.Swap<float>(ref world.y, ref world.z);
						local = view.MultiplyPoint3x4(world);
						dir.x = 0f;
						dir.y = local.y;
						dir.z = local.z;
						dir.Normalize();
						// The current position always counts here. The predicted one counts only
						// when the ball lies beyond the nearest player by more than AttritionMax.
						if (sample == 2 || (float)this.Ball.Y.ToFloat() * facing < nearestY - CourtScene.AttritionMax)
						{
							if (dir.y > -camera.historyB[1] || (int)this.Ball.BounceState <= 2)
							{
								// Side 0 is accepted, and so is a ball whose velocity y has the
								// same sign as its Side.
								if (this.Ball.Side == 0 || (int)this.Ball.Side * this.Ball.PreviousVelocity.y.ToFloat() > 0f)
								{
									if ((float)this.Ball.Y.ToFloat() * facing < nearestY - CourtScene.AttritionMax)
									{
										zoomDamping = 0.92f;
									}
									minDir.y = Mathf.Min(minDir.y, dir.y);
									maxDir.y = Mathf.Max(maxDir.y, dir.y);
									dir.x = local.x;
									dir.y = 0f;
									dir.z = local.z;
									dir.Normalize();
									minDir.x = Mathf.Min(minDir.x, dir.x);
									maxDir.x = Mathf.Max(maxDir.x, dir.x);
								}
							}
						}
						if (pass == 0)
						{
							// Focus is an equal blend of the players' average direction and the
							// predicted ball direction.
							float weight = 0.5f;
							local.Normalize();
							focus = local * weight + focus * (1f - weight);
						}
					}
					if (sample == 2)
					{
						break;
					}
				}
			}
			// A dead ball slows both yaw and zoom to 0.985. Outside the Rally/MatchMode 0/wide
			// cases, aperture is forced to 1.
			if ((int)this.Ball.BounceState >= 2)
			{
				yawDamping = (zoomDamping = 0.985f);
			}
			else if (this.kq == MatchPhase.Rally || this.MatchMode == 0 || wideShot)
			{
				if (this.Ball.TouchCount < 1)
				{
					zoomDamping = 0.985f;
				}
			}
			else
			{
				yawDamping = (zoomDamping = 0.98f);
				aperture = 1f;
			}
			// Widening grows by historyD × setting × 0.25, with the lower y bound widened by half
			// that. Example: historyD[0] = 0.4 with setting 0.5 gives 0.05.
			if ((int)mode >= 3)
			{
				float spread = CGameTe.CameraAperture.GetFloat();
				for (int axis = 0; axis < 2; axis++)
				{
					float widen = camera.historyD[axis] * spread * 0.25f;
					maxDir[axis] = Mathf.Min(1f, maxDir[axis] + widen);
					if (axis == 1)
					{
						widen *= 0.5f;
					}
					minDir[axis] = Mathf.Max(-1f, minDir[axis] - widen);
				}
			}
			// The bounds are first clamped to ±historyD, with x allowing extra room for
			// shakeSpeed. Close shots then expand them to at least ±historyB, so historyB wins
			// where it is larger.
			CourtScene.ClampScratch[1] = camera.historyD[1];
			CourtScene.ClampScratch[0] = camera.historyD[0] + Mathf.Abs(camera.shakeSpeed) / 800f;
			int index;
			for (index = 0; index < 2; index++)
			{
				minDir[index] = Mathf.Max(minDir[index], -CourtScene.ClampScratch[index]);
				maxDir[index] = Mathf.Min(maxDir[index], CourtScene.ClampScratch[index]);
			}
			if (!wideShot && Mathf.Abs(camera.shakeSpeed) < CourtScene.AttritionMax)
			{
				CourtScene.ClampScratch[1] = camera.historyB[1];
				CourtScene.ClampScratch[0] = camera.historyB[0] + Mathf.Abs(camera.shakeSpeed) / 800f;
				for (index = 0; index < 2; index++)
				{
					minDir[index] = Mathf.Min(minDir[index], -CourtScene.ClampScratch[index]);
					maxDir[index] = Mathf.Max(maxDir[index], CourtScene.ClampScratch[index]);
				}
			}
			if ((int)mode > 1)
			{
				// Each axis becomes a centre angle and a half angle, and zoom = 0.5 / (focalScale
				// · tan(half)). Example: focalScale 1 and half 0.25 rad give about 1.958.
				float top = Mathf.Asin(maxDir.y);
				float pitchCenter = (Mathf.Asin(minDir.y) + top) * 0.5f;
				float halfPitch = top - pitchCenter;
				float tanPitch = Mathf.Max(0.01f, Mathf.Tan(halfPitch));
				float zoomY = 0.5f / (camera.focalScale * tanPitch);
				top = Mathf.Asin(maxDir.x);
				float yawCenter = (Mathf.Asin(minDir.x) + top) * 0.5f;
				float halfYaw = top - yawCenter;
				float tanYaw = Mathf.Max(0.01f, Mathf.Tan(halfYaw));
				float zoomX = camera.m_AspectRatio * 0.5f / (camera.focalScale * tanYaw);
				// Here the smaller zoom is rescaled to Lerp(minZoom, 1.75, 1 − setting), and the
				// other keeps its ratio.
				if (mode == CameraMode.beq && wideShot)
				{
					aperture = Mathf.Lerp(camera.minZoom, 1.75f, 1f - CGameTe.CameraAperture.GetFloat());
					if (zoomX < zoomY)
					{
						aperture /= zoomX;
					}
					else
					{
						aperture /= zoomY;
					}
					zoomX *= aperture;
					zoomY *= aperture;
				}
				// The axis with spare room shifts its centre toward 0 by half the extra angle it
				// gains.
				if (mode == CameraMode.ber || mode == CameraMode.beq)
				{
					if (zoomX < zoomY)
					{
						float pitchShift = (Mathf.Atan(tanPitch * zoomY / zoomX) - halfPitch) * 0.5f;
						pitchCenter = Mathf.MoveTowards(pitchCenter, 0f, pitchShift);
					}
					else
					{
						float yawShift = (Mathf.Atan(tanYaw * zoomX / zoomY) - halfYaw) * 0.5f;
						yawCenter = Mathf.MoveTowards(yawCenter, 0f, yawShift);
					}
				}
				zoomX = Mathf.Min(zoomX, zoomY);
				// Rotation is smoothed at twice the zoom rate.
				camera.zoomScale = Mathf.Lerp(camera.zoomScale, zoomX, 1f - zoomDamping);
				camera.ViewRotation.x = Mathf.Lerp(camera.ViewRotation.x, pitchCenter + camera.baseOffset, (1f - zoomDamping) * 2f);
				camera.ViewRotation.y = Mathf.Lerp(camera.ViewRotation.y, -yawCenter, (1f - yawDamping) * 2f);
			}
			else
			{
				// Modes 1 and below keep zoom 1 and the base pitch. A large shakeSpeed turns the
				// yaw toward half of atan2(shakeSpeed, ViewOffset.y).
				camera.zoomScale = 1f;
				camera.ViewRotation.x = camera.baseOffset;
				if (Mathf.Abs(camera.shakeSpeed) > CourtScene.AttritionMax)
				{
					float yawOffset = -Mathf.Atan2(camera.shakeSpeed, camera.ViewOffset.y) * 0.5f;
					camera.ViewRotation.y = Mathf.Lerp(camera.ViewRotation.y, -yawOffset, (1f - yawDamping) * 2f);
				}
			}
			// This test holds for modes 1 and below after the branch above. For higher modes it
			// holds only if smoothing lands exactly on 1.
			if (camera.zoomScale == 1f)
			{
				if (mode == CameraMode.bep && focus.x != 0f)
				{
					focus.y = 0f;
					focus.Normalize();
					// For bep, yaw toward the focus is pulled toward 0 by historyA[0] and limited
					// to ±cullDistance.
					float yaw = -Mathf.Asin(focus.x);
					if (yaw < 0f)
					{
						yaw = Mathf.Clamp(yaw + camera.historyA[0], -camera.cullDistance, 0f);
					}
					else
					{
						yaw = Mathf.Clamp(yaw - camera.historyA[0], 0f, camera.cullDistance);
					}
					camera.ViewRotation.y = Mathf.Lerp(camera.ViewRotation.y, yaw, 1f - yawDamping);
				}
				else if (Mathf.Abs(camera.shakeSpeed) <= CourtScene.AttritionMax)
				{
					camera.ViewRotation.y = 0f;
				}
				if ((int)mode <= 1)
				{
					camera.zoomScale = Mathf.Lerp(camera.minZoom, 1.25f + Mathf.Abs(0.5f - camera.shakeAmount), 1f - CGameTe.CameraAperture.GetFloat());
				}
			}
			if (facing < 0f)
			{
				camera.ViewRotation.y += 3.1415927f;
			}
		}
		else
		{
			// Overlay framing: the rig starts inverted (Left above Right, Top below Bottom), so
			// the first Min/Max calls replace its edges.
			CourtScene.CurrentRig.Left = 740f;
			CourtScene.CurrentRig.Top = 480f;
			CourtScene.CurrentRig.Right = -100f;
			CourtScene.CurrentRig.Bottom = 0f;
			CourtScene.CurrentCamera.Left = -this.HalfWidthPadding;
			CourtScene.CurrentCamera.Right = 640f + this.HalfWidthPadding;
			// 114.59156 is 2 × 57.29578, so the vertical FOV is 2·atan(0.5/focalScale) in degrees.
			// focalScale 1 gives 53.13°.
			camera.ActiveCamera.fieldOfView = 114.59156f * Mathf.Atan(0.5f / camera.focalScale);
			camera.ActiveCamera.ResetAspect();
			camera.ActiveCamera.ResetProjectionMatrix();
			// The close shot centres on the active player and uses the whole camera rectangle,
			// with 0.98 damping.
			if (!wideShot)
			{
				AiController active = this.Players[this.ActiveIndex];
				FixedVector predicted;
				active.bti(out predicted, Tuning.Percent(50));
				this.ToOverlayPoint(camera, predicted.x.ToFloat(), predicted.y.ToFloat(), 0f, out overlayX, out overlayY);
				CourtScene.CurrentRig.CopyFrom(CourtScene.CurrentCamera);
				yawDamping = (zoomDamping = 0.98f);
			}
			else
			{
				float sumX = 0f;
				float count = 0f;
				float minX = 640f;
				float maxX = 0f;
				float nearestY = 0f;
				for (int n = 0; n < 4; n++)
				{
					AiController player = this.Players[n];
					if (player.Profile.Soul != default(PlayerRole))
					{
						// Height is added when Direction has the same sign as facing, or when the
						// player is deeper than the camera.
						float height = 0f;
						FixedVector spot;
						if ((int)player.Direction * facing > 0f || Mathf.Abs(camera.ViewOffset.z) < MathUtil.Abs(player.PosY).ToFloat())
						{
							height = player.Toggles[33].ToFloat();
						}
						if (CGameTe.ReplayController.IsReplaying)
						{
							spot = player.Anchor5;
						}
						else
						{
							player.bti(out spot, Tuning.Percent(50));
						}
						this.ToOverlayPoint(camera, spot.x.ToFloat(), spot.y.ToFloat(), height, out overlayX, out overlayY);
						CourtScene.CurrentRig.Left = Mathf.Min(overlayX, CourtScene.CurrentRig.Left);
						CourtScene.CurrentRig.Right = Mathf.Max(overlayX, CourtScene.CurrentRig.Right);
						CourtScene.CurrentRig.Top = Mathf.Min(overlayY, CourtScene.CurrentRig.Top);
						// The bottom edge gets 15·aperture of room below each player's feet point.
						CourtScene.CurrentRig.Bottom = Mathf.Max(overlayY + 15f * aperture, CourtScene.CurrentRig.Bottom);
						if ((int)player.Direction * facing < 0f)
						{
							minX = Mathf.Min(overlayX, minX);
							maxX = Mathf.Max(overlayX, maxX);
							nearestY = Mathf.Min(player.PosY.ToFloat() * facing, nearestY);
							sumX += overlayX;
							count += 1f;
						}
					}
				}
				sumX /= count;
				if (!this.Ball.m_Hidden)
				{
					Scalar lookAhead = this.Ball.ElapsedTime + Tuning.Percent(33);
					bool wrapped = lookAhead >= this.Ball.NextBounceTime;
					Vector3 ballSpot = default(Vector3);
					if (wrapped)
					{
						lookAhead -= this.Ball.NextBounceTime;
					}
					for (int pass = 0; pass < 2; pass++)
					{
						int sample;
						if ((int)this.Ball.BounceState >= 2 || CGameTe.ReplayController.IsReplaying || pass != 0)
						{
							sample = 2;
							ballSpot = Tuning.cmw(ref this.Ball.Position);
						}
						else
						{
							FixedVector ahead;
							sample = (this.Ball.TryGetPosition(lookAhead, out ahead, wrapped, false) ? 1 : 0);
							if (sample != 0)
							{
								ballSpot = Tuning.cmw(ref ahead);
							}
						}
						if (sample != 0)
						{
							this.ToOverlayPoint(camera, ballSpot.x, ballSpot.y, Mathf.Max(0f, ballSpot.z), out overlayX, out overlayY);
							// Only a ball in the visible 480 height (or not yet past BounceState
							// 2) widens the rig. A Side of 0 makes the product zero here, so it is
							// not added.
							if (sample == 2 || (float)this.Ball.Y.ToFloat() * facing < nearestY - CourtScene.AttritionMax)
							{
								if (overlayY < 480f || (int)this.Ball.BounceState <= 2)
								{
									if (this.Ball.Side * this.Ball.PreviousVelocity.y > 0)
									{
										if ((float)this.Ball.Y.ToFloat() * facing < nearestY - CourtScene.AttritionMax)
										{
											zoomDamping = 0.9f;
										}
										CourtScene.CurrentRig.Left = Mathf.Min(overlayX, CourtScene.CurrentRig.Left);
										CourtScene.CurrentRig.Right = Mathf.Max(overlayX, CourtScene.CurrentRig.Right);
										CourtScene.CurrentRig.Top = Mathf.Min(overlayY, CourtScene.CurrentRig.Top);
										CourtScene.CurrentRig.Bottom = Mathf.Max(overlayY + 30f * aperture, CourtScene.CurrentRig.Bottom);
									}
								}
							}
							if (pass == 0)
							{
								float weight = 0.5f;
								overlayX = overlayX * weight + sumX * (1f - weight);
							}
						}
						if (sample == 2)
						{
							break;
						}
					}
				}
				else
				{
					overlayX = sumX;
				}
				if (overlayX > minX)
				{
					overlayX = Mathf.Min(overlayX, Mathf.Max(minX, maxX - 640f));
				}
				else if (overlayX < maxX)
				{
					overlayX = Mathf.Max(overlayX, Mathf.Min(maxX, minX + 640f));
				}
				// The rig is padded by 30·aperture on the sides and top, then cut to the camera
				// rectangle.
				if (this.kq == MatchPhase.Rally || this.MatchMode == 0 || wideShot)
				{
					CourtScene.CurrentRig.Left -= 30f * aperture;
					CourtScene.CurrentRig.Right += 30f * aperture;
					CourtScene.CurrentRig.Top -= 30f * aperture;
					CourtScene.CurrentRig.Intersect(CourtScene.CurrentCamera);
					if (this.Ball.TouchCount < 1)
					{
						zoomDamping = 0.985f;
					}
				}
				else
				{
					yawDamping = (zoomDamping = 0.98f);
					CourtScene.CurrentRig.CopyFrom(CourtScene.CurrentCamera);
				}
			}
			if ((int)mode >= 1)
			{
				// The stored shifts are turned back into overlay units by inverting the scaling
				// applied below.
				prevShiftX = camera.shiftX / (camera.zoomScale * 2f * this.ScreenScale / 640f);
				prevShiftY = camera.shiftY / (camera.zoomScale * 2f / 480f);
				// Zoom is the overlay size divided by the rig size. The floor of 1 guards against
				// an empty or inverted rig.
				float zoomX = 640f / Math.Max(1f, CourtScene.CurrentRig.Right - CourtScene.CurrentRig.Left);
				float zoomY = 480f / Math.Max(1f, CourtScene.CurrentRig.Bottom - CourtScene.CurrentRig.Top);
				// The rig is re-centred on the screen midpoint, so a centred rig has Left =
				// −Right.
				CourtScene.CurrentRig.Left -= 320f;
				CourtScene.CurrentRig.Right -= 320f;
				CourtScene.CurrentRig.Top -= 240f;
				CourtScene.CurrentRig.Bottom -= 240f;
				if (mode == CameraMode.beq && wideShot)
				{
					aperture = camera.minZoom + 0.75f * (1f - CGameTe.CameraAperture.GetFloat());
					if (zoomX < zoomY)
					{
						aperture /= zoomX;
					}
					else
					{
						aperture /= zoomY;
					}
					zoomX *= aperture;
					zoomY *= aperture;
					CourtScene.CurrentRig.Left *= aperture;
					CourtScene.CurrentRig.Right *= aperture;
					CourtScene.CurrentRig.Top *= aperture;
					CourtScene.CurrentRig.Bottom *= aperture;
				}
				if (mode == CameraMode.ber || mode == CameraMode.beq || mode == CameraMode.bep)
				{
					if (zoomX < zoomY)
					{
						// The limiting axis keeps its zoom. The other axis extends its shorter
						// side by up to its offset from centre, which pulls the view toward the
						// middle.
						float gapY = Mathf.Abs(CourtScene.CurrentRig.Bottom + CourtScene.CurrentRig.Top);
						float growY = Mathf.Min(gapY, (CourtScene.CurrentRig.Bottom - CourtScene.CurrentRig.Top) * (zoomY / zoomX - 1f) / zoomX);
						if (-CourtScene.CurrentRig.Top > CourtScene.CurrentRig.Bottom)
						{
							CourtScene.CurrentRig.Bottom += growY;
						}
						else
						{
							CourtScene.CurrentRig.Top -= growY;
						}
					}
					else
					{
						float gapX = Mathf.Abs(CourtScene.CurrentRig.Right + CourtScene.CurrentRig.Left);
						float growX = Mathf.Min(gapX, (CourtScene.CurrentRig.Right - CourtScene.CurrentRig.Left) * (zoomX / zoomY - 1f) / zoomY);
						if (-CourtScene.CurrentRig.Left > CourtScene.CurrentRig.Right)
						{
							CourtScene.CurrentRig.Right += growX;
						}
						else
						{
							CourtScene.CurrentRig.Left -= growX;
						}
						zoomX = zoomY;
					}
				}
				else
				{
					zoomX = Mathf.Min(zoomX, zoomY);
				}
				camera.zoomScale = ((int)mode > 1) ? Mathf.Lerp(zoomX, camera.zoomScale, zoomDamping) : Mathf.Lerp(camera.minZoom, camera.maxZoom, 1f - CGameTe.CameraAperture.GetFloat());
				bool shiftVertical = false;
				// Pan room is the padding plus what zooming reveals. Example: minZoom 1, zoom 2
				// and padding 0 give 160.
				float limitX = this.HalfWidthPadding + 320f * (1f - camera.minZoom / camera.zoomScale);
				float centerX = Mathf.Clamp((CourtScene.CurrentRig.Right + CourtScene.CurrentRig.Left) * 0.5f, -limitX, limitX);
				camera.shiftX = Mathf.Clamp(Mathf.Lerp(centerX, prevShiftX, yawDamping), -limitX, limitX);
				camera.shiftX *= camera.zoomScale * 2f * this.ScreenScale / 640f;
				if ((int)mode > 1)
				{
					// Near minZoom, zoom snaps to minZoom and vertical shift is skipped, except in
					// Split when zoomY exceeds 1.0005.
					if (camera.zoomScale > camera.minZoom + 0.0005f || zoomX > camera.minZoom + 0.0005f)
					{
						shiftVertical = true;
					}
					else
					{
						camera.zoomScale = camera.minZoom;
						if (this.lk == CourtScene.ViewMode.Split && zoomY > 1.0005f)
						{
							shiftVertical = true;
						}
					}
				}
				if (shiftVertical)
				{
					// Example: zoom 2 allows ±120 of vertical shift, and zoom 1 allows none.
					float limitY = 240f * (1f - 1f / camera.zoomScale);
					float centerY = Mathf.Clamp((CourtScene.CurrentRig.Bottom + CourtScene.CurrentRig.Top) * 0.5f, -limitY, limitY);
					// When the content is taller than minZoom fits, the centre is pulled toward 0
					// by 120 per unit of shortfall.
					if (zoomY < camera.minZoom)
					{
						float pull = 120f * (camera.minZoom - zoomY);
						centerY = Mathf.MoveTowards(centerY, 0f, pull);
					}
					camera.shiftY = Mathf.Clamp(Mathf.Lerp(centerY, prevShiftY, zoomDamping), -limitY, limitY);
					camera.shiftY *= camera.zoomScale * 2f / 480f;
					return;
				}
				camera.shiftY = 0f;
				return;
			}
			else
			{
				// Mode 0 takes zoom straight from the aperture setting and clears both shifts.
				camera.zoomScale = Mathf.Lerp(camera.minZoom, camera.maxZoom, 1f - CGameTe.CameraAperture.GetFloat());
				CameraController cam = camera;
				camera.shiftY = (cam.shiftX = 0f);
			}
		}
	}

	/// <summary>
	/// The mode is stored only once CourtTexture exists; otherwise the call does nothing. The HUD
	/// is then redrawn for the new layout.
	/// </summary>
	internal void ApplyViewMode(CourtScene.ViewMode mode = CourtScene.ViewMode.Normal)
	{
		if (this.CourtTexture == null)
		{
			return;
		}
		this.lk = mode;
		if (this.HudScreen != null)
		{
			this.HudScreen.Draw(Vector2.zero, true, true, false);
		}
	}
}
