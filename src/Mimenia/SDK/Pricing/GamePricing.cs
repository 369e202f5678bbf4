using System;
using UnityEngine;

namespace Mimenia.SDK
{
    /// <summary>
    /// Gem prices (Resources/GamePricing): a speed-up costs a gem for each started span of
    /// secondsPerGem, coins cost a gem for each started coinsPerGem; nothing left costs nothing.
    /// </summary>
    public class GamePricing : ScriptableObject
    {
        [SerializeField] private int secondsPerGem = 60;
        [SerializeField] private int coinsPerGem = 10;

        /// <summary>
        /// Raised when the rules change, so shown prices are redrawn.
        /// </summary>
        public static event Action PriceCalculationModified;

        private static GamePricing Settings
        {
            get { return Resources.Load<GamePricing>("GamePricing"); }
        }

        public static int SpeedUpPrice(long _seconds)
        {
            return _seconds > 0 ? (int)((_seconds + Settings.secondsPerGem - 1) / Settings.secondsPerGem) : 0;
        }

        /// <summary>
        /// The gem price of ending the running job at once.
        /// </summary>
        public static int SpeedUpPrice(Entities.ComponentJobQueueData _jobs)
        {
            Entities.EntityJob job = _jobs.GetCurrentJob();
            return job != null ? SpeedUpPrice((long)Math.Ceiling(job.Timer)) : 0;
        }

        public static int CoinPrice(int _coins)
        {
            return _coins > 0 ? (_coins + Settings.coinsPerGem - 1) / Settings.coinsPerGem : 0;
        }

        private void OnValidate()
        {
            PriceCalculationModified.Execute();
        }
    }
}
