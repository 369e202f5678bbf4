/*
 * Yard animal unit with RVO switched off. On Start it begins wandering by itself, and on a tap it
 * pauses for two seconds with a squash-and-stretch scale bounce. Its size, speed and avoidance
 * neighbours come from the animal entity behind View and that entity's yard.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Mimenia.SDK;

public class YardUnit : Unit {
	public GameObject AutomaticWalkTarget;
    protected new Collider collider;

	private MapObject view;

	protected override void Awake() {
		UseRVO = false;
		base.Awake();
		collider = GetComponent<Collider>();

	    if (appearance == null && appearancePrefab != null) {
	        SetupAppearance();
	    }
	}

	private void Start() {
		view = GetComponentInParent<MapObject>();

		// The walk target is tried first as a path, then as a map object's collider, then as a
		// plain BoxCollider. If it is none of these, the unit does not move.
		if (AutomaticWalkTarget) {
			UnitPathMono unitPath = AutomaticWalkTarget.GetComponent<UnitPathMono>();
			if (unitPath != null) {
				MoveAround(unitPath.Path);
			}
			else {
				MapObject mapObject = AutomaticWalkTarget.GetComponent<MapObject>();
				BoxCollider collider;
				if (mapObject == null) {
					collider = AutomaticWalkTarget.GetComponent<BoxCollider>();
					if (collider == null)
						return;
				}
				else {
					collider = mapObject.Collider;
				}

				MoveAroundGlobal(collider.GetPoint(), collider.size.xz());
			}
		}
	}

	public void OnTap() {
		Pause(2f);

		appearance.OnPause();
		TweenScaleMulti.Begin(appearance.ScalingNode.gameObject, 0.3f, Vector3.one, Vector3.one, new Vector3(1.1f, 0.8f, 1.1f), new Vector3(0.95f, 1.1f, 0.95f), Vector3.one);

		if (view != null)
			view.OnTap();
	}

	public void Set(Vector3 yardCenter, float yardWidth, float yardHeight) {
	}

	protected override float GetHalfSize() {
		float size = 0.5f;
		if (View != null)
			size = View.Entity.EntityData.GetValue<float>("size", size);
		// The configured size is a full width and is halved here: size 2 gives 1, and with no View
		// the result is 0.25.
		return size * 0.5f;
	}

	protected override float GetSpeed() {
		float speed = 1;
		if (View != null)
			speed = View.Entity.EntityData.GetValue<float>("speed", Speed);
		// With no View this returns Speed; with a "speed" value k it returns k × Speed.
		return speed * Speed;
	}

	protected override List<Unit> GetOthers() {
		var yard = ((EntityAnimal)View.Entity).Yard;
		// A new list is built from the yard's animals on every call.
		var list = new List<Unit>(yard.Units.Count);
		foreach (var entityAnimal in yard.Units) {
		    list.Add(entityAnimal.unit);
		}
        return list;
	}
}
