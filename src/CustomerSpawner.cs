using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// Brings the customers (EntityCustomer) into the home town and gives them their paths: each
/// wanders WalkPath and, holding an order, waits on QuestPath. The order pool: at most
/// MaxCustomers customers hold a place on the quest path at once (an active customer); a place
/// freed raises OnQuestPoolChanged, and the customers without an order try to take one. Each
/// customer waits a quarter of QuestPoolCooldown between its orders.
/// </summary>
public class CustomerSpawner : MonoBehaviour
{
    private static CustomerSpawner instance;

    /// <summary>
    /// The customers the town has, one of each.
    /// </summary>
    [SerializeField] private EntityData[] customers = new EntityData[0];
    [SerializeField] private UnitPathMono questPath;
    [SerializeField] private UnitPathMono walkPath;
    [SerializeField] private int questPoolCooldown = 100;
    [SerializeField] private byte maxCustomers = 2;

    /// <summary>
    /// The customers holding a place on the quest path.
    /// </summary>
    private static readonly List<EntityCustomer> positions = new List<EntityCustomer>();

    /// <summary>
    /// (free places): a place on the quest path was freed.
    /// </summary>
    public static event Action<int> OnQuestPoolChanged;

    public static int QuestPoolCooldown
    {
        get { return instance != null ? instance.questPoolCooldown : 0; }
    }

    public static byte MaxCustomers
    {
        get { return instance != null ? instance.maxCustomers : (byte) 0; }
    }

    /// <summary>
    /// The customer holds a place on the quest path.
    /// </summary>
    public static bool IsActive(EntityCustomer _customer)
    {
        return positions.Contains(_customer);
    }

    /// <summary>
    /// The customer holds a place, or one is free (_loading: a saved order reclaims it).
    /// </summary>
    public static bool CanTakePosition(EntityCustomer _customer, bool _loading = false)
    {
        return positions.Contains(_customer) || positions.Count < MaxCustomers;
    }

    public static void TakePosition(EntityCustomer _customer, bool _loading = false)
    {
        if (!positions.Contains(_customer))
            positions.Add(_customer);
    }

    /// <summary>
    /// The customer leaves its place; the next frame the others hear of it (a town being cleared
    /// has its customers gone by then).
    /// </summary>
    public static void FreePosition(EntityCustomer _customer)
    {
        if (positions.Remove(_customer) && instance != null && instance.isActiveAndEnabled)
            instance.StartCoroutine(PoolChanged());
    }

    private static IEnumerator PoolChanged()
    {
        yield return null;
        OnQuestPoolChanged.Execute(MaxCustomers - positions.Count);
    }

    private void Awake()
    {
        instance = this;
        EntityNPC.OnNPCCreate += OnCreate;
        EntityNPC.OnNPCDestroy += OnDestroyed;
        Player.OnAfterLoaded += OnLoaded;
    }

    private void OnDestroy()
    {
        EntityNPC.OnNPCCreate -= OnCreate;
        EntityNPC.OnNPCDestroy -= OnDestroyed;
        Player.OnAfterLoaded -= OnLoaded;
        if (instance == this)
        {
            instance = null;
            positions.Clear();
        }
    }

    /// <summary>
    /// A customer made (or loaded) takes the paths before its view shows.
    /// </summary>
    private void OnCreate(EntityNPC _npc)
    {
        var customer = _npc as EntityCustomer;
        if (customer != null)
            customer.SetPath(questPath != null ? questPath.Path : null, walkPath != null ? walkPath.Path : null);
    }

    private void OnDestroyed(EntityNPC _npc)
    {
        var customer = _npc as EntityCustomer;
        if (customer != null)
            positions.Remove(customer);
    }

    /// <summary>
    /// The home town gets each customer it lacks, on the walk path.
    /// </summary>
    private void OnLoaded(Player _player, bool _first)
    {
        if (!_player.IsCurrent())
            return;

        foreach (EntityData data in customers)
        {
            if (data == null || _player.Entities.GetEntities(data).Count > 0)
                continue;

            UnitPathPosition start = walkPath != null ? walkPath.Path.GetRandom() : null;
            EntityBase customer = EntityBase.Create(data, start != null ? start.GetRandomPoint() : transform.position, null, _player.Entities);
            // A town already shown shows its new customer too.
            if (_player.Entities.isActiveAndEnabled)
                customer.ViewObjectCreate();
        }
    }
}
