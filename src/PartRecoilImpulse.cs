/*
 * Animates the listed child parts each time the parent firearm fires. The scene's shot event sets
 * each part's CurrentLerp to its clamped strength, and Update eases it back to zero at ReturnSpeed
 * per second. ApplyToPart maps CurrentLerp between Range.x and Range.y onto one local rotation or
 * position axis. The event subscription is added in Awake and removed in OnDestroy; Start finds
 * the firearm and poses every part at rest.
 */
using System.Collections.Generic;
using FistVR;
using UnityEngine;

public class PartRecoilImpulse : MonoBehaviour
{
	public enum ImpulseMode
	{
		Rotation,
		Translation
	}

	public enum ImpulseAxis
	{
		X,
		Y,
		Z
	}

	[System.Serializable]
	public class RecoilPart
	{
		public Transform Piece;
		public ImpulseMode Mode = ImpulseMode.Rotation;
		public ImpulseAxis Axis = ImpulseAxis.X;
		public Vector2 Range = new Vector2(0f, 45f);
		public float ReturnSpeed = 5f;
		public float ImpulseStrength = 1f;

		[System.NonSerialized]
		public float CurrentLerp = 0f;
	}

	private FVRFireArm m_firearm;

	[Header("Parts")]
	public List<RecoilPart> Parts = new List<RecoilPart>();

	private void Awake()
	{
		GM.CurrentSceneSettings.ShotFiredEvent += OnShotFired;
	}

	private void OnDestroy()
	{
		if (GM.CurrentSceneSettings != null)
		{
			GM.CurrentSceneSettings.ShotFiredEvent -= OnShotFired;
		}
	}

	private void Start()
	{
		m_firearm = GetComponentInParent<FVRFireArm>();
		if (m_firearm == null)
		{
			Debug.LogWarning("[PartRecoilImpulse] No FVRFireArm found in parent hierarchy.", this);
		}

		for (int i = 0; i < Parts.Count; i++)
		{
			// CurrentLerp starts at 0, so each part begins at its Range.x.
			ApplyToPart(Parts[i]);
		}
	}

	private void OnShotFired(FVRFireArm firearm)
	{
		// The shot event is scene-wide, so shots from other firearms are ignored.
		if (firearm != m_firearm) return;

		for (int i = 0; i < Parts.Count; i++)
		{
			// Strength is capped at 1, so a part never passes Range.y; for example, strength 0.5
			// with Range 0..45 kicks to 22.5 degrees.
			Parts[i].CurrentLerp = Mathf.Clamp01(Parts[i].ImpulseStrength);
			ApplyToPart(Parts[i]);
		}
	}

	private void Update()
	{
		for (int i = 0; i < Parts.Count; i++)
		{
			RecoilPart part = Parts[i];
			// Parts at rest are skipped, so their transforms are not rewritten every frame.
			if (part.CurrentLerp <= 0f) continue;

			// With ReturnSpeed 5, a full kick from 1 returns to 0 in 0.2 seconds.
			part.CurrentLerp = Mathf.MoveTowards(part.CurrentLerp, 0f, Time.deltaTime * part.ReturnSpeed);
			ApplyToPart(part);
		}
	}

	private void ApplyToPart(RecoilPart part)
	{
		if (part.Piece == null) return;

		float value = Mathf.Lerp(part.Range.x, part.Range.y, part.CurrentLerp);

		if (part.Mode == ImpulseMode.Rotation)
		{
			Vector3 euler = part.Piece.localEulerAngles;
			// Only the chosen axis is overwritten; the other two keep their current values.
			if (part.Axis == ImpulseAxis.X) euler.x = value;
			else if (part.Axis == ImpulseAxis.Y) euler.y = value;
			else euler.z = value;
			part.Piece.localEulerAngles = euler;
		}
		else
		{
			Vector3 pos = part.Piece.localPosition;
			if (part.Axis == ImpulseAxis.X) pos.x = value;
			else if (part.Axis == ImpulseAxis.Y) pos.y = value;
			else pos.z = value;
			part.Piece.localPosition = pos;
		}
	}
}
