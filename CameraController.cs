/*
 * Drives the match camera. Each Update turns the view values into a tween target and a field of
 * view: ViewOffset is scaled by 0.01, ViewRotation is in radians, and zoomScale and shiftX/shiftY
 * set zoom and lens shift. CommitView makes the current values the start point, and
 * BeginTransition snapshots the camera so the next CAMERA_FADE_DURATION blends from that pose.
 * BindCamera must run first.
 */
using UnityEngine;
using UnityEngine.PostProcessing;

internal partial class CameraController : TweenObject
{
	internal Camera				ActiveCamera;
	internal Vector3				ViewOffset;
	internal Vector3				ViewRotation;
	internal Vector3				savedPosition;
	internal Quaternion			savedRotation;
	internal float[]				historyA;
	internal float[]				historyB;
	internal float[]				historyC;
	internal float[]				historyD;
	internal float				focalScale;
	internal float				minZoom;
	internal float				maxZoom;
	internal float				baseOffset;
	internal float				cullDistance;
	internal float				fovSmoothing;
	internal float				shakeAmount;
	internal float				shakeSpeed;
	internal float				transitionTime;
	internal float				savedFieldOfView;
	internal float				savedNearClip;
	internal float				defaultNearClip;

	internal Polarity				TransitionState;
	internal PostProcessingBehaviour	PostProcessing;
	internal bool					usesCustomProjection;
	internal float				zoomScale;
	internal float				shiftX;
	internal float				shiftY;
	internal Vector3				previousViewRotation;
	internal float				previousZoom;
	internal float				previousShiftX;
	internal float				previousShiftY;

	const float CAMERA_FADE_DURATION = 0.5f;
	internal Vector3 backupOffset;
	internal Vector3 backupRotation;
	internal float backupZoom;
	internal float backupShiftX;
	internal float backupShiftY;
	/// <summary>Follow mode of the camera ("[Camera]FollowMode").</summary>
	internal DefaultMode eyd;
	/// <summary>Quarter turns of the view around the court: 2 when the camera looks from the far end.</summary>
	internal int cti { get { return ViewOffset.z > 0f ? 2 : 0; } }
	/// <summary>
	/// transitionTime starts at 1, past the 0.5 fade, so no blend runs until BeginTransition.
	/// </summary>
	public CameraController ()
	{
		historyA = new float[2];
		historyB = new float[2];
		historyC = new float[2];
		historyD = new float[2];
		transitionTime = 1;
		TransitionState = new Polarity ();
		zoomScale = 1;
		previousZoom = 1;
		minZoom = 0.8f;
		maxZoom = 1.75f;
		baseOffset = 0;
		eyd = DefaultMode.fa;
	}

	internal float m_AspectRatio { get { return ActiveCamera.aspect; } }
	internal void BindCamera (Camera a)
	{
		ActiveCamera = a;
		Root = ActiveCamera.gameObject;
		Anchor = ActiveCamera.transform;
		PostProcessing = a.GetComponent <PostProcessingBehaviour> ();
	}

	internal void ApplyDisplaySettings ()
	{
		if (PostProcessing != null) {
			PostProcessing.profile.ambientOcclusion.enabled = Helpers.Settings.GetBool ("Display", "AmbientOcclusion", true);
		}
		ApplyAntialiasing ();
	}

	internal void ApplyAntialiasing (CameraController.AntialiasMode a = CameraController.AntialiasMode.Auto)
	{
		if (PostProcessing != null) {
			if (a == CameraController.AntialiasMode.Auto) {
				a = Helpers.Settings.GetBool ("Display", "FSAA", true) ? CameraController.AntialiasMode.On : 0;
			}
			PostProcessing.profile.antialiasing.enabled = a > 0;
		}
	}





	internal Quaternion ViewRotationQuaternion ()
	{
		// Pitch and yaw are negated; roll is kept.
		return Quaternion.Euler (-ViewRotation.x * Mathf.Rad2Deg, -ViewRotation.y * Mathf.Rad2Deg, ViewRotation.z * Mathf.Rad2Deg);
	}
	internal void CommitView ()
	{
		// Also resets the previous values, so later interpolation with a below 1 starts from this
		// view.
		SetCurrent (ViewOffset * 0.01f, ViewRotationQuaternion ());
		previousViewRotation = ViewRotation;
		previousShiftX = shiftX;
		previousShiftY = shiftY;
		previousZoom = zoomScale;
	}

	internal void BeginTransition (bool a = false)
	{
		// Runs a full Update first, so the snapshot holds the view as last computed.
		Update (1, true);
		// 0 starts a blend; 1 is past the fade, so an immediate or menu switch skips it.
		transitionTime = a || MenuSystem.IsSwitching ? 0 : 1;
		savedPosition = Anchor.localPosition;
		savedRotation = Anchor.localRotation;
		savedFieldOfView = ActiveCamera.fieldOfView;
		savedNearClip = ActiveCamera.nearClipPlane;
		if (defaultNearClip == 0) {
			defaultNearClip = ActiveCamera.nearClipPlane;
		}
	}
	internal bool IsTransitioning ()
	{
		return transitionTime < CAMERA_FADE_DURATION;
	}

