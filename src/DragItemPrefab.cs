/*
 * Item icon slot that can be dragged across the UI and can also show a crafting recipe, or one of
 * its components, with a level requirement and a live owned count. A drag lifts ClickTarget out of
 * its parent into DragParent, moves it with the pointer each frame, then puts it back through
 * ResetPosition; UIEventManager gets the entry id at the start and at the end. Most Init overloads
 * pass through the overridden Init, which clears recipe state, the level text, the drag action and
 * the icon position before the base sets icon, text and active state. Recipe-specific fields are
 * filled in after that call.
 */
using System;
using Mimenia.SDK.Config;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Tweeners;

public class DragItemPrefab : ItemPrefab,
	IBeginDragHandler, IDragHandler, IEndDragHandler
{
	#region Прокачка
	/// <summary>
	/// Null unless the recipe Init overload was used; ShowHint and HideHint pick their window type
	/// from it.
	/// </summary>
	public ItemCraftData Recipe { get; protected set; }
	//Новый айтем со всех состояниях. Не путать с Entry.
	public Item RecipeItemShown { get; protected set; }
	#endregion

	#region UI
	[FormerlySerializedAs("bg")] [Tooltip("Фоновое изображение иконки")] [SerializeField] protected Image BG;
	[FormerlySerializedAs("dragParent")] [Tooltip("Объект, внутри которого будет производиться перетаскивание")] [SerializeField] protected Transform DragParent;
	[FormerlySerializedAs("needLevelText")] [Tooltip("текст требуемого уровня")] [SerializeField] protected Text NeedLevelText;
	//Анимация для перетаскивания
	[FormerlySerializedAs("sowItemAnim")]
	[SerializeField]
	[Tooltip("Анимация для перетаскивания")]
	protected Animator DragAnim;
	//Анимация для открытия окна
	[SerializeField]
	[Tooltip("Анимация для открытия окна")]
	protected Animator ItemAnim;
	#endregion

	#region Системное
	public bool Draggable = true;

	/// <summary>
	/// Only a Farm owner can get the warning count in GetItemCount; the overridden Init resets it
	/// to None every time.
	/// </summary>
	protected EntityCategory OwnerCategory;

	public bool IsDragging { get; protected set; }

	protected Canvas myCanvas;

	/// <summary>
	/// Set in Awake to ClickTarget's parent at that moment, so every drag returns the icon there
	/// even after reparenting.
	/// </summary>
	protected Transform DefeaultParent;
	#endregion

	public void ShowBG(bool _isVisible)
	{
		if (BG != null)
		{
			BG.enabled = _isVisible;
		}
	}

	protected override void SetActive(bool _isActive)
	{
		base.SetActive(_isActive);
		if (BG != null)
		{
			// Inactive slots keep the background at alpha 179/255, about 0.70, instead of fully
			// opaque.
			BG.color = _isActive ? Color.white : new Color(1f, 1f, 1f, 179f/255f);
		}
	}

	protected override void Awake()
	{
		base.Awake();

		myCanvas = UIMainInterface.MainInterface.myCanvas;
		if (ClickTarget == null)
		{
			ClickTarget = Image.transform;
		}
		DefeaultParent = ClickTarget.parent;
		if (DragParent == null)
		{
			DragParent = DefeaultParent;
		}
	}

	protected override void OnEnable() {
		base.OnEnable();
		// Without this, an object disabled in the middle of a drag would come back with its icon
		// still under DragParent.
		ResetPosition();
	}

	protected void ResetPosition()
	{
		ClickTarget.SetParent(DefeaultParent);
		// Index 1 draws the icon after the first child of its parent and under any later siblings.
		ClickTarget.SetSiblingIndex(1);
		ClickTarget.localPosition = Vector3.zero;
		IsDragging = false;
		ShowBG(true);
		if (DragAnim != null) DragAnim.CrossFade("Stop", 0);
		if (ItemAnim != null) ItemAnim.CrossFade("Stop", 0);
	}

	public virtual void OnBeginDrag(PointerEventData eventData)
	{
		if (!Active || !Draggable) return;

		// Closes any open hint and shrinks the press-scaled icon before lifting it.
		HideHint();
		PlayReverse();

		IsDragging = true;
		// Keeping the world position stops the icon jumping when its parent changes; being the
		// last sibling draws it over the other children of DragParent.
		ClickTarget.SetParent(DragParent, true);
		ClickTarget.SetAsLastSibling();
		UIEventManager.RecipeDragStart(EntryID);
		if (DragAnim != null)
			DragAnim.CrossFade("Play", 0);
	}
	public virtual void OnDrag(PointerEventData eventData)
	{
		if (!Active || !Draggable) return;
		Vector2 point;
		// The mouse position is converted into the canvas rect's local space with the canvas
		// camera and then back to world space, so the icon lands under the cursor.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(myCanvas.transform as RectTransform, Input.mousePosition, myCanvas.worldCamera, out point);
		ClickTarget.position = myCanvas.transform.TransformPoint(point);

		// Refreshes the count text during the drag when the recipe Init has set up the action.
		ActionOnDrag.Execute();
	}
	public virtual void OnEndDrag(PointerEventData eventData)
	{
		if (!Active || !Draggable) return;

		ResetPosition();
		PlayReverse(true);

		// A missing event, or a release less than 64 pixels from the press point, counts as a
		// click: press at (100,100) and release at (140,130) is 50 away, so onlyClick is true.
		var onlyClick = (eventData == null || (eventData.position - eventData.pressPosition).magnitude < 64f);
		UIEventManager.RecipeDragEnd(EntryID, onlyClick);
	}

	private Action ActionOnDrag;

	public override void Init(DatabaseEntry _entry, Color _color, string _text, bool _isActive = true)
	{
		// Drops the count refresh left from a previous recipe before the slot is rebuilt.
		ActionOnDrag = null;

		Recipe = null;
		RecipeItemShown = null;

		if (NeedLevelText != null)
		{
			NeedLevelText.gameObject.SetActive(false);
			NeedLevelText.text = string.Empty;
		}
		
		ResetPosition();
		OwnerCategory = EntityCategory.None;
		base.Init(_entry, _color, _text, _isActive);
	}

	public void Init(Sprite _basket, EntityCategory _ownerCategory, bool _isActive)
	{
		// Uses the overridden Init so recipe and position state are reset before the sprite is
		// set.
		Init(null, Color.white, null, _isActive);
		OwnerCategory = _ownerCategory;

		SetImage(_basket);
	}

	public void Init(ItemCraftData _recipe, EntityCategory _ownerCategory, bool _showItemCount = false, int _componentIndex = -1)
	{
		if (_recipe == null)
		{
			// A null recipe only clears the icon sprite and returns.
			Init((Sprite)null, null);
			return;
		}

		var isLevelEnough = Player.Current.level >= _recipe.Level;
		// The "?" placeholder is non-empty, so the base Init shows the count panel; the action
		// below replaces it with real numbers straight away.
		var str = _showItemCount && isLevelEnough ? "?" : null;
		Init(_recipe.Item, Color.white, str, isLevelEnough);
		OwnerCategory = _ownerCategory;

		Recipe = _recipe;
		// An index of -1, the default, or a recipe with no components shows the crafted item
		// itself; otherwise the given component.
		RecipeItemShown = _componentIndex < 0 || Recipe.Components.Count == 0 ? Recipe.Item : Recipe.Components.Get(_componentIndex);

		SetImage(RecipeItemShown.Data.icon);

		if (NeedLevelText != null)
		{
			NeedLevelText.gameObject.SetActive(!isLevelEnough);
			if (!isLevelEnough)
			{
				// Shown only when the player is below the recipe level; level 4 against a level 6
				// recipe shows "6".
				NeedLevelText.text = _recipe.Level.ToString();
			}
		}

		if (str != null)
		{
			ActionOnDrag = () =>
			{
				string text;
				Color color;
				GetItemCount(out text, out color);
				CountText.text = text;
				CountText.color = color;
			};

			ActionOnDrag.Execute();
		}
	}

	private void GetItemCount(out string _text, out Color _color)
	{
		_color = Color.white;
		var ownedCount = Player.Current.Items.ItemCount(RecipeItemShown.id);

		// For a farm owner with none of the item owned and the item fully spent on the farm, the
		// count reads "1" in WarningColor.
		if ((OwnerCategory == EntityCategory.Farm) && (ownedCount == 0) && EntityFarm.IsAllSpent(RecipeItemShown.id))
		{
			_color = WarningColor;
			_text = "1";
			return;
		}

		// When the shown item is this slot's own entry there is no target, so the owned count
		// stays white; otherwise owning 2 with 3 needed turns it BadColor.
		var needCount = RecipeItemShown.Data == Entry ? -1 : RecipeItemShown.Count.count;
		if (needCount >= 0)
		{
			_text = ownedCount.ToString();
			_color = ownedCount >= needCount ? Color.white : BadColor;
		}
		else
		{
			_text = ownedCount.ToString();
		}
	}

	public override void ShowHint()
	{
		if (Recipe != null)
		{
			// Recipes whose item has a positive count get the recipe hint, the rest get the plain
			// item hint.
			if (Recipe.Item.Count > 0) GUIManager.Instance.GetWindow<UIReceipeHint>().Init(Recipe);
			else GUIManager.Instance.GetWindow<UIItemHint>().Init(Recipe.Item);
		}
		else
		{
			base.ShowHint();
		}
	}

	public override void HideHint()
	{
		if (Recipe != null)
		{
			// Follows the same test as ShowHint so the window type that was opened is the one
			// closed.
			if (Recipe.Item.Count > 0) GUIManager.Instance.CloseWindow<UIReceipeHint>();
			else
				GUIManager.Instance.CloseWindow<UIItemHint>();
		}
		else
		{
			base.HideHint();
		}
	}
}
