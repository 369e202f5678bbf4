/*
 * Runs at most one time-limited special offer. After a level-up or an expired cooldown,
 * TryTakeOffer waits briefly for a free screen, and then TakeOffer picks the highest-priority
 * eligible OfferType. The static Offer and Timeout fields are shared with the UI. While Offer is
 * set, Timeout is its expiry; once the offer expires or its bundle is bought, Offer is cleared and
 * Timeout becomes the end of a cooldown. State persists under the "offers" key, and changes are
 * broadcast through three static events.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.IAP;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;
using JetBrains.Annotations;
using UnityEngine;

namespace Mimenia.SDK.IAP
{
    /// <summary>
    /// One configured offer: the bundle sold (_tag), the bundle its discount is measured against
    /// (_baseTag), the eligibility filters and the duration.
    /// </summary>
    [Serializable]
    public class OfferType
    {
        public string _tag;
        public string _baseTag;
        
        public int LevelStart;
        public bool CheckPays;
        public int minPays;
        public int maxPays;


        [SerializeField, Tooltip("Формула приоритета выдачи оффера. Чем выше - тем оффер важнее")]
        [ExpressionArgument("L", 10d, "Уровень игрока")]
        [ExpressionArgument("C", 1000d, "Число ресурсов из данного бандла у игрока")]
        private Expression offerPriority = new Expression("C");

        public int offerTime = 3600;

        /// <summary>
        /// L is the current player's level and C is how many items with myGood's id the player
        /// owns. With the default formula C, the more the player owns, the higher the offer ranks.
        /// </summary>
        public float GetOfferPriority() // чем выше - тем лучше
        {
            return (float)offerPriority.Evaluate(new Expression.Arg[] {
                new Expression.Arg("L", Player.Current.level),
                new Expression.Arg("C", Player.Current.Items.ItemCount(myGood.id))
            });
        }

        public VirtualGood myGood => BankBundles.getByTag(_tag);
        public VirtualGood baseGood => BankBundles.getByTag(_baseTag);

        /// <summary>
        /// Percent by which myGood's price is below baseGood's price, rounded to the nearest
        /// integer.
        /// </summary>
        public int sale => Mathf.RoundToInt(100.0f - myGood._price / baseGood._price * 100f);
    }

    public class SpecialOffers : MonoBehaviour
    {
        [CanBeNull] public static OfferType Offer;
        /// <summary>
        /// -1 means nothing has run yet, so no cooldown blocks the first offer.
        /// </summary>
        public static long Timeout = -1;

        [SerializeField, Tooltip("Время между офферами")]
        private int offerCooldown = 3600 * 12;
        [SerializeField]
        public List<OfferType> offers = new List<OfferType>();

        private bool Active => Offer != null;

        public static event Action<OfferType, long> OnOfferBegin, OnOfferRefresh;
        public static event Action<long> OnOfferEnd;

        private void Awake()
        {
            Player.OnLoaded += OnLoaded;
            Player.OnLevelUp += LevelUp;
            PlayerItems.OnGlobalPurchased += OnGlobalPurchased;
            PlayerData.SerializationSubscribe<JsonObject>("offers", Save, Load);
        }

        private void OnDestroy()
        {
            Player.OnLoaded -= OnLoaded;
            Player.OnLevelUp -= LevelUp;
            PlayerItems.OnGlobalPurchased -= OnGlobalPurchased;
            PlayerData.SerializationUnsubscribe("offers");
        }

        private void OnGlobalPurchased(VirtualGood _good)
        {
            if (Offer != null && _good.Equals(Offer.myGood))
            {
                StopOffer();
            }
        }

        public void LevelUp(Player pPlayer)
        {
            TryTakeOffer();
        }

        private void OnLoaded(Player _player, bool _b)
        {
            RefreshEvents();
        }
        
        private void OnApplicationPause(bool _isPaused)
        {
            RefreshEvents();
        }

        /// <summary>
        /// Re-arms the clock callback and re-broadcasts the current state so listeners resync after
        /// a load or a pause change.
        /// </summary>
        private void RefreshEvents()
        {
            Clocks.Subscribe(this, Timeout, TimerReached);
            if (Offer != null)
            {
                OnOfferRefresh.Execute(Offer, Timeout);
            }
            else
            {
                OnOfferEnd.Execute(Timeout);
            }
        }

        private void TimerReached()
        {
            // Callbacks that arrive early are ignored. An expired cooldown tries a new offer, and
            // an expired offer is stopped.
            if (Clocks.time < Timeout) return;

            if (Offer == null)
            {
                TryTakeOffer();
            }
            else
            {
                StopOffer();
            }
        }

        private void TryTakeOffer()
        {
            if (Offer != null || Timeout > Clocks.time) return;
            this.CallTimeout(() =>
            {
                // If another window is open or the offer window cannot open now, the attempt is
                // queued with the GUI manager rather than dropped.
                if (!GUIManager.Instance.AnyWindowsOpened(false) && GUIManager.Instance.GetWindow<UISuperOfferInterface>().CanBeOpened(false, true))
                {
                    TakeOffer();
                }
                else
                {
                    GUIManager.Instance.CallInQueue(TryTakeOffer);
                }
                
            }, 5 /*Не сразу, а немного через заполнение таймлайна в окне банка*/);
        }

        private void TakeOffer()
        {
            if (Offer != null) return;

            int sum = BankBundles.BuySum;
            int lvl = Player.Current.level;
            // Sorting reorders the offers list in place by descending priority. The first entry
            // that passes the pay and level filters wins; if none does, nothing changes and no
            // event fires.
            offers.Sort(OfferPriority);
            for (int i = 0; i < offers.Count; i++)
            {
                OfferType offer = offers[i];
                if (offer == null) continue;
                if (offer.CheckPays)
                {
                    if (sum < offer.minPays) continue;
                    if (sum > offer.maxPays) continue;
                }
                if (offer.LevelStart > lvl) continue;

                Offer = offer;
                Timeout = Clocks.time + Offer.offerTime;
                Clocks.Subscribe(this, Timeout, TimerReached);
                OnOfferBegin.Execute(Offer, Timeout);
                return;
            }
        }

        private void StopOffer()
        {
            if (Offer == null) return;
            // The cooldown counts from the scheduled end, not from now. An offer due to end at
            // 10000 but bought at 5000 gives Timeout 53200 with the default 43200 cooldown.
            Timeout += offerCooldown;
            Offer = null;
            Clocks.Subscribe(this, Timeout, TimerReached);
            OnOfferEnd.Execute(Timeout);
        }

        private int OfferPriority(OfferType _lh, OfferType _rh)
        {
            // Gives descending order: left 3 and right 5 gives Math.Sign(2) = 1, so the left offer
            // sorts after the right one.
            return Math.Sign(_rh.GetOfferPriority() - _lh.GetOfferPriority());
        }
        
        private JsonObject Save(Player _player)
        {
            if (!_player.IsCurrent()) return null;
            JsonObject data = new JsonObject();
            
            if (Offer != null)
            {
                data["o"] = Offer._tag;
            }

            // Only a positive timeout is stored; Load falls back to -1 when it is absent.
            if (Timeout > 0)
            {
                data["t"] = Timeout;
            }
            
            return data;
        }

        private void Load(Player _player, JsonObject _data)
        {
            if (!_player.IsCurrent()) return;
            // Load drops the pending clock callback without re-arming it; RefreshEvents does that.
            Clocks.Unsubscribe(this);
            Timeout = JSONHelper.Get(_data, "t", -1L);
            string offerTag = JSONHelper.Get<string>(_data, "o");
            Offer = null;
            foreach (OfferType offer in offers)
            {
                if (offer._tag != offerTag) continue;
                
                Offer = offer;
                break;
            }

            if (Offer != null && Timeout < Clocks.time)
            {
                // Так как с момента закрытия  игры таймер пройден, то сразу заполняем его, добовляя кулдаун
                Timeout += offerCooldown;
                Offer = null;
            }
        }
    }
}
