/*
 * Shows an NPC customer's quest window, with the needed items, the visible rewards, a timer when
 * the quest has one and a posed 3D copy of the customer. Open and Show lead to Init, which starts
 * the InitTask and InitReward coroutines; InitReward ends by reusing or spawning the mob copy and
 * starting its idle animation loop. Dropping a recipe into the window tries to pay the listed
 * needs and complete the quest, and the two buttons either close the window or reject the quest.
 * OnClose unsubscribes, hides the mob copies and lets the NPC walk again unless a sale happened.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;

public class UIMobsInterface: WindowBase
{
	[SerializeField] Text timeText;
	[SerializeField] GroupLayoutPool taskItems;
	[SerializeField] GUIList rewardItems;

	public Button waitButton;
	public Button noButton;

	/// <summary>
	/// The customer is set by Init and read by every handler, so none of them can run before Init.
	/// </summary>
	EntityNPC _entityCustomer;
	/// <summary>
	/// InitTask builds this list with one Item per quest task and that task's count; TrySell pays
	/// it, and ShowItem looks only at its first entry.
	/// </summary>
	List<Item> _needs;
	public GameObject needs;
	public GameObject timePanel;

	[SerializeField] Text bubbleText;
	[SerializeField] Text MobNameText;

	/// <summary>
	/// Seconds between random animation switches in UpdateAnimation.
	/// </summary>
	[SerializeField] float animDelay = 8f;

	/// <summary>
	/// This is set true only when TrySell completes the quest and is reset in OnOpen; OnClose reads
	/// it to decide whether the NPC starts moving again.
	/// </summary>
	bool didSell = false;
	public GameObject mobParent;
	/// <summary>
	/// Holds the spawned mob copies, each named after its customer's EntityData name, so a kind of
	/// mob is instantiated once and reused after that.
	/// </summary>
	List<GameObject> allMobs = new List<GameObject>();

	void RecipeDragStart(int itemId)
	{
	}
	
	void RecipeeDragEnd(int _itemId, bool _isCanceled)
	{
		if (_isCanceled)
			return;

		OnRecieptEnter();
	}

	void OnRecieptEnter()
	{
		TrySell();
	}

	void TrySell()
	{
		// Payment is tried only if the quest is ready or can be skipped; otherwise the drop does
		// nothing.
		if (!_entityCustomer.Quest.IsSkipable && !_entityCustomer.Quest.ready)
			return;
		
		// On a successful completion the callback marks the sale before Close, so OnClose won't
		// restart the NPC's movement.
		Payment.Pay(_needs, StatisticTag.CitizenTask, delegate {
				if (_entityCustomer != null && _entityCustomer.TryCompleteQuest())
				{
					didSell = true;
					this.Close();
				}
				else
				{
					didSell = false;
				}
		}, null, _entityCustomer.ViewGameObject);
	}

	void StartClickerAnim(GameObject clicker)
	{
		// This stops every coroutine on the window, including an earlier UpdateAnimation loop, so
		// at most one loop runs at a time.
		StopAllCoroutines();
		
		List<UnitAppearance.AnimationState> states = new List<UnitAppearance.AnimationState>();
		var appearance = clicker.GetComponent<UnitAppearance>();
		if (appearance != null)
		{
			states = appearance.IdleAnimationStates;
		}

		var mobAnimator = clicker.GetComponentInChildren<Animator>();
		if (mobAnimator != null)
		{
			// A mob named "girl" plays "cry" once with no loop, and every other mob gets the
			// looping greet/wait cycle.
			if (clicker.name == "girl")
			{
                mobAnimator.CrossFade("cry", 0f);
                StopAllCoroutines();
			}
			else
			{
				StartAnim(mobAnimator);
			}
		}
	}
	
	void HideMobsPrefabs()
	{
		foreach (var task in allMobs)
		{
			task.SetActive(false);
		}
	}

	void ShowMobsPrefab(GameObject prefab)
	{
		// All copies are hidden first, so at most one is visible; a cached copy whose name matches
		// is reused, and the prefab is instantiated only if none matches.
		HideMobsPrefabs();
		foreach (var task in allMobs)
		{
			if(_entityCustomer.EntityData.name == task.name)
			{
				task.SetActive(true);
				StartClickerAnim(task);
				return;
			}
		}
		
		SetMobsPrefab(prefab);
	}

	void SetMobsPrefab(GameObject prefab)
	{
		var mob = Instantiate(prefab);
		
		// The copy is for display only, so each of these gameplay components is disabled if the
		// prefab has it.
		var mobath = mob.GetComponent<UnitAppearance>();
		if(mobath != null)
			mobath.enabled = false;
		var billboard = mob.GetComponent<Billboard>();
		if(billboard != null)
			billboard.enabled = false;
		var unit = mob.GetComponent<YardUnit>();
		if(unit != null)
			unit.enabled = false;
		var box = mob.GetComponent<BoxCollider>();
		if(box != null)
			box.enabled = false;
		var cobj = mob.GetComponent<ClickerObject>();
		if(cobj != null)
			cobj.enabled = false;
		var rvo = mob.GetComponent<Pathfinding.RVO.RVOController>();
		if(rvo != null)
			rvo.enabled = false;
		
        mob.gameObject.layer = 5;
        // The name is the key that ShowMobsPrefab matches on later openings.
        mob.name = _entityCustomer.EntityData.name;
        mob.transform.SetParent(mobParent.transform);
		// The true argument includes inactive children, because setting the layer on the root
		// alone doesn't change its children.
		var transforms = mob.GetComponentsInChildren<Transform>(true);
		mob.layer = 5;
		foreach(Transform t in transforms)
		{
			t.gameObject.layer = 5;
		}
		mob.SetActive(false);
        mob.transform.SetParent(mobParent.transform);
		mob.transform.localPosition = Vector3.zero;
		// The copy sits at the parent's origin at a quarter of its scale.
		mob.transform.localScale = new Vector3(.25f,.25f,.25f);
		mob.transform.rotation = new Quaternion(0f, 0f, 0f,  0f);
		mob.SetActive(true);

		allMobs.Add(mob);
		
		StartClickerAnim(mob);
	}

	void StartAnim(Animator anim, string animName = "stay_hello")
	{
		anim.CrossFade(animName, 0f);
		StopAllCoroutines();
		StartCoroutine(UpdateAnimation(anim));
	}

    IEnumerator UpdateAnimation(Animator mobAnimator, string animName = "stay_hello")
    {
		while (true)
		{
			yield return new WaitForSeconds(animDelay);
			// Int Range excludes its upper bound, so it returns 0 or 1, giving each state a 50%
			// chance every animDelay seconds (8 by default).
			string nextState = UnityEngine.Random.Range(0, 2) == 0 ? animName : "stay_wait";
			mobAnimator.CrossFade(nextState, 0f);
		}
    }

    /// <summary>
    /// Despite the parameter name, InitReward passes the customer's prefab here.
    /// </summary>
    public void ShowMob(GameObject entityCustomer)
	{
		mobParent.SetActive(true);
		ShowMobsPrefab(entityCustomer);
	}

	void ShowItem()
	{
		// The window is closed first, and then only the first needed item is searched for.
		Close();

		var item = _needs != null && _needs.Count > 0 ? _needs[0] : null;
		if (item == null)
			return;

		List<Extensions.Producer> producers = item.GetProducers(Extensions.ProducerType.Entity|Extensions.ProducerType.Clicker|Extensions.ProducerType.NPC|Extensions.ProducerType.CristmasTree|Extensions.ProducerType.Achievement);
		if (producers.Count > 0)
		{
			List<GameObject> objects = new List<GameObject>();
			foreach (var producer in producers)
			{
				objects.Add(producer.Object);
			}
			if (objects.Count > 0)
			{
				Extensions.Producer tree = producers.Find(x => x.Type == Extensions.ProducerType.CristmasTree);
				// The camera goes to the nearest producer, and a CristmasTree producer is dropped
				// from the candidates only if another producer is left.
				if (tree != null && producers.Count > 1)
					objects.Remove(tree.Object);
				
				GameCamera.instance.ShowObject(GameCamera.instance.FindNearest(objects).transform);
			}
		}
		else
		{
			// If no producer is found on the map, the first clicker temp whose Index makes the
			// item is passed to ShowAppearTimer.
			var producer = ClickerManager.Instance.GetProducer(item.id);
			if (producer.Length > 0)
			{
				var clickerList = ClickerManager.Instance.temps.Find(x => producer.Contains(x.Index));
				StartCoroutine(ClickerManager.Instance.ShowAppearTimer(clickerList));
			}
			else
			{
				List<EntityData> types = item.GetProducerTypes();
				if (types.Count > 0)
				{
					// The next fallback opens the shop on the first entity type that makes the
					// item.
					ShopWindow.Show(types[0]);
				}
				else
				{
					// Для квестов которые у нас были до заводов
					if (_entityCustomer.Quest == null || _entityCustomer.Quest.IsSkipable)
						return;

					// The item is spawned only if the quest isn't skippable, the player holds none
					// of it, and no incomplete premade quest lists it as a reward.
					if (Mimenia.SDK.Player.Current.Items.ItemCount(item.id) > 0)
						return;

					foreach (TaskData taskData in TaskDatabase.instance.entries)
					{
						foreach (var task in taskData.PremadeQuests)
						{
							if (Mimenia.SDK.Player.Current.Tasks.QuestIsComplete(task))
							{
								continue;
							}

							if (task.rewards.Contains(t => t.itemID == item.id))
							{
								return;
							}
						}
					}
					
					Debug.LogError("Spawned " + item.name + " since player can't recieve it anymore.");

					// The item is dropped at a random point of a random unlocked area, and the
					// camera is moved to it.
					var area = AreaManager.instance.AreasUnlocked.GetRandom();
					ItemObject itemGO = ItemObject.Create(item, area.ZoneBorder.GetRandomPoint());
					GameCamera.instance.ShowObject(itemGO.transform);
				}
			}
		}
	}
	void CancelQuest()
	{
		// didSell stays false here, so OnClose makes the rejected NPC move again.
		_entityCustomer.TryRejectQuest();
		Close();
	}
	
	public override void OnOpen()
	{
		didSell = false;
		// These subscriptions and button listeners are added on each opening and removed in
		// OnClose, so handlers don't pile up over repeated openings.
		UIEventManager.OnRecipeDragStart += RecipeDragStart;
		UIEventManager.OnRecipeeDragEnd += RecipeeDragEnd;
		
		waitButton.onClick.AddListener(Close);
		noButton.onClick.AddListener(CancelQuest);
	}

	public override void OnClose()
	{
		if (_entityCustomer != null && !didSell)
		{
			_entityCustomer.MoveStart();
		}

		UIEventManager.OnRecipeDragStart -= RecipeDragStart;
		UIEventManager.OnRecipeeDragEnd -= RecipeeDragEnd;
		
		HideMobsPrefabs();
		StopAllCoroutines();
		FloatingGUI.Hide(gameObject);
		
		waitButton.onClick.RemoveAllListeners();
		noButton.onClick.RemoveAllListeners();
	}

	public static void Show(EntityCitizen entity)
	{
		var window = GUIManager.Instance.GetWindow<UIMobsInterface>();
		window.Open();
		
		// Init runs only if Open actually opened the window.
		if(window.IsOpened)
			window.Init(entity);
	}

	public override bool Open(EntityBase _entity)
	{
		var entity = _entity as EntityNPC;
		if (entity == null || entity.Quest == null)
			return false;
		
		entity.MoveStop();
		
		if (Open())
		{
			Init(entity);
			return true;
		}

		return false;
	}

	IEnumerator InitTask(IList<QuestTask> tasks, bool _isActive = true)
	{
		// Pool slots are reused by index, and _needs is rebuilt in the same loop, so it matches
		// the shown tasks one to one.
		taskItems.Clear();

		int i = 0;
		_needs = new List<Item>();
		foreach (QuestTask task in tasks)
		{
			var item = taskItems.getElement(i).GetComponent<DragItemPrefab>();
			item.Init(task.Item, true, _isActive);
			_needs.Add(new Item(task.itemID, task.itemCount));
			i++;
		}

		// The single yield only makes this a coroutine, because all the work runs before it, on
		// the frame it starts.
		yield return null;
	}

	void Init(EntityNPC entity)
	{
		_entityCustomer = entity;

		// We need to display any completed quest that we can complete, so they need available is set to true.
		bool reqAvailable = true;
		bool reqCompleted = true;
		// With a quest, items are shown as available if it is ready or skippable; a quest that is
		// neither gives false, and the task items are drawn inactive.
		if (_entityCustomer.Quest != null)
		{
			reqCompleted = _entityCustomer.Quest.ready;
			reqAvailable = reqCompleted || _entityCustomer.Quest.IsSkipable;
		}

		needs.SetActive(true);
		rewardItems.gameObject.SetActive(true);
		// The reject button appears only for a skippable quest or when there is no quest.
		noButton.gameObject.SetActive(_entityCustomer.Quest == null || _entityCustomer.Quest.IsSkipable);

		MobNameText.text = _entityCustomer.name.Localize();
		
		timePanel.SetActive(entity.Quest.time > 0);
		StopAllCoroutines();
		StartCoroutine(InitTask(entity.Quest.tasks, reqAvailable));
		if (entity.Quest.time > 0)
		{
			timeText.text = Clocks.SecToTime(entity.Quest.time);
			timeText.gameObject.SetActive(true);
		}
		else
		{
			timeText.gameObject.SetActive(false);
		}
		
		StartCoroutine(InitReward(entity.Quest.rewards));
		entity.MoveStop();
	}

	IEnumerator InitReward(IList<QuestReward> rewards)
	{
		// Hidden rewards use no slot, so with rewards [shown, hidden, shown] slots 0 and 1 are
		// filled.
		rewardItems.Clear(0);
		
		int i = 0;
		foreach (var reward in rewards)
		{
			if (reward.visibility == QuestRewardVisibility.Hidden)
				continue;

			var item = (ItemPrefab) rewardItems.getElement(i);
			item.Init(reward.Item, false, true);
			i++;
		}

		// The mob copy appears one frame after the rewards are filled.
		yield return null;
		
		ShowMob(_entityCustomer.EntityData.prefab);
	}
}
