/*
 * Drives a car from its parking spot to a target and back, tied to an EntityBoard whose reward
 * state and required level decide when it may leave. Send first plays a reverse-out manoeuvre,
 * optionally along a Bezier path, and then asks the Seeker for a route to the target, which
 * SendComplete hands to the base vehicle. PathBegin and PathDone bracket every leg. A flag keeps
 * PathBegin from running twice per leg. PathDone either starts the trip home or, once home, makes
 * the car available and fires OnReturn. OnMove turns frame-to-frame motion into drift-like body
 * rotation, front-wheel angles and wheel dust.
 */
using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tools;
using Pathfinding;
using UnityEngine;
using UnityEngine.EventSystems;

public class Car3D : Vehicle, IEntityView, IClickable
{
    [SerializeField]
    protected ParticleSystem RewardEffect;
    /// <summary>
    /// Before each use its first node is moved to the car's current position, so the manoeuvre
    /// always starts where the car stands.
    /// </summary>
    [SerializeField]
    protected BezierPath reverseDriveAnimationPath;

    public EntityModeSwitcher Modes;
    public Animator Anims;
    public Transform[] FrontWheels;
    public ParticleSystem[] WheelParticles;
    public Renderer[] Renderers;

    public float defaultSpeed = 5f;
    public float speedUpSpeed = 10f;

    /// <summary>
    /// Backing field; assign through Port so the reward subscription stays in step.
    /// </summary>
    private EntityBoard port;

    private Seeker seeker;
    private Vector3 StartPosition;

    /// <summary>
    /// Set by the first PathBegin of a leg, so any further PathBegin call does nothing until
    /// PathDone clears it. DoReverseDrive calls PathBegin(null) early, well before the route
    /// exists.
    /// </summary>
    private bool pathBeginCalled;

    /// <summary>
    /// Only read by OnDrawGizmosSelected.
    /// </summary>
    private Vehicle.PathData activePath;

    /// <summary>
    /// Handle to the pending DisableParticles timeout, kept so a new trip can cancel it.
    /// </summary>
    private Coroutine paticleDisableRoutine;

    /// <summary>
    /// Moves the OnCollectReward subscription from the old board to the new one. Assigning null, as
    /// OnDestroy does, only unsubscribes.
    /// </summary>
    protected EntityBoard Port
    {
        get { return port; }
        set
        {
            if (port != null)
            {
                port.OnCollectReward -= OnTakeReward;
            }
            port = value;
            if (value != null)
            {
                value.OnCollectReward += OnTakeReward;
            }
        }
    }

    public override bool unlocked
    {
        // Needs a board and a player level at or above RequiredLevel. For example, RequiredLevel 5
        // at level 4 gives false.
        get { return Port != null && !(Port.RequiredLevel > Player.Current.level); }
    }

    protected override void Awake()
    {
        // Sorting order 1 is the parked value; PathBegin lowers it to 0 while driving and PathDone
        // restores it.
        for (var i = Renderers.Length - 1; i >= 0; --i)
        {
            Renderers[i].sortingOrder = 1;
        }
        // Captured before base.Awake as the destination of every trip home.
        StartPosition = transform.position;
        base.Awake();
        seeker = GetComponent<Seeker>() ?? gameObject.AddComponent<Seeker>();
        Player.OnAfterLoaded += PlayerOnOnAfterLoaded;
        // Wheel particles start hidden and are only shown by StartPathPrepareRoutine.
        DisableParticles();
    }

    public void Init(EntityBase _base, EntityData _data)
    {
        Port = _base as EntityBoard;
    }

    public void PlayRewardEffect()
    {
        RewardEffect.Play();
    }

    public void StopRewardEffect()
    {
        RewardEffect.Stop();
    }

    protected void OnDestroy()
    {
        Port = null;
        Player.OnAfterLoaded -= PlayerOnOnAfterLoaded;
    }

    private void PlayerOnOnAfterLoaded(Player player, bool b)
    {
        // Re-runs Start after a load, which repeats base setup and stops the reward effect again.
        if (b)
        {
            Start();
        }
    }

