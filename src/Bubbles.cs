using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The bubbles over map objects: each shown set is a BubbleGroup under the object's bubble node,
/// kept under a category (a group shown in a category replaces the one there). Bubbles are made
/// from the views under Resources/Bubbles.
/// </summary>
public static class Bubbles
{
    private const string GroupName = "Bubbles ";
    private const string HiddenName = "Hidden";

    /// <summary>
    /// Seconds a bubble hidden with its animation lasts.
    /// </summary>
    private const float HideTime = 1f;

    public static BubbleGroup ShowCustom(Transform _node, params Bubble[] _bubbles)
    {
        return ShowCustom(_node, null, 0f, _bubbles);
    }

    public static BubbleGroup ShowCustom(Transform _node, object _category, params Bubble[] _bubbles)
    {
        return ShowCustom(_node, _category, 0f, _bubbles);
    }

    /// <summary>
    /// The group shows after _delay seconds, unless StopNodeRoutines cancels it before.
    /// </summary>
    public static BubbleGroup ShowCustom(Transform _node, object _category, float _delay, params Bubble[] _bubbles)
    {
        if (_category != null)
        {
            Hide(_node, _category, 0f);
        }
        var group = new GameObject(GroupName + _category).AddComponent<BubbleGroup>();
        group.transform.SetParent(_node, false);
        group.bubbles = _bubbles;
        for (int i = 0; i < _bubbles.Length; i++)
        {
            Transform trans = _bubbles[i].transform;
            trans.SetParent(group.transform, false);
            trans.localPosition = new Vector3(i - (_bubbles.Length - 1) * 0.5f, 0, 0);
            _bubbles[i].Owner = group;
            _bubbles[i].SetRotation(0);
        }
        if (_delay > 0)
        {
            group.gameObject.SetActive(false);
            _node.GetBubbleNodeMono().StartCoroutine(ShowLater(group, _delay));
        }
        return group;
    }

    private static IEnumerator ShowLater(BubbleGroup _group, float _delay)
    {
        yield return new WaitForSeconds(_delay);
        if (_group != null)
        {
            _group.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The group shown in that category; null when none is.
    /// </summary>
    public static BubbleGroup Get(Transform _node, object _category)
    {
        if (_node == null) return null;
        Transform group = _node.Find(GroupName + _category);
        return group != null ? group.GetComponent<BubbleGroup>() : null;
    }

    /// <summary>
    /// The bubbles of type T under the node; with _shownOnly, not those already hiding.
    /// </summary>
    public static List<T> GetBubbles<T>(Transform _node, bool _shownOnly) where T : Bubble
    {
        var result = new List<T>();
        if (_node == null) return result;
        foreach (BubbleGroup group in _node.GetComponentsInChildren<BubbleGroup>(true))
        {
            if (!_shownOnly || group.name != HiddenName)
            {
                result.AddRange(group.GetBubbles<T>());
            }
        }
        return result;
    }

    public static void Hide(Transform _node)
    {
        HideAll(_node);
    }

    public static void Hide(Transform _node, object _category, float _time = 0f)
    {
        BubbleGroup group = Get(_node, _category);
        if (group != null)
        {
            Hide(group, _time);
        }
    }

    /// <summary>
    /// The group goes after _time seconds.
    /// </summary>
    public static void Hide(BubbleGroup _group, float _time = 0f)
    {
        if (_group == null) return;
        _group.name = HiddenName;
        Object.Destroy(_group.gameObject, _time);
    }

    /// <summary>
    /// Hides every group and shine under the node; _animated plays their "off" animation first.
    /// </summary>
    public static void HideAll(Transform _node, bool _animated = true)
    {
        if (_node == null) return;
        foreach (Transform child in _node)
        {
            if (!child.name.StartsWith(GroupName)) continue;
            child.name = HiddenName;
            if (_animated)
            {
                foreach (Animator animator in child.GetComponentsInChildren<Animator>())
                {
                    animator.CrossFade("off", 0f);
                }
            }
            Object.Destroy(child.gameObject, _animated ? HideTime : 0f);
        }
    }

    /// <summary>
    /// Cancels the node's pending delayed shows and bubble routines.
    /// </summary>
    public static void StopNodeRoutines(Transform _node)
    {
        if (_node != null)
        {
            _node.GetBubbleNodeMono().StopAllCoroutines();
        }
    }

    /// <summary>
    /// The behaviour on the bubble node that runs its routines (added on first use).
    /// </summary>
    public static MonoBehaviour GetBubbleNodeMono(this Transform _node)
    {
        return _node.GetComponent<BubbleNode>() ?? _node.gameObject.AddComponent<BubbleNode>();
    }

    public static Bubble BPrefab(GameObject _prefab)
    {
        return Object.Instantiate(_prefab).GetComponent<Bubble>();
    }

    private static T Make<T>(string _name) where T : Component
    {
        return Object.Instantiate(Resources.Load<GameObject>("Bubbles/" + _name)).GetComponent<T>();
    }

    private static IconBubble MakeIcon(string _name, Sprite _icon, Action _onClick)
    {
        IconBubble bubble = Make<IconBubble>(_name);
        bubble.Set(_icon, _onClick);
        return bubble;
    }

    public static IconBubble BIcon(Sprite _icon, Action _onClick = null)
    {
        return MakeIcon("Icon", _icon, _onClick);
    }

    /// <summary>
    /// An icon that stays at the edge of the screen, pointing at its owner, while the owner is off
    /// screen.
    /// </summary>
    public static BubbleBounded BIconBounded(Sprite _icon, Action _onClick = null)
    {
        BubbleBounded bubble = Make<BubbleBounded>("IconBounded");
        bubble.Set(_icon, _onClick);
        return bubble;
    }

    public static Bubble BCustom(Sprite _icon, Action _onClick)
    {
        return MakeIcon("Icon", _icon, _onClick);
    }

    /// <summary>
    /// Something to collect: a tap on it runs _onClick.
    /// </summary>
    public static IconBubble BDrop(Sprite _icon, Action _onClick = null)
    {
        return MakeIcon("Drop", _icon, _onClick);
    }

    public static IconBubble BCoin()
    {
        return BDrop(ItemDatabase.instance.basicCurrency.icon);
    }

    public static IconBubble BGood()
    {
        return BDrop(ItemDatabase.instance.secondaryCurrency.icon);
    }

    public static Bubble BSmile()
    {
        return Make<Bubble>("Smile");
    }

    /// <summary>
    /// A sleeping sign: shown _showTime seconds, then away _pauseTime seconds, over again.
    /// </summary>
    public static Bubble BZzz(float _showTime, float _pauseTime)
    {
        Bubble bubble = Make<Bubble>("Zzz");
        bubble.StartCoroutine(Blink(bubble.GetComponentInChildren<SpriteRenderer>(), _showTime, _pauseTime));
        return bubble;
    }

    private static IEnumerator Blink(SpriteRenderer _image, float _showTime, float _pauseTime)
    {
        while (true)
        {
            _image.enabled = true;
            yield return new WaitForSeconds(_showTime);
            _image.enabled = false;
            yield return new WaitForSeconds(_pauseTime);
        }
    }

    public static Transform GetShine()
    {
        return Resources.Load<GameObject>("Bubbles/Shine").transform;
    }

    public static void ShowShine(Transform _node)
    {
        Hide(_node, "shine");
        Transform shine = Object.Instantiate(GetShine());
        shine.name = GroupName + "shine";
        shine.SetParent(_node, false);
    }

    public static Sprite GetSprite(Icons _icon)
    {
        return _icon.GetSprite();
    }
}
