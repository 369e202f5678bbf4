/*
 * Holds NPC order entries and, for each quest category, the formulas that size and price orders
 * and their rewards. Each CategorySettings groups Expression fields whose ExpressionArgument
 * attributes list the variables a formula may use, each with a sample value. The queries below
 * read the entries as TaskData and filter them by category or by reward item. The single shared
 * database is reached through instance.
 */
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// База данных опций заказов от NPC.
/// </summary>
public class TaskDatabase : Database
{
	/// <summary>
	/// Reads DataManager.tasks on every access, so it returns whatever object DataManager holds at
	/// that moment.
	/// </summary>
	public static TaskDatabase instance { get { return DataManager.tasks; } }

	/// <summary>
	/// One settings block per category; nothing here checks that categories are unique.
	/// </summary>
	public List<CategorySettings> Settings = new List<CategorySettings>();

	/// <summary>
	/// Цена (в текущей валюте) за каждую выполненную позицию заказа.
	/// </summary>
	[System.Serializable]
	public class CurrencyReward
	{
		/// <summary>
		/// Валюта
		/// </summary>
		public ItemData Type;

		/// <summary>
		/// Сколько платить за единицу товара.
		/// </summary>
		[ExpressionArgument("l", 1, "Уровень товара")]
		[ExpressionArgument("L", 1, "Уровень игрока")]
		[ExpressionArgument("C", 1, "Количество текущих товаров")]
		[ExpressionArgument("E", 10, "Опыт текущего товара")]
		[ExpressionArgument("P", 10, "Цена текущего товара")]
		public Expression PriceFormula = new Expression("P * C");

		/// <summary>
		/// Видимость данной награды в интерфейсе
		/// </summary>
		public Mimenia.SDK.Quests.QuestRewardVisibility Visibility = Mimenia.SDK.Quests.QuestRewardVisibility.Normal;

		/// <summary>
		/// Keeps the default "P * C" formula, which pays price times count; for example, P 10 and C
		/// 3 give 30.
		/// </summary>
		public CurrencyReward() { }
		/// <summary>
		/// Replaces the formula with a new Expression parsed from _expression, while Visibility
		/// keeps its Normal default.
		/// </summary>
		public CurrencyReward(ItemData _item, string _expression)
		{
			this.Type = _item;
			this.PriceFormula = new Expression(_expression);
		}
	}

	/// <summary>
	/// Default formulas traced with the sample values: TaskItemCount "PF * S / (SF * P)" gives 100
	/// * 1 / (4 * 10) = 2.5 items for one slot of a 100-value order. TaskPrice grows by 75 for each
	/// unit of R, and TaskPositionsMax is fixed at 4.
	/// </summary>
	[System.Serializable]
	public class CategorySettings
	{
		public Mimenia.SDK.Quests.QuestType Category;

