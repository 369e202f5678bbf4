/*
 * Builds a box-shaped gift tent out of sprite parts sized to a cell footprint. It animates the
 * tent's drop, idle wobble and bursting open, then removes itself. Setting Size rebuilds all
 * geometry under a holder transform, which is wrapped in a billboard parent: Trans points at that
 * wrapper and Trans3D at the holder that the animations move and scale. OnEnable links the
 * component to the ITent entity on the same object's EntityView, where a positive confirmation
 * plays the drop. The final click runs the opening once, which flings every registered part, calls
 * Build on the entity and destroys this object after the dust settles.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Mimenia.SDK;
using UnityEngine;
using Object = UnityEngine.Object;

public class TentGenerator : MonoBehaviour
{
	/// <summary>
	/// Implemented by the entity behind this view; its events drive the drop and open animations,
	/// and Build is called midway through opening.
	/// </summary>
	public interface ITent
	{
		#region Events

		event System.Action<bool> OnConfirm;
		event System.Action OnFinalClick;
		#endregion


		#region Methods

		void Build();
		#endregion
	}

	/// <summary>
	/// Parts carrying a component with this interface run their own destruction when the tent opens
	/// instead of being flung as particles.
	/// </summary>
	public interface ITentPart
	{
		#region Methods

		void PlayDestroy(TentGenerator _owner);
		#endregion
	}

	#region Nested Types

	#endregion


	#region Fields

	#region Inspector Variables

	/// <summary>
	/// Footprint in cells; it is read through Size, whose setter rounds it and rebuilds the tent.
	/// </summary>
	[SerializeField, Tooltip("Размер тента в клетках"), Candlelight.PropertyBackingField("Size")] private Vector3 size;

	[Header("Tent")] public Sprite TentUp;
	public Sprite TentSideOverlay;
	public Sprite TentSide;
	public Sprite TentShadow;
	public GameObject ShadowBox;

	[Header("Pegs")] public Sprite MiddlePeg;
	public Sprite SidePeg;

	[Header("Ribbon")] public Sprite RibbonUp;
	public Sprite RibbonSide;
	public Sprite RibbonMain;
	public GameObject BalloonsPrfab;

	[Header("Misc")] public SpriteRenderer Shine;
	public SpriteRenderer ShinePart;
	public SpriteRenderer BoomEffect;
	public ParticleSystem[] DustEffects;
	#endregion

	#region Non-Inspector Variables

	/// <summary>
	/// After Regenerate this is the billboard wrapper, not the holder that the parts hang from.
	/// </summary>
	private Transform Trans;

	/// <summary>
	/// Holder of all generated parts; the drop, idle and open animations move and scale this
	/// transform.
	/// </summary>
	private Transform Trans3D;
	private Transform Insides;

	/// <summary>
	/// Every transform created by MakePart, so the opening can detach and scatter them all.
	/// </summary>
	private List<Transform> Parts;
	/// <summary>
	/// Ribbon sprites plus every balloon sprite, shown, hidden and faded together by RibbonVisible.
	/// </summary>
	private SpriteRenderer[] RibbonParts;

	public float sideScale = 1f;

	#endregion


	#region Events

	private ITent owner;
	/// <summary>
	/// Guards AnimateOpen so repeated final clicks start the opening only once.
	/// </summary>
	private bool isOpening;
	#endregion

	#endregion


	#region Properties

	public Vector3 Size
	{
		get { return size; }
		set
		{
			// X and Z round up to whole cells with a minimum of one, while Y is kept: (2.3, 1.5,
			// 0.4) becomes (3, 1.5, 1).
			value = new Vector3(Mathf.Max(Mathf.Ceil(value.x), 1), value.y, Mathf.Max(1, Mathf.Ceil(value.z)));
			size = value;

			// Every assignment rebuilds all geometry, even when the value is unchanged.
			Regenerate();
		}
	}


	public bool RibbonVisible
	{
		set
		{
			// Before the first Regenerate there is nothing to show or hide.
			if (RibbonParts == null)
				return;
			foreach (var part in RibbonParts)
				part.gameObject.SetActive(value);

			if (gameObject.activeSelf && Application.isPlaying)
			{
				if (value)
				{
					// Both are started by name so that the matching StopCoroutine calls by name
					// can stop them.
					StartCoroutine("animateRibbon");
					StartCoroutine("animateIdle");
				}
				else
				{
					StopCoroutine("animateRibbon");
					StopCoroutine("animateIdle");
				}
			}
		}
	}
	#endregion


	#region Methods


	#region Unity Methods

	void OnEnable()
	{
		var view = GetComponent<EntityView>();
		if (view == null)
			return;

		// Without an EntityView or an ITent entity the component stays passive and never receives
		// the drop or open triggers.
		owner = view.Entity as ITent;
		if (owner == null)
			return;

		owner.OnConfirm += OnConfirm;
		owner.OnFinalClick += AnimateOpen;

		// Dust stays hidden until a drop or the opening plays it.
		foreach (var eff in DustEffects)
			eff.gameObject.SetActive(false);
	}

	void OnDisable()
	{
		if (owner == null)
			return;

		owner.OnConfirm -= OnConfirm;
		owner.OnFinalClick -= AnimateOpen;
	}
	#endregion


	#region Own Methods

	void OnConfirm(bool _b)
	{
		if (_b)
			StartCoroutine(animatePut());
	}

	/// <summary>
	/// Total spread in degrees of the three shine rays fanned out during opening.
	/// </summary>
	private const float range = 100f;
	/// <summary>
	/// Upper bound of the random angle jitter for each ray, and also the shine's spin speed in
	/// degrees per second during the burst.
	/// </summary>
	private const float random = 30f;

	System.Collections.IEnumerator WaitForDust()
	{
		yield return null;

		// Polls each frame until no dust system is playing, then deactivates them all.
		while (true)
		{
			var playing = false;
			foreach (var eff in DustEffects)
				if (eff.isPlaying)
				{
					playing = true;
					break;
				}

			if (!playing)
				break;

			yield return null;
		}

		foreach (var eff in DustEffects)
			eff.gameObject.SetActive(false);
	}

	/// <summary>
	/// False while an idle move runs and true during the pause between moves; animateOpen waits for
	/// true so idle motion is stopped between moves.
	/// </summary>
	bool waitAnimationFinished = true;

	System.Collections.IEnumerator animatePut()
	{
		var init = Trans3D.localPosition;
		var time = 0f;
		while (time < 1)
		{
			// Falls from about 0.49 above rest to about zero. At time 0 the cube term is
			// (-0.569)^3 = -0.184, giving (0.8 + 0.184) * 0.5; at time 1 it is 0.928^3 = 0.799,
			// giving about 0.0005.
			Trans3D.localPosition = init + Vector3.up * (0.8f - Mathf.Pow((-0.38f + time) * 1.497f, 3)) * 0.5f;

			// Runs at three times real speed, so the fall lasts about a third of a second.
			time += Time.deltaTime * 3f;
			yield return null;
		}

		foreach (var eff in DustEffects)
		{
			eff.gameObject.SetActive(true);
			eff.Play();
		}

		GameCamera.SetCameraShake(1000, true, 0.3f);
		// Snaps exactly to the rest position and scale, since the last loop frame used a time
		// below 1.
		Trans3D.localPosition = init;
		Trans3D.localScale = Vector3.one;

		// Scale passes through a flattened (1.3, 0.6, 1.3) and a stretched (0.9, 1.2, 0.9) shape
		// and ends at unit scale.
		TweenScaleMulti.Begin(Trans3D.gameObject, 0.5f, Vector3.one, new Vector3(1.3f, 0.6f, 1.3f), new Vector3(0.9f, 1.2f, 0.9f), Vector3.one);
		StartCoroutine(WaitForDust());
	}

	System.Collections.IEnumerator animateRibbon()
	{
		var time = 0f;
		// Fades the ribbon alpha from 0 to 1 over roughly one second, then pins the sprites at
		// opaque white because the last frame falls short of 1.
		while (time < 1f)
		{
			var clr = Color.white;
			clr.a = time;
			foreach (var part in RibbonParts)
				part.color = clr;

			time += Time.deltaTime;

			yield return null;
		}

		foreach (var part in RibbonParts)
			part.color = Color.white;
	}

	System.Collections.IEnumerator animateIdle()
	{
		var posMid = Trans3D.localPosition;
		while (true)
		{
			waitAnimationFinished = false;
			var actionType = Random.Range(1, 3);

			switch (actionType)
			{
				case 0:
					{
						var posCurrent = Trans3D.localPosition;
						var time = 0f;

						TweenScaleMulti.Begin(Trans3D.gameObject, 1, Vector3.one, Vector3.one, new Vector3(1.03f, 0.99f, 1.03f), Vector3.one);
						var posTarget = posMid + Vector3.one.RandomXZ(-0.1f, 0.1f);
						while (time <= 1)
						{
							Trans3D.localPosition = Vector3.Lerp(posCurrent, posTarget, time);

							time += Time.deltaTime;
							yield return null;
						}
					}
					break;

				case 1:
					{
						// Gentle stretch-and-squash wobble that is not waited on, so the move
						// counts as finished at once.
						TweenScaleMulti.Begin(Trans3D.gameObject, 1, Vector3.one, Vector3.one, new Vector3(0.98f, 1.1f, 0.98f), new Vector3(0.97f, 1.12f, 0.97f), new Vector3(1.02f, 0.93f, 1.02f), Vector3.one);
					}
					break;
				case 2:
					{
						// Pre-jump crouch; the loop below waits while the tween component stays
						// enabled.
						var twn = TweenScaleMulti.Begin(Trans3D.gameObject, 0.15f, Vector3.one, Vector3.one, new Vector3(1.05f, 0.95f, 1.05f));
						while (twn.enabled)
							yield return null;
						TweenScaleMulti.Begin(Trans3D.gameObject, 0.3f, Vector3.one, new Vector3(1.05f, 0.95f, 1.05f), new Vector3(0.9f, 1.15f, 0.9f), new Vector3(0.95f, 1.1f, 0.95f));
						var time = 0f;
						var pos = Trans3D.localPosition;
						while (time <= 1)
						{
							// Sine arc peaking 0.8 units up at time 0.5; at 1.5 times speed the
							// hop lasts about two thirds of a second.
							Trans3D.localPosition = pos + Vector3.up * (Mathf.Sin(time * Mathf.PI) * 0.8f);

							time += Time.deltaTime * 1.5f;
							yield return null;
						}
						// Restores the exact start height, since the last frame of the arc is not
						// zero.
						Trans3D.localPosition = pos;
						twn = TweenScaleMulti.Begin(Trans3D.gameObject, 0.6f, Vector3.one, new Vector3(1.05f, 0.95f, 1.05f), new Vector3(1.09f, 0.88f, 1.09f), new Vector3(0.98f, 1.05f, 0.98f), Vector3.one);
						while (twn.enabled)
							yield return null;
					}
					break;
			}
			waitAnimationFinished = true;
			yield return new WaitForSeconds(Random.Range(2f, 4f));
		}
	}
	private void AnimateOpen()
	{
		if (isOpening)
			return;
		isOpening = true;
		StartCoroutine(animateOpen());
	}
	System.Collections.IEnumerator animateOpen()
	{
		// Waiting here means the idle coroutine is stopped only between moves, never mid-hop.
		while (!waitAnimationFinished)
			yield return null;
		StopCoroutine("animateIdle");
		var shineTrans = Shine.transform;
		// The insides material, when present, is tinted toward white as the tent swells.
		var inMat = Insides != null ? Insides.GetComponent<MeshRenderer>().material : null;

		var subshines = new SpriteRenderer[3];

		var angles = new List<float>(subshines.Length);
		// Base angles step by range / 2 = 50 degrees, giving 50, 0 and -50, each jittered by a
		// random value between -30 and 30.
		for (var i = subshines.Length - 1; i >= 0; i--)
			angles.Add(-50f + i * (range / (subshines.Length - 1)) + Random.Range(-30, random));

		var whiteZero = new Color(1, 1, 1, 0);
		for (var i = subshines.Length - 1; i >= 0; i--)
		{
			var t = (Instantiate(ShinePart.gameObject) as GameObject).GetComponent<SpriteRenderer>();
			t.transform.SetParent(transform, false);
			t.transform.localPosition = Vector3.zero;
			Billboard.ApplyBillboardRotation(t.transform, GameCamera.instance.camera);
			// Each ray takes a random remaining angle and removes it, so every angle is used
			// exactly once.
			var idx = Random.Range(0, angles.Count);
			t.transform.Translate(0f, 0f, 0.5f, Space.Self);
			t.transform.Rotate(0f, 0f, angles[idx]);
			angles.RemoveAt(idx);

			t.color = whiteZero;
			t.gameObject.SetActive(true);
			subshines[i] = t;
		}



		var clrSource = inMat ? inMat.color : Color.white;

		var time = 0f;
		while (time <= 1)
		{
			// Power 0.2 front-loads the swelling: at time 0.03 it already reaches about half of
			// the final growth of (0.2, 0.4, 0.2).
			Trans3D.localScale = Vector3.one + new Vector3(0.2f, 0.4f, 0.2f) * Mathf.Pow(time, 0.2f);

			if(inMat != null)
			inMat.color = Color.Lerp(clrSource, Color.white, time);

			for (var i = subshines.Length - 1; i >= 0; i--)
			{
				// Ray i starts at time i / 4 and reaches full alpha at (i + 1) / 4, after which
				// growth slows to a tenth: for i = 1 at time 1, val = 3 becomes 1 + 2 * 0.1 = 1.2.
				// Color.Lerp clamps, so rays with negative val stay transparent.
				var val = time * (subshines.Length + 1) - i;
				val = Mathf.Min(1, val) + (Mathf.Max(val, 1) - 1) * 0.1f;
				subshines[i].color = Color.Lerp(whiteZero, Color.white, val);
				// Width grows with val while height shrinks from a tall sliver of 15 at val 0 to 3
				// at val 1.
				subshines[i].transform.localScale = new Vector3(2f * val, 3f / (Mathf.Min(1, val) * 0.8f + 0.2f), 1);
			}

			time += Time.deltaTime * 1f;
			yield return null;
		}

		for (var i = subshines.Length - 1; i >= 0; i--)
			Destroy(subshines[i].gameObject);

		Trans.localScale = Vector3.one;

		// Each part is detached into world space with sorting reset to 0, so it no longer renders
		// inside the tent's sorting group.
		foreach (var part in Parts)
		{
			part.SetParent(null, true);
			foreach (var r in part.GetComponentsInChildren<Renderer>())
				r.sortingOrder = 0;
			foreach (var r in part.GetComponentsInChildren<UnityEngine.Rendering.SortingGroup>())
				r.sortingOrder = 0;
			var tpart = part.GetComponent<ITentPart>();
			if (tpart == null)
			{
				var particle = part.gameObject.AddComponent<ObjectParticle>();
				particle.Life = Random.Range(1.3f, 2f);
				particle.AngleSpeed = Vector3.one.RandomXYZ(-270, 270);
				// Launches outward in proportion to the part's offset from the tent centre, plus
				// an upward kick of 9, under a downward gravity of 10.
				particle.Speed = 4 * (part.position - Trans.position) + Vector3.up * 9f;
				particle.Gravity = Vector3.down * 10f;
			}
			else
			{
				tpart.PlayDestroy(this);
			}
		}
		GameCamera.SetCameraShake(3000, true, 0.1f);

		transform.SetParent(null, true);
		// Build is invoked at the peak of the burst, while the parts are flying.
		owner.Build();

		if (Insides != null)
			Destroy(Insides.gameObject);

		var boomTrans = BoomEffect.transform;
		BoomEffect.gameObject.SetActive(true);

		Shine.gameObject.SetActive(true);

		foreach (var eff in DustEffects)
		{
			eff.gameObject.SetActive(true);
			eff.Play();
		}

		time = 1f;
		// The burst runs from time 1 to π, about 2.14 seconds.
		while (time <= Mathf.PI)
		{
			// Boom scale is log2(sqrt(time - 1) + 1) * 10, which is 0 at time 1 and 10 at time 2;
			// alpha 2 - (time - 1) * 2 stays at least 1 until time 1.5 and reaches 0 at time 2.
			boomTrans.localScale = Vector3.one * Mathf.Log(Mathf.Sqrt(time - 1) + 1, 2) * 10f;
			BoomEffect.color = new Color(1, 1, 1, 2 - (time - 1) * 2);

			// Shine scale follows sin(time) * 4: about 3.37 at the start, 4 at π/2 and 0 at π.
			shineTrans.localScale = Vector3.one * Mathf.Sin(time) * 4f;
			shineTrans.Rotate(new Vector3(0, 0, Time.deltaTime * random), Space.Self);
			time += Time.deltaTime;
			yield return null;
		}

		// Waits for the dust to finish before the tent destroys itself.
		yield return StartCoroutine(WaitForDust());

		Object.Destroy(gameObject);
	}
	private void Regenerate()
	{
		// Shine is detached first so that destroying the previous wrapper below does not take it
		// along; it is reparented to the new holder later.
		Shine.transform.SetParent(null, false);

		if (Trans != null)
			DestroyImmediate(Trans.gameObject);

		var holder = new GameObject("holder");

		Trans = holder.transform;
		Parts = new List<Transform>();
		// Needs Trans to be the new holder already, since the box is parented to Trans.
		Insides = MakeInsides();

		// Panels per edge are half the edge length rounded down, capped by the edge-to-height
		// ratio, and at least 1. For size (4, 1, 3), midX = min(2, 4) = 2 panels of width 2 and
		// midZ = min(1, 3) = 1 panel of width 3.
		var midX = Mathf.Max(1, Mathf.Min(Mathf.FloorToInt(Size.x / 2f), Mathf.RoundToInt(Size.x / Size.y)));
		var midZ = Mathf.Max(1, Mathf.Min(Mathf.FloorToInt(Size.z / 2f), Mathf.RoundToInt(Size.z / Size.y)));
		var ax = this.Size.x / midX;
		var az = this.Size.z / midZ;
		// Overlay panels on both edges are stretched vertically by the wider panel width, 3 in
		// that example.
		var sideMax = Mathf.Max(ax, az);
		for (var i = 0; i < midX; i++)
		{
			// Along the X edge, the base sprite sits at order 1 with the overlay drawn above it at
			// order 2.
			MakeSideRight(i * ax, 0, TentSide, ax, 1);
			var side = MakeSideRight(i * ax, 0, TentSideOverlay, ax, 2);
			side.localScale = side.localScale.SetY(sideMax);
		}

		for (var i = 0; i < midZ; i++)
		{
			MakeSideLeft(0, i * az, TentSide, az, 1);
			var side = MakeSideLeft(0, i * az, TentSideOverlay, az, 2);
			side.localScale = side.localScale.SetY(sideMax);
		}

		MakeTop(TentUp, 3);

		// Pegs stand just outside three corners, with the front one drawn at order 21.
		var front = MakePart(MiddlePeg, -0.1f, -0.1f, 21);
		Billboard.ApplyBillboardRotation(front, Camera.main);
		var back = MakePart(SidePeg, Size.x + 0.1f, -0.1f);
		Billboard.ApplyBillboardRotation(back, Camera.main);
		var side1 = MakePart(SidePeg, -0.1f, Size.z + 0.1f);
		Billboard.ApplyBillboardRotation(side1, Camera.main, true, true, true);

		// Ribbons sit at orders 10 to 12 and are collected with the balloon sprites so
		// RibbonVisible can toggle and fade them as one set.
		var ribbonParts = new List<SpriteRenderer>();
		var r3 = MakePart(RibbonSide, Size.x * 0.5f, 0, 10);
		r3.Rotate(0, 0, 0);
		r3.localScale = new Vector3(1, size.y + 0.1f, 1);
		ribbonParts.Add(r3.GetComponent<SpriteRenderer>());

		r3 = MakePart(RibbonSide, 0, Size.z * 0.5f, 10);
		r3.Rotate(0, -90, 0);
		r3.localScale = new Vector3(1, size.y + 0.1f, 1);
		ribbonParts.Add(r3.GetComponent<SpriteRenderer>());

		r3 = MakePart(RibbonUp, Size.x * 0.5f, Size.z, 11);
		r3.Translate(0, size.y + 0.1f, 0);
		r3.Rotate(90, 180, 0);
		r3.localScale = new Vector3(-1, size.z * 0.5f, 1);
		ribbonParts.Add(r3.GetComponent<SpriteRenderer>());

		r3 = MakePart(RibbonUp, Size.x, Size.z * 0.5f, 11);
		r3.Translate(0, size.y + 0.1f, 0);
		r3.Rotate(-90, 90, 0);
		r3.localScale = new Vector3(-1, size.x * 0.5f, 1);
		ribbonParts.Add(r3.GetComponent<SpriteRenderer>());

		r3 = MakePart(RibbonMain, Size.x * 0.5f, Size.z * 0.5f, 12);
		r3.Translate(0, size.y + 0.15f, 0);
		r3.gameObject.AddComponent<Billboard>();
		ribbonParts.Add(r3.GetComponent<SpriteRenderer>());


		var b1 = MakePart(Instantiate(BalloonsPrfab) as GameObject, Size.x * 0.5f, -0.45f);
		Billboard.ApplyBillboardRotation(b1, Camera.main);
		b1.localScale = new Vector3(1f, 1f, 1);
		// A sorting order of 30 puts the balloons above every other generated part.
		b1.GetComponentInChildren<UnityEngine.Rendering.SortingGroup>(true).sortingOrder = 30;

		ribbonParts.AddRange(b1.GetComponentsInChildren<SpriteRenderer>(true));

		var b2 = MakePart(Instantiate(BalloonsPrfab) as GameObject, -0.45f, Size.z * 0.5f);
		Billboard.ApplyBillboardRotation(b2, Camera.main);
		b2.localScale = new Vector3(1f, 1f, 1);
		b2.GetComponentInChildren<UnityEngine.Rendering.SortingGroup>(true).sortingOrder = 30;

		ribbonParts.AddRange(b2.GetComponentsInChildren<SpriteRenderer>(true));

		RibbonParts = ribbonParts.ToArray();

		Shine.transform.SetParent(Trans, false);

		// Offsets the holder by half the footprint so the tent is centred on this object's
		// position.
		Trans.localPosition = (transform.position + new Vector3(-size.x * 0.5f, 0, -size.z * 0.5f));
		var ch = new GameObject("BBoard");
		ch.AddComponent<Billboard>();
		ch.transform.SetParent(transform, false);
		ch.transform.localPosition = Vector3.zero;

		// worldPositionStays keeps that centring offset when the holder moves under the billboard
		// wrapper.
		Trans.SetParent(ch.transform, true);

		ch.transform.localScale = new Vector3(1f, 1f, 1);
		ch.AddComponent<UnityEngine.Rendering.SortingGroup>();
		// From here on Trans is the wrapper and Trans3D the holder, so any later MakePart call
		// would hang its part from the wrapper.
		Trans3D = Trans;
		Trans = ch.transform;
		Shine.transform.position = Trans.position;


		foreach (var eff in DustEffects)
			eff.transform.localScale = new Vector3(Size.x, Size.z, 1f);
		// Ribbons stay visible in the editor but start hidden in play mode, where the setter also
		// stops the ribbon and idle coroutines.
		RibbonVisible = !Application.isPlaying;
	}

	/// <summary>
	/// Parameter _y is the Z coordinate on the ground plane; every part is parented to Trans and
	/// registered in Parts.
	/// </summary>
	private Transform MakePart(Sprite _sprite, float _x, float _y, int _order = 0)
	{
		var go = new GameObject("part");
		var sr = go.AddComponent<SpriteRenderer>();
		sr.sprite = _sprite;
		sr.material = Materials.Get(MaterialType.Sprite);
		sr.sortingOrder = _order;

		return MakePart(go, _x, _y);
	}

	private Transform MakePart(GameObject _object, float _x, float _y)
	{
		var trans = _object.transform;
		trans.SetParent(Trans, false);
		trans.localPosition = new Vector3(_x, 0, _y);
		Parts.Add(trans);

		return trans;
	}

	private Transform MakeSideLeft(float _x, float _y, Sprite _image, float _scale = 1f, int _order = 0)
	{
		var part = MakePart(_image, _x, _y, _order);

		// Shifts in local space up to roof height and half a panel along Z. Choose with a single
		// value always returns it, giving a fixed 90-degree turn.
		part.Translate(0f, size.y, 0.5f * _scale);
		part.Rotate(0, this.Choose(90f), 0);

		_scale *= sideScale;
		// sideScale widens or narrows the panels but not their spacing, which still uses the
		// unscaled width.
		part.localScale = new Vector3(_scale, size.y, _scale);

		return part;
	}

	private Transform MakeSideRight(float _x, float _y, Sprite _image, float _scale = 1f, int _order = 0)
	{
		var part = MakePart(_image, _x, _y, _order);

		// Same layout as MakeSideLeft, but shifted half a panel along X and turned 180 degrees.
		part.Translate(0.5f * _scale, size.y, 0f);
		part.Rotate(0, this.Choose(180f), 0);

		_scale *= sideScale;
		part.localScale = new Vector3(_scale, size.y, _scale);

		return part;
	}

	private Transform MakeTop(Sprite _image, int _order = 0)
	{
		// Centred over the footprint at roof height, laid flat and stretched to cover it.
		var part = MakePart(_image, size.x * 0.5f, Size.z * 0.5f, _order);

		part.Translate(0f, size.y, 0f);
		part.Rotate(90, 0, 0);
		part.localScale = new Vector3(Size.x, Size.z, 1f);
		return part;
	}

	private void MakeBottom(int _order = 0)
	{
		// Shadow sprite at the near corner, lifted 0.05, laid flat and scaled by Size.
		var part = MakePart(TentShadow, 0, 0, _order);

		part.Translate(0, 0.05f, 0);
		part.Rotate(90, 0, 0);
		part.localScale = Size;
	}

	private Transform MakeInsides(int _order = 0)
	{
		if (ShadowBox == null)
			return null;

		var box = Instantiate(ShadowBox) as GameObject;
		var ren = box.GetComponent<Renderer>();
		if (ren != null)
			ren.sortingOrder = _order;

		var t = box.transform;
		t.SetParent(Trans, false);

		// The box sits just past the footprint centre and slightly smaller than it: for size (2,
		// 1, 2) it goes to (1.04, 0.52, 1.04) with scale (1.8, 0.7, 1.8).
		t.localPosition = size * 0.52f;
		t.localScale = size * 0.95f - new Vector3(0.1f, 0.25f, 0.1f);

		return t;
	}

	private T Choose<T>(params T[] _values)
	{
		// Integer Random.Range excludes its upper bound, so every index is equally likely.
		var idx = Random.Range(0, _values.Length);
		return _values[idx];
	}
	#endregion

	#endregion
}
