using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Item icons that fly one after another from where they are spawned to a target, then go back to
/// their pool.
/// </summary>
public class AttractedParticles : SpawnableUI
{
    const int MaxIcons = 10;
    const float LaunchInterval = 0.05f;

    public ParticleSystem ParticleSystem { get; private set; }

    void Awake()
    {
        ParticleSystem = GetComponent<ParticleSystem>();
    }

    /// <summary>
    /// Sends icons for the count to the target, or to the point without one; a single icon carries
    /// the whole count. Each icon calls _onLaunch as it leaves and _onArrive as it arrives, and
    /// _onComplete follows the last. Gives the number of icons.
    /// </summary>
    public int Set(Transform _target, Vector3 _targetPosition, int _count, Action _onArrive = null, Action _onComplete = null,
        Action _onLaunch = null, float _duration = 1f, float _speed = 1f, bool _single = false)
    {
        int icons = _single ? 1 : Mathf.Clamp(_count, 1, MaxIcons);
        StartCoroutine(Fly(_target, _targetPosition, icons, _onArrive, _onComplete, _onLaunch, _duration / _speed));
        return icons;
    }

    IEnumerator Fly(Transform _target, Vector3 _targetPosition, int _icons, Action _onArrive, Action _onComplete, Action _onLaunch, float _flight)
    {
        // The first icon leaves a frame later, once the caller has its number.
        yield return null;
        float start = Time.time;
        int launched = 0, arrived = 0;
        while (arrived < _icons)
        {
            // The emitter faces the target, which may move.
            Vector3 to = _target != null ? _target.position : _targetPosition;
            if (to != transform.position)
                transform.rotation = Quaternion.LookRotation(to - transform.position);

            float time = Time.time - start;
            for (; launched < _icons && time >= launched * LaunchInterval; launched++)
            {
                ParticleSystem.Emit(1);
                _onLaunch.Execute();
            }
            for (; arrived < launched && time >= arrived * LaunchInterval + _flight; arrived++)
                _onArrive.Execute();
            yield return null;
        }
        _onComplete.Execute();
        Despawn();
    }
}
