using Mimenia.SDK;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The HUD's indicator of one storage: the items of that storage fly to it, and it shows how full
/// the storage is; a tap opens the storage window on it.
/// </summary>
public class StorageIndicator : ResourceIndicator
{
    [SerializeField] private StorageProgressBar bar;
    [SerializeField] private Image icon;
    [SerializeField] private Button button;

    private Mimenia.SDK.Items.PlayerItems.Storage storage;

    public void Init(string _storageName)
    {
        storage = Player.Current.Items.GetStorage(_storageName);
        icon.sprite = storage.StorageIcon;
        button.onClick.AddListener(() => UINewStorage.Show(storage));
        // Heard once, however often the HUD's list hands this indicator out again.
        PlayerItems.Storage.OnStorageUpdate -= OnStorageUpdate;
        PlayerItems.Storage.OnStorageUpdate += OnStorageUpdate;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        PlayerItems.Storage.OnStorageUpdate -= OnStorageUpdate;
    }

    private void OnStorageUpdate(PlayerItems.Storage _storage, GameObject _from)
    {
        if (_storage == storage)
            Refresh();
    }

    protected override bool Shows(int _id)
    {
        return storage.Holds(ItemDatabase.instance[_id]);
    }

    protected override int CurrentValue()
    {
        return storage.CurrentAmount;
    }

    protected override void Show(int _value)
    {
        bar.calcProgress(_value, storage.Size);
    }

    /// <summary>
    /// The value given is the count of the one item that arrives; the storage shows its fill.
    /// </summary>
    public override void SetTargetValue(int _value, int _steps = 1)
    {
        base.SetTargetValue(CurrentValue(), _steps);
    }
}
