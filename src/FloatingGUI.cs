/*
 * Keeps at most one pooled pointer element, a tutorial hand or arrow, per owner object and decides
 * which of them are shown. HandBegin, HandAppend and ArrowShow spawn an element, register it
 * through Show and then request focus with SetActive, while Hide and CheckUnused undo the
 * registration. Three static dictionaries are shared: Spawns maps owners to elements, Visibility
 * holds per-owner flags that outlive the elements, and Shown groups elements by the transform they
 * point at. After any change in activity or visibility, every Anchor is refreshed so that each
 * target transform shows at most one element.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Рисует "стрелочку", которая указывает на какую-либо точку карты
/// </summary>
public class FloatingGUI : MonoBehaviour
{
    public static FloatingGUI instance;

    /// <summary>
    /// One element per owner; Show uses Dictionary.Add, which throws on a duplicate key, so callers
    /// Hide the owner first.
    /// </summary>
    private static readonly Dictionary<object, FloatingElement> Spawns = new Dictionary<object, FloatingElement>();//игровое отображение
    /// <summary>
    /// Entries stay even when the owner has no element, so a flag set before spawning is applied in
    /// Show; owners without an entry count as visible.
    /// </summary>
    private static readonly Dictionary<object, bool> Visibility = new Dictionary<object, bool>();
    private static readonly Dictionary<Transform, Anchor> Shown = new Dictionary<Transform, Anchor>();

    /// <summary>
    /// Groups the elements attached to one target transform so they do not overlap; Add and Remove
    /// re-run Refresh at once.
    /// </summary>
    private class Anchor : IEnumerable<FloatingElement>
    {
        private List<FloatingElement> Items = new List<FloatingElement>();

        public void Add(FloatingElement _element)
        {
            Items.Add(_element);
            Refresh();
        }

        public void Remove(FloatingElement _element)
        {
            Items.Remove(_element);
            Refresh();
        }

        public int Count { get { return Items.Count; } }

        public void Refresh()
        {
            if(Items.Count == 0) return;

            // Only the first item that is both active and visible is enabled, and all others are
            // disabled. For A (active, hidden), B (active, visible) and C (active, visible), A and
            // C are switched off and B on.
            bool needActive = true;
            for(int i = 0; i < Items.Count; i++)
            {
                if(Items[i].IsActive && Items[i].IsVisible)
                {
                    Items[i].gameObject.SetActive(needActive);
                    needActive = false;
                    continue;
                }

                Items[i].gameObject.SetActive(false);
            }
        }

        public IEnumerator<FloatingElement> GetEnumerator()
        {
            if(Items.Count == 0) yield return null;

            foreach(var item in Items)
            {
                yield return item;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        instance = null;
    }

    public static void SetActive(object _owner)
    {
        FloatingElement _elem = Spawns.GetOrDefault(_owner);
        if(_elem != null) SetActive(_elem);
    }

    /// <summary>
    /// The element holding focus, or null when all elements are active together.
    /// </summary>
    static FloatingElement active = null;
    private static void SetActive(FloatingElement _elem)
    {
        if(active == _elem) return;

        // A focused hand keeps priority: a non-hand element asking for focus is only marked
        // inactive, and active stays on the hand.
        if(active is TutorialHand && !(_elem is TutorialHand))
        {
            _elem.IsActive = false;
            foreach(var anchor in Shown.Values)
            {
                anchor.Refresh();
            }
            return;
        }

        foreach(var e in Spawns.Values)
        {
            e.IsActive = false;
        }

        _elem.IsActive = true;
        foreach(var anchor in Shown.Values)
        {
            anchor.Refresh();
        }

        active = _elem;
    }

    /// <summary>
    /// Drops the focus and marks every element active, so each anchor again shows its first visible
    /// element; Hide calls this when the focused element goes away.
    /// </summary>
    public static void SetActive()
    {
        active = null;

        foreach(var e in Spawns.Values)
        {
            e.IsActive = true;
        }

        foreach(var anchor in Shown.Values)
        {
            anchor.Refresh();
        }
    }

    public static void HandBegin(object _owner, Transform _target, Easing.EaseFunction _easer = null, Vector3 _offset = default(Vector3))
    {
        if(_owner == null) _owner = GameCamera.instance;

        // Removing the previous element keeps the one-element-per-owner rule of Spawns; a null
        // target therefore just clears the owner.
        Hide(_owner);

        if(_target == null) return;

        TutorialHand _tut = PoolManager.Pools["gui"].Spawn("FT2Arrow").GetComponent<TutorialHand>();
        _tut.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);

        _tut.Show();
        _tut.Set(_target, _offset, _easer);

        Show(_owner, _target, _tut);
        // Show has just registered the hand, so this call finds it through Get and appends the
        // first target with Add.
        HandAppend(_owner, _target, _easer, _offset);
    }

    public static void HandAppend(object _owner, Transform _target, Easing.EaseFunction _easer = null, Vector3 _offset = default(Vector3))
    {
        if(_owner == null) _owner = GameCamera.instance;

        FloatingElement _elem = Get(_owner);

        // An existing element receives the extra target, and a null target is ignored. Without an
        // element, a new hand is started, which for a null target only clears the owner.
        if(_elem != null)
        {
            //we do not support different hands per owner
            if(_target != null) _elem.Add(_target, _offset, _easer);
        }
        else
        {
            HandBegin(_owner, _target, _easer, _offset);
        }
    }

    public static void HandAppend(object _owner, Mimenia.SDK.Entities.EntityBase _entity, Easing.EaseFunction _easer = null, Vector3 _offset = default(Vector3))
    {
        if(_entity == null)
        {
            HandAppend(_owner, (Transform)null);
            return;
        }

        Mimenia.SDK.Entities.ComponentMapObjectData mapObjectData = _entity.GetData<Mimenia.SDK.Entities.ComponentMapObjectData>();

        // The offset is multiplied componentwise by the larger of the map and world sizes and
        // never drops below the original. For offset (0, 1, 0), MapSize (2, 3, 1) and WorldSize
        // (1, 4, 1): the max size is (2, 4, 1), scaled gives (0, 4, 0), and the final offset is
        // (0, 4, 0).
        HandAppend(_owner, _entity.ViewObjectTransform, _easer, mapObjectData == null ? 
            _offset : 
            Vector3.Max(_offset, Vector3.Scale(_offset, Vector3.Max(mapObjectData.MapSize, mapObjectData.Settings.WorldSize)))
        );
    }

    public static void ArrowShow(object _owner, Transform _target, Vector3 _offset = default(Vector3), float _rotation = 0f)
    {
        if(_owner == null) _owner = GameCamera.instance;

        Hide(_owner);

        if(_target == null) return;

        TutorialArrow _arrow = PoolManager.Pools["gui"].Spawn("TutorialArrow").GetComponent<TutorialArrow>();
        _arrow.Show();
        _arrow.Set(_target, _offset, null);
        // Unlike HandBegin, no targets are appended; the rotation is applied in degrees around the
        // z axis after Set.
        _arrow.transform.Rotate(0, 0, _rotation);

        Show(_owner, _target, _arrow);
    }

    public static void ArrowShow(object _owner, Mimenia.SDK.Entities.EntityBase _entity, Vector3 _offset = default(Vector3), float _rotation = 0f)
    {
        if(_entity == null)
        {
            ArrowShow(_owner, (Transform)null, default(Vector3), 0f);
            return;
        }

        Mimenia.SDK.Entities.ComponentMapObjectData mapObjectData = _entity.GetData<Mimenia.SDK.Entities.ComponentMapObjectData>();

        ArrowShow(_owner, _entity.ViewObjectTransform, mapObjectData == null ? 
            _offset : 
            Vector3.Max(_offset, Vector3.Scale(_offset, Vector3.Max(mapObjectData.MapSize, mapObjectData.Settings.WorldSize))),
        _rotation);
    }

    private static FloatingElement Get(object _owner)
    {
        return Spawns.GetOrDefault(_owner);
    }

    /// <summary>
    /// Registers the element under its owner, applies the stored visibility flag, joins or creates
    /// the anchor for the target, and finally requests focus, which a focused hand can refuse.
    /// </summary>
    private static void Show(object _owner, Transform _parent, FloatingElement _arrow)
    {
        Spawns.Add(_owner, _arrow);
        _arrow.IsVisible = IsVisible(_owner);

        if(_parent != null)
        {
            Anchor _anchor;
            if(!Shown.TryGetValue(_parent, out _anchor))
            {
                _anchor = new Anchor();
                Shown.Add(_parent, _anchor);
            }
            _anchor.Add(_arrow);
        }

        SetActive(_arrow);
    }

    public static void Hide(object _owner)
    {
        FloatingElement _elem = Get(_owner);
        if(!ReferenceEquals(_elem, null)) Hide(_owner, _elem.Target, _elem);
    }

    private static void Hide(object _owner, Transform _parent, FloatingElement _arrow)
    {
        // The anchor is looked up by the Target the element reports now; an anchor left empty is
        // dropped from Shown.
        Spawns.Remove(_owner);

        Anchor _anchor;
        if(_parent != null && Shown.TryGetValue(_parent, out _anchor))
        {
            _anchor.Remove(_arrow);
            if(_anchor.Count == 0)
            {
                Shown.Remove(_parent);
            }
        }

        _arrow.Hide();
        // If the hidden element held focus, focus is cleared and every remaining element becomes
        // active again.
        if(active == _arrow) SetActive();
    }

    public static void CheckUnused()
    {
        // Iterates a copy because Hide removes entries from Spawns.
        var spawns = Spawns.ToArray();
        for(int i = spawns.Length - 1; i >= 0; i--)
        {
            var ownerObject = spawns[i].Key as UnityEngine.Object;
            // Matches owners that are destroyed Unity objects: the reference is real, but Unity's
            // == reports null. Non-Unity owners give a null cast and are skipped.
            if(!ReferenceEquals(ownerObject, null) && ownerObject == null)
            {
                Hide(spawns[i].Key, spawns[i].Value.Target, spawns[i].Value);
            }
        }

        var shown = Shown.ToArray();
        for(int i = shown.Length - 1; i >= 0; i--)
        {
            var keyVal = shown[i];
            // Same test for destroyed target transforms: their elements are hidden and the anchor
            // is removed, while their Spawns entries stay as they are.
            if(keyVal.Key == null && !ReferenceEquals(keyVal.Key, null))
            {
                foreach(var ftv in keyVal.Value)
                {
                    ftv.Hide();
                }
                Shown.Remove(keyVal.Key);
            }
        }
    }

    public static void SetVisible(object _owner, bool _isVisible)
    {
        // The flag is stored even without an element so a later Show picks it up; every anchor is
        // refreshed because visibility decides which element an anchor shows.
        Visibility.Replace(_owner, _isVisible);

        FloatingElement _elem = Spawns.GetOrDefault(_owner);
        if(!ReferenceEquals(_elem, null)) _elem.IsVisible = _isVisible;

        foreach(var anchor in Shown.Values)
        {
            anchor.Refresh();
        }
    }

    /// <summary>
    /// Afterwards IsVisible returns the default true again; an element already spawned keeps its
    /// current IsVisible.
    /// </summary>
    public static void ClearVisible(object _owner)
    {
        Visibility.Remove(_owner);
    }

    public static bool DoesExists(object _owner)
    {
        return Spawns.ContainsKey(_owner);
    }

    public static Transform GetTarget(object _owner)
    {
        FloatingElement _elem = Spawns.GetOrDefault(_owner);

        return ReferenceEquals(_elem, null) ? null : _elem.Target;
    }

    public static bool IsVisible(object _owner)
    {
        return Visibility.GetOrDefault(_owner, true);
    }
}
