using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;

/// <summary>
/// The clickers of the home town: things that appear by themselves on the open areas and give
/// their items to the tap that collects them (ClickerObject). Each template (temps) appears again
/// Period seconds after its last one was collected.
/// </summary>
public class ClickerManager : MonoBehaviour
{
    [Serializable]
    public class ClickerTemplate
    {
        public int Index;
        public ClickerObject Prefab;
        public List<Item> Items = new List<Item>();

        /// <summary>
        /// Seconds from a collect to the next appearance.
        /// </summary>
        public float Period = 60f;

        [NonSerialized] public float NextAppear;
        [NonSerialized] public ClickerObject Shown;
    }

    public static ClickerManager Instance { get; private set; }

    public List<ClickerTemplate> temps = new List<ClickerTemplate>();

    /// <summary>
    /// The map's objects have started and taken their cells, so MapSimple knows the free ones.
    /// </summary>
    private bool mapReady;

    private void Awake()
    {
        Instance = this;
        MapObject.OnAllCollidersActivated += OnMapReady;
    }

    private void OnDestroy()
    {
        MapObject.OnAllCollidersActivated -= OnMapReady;
        if (Instance == this)
            Instance = null;
    }

    private void OnMapReady()
    {
        mapReady = true;
    }

    /// <summary>
    /// The indices of the templates that give the item.
    /// </summary>
    public int[] GetProducer(int _itemId)
    {
        return temps.FindAll(_t => _t.Items.Contains(_i => _i.id == _itemId)).ConvertAll(_t => _t.Index).ToArray();
    }

    /// <summary>
    /// The clickers on the map that give the item.
    /// </summary>
    public List<ClickerObject> GetShown(int _itemId)
    {
        var shown = new List<ClickerObject>();
        foreach (ClickerTemplate template in temps)
            if (template.Shown != null && template.Items.Contains(_i => _i.id == _itemId))
                shown.Add(template.Shown);
        return shown;
    }

    /// <summary>
    /// Shows the template's clicker, or, while it has not appeared, the time until it does.
    /// </summary>
    public IEnumerator ShowAppearTimer(ClickerTemplate _template)
    {
        if (_template == null)
            yield break;

        yield return null;

        if (_template.Shown != null)
            GameCamera.instance.ShowObject(_template.Shown.transform);
        else if (SoaringText.instance != null)
            SoaringText.instance.Init(Clocks.SecToTime(Mathf.Max(0f, _template.NextAppear - Time.time)));
    }

    private void Update()
    {
        // Only in the home town: a friend's has its own cells, and the clicker would not answer a tap there.
        if (!mapReady || Player.Current == null || !Player.Current.Loaded || !Player.Active.IsCurrent() || AreaManager.instance == null)
            return;

        foreach (ClickerTemplate template in temps)
        {
            if (template.Shown != null || template.Prefab == null || Time.time < template.NextAppear)
                continue;

            Area area = AreaManager.instance.AreasUnlocked.GetRandom();
            if (area == null)
                continue;

            Appear(template, MapSimple.Instance.GetVisiblePoint(area));
        }
    }

    private void Appear(ClickerTemplate _template, Vector3 _position)
    {
        ClickerObject clicker = Instantiate(_template.Prefab.gameObject).GetComponent<ClickerObject>();
        clicker.transform.position = _position;
        clicker.gameObject.SetActive(true);
        _template.Shown = clicker;
        clicker.OnCollectThis += () =>
        {
            _template.Shown = null;
            _template.NextAppear = Time.time + _template.Period;
            Player.Current.Items.AddItems(_template.Items, clicker.gameObject, StatisticTag.NONE, ProcessMethod.Drop);
        };
    }
}