    protected override void Start()
    {
        base.Start();
        RewardEffect.Stop();
    }

    /// <summary>
    /// Snaps to the first node of pathFirst and calls PathDone directly with IsGoingBack false, so
    /// the car settles as if it had just arrived home: available, collider on, OnReturn fired.
    /// </summary>
    public override void PlayFirstAppearance()
    {
        transform.position = pathFirst[0];
        transform.rotation = pathFirst.nodes[0].rotation;
        IsGoingBack = false;
        PathDone(null);
    }

    public void OnTap()
    {
        if (!Player.Active.IsCurrent() || Port == null)
        {
            return;
        }
        if (!available || !unlocked)
        {
            return;
        }
        var data = Port.GetData<ComponentMapObjectData>();
        // The selection runs with FocusOnTap switched off, and the stored setting is put back
        // afterwards.
        var fot = data.FocusOnTap;
        data.FocusOnTap = false;
        data.OnObjectSelect();
        data.FocusOnTap = fot;
    }

    /// <summary>
    /// Starts from the first node of path at speedUpSpeed. ReturnTime is set to -1 after Summon so
    /// it reads as unset; SendComplete only computes a return time when it is negative.
    /// </summary>
    public void SpeedUp(Vehicle.EventHandler onReturn = null)
    {
        speed = speedUpSpeed;
        gameObject.transform.position = path.nodes[0].position;
        Summon(onReturn, 0);
        ReturnTime = -1;
    }

    private void OnTakeReward(bool _didTake)
    {
        // Only an actual collection returns the car to its idle animation and mode 0.
        if (!_didTake)
        {
            return;
        }
        Anims.CrossFadeInFixedTime("Stay", 0.2f);
        Modes.Mode = 0;
    }

    public override void Send(Vector3 _target, Vehicle.EventHandler _onReturn = null)
    {
        if (!available || !unlocked)
        {
            return;
        }
        AddReturnOnce(_onReturn);
        // Cancels any reverse manoeuvre already running before starting a new one.
        StopAllCoroutines();
        StartCoroutine(DoReverseDrive(_target));
    }

    private IEnumerator DoReverseDrive(Vector3 _target)
    {
        IsGoingBack = true;

        // Switches to the moving look and sets the guard flag. The frame yield lets
        // Anims.Play("Load") take effect before its state is read.
        PathBegin(null);
        yield return null;

        AudioController.Play("car_engine", transform);
        // StopSound removes itself from onReturn the first time it runs.
        onReturn += StopSound;

        var st = Anims.GetCurrentAnimatorStateInfo(0);
        // Waits out the rest of the current animator state. For example, length 2 s at
        // normalizedTime 0.25 waits 1.5 s.
        yield return new WaitForSeconds((1 - st.normalizedTime) * st.length);

        // Seeds the smoothing vectors pointing backwards, so OnMove starts from rear-facing
        // motion.
        lookVector = -transform.forward;
        speedVector = lookVector * 0.1f;

        if (reverseDriveAnimationPath != null)
        {
            var trans = transform;
            reverseDriveAnimationPath.nodes[0].position = trans.position;
            
            var data = new PathData(reverseDriveAnimationPath.nodes);
            // Duration is half the path length, i.e. 2 units per second; timestep turns delta time
            // into normalized progress. For example, length 6 gives 3 s and a timestep of 1/3.
            var time = data.Length/2f;
            var pos = 0f;
            var timestep = 1f/time;
            var numSections = data.Path.Length;
            
            // OnMove aims the body along its motion and then applies this 180° yaw, so the car
            // faces away from where it moves and appears to reverse.
            lookVectorOffset = new Vector3(0f, 180f, 0f);
            
            while (pos < 1)
            {
                var prev = trans.position;
                var posEased = Easing.easeInOutSine(0f, 1f, pos);
                var pnt = iTween.Interp(data.Path, posEased);

                // Section index and fraction within it. For example, 4 sections at posEased 0.6
                // gives 2.4, so target is 2 and u is 0.4; posEased 1 clamps target to 3 with u 1.
                var target = Mathf.Min(Mathf.FloorToInt(posEased*numSections), numSections - 1);
                var u = posEased*numSections - target;

                trans.position = Vector3.Lerp(trans.position, pnt, 0.9f);

                OnMove(trans, prev, pnt, Vehicle.Interp(data.Rotation[target], data.Rotation.GetClamped(target + 1), u));

                pos += Time.deltaTime*timestep;

                yield return null;
            }

            lookVectorOffset = Vector3.zero;
        }
        
        // The route to the real target is only requested once the manoeuvre ends; SendComplete
        // receives it.
        seeker.StartPath(transform.position, _target, SendComplete, 2);
    }

