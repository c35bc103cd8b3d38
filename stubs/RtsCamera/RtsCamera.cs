// Stand-in for the RTS camera asset's rig: keeps its look-at point, distance, rotation and tilt, and each frame moves its
// transform (and camera) towards them, smoothed by the dampening values or at once.
using System;
using UnityEngine;

public class RtsCamera : MonoBehaviour
{
	static RtsCamera sInstance;

	// The first rig to wake is the one the game means; when it is gone the next live one in the scene takes its place.
	public static RtsCamera Instance {
		get {
			if (sInstance == null)
				sInstance = FindObjectOfType<RtsCamera> ();
			return sInstance;
		}
	}

	public static bool Exists { get { return Instance != null; } }

	public Vector3 LookAt;
	public float LookAtHeightOffset;
	public float Distance = 20f, MinDistance = 1f, MaxDistance = 100f;
	public float Rotation;
	public float Tilt = 45f, MinTilt = 0f, MaxTilt = 85f;
	public bool enableBounds;
	public Vector3 MinBounds, MaxBounds;
	public bool Smoothing = true;
	public float MoveDampening = 5f, ZoomDampening = 5f, RotationDampening = 5f, TiltDampening = 5f;
	public Vector3 Shake;
	public float FollowRotationOffset;
	public Func<float, float, float> GetTerrainHeight;   // keeps the camera above the ground at (x, z)
	public bool m_bVRModeOnOff;

	public Camera cachedCamera { get; private set; }
	public Transform cachedCameraTransform { get; private set; }
	public float CurrentDistance { get; private set; }
	public bool IsFollowing { get { return mFollowTarget != null; } }

	Transform mFollowTarget;
	Vector3 mCurrentLookAt;
	float mCurrentRotation, mCurrentTilt;

	void Awake ()
	{
		if (sInstance == null)
			sInstance = this;
		cachedCamera = GetComponent<Camera> ();
		if (cachedCamera == null)
			cachedCamera = gameObject.AddComponent<Camera> ();
		cachedCameraTransform = cachedCamera.transform;
		ForceUpdate ();
	}

	void OnDestroy ()
	{
		if (sInstance == this)
			sInstance = null;
	}

	void LateUpdate ()
	{
		Move (Smoothing ? Time.deltaTime : -1f);
	}

	public void ForceUpdate ()
	{
		Move (-1f);
	}

	public void Follow (GameObject target, bool snapToTarget)
	{
		Follow (target.transform, snapToTarget);
	}

	public void Follow (Transform target, bool snapToTarget)
	{
		mFollowTarget = target;
		LookAt = target.position;
		if (snapToTarget)
			mCurrentLookAt = LookAt;
	}

	public void EndFollow ()
	{
		mFollowTarget = null;
	}

	// Turns the rig to look the way the followed target faces, turned by FollowRotationOffset.
	public void ForceFollowBehind ()
	{
		if (mFollowTarget != null)
			Rotation = mFollowTarget.eulerAngles.y + FollowRotationOffset;
	}

	public void OnVRCamera (bool on, bool smooth)
	{
		// there is no VR view here: the rig keeps working as it is
	}

	// dt < 0 moves straight to the targets.
	void Move (float dt)
	{
		Distance = Mathf.Clamp (Distance, MinDistance, MaxDistance);
		Tilt = Mathf.Clamp (Tilt, MinTilt, MaxTilt);
		if (mFollowTarget != null)
			LookAt = mFollowTarget.position;
		if (enableBounds)
			LookAt = new Vector3 (Mathf.Clamp (LookAt.x, MinBounds.x, MaxBounds.x), Mathf.Clamp (LookAt.y, MinBounds.y, MaxBounds.y), Mathf.Clamp (LookAt.z, MinBounds.z, MaxBounds.z));

		mCurrentLookAt = Vector3.Distance (mCurrentLookAt, LookAt) < 0.01f || dt < 0f ? LookAt : Vector3.Lerp (mCurrentLookAt, LookAt, Mathf.Min (1f, dt * MoveDampening));
		CurrentDistance = Approach (CurrentDistance, Distance, ZoomDampening, dt);
		mCurrentTilt = Approach (mCurrentTilt, Tilt, TiltDampening, dt);
		float turn = ((Rotation - mCurrentRotation) % 360f + 540f) % 360f - 180f;   // shortest way round
		mCurrentRotation = Approach (mCurrentRotation, mCurrentRotation + turn, RotationDampening, dt);

		Quaternion rotation = Quaternion.Euler (mCurrentTilt, mCurrentRotation, 0f);
		Vector3 position = mCurrentLookAt + Vector3.up * LookAtHeightOffset - rotation * Vector3.forward * CurrentDistance;
		if (GetTerrainHeight != null)
			position.y = Mathf.Max (position.y, GetTerrainHeight (position.x, position.z));
		transform.position = position + Shake;
		transform.rotation = rotation;
	}

	static float Approach (float current, float target, float dampening, float dt)
	{
		if (dt < 0f)
			return target;
		float value = Mathf.Lerp (current, target, Mathf.Min (1f, dt * dampening));
		return Mathf.Abs (value - target) < 0.01f ? target : value;
	}
}

// Stand-in for the RTS camera's input controller: holds which moves the player may make; the zoom call moves the rig.
public class RtsCameraInputController : MonoBehaviour
{
	const float ZoomStep = 5f;

	public bool AllowPan = true, AllowRotate = true, AllowTilt = true, AllowZoom = true, AllowZoomTilt;
	public float ZoomTiltBase = 45f, ZoomTiltOffset;
	public float PanSpeedCorrection = 1f;
	public bool IgnoreUIEvent;

	// amount < 0 zooms in. With zoom tilt the tilt follows the zoom: ZoomTiltBase at the farthest, ZoomTiltOffset less at the nearest.
	public void OnZoomInOut (float amount)
	{
		var rig = GetComponent<RtsCamera> ();
		if (!AllowZoom || rig == null)
			return;
		rig.Distance = Mathf.Clamp (rig.Distance + amount * ZoomStep, rig.MinDistance, rig.MaxDistance);
		if (AllowZoomTilt && rig.MaxDistance > rig.MinDistance)
			rig.Tilt = ZoomTiltBase + ZoomTiltOffset * ((rig.Distance - rig.MinDistance) / (rig.MaxDistance - rig.MinDistance) - 1f);
	}
}
