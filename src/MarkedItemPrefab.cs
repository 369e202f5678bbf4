/*
 * Item slot with a check mark that appears once the owned count reaches the needed count, and that
 * restarts its child tweeners after an optional delay. Every plain Init hides the mark, and the
 * needed/owned path shows it again only when enough is owned.
 */
using Mimenia.SDK.Tweeners;
using UnityEngine;
using UnityEngine.Serialization;

//префаб айтема из базы с судьбоносной галочкой и эффектами :)
public class MarkedItemPrefab : ItemPrefab {

	[SerializeField][Tooltip("Галочка достаточности ресурсов")] protected GameObject Mark;

	UITweener[] tweeners;

	protected override void Awake()
	{
		base.Awake();
		
		// Includes inactive children, so tweeners under a hidden mark are found as well.
		tweeners = GetComponentsInChildren<UITweener>(true);
		foreach (var tweener in tweeners)
		{
			tweener.method = UITweener.Method.Linear;
		}
	}

	public override void Init(DatabaseEntry _entry, Color _color, string _text, bool _isActive = true)
	{
		base.Init(_entry, _color, _text, _isActive);
		Mark.SetActive(false);
	}

	public override void Init(DatabaseEntry _entryData, int _needed, int _owned, bool _isActive = true)
	{
		Init(_entryData, _needed, _owned, 0, _isActive);
	}

	public void Init(DatabaseEntry _entryData, int _needed, int _owned, float _delay, bool _isActive = true)
	{
		// The base call reaches the overridden Init, which hides the mark first; with 4 owned of 4
		// needed it is then shown again.
		base.Init(_entryData, _needed, _owned, _isActive);
		if (_owned >= _needed)
			ShowMark(_delay);
	}
	
	protected void ShowMark(float _delay)
	{
		Mark.SetActive(true);
		if (tweeners != null)
			foreach (var tweener in tweeners)
			{
				tweener.delay = _delay;
				tweener.ResetToBeginning();
				tweener.PlayForward();
			}
	}
}
