/*
 * Gives a map object a repair step that costs recipe components, runs as a timed job in the job
 * queue and ends in a repaired state. While the job runs, the view can be swapped for a tent
 * prefab. The tap handler walks through these cases in order: claim a finished job, show progress,
 * unlock the area, check the level, then offer the repair dialog. Each assignment of true to
 * IsRepaired refreshes the view when the value changes and raises OnRepaired and the static
 * OnEntityRepaired. Only the repaired flag is saved, under "r".
 */
using System;
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;

/// <summary>
/// Объекты, имеющие прогрессиию состояния, например, замок с ремонтом
/// </summary>
[RequireComponent(typeof(ComponentJobQueue))]
public class EntityRepairable : EntityBase, EntityDatabase.IUnlockable, TentGenerator.ITent
{
    /// <summary>
    /// Вызывается после потверждения действия на объекте.
    /// bool (bool _state)
    /// </summary>
    public event Action<bool> OnConfirm;

    /// <summary>
    /// Вызывается один раз, 
    /// когда забран результат ремонта.
    /// </summary>
    public virtual event Action OnFinalClick;

    /// <summary>
    /// Вызывается глобально, когда объект доступен
    /// </summary>
    public static event Action<EntityBase> OnEntityRepaired;

    /// <summary>
    /// Произведен ремонт
    /// </summary>
    public event Action OnRepaired;

    #region Fields

    /// <summary>
    /// Отремонтирован?
    /// </summary>
    protected bool isRepaired;

    /// <summary>
    /// Assigned only in the tap handler, so it stays null until the object is first tapped.
    /// GetUnlockLevel then ignores the area.
    /// </summary>
    protected Area Area;

    /// <summary>
    /// Очередь работ ремонта
    /// </summary>
    protected ComponentJobQueueData Job;

    /// <summary>
    /// Обертка для клика
    /// </summary>
    protected ComponentMapObjectData Map;

    /// <summary>
    /// Параметры анима
    /// </summary>
    protected ComponentAnimatorData Anim;

    /// <summary>
    /// Показывать палатку во время ремонта?
    /// </summary>
    bool UseTent = true;

    /// <summary>
    /// Была использована константа "IsRepaired" у аниматора?
    /// </summary>
    bool gotRepairedParam;

    #endregion

    #region Properties

    /// <summary>
    /// Объект отремонтирован?
    /// </summary>
    public bool IsRepaired
    {
        get { return isRepaired; }
        set
        {
            // Refresh runs only on a real change, but the events fire on every assignment of true,
            // including a load that restores a repaired object.
            bool data = isRepaired;
            isRepaired = value;
            if(data != value)
                Refresh();
            if(value)
            {
                OnRepaired.Execute();
                OnEntityRepaired.Execute(this);
            }
        }
    }

    /// <summary>
    /// True while the job is running or its result is still waiting to be claimed.
    /// </summary>
    public bool IsRepairing { get { return Job != null && (Job.GotJob() || Job.GotDrop()); } }

    public ItemCraftData RepairInfo { get; protected set; }

    #endregion

    /// <summary>
    /// Попытка начать ремонт
    /// </summary>
    /// <param name="_forced">Отменить снятие предметов?</param>
    public bool TryRepair(bool _forced = false)
    {
        if(isRepaired || IsRepairing || RepairInfo == null)
            return false;

        if(!_forced && !Player.Items.RemoveItems(RepairInfo.Components, ViewGameObject, StatisticTag.REPAIR))
        {
            Payment.Pay(RepairInfo.Components, StatisticTag.BUY_ENTITY_REPAIR, delegate() { TryRepair(true); },
            null, ViewGameObject);
            return false;
        }

        // A timed recipe queues the job and rebuilds the view, which now shows the tent because
        // IsRepairing is true. A recipe with zero time grants its item and completes the repair at
        // once.
        if(RepairInfo.Time > 0)
        {
            Job.AddJob(RepairInfo);
            if(ViewObject != null)
            {
                ViewObjectDestroy();
                ViewObjectCreate();
                OnConfirm.Execute(true);
            }
        }
        else
        {
            Player.Items.AddItem(RepairInfo.Item, ViewGameObject, StatisticTag.REPAIR, ProcessMethod.Drop);
            IsRepaired = true;
        }

        return true;
    }

    #region Initialization

