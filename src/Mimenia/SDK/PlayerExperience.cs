/*
 * Each entry of the levels table describes one player level: the experience needed to leave it and
 * the items granted on reaching it. The table comes from DataManager.levelData. check() trades
 * experience items for levels for as long as the player holds enough. Each level's reward is added
 * inside a deferred-effect batch, and that batch stays in lastRewardStack until ApplyRewardEffects
 * runs it. The extension methods use the same table to report how much experience is still needed
 * and how far the player is through the current level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;

namespace Mimenia.SDK
{
    /// <summary>
    /// Index n-1 serves level n: maxExp reads levels[level-1].experience, and check grants
    /// levels[level].reward just before raising level to level+1.
    /// </summary>
    [Serializable]
    public class SingleLevedData
    {
        public int tutorialQuests = 0;
        public int easyQuests = 0;
        public int experience = 100;
        public float challengeChance = 0.05f;
        public List<Item> reward = new List<Item>();
    }

    public class PlayerExperience : MonoBehaviour
    {
        public SingleLevedData[] levels;

        public static PlayerLevelHandler LevelUpEvent;

        public static PlayerExperience instance
        {
            get { return DataManager.levelData; }
        }

        public static int maxExp
        {
            get
            {
                // A player at or past the last table entry gets -1, which ends the check loop. The
                // same test keeps levels[level] in range in check. Example: with 10 entries, level
                // 10 returns -1.
                if (Player.Current.level >= instance.levels.Length)
                {
                    return -1;
                }

                return instance.levels[Player.Current.level - 1].experience;
            }
        }

        /// <summary>
        /// Runs the pending reward effects at most once, because the stack is set to null
        /// afterwards. Each entry's Object is cleared before the batch is executed.
        /// </summary>
        public static void ApplyRewardEffects()
        {
            if (lastRewardStack != null)
            {
                foreach (PlayerItems.OnItemUpdateStack stack in lastRewardStack.Stack)
                {
                    stack.Object = null;
                }

                Player.Current.Items.EffectDelayExecute(lastRewardStack);
                lastRewardStack = null;
            }
        }

        /// <summary>
        /// maxExp is read again after each level-up, so several levels can be gained in one call.
        /// Example: level 3, levels[2].experience 300, 750 experience held: 300 is removed and the
        /// level becomes 4, then the check repeats with levels[3].
        /// </summary>
        public static void check()
        {
            for (int expNeed = maxExp, expId = ItemDatabase.instance.expId;
                expNeed > 0 && Player.Current.Items.ItemCount(expId) >= expNeed;
                expNeed = maxExp)
            {
                Player.Current.Items.RemoveItem(expId, expNeed, null, StatisticTag.LEVEL);
                // The previous level's batch is applied before a new one begins, so only the
                // newest reward batch is ever left pending.
                ApplyRewardEffects();
                Player.Current.Items.EffectDelayBegin();
                Player.Current.Items.AddItems(instance.levels[Player.Current.level].reward, instance.gameObject, StatisticTag.LEVELUP);
                lastRewardStack = Player.Current.Items.EffectDelayEnd();
                Player.Current.level++;
            }
        }

        /// <summary>
        /// Returns the basic and bank currency items, with counts copied from that level's reward
        /// list. If the level is outside the table, or a currency is missing from the reward, the
        /// Item keeps the count its constructor gave it.
        /// </summary>
        public static List<Item> BasicReward(int level)
        {
            List<Item> list = new List<Item>();
            list.Add(new Item(ItemDatabase.instance.basicCurrencyId));
            list.Add(new Item(ItemDatabase.instance.bankCurrencyId));


            if (level < 1 || level > instance.levels.Length)
            {
                return list;
            }

            foreach (Item it in list)
            {
                Item item = instance.levels[level - 1].reward.Find(r => r.id == it.id);

                if (item != null)
                {
                    it.Count = item.Count;
                }
            }

            return list;
        }

        private static PlayerItems.EffectStack lastRewardStack = null;
    }

    public static class _PlayerExperience
    {
        /// <summary>
        /// Threshold of the current level minus the experience already held. This can be negative
        /// when more is held. It returns 0 when the level has no table entry.
        /// </summary>
        public static int ExpNeedToLevel(this Player _player)
        {
            if (!PlayerExperience.instance.levels.IsInRange(_player.level - 1))
            {
                return 0;
            }

            return PlayerExperience.instance.levels[_player.level - 1].experience - (int) _player.Items.Experience.Count;
        }

        /// <summary>
        /// Adds up the thresholds from the current level through level _level-1, then subtracts the
        /// experience held and clamps at 0. Example: level 2 to level 4 adds levels[1] and
        /// levels[2]; 300+400-250 gives 450.
        /// </summary>
        public static int ExpNeedToLevel(this Player _player, int _level)
        {
            if (_player.level >= _level)
            {
                return 0;
            }

            int nextExperience = 0;
            for (int level = _player.level - 1; level < _level - 1; level++)
            {
                if (PlayerExperience.instance.levels.IsInRange(level))
                {
                    nextExperience += PlayerExperience.instance.levels[level].experience;
                }
            }

            return Math.Max(nextExperience - (int) _player.Items.Experience.Count, 0);
        }

        /// <summary>
        /// Adds exactly the missing experience without saving. check() then performs the actual
        /// level change.
        /// </summary>
        public static void LevelUp(this Player _player)
        {
            _player.Items.AddItem(_player.Items.Experience.id, _player.ExpNeedToLevel(), null, StatisticTag.EXPERIENCE, ProcessMethod.NoSave);
        }

        /// <summary>
        /// Divides the experience held by a quarter of the level threshold and clamps the result to
        /// 0..3. Example: threshold 400 gives a quarter of 100; 250 held returns 2.
        /// </summary>
        public static int LevelQuater(this Player _player)
        {
            int lev = PlayerExperience.instance.levels[_player.level - 1].experience >> 2;
            lev = (int) _player.Items.Experience.Count / lev;

            if (lev <= 0)
            {
                return 0;
            }

            if (lev >= 3)
            {
                return 3;
            }

            return lev;
        }
    }
}
