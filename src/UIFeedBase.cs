/*
 * Shows draggable harvest and recipe items for one or more selected entities, splits them into
 * pages, and passes pointer drags over world objects to subclasses. Open first checks that the
 * lowest-level recipe is unlocked. OnOpen then restores the entity's saved page, and Init
 * subscribes to each target's job queue events and builds the UI. UpdateUI asks the subclass for a
 * FeedUIResult through SetUIInfo and fills the list one page at a time. A static table keyed by
 * entity id remembers the page between openings. OnClose saves the page, ends drags and unhooks
 * events, and OnAfterClose drops the targets and unsubscribes from their jobs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Naming;
using Mimenia.SDK.Plugins;
using JetBrains.Annotations;
using Pathfinding.Util;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Extensions = Mimenia.SDK.Extensions;
using Logger = Mimenia.SDK.Logger;
using Object = UnityEngine.Object;

public abstract class UIFeedBase : WindowBase, ITargetedWindow
{
    [Tooltip("Панель рецептов")]
    [SerializeField, FormerlySerializedAs("RecieptItems")]
    private GUIList recipeItems;
    [Tooltip("Фоновые элементы, скрываемые при свапе")]
    [SerializeField]
    private GameObject[] panelObjects = new GameObject[0];
    [Tooltip("Фоновые элементы, отобрадающиеся когда имеются активные элементы для перетаскивания")]
    [SerializeField]
    private GameObject[] activeObjects = new GameObject[0];
    [Tooltip("Делает сбор в момент открытия интерфейса")]
    public bool CollectInTap;
    [Tooltip("Приближает камеру при открытии интерфейса. Возвращает на исходное положение при закрытии")]
    public bool AutoZoomIn;
    [Tooltip("Если вернуть истину, то проверка перетаскивания будет срабатывать для всех объектов на линии, а не лишь для первого (использовать лишь когда необходимо)")]
    public bool UseMultiraycast;
    [Tooltip("Бабл, отображающий над сущностями, добавлеными в очередь на докупку")]
    [SerializeField]
    private IconBubble loadBubble;

    [SerializeField, HideInInspector, Tooltip("Панель с вкладками страниц рецептов")]
    private GameObject pagesPanel;

    [Tooltip("Группа вкладок")]
    [SerializeField, HideInInspector]
    private GUIList pagesIndicators;

    [SerializeField, HideInInspector, Tooltip("Кнопка перехода на следующую страницу")]
    private Button nextPageButton;

    [SerializeField, HideInInspector, Tooltip("Изображение стрелки на кнопке смены страницы")]
    private Transform nextArrowImage;

    /// <summary>
    /// Zero-based page currently shown. OnClose stores it in savedPages and then resets it to 0.
    /// </summary>
    private int currentPageNumber;
    /// <summary>
    /// Below this player level, the recipe loop stops at a locked recipe unless that recipe is
    /// first on the page. At or above it, one locked recipe is shown as a preview and then the loop
    /// stops.
    /// </summary>
    private const int minLevelShowNext = 4;

    /// <summary>
    /// Page size depends on orientation. The harvest basket takes one of these slots on page 0.
    /// </summary>
    private static int ItemOnPagesCount { get { return GUIManager.isLandscape ? 6 : 4; } }

    /// <summary>
    /// Static, so every feed window shares it. Indexed by entity data id and sized once to maxID +
    /// 1, so ids from 0 to maxID fit.
    /// </summary>
    private static int[] savedPages;

    /// <summary>
    /// Called from Awake. Only the first instance to wake allocates the table.
    /// </summary>
    private void CurrentPageInit()
    {
        if (savedPages == null)
        {
            savedPages = new int[EntityDatabase.instance.maxID + 1];
        }
    }
    /// <summary>
    /// A null entity is ignored. OnClose calls this before it resets currentPageNumber, so the page
    /// being shown is what gets stored.
    /// </summary>
    private void PushCurrentPage(EntityBase _entity)
    {
        if (_entity != null)
        {
            savedPages[_entity.EntityData.id] = currentPageNumber;
        }
    }
    /// <summary>
    /// An entity that was never stored reads 0 from the fresh array, so it opens on the first page.
    /// </summary>
    private void PopCurrentPage(EntityBase _entity)
    {
        if (_entity != null)
        {
            currentPageNumber = savedPages[_entity.EntityData.id];
        }
    }
    /// <summary>
    /// Counts recipes up to and including the first one above the player level, adds one slot for
    /// the basket, and divides by page size rounding up. Example: portrait mode, 7 unlocked recipes
    /// plus a basket gives 8 / 4 = 2 pages. In landscape, if the third recipe is locked, 3 + 1 = 4
    /// and ceil(4 / 6) = 1 page.
    /// </summary>
    private int GetPageCount(FeedUIResult _info)
    {
        int result = 0;
        if (_info.Receipes != null)
        {
            for (int i = 0; i < _info.Receipes.Count; i++)
            {
                result++;
                if (Player.Current.level < _info.Receipes[i].Level)
                {
                    break;
                }
            }
        }
        if (_info.HarvestSprite != null)
        {
            result++;
        }
        // The float cast makes the division fractional, so a partly filled page still counts as a
        // page.
        return Mathf.CeilToInt(result / (float)ItemOnPagesCount);
    }
    /// <summary>
    /// Runs on every UpdateUI and is skipped when no pages panel is assigned. One page or fewer
    /// hides the panel.
    /// </summary>
    private void UpdatePageIndicators(FeedUIResult _info)
    {
        if (pagesPanel == null) return;
        // Clears the handler from the previous call, so repeated refreshes don't stack NextPage
        // calls that captured older results.
        nextPageButton.onClick.RemoveAllListeners();
        int pageCount = GetPageCount(_info);
        if (pageCount <= 1)
        {
            pagesPanel.SetActive(false);
            return;
        }
        pagesPanel.SetActive(true);
        pagesIndicators.Clear();
        // The arrow points forward while a later page exists. On the last page it is mirrored on
        // x, because NextPage wraps back to page 0.
        nextArrowImage.localScale = currentPageNumber < pageCount - 1 ? Vector3.one : new Vector3(-1, 1, 1);
        for (int i = 0; i < pageCount; i++)
        {
            SpriteToggle toggle = pagesIndicators.getElement(i).GetComponent<SpriteToggle>();
            // Only the indicator at the current page index is switched on.
            toggle.Active = i == currentPageNumber;
        }
        // The lambda captures this result, so NextPage recomputes the page count from the same
        // data the indicators were built from.
        nextPageButton.onClick.AddListener(() => NextPage(_info));
    }

    [System.Serializable]
    private class CustomEntityIcon
    {
        public EntityData Entity;
        public Sprite Icon;

        public CustomEntityIcon(EntityData _entity, Sprite _icon)
        {
            Entity = _entity;
            Icon = _icon;
        }
    }

    [SerializeField, Tooltip("Нестандартные иконки рецептов для сущностей")]
    private List<CustomEntityIcon> customIcons = new List<CustomEntityIcon>();
    /// <summary>
    /// Linear search of customIcons by EntityData reference. It returns null when nothing matches,
    /// and the item then keeps the image its Init gave it.
    /// </summary>
    protected Sprite GetSawingIcon(EntityBase _entity)
    {
        CustomEntityIcon icon = customIcons.Find(t => t.Entity == _entity.EntityData);
        return icon != null ? icon.Icon : null;
    }
    /// <summary>
    /// Entities already handled during the current drag. It is cleared at the default drag end and
    /// on close, and IsCollected reports whether it is non-empty.
    /// </summary>
    protected List<EntityBase> CollectedItem = new List<EntityBase>();

    /// <summary>
    /// Filled by the subclass in SetUIInfo. A null HarvestSprite means no basket and a null
    /// Receipes means no recipe items. When both are null and AutoClose is set, the window closes.
    /// </summary>
    protected class FeedUIResult
    {
        [CanBeNull]
        public Sprite HarvestSprite;
        public bool HarvestActive = true;

        [CanBeNull]
        public List<ItemCraftData> Receipes;
        public bool RecipesActive = true;
        public bool ShowRecipeItemCount = true;
        /// <summary>
        /// Chooses the last argument of the recipe item's Init: 0 when set, -1 otherwise.
        /// </summary>
        public bool ShowRecipeComponent;

        [CanBeNull]
        public ComponentJobQueueData[] ProgressbarTargets;

        public bool AutoClose = true;
        public bool AutoMainTarget = true;
    }

    /// <summary>
    /// Called each frame for the object under the pointer, or for every object on the ray when
    /// UseMultiraycast is set. This class does not read the returned value.
    /// </summary>
    protected abstract bool DragHandle([NotNull] GameObject _mouseObject, int _reciepeId);
    /// <summary>
    /// Receives a fresh FeedUIResult with default values. Passing it by ref lets the subclass
    /// replace the whole object.
    /// </summary>
    protected abstract void SetUIInfo(ref FeedUIResult _info);

    public GUIList RecipeItems { get { return recipeItems; } }

    /// <summary>
    /// Parallel to targets: index i holds the job queue data of targets[i], or null when that
    /// entity has none. Init rebuilds it.
    /// </summary>
    protected ComponentJobQueueData[] targetJobs { get; private set; }
    protected ComponentJobQueueData targetJob { get { return targetJobs == null || targetJobs.Length == 0 ? null : targetJobs[0]; } }

    protected EntityBase[] targets;
    /// <summary>
    /// The setter first unsubscribes the old jobs through Deinit, then replaces the list with a
    /// single entity. targetJobs is not touched here, and Init rebuilds it after SetTargets.
    /// </summary>
    protected EntityBase target
    {
        get
        {
            if (targets == null || targets.Length == 0) return null;
            return targets[0];
        }
        set
        {
            Deinit();
            targets = new[] { value };
        }
    }
    /// <summary>
    /// Moves an entity to index 0, keeps the others in their relative order, and shifts both arrays
    /// in step. Example: [A, B, C] switched to C becomes [C, A, B], with the jobs reordered the
    /// same way. If the entity is absent it logs an error and changes nothing.
    /// </summary>
    protected void SwitchFirstTarget(EntityBase _entity)
    {
        int index = targets.IndexOf(_entity);
        if (index < 0)
        {
            Debug.LogError(string.Format("{0} is not in target list - can't move it to beginning", _entity.name));
            return;
        }

        // The job is read before the loop because shifting overwrites slot index.
        var job = targetJobs[index];
        for (int i = index; i > 0; i--)
        {
            targets[i] = targets[i - 1];
            targetJobs[i] = targetJobs[i - 1];
        }
        targets[0] = _entity;
        targetJobs[0] = job;
    }
    protected bool IsCollected
    {
        get { return CollectedItem.Count > 0; }
        // Setting true adds _openTarget only when the list is empty. Setting false empties the
        // list.
        set
        {
            if (value)
            {
                if (!IsCollected) CollectedItem.Add(_openTarget);
            }
            else CollectedItem.Clear();
        }
    }
    protected bool IsInCollectedItem(EntityBase _entity)
    {
        return CollectedItem.Contains(_entity);
    }
    protected virtual void AddInCollectedItem(EntityBase _entity)
    {
        CollectedItem.AddOnce(_entity);
    }
    /// <summary>
    /// Turns on the background objects. The activeObjects are shown only when at least one recipe
    /// item is Active.
    /// </summary>
    protected void ShowPanel()
    {
        for (int i = panelObjects.Length - 1; i >= 0; i--)
        {
            panelObjects[i].SetActive(true);
        }

        bool haveActive = false;
        foreach (DragItemPrefab item in recipeItems)
        {
            if (item.Active)
            {
                haveActive = true;
                break;
            }
        }
        foreach (GameObject activeObject in activeObjects)
        {
            activeObject.SetActive(haveActive);
        }
    }
    /// <summary>
    /// Also turns back on each initialized item and its background.
    /// </summary>
    protected void ShowPanelAndItems()
    {
        ShowPanel();
        foreach (DragItemPrefab drag in recipeItems)
        {
            if (!drag.IsInitialized) continue;
            drag.gameObject.SetActive(true);
            drag.ShowBG(true);
        }
    }
    /// <summary>
    /// Hides the backgrounds, page panel and active-state objects. The list items are left alone.
    /// </summary>
    protected void HidePanel()
    {
        for (int i = panelObjects.Length - 1; i >= 0; i--)
        {
            panelObjects[i].SetActive(false);
        }
        if (pagesPanel != null) pagesPanel.SetActive(false);

        foreach (GameObject activeObject in activeObjects)
        {
            activeObject.SetActive(false);
        }
    }
    /// <summary>
    /// Items being dragged stay active so the drag can continue; only their background is hidden.
    /// </summary>
    protected void HidePanelAndItems()
    {
        HidePanel();
        foreach (DragItemPrefab drag in recipeItems)
        {
            if (!drag.IsDragging) drag.gameObject.SetActive(false);
            else drag.ShowBG(false);
        }
    }
    /// <summary>
    /// Sets the grid's fill order. InitRecieptRoutine passes true when more than two recipes fall
    /// on the page.
    /// </summary>
    protected void SetAxis(bool _vertical)
    {
        recipeItems.GetComponent<GridLayoutGroup>().startAxis = _vertical ? GridLayoutGroup.Axis.Vertical : GridLayoutGroup.Axis.Horizontal;
    }
    [SerializeField, Tooltip("Если задан - между доступными для сбора сущностями будет рисоваться анимированая линия")]
    public LineRenderer LineDrawer;
    /// <summary>
    /// Most points that can go into the swipe line before smoothing.
    /// </summary>
    private const int SwipeLineMaxEntities = 5;
    /// <summary>
    /// Links the targets that match the main target's state. If the main job has a drop, it picks
    /// jobs with drops; otherwise it picks jobs with no job. None matching closes the window, and a
    /// single match draws nothing.
    /// </summary>
    private void ShowLine()
    {
        if (LineDrawer == null || targets.Length < 2) return;

        bool have = targetJob != null && targetJob.GotDrop();

        List<EntityBase> availableEntities = new List<EntityBase>(targets.Length);
        foreach (ComponentJobQueueData entity in targetJobs)
        {
            if (entity == null) continue;
            if (have && entity.GotDrop())
            {
                availableEntities.Add(entity.Entity);
            }
            else if (!have && !entity.GotJob())
            {
                availableEntities.Add(entity.Entity);
            }
        }

        if (availableEntities.Count == 0)
        {
            Close();
            return;
        }
        if (availableEntities.Count < 2) return;

        // Greedy path that starts from the main target and each time moves to the closest
        // remaining entity by weighted distance.
        List<EntityBase> sortedAll = new List<EntityBase>(availableEntities.Count);
        sortedAll.Add(target);
        availableEntities.Remove(target);
        EntityBase lastLast = null;
        while (true)
        {
            EntityBase last = sortedAll.Last();
            Vector3 lastPos = last.ViewObjectWorldPosition;
            float minDist = float.MaxValue;
            Vector3 secondDirection = lastLast != null ? (lastLast.ViewObjectWorldPosition - lastPos).normalized : Vector3.zero;
            EntityBase next = null;
            foreach (EntityBase other in availableEntities)
            {
                Vector3 relativePosition = other.ViewObjectWorldPosition - lastPos;
                float dist = relativePosition.magnitude;
                // Adds 25 times the cosine between the direction back to the previous point and
                // the direction to the candidate. Turning back costs up to +25 and going straight
                // on gains up to -25. Example: two candidates both 10 away, one ahead (10 - 25 =
                // -15) and one behind (10 + 25 = 35); the one ahead wins.
                float weightDist = dist + (lastLast != null ? Vector3.Dot(secondDirection, relativePosition / dist) * 25 : 0);
                if (weightDist < minDist)
                {
                    next = other;
                    minDist = weightDist;
                }
            }
            // next stays null only once no candidates are left, which ends the ordering.
            if (next == null) break;
            lastLast = last;
            availableEntities.Remove(next);
            sortedAll.Add(next);
        }
        // Compared against a squared magnitude, so the straight-line limit from the first point is
        // the square root of 400 * zoom. Example: zoom 1 gives 20 units.
        float maxDist = 400 * GameCamera.instance.zoom;
        Vector3 firstPos = sortedAll.First().ViewObjectWorldPosition;
        int n = 0;
        List<Vector3> sorted = new List<Vector3>(sortedAll.Count);
        foreach (EntityBase entity in sortedAll)
        {
            Vector3 entityPos = entity.ViewObjectWorldPosition;
            // A far point is skipped rather than ending the loop, so later nearer points can still
            // be added, up to SwipeLineMaxEntities.
            if ((entityPos - firstPos).sqrMagnitude >= maxDist) continue;
            sorted.Add(entityPos);
            if (++n >= SwipeLineMaxEntities) break;
        }

        // With the default arguments each gap becomes 8 curve samples.
        sorted = SmoothBezier(sorted);

        // Subtracting the camera's forward vector moves each point 2 units toward the camera.
        Vector3 zOffset = Camera.main.transform.forward * 2;
        int i2 = 0;
        LineDrawer.SetVertexCount(sorted.Count);
        for (int i = 0; i < sorted.Count; i++)
        {
            LineDrawer.SetPosition(i2++, sorted[i] - zOffset);
        }
        LineDrawer.enabled = true;
        // The coroutine is started by name so that OnClose can stop it by the same name.
        gameObject.SetActive(true);
        StartCoroutine("DrawerShow");
    }
    /// <summary>
    /// Replaces each gap between consecutive points with 2^_subdivisions samples of a cubic Bezier,
    /// then appends the final point. Tangents come from the neighbouring points, scaled by
    /// _bezierTangentLength. Example: 3 points with 3 subdivisions gives 2 × 8 + 1 = 17 points.
    /// </summary>
    public static List<Vector3> SmoothBezier(List<Vector3> _path, float _bezierTangentLength = 0.5F, int _subdivisions = 3)
    {
        // If there are no edges, or just one edge, no smoothing can be done
        if (_path.Count <= 2)
            return _path;

        if (_subdivisions < 0)
            _subdivisions = 0;

        // A negative count is clamped to 0, which gives a single step, so only the original points
        // come back.
        int steps = 1 << _subdivisions;

        // The result list is claimed from the A* pathfinding list pool, not created with new.
        List<Vector3> subdivided = ListPool<Vector3>.Claim(); // Subdivided path

        // For all nodes in the path
        for (int i = 0; i < _path.Count - 1; i++)
        {
            Vector3 prev;
            // The first point has no predecessor, so its tangent points along the first segment
            // only.
            if (i == 0)
            {
                prev = _path[i + 1] - _path[i];
            }
            else
            {
                prev = _path[i + 1] - _path[i - 1];
            }

            Vector3 next;
            // The last segment has no point after its end, so the end tangent points back along
            // that segment.
            if (i >= _path.Count - 2)
            {
                next = _path[i] - _path[i + 1];
            }
            else
            {
                next = _path[i] - _path[i + 2];
            }

            prev *= _bezierTangentLength;
            next *= _bezierTangentLength;

            Vector3 startPoint = _path[i];
            Vector3 tang0 = startPoint + prev;
            Vector3 endPoint = _path[i + 1];
            Vector3 tang1 = endPoint + next;

            // Interpolate between the two path nodes
            for (int j = 0; j < steps; j++)
            {
                // t runs from 0 to (steps-1)/steps and skips 1, so a segment's end is not
                // duplicated as the next segment's start. The final point is added after the loop.
                subdivided.Add(AstarMath.CubicBezier(startPoint, tang0, tang1, endPoint, j * (1F / steps)));
            }
        }

        subdivided.Add(_path[_path.Count - 1]);

        return subdivided;
    }

    /// <summary>
    /// After 0.2 s it loops until stopped. Texture scale x goes from 1000 down to 1 over 2 seconds
    /// (rate 0.5 per second), then from 1 down to 0 over about 0.67 seconds. Renderer.material
    /// gives this renderer its own material instance.
    /// </summary>
    private IEnumerator DrawerShow()
    {
        Material mat = LineDrawer.material;
        mat.mainTextureScale = Vector2.zero;
        mat.mainTextureOffset = Vector2.zero;
        yield return new WaitForSeconds(0.2f);
        while (true)
        {
            // Starts at 0.001 instead of 0 so that 1 / time stays finite.
            float time = 0.001f;
            while (time < 1)
            {
                time = Mathf.Min(1, time + Time.deltaTime * 0.5f);
                mat.mainTextureScale = new Vector2(1.0f / time, 1);
                yield return null;
            }
            time = 1;
            while (time > 0)
            {
                time = Mathf.Max(0, time - Time.deltaTime * 1.5f);
                mat.mainTextureScale = new Vector2(time, 1);
                yield return null;
            }
        }
    }

    protected bool IsDragging;

    /// <summary>
    /// Entities queued during a drag for a paid job start. It is reset to null at each drag start
    /// and by StartQueueClear.
    /// </summary>
    [CanBeNull]
    protected List<EntityBase> startQueue;
    private Coroutine dragRoutine;

    /// <summary>
    /// Hooked to UIEventManager in OnOpen. It clears the queue before subclasses react.
    /// </summary>
    protected void RecipeDragStart(int _recipeID)
    {
        IsDragging = true;
        startQueue = null;
        OnRecipeDragStart(_recipeID);
    }
    protected virtual void OnRecipeDragStart(int _recipeID)
    {
        // Unity cannot start a coroutine on an inactive object, so nothing polls while the window
        // is hidden.
        if (gameObject.activeSelf)
        {
            this.StartCoroutine(DragHandlerRoutine(_recipeID), ref dragRoutine);
        }
    }
    /// <summary>
    /// Polls every frame while the left mouse button is held, and clears dragRoutine by itself once
    /// the button is released.
    /// </summary>
    private IEnumerator DragHandlerRoutine(int _recipeID)
    {
        while (Input.GetMouseButton(0))
        {
            if (UseMultiraycast)
            {
                GameObject[] currentScreenObjects = GameCamera.instance.GetScreenPointObjects();
                for (int i = currentScreenObjects.Length - 1; i >= 0; i--)
                {
                    DragHandle(currentScreenObjects[i], _recipeID);
                    // If a handler ended the drag and dragRoutine became null, the rest of the
                    // objects on the ray are skipped for this frame.
                    if (dragRoutine == null) break;
                }
            }
            else
            {
                GameObject currentScreenObject = GameCamera.instance.GetScreenPointObject();
                if (currentScreenObject != null)
                {
                    DragHandle(currentScreenObject, _recipeID);
                }
            }
            yield return null;
        }
        dragRoutine = null;
    }

    /// <summary>
    /// Stops polling before notifying subclasses. It reports the drag as cancelled only if nothing
    /// was collected during it.
    /// </summary>
    protected void RecipeeDragEnd(int _recipeID, bool _isCanceled)
    {
        IsDragging = false;

        this.StopCoroutine(ref dragRoutine);

        OnRecipeeDragEnd(_recipeID, _isCanceled && !IsCollected);
    }

    /// <summary>
    /// Default handling closes the window when anything was collected. It always empties the list
    /// so the next drag starts fresh.
    /// </summary>
    protected virtual void OnRecipeeDragEnd(int _recipeID, bool _isCanceled)
    {
        if (IsCollected)
        {
            Close();
        }
        CollectedItem.Clear();
    }

    /// <summary>
    /// Appends without checking for duplicates. The bubble uses the "start" key, which
    /// StartQueueClear hides.
    /// </summary>
    protected void StartQueueAdd(EntityBase _prod, Sprite _icon)
    {
        if (startQueue == null) startQueue = new List<EntityBase>();
        startQueue.Add(_prod);
        if (loadBubble == null) return;
        IconBubble bubble = (IconBubble)Bubbles.BPrefab(loadBubble.gameObject);
        bubble.Set(_icon);
        Bubbles.ShowCustom(_prod.BubbleNode, "start", bubble);
    }
    protected void StartQueueClear()
    {
        if (startQueue == null) return;
        if (loadBubble != null)
        {
            foreach (EntityBase entity in startQueue)
            {
                Bubbles.Hide(entity.BubbleNode, "start");
            }
        }
        startQueue = null;
    }
    /// <summary>
    /// Merges the recipe components from every queued entity's job settings into one list and pays
    /// once. On success, the recipe is added as a job to each queued entity.
    /// </summary>
    protected void StartQueueJobStart(int _recipeId)
    {
        if (startQueue == null) return;

        // The local copy holds the current list object, so setting startQueue to null before the
        // payment callback runs does not lose it.
        List<EntityBase> queue = startQueue;
        List<Item> recipe = new List<Item>(4);

        foreach (EntityBase entityBase in queue)
        {
            var job = entityBase.GetData<ComponentJobQueueData>();
            PlayerItems.AddItemsToListWithoutDuplicates(job.Settings.GetRecipe(_recipeId).Components, recipe);
        }

        Payment.Pay(recipe,
            StatisticTag.Feedings,
            () =>
            {
                foreach (EntityBase entityBase in queue)
                {
                    entityBase.GetData<ComponentJobQueueData>().AddJob(ItemDatabase.instance[_recipeId]);
                }
            },
            null,
            queue[0].ViewGameObject);
    }

    /// <summary>
    /// Deinit runs before the arrays are cleared because it needs the old jobs to unsubscribe. A
    /// null entity, or no target after SetTargets, closes the window.
    /// </summary>
    public void Init(EntityBase _entity)
    {
        Deinit();

        targets = null;
        targetJobs = null;
        if (_entity == null)
        {
            Close();
            return;
        }

        SetTargets(_entity);
        if (target == null)
        {
            Close();
            return;
        }

        targetJobs = new ComponentJobQueueData[targets.Length];
        // Null job entries are kept so that indexes stay aligned with targets.
        for (int i = targets.Length - 1; i >= 0; i--)
        {
            targetJobs[i] = targets[i].GetData<ComponentJobQueueData>();
        }

        foreach (ComponentJobQueueData job in targetJobs)
        {
            if (job == null) continue;
            job.OnProduceEnqueue += OnProduceEnqueue;
            job.OnProduceBegin += OnProduceBegin;
            job.OnProduceFinish += OnProduceEnd;
            job.OnQueueUpdate += OnQueueUpdate;
        }
        // The UI is built before AfterInit, the optional collect, and ShowLine. ShowLine may close
        // the window when no target is actionable.
        UpdateUI();
        AfterInit();

        if (CollectInTap)
        {
            var producer = target as EntityProducer;
            if (producer != null) producer.TryCollect();
            else if (targetJob != null) targetJob.ClaimDropAll(true, null);
        }

        GameCamera.OnScrollBegin += OnScrollBegin;

        ShowLine();
    }

    /// <summary>
    /// Only unsubscribes. It leaves the arrays in place for callers to replace or null.
    /// </summary>
    protected void Deinit()
    {
        if (targets == null || targetJobs == null) return;
        foreach (ComponentJobQueueData job in targetJobs)
        {
            if (job == null) continue;
            job.OnProduceEnqueue -= OnProduceEnqueue;
            job.OnProduceBegin -= OnProduceBegin;
            job.OnProduceFinish -= OnProduceEnd;
            job.OnQueueUpdate -= OnQueueUpdate;
        }
    }
    private void OnScrollBegin()
    {
        if (!_WindowssHelper.IsManualCloseOnly(Settings)) Close();
    }
    /// <summary>
    /// Rebuilds the list from scratch each time: the basket first on page 0, then recipes through a
    /// coroutine, then the page indicators.
    /// </summary>
    protected void UpdateUI()
    {
        recipeItems.Clear();
        FeedUIResult info = new FeedUIResult();
        SetUIInfo(ref info);
        if (info.HarvestSprite != null && currentPageNumber == 0)
        {
            InitBasket(info.HarvestSprite, info);
        }
        if (info.Receipes != null)
        {
            InitReciept(info.Receipes, info);
        }
        ShowPanel();
        UpdatePageIndicators(info);
        if (info.AutoClose && info.HarvestSprite == null && info.Receipes == null)
        {
            Close();
        }

        if (info.ProgressbarTargets != null)
        {
            UIProgressInterface progress = GetElement<UIProgressInterface>();
            if (IsOpened)
            {
                // While this window is open, the Secondary and NoCloseallOnOpen flags are added
                // only for the Open call, and the old settings are restored afterwards.
                WindowSettings old = progress.Settings;
                progress.Settings |= WindowSettings.Secondary | WindowSettings.NoCloseallOnOpen;
                progress.Open(info.ProgressbarTargets, info.AutoMainTarget);
                progress.Settings = old;
            }
            else progress.Open(info.ProgressbarTargets, info.AutoMainTarget);
        }
    }

    private Coroutine initRecipeRoutine;

    /// <summary>
    /// Stops any earlier fill so two fills don't interleave. When the object is inactive in the
    /// hierarchy, nothing is added.
    /// </summary>
    protected void InitReciept(List<ItemCraftData> _recipes, FeedUIResult _fullInfo)
    {
        this.StopCoroutine(ref initRecipeRoutine);
        if (gameObject.activeInHierarchy)
        {
            initRecipeRoutine = StartCoroutine(InitRecieptRoutine(_recipes, _fullInfo));
        }
    }
    /// <summary>
    /// Wraps around: with 3 pages, page 2 goes to 0. The button only exists when there are at least
    /// 2 pages, so the modulo never divides by zero.
    /// </summary>
    private void NextPage(FeedUIResult _info)
    {
        int pageCount = GetPageCount(_info);
        currentPageNumber = ++currentPageNumber % pageCount;
        UpdateUI();
    }
    /// <summary>
    /// Works out this page's slice of the recipes, taking one slot for the basket. Example:
    /// portrait mode with a basket, page 0 gives start max(0, -1) = 0 and end 3, so 3 recipes plus
    /// the basket fill 4 slots. Page 1 gives recipes 3 to 6.
    /// </summary>
    private IEnumerator InitRecieptRoutine(List<ItemCraftData> _recipes, FeedUIResult _fullInfo)
    {
        EntityCategory cat = target.EntityData.Category;

        int pageSize = ItemOnPagesCount;
        int basketOffset = _fullInfo.HarvestSprite != null ? 1 : 0;
        int start = Mathf.Max(0, currentPageNumber * pageSize - basketOffset);
        int end = Mathf.Min(_recipes.Count, currentPageNumber * pageSize + pageSize - basketOffset);

        bool hideNext = false;
        SetAxis(end - start > 2);
        for (int i = start; i < end; i++)
        {
            ItemCraftData romove = _recipes[i];
            if (Player.Current.level < romove.Level)
            {
                if (Player.Current.level < minLevelShowNext && i != start) break;
                hideNext = true;
            }
            var item = recipeItems.GetItem<DragItemPrefab>();
            item.Init(romove, cat, _fullInfo.ShowRecipeItemCount, _fullInfo.ShowRecipeComponent ? 0 : -1);
            Sprite sprite = GetSawingIcon(target);
            if (sprite != null)
            {
                item.SetImage(sprite);
            }
            if (!_fullInfo.RecipesActive)
            {
                item.Active = false;
            }

            if (hideNext) break;
        }

        foreach (GUIItem item in recipeItems)
        {
            item.gameObject.SetActive(false);
        }
        // The delay per item is 0.15 / max(3, 0.85 × count). Example: 10 items wait about 0.0176 s
        // each, while 2 items wait 0.05 s each.
        WaitForSeconds waiter = new WaitForSeconds(0.15f / Mathf.Max(3, 0.85f * recipeItems.count));
        foreach (GUIItem item in recipeItems)
        {
            item.gameObject.SetActive(true);
            yield return waiter;
        }
        yield return null;
    }

    /// <summary>
    /// Called before the recipe fill, so the basket takes the first slot. HarvestActive sets
    /// whether it can be used.
    /// </summary>
    protected void InitBasket(Sprite _spr, FeedUIResult _fullInfo)
    {
        var item = recipeItems.GetItem<DragItemPrefab>();
        item.Init(_spr, target.EntityData.Category, _fullInfo.HarvestActive);
    }

    /// <summary>
    /// By default there is a single target. Overrides can fill targets with several entities before
    /// Init builds targetJobs.
    /// </summary>
    protected virtual void SetTargets(EntityBase _entity)
    {
        target = _entity;
    }
    protected virtual void AfterInit()
    {

    }
    protected virtual void OnProduceEnqueue(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {

    }
    protected virtual void OnProduceBegin(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {

    }
    protected virtual void OnProduceEnd(ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob)
    {
        
    }
    protected virtual void OnQueueUpdate()
    {

    }

    /// <summary>
    /// Allocates the shared page table and starts with every panel hidden.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        CurrentPageInit();
        HidePanel();
        if (pagesPanel != null) pagesPanel.SetActive(false);
    }

    /// <summary>
    /// Set in OnOpen and cleared in OnAfterClose. GetItemObject uses it to reach the open window.
    /// </summary>
    [NonSerialized]
    public static UIFeedBase CurrentFeedWindow;
    /// <summary>
    /// Remembered from Open and used by OnOpen, OnClose and IsCollected.
    /// </summary>
    private EntityBase _openTarget;

    /// <summary>
    /// The target is stored before the check, so a refused open still replaces _openTarget.
    /// </summary>
    public override bool Open(EntityBase _entity)
    {
        _openTarget = _entity;
        return GotEnableReceipe(_entity) && Open();
    }

    /// <summary>
    /// Finds the lowest-level recipe for Animal and Factory entities (from their job settings) or
    /// for Paddock (from the yard's unit type settings). If even that one is above the player
    /// level, it shows the required level and refuses. Example: levels 5, 3 and 7 with player level
    /// 2 gives a minimum of 3, which refuses. Other categories always pass.
    /// </summary>
    private static bool GotEnableReceipe(EntityBase _entity)
    {
        ItemCraftData minLvlRecipe = null;
        List<ItemCraftData> rec = null;

        switch (_entity.EntityData.Category)
        {
            case EntityCategory.Animal:
            case EntityCategory.Factory:
                rec = _entity.GetData<ComponentJobQueueData>().Settings.RecipeList;
                minLvlRecipe = rec.First();
                foreach (ItemCraftData itemCraftData in rec)
                {
                    if (minLvlRecipe.Level > itemCraftData.Level)
                    {
                        minLvlRecipe = itemCraftData;
                    }
                }
                break;
            case EntityCategory.Paddock:
                rec = ((EntityYard)_entity).UnitType.GetSettings<ComponentJobQueueSettings>().RecipeList;
                minLvlRecipe = rec.First();
                foreach (ItemCraftData itemCraftData in rec)
                {
                    if (minLvlRecipe.Level > itemCraftData.Level)
                    {
                        minLvlRecipe = itemCraftData;
                    }
                }
                break;
        }
        if (minLvlRecipe != null && minLvlRecipe.Level > Player.Current.level)
        {
            SoaringText.instance.Init(minLvlRecipe.Level);
            return false;
        }
        return true;
    }
    public override void OnOpen()
    {
        CurrentFeedWindow = this;
        PopCurrentPage(_openTarget);
        Init(_openTarget);
        // Removing before adding keeps a reopened window from handling each event twice.
        UIEventManager.OnRecipeDragStart -= RecipeDragStart;
        UIEventManager.OnRecipeeDragEnd -= RecipeeDragEnd;
        UIEventManager.OnRecipeDragStart += RecipeDragStart;
        UIEventManager.OnRecipeeDragEnd += RecipeeDragEnd;
        // Orientation changes the page size, so the list is rebuilt.
        GUIManager.OnDimentionChangeGlobal += UpdateUI;
        if (AutoZoomIn)
        {
            // The current zoom is saved so OnClose can return to it.
            originalZoom = GameCamera.instance.zoom;
            GameCamera.instance.Zoom(GameCamera.ZoomLevel.MIN, false);
        }
    }

    private float originalZoom;

    public override void OnClose()
    {
        if (LineDrawer != null)
        {
            LineDrawer.enabled = false;
            StopCoroutine("DrawerShow");
        }
        // The page must be stored before currentPageNumber is reset below.
        PushCurrentPage(_openTarget);
        this.StopCoroutine(ref dragRoutine);
        DragItemPrefab[] drags = GetComponentsInChildren<DragItemPrefab>();
        for (int i = drags.Length - 1; i >= 0; i--)
        {
            DragItemPrefab item = drags[i];
            if (!item.IsDragging) item.gameObject.SetActive(false);
            else
            {
                // A drag still in progress is finished rather than left with its item hidden.
                item.OnEndDrag(null);
            }
        }

        // Setting this to false empties CollectedItem.
        IsCollected = false;
        currentPageNumber = 0;
        StartQueueClear();
        HidePanel();
        GetElement<UIProgressInterface>().Close();
        if (nextPageButton != null) nextPageButton.onClick.RemoveAllListeners();
        GameCamera.OnScrollBegin -= OnScrollBegin;
        UIEventManager.OnRecipeDragStart -= RecipeDragStart;
        UIEventManager.OnRecipeeDragEnd -= RecipeeDragEnd;
        GUIManager.OnDimentionChangeGlobal -= UpdateUI;

        if (AutoZoomIn)
        {
            GameCamera.instance.Zoom(originalZoom, false);
        }
    }
    public override void OnAfterClose()
    {
        CurrentFeedWindow = null;
        Deinit();
        targets = null;
        targetJobs = null;
        CollectedItem.Clear();
    }

    /// <summary>
    /// Searches the open feed window for the item whose EntryID matches the item's id; a null item
    /// searches for -1. With no match, it returns the first item when the flag is set, otherwise
    /// null. It also returns null when no feed window is open.
    /// </summary>
    public static GameObject GetItemObject([CanBeNull]ItemData _item, bool _returnFirstIfNotFound = false)
    {
        if (CurrentFeedWindow == null) return null;
        GUIList list = CurrentFeedWindow.recipeItems;
        int id = _item != null ? _item.id : -1;
        GameObject result = null;
        foreach (DragItemPrefab item in list)
        {
            if (result == null) result = item.gameObject;
            if (item.EntryID == id) return item.gameObject;
        }
        return _returnFirstIfNotFound ? result : null;
    }

    /// <summary>
    /// Returns the field's array itself, which Init replaces and OnAfterClose sets to null.
    /// </summary>
    public EntityBase[] GetTargets()
    {
        return targets;
    }
}
