/*
 * Base icon slot for database entries: an image, an optional count text with its panel, a
 * press-scale animation and an optional hint on tap. Pointer down scales ClickTarget up through a
 * lazily created tweener, pointer up scales it back and counts a tap only if the release lands on
 * the pressed object. The Init overloads turn items, item data or needed and owned counts into a
 * text and colour and pass them to the virtual Init, except the sprite overloads, which change
 * only the image and text. Awake has to run first because it fills in the default CountPanel and
 * ClickTarget.
 */
using System;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tweeners;

//префаб айтема из базы.
public class ItemPrefab : GUIItem, IPointerDownHandler, IPointerUpHandler
{
	[Tooltip("Текст с количеством предметов")][FormerlySerializedAs("countText")][SerializeField] protected Text CountText;
	[FormerlySerializedAs("image")][Tooltip("Иконка предмета")][SerializeField] protected Image Image;
	[FormerlySerializedAs("clickTarget")][SerializeField][Tooltip("Объект, который будет визуально реагировать на клик. Можно оставить null чтобы клик не было видно")] protected Transform ClickTarget;
	[FormerlySerializedAs("countPanel")][SerializeField][Tooltip("Панель с текстом количества предметов. Если не указана - панелью считается сам объект с текстом")] protected GameObject CountPanel;

	[SerializeField][Tooltip("Показывать подсказку по предмету")] protected bool showHint = false;

	/// <summary>
	/// When something is subscribed, a tap calls it instead of ShowHint.
	/// </summary>
	public event Action<ItemPrefab> OnTapCustom;
	
	private TweenScale _iconScaleTweener;

	public DatabaseEntry Entry { get; protected set; }
	public int EntryID
	{
		// -1 stands for no entry.
		get { return Entry != null ? Entry.id : -1; }
	}

	private bool _active = true;
	public bool Active
	{
		get { return _active; }
		set
		{
			// SetActive runs only on a real change; Awake calls it directly because the field
			// already starts true.
			if (_active == value) return;
			SetActive(value);
			_active = value;
		}
	}

	public TweenScale iconScaleTweener
	{
		get
		{
			// Resolved once and cached: no ClickTarget gives null, an existing TweenScale is
			// reused, otherwise one is added that scales from 1 to 1.2 over 0.15 seconds and plays
			// once.
			if (_iconScaleTweener != null)
				return _iconScaleTweener;
			if (ClickTarget == null)
				return null;
			_iconScaleTweener = ClickTarget.GetComponent<TweenScale>();
			if (_iconScaleTweener != null)
				return _iconScaleTweener;
			var scaler = ClickTarget.gameObject.AddComponent<TweenScale>();
			_iconScaleTweener = scaler;
			scaler.method = UITweener.Method.EaseInOut;
			scaler.from = Vector3.one;
			scaler.to = Vector3.one * 1.2f;
			scaler.duration = 0.15f;
			scaler.style = UITweener.Style.Once;
			scaler.SetOnFinished(new EventDelegate(OnTweenerFinished)
			{
				oneShot = false,
			});

			return _iconScaleTweener;
		}
	}

	void OnTweenerFinished()
	{
	}

	protected void PlayForward(bool _instant = false)
	{
		if (iconScaleTweener == null) return;
		// With _instant the tweener is reset and disabled instead of animated.
		if (_instant)
		{
			iconScaleTweener.PlayReverse();
			iconScaleTweener.ResetToBeginning();
			iconScaleTweener.enabled = false;
		}
		else
		{
			iconScaleTweener.PlayForward();
		}
	}

	protected void PlayReverse(bool _instant = false)
	{
		if (iconScaleTweener == null) return;
		if (_instant)
		{
			iconScaleTweener.PlayForward();
			iconScaleTweener.ResetToBeginning();
			iconScaleTweener.enabled = false;
		}
		else
		{
			iconScaleTweener.PlayReverse();
		}
	}

	protected virtual void Awake()
	{
		if (CountPanel == null)
		{
			// Without a panel, the text object itself is shown and hidden.
			CountPanel = CountText.gameObject;
		}
		if (ClickTarget == null)
		{
			ClickTarget = Image.transform;
		}
		SetActive(true);
	}

	protected virtual void Reset()
	{
	}

	protected virtual void OnEnable() { }

	protected virtual void OnDisable() { }

