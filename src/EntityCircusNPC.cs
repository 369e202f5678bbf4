using UnityEngine;

/// <summary>
/// Companion that walks the show path and plays happy when all orders are done, and the normal path
/// otherwise.
/// </summary>
public class EntityCircusNPC : EntityCustomer
{
    protected EntityCircus Owner;
    protected EntityCircusNPCSettings settings;

    public override void Start()
    {
        base.Start();
        Owner = Player.Entities.GetEntity<EntityCircus>();
        if (Owner != null)
            Owner.OnComplete += RefreshPath;
    }

    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
    {
        if (Owner != null)
            Owner.OnComplete -= RefreshPath;
        Owner = null;
        base.Destroy(_isClearing, _removeViewObject);
    }

    private void RefreshPath(EntityCircus _entityCircus, bool _b)
    {
        // The paths are the view's: without it, OnViewEnable sets them when it shows.
        if (settings == null)
            return;
        walkPath = (_b ? settings.ShowPath : settings.NormalPath).Path;
        if(_b)
            PlayHappy();
    }

    protected override void OnViewEnable()
    {
        settings = this.GetViewComponent<EntityCircusNPCSettings>();
        // The walk the base starts is on the normal path; the view's unit first, which the happy animation stops.
        walkPath = settings.NormalPath.Path;
        base.OnViewEnable();
        // Owner is passed even when null; the flag is then false.
        RefreshPath(Owner, Owner != null && Owner.IsAllComplete);
    }

    protected override void OnViewDisable()
    {
        base.OnViewDisable();
        settings = null;
    }
}
