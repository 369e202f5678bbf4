/*
 * Town unit that walks either by the base Unit movement or through a NavAgent, and shares a static
 * list of units for local avoidance. Awake connects the agent's move and stop callbacks to RVO
 * movement, the appearance and the unit's onMove/onStop. onStopOnce holds a one-shot continuation
 * that the next OnStop runs; StopWalking and OnDisable clear it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(NavAgent))]
public class TownUnit : Unit {
    /// <summary>
    /// Holds every enabled TownUnit that is included in avoidance; GetOthers returns this list.
    /// </summary>
    private static readonly List<Unit> Units = new List<Unit>();

    private NavAgent navAgent;
    public bool MoveAroundWithNavigator;
    public bool IncludeInAvoidanceList = true;

    private Action onStopOnce;
    private Vector3? cachedPosition = null;

	protected override void Awake() {
	    if (!IncludeInAvoidanceList) {
	        UseRVO = false;
	    }
        base.Awake();

        if (appearance == null && appearancePrefab != null) {
            SetupAppearance();
        }

        OnStop += _e => {
            IsMoving = false;

            if (onStopOnce != null) {
                // The field is cleared before the call, so the continuation can set a new
                // onStopOnce without it being wiped.
                Action doLocal = onStopOnce;
                onStopOnce = null;
                doLocal();
            }

        };
        OnMove += (_e, position) => {
            IsMoving = true;
            if(appearance != null) appearance.OnMove(position, 1);
        };
        // Local value shared by the stop and move callbacks; it measures how long avoidance has
        // kept getting in the way.
        float navAgentRVO = 0;
        navAgent = GetComponent<NavAgent>();
        navAgent.onStop = () => {
            if (RVO != null) {
                navAgentRVO = 0;
                RVO.locked = true;
                RVO.Move(Vector3.zero);
            }
            if (appearance != null)
                appearance.OnStop();

            onStop.Execute(this);
        };
        navAgent.onMove += _pos => {
            MoveVector = _pos - Trans.position;
            var dist = MoveVector.magnitude;
            // The check stops a unit that is already at _pos from dividing by zero.
            if (dist > 0)
                MoveVector /= dist;
            if (RVO == null) {
                Trans.position = Vector3.MoveTowards(Trans.position, _pos, Time.deltaTime * Speed);
            }
            else {
                RVO.locked = false;
                // The speed eases off near the waypoint: at distance 0.1 it is 0.6, and it is
                // capped at Speed.
                RVO.Move(MoveVector * Mathf.Min(0.1f + dist * 5, Speed));
                if (DoLocalAvoidance().HasValue) {
                    // Grows by 0.2 per second while avoidance returns a value, so about five
                    // seconds of blocking stops the agent. After a random delay of 1 to 3 s, the
                    // saved path and continuation are restored and the same path is resumed.
                    navAgentRVO += Time.deltaTime * 0.2f;
                    if (navAgentRVO >= 1) {
                        var path = navAgent.CurrentPath;
                        var currentOnStop = onStopOnce;
                        // Cleared so that this stop does not run the pending continuation too
                        // early.
                        onStopOnce = null;
                        navAgent.Stop();

                        this.CallTimeout(() => {
                            onStopOnce = currentOnStop;
                            navAgent.MoveToPoint(path);
                        }, UnityEngine.Random.Range(1f, 3f));
                    }
                }
                else
                    navAgentRVO = 0;
            }

            onMove.Execute(this, _pos);
        };
    }

	public override bool Move(Vector3 _point)
	{
	    if (!MoveAroundWithNavigator)
	        return base.Move(_point);

        StopWalking();
		IsMoving = true;
		return navAgent.MoveToPoint(_point);
	}

	public override bool Move(params Vector3[] _point)
	{
	    if (!MoveAroundWithNavigator)
	        return base.Move(_point);
        
        StopWalking();
		IsMoving = true;
		return navAgent.MoveToPoint(_point);
	}

	public void Stop()
	{
	    StopWalking();
        
        if(navAgent.IsMoving()) {
		    navAgent.Stop();
        }
        else if(IsMoving) {
		    onStop.Execute(this);
            
		}
	}

	public override void StopWalking()
	{
	    onStopOnce = null;
		navAgent.Stop();
		base.StopWalking();
	}

    #region Avoidance

    public event Action OnEnabled;
    private void OnEnable() {
        if(IncludeInAvoidanceList)
            Units.Add(this);
        OnEnabled.Execute();
        if (RVO != null && RVO.enabled) {
            RVO.Teleport(Trans.position);
        }
    }
    protected override void OnDisable() {
        // Drops any pending continuation, so a later stop cannot start a path walk for a disabled
        // unit.
        onStopOnce = null;
        base.OnDisable();
        if (IncludeInAvoidanceList) {
            Units.Remove(this);
        }
    }
    protected override List<Unit> GetOthers() {
        return Units;
    }

    protected override float GetHalfSize() {
        return 1;
    }

    #endregion

    public override void Move(BezierPath _path) {
        // Puts the navigator flag back to its value from before the call, whatever
        // base.Move(BezierPath) does with it.
        var tempBool = MoveAroundWithNavigator;
        base.Move(_path);
        MoveAroundWithNavigator = tempBool;
    }

    public override void MoveAround(UnitPath _pathData, UnitPathPosition _firstPoint = null) {
        // An empty path with no first point leaves the unit stopped but marked as moving. With a
        // first point, the unit just walks there.
        if (_pathData == null || _pathData.IsEmtpy()) {
            if (_firstPoint == null) {
                StopWalking();
                IsMoving = true;
                return;
            }

            Move(_firstPoint.GetRandomPoint(false));
            return;
        }
        StopWalking();
        IsMoving = true;

        onStopOnce = () => {
            base.MoveAround(_pathData, _firstPoint);
        };

        // Walks to the first point, or to a random point near the nearest path position, and the
        // continuation starts the base path walk on arrival. If the agent refuses the move, the
        // base walk starts at once.
        if (!navAgent.MoveToPoint(_firstPoint != null ? _firstPoint.GetRandomPoint(false) : _pathData.GetNearest(Trans.position).GetRandomPoint(false))) {
            onStopOnce = null;
            base.MoveAround(_pathData, _firstPoint);
        }
    }

    protected override void MoveStep(Transform _trans, Vector3 _destination, float _speed) {
        // The base stepping is skipped while the agent is moving the unit.
        if (!navAgent.IsMoving())
            base.MoveStep(_trans, _destination, _speed);
    }

    protected override void MoveStart(Vector3 _destination) {
        if (MoveAroundWithNavigator)
            navAgent.MoveToPoint(_destination);
        onMove.Execute(this, _destination);
    }

    protected override void MoveStop() {
        base.MoveStop();
        if(navAgent.IsMoving())
            navAgent.Stop();
    }
}