    private void SendComplete(Path _path)
    {
        // On a failed search the error is logged and the car stays where the manoeuvre left it.
        if (_path.error)
        {
            Debug.LogError(_path.errorLog);
            return;
        }
        var data = new Vehicle.PathData(_path.vectorPath.ToArray(), true);
        // Keeps a ReturnTime that is already set; only an unset (negative) value is computed.
        if (ReturnTime < 0)
        {
            ReturnTime = Clocks.time + TimeInWay(data.Length, 2);
        }
        // The route is the outgoing leg; PathDone uses IsGoingBack to start the trip home
        // afterwards.
        IsGoingBack = true;
        IsPathReversed = false;
        Set(data, false);
    }

    protected override void PathBegin(Vehicle.PathData _data)
    {
        if (pathBeginCalled)
        {
            return;
        }
        pathBeginCalled = true;
        for (var i = Renderers.Length - 1; i >= 0; --i)
        {
            Renderers[i].sortingOrder = 0;
        }
        if (IsGoingBack)
        {
            AudioController.Play("box", transform);
        }
        Anims.Play("Load");
        // Mode 1 while heading out; otherwise 2 when rewards are waiting, else 0.
        Modes.Mode = IsGoingBack ? 1 : Port.GotRewards ? 2 : 0;
        // Clears steering and wheel angles so nothing left over from the previous leg carries into
        // this one.
        speedVector = Vector3.zero;
        lookVectorOffset = Vector3.zero;
        for (var i = FrontWheels.Length - 1; i >= 0; --i)
        {
            FrontWheels[i].localRotation = Quaternion.identity;
        }
        ToggleWiggle(false);
        ToggleTilt(false);

        activePath = _data;

        base.PathBegin(null);
    }

    protected override void PathDone(Vehicle.PathData _data)
    {
        pathBeginCalled = false;
        activePath = null;
        for (var i = Renderers.Length - 1; i >= 0; --i)
        {
            Renderers[i].sortingOrder = 1;
        }
        Modes.Mode = Port.GotRewards ? 2 : 0;
        Anims.CrossFadeInFixedTime(IsGoingBack ? "Move" : Port.GotRewards ? "Ready" : "Stay", 0.1f);
        // Only on arriving home: emitters stop, and their objects are hidden 5 s later so live
        // particles can finish.
        if (!IsGoingBack)
        {
            foreach (var wp in WheelParticles)
            {
                wp.Stop();
            }
            this.StopCoroutine(ref paticleDisableRoutine);
            paticleDisableRoutine = this.CallTimeout(DisableParticles, 5f);
        }
        available = !IsGoingBack;
        if (!available)
        {
            IsGoingBack = false;
            IsPathReversed = false;
            // After pathBack, pathFwd follows. Any other outgoing leg instead searches a route to
            // StartPosition. Because IsGoingBack is now false, the next PathDone counts as
            // arriving home.
            if (_data == pathBack)
            {
                Set(pathFwd, false);
            }
            else
            {
                seeker.StartPath(transform.position, StartPosition, DoneComplete, 2);
            }
        }
        else
        {
            // Home: OnReturn fires and the collider is re-enabled so the car can be tapped again.
            OnReturn();
            collider.enabled = true;
        }
    }

    private void DisableParticles()
    {
        foreach (var p in WheelParticles)
        {
            p.gameObject.SetActive(false);
        }
        paticleDisableRoutine = null;
    }