    protected override void Init()
    {
        base.Init();

        Anim = GetData<ComponentAnimatorData>();

        Job = GetData<ComponentJobQueueData>();
        if(Job != null)
        {
            // When the job finishes, the tent ribbon is shown and the object becomes repaired.
            Job.OnProduceFinish += delegate(ComponentJobQueueData _data, EntityJob _job)
            {
				if (ViewObject != null)
				{
					var tc = ViewObject.GetComponent<TentGenerator>();
					if (tc != null)
						tc.RibbonVisible = true;
				}

                IsRepaired = true;
                Refresh();
            };
            // Prefers the recipe that produces the experience item, and falls back to the first
            // recipe.
            RepairInfo = Job.Settings.GetRecipe(ItemDatabase.instance.expId) ?? Job.Settings.RecipeList.First();
        }

        Map = GetData<ComponentMapObjectData>();
        if(Map != null)
        {
            Map.IsDraggable = false;
            UseTent = Map.Settings.TentHeight > 0.01f;
            Map.IsClickableSet(this, true, 2);

            // The handler returns true when it consumed the tap. Without a recipe, or when this
            // object is not the current one, it returns true and does nothing.
            Map.OnSelectFirst += (bool _b) =>
            {
                if(!_b || RepairInfo == null)
                    return true;

                if(IsRepairing)
                {
                    // Claiming the drop disables clicks at priority 200. The code sets the
                    // isRepaired field directly, so no events fire and no refresh happens here.
                    // Without a tent, Build runs at once; with a tent, this handler does not call
                    // Build.
                    if(Job.GotDrop())
                    {
						Map.IsClickableSet(this, false, 200);

						Job.ClaimDropAll();
                        isRepaired = true;
                        OnFinalClick.Execute();

                        if(!UseTent)
                            Build();
                    }
                    else
                    {
                        WindowBase.Open<UIProgressInterface>(this);
                    }
                    return true;
                }

                // An object that is already repaired returns false, leaving the tap unhandled
                // here.
                if(isRepaired)
					return false;

				// The required level is the higher of the recipe's and the area's. For example,
				// recipe level 5 in a level-8 area requires 8.
				int reqLevel = RepairInfo.Level;
                // Открытие локации для объектов
				Area = AreaManager.FindArea(ViewObjectPosition);
                if(Area != null)
                {
                    reqLevel = Mathf.Max((int)Area.Level, reqLevel);
                    // A locked area is activated and selected if it is clickable. The tap ends
                    // there without the repair dialog.
                    if(!Area.Unlocked)
                    {
                        if(Area.IsClickable)
                        {
                            AreaManager.instance.Activate(Area.Index);
                            GUIManager.Instance.OnAreaSelect(Area);
                            // Нет уровня на постройку доступной локации
                            if(Player.level < reqLevel)
                                SoaringText.instance.Init(reqLevel);
                        }
                        return true;
                    }
                }

                // Окно для построек
                if(Player.level < reqLevel)
                {
                    SoaringText.instance.Init(reqLevel);
                }
				else
				{
					UIDialog.Show(name.Localize(), (name + "_info").Localize(), RepairInfo.Components,
						new UIDialog.ButtonInfo("repair".CapitalLocalize(), () =>
						{
							TryRepair(false);
						}, UIDialog.ButtonType.Blue),
						new UIDialog.ButtonInfo("cancel".CapitalLocalize(), null, UIDialog.ButtonType.Default));
				}
                return true;
            };
        }
    }

    #endregion


    /// <summary>
    /// Обновить состояние объекта на карте
    /// </summary>
    void Refresh()
    {
        if(ViewObject == null)
            return;

        // The mode switcher shows mode 1 when repaired and 0 otherwise.
        var modeSwitcher = ViewObject.GetComponent<EntityModeSwitcher>();
        if(modeSwitcher != null)
            modeSwitcher.Mode = isRepaired ? 1 : 0;

        if(gotRepairedParam)
            Anim.SetBool(HashIsRepaired, IsRepaired);
    }

    #region Overrides

    protected override GameObject ViewObjectInstantiate(EntityData _entity)
    {
        // Uses the builder's tent entry while the repair is running and tents are enabled.
        return base.ViewObjectInstantiate(IsRepairing && UseTent
            ? EntityBuilder.DatabaseEntry
            : _entity);
    }

    protected override void OnViewEnable()
    {
        gotRepairedParam = Anim != null && Anim.HasParameter(HashIsRepaired);

        // In tent mode, the tent takes the object's world size. The ribbon shows only once the job
        // has stopped running, that is, when its drop is waiting.
        if(!IsRepairing || !UseTent)
            Refresh();
        else
        {
            var tentGenerator = ViewObject.GetComponent<TentGenerator>();
			if (tentGenerator != null)
			{
				tentGenerator.Size = Map.Settings.WorldSize;
				tentGenerator.RibbonVisible = !Job.GotJob();
			}
        }
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        // Loading goes through the setter, so a saved repaired state raises the repaired events.
        IsRepaired = JSONHelper.Get<bool>(_data, "r");
    }

    public override JsonObject Serialize()
    {
        JsonObject result = base.Serialize();
        if(isRepaired)
            result["r"] = true;
        return result;
    }

    #endregion

    /// <summary>
    /// Изменить палатку на сам объект
    /// </summary>
    public void Build()
    {
        if(!UseTent)
        {
            Refresh();
        }
        else
        {
            ViewObject = null;
            ViewObjectCreate();
        }
        Map.IsClickableReset(this);

        if(OnBoxOpen != null)
            OnBoxOpen();
        IsRepaired = true;
    }

    /// <summary>
    /// Возвращает запрашиваемый уровень
    /// </summary>
    public int GetUnlockLevel()
    {
        // Without an area, returns the recipe level or 1. With an area, returns the higher of the
        // two; for example, area 3 and recipe 6 give 6.
        if(Area == null)
        {
            return RepairInfo != null ? RepairInfo.Level : 1;
        }
        else
        {
            if(RepairInfo == null)
                return Area.Level;
            return Mathf.Max((int)Area.Level, RepairInfo.Level);
        }
    }

    /// <summary>
    /// Посмотрел анимацию
    /// </summary>
    public event System.Action OnBoxOpen;

    /// <summary>
    /// Animator hash of the IsRepaired parameter, computed once.
    /// </summary>
    static readonly int HashIsRepaired = Animator.StringToHash("IsRepaired");
}
