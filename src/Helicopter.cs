/*
 * Flies a helicopter along its vehicle path, with propellers spun by a coroutine whose speed
 * follows a 0–1 tweener. PathBegin tilts the body, spins the propellers up and starts delayed
 * audio. When IsGoingBack is set, StartPathPrepareRoutine holds departure until the propellers
 * reach set speeds; otherwise it jumps them to 0.9 and proceeds. PathDone winds everything down,
 * and only when not going back does it make the helicopter available and call the base. Static
 * Loaded and OnLoaded announce to other code that a helicopter has woken.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

public class Helicopter : Vehicle, IClickable
{
    [SerializeField]
    [Header ("Propeller")]
    private PropellerInfo[] propellers;
    [SerializeField]
    private ParticleSystem[] propellersParticles;

    private FloatLinearTweener propellerSpeedTweener;

    public float defaultSpeed = 5f;
    public float speedUpSpeed = 10f;
    
    /// <summary>
    /// Invoked on every Awake; Loaded stays true from the first one.
    /// </summary>
    public static System.Action OnLoaded;

    public static bool Loaded
    {
        get;
        private set;
    }

    protected override void Awake()
    {
        base.Awake();
        Loaded = true;
        if (OnLoaded != null)
        {
            OnLoaded.Execute();
        }
    }

    /// <summary>
    /// Does not call base.Start; it only snaps to the first path point when a path exists.
    /// </summary>
    protected override void Start()
    {
        if (path != null)
        {
            transform.position = path[0];
        }
    }

    protected override void PathDone(Vehicle.PathData _data)
    {
        // Restores normal speed, so a SpeedUp lasts a single flight.
        speed = defaultSpeed;
        ToggleTilt(false);
        TogglePropeller(false);
        TogglePropellerEffect(false);
        ToggleWiggle(false);
        // When IsGoingBack is set, base.PathDone is skipped and the helicopter stays unavailable.
        available = !IsGoingBack;
        if (available)
        {
            base.PathDone(_data);
        }
        
        StopCoroutine(PlayAudio());
        AudioController.Stop("helicopter");
    }

    protected override void PathBegin(Vehicle.PathData _data)
    {
        base.PathBegin(_data);
        ToggleTilt(true);
        ToggleWiggle(false);
        TogglePropeller(true);
        
        StopCoroutine(PlayAudio());
        // Return flights start their audio after 2 s, other flights after 4 s, before PlayAudio's
        // speed scaling.
        StartCoroutine(IsGoingBack 
            ? PlayAudio(18f, 2f)
            : PlayAudio(20f, 4f));
    }

    private IEnumerator PlayAudio(float length = 10f, float delay = 0f)
    {
        // Scales the delay by how much faster than default the flight is. For example, speed 10
        // against default 5 turns a 4 s delay into 2 s.
        var mlt = defaultSpeed / speed;
        AudioController.Stop("helicopter");
        AudioController.Play("helicopter", transform, 0.8f, delay * mlt, 0f);
        yield return null;
    }

    protected override void OnMove(Transform _trans, Vector3 _positionPrevious, Vector3 _positionCurrent, Quaternion _nodeRotation)
    {
        // Eases toward the node's rotation at 3 per second, or 10 at speedUpSpeed and above; a
        // reversed path adds a 180° yaw.
        _trans.rotation = Quaternion.LerpUnclamped(_trans.rotation, _nodeRotation, (speed < speedUpSpeed ? 3f : 10f) * Time.deltaTime);
        
        if (IsPathReversed)
        {
            _trans.Rotate(0, 180, 0);
        }
    }

    protected override void PathDone(Transform _trans, Vector3 _positionPrevious, Vector3 _positionCurrent, Quaternion _nodeRotation)
    {
        // Final pose snaps exactly to the node rotation instead of easing.
        _trans.rotation = _nodeRotation;
        
        if (IsPathReversed)
        {
            _trans.Rotate(0, 180, 0);
        }
    }

    public void SpeedUp(EventHandler onReturn = null, float _customSpeed = -1f)
    {
        // The callback is chained onto onReturn.
        onReturnOnce = onReturn;
        if (onReturnOnce != null)
        {
            this.onReturn += onReturnOnce;
        }
        available = false;
        transform.position = path[path.count - 8];
        IsGoingBack = false;
        speed = _customSpeed > 0 ? _customSpeed : speedUpSpeed;
        var nodes = new List<Transform>();
        nodes.AddRange(path.nodes);
        // Drops nodes from the front until nodes.Length - 14 remain. For example, 30 nodes leave
        // the last 16.
        while (nodes.Count > path.nodes.Length - 14)
        {
            nodes.RemoveAt(0);
        }
        Set(new PathData(nodes.ToArray()), false);
        ReturnTime = -1;
    }

    public event Action OnTapAction;

    public void OnTap()
    {
        OnTapAction.Execute();
    }

    private void SetupTweener()
    {
        // Creates the tweener on first use and reuses it after that.
        if (propellerSpeedTweener == null)
        {
            propellerSpeedTweener = gameObject.AddComponent<FloatLinearTweener>();
        }
        propellerSpeedTweener.Set(0, 0, 1, 0.5f, 0.3f, null, (direction) =>
        {
            // When the tweener's callback gets false, the propeller spin loop stops.
            if (!direction)
            {
                StopCoroutine("PropellerRoutine");
            }
        });
    }

    protected override IEnumerator StartPathPrepareRoutine(PathData _data)
    {
        if (!IsGoingBack)
        {
            TogglePropellerEffect(true);
            // Outbound flights skip the spin-up wait by jumping the tweener to 0.9.
            propellerSpeedTweener.value = 0.9f;
            yield break;
        }
        // Return flights wait for spin-up: particles start at 0.5 and departure waits for 0.7.
        while (propellerSpeedTweener.value < 0.5f)
        {
            yield return null;
        }
        TogglePropellerEffect(true);
        while (propellerSpeedTweener.value < 0.7f)
        {
            yield return null;
        }
    }

    private void TogglePropeller(bool active)
    {
        if (propellerSpeedTweener == null)
        {
            SetupTweener();
        }
        if (active)
        {
            // Restarting by name keeps exactly one spin loop running.
            StopCoroutine("PropellerRoutine");
            StartCoroutine("PropellerRoutine");
            propellerSpeedTweener.PlayForward();
        }
        else
        {
            propellerSpeedTweener.PlayReverse();
        }
    }

    private void TogglePropellerEffect(bool active)
    {
        if (active)
        {
            foreach (var p in propellersParticles)
            {
                p.Play();
            }
        }
        else
        {
            foreach (var p in propellersParticles)
            {
                p.Stop();
            }
        }
    }

    private IEnumerator PropellerRoutine()
    {
        while (true)
        {
            for (var i = propellers.Length - 1; i >= 0; --i)
            {
                var p = propellers[i];
                // Each frame turns by RotationMultiplier × deltaTime × eased tweener value. For
                // example, value 0.5 eases to 0.5, which is half speed.
                p.Target.Rotate(p.RotationMultiplier * Time.deltaTime * Easing.easeInOutQuad(0f, 1f, propellerSpeedTweener.value));
            }
            yield return null;
        }
    }

    /// <summary>
    /// Serializable so propeller targets and rates can be set in the inspector.
    /// </summary>
    [Serializable]
    private class PropellerInfo
    {
        public Transform Target;
        public Vector3 RotationMultiplier;

        public PropellerInfo()
        {
        }

        public PropellerInfo(Transform _target, Vector3 _rotationMultiplier)
        {
            Target = _target;
            RotationMultiplier = _rotationMultiplier;
        }
    }
}