	protected virtual void SetActive(bool _isActive)
	{
		Image.material = Materials.Get(_isActive ? MaterialType.UINormal : MaterialType.Grayscale);
	}

	public void SetImage(Sprite _sprite)
	{
		Image.sprite = _sprite;
	}

	public virtual void Init(DatabaseEntry _entry, Color _color, string _text, bool _isActive = true)
	{
		IsInitialized = true;
		// Drops any press scale left from earlier use before the slot is refilled.
		PlayReverse();
		Active = _isActive;

		Entry = _entry;
		Image.sprite = _entry != null ? _entry.icon : null;
		// The count panel is visible only when the text is non-empty.
		CountPanel.gameObject.SetActive(!(string.IsNullOrEmpty(_text)));
		CountText.text = _text ?? String.Empty;
		CountText.color = _color;
	}

    public void Init(DatabaseEntry _entry, string _text = null, bool _isActive = true) {
        Init(_entry, Color.white, _text, _isActive);
    }
    
	//Вывод кол-ва за раз(только приготовление)
	public virtual void Init(DatabaseEntry _entryData, int _needed, int _owned, bool _isActive = true)
	{
        // A sum of 200 or more shows only the needed number: needed 5 and owned 3 gives "3/5" in
        // BadColor, while needed 150 and owned 60 sums to 210 and gives "150" in GoodColor.
        var withoutCount = _needed + _owned >= 200;
		Init(_entryData, _owned >= _needed ? GoodColor : BadColor, !withoutCount ? string.Format("{0}/{1}", _owned, _needed) : _needed.ToString(), _isActive);
	}
	//Использоваться, если неизвестно, кол-во ресов нужное или имющиееся
	public void Init(Item _item, bool _showWithOwnedCount = false, bool _isActive = true)
	{
		if (_item == null)
		{
			// A null item shows "?" with no icon.
			Init(null, "?", _isActive);
			return;
		}

		Init(_item.Data, _item.Count, _showWithOwnedCount, _isActive);
	}

	[Obsolete("Use Init(DatabaseEntry _entityData, string _text = null) instead")]
	public void Init(int _itemId, string _text = null)
	{
		Init(ItemDatabase.instance[_itemId], _text);
	}

	//Только из БД
	public void Init(ItemData _itemData, int _count, bool _showWithOwnedCount = false, bool _isActive = true)
	{
		if (_itemData == null)
		{
			Init(null, "?", _isActive);
			return;
		}

		if (_showWithOwnedCount)
		{
			// The owned count comes from the current player's inventory and goes to the
			// needed/owned overload.
			int ownedCount = Player.Current.Items.ItemCount(_itemData.id);
			Init(_itemData, _count, ownedCount, _isActive);
		}
		else
		{
			Init(_itemData, Color.white, _count.ToString(), _isActive);
		}
	}
	
	public virtual void Init(Sprite _sprite, string _text = null)
	{
		Image.sprite = _sprite;
		// An empty text leaves the previous count text in place, so only the sprite changes.
		if (CountText == null || string.IsNullOrEmpty(_text)) return;
		CountText.text = _text;
	}

	public void Init(Sprite _sprite, Color _color, string _text = null)
	{
		Init(_sprite, _text);
		CountText.color = _color;
	}

	public virtual void ShowHint()
	{
		if (!showHint || Entry == null) return;

		switch (Entry.Type)
		{
			case EntryTypes.Entity:
				GUIManager.Instance.GetWindow<UIItemHint>().Init((EntityData) Entry);
				break;
			case EntryTypes.Item:
				var item = (ItemData) Entry; 
				// Items in categories ordered before Materials get no hint.
				if (item.Category < ItemCategory.Materials) break;
				GUIManager.Instance.GetWindow<UIItemHint>().Init(item);
				break;
		}
	}

	public virtual void HideHint()
	{
		GUIManager.Instance.CloseWindow<UIItemHint>();
	}


	public virtual void OnPointerDown(PointerEventData eventData)
	{
		if (!Active) return;

		PlayForward();
	}

	public virtual void OnPointerUp(PointerEventData eventData)
	{
		if (!Active) return;

		PlayReverse();
		// A tap needs a release without dragging, over the pressed object or one of its children.
		if (!eventData.dragging && eventData.pointerEnter != null && eventData.pointerEnter.transform.IsChildOf(eventData.pointerPress.transform))
		{
			if (OnTapCustom == null)
				ShowHint();
			else
				OnTapCustom(this);
		}
	}
}
