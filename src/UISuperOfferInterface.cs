/*
 * Window showing the current SpecialOffers offer: the bundle amount and icon, the old and new
 * price, the discount, a live countdown and a bundle preview. Buying starts a purchase by the
 * offered good's tag and closes the window. TryOpen refuses to open without an offer, and
 * ClockTick closes the window once the offer is gone, as happens after StopOffer.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class UISuperOfferInterface : WindowWithMob
{
    [SerializeField] private Button closeButton;
    [SerializeField] private Button buyNowButton;
    [SerializeField] private Text timeText;
    [SerializeField] private Slider slider;

    [SerializeField] Text saleValueText;
 
    [SerializeField] private Text oldPrice;
    [SerializeField] private Text newPrice;

    [SerializeField] private Text salePercent;

    [SerializeField] private Image icon;

    [SerializeField] private Transform bundlePrefabParent;
    private GameObject currentPrefab;
    private string currentBundle;
    
    private OfferType myOffer => SpecialOffers.Offer;
    
    private void BuyDiamondsNow()
    {
        if (myOffer != null && myOffer.myGood != null)
        {
            IAPWrapper.Purchase(myOffer.myGood.tag);
        }
        else
        {
            Debug.LogError("offer is null");
        }
        // The window closes right after the purchase call, whatever its result.
        Close();
    }

    protected override bool TryOpen()
    {
        return this.myOffer != null;
    }

    public override void OnOpen()
    {
        // Listeners added here are removed in OnClose, so handlers do not pile up across openings.
        buyNowButton.onClick.AddListener(BuyDiamondsNow);
        closeButton.onClick.AddListener(Close);
        saleValueText.text = myOffer.myGood.amount.ToString();
        icon.sprite = ItemDatabase.instance[myOffer.myGood.id].icon;
        oldPrice.text = myOffer.baseGood.price;
        newPrice.text = myOffer.myGood.price;
        salePercent.text = "-" + myOffer.sale + "%";
        // Ticking once before subscribing fills the timer text immediately.
        ClockTick();
        Clocks.OnTick += ClockTick;

        // The preview prefab is rebuilt only when the base bundle tag differs from the last one
        // shown.
        if (currentBundle != myOffer._baseTag)
        {
            if (currentPrefab != null)
            {
                Destroy(currentPrefab);
            }
            currentBundle = myOffer._baseTag;
            GameObject prefab = UIBank.GetPrefab(myOffer.baseGood);
            if (prefab != null)
            {
                currentPrefab = Instantiate(prefab);
                currentPrefab.transform.SetParent(bundlePrefabParent, false);
                currentPrefab.transform.localPosition = Vector3.zero;
            }
        }
        
        base.OnOpen();
    }

    public override void OnClose()
    {
        buyNowButton.onClick.RemoveAllListeners();
        closeButton.onClick.RemoveAllListeners();
        Clocks.OnTick -= ClockTick;
        base.OnClose();
    }

    private void ClockTick()
    {
        if (SpecialOffers.Offer == null)
        {
            Close();
            return;
        }

        int time = (int)(SpecialOffers.Timeout - Clocks.time);
        timeText.text = Clocks.SecToTime(time);
        if (slider != null)
        {
            // The slider shows the remaining fraction: 900 seconds left of 3600 gives 0.25.
            slider.value = (float)time / SpecialOffers.Offer.offerTime;
        }
    }
}
