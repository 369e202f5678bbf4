/*
 * Runs an order board: a fixed-size array of quest slots, sized from the player's level, is filled
 * from delivery targets or a default generator and changed by completion, rejection cooldowns and
 * speed-ups. Completing an order either swaps items at once or, with DoPendRewards, charges the
 * order's items and holds its rewards in Rewards until the map object is selected. An optional
 * Vehicle found in the view is sent out on each completion, and its return raises OnAvailable.
 * Reward collection is refused while that vehicle is unavailable. Events let views and tutorial
 * conditions react, and Tasks and Rewards are saved under "t" and "rew".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

public class EntityBoard : EntityBase
{
	#region Enums

	/// <summary>
	/// A place an order can come from; its index in PossibleTargets is stored in each quest's
	/// questGiver, so reordering the array points existing quests at other targets.
	/// </summary>
	[Serializable]
	public class DeliveryTarget
	{
		[Tooltip("Имя цели заказа")]
		public StringLocale Name;

		[Tooltip("Иконка цели заказа")]
		public Icons Image;

		[Tooltip("Положение объекта на карте")]
		[VectorPositioner]
		public Vector3 Position;

		[Tooltip("Уникальный генератор. Если не указан - используется стандартный")]
		[Id(typeof(TaskDatabase))]
		public int TaskId;

		[Tooltip("Максимальное число заказов от данной цели одновременно")]
		public int MaxTasks = 1;

		[Tooltip("Минимальный уровень с которого данная цель стает доступна")]
		public int Level = 1;
	}

	#endregion

	#region Fields

	[SerializeField]
	[Tooltip("Здание, на факт ремонта которого опирается сущность")]
	[Id(typeof(EntityDatabase))]
	private int station;

	/// <summary>
	/// Cooldown added to Clocks.time when a quest is rejected; at level 3 it is 180.
	/// </summary>
	[SerializeField]
	[ExpressionArgument("L", 1, "Уровень игрока")]
	private Expression questRejectWait = new Expression("60 * L");

	[SerializeField]
	[Tooltip("Генератор заказов доски")]
	[Id(typeof(TaskDatabase))]
	private int taskGenerator;
	public int RequiredLevel = 1;
	public bool DoPendRewards;

	/// <summary>
	/// Slot count; at level 4 it is min(9, 2 + 1) = 3, and it reaches the cap of 9 at level 28.
	/// </summary>
	[SerializeField]
	[Tooltip("Количество заказов, доступных на доске")]
	[ExpressionArgument("L", 1, "Уровень игрока")]
	private Expression taskCount = new Expression("min(9, 2 + L * 0.25)");

	public DeliveryTarget[] PossibleTargets = new DeliveryTarget[0];

	private ComponentMapObjectData map;
	/// <summary>
	/// Pending items, merged without duplicates by Pay and PlayFirstApperance and handed over by
	/// TakeRewards.
	/// </summary>
	public readonly List<Item> Rewards = new List<Item>();

	#endregion

	#region Properties

	public Vehicle Vehicle { get; private set; }

	public bool IsUnlocked => Player.level >= RequiredLevel;

	public bool IsAvailable => Vehicle == null || Vehicle.available;

	public TaskData TaskGenerator => TaskDatabase.instance[taskGenerator];

	public virtual int TaskCount => taskCount.EvaluateToInt(new Expression.Arg("L", Player.level));

	/// <summary>
	/// A null entry is a slot waiting to be filled; an entry with time &gt; 0 is a rejected quest
	/// cooling down that keeps its slot until that time passes.
	/// </summary>
	[NotNull] public QuestInfo[] Tasks { get; private set; }

	public bool GotRewards => Rewards.Count > 0;

	#endregion

	#region Events

	public event Action<EntityBoard, QuestInfo> OnQuestComplete;

	public event Action<EntityBoard, QuestInfo> OnQuestRejected;

	public event Action<EntityBoard> OnGenerateTasks;

	public event Action OnUnlocked;

	public event Action OnAvailable;

	public event Action OnBeforeCollectReward;

	public event Action<bool> OnCollectReward;

	#endregion

	#region Unity Events

	/// <summary>
	/// Tasks starts empty so it is never null before Start or Deserialize; the level-up handler is
	/// removed again in Destroy.
	/// </summary>
	protected override void Init()
	{
		base.Init();
		Tasks = new QuestInfo[0];
		Player.OnLevelUp += OnLvlUP;

		map = GetData<ComponentMapObjectData>();
		map.IsDraggable = false;
		map.OnSelectFirst += Clicked;
	}

	protected virtual bool Clicked(bool _b)
	{
		return TakeRewards();
	}

	/// <summary>
	/// Selecting the map object leads here. OnBeforeCollectReward fires before the add, and Rewards
	/// is cleared only when AddItems succeeds, so a failed add keeps them for a later try.
	/// </summary>
	public bool TakeRewards()
	{
		if (Rewards.Count == 0 || !IsAvailable)
			return false;
		OnBeforeCollectReward.Execute();
		if (Player.Items.AddItems(Rewards, Vehicle != null ? Vehicle.gameObject : ViewGameObject,
			    StatisticTag.RECIPE))
		{
			OnCollectReward.Execute(true);
			Rewards.Clear();
			return true;
		}

		OnCollectReward.Execute(false);
		return false;
	}

	private void OwnerRepaired()
	{
		GenerateTasks();
		OnUnlocked.Execute();
		if (Vehicle != null)
			Vehicle.Summon();
	}

	public override void Start()
	{
		base.Start();
		GenerateTasks(false);
	}
	
	public void PlayFirstApperance(IList<Item> _items)
	{
		PlayerItems.AddItemsToListWithoutDuplicates(_items, Rewards);
		if (Vehicle != null)
			Vehicle.PlayFirstAppearance();
	}

	private void OnClickOwner(bool _b)
	{
		map.OnObjectSelect();
	}

	public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
	{
		Player.OnLevelUp -= OnLvlUP;
		base.Destroy(_isClearing, _removeViewObject);
	}

	/// <summary>
	/// Reaching exactly RequiredLevel unlocks the board and rebuilds every slot; any other level-up
	/// only fills empty slots, which also resizes Tasks when TaskCount has grown.
	/// </summary>
	private void OnLvlUP(Player _player)
	{
		if (_player != Player)
			return;
		if (RequiredLevel == Player.level && IsUnlocked)
		{
			OnUnlocked.Execute();
			GenerateTasks();
		}
		else
			GenerateTasks(false);
	}

	/// <summary>
	/// With DoPendRewards the rewards wait in Rewards; otherwise the items are exchanged straight
	/// away and OnCollectReward(true) fires before the quest is closed.
	/// </summary>
	public void TryCompleteQuest(QuestInfo _quest, GameObject _dropObject = null)
	{
		if (DoPendRewards)
			Pay(_quest);
		else
			_QuestHelper.TryExchangeItems(_quest, StatisticTag.RECIPE,
				() =>
				{
					OnCollectReward.Execute(true);
					DoCompleteQuest(_quest);
				}, Player, ViewGameObject);
	}

	private void Pay(QuestInfo _quest)
	{
		Payment.Pay(_QuestHelper.ToItems(_quest.tasks), StatisticTag.RECIPE, () =>
		{
			PlayerItems.AddItemsToListWithoutDuplicates(_QuestHelper.ToItems(_quest.rewards), Rewards);
			DoCompleteQuest(_quest);
		}, null, Vehicle == null ? null : Vehicle.gameObject);
	}

	/// <summary>
	/// The vehicle goes to the target's Position, or is sent without one when no target matches
	/// questGiver (-1 for quests from the default generator). The slot is then cleared and
	/// refilled.
	/// </summary>
	private void DoCompleteQuest(QuestInfo _quest)
	{
		Player.Tasks.QuestComplete(_quest);
		OnQuestComplete.Execute(this, _quest);
		if (Vehicle != null)
		{
			var target = PossibleTargets.Get(_quest.questGiver);
			if (target == null)
				Vehicle.Send();
			else
				Vehicle.Send(target.Position);
		}

		Tasks.Replace(_quest, null);
		GenerateTasks(false);
	}

	/// <summary>
	/// Rejection is delegated to Player.Tasks first; on success the quest keeps its slot with a
	/// cooldown end time, and the timer coroutine starts only when a view object exists.
	/// </summary>
	public bool TryRejectQuest(QuestInfo _quest)
	{
		if (!Player.Tasks.QuestReject(_quest))
			return false;
		_quest.time = Clocks.time + questRejectWait.EvaluateToInt(new Expression.Arg("L", Player.level));
		OnQuestRejected.Execute(this, _quest);
		if (ViewObject != null)
			ViewObject.StartCoroutine(RQuestWaiter());
		return true;
	}

	/// <summary>
	/// Waits one frame, then checks the slots every second; expired cooldowns reset time to -1 and
	/// free the slot for refilling, and the loop ends once no cooldown is still running.
	/// </summary>
	private IEnumerator RQuestWaiter()
	{
		yield return null;
		var waiter = new WaitForSeconds(1);
		while (true)
		{
			var gotTimers = false;
			var needUpdate = false;
			for (var a = Tasks.Length - 1; a >= 0; a--)
			{
				var q = Tasks[a];
				if (q.time <= 0)
					continue;
				if (Clocks.time < q.time)
					gotTimers = true;
				else
				{
					q.time = -1;
					Tasks[a] = null;
					needUpdate = true;
				}
			}

			if (needUpdate)
				GenerateTasks(false);
			if (!gotTimers)
				yield break;
			yield return waiter;
		}
		// ReSharper disable once IteratorNeverReturns
	}

	/// <summary>
	/// Does nothing once the cooldown has passed; otherwise the remaining time sets a gem price,
	/// and paying frees the slot for a new quest.
	/// </summary>
	public void SpeedUp(QuestInfo _quest)
	{
		if (_quest.time < Clocks.time)
			return;
		Payment.Pay(new Item(Player.Current.Items.Gems.id,
			GamePricing.SpeedUpPrice((int) (_quest.time - Clocks.time), EntityData.Category)),
			StatisticTag.SPEED_BOOST,
			() =>
			{
				Tasks[Tasks.IndexOf(_quest)] = null;
				GenerateTasks(false);
			}, null, Vehicle == null ? null : Vehicle.gameObject);
	}

	/// <summary>
	/// Does nothing while the board is locked. Passing true first offers each existing quest to
	/// Player.Tasks.QuestReject and clears the slots where that succeeds.
	/// </summary>
	public void GenerateTasks(bool _overrideExisting = true)
	{
		if (!IsUnlocked)
			return;
		var count = TaskCount;
		// On a size change, entries are copied by index, so shrinking drops the highest slots.
		if (Tasks.Length != count)
		{
			var old = Tasks;
			Tasks = new QuestInfo[count];
			for (var a = count - 1; a >= 0; a--)
				Tasks[a] = old.Get(a);
		}

		if (_overrideExisting)
			for (var a = Tasks.Length - 1; a >= 0; a--)
			{
				var q = Tasks[a];
				if (q != null && !Player.Tasks.QuestReject(q))
					continue;
				Tasks[a] = null;
			}

		var wasChanged = false;
		for (var a = Tasks.Length - 1; a >= 0; a--)
		{
			if (Tasks[a] != null)
				continue;
			// The new quest is placed before the next slot is checked, so FreeTarget counts it and
			// a target's MaxTasks holds within a single pass.
			var deliveryTarget =
				Array.FindAll(PossibleTargets, FreeTarget).GetRandom();
			// The board's TaskGenerator is used when no target is free or the target's TaskId
			// finds nothing in TaskDatabase.
			var task = Player.Tasks.AddQuest((deliveryTarget != null
				? TaskDatabase.instance[deliveryTarget.TaskId]
				: null) ?? TaskGenerator);
			task.questGiver = (sbyte) (deliveryTarget != null ? PossibleTargets.IndexOf(deliveryTarget) : -1);
			wasChanged = true;
			Tasks[a] = task;
		}

		if (wasChanged)
			OnGenerateTasks.Execute(this);
	}

	/// <summary>
	/// A target qualifies once the player reaches its Level and fewer slots than MaxTasks name it;
	/// with MaxTasks 1, one slot with its index already excludes it.
	/// </summary>
	private bool FreeTarget(DeliveryTarget _deliveryTarget)
	{
		if (Player.level < _deliveryTarget.Level)
			return false;
		var index = PossibleTargets.IndexOf(_deliveryTarget);
		var ignores = 0;
		for (var a = Tasks.Length - 1; a >= 0; a--)
		{
			var q = Tasks[a];
			if (q != null && q.questGiver == index)
				ignores++;
		}

		return ignores < _deliveryTarget.MaxTasks;
	}

	/// <summary>
	/// Restarting the waiter here lets cooldowns loaded from a save expire without a new rejection.
	/// </summary>
	protected override void OnViewEnable()
	{
		base.OnViewEnable();
		Vehicle = GetViewComponentInChildren<Vehicle>();
		if (Vehicle != null)
		{
			Vehicle.onReturn += CallAvailable;
			if (IsUnlocked)
				Vehicle.PlayFirstAppearance();
		}

		ViewObject.StartCoroutine(RQuestWaiter());
	}

	private void CallAvailable()
	{
		OnAvailable.Execute();
	}

	protected override void OnViewDisable()
	{
		base.OnViewDisable();
		if (Vehicle != null)
			Vehicle.onReturn -= CallAvailable;
		Vehicle = null;
	}

	#endregion

	#region ISerializeable

	public override JsonObject Serialize()
	{
		var res = base.Serialize();
		res["t"] = Tasks.Serialize();
		if (Rewards.Count > 0)
			res["rew"] = Rewards.Serialize();
		return res;
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		var tasks = _data.Get<JsonArray>("t");
		// CountSafe gives the size even when "t" is missing, and each saved quest is registered
		// again through Player.Tasks.AddQuest.
		Tasks = new QuestInfo[tasks.CountSafe()];
		if (tasks != null)
			for (var b = tasks.Count - 1; b >= 0; b--)
				Tasks[b] = Player.Tasks.AddQuest((JsonObject) tasks[b]);
		Rewards.Clear();
		Rewards.AddRange(_data.Deserialize<Item>("rew"));
		var needGenerate = false;
		for (var a = Tasks.Length - 1; a >= 0; a--)
		{
			var q = Tasks[a];
			// Empty slots and cooldowns that ended while unloaded both lead to one fill pass that
			// keeps the remaining quests.
			if (q == null || q.time > 0 && q.time < Clocks.time)
			{
				if (q != null)
				{
					q.time = -1;
					Tasks[a] = null;
				}

				needGenerate = true;
			}
		}

		if (needGenerate)
			GenerateTasks(false);
	}

	#endregion
}
