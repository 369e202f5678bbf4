using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// Brings the visitors of the home town (tourists, EntityTourist) in: each entry of mobs has one
/// in the town, arriving from its HomePoint, where it goes back when it leaves. A visitor asks for
/// at most MaxTaskAsked orders before it goes home, and at most MaxAskingMob visitors hold a target
/// at once.
/// </summary>
public class CitizenSpawner : MonoBehaviour
{
    [Serializable]
    public class MobEntry
    {
        public EntityData Entity;

        /// <summary>
        /// Where the visitor comes from and goes back to (a point of the map).
        /// </summary>
        public Vector3 HomePoint;
    }

    public static CitizenSpawner Instance { get; private set; }

    public MobEntry[] mobs = new MobEntry[0];

    public int MaxTaskAsked = 2;

    public int MaxAskingMob = 2;

    private void Awake()
    {
        Instance = this;
        Player.OnAfterLoaded += OnLoaded;
    }

    private void OnDestroy()
    {
        Player.OnAfterLoaded -= OnLoaded;
        if (Instance == this)
            Instance = null;
    }

    /// <summary>
    /// The home town gets each visitor it lacks, at its home point.
    /// </summary>
    private void OnLoaded(Player _player, bool _first)
    {
        if (!_player.IsCurrent())
            return;

        foreach (MobEntry mob in mobs)
        {
            if (mob.Entity == null || _player.Entities.GetEntities(mob.Entity).Count > 0)
                continue;

            EntityBase visitor = EntityBase.Create(mob.Entity, mob.HomePoint, null, _player.Entities);
            // A town already shown shows its new visitor too.
            if (_player.Entities.isActiveAndEnabled)
                visitor.ViewObjectCreate();
        }
    }
}
