/*
 * Plays a visual effect prefab over an entity, either when an item is collected or when asked for
 * by name. The first instance to Awake becomes the static Instance and hooks OnCollect into
 * EntityCollectable.OnCollectAnimation. SpawnAnimation and OnCollect only pick a prefab and return
 * the Animation coroutine, or null; running it is up to the caller. Animation spawns the effect
 * and makes the entity unclickable. It pulses the entity's scale, waits for the effect, then
 * restores clicking and shrinks the effect away.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK.Entities;

public class EntityCollectableAnimations : MonoBehaviour
{
    [Serializable]
    public class ItemAnimation
    {
        public ItemData Data;
        public GameObject Prefab;
    }

    public ItemAnimation[] Animations;

    private static EntityCollectableAnimations Instance = null;

    void Awake()
    {
        // A second instance neither becomes Instance nor subscribes, so only one handler is
        // attached.
        if (Instance != null)
            return;
        Instance = this;
        EntityCollectable.OnCollectAnimation += OnCollect;
    }

    void OnDestroy()
    {
        EntityCollectable.OnCollectAnimation -= OnCollect;
    }

    /// <summary>
    /// Matches _effect against the prefab's name exactly, and the first match wins. It returns null
    /// when there is no entity, no Instance or no match.
    /// </summary>
    public static IEnumerator SpawnAnimation(EntityBase _object, string _effect)
    {
        if (_object == null || Instance == null)
            return null;
        foreach (var item in Instance.Animations)
        {
            if (item.Prefab.name == _effect)
                return Instance.Animation(_object, item.Prefab);
        }
        return null;
    }

    private IEnumerator OnCollect(EntityCollectable _entityCollectable)
    {
        if (_entityCollectable == null)
            return null;
        foreach (var item in Animations) {
            // The first entry whose Data matches the entity's ItemRequired and that has a prefab
            // is used.
            if (item.Data == _entityCollectable.ItemRequired && item.Prefab != null)
                return Animation(_entityCollectable, item.Prefab);
        }
        return null;
    }

    private IEnumerator Animation(EntityBase _owner, GameObject _prefab)
    {
        Transform trans = Instantiate(_prefab).transform;
        // The effect is moved 0.25 units from the entity toward the camera so it draws in front of
        // the entity's view.
        trans.position = _owner.ViewObjectWorldPosition - GameCamera.instance.transform.forward * 0.25f;
        trans.gameObject.SetActive(true);
        var map = _owner.GetData<ComponentMapObjectData>();
        if (map != null)
            map.IsClickableSet(this, false);
        Vector3 scl = Vector3.one * 0.95f;
        // Tweens the entity over 2 seconds from its current scale through values that alternate
        // between full size and 95 percent, which gives a pulsing look.
        TweenScaleMulti.Begin(_owner.ViewGameObject, 2f, _owner.ViewObjectTransform.localScale, Vector3.one, scl, Vector3.one, scl, Vector3.one, scl, Vector3.one, scl, Vector3.one);

        var anim = trans.GetComponentInChildren<Animator>();
        if (anim == null)
            yield return new WaitForSeconds(5f);
        else {
            // Waits one frame so the spawned animator has entered its first state before its state
            // info is read.
            yield return null;
            var state = anim.GetCurrentAnimatorStateInfo(0);
            // Waits for the rest of layer 0's current state, but never less than 3 seconds. For
            // example, length 8 at normalized time 0.1 waits 7.2 seconds, while length 4 at 0.5
            // waits 3.
            yield return new WaitForSeconds(Mathf.Max(3.0f, state.length * (1.0f - state.normalizedTime)));
        }
        if (map != null)
            map.IsClickableReset(this);
        
        TweenScaleMulti.Begin(trans.gameObject, 0.4f, trans.localScale, Vector3.one, Vector3.zero);
        // The object is destroyed 0.45 seconds later, just after the 0.4 second shrink tween ends.
        Destroy(trans.gameObject, 0.45f);
    }
}
