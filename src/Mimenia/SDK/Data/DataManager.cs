/*
 * Holds the inspector-assigned databases and level table and serves them through static getters
 * that read the single instance recorded in Awake.
 */
using Mimenia.SDK;
using UnityEngine;

/// <summary>
/// The scene object that holds the game's data: the databases and the level table.
/// </summary>
public class DataManager : MonoBehaviour
{
	private static DataManager instance;

	[SerializeField]
	private ItemDatabase itemDatabase;

	[SerializeField]
	private EntityDatabase entityDatabase;

	[SerializeField]
	private PlayerExperience playerExperience;

	[SerializeField]
	private TaskDatabase taskDatabase;

	[SerializeField]
	private QuestDatabase questDatabase;

	public static ItemDatabase items
	{
		get { return instance != null ? instance.itemDatabase : null; }
	}

	public static EntityDatabase entities
	{
		get { return instance != null ? instance.entityDatabase : null; }
	}

	public static TaskDatabase tasks
	{
		get { return instance != null ? instance.taskDatabase : null; }
	}

	public static QuestDatabase quests
	{
		get { return instance != null ? instance.questDatabase : null; }
	}

	public static PlayerExperience levelData
	{
		get { return instance != null ? instance.playerExperience : null; }
	}

	private void Awake()
	{
		// Each Awake overwrites the instance, so the last DataManager to wake is the one served;
		// until any wakes, every getter gives null.
		instance = this;
	}
}
