/*
 * Button that shows the running special offer's countdown and opens the offer window when clicked.
 * It follows the SpecialOffers events: begin and refresh activate it and set the icon, while end
 * deactivates it, which also stops tick updates through OnDisable. Awake applies the current
 * static state at once, since an offer may already be running.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Tools;
using UnityEngine.Events;
using UnityEngine;
using UnityEngine.UI;

public class UISpecialOfferButton : MonoBehaviour
{
    public Button Button;
    [Header("Timer")]
    public Text Timer;
    [Tooltip("Эффект, проигрываемый на последних секундах таймера")]
    public ParticleSystem LastSecondsEffect;
    [Header("Last Seconds"), Tooltip("Длительность \nПоследних секунд\n таймера")]
    public int LastSecondsLength = 600;
    [Tooltip("Количесто партиклей, выпускаемых каждую секунду в конце таймера")]
    public int LastSecondsEmit = 3;
    public Color ColorNormal;
    public Color ColorLastSeconds;

    [Header("Icon")]
    public Image Icon;
    public Sprite IconGems, IconCoins;

    int lastMinute = -1;

    void Awake()
    {
        SpecialOffers.OnOfferBegin += OnOfferBegin;
        SpecialOffers.OnOfferRefresh += OnOfferRefresh;
        SpecialOffers.OnOfferEnd += OnOfferEnds;
        Button.onClick.AddListener(()=>{
            GUIManager.Instance.OpenWindow<UISuperOfferInterface>();
        });
        
        if (SpecialOffers.Offer != null)
        {
            OnOfferBegin(SpecialOffers.Offer, SpecialOffers.Timeout);
        }
        else
        {
            OnOfferEnds(0);
        }
    }

    private void OnDestroy()
    {
        SpecialOffers.OnOfferBegin -= OnOfferBegin;
        SpecialOffers.OnOfferRefresh -= OnOfferRefresh;
        SpecialOffers.OnOfferEnd -= OnOfferEnds;
    }

    void OnEnable()
    {
        Clocks.OnTick += ClockTick;
    }

    void OnDisable()
    {
        Clocks.OnTick -= ClockTick;
    }
    
    private void OnOfferBegin(OfferType _offerType, long _l)
    {
        OnOfferRefresh(_offerType, _l);
        GUIManager.Instance.OpenWindow<UISuperOfferInterface>();
    }
    
    private void OnOfferRefresh(OfferType _offerType, long _l)
    {
        gameObject.SetActive(true);
        // Shows the gems icon when the offered good is the bank currency, and the coins icon
        // otherwise.
        Icon.sprite = _offerType.myGood.id == ItemDatabase.instance.bankCurrencyId ? IconGems : IconCoins;
        // Resetting lastMinute forces ClockTick to rewrite the text right away.
        lastMinute = -1;
        ClockTick();
    }

    private void OnOfferEnds(long _l)
    {
        gameObject.SetActive(false);
    }
    
    private void ClockTick()
    {
        if (SpecialOffers.Offer == null) return;

        int time = (int)(SpecialOffers.Timeout - Clocks.time);

        // Inside the last LastSecondsLength seconds (600 by default), the exact time is shown on
        // every tick along with particles. lastMinute is reset here so that leaving this mode
        // rewrites the text.
        if (time < LastSecondsLength)
        {
            lastMinute = -1;
            LastSecondsEffect.Emit(LastSecondsEmit);
            
            Timer.color = ColorLastSeconds;
            Timer.text = Clocks.SecToTime(time); 
        }
        else
        {
            Timer.color = ColorNormal;
            
            // Otherwise the time is rounded up to whole minutes, and the text changes only when
            // that minute count does: 3601 s gives 61 minutes, shown as 3660 s.
            int m = Mathf.CeilToInt(time / 60f);
            if (m != lastMinute)
            {
                lastMinute = m;
                Timer.text = Clocks.SecToTime(60f * lastMinute); 
            }
        }
    }
}
