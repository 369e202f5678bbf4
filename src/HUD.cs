/*
 * Animates item icons flying between world positions and HUD resource indicators. Awake binds item
 * ids to indicators, through links or through one StorageIndicator per player storage, and sizes
 * the per-item counters. Gains fly to the indicator and update its value; removals fly from the
 * position toward a target, or for the basic currency from the indicator to the position. The
 * ToWorldPoint wrappers project a world point into the HUD and keep the particle attached to it.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Mapping;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HUD : MonoBehaviour
{
    public static event System.Action<int> OnAnimationEnd;
    public static HUD instance = null;
    public Camera camera;
    public static Camera Camera;
    public static RectTransform rect;

    [SerializeField]
    private Transform particlePrefab;

    [SerializeField]
    private GUIList storageIndicatorList;
    private StorageIndicator[] storageIndicators;
    /// <summary>
    /// Running gain animations per item id, so the final callback knows whether others of the same
    /// item are still in flight.
    /// </summary>
    private int[] itemAnimCount;
    private Material[] itemMaterials;
    /// <summary>
    /// Sum of the amounts currently flying; it slows new animations down.
    /// </summary>
    private int particleCount = 0;

    [SerializeField]
    private IndicatorLink[] links = new IndicatorLink[0];
    /// <summary>
    /// Running animations per indicator; AnimationStart fires on the first one and AnimationEnd
    /// when the count returns to zero.
    /// </summary>
    Dictionary<ResourceIndicator, int> targetCounts = new Dictionary<ResourceIndicator, int>();

    [System.Serializable]
    public class IndicatorLink
    {
        [Id(typeof(ItemDatabase))]
        public int ItemID;
        public ResourceIndicator Indicator;
    }

    void Awake()
    {
        instance = this;

        if(camera == null)
        {
            camera = transform.parent.GetComponentInChildren<Camera>();
        }
        Camera = camera;

        rect = GetComponent<RectTransform>();
        // Sized maxID + 1 so every id from 0 to maxID indexes it directly.
        itemAnimCount = new int[ItemDatabase.instance.maxID + 1]; 
        itemMaterials = new Material[itemAnimCount.Length];

        foreach (IndicatorLink link in links)
        {
            // Dictionary.Add throws on a repeated key, so each indicator may appear only once
            // across links and storages.
            targetCounts.Add(link.Indicator, 0);
        }

        // Entries are created or reused one per storage in storage order, which GetIndicator
        // relies on.
        storageIndicatorList.Clear();
        storageIndicators = new StorageIndicator[Player.Current.Items.Storages.Length];
        for(int i = 0; i < Player.Current.Items.Storages.Length; i++)
        {
            StorageIndicator storageIndicator = storageIndicatorList.getElement(i).GetComponent<StorageIndicator>();
            storageIndicator.Init(Player.Current.Items.Storages[i].StorageName.Tag);

            targetCounts.Add(storageIndicator, 0);
            storageIndicators[i] = storageIndicator;
        }
    }

    void Destroy()
    {
        instance = null;
    }

    public void ShowResourceDrop(Transform worldObject, List<Item> items)
    {
        foreach (Item item in items)
        {
            SetupResourceParticlesToWorldPoint(item.id, worldObject.position, (int)item.Count);
        }
    }

    /// <summary>
    ///  Show resources: icon plus amount gained
    /// </summary>
    public void SetupResourceParticlesToWorldPoint(int id, Vector3 position, int addedAmount, int currentAmount)
    {
        // Projects the point to screen space with the main camera, then back onto the HUD
        // rectangle through the HUD camera.
        Vector2 pos = RectTransformUtility.WorldToScreenPoint(Camera.main, position);
        Vector3 pos2 = new Vector3();
        RectTransformUtility.ScreenPointToWorldPointInRectangle(rect, pos, camera, out pos2);
        Transform anchor = SetupResourceParticles(id, pos2, addedAmount, currentAmount);
        StartCoroutine(FollowRoutine(position, anchor));
    }

    public void SetupResourceParticlesToWorldPoint(int id, Vector3 position, int removedAmount)
    {
        Vector2 pos = RectTransformUtility.WorldToScreenPoint(Camera.main, position);
        Vector3 pos2 = new Vector3();
        RectTransformUtility.ScreenPointToWorldPointInRectangle(rect, pos, camera, out pos2);
        // The null literal selects the overload that takes a Transform target, with no target
        // given.
        Transform anchor = SetupResourceParticles(id, pos2, removedAmount, null);
        StartCoroutine(FollowRoutine(position, anchor));
    }

    IEnumerator FollowRoutine(Vector3 worldPosition, Transform particle)
    {
        RectTransform rect = GetComponent<RectTransform>();
        Camera cam = GetComponentInChildren<Camera>();
        // Re-projects the world point every frame while the particle is active, so the particle
        // follows it as the main camera moves.
        while (particle.gameObject.activeInHierarchy)
        {
            Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, worldPosition);

            Vector3 pos2 = new Vector3();
            RectTransformUtility.ScreenPointToWorldPointInRectangle(rect, screenPos, cam, out pos2);
            particle.position = pos2;
            yield return null;
        }
    }

    /// <summary>
    ///  Show itme icon at point position and allow tweened change amount indicator
    /// </summary>
    public Transform SetupResourceParticles(int id, Vector3 position, int addedAmount, int currentAmount)
    {
        ResourceIndicator targetIndicator = GetIndicator(id);
        ItemData itemData = DataManager.items[id];
        if (itemData == null)
            return null;

        AttractedParticles particles = SpawnResourceParticle(position, itemData.icon);
        // Speed falls as more is in flight: 0 gives 1 and 80 gives 0.5. The counted amount is
        // scaled the same way, so 10 items at speed 0.5 count 5, rounded up.
        float speed = 80f / (80f + particleCount);

        int amnt = Mathf.CeilToInt(addedAmount * speed);

        itemAnimCount[id]++;
        targetCounts[targetIndicator]++;
        if (targetCounts[targetIndicator] == 1)
        {
            targetIndicator.AnimationStart();
        }
        particles.Set(targetIndicator.target, default(Vector3), addedAmount, () =>
        {
            targetIndicator.Pulse();
            targetIndicator.SetTargetValue(currentAmount);
            targetIndicator.ValueTweenProgress();
        }, () =>
        {
            targetIndicator.FinalPulse();
            // While other animations of this item still run, the indicator shows the amount passed
            // in; the last one shows the player's real count.
            int anim = --itemAnimCount[id];
            targetIndicator.SetTargetValue(anim > 0 ? currentAmount : Player.Current.Items.ItemCount(id));
            targetIndicator.ValueTweenProgress();

            int targets = --targetCounts[targetIndicator];
            if (targets <= 0)
            {
                targetIndicator.AnimationEnd();
            }

            // Subtracts exactly the amount added after Set, keeping particleCount balanced.
            particleCount -= amnt;
            OnAnimationEnd.Execute(id);
        }, null, 1f, speed, id == Player.Current.Items.Experience.id);
        particleCount += amnt;

        return particles.transform;
    }

    public Transform SetupResourceParticles(int id, Vector3 position, int removedAmount, Transform _target)
    {
        // Zero removals spawn nothing and return null.
        if (removedAmount == 0) return null;

        ItemData itemData = DataManager.items[id];
        bool toEconomic = id == ItemDatabase.instance.basicCurrencyId;

        if (!toEconomic)
        {
            AttractedParticles particles = SpawnResourceParticle(position, (itemData != null ? itemData.icon : null));
            particles.Set(_target, default(Vector3), removedAmount);

            return particles.transform;
        }

        ResourceIndicator targetIndicator = GetIndicator(id);

        Vector3 camPos = DropContainer.GetCameraPoint(targetIndicator.target.transform);
        AttractedParticles resParticles = SpawnResourceParticle(camPos, (itemData != null ? itemData.icon : null));

        // Currency particles start at the indicator's camera point and fly to the position; the
        // value Set returns is passed on with the current coin count.
        int i = resParticles.Set(null, position, removedAmount, null, null, () => targetIndicator.ValueTweenProgress(), 1, 1, false);
        targetIndicator.SetTargetValue((int) Player.Current.Items.Coins.Count, i);

        return resParticles.transform;
    }

    ResourceIndicator GetIndicator(int id)
    {
        // Links are searched from the end, so the last link wins for a repeated ItemID; otherwise
        // the indicator of the storage that GetStorage returns is used.
        for (int i = links.Length - 1; i >= 0; i--)
        {
            if (links[i].ItemID == id) return links[i].Indicator;
        }

        Mimenia.SDK.Items.PlayerItems.Storage storage = Player.Current.Items.GetStorage(id);

        return storageIndicators[Player.Current.Items.Storages.IndexOf(storage)];
    }

    AttractedParticles SpawnResourceParticle(Vector3 position, Sprite icon)
    {
        // Sprite slot 0 of the texture sheet animation is replaced with the item icon.
        AttractedParticles particle = PoolManager.Pools["particles"].Spawn(particlePrefab, position, Quaternion.identity).GetComponent<AttractedParticles>();
        particle.ParticleSystem.textureSheetAnimation.SetSprite(0, icon);
        return particle;
    }
}
