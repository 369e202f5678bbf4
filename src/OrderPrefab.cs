/*
 * Gives two sprite renderers the bool properties Active and Ready, which read and write the
 * renderers' enabled flags. Both renderers must be assigned, or using a property throws.
 */
using UnityEngine;
using Mimenia.SDK;
using Mimenia.SDK.DI;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Plugins.Appsflyer;
using Object = UnityEngine.Object;

public class OrderPrefab : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer active;

    [SerializeField]
    public SpriteRenderer ready;

    public bool Active
    {
        get
        {
            return active.enabled;
        }
        set
        {
            active.enabled = value;
        }
    }

    public bool Ready
    {
        get
        {
            return ready.enabled;
        }
        set
        {
            ready.enabled = value;
        }
    }
}
