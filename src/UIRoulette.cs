using System.Collections;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The roulette window: one spin each time it opens. The wheel turns for spinTime seconds, slowing
/// down, and stops on a random sector, whose reward the player gets. While it turns, rolling is set
/// (LookDown keeps the sector icons upright).
/// </summary>
public class UIRoulette : WindowBase
{
	/// <summary>
	/// True while a wheel turns.
	/// </summary>
	public static bool rolling;

	[SerializeField]
	Transform wheel;
	[SerializeField]
	Button spinButton;
	[SerializeField]
	Button closeButton;
	/// <summary>
	/// The icons of the sectors' rewards, one a sector, in the order of sectors.
	/// </summary>
	[SerializeField]
	GUIList sectorIcons;

	/// <summary>
	/// The rewards of the wheel's sectors, clockwise from the pointer.
	/// </summary>
	public Item[] sectors = new Item[0];
	public float spinTime = 4f;
	/// <summary>
	/// Whole turns the wheel makes before it stops on its sector.
	/// </summary>
	public int turns = 3;

	/// <summary>
	/// The sector the last spin stopped on, or -1 before a spin.
	/// </summary>
	public int LastSector { get; private set; }

	protected override void Awake()
	{
		spinButton.onClick.AddListener(Spin);
		closeButton.onClick.AddListener(() => Close());
		base.Awake();
	}

	public override void OnOpen()
	{
		LastSector = -1;
		sectorIcons.Clear();
		for (int i = 0; i < sectors.Length; i++)
			(sectorIcons.getElement(i) as ItemPrefab).Init(sectors[i], "+" + sectors[i].Count, true);
		spinButton.gameObject.SetActive(sectors.Length > 0);
		base.OnOpen();
	}

	/// <summary>
	/// A spinning wheel keeps the window open until it stops and pays.
	/// </summary>
	protected override bool TryClose()
	{
		return !rolling;
	}

	public override void OnClose()
	{
		spinButton.gameObject.SetActive(false);
		base.OnClose();
	}

	/// <summary>
	/// Starts the window's one spin.
	/// </summary>
	public void Spin()
	{
		if (rolling || sectors.Length == 0 || !spinButton.gameObject.activeSelf)
			return;

		spinButton.gameObject.SetActive(false);
		StartCoroutine(Roll(Random.Range(0, sectors.Length)));
	}

	IEnumerator Roll(int _sector)
	{
		rolling = true;
		float sectorAngle = 360f / sectors.Length;
		float from = wheel.localEulerAngles.z % 360f;
		float to = turns * 360f + _sector * sectorAngle;
		float time = 0f;

		while (time < spinTime)
		{
			time += Time.deltaTime;
			// Eases out: fast at first, slowing to a stop on the sector.
			float t = 1f - Mathf.Pow(1f - Mathf.Clamp01(time / spinTime), 3f);
			wheel.localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(from, to, t));
			yield return null;
		}

		rolling = false;
		LastSector = _sector;
		Player.Current.Items.AddItem(new Item(sectors[_sector]), wheel.gameObject, StatisticTag.NONE, ProcessMethod.NoCheck);
	}

	protected override void OnDisable()
	{
		// A wheel hidden with its scene stops turning.
		rolling = false;
		base.OnDisable();
	}
}
