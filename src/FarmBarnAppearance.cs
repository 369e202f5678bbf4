/*
 * Animates a barn character by cross-fading its Animator into move or idle states, first restoring
 * every child transform to the pose recorded in Awake. Facing is flipped by negating the x scale,
 * according to the move direction measured against the main camera's right and forward axes. State
 * names map to hashes in a dictionary shared by all instances and extended with
 * customAnimationStates.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FarmBarnAppearance : MonoBehaviour {
	[SerializeField]
	private Animator animator;

	[SerializeField]
	private List<string> customAnimationStates = new List<string>();

	[SerializeField]
	private List<string> idleAnimationStates   = new List<string>();

	/// <summary>
	/// Static, so names added by any instance's SetHash are visible to all. OnStop needs every idle
	/// name to be present here.
	/// </summary>
	protected static readonly Dictionary<string, int> customStateToHash = new Dictionary<string, int>() {
		{ "Idle", Hash.idIdle },
		{ "Idle1", Hash.idIdle1 },
		{ "Idle2", Hash.idIdle2 },
		{ "Idle3", Hash.idIdle3 },
		{ "Move", Hash.idMove },
	};

	private Vector3 [] positions;

	private Quaternion[] rotations;

	private bool     [] activeFlags;

	private readonly List<Transform> transforms = new List<Transform>();

	private Transform myTransform;

	private Vector3 rightVector3;

	private Vector3 forwardVector3;

	private bool reverted;

	private bool Reverted {
		set {
			if (reverted == value) {
				return;
			}

			var newScale   = myTransform.localScale;
			newScale.x     = Mathf.Abs(newScale.x) * (value ? -1 : 1);
			myTransform.localScale = newScale;

			reverted       = value;
		}
	} 

	protected void CheckAnimDirection (Vector3 targetPosition, Vector3 startPosition) {
		var dir = (targetPosition - startPosition).normalized;   

		var angleByX = Vector3.Dot(rightVector3, dir);
		var angleByZ = Vector3.Dot(forwardVector3, dir);

		// The forward component decides when it is above 0.01 and larger than the sideways one:
		// forward -0.8 with right 0.3 sets Reverted. With forward near zero, a sideways component
		// over 0.001 decides; otherwise facing is unchanged.
		if (Mathf.Abs(angleByZ) > 0.01f) {
			if (Mathf.Abs(angleByZ) > Mathf.Abs(angleByX)) {
				Reverted = angleByZ < 0;
			} else {
				Reverted = angleByX < 0;
	 		}
		} else if (Mathf.Abs(angleByX) > 0.001f) {
			Reverted = angleByX < 0;
	    }
	} 

	protected void Awake () {
		if (animator == null) {
			animator = GetComponent<Animator>();
		}

		if (animator == null) {
			return;
		}

		for (int i = 0, imax = customAnimationStates.Count; i < imax; ++i) {
			SetHash(customAnimationStates[i]);
		}

		myTransform    = transform;

		rightVector3   = Camera.main.transform.right;
		forwardVector3 = Camera.main.transform.forward.normalized;

		// Seeds the flag from the current scale so the first Reverted assignment compares against
		// the real facing.
		reverted       = (myTransform.localScale.x < 0.0f);

		SavePose();
	}

	protected void SetHash (string stateName) {
		if (!customStateToHash.ContainsKey(stateName)) {
			customStateToHash[stateName] = Animator.StringToHash(stateName);
		}
	}

	public void TriggerState (int activeStateID) {
		LoadPose();
		
		animator.CrossFade(activeStateID, 0.0f);
	}

	public void OnMove (
		Vector3 targetPosition, 
		Vector3 startPosition, 
		float   speed = 1.0f
	) {
		CheckAnimDirection(targetPosition, startPosition);
		
		TriggerState(Hash.idMove);
	}

	public void OnStop () {
		if (idleAnimationStates.Count > 0) {
			TriggerState(customStateToHash[idleAnimationStates[UnityEngine.Random.Range(0, idleAnimationStates.Count)]]);
		}
	}

	private void SavePose () {
		// Records descendants, including inactive ones, in parallel arrays indexed like
		// transforms. The root is removed so its flip scale and position are not reset by
		// LoadPose.
		GetComponentsInChildren(true, transforms);

		transforms.Remove(transform);

		positions  = new Vector3 [transforms.Count];
		rotations  = new Quaternion [transforms.Count];
		activeFlags = new bool [transforms.Count];

		for (int i = 0; i < transforms.Count; ++i) {
			positions[i]   = transforms[i].localPosition;
			rotations[i]   = transforms[i].localRotation;
			activeFlags[i] = transforms[i].gameObject.activeSelf;
		}
	}

	private void LoadPose () {
		if (transforms == null) return;

		for (int i = 0; i < transforms.Count; ++i) {
			transforms[i].localPosition = positions[i];
			transforms[i].localRotation = rotations[i];
			
			transforms[i].gameObject.SetActive(activeFlags[i]);
		}
	}
}
