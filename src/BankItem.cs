/*
 * Shows one bank bundle. Init swaps in a fresh copy of the bundle's prefab and badge and fills the
 * type icon, price and amount. A click on the row's Button buys the stored VirtualGood through
 * Bank.Buy.
 */
using Mimenia.SDK;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

public class BankItem : GUIItem
{
	[SerializeField]
	Image typeImage;
	[SerializeField]
	Image bedgeImage;
	[SerializeField]
	Text countText;
	[SerializeField]
	Text priceText;
	int id;
	VirtualGood good;

	GameObject itemObject;

	[SerializeField] GameObject bg;

	[SerializeField]
	GameObject bagePlace;

	public void Init(int id, VirtualGood _good, Sprite typeSprite, GameObject pPrefab, GameObject pBadge, string price, int amount)
	{
		// A reused row destroys its previous prefab copy, so only one copy sits under bg.
		if (itemObject != null)
		{
			Destroy(itemObject);
		}
		itemObject = Instantiate(pPrefab);
		// SetParent keeps the world transform, so the local scale and position are reset to centre
		// the copy at unit size.
		itemObject.transform.SetParent(bg.transform);
		itemObject.transform.localScale = Vector3.one;
		itemObject.transform.localPosition = Vector3.zero;

		good = _good;
		typeImage.sprite = typeSprite;
		priceText.text = price;
		countText.text = amount.ToString();

		// Only the first badge child is removed, and DestroyImmediate removes it at once rather
		// than at the end of the frame.
		if (bagePlace.transform.childCount > 0)
		{
			var bd = bagePlace.transform.GetChild(0).GetComponent<MonoBehaviour>();
			bd.GetComponent<Image>().enabled = false;
			GameObject.DestroyImmediate(bd.gameObject);
		}

		// A null badge prefab leaves the row without a badge.
		if (pBadge != null)
		{
			var b = Instantiate(pBadge);
			b.transform.SetParent(bagePlace.transform);
			b.transform.localPosition = Vector3.zero;
			b.transform.localScale = Vector3.one;
		}
	}

	void OnEnable()
	{
		// The listener is added on enable and all listeners are removed on disable, so re-enabling
		// the row does not stack clicks.
		GetComponent<Button>().onClick.AddListener(OnClick);
	}

	void OnDisable()
	{
		GetComponent<Button>().onClick.RemoveAllListeners();
	}

	public void OnClick()
	{
		Bank.Buy(good);
	}
}