	internal void SaveState ()
	{
		backupOffset = ViewOffset;
		backupRotation = ViewRotation;
		backupShiftX = shiftX;
		backupShiftY = shiftY;
		backupZoom = zoomScale;
	}
	internal void RestoreState ()
	{
		ViewOffset = backupOffset;
		ViewRotation = backupRotation;
		shiftX = backupShiftX;
		shiftY = backupShiftY;
		zoomScale = backupZoom;
	}


	internal void Update (float a = 1, bool b = true)
	{
		// The field of view is 2·atan(0.5 / (focalScale·zoom)), with the zoom eased by a;
		// focalScale 1 gives 53.1° at zoom 1 and about 31.9° at zoom 1.75.
		ActiveCamera.fieldOfView = 2 * Mathf.Atan (0.5f / (focalScale * Mathf.Lerp (previousZoom, zoomScale, a))) * Mathf.Rad2Deg;
		SetTarget (ViewOffset * 0.01f, ViewRotationQuaternion ());
		TweenStep (a, 1);
		if (IsTransitioning () && b) {
			// The step is capped at 0.03, so a blend spans at least 17 updates even after a long
			// frame.
			transitionTime += Mathf.Min (0.03f, Time.unscaledDeltaTime);
			if (IsTransitioning ()) {
				// Eases from the saved pose by (t/0.5)^0.75; for example, t 0.25 gives about 0.59.
				var k = Mathf.Pow (transitionTime / CAMERA_FADE_DURATION, 0.75f);
				Anchor.localPosition = Vector3.Lerp (savedPosition, Anchor.localPosition, k);
				Anchor.localRotation = Quaternion.Lerp (savedRotation, Anchor.localRotation, k);
				ActiveCamera.fieldOfView = Mathf.Lerp (savedFieldOfView, ActiveCamera.fieldOfView, k);
				ActiveCamera.nearClipPlane = Mathf.Lerp (savedNearClip, defaultNearClip, k);
			} else {
				ActiveCamera.nearClipPlane = defaultNearClip;
			}
		}

		if (usesCustomProjection) {
			float w = Mathf.Lerp (previousShiftX, shiftX, a);
			float h = Mathf.Lerp (previousShiftY, shiftY, a);
			ActiveCamera.ResetAspect ();
			ActiveCamera.ResetProjectionMatrix ();
			var m = ActiveCamera.projectionMatrix;
			// m02 and m12 move the projection centre, and the aspect is widened by 1 + |shiftX|.
			m.m02 = w;
			m.m12 = -h;
			ActiveCamera.projectionMatrix = m;
			ActiveCamera.aspect *= (1 + Mathf.Abs (shiftX));
		}
	}

	internal Vector3 WorldToClipPosition (Vector3 a)
	{
		var v = ActiveCamera.WorldToViewportPoint (SceneObject.ToScenePosition (a));
		// Viewport 0..1 becomes -1..1 on x and y; z stays the viewport depth.
		v.x = 2 * v.x - 1;
		v.y = 2 * v.y - 1;
		return v;
	}
	internal void ApplyViewport (Stadium a)
	{
		ActiveCamera.ResetAspect ();
		ActiveCamera.ResetProjectionMatrix ();
		usesCustomProjection = a.fw != ViewKind.bdk;
		// If the screen is wider than the stadium's scale, the viewport is narrowed and centred:
		// aspect 1.78 with scale 1.33 trims 0.25 of the width, 0.125 on each side, and sets Flag.
		if (usesCustomProjection && m_AspectRatio > a.GetScale () + 0.01f) {
			var rect = ActiveCamera.rect;
			var h = (m_AspectRatio - a.GetScale ()) / m_AspectRatio;
			rect.x += h * 0.5f;
			rect.width -= h;
			ActiveCamera.rect = rect;
			a.Flag = true;
		}

		// During a blend, the saved pose is kept no higher and no farther in depth than the
		// target.
		if (usesCustomProjection && IsTransitioning ()) {
			savedPosition.y = Mathf.Min (ViewOffset.y * 0.01f, savedPosition.y);
			if (Mathf.Abs (savedPosition.z) > Mathf.Abs (ViewOffset.z * 0.01f)) {
				savedPosition.z = ViewOffset.z * 0.01f;
			}
		}
	}


	/// <summary>Antialiasing request: Auto reads "[Display]FSAA"; values above 0 turn it on.</summary>
	internal enum AntialiasMode
	{
		Auto = -1,
		ht = 0,
		On = 1,
		hx = 2
	}
}