		/// <summary>
		/// Общая цена заказа в зависимости от уровня.
		/// </summary>
		[ExpressionArgument("L", 1, "Уровень игрока")]
		[ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
		public Expression TaskPrice = new Expression("50 + 25*(R*3+L^1.3)");

		/// <summary>
		/// Общая количество товаров в заказе в зависимости от уровня.
		/// </summary>
		[ExpressionArgument("L", 1, "Уровень игрока")]
		[ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
		public Expression TaskSize = new Expression("3 + 0.5*(L^0.5)");

		/// <summary>
		///Количество товаров в заказе в зависимости от уровня.
		/// </summary>
		[ExpressionArgument("L", 1, "Уровень игрока")]
		[ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
		public Expression TaskPositionsMax = new Expression("4");

		/// <summary>
		/// Количество товаров в заказе в зависимости от уровня.
		/// </summary>
		[ExpressionArgument("P", 10, "Цена текущего товара")]
		[ExpressionArgument("S", 1, "Место, занимаемое данным товаром в заказе")]
		[ExpressionArgument("SF", 4, "Общее количество места в заказе")]
		[ExpressionArgument("L", 1, "Уровень игрока")]
		[ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
		[ExpressionArgument("E", 10, "Опыт текущего товара")]
		[ExpressionArgument("l", 1, "Уровень товара")]
		[ExpressionArgument("PF", 100, "Ориентировачная стоимость всего заказа")]
		public Expression TaskItemCount = new Expression("PF * S / (SF * P)");

		/// <summary>
		/// Takes the same variables as TaskItemCount except PF and SF.
		/// </summary>
		[ExpressionArgument("l", 1, "Уровень товара")]
		[ExpressionArgument("L", 1, "Уровень игрока")]
		[ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
		[ExpressionArgument("E", 10, "Опыт текущего товара")]
		[ExpressionArgument("P", 10, "Цена текущего товара")]
		[ExpressionArgument("S", 1, "Место, занимаемое данным товаром в заказе")]
		[Tooltip("Расчетная цена единицы товара. Нестандартные значения могут увеличить или уменьшить количество товаров в заказе в обход оптимизации цены.")]
		public Expression TaskPositionPrice = new Expression(string.Empty);

		/// <summary>
		/// Unlike the count formulas, this one can use stock on hand (C), active requests (A) and
		/// the item's weight (W).
		/// </summary>
		[Tooltip("Общая формула для расчета веса товара при выборе случаного из списка. Её задание может вызывать подтормаживания.")]
		[ExpressionArgument("A", 1, "Количество активных запросов на данный товар")]
		[ExpressionArgument("C", 1, "Количество данного товара на складе")]
		[ExpressionArgument("L", 1, "Уровень игрока")]
		[ExpressionArgument("l", 1, "Уровень товара")]
		[ExpressionArgument("W", 1, "Вес товара")]
		public Expression TaskWeightFormula = new Expression(string.Empty);

		/// <summary>
		/// The reward formulas below depend on R: with R = 1, ItemDropProbability is 0.5 and
		/// RewardSize is 4, and with R = 0 they are 0.25 and 2.
		/// </summary>
		public List<CurrencyReward> CurrencyRewards = new List<CurrencyReward>();

		/// <summary>
		/// Оценка вероятности выдавания итема вместо вяленой рыбки при случайном выборе.
		/// </summary>
		[ExpressionArgument("P", 65, "Общая цена заказа.")]
		[ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
		[ExpressionArgument("L", 1, "Уровень игрока")]
		[ExpressionArgument("PF", 75, "Расчетная цена заказа.")]
		public Expression ItemDropProbability = new Expression("0.25 + R*0.25");

		/// <summary>
		/// Общее количество штук над которое может заплатить заказ за выполнение.
		/// </summary>
		[ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
		[ExpressionArgument("L", 1, "Уровень игрока")]
		public Expression RewardSize = new Expression("2 + R * 2");

		/// <summary>
		/// Количество позиций наград за заказ.
		/// </summary>
		[ExpressionArgument("L", 1, "Уровень игрока")]
		[ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
		public Expression RewardPositionsMax = new Expression("1");

		/// <summary>
		/// Формулы расчета количества награды за выполнение заказа.
		/// </summary>
		[ExpressionArgument("P", 10, "Цена текущего товара")]
		[ExpressionArgument("PF", 100, "Ориентировачная стоимость всего заказа")]
		[ExpressionArgument("S", 1, "Место, занимаемое данным товаром в заказе")]
		[ExpressionArgument("SF", 4, "Общее количество места в заказе")]
		[ExpressionArgument("L", 1, "Уровень игрока")]
		[ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
		[ExpressionArgument("E", 10, "Опыт текущего товара")]
		[ExpressionArgument("l", 1, "Уровень товара")]
		public Expression RewardItemCount = new Expression("1");

		/// <summary>
		/// Mirrors TaskPositionPrice for reward items, with the same set of variables.
		/// </summary>
		[ExpressionArgument("l", 1, "Уровень товара")]
		[ExpressionArgument("E", 10, "Опыт текущего товара")]
		[ExpressionArgument("R", 1, "Фиксированная для данного заказа случайная величина.")]
		[ExpressionArgument("S", 1, "Место, занимаемое данным товаром в заказе")]
		[ExpressionArgument("P", 10, "Цена текущего товара")]
		[ExpressionArgument("L", 1, "Уровень игрока")]
		[Tooltip("Расчетная цена единицы товара. Нестандартные значения могут увеличить или уменьшить количество товаров в заказе в обход оптимизации цены.")]
		public Expression RewardPositionPrice = new Expression(string.Empty);

		[Tooltip("Общая формула для расчета веса товара при выборе случаного из списка. Её задание может вызывать подтормаживания.")]
		[ExpressionArgument("A", 1, "Количество активных запросов на данный товар")]
		[ExpressionArgument("C", 1, "Количество данного товара на складе")]
		[ExpressionArgument("L", 1, "Уровень игрока")]
		[ExpressionArgument("l", 1, "Уровень товара")]
		[ExpressionArgument("W", 1, "Вес товара")]
		public Expression RewardWeightFormula = new Expression(string.Empty);
	}

	/// <summary>
	/// Hides the base indexer to return TaskData; an entry of another type throws
	/// InvalidCastException.
	/// </summary>
	public new TaskData this[int id] { get { return (TaskData)base[id]; } }

	/// <summary>
	/// Casts every entry to TaskData, so an entry of another type throws; entries keep their stored
	/// order.
	/// </summary>
	public List<DatabaseEntry> GetByCategory(Mimenia.SDK.Quests.QuestType cat) { return entries.FindAll(e => ((TaskData)e).Category == cat); }
	/// <summary>
	/// Matches any of the listed categories; called with none, it returns an empty list.
	/// </summary>
	public List<DatabaseEntry> GetByCategory(params Mimenia.SDK.Quests.QuestType[] cat) { return entries.FindAll(e => cat.Contains(((TaskData)e).Category)); }
	/// <summary>
	/// Collects the tasks whose reward list includes the item, in entry order; if none match, the
	/// list is empty.
	/// </summary>
	public List<TaskData> GetProducers(ItemData _item)
	{
		List<TaskData> results = new List<TaskData>();
		foreach (TaskData task in entries)
			if (task.RewardList.GetItems().Contains(_item))
				results.Add(task);

		return results;
	}

	/// <summary>
	/// Turns a byte index into its QuestType name; a value with no enum member comes back as its
	/// digits.
	/// </summary>
	public override string GetCategory(byte _index) { return ((Mimenia.SDK.Quests.QuestType)_index).ToString(); }
}