    private void DoneComplete(Path _path)
    {
        if (_path.error)
        {
            Debug.LogError(_path.errorLog);
            return;
        }
        
        Set(new PathData(_path.vectorPath.ToArray(), true), false);
    }

    protected override IEnumerator StartPathPrepareRoutine(PathData _data)
    {
        // A new trip cancels the pending hide and shows the wheel particles again.
        this.StopCoroutine(ref paticleDisableRoutine);
        foreach (var p in WheelParticles)
        {
            p.gameObject.SetActive(true);
            p.Play();
        }
        // Relays each value the base routine yields, then points the smoothing vectors forward for
        // normal driving.
        var parent = base.StartPathPrepareRoutine(_data);
        do
        {
            yield return parent.Current;
        } while (parent.MoveNext());
        lookVector = transform.forward; 
        speedVector = lookVector * 0.1f;
    }

    private void StopSound()
    {
        // One-shot: unsubscribes so the engine stop and beep run once per trip.
        onReturn -= StopSound;
        AudioController.Stop("car_engine", 1);
        AudioController.Play("beep", transform, 1, 1, 0);
    }

    /// <summary>
    /// Smoothed per-frame displacement; it lags the real motion and drives the drift effect.
    /// </summary>
    private Vector3 speedVector;

    private Vector3 lookVector;

    private Vector3 lookVectorOffset = Vector3.zero;

    /// <summary>
    /// ortho is the horizontal perpendicular to the motion. speedVector eases 5% toward the
    /// displacement each frame, and the heading is pushed against the sideways part of that lagging
    /// vector, so the body swings out on curves. The wheels aim along speedVector with its sideways
    /// part halved.
    /// </summary>
    protected override void OnMove(Transform _trans, Vector3 _positionPrevious, Vector3 _positionCurrent, Quaternion _nodeRotation)
    {
        var diff = _positionCurrent - _positionPrevious;
        var diffN = diff.normalized;

        var ortho = new Vector3(diffN.z, 0, -diffN.x);

        speedVector = Vector3.Lerp(speedVector, diff, 0.05f);
        lookVector = Vector3.Lerp(lookVector, diffN - ortho * (Vector3.Dot(ortho, speedVector) * 2f), 0.35f);
        
        var rn = Quaternion.LookRotation(speedVector - ortho * (Vector3.Dot(ortho, speedVector)));
        
        for (var i = FrontWheels.Length - 1; i >= 0; --i)
        {
            var w = FrontWheels[i];
            w.rotation = rn;
            w.Rotate(lookVectorOffset.x, 90f + lookVectorOffset.y, lookVectorOffset.z);
        }

        // Emission is 25 scaled by the distance per frame relative to speed, capped at 1. For
        // example, speed 5 and 0.05 units per frame give 60*0.05/5 = 0.6, so 15.
        var emissRate = 25f * Mathf.Min(1, 60 * diff.magnitude / speed);
        for (var i = WheelParticles.Length - 1; i >= 0; --i)
        {
            var p = WheelParticles[i];
            p.emissionRate = emissRate;
        }

        _trans.localRotation = Quaternion.LookRotation(lookVector, Vector3.up);
        
        // Used during the reverse manoeuvre to flip the body 180°.
        if (lookVectorOffset != Vector3.zero)
        {
            _trans.Rotate(lookVectorOffset);
        }
    }

    protected override bool UseOrientPath()
    {
        return true;
    }

    /// <summary>
    /// Draws the active path in white, a sphere at the car and a post at the path's last point.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (activePath == null)
        {
            return;
        }

        Gizmos.color = Color.white;
        var p = activePath.Path;
        for (var i = 0; i < p.Length - 1; i++)
        {
            Gizmos.DrawLine(p[i], p[i + 1]);
        }
        
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(transform.position, 0.1f);
        Gizmos.DrawCube(p[Mathf.Max(p.Length - 1, 0)], new Vector3(0.1f, 1f, 0.1f));
    }
}
