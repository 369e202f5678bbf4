using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tweens live in the global namespace, as most callers use them; ItemPrefab, MarkedItemPrefab
/// and DragItemPrefab import this namespace as well.
/// </summary>
namespace Mimenia.SDK.Tweeners { }

/// <summary>
/// A callback run when a tween finishes; a one-shot delegate is dropped after its first run.
/// </summary>
public class EventDelegate
{
	public delegate void Callback();

	public Callback callback;
	public bool oneShot;

	public EventDelegate(Callback _callback)
	{
		callback = _callback;
	}

	public static void Execute(List<EventDelegate> _list)
	{
		if (_list == null) return;
		// A copy, so a callback may change the list it runs from.
		foreach (var del in _list.ToArray())
		{
			if (del.oneShot) _list.Remove(del);
			if (del.callback != null) del.callback();
		}
	}
}

/// <summary>
/// Base of the tweens: plays a factor from 0 to 1 (or back) over duration seconds after delay, one
/// step each frame, and disables itself and runs onFinished when it gets there.
/// </summary>
public abstract class UITweener : MonoBehaviour
{
	public enum Method { Linear, EaseInOut, BounceIn }
	public enum Style { Once, Loop, PingPong }

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public float delay;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	float factor;
	float direction = 1f;
	float delayLeft;

	public void SetOnFinished(EventDelegate _delegate)
	{
		onFinished = new List<EventDelegate> { _delegate };
	}

	public void PlayForward() { Play(true); }

	public void PlayReverse() { Play(false); }

	public void Play(bool _forward)
	{
		direction = _forward ? 1f : -1f;
		enabled = true;
	}

	/// <summary>
	/// Goes back to the start of the current direction (0 forward, 1 in reverse) and shows it.
	/// </summary>
	public void ResetToBeginning()
	{
		factor = direction > 0 ? 0f : 1f;
		delayLeft = delay;
		Sample(factor, false);
	}

	void Update()
	{
		float delta = Time.deltaTime;
		if (delayLeft > 0f)
		{
			delayLeft -= delta;
			if (delayLeft > 0f) return;
			delta = -delayLeft;
		}
		factor += (duration > 0f ? delta / duration : 1f) * direction;
		if (style == Style.Loop && factor > 1f) factor -= Mathf.Floor(factor);
		else if (style == Style.PingPong && (factor > 1f || factor < 0f))
		{
			factor = factor > 1f ? 2f - factor : -factor;
			direction = -direction;
		}
		bool finished = style == Style.Once && (factor >= 1f || factor <= 0f);
		factor = Mathf.Clamp01(factor);
		Sample(factor, finished);
		if (finished)
		{
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
	}

	void Sample(float _factor, bool _isFinished)
	{
		float value = _factor;
		switch (method)
		{
			case Method.EaseInOut:
				value = Easing.easeInOutSine(0f, 1f, _factor);
				break;
			case Method.BounceIn:
				value = 1f - Easing.easeOutBounce(0f, 1f, 1f - _factor);
				break;
		}
		OnUpdate(value, _isFinished);
	}

	protected abstract void OnUpdate(float _factor, bool _isFinished);

	/// <summary>
	/// The tween of that type on the object (added if missing), set to play forward from its start.
	/// </summary>
	protected static T Begin<T>(GameObject _go, float _duration) where T : UITweener
	{
		T tween = _go.GetComponent<T>() ?? _go.AddComponent<T>();
		tween.style = Style.Once;
		tween.duration = _duration;
		tween.factor = 0f;
		tween.direction = 1f;
		tween.delayLeft = tween.delay;
		tween.enabled = true;
		return tween;
	}
}

public class TweenScale : UITweener
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public Vector3 value
	{
		get { return transform.localScale; }
		set { transform.localScale = value; }
	}

	protected override void OnUpdate(float _factor, bool _isFinished)
	{
		value = from * (1f - _factor) + to * _factor;
	}

	public static TweenScale Begin(GameObject _go, float _duration, Vector3 _scale)
	{
		TweenScale tween = Begin<TweenScale>(_go, _duration);
		tween.from = tween.value;
		tween.to = _scale;
		return tween;
	}
}

/// <summary>
/// Scales the object by a base scale times each stage in turn, the stages spread evenly over the
/// duration.
/// </summary>
public class TweenScaleMulti : UITweener
{
	public Vector3 scale = Vector3.one;
	public Vector3[] Stages = { Vector3.one };

	protected override void OnUpdate(float _factor, bool _isFinished)
	{
		if (Stages.Length == 0) return;
		float position = _factor * (Stages.Length - 1);
		int stage = Mathf.Min((int)position, Mathf.Max(0, Stages.Length - 2));
		Vector3 stageScale = Stages.Length == 1 ? Stages[0] : Vector3.Lerp(Stages[stage], Stages[stage + 1], position - stage);
		transform.localScale = Vector3.Scale(scale, stageScale);
	}

	public static TweenScaleMulti Begin(GameObject _go, float _duration, Vector3 _scale, params Vector3[] _stages)
	{
		TweenScaleMulti tween = Begin<TweenScaleMulti>(_go, _duration);
		tween.scale = _scale;
		tween.Stages = _stages;
		return tween;
	}
}

/// <summary>
/// Fades the alpha of the object's Graphic, or of its CanvasGroup when it has no Graphic.
/// </summary>
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	public float value
	{
		get
		{
			var graphic = GetComponent<Graphic>();
			if (graphic != null) return graphic.color.a;
			var group = GetComponent<CanvasGroup>();
			return group != null ? group.alpha : 1f;
		}
		set
		{
			var graphic = GetComponent<Graphic>();
			if (graphic != null)
			{
				Color c = graphic.color;
				c.a = value;
				graphic.color = c;
			}
			else
			{
				var group = GetComponent<CanvasGroup>();
				if (group != null) group.alpha = value;
			}
		}
	}

	protected override void OnUpdate(float _factor, bool _isFinished)
	{
		value = Mathf.Lerp(from, to, _factor);
	}
}

/// <summary>
/// Changes the colour of the object's Graphic.
/// </summary>
public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	public Color value
	{
		get
		{
			var graphic = GetComponent<Graphic>();
			return graphic != null ? graphic.color : Color.white;
		}
		set
		{
			var graphic = GetComponent<Graphic>();
			if (graphic != null) graphic.color = value;
		}
	}

	public void SetStartToCurrentValue()
	{
		from = value;
	}

	protected override void OnUpdate(float _factor, bool _isFinished)
	{
		value = Color.Lerp(from, to, _factor);
	}

	public static TweenColor Begin(GameObject _go, float _duration, Color _color)
	{
		TweenColor tween = Begin<TweenColor>(_go, _duration);
		tween.from = tween.value;
		tween.to = _color;
		return tween;
	}
}
