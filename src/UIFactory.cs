/*
 * Drives a producer's production window. It keeps a task panel and a "drop full" warning text in
 * step with the target's job queue, and it starts a job when a recipe is dropped onto it. Open may
 * collect a waiting drop instead of opening the window. AfterInit and the enqueue and end
 * callbacks all lead to OnQueueUpdate, which rebuilds the panel from targetJob and toggles the
 * warning.
 */
using UnityEngine;
using UnityEngine.UI;

using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;

public class UIFactory: UIProduceInterface
{
	[Tooltip("Панель задач")]
	public TaskPanel TaskPanel;

	public Text attentionText;
	
	protected override void Awake()
	{
		base.Awake();
		// The panel starts hidden, and OnOpen is what opens it.
		TaskPanel.gameObject.SetActive(false);

		if (attentionText != null)
			attentionText.enabled = false;
	}

	protected override void SetTargets(EntityBase _entity)
	{
		target = _entity;
	}
	
	protected override void SetUIInfo(ref FeedUIResult _info)
	{
		var recieptList = targetJob.Settings.RecipeList;
		// Only a non-empty recipe list is written into the result, so with zero recipes
		// _info.Receipes keeps whatever the caller put there.
		if (recieptList.Count > 0)
		{
			_info.Receipes = recieptList;
		}
	}

	protected override void AfterInit()
	{
		base.AfterInit();
		
		OnQueueUpdate();
	}
	
	protected override void OnRecipeDragStart(int _reciepeId)
	{
	}

	protected override void OnRecipeeDragEnd(int _recipeID, bool _isCanceled)
	{
		if (_isCanceled)
			return;

		// The direct cast throws if target is some other entity type, so the null check below only
		// catches a null target.
		EntityProducer producer = (EntityProducer)target;
		// A job can start only if the producer is idle and its drop isn't full; in any other case
		// the dropped recipe is ignored.
		if(producer != null && producer.IsIdle() && !producer.DropIsFull())
		{
			// The sound plays only when StartJob succeeds, but the panel is refreshed either way.
			if(producer.StartJob(ItemDatabase.instance[_recipeID]))
			{
				AudioController.Play("pop");
			}
			TaskPanel.Refresh();
		}
	}
	
	protected override void OnProduceEnqueue(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
	{
		base.OnProduceEnqueue(_componentJobQueueData, _entityJob);
		OnQueueUpdate();
	}
	
	protected override void OnProduceEnd(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
	{
		base.OnProduceEnd(_componentJobQueueData, _entityJob);
		OnQueueUpdate();
	}

	protected override void OnQueueUpdate()
	{
		TaskPanel.Init(targetJob);

		if (attentionText != null)
			attentionText.enabled = ((EntityProducer)target).DropIsFull();
	}
	
	public override void OnOpen()
	{
		TaskPanel.Open();
		
		base.OnOpen();
	}
	
	public override void OnClose()
	{
		TaskPanel.Close();

		if (attentionText != null)
			attentionText.enabled = false;
		
		base.OnClose();
	}

	public override bool Open(EntityBase _entity)
	{
		EntityProducer producer = _entity as EntityProducer;
		// If the producer has output waiting, a click collects it instead of opening the window,
		// and false reports that nothing opened.
		if (producer != null && producer.jobs.GotDrop())
		{
			producer.TryCollect();
			
			return false;
		}
		
		return base.Open(_entity);
	}
}
