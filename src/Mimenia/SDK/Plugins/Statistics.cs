/*
 * Sends gameplay and purchase analytics to Firebase Analytics, and some purchase and friend-count
 * data to Tapjoy. A single persistent MonoBehaviour subscribes in Awake to static game events for
 * player load, level up, storage, tutorial, quest, item, building and purchase. Its handlers build
 * event names and attach the player's level, coin count and gem count as parameters. Static
 * senders can also be called directly and are gated by IsLogEvent, which depends on isLegal set in
 * Awake and on a loaded current player. The static FirstSession flag adds "_s1" events until a
 * long pause ends it.
 */
using Firebase.Analytics;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.IAP;
using Mimenia.SDK.SocialPlatforms;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Tutorial;
using System;
using TapjoyUnity;
using UnityEngine;

namespace Mimenia.SDK.Plugins
{

    /// <summary>
    /// Each Firebase call is wrapped so a throw, including one from a missing Player.Current, is
    /// logged with Debug.LogError instead of reaching the game event that triggered it.
    /// </summary>
    public class Statistics : MonoBehaviour
    {

        /// <summary>
        /// True when Awake found no saves. OnApplicationPause clears it after a resume following a
        /// pause of more than 180 clock units, and from then on the "_s1", loading and quarter
        /// events stop.
        /// </summary>
        public static bool FirstSession = false;
        public int tutorialMaxLevel = 5;
        /// <summary>
        /// True when there is no current player or the level is at most tutorialMaxLevel (5 by
        /// default). Tutorial fail and skip events are only sent while this holds.
        /// </summary>
        private bool isTutorial
        {
            get
            {
                return null == Player.Current || Player.Current.level <= tutorialMaxLevel;
            }
        }

        private static Statistics instance;
        /// <summary>
        /// Last quarter value seen for experience updates, so a quarter event is sent once per
        /// change rather than on every experience gain.
        /// </summary>
        private static int lastQuater;
        /// <summary>
        /// Clocks.UnixTime when the app was last paused during the first session; 0 until the first
        /// pause.
        /// </summary>
        static long pauseTime;
        /// <summary>
        /// Name of the last loading event sent, so PreloaderPhase skips a repeat of the immediately
        /// previous phase.
        /// </summary>
        private static string exLoadEvent = string.Empty;

        /// <summary>
        /// Logs "user_stuck_" plus pItem with level, coins and gems. It does not check IsLogEvent,
        /// so it also runs before the player is loaded; a null player throws inside the try and is
        /// only logged.
        /// </summary>
        public static void UserStuck(string pItem)
        {
            var eName = string.Format("user_stuck_{0}", pItem);
            try
            {
                FirebaseAnalytics.LogEvent(eName,
                    new Parameter(
                             FirebaseAnalytics.ParameterLevel,
                             Player.Current.level.ToString()),
                     new Parameter(
                             Player.Current.Items.Coins.name,
                             Player.Current.Items.Coins.Count.ToString()),
                    new Parameter(
                             Player.Current.Items.Gems.name,
                             Player.Current.Items.Gems.Count.ToString())
                     );
            }
            catch (Exception e) { Debug.LogError("Send event error " + e.Message); }
        }


        public static void VoteRequest()
        {

            if (!IsLogEvent()) return;


            // The enum member name itself becomes the Firebase event name, here "VOTE_REQUEST".
            var eName = StatisticTag.VOTE_REQUEST.ToString();

            try
            {
                FirebaseAnalytics.LogEvent(eName,
                    new Parameter(
                             FirebaseAnalytics.ParameterLevel,
                             Player.Current.level.ToString()),
                     new Parameter(
                             Player.Current.Items.Coins.name,
                             Player.Current.Items.Coins.Count.ToString()),
                    new Parameter(
                             Player.Current.Items.Gems.name,
                             Player.Current.Items.Gems.Count.ToString())
                     );
            }
            catch (Exception e) { Debug.LogError("Send event error " + e.Message); }
        }

        public static void VoteFollow()
        {

            if (!IsLogEvent()) return;

            var eName = StatisticTag.VOTE_FOLLOW.ToString();

            try
            {
                FirebaseAnalytics.LogEvent(eName,
                    new Parameter(
                             FirebaseAnalytics.ParameterLevel,
                             Player.Current.level.ToString()),
                     new Parameter(
                             Player.Current.Items.Coins.name,
                             Player.Current.Items.Coins.Count.ToString()),
                    new Parameter(
                             Player.Current.Items.Gems.name,
                             Player.Current.Items.Gems.Count.ToString())
                     );
            }
            catch (Exception e) { Debug.LogError("Send event error " + e.Message); }
        }

        /// <summary>
        /// Invoked through the Player.OnLevelUp subscription made in Awake. The event name uses
        /// pLevel, while the level parameter reads Player.Current.level.
        /// </summary>
        void LevelUp(int pLevel)
        {
            if (!IsLogEvent()) return;

            string eName = string.Format("level_got_{0}", pLevel);
            // Runs before the try, so the banner router is notified even if a Firebase call below
            // throws.
            BannerRouter.BannerRouter.SetEvent(RouterEvent.LVL_UP, Player.Current.level.ToString());

            try
            {
                // Sends the standard Firebase level-up event and a per-level copy. For example,
                // pLevel 7 gives "level_got_7", plus "level_got_7_s1" in the first session.
                FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventLevelUp,
                        new Parameter(
                              FirebaseAnalytics.ParameterLevel,
                              Player.Current.level.ToString()),
                         new Parameter(
                              Player.Current.Items.Coins.name,
                              Player.Current.Items.Coins.Count.ToString()),
                        new Parameter(
                              Player.Current.Items.Gems.name,
                              Player.Current.Items.Gems.Count.ToString())
                    );
                FirebaseAnalytics.LogEvent(eName,
                    new Parameter(
                         FirebaseAnalytics.ParameterLevel,
                         Player.Current.level.ToString()),
                     new Parameter(
                             Player.Current.Items.Coins.name,
                             Player.Current.Items.Coins.Count.ToString()),
                    new Parameter(
                            Player.Current.Items.Gems.name,
                            Player.Current.Items.Gems.Count.ToString())

                    );
                if (FirstSession)
                {
                    FirebaseAnalytics.LogEvent(eName + "_s1",
                        new Parameter(
                              FirebaseAnalytics.ParameterLevel,
                              Player.Current.level.ToString()),
                         new Parameter(
                                Player.Current.Items.Coins.name,
                                Player.Current.Items.Coins.Count.ToString()),
                        new Parameter(
                              Player.Current.Items.Gems.name,
                              Player.Current.Items.Gems.Count.ToString())

                        );
                }
            }
            catch (Exception e) { Debug.LogError("Send event error " + e.Message); }
        }

        public static void CityRenamed()
        {

            if (!IsLogEvent()) return;


            var eName = StatisticTag.TOWN_NAMED.ToString();

            try
            {
                FirebaseAnalytics.LogEvent(eName,
                    new Parameter(
                             FirebaseAnalytics.ParameterLevel,
                             Player.Current.level.ToString()),
                     new Parameter(
                             Player.Current.Items.Coins.name,
                             Player.Current.Items.Coins.Count.ToString()),
                    new Parameter(
                             Player.Current.Items.Gems.name,
                             Player.Current.Items.Gems.Count.ToString())
                     );
            }
            catch (Exception e) { Debug.LogError("Send event error " + e.Message); }
        }

        /// <summary>
        /// Also invoked for every PlayerItems.OnGlobalPurchased. The good's _tag names eName, but
        /// eName is not used by the calls below.
        /// </summary>
        public static void TrackPurchase(VirtualGood pGood)
        {

            if (!IsLogEvent()) return;

            string eName = string.Format("purchase_{0}", pGood._tag);

            // The Tapjoy calls sit outside the try, so an exception from them is not caught here
            // and skips the Firebase events.
            Tapjoy.TrackPurchase(pGood.tag, "USD", pGood._price, null);
            Tapjoy.TrackEvent("Monetization", "Purchase", UIBank.statisticTag.ToString(), pGood.tag, FirebaseAnalytics.ParameterLevel, Player.Current.level, null, 0, null, 0);

            try
            {
                // Sends the standard purchase event with price in USD and the UIBank tag as
                // location. Level-suffixed copies follow: at level 7, "<purchase event>_7_s2"
                // always and "<purchase event>_7_s1" in the first session.
                FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEcommercePurchase,
                    new Parameter(
                            FirebaseAnalytics.ParameterCurrency,
                            "USD"),
                    new Parameter(
                           FirebaseAnalytics.ParameterLocation,
                           UIBank.statisticTag.ToString()),
                    new Parameter(
                            FirebaseAnalytics.ParameterValue,
                            (double)pGood._price),

                        new Parameter(
                              FirebaseAnalytics.ParameterLevel,
                              Player.Current.level.ToString()),
                         new Parameter(
                              Player.Current.Items.Coins.name,
                              Player.Current.Items.Coins.Count.ToString()),
                        new Parameter(
                              Player.Current.Items.Gems.name,
                              Player.Current.Items.Gems.Count.ToString())

                    );
                FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEcommercePurchase + "_" + Player.Current.level.ToString() + "_s2",
                    new Parameter(
                            FirebaseAnalytics.ParameterCurrency,
                            "USD"),
                    new Parameter(
                           FirebaseAnalytics.ParameterLocation,
                           UIBank.statisticTag.ToString()),
                    new Parameter(
                            FirebaseAnalytics.ParameterValue,
                            (double)pGood._price),
                        new Parameter(
                              FirebaseAnalytics.ParameterLevel,
                              Player.Current.level.ToString()),
                         new Parameter(
                              Player.Current.Items.Coins.name,
                              Player.Current.Items.Coins.Count.ToString()),
                        new Parameter(
                              Player.Current.Items.Gems.name,
                              Player.Current.Items.Gems.Count.ToString())
                    );
                if (FirstSession)
                {
                    FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEcommercePurchase + "_" + Player.Current.level.ToString() + "_s1",
                        new Parameter(
                                FirebaseAnalytics.ParameterCurrency,
                                "USD"),
                        new Parameter(
                               FirebaseAnalytics.ParameterLocation,
                               UIBank.statisticTag.ToString()),
                        new Parameter(
                                FirebaseAnalytics.ParameterValue,
                                (double)pGood._price),
                        new Parameter(
                              FirebaseAnalytics.ParameterLevel,
                              Player.Current.level.ToString()),
                             new Parameter(
                              Player.Current.Items.Coins.name,
                              Player.Current.Items.Coins.Count.ToString()),
                        new Parameter(
                              Player.Current.Items.Gems.name,
                              Player.Current.Items.Gems.Count.ToString())
                        );
                }
            }
            catch (Exception e) { Debug.LogError("Send event error " + e.Message); }
        }

        public static void SetAge(int pVal)
        {
        }

        public static void SetGender(string pVal)
        {
        }

        /// <summary>
        /// Looks for the first run of exactly four digits that ends at a non-digit or at the end of
        /// pVal, and passes the current year minus that number to SetAge. Runs of any other length
        /// are dropped.
        /// </summary>
        public static void SetBDate(string pVal)
        {

            string digits = string.Empty;
            var bYear = 0;

            foreach (var tChar in pVal)
            {
                // Digits are collected; any other character closes the current run. For example,
                // "1990-05-12" closes "1990" at the first '-' and returns at once.
                if (tChar >= '0' && tChar <= '9')
                {
                    digits += tChar;
                    continue;
                }
                if (digits.Length == 4)
                {
                    if (int.TryParse(digits, out bYear))
                    {
                        SetAge(DateTime.Now.Year - bYear);
                        return;
                    }
                }
                digits = string.Empty;

            }
            // Handles a year at the very end. For example, in "12.05.1990" the runs "12" and "05"
            // are cleared at each '.', and "1990" is only checked here.
            if (digits.Length == 4 && int.TryParse(digits, out bYear))
            {
                SetAge(DateTime.Now.Year - bYear);
            }
        }

        /// <summary>
        /// Called from the load handler with 0 when there is no social id. The Tapjoy call is
        /// outside the try.
        /// </summary>
        public static void SetUserFriendCount(int pCount)
        {
            Tapjoy.SetUserFriendCount(pCount);
            try
            {
                FirebaseAnalytics.SetUserProperty("friends", pCount.ToString());
            }
            catch (Exception e) { Debug.LogError("Send event error " + e.Message); }
        }

        /// <summary>
        /// Instance method reached through the PlayerItems.OnGlobalItemsUpdate handler for the two
        /// currencies. A positive pCount is logged as earning and a negative one as spending of its
        /// magnitude; zero sends nothing.
        /// </summary>
        void CurrencyChange(string pCurrency, int pCount, StatisticTag pTag, GameObject pObject)
        {

            if (!IsLogEvent()) return;

            // The name is the tag, plus the source object's name when there is one, normalised by
            // FireBaseName. It is used as both item name and item id.
            string eName = pTag.ToString();

            if (pObject != null)
            {
                eName += "_" + pObject.name;
            }
            eName = FireBaseName(eName);
            try
            {

                if (pCount > 0)
                {
                    FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventEarnVirtualCurrency,
                        new Parameter(
                           FirebaseAnalytics.ParameterVirtualCurrencyName,
                           pCurrency),
                    new Parameter(
                           FirebaseAnalytics.ParameterValue,
                           (long)pCount),
                       new Parameter(
                             FirebaseAnalytics.ParameterItemName,
                             eName),
                     new Parameter(
                             FirebaseAnalytics.ParameterItemId,
                             eName)



                        );
                }
                else if (pCount < 0)
                {
                    FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventSpendVirtualCurrency,
                            new Parameter(
                                FirebaseAnalytics.ParameterVirtualCurrencyName,
                                pCurrency),
                            new Parameter(
                                FirebaseAnalytics.ParameterValue,
                                (long)-pCount),
                            new Parameter(
                                    FirebaseAnalytics.ParameterItemName,
                                    eName),
                            new Parameter(
                                    FirebaseAnalytics.ParameterItemId,
                                    eName)
                    );
                }
            }
            catch (Exception e) { Debug.LogError("Send event error " + e.Message); }
        }

        /// <summary>
        /// Only sent in the first session. For example, (3) gives "loading_3_s1" and (3, 2) gives
        /// "loading_3_s1_2". A subphase of 0 or less adds no suffix.
        /// </summary>
        public static void PreloaderPhase(int pNumber, int pSubNum = 0)
        {
            if (!FirstSession) return;
            string eName = "loading_" + pNumber + "_s1";
            if (pSubNum > 0) eName += "_" + pSubNum;
            // Only the immediately previous name is remembered. A phase repeated after a different
            // one is sent again.
            if (eName.Equals(exLoadEvent)) return;
            exLoadEvent = eName;
            try
            {
                FirebaseAnalytics.LogEvent(eName);
            }
            catch (Exception e) { Debug.LogError("Send event error " + e.Message); }
        }

        /// <summary>
        /// Copied from NativeTools.isLegal in the first Awake. When false, IsLogEvent always fails
        /// and Awake registers no handlers.
        /// </summary>
        static bool isLegal = true;
        /// <summary>
        /// Gate for most senders: logging must be allowed, and a current player must exist, report
        /// IsCurrent and be loaded.
        /// </summary>
        static bool IsLogEvent()
        {
            if (!isLegal) return false;
            return null != Player.Current && Player.Current.IsCurrent() && Player.Current.Loaded;
        }

        /// <summary>
        /// Unity calls this on pause and resume. Only while FirstSession is true does it record the
        /// pause time, and on resume it ends the first session once the gap passes the limit.
        /// </summary>
        void OnApplicationPause(bool _isPaused)
        {
            if (FirstSession)
            {
                if (_isPaused)
                {
                    pauseTime = Clocks.UnixTime;
                }
                else if ((pauseTime > 0) && (null != Player.Current) && Player.Current.Loaded && (Clocks.UnixTime - pauseTime > 60 * 3))
                {
                    FirstSession = false;
                }
            }
        }

        /// <summary>
        /// Turns a free-form name into an event-name form: trimmed, upper case, cut at the first
        /// '(', every character outside A–Z and 0–9 made '_', doubled '_' collapsed, at most 28
        /// characters. Example: "Farm (Clone)" becomes "FARM (CLONE)", then "FARM ", then "FARM_".
        /// An empty input returns an empty string.
        /// </summary>
        static string FireBaseName(string pName)
        {
            string f = string.Empty;
            pName = pName.Trim().ToUpper();
            // A '(' at index 0 is not cut, since only l > 0 truncates.
            int l = pName.IndexOf('(');
            if (l > 0)
                pName = pName.Substring(0, l);
            foreach (char tC in pName)
            {
                if ((tC >= 'A' && tC <= 'Z') || (tC >= '0' && tC <= '9'))
                {
                    f += tC;
                    continue;
                }
                f += '_';
            }
            // Repeats Replace until no "__" is found after index 0. Because the test is > 0, a
            // name whose first "__" sits at index 0 leaves the loop with it still in place.
            for (; f.IndexOf("__") > 0; f = f.Replace("__", "_"))
            {
            }
            return f.Length <= 28 ? f : f.Substring(0, 28);
        }

        /// <summary>
        /// Keeps one instance across scenes. The first one records isLegal and FirstSession,
        /// persists its GameObject and, if logging is allowed, subscribes to the game events; later
        /// instances destroy their GameObject. Handlers are added here only once, since later
        /// Awakes take the else branch.
        /// </summary>
        void Awake()
        {
            if (null == instance)
            {
                isLegal = NativeTools.isLegal;
                instance = this;
                // The session counts as the first one when Player.HaveSaves is false at startup.
                FirstSession = !Player.HaveSaves;
                DontDestroyOnLoad(gameObject);

                if (!isLegal) return;

                // On a current player's first load it sends "load_complete" and reports zero
                // friends when there is no social id. The remote-config group user property is set
                // on every load, of any player, whenever a group id exists.
                Player.OnAfterLoaded += (Player pPlayer, bool pIsFirstLoad) =>
                {
                    if (pIsFirstLoad && pPlayer.IsCurrent())
                    {
                        if (!IsLogEvent()) return;

                        string eName = string.Format("load_complete");
                        try
                        {
                            FirebaseAnalytics.LogEvent(eName,
                                new Parameter(
                                      FirebaseAnalytics.ParameterLevel,
                                      Player.Current.level.ToString()),
                                 new Parameter(
                                      Player.Current.Items.Coins.name,
                                      Player.Current.Items.Coins.Count.ToString()),
                                new Parameter(
                                      Player.Current.Items.Gems.name,
                                      Player.Current.Items.Gems.Count.ToString())

                                );
                        }
                        catch (Exception e) { Debug.LogError("Send event error " + e.Message); }


                        if (string.IsNullOrEmpty(SocialManager.id))
                        {
                            SetUserFriendCount(0);
                        }
                    }

                    if (!string.IsNullOrEmpty(RemoteConfig.groupID))
                    {
                        try
                        {
                            FirebaseAnalytics.SetUserProperty("remote", RemoteConfig.groupID);
                        }
                        catch (Exception e) { Debug.LogError("Send event error " + e.Message); }
                    }
                };

                // Forwards to the instance LevelUp, so this handler keeps a reference to this
                // component.
                Player.OnLevelUp += (pPlayer) =>
                {
                    LevelUp(pPlayer.level);
                };
                // The name puts level before object: level 3 with object "Barn" gives
                // "STORAGE_UP_3_BARN", and with no object "STORAGE_UP_3_STORAGE". Levels above 20
                // are built but not sent. There is no IsLogEvent check here.
                PlayerItems.Storage.OnStorageUpdate += (PlayerItems.Storage _storage, GameObject _object) =>
                {
                    var eName = FireBaseName(
                        string.Format(
                            "STORAGE_UP_{1}_{0}",
                            _object == null ? "STORAGE" : _object.name,
                            _storage.StorageLevel
                            ));
                    if (_storage.StorageLevel > 20) return;
                    try
                    {
                        FirebaseAnalytics.LogEvent(eName,
                            new Parameter(
                                   FirebaseAnalytics.ParameterLevel,
                                   Player.Current.level.ToString()),
                            new Parameter(
                                      Player.Current.Items.Coins.name,
                                      Player.Current.Items.Coins.Count.ToString()),
                            new Parameter(
                                      Player.Current.Items.Gems.name,
                                      Player.Current.Items.Gems.Count.ToString())

                            );
                    }
                    catch (Exception e) { Debug.LogError("Send event error " + e.Message); }
                };

                // Tutorial job failures while isTutorial holds, named "T_FAIL_" plus the
                // normalised argument. Tutorial purchase failures below produce names of the same
                // form.
                TutorialPrefabJobAction.TutorialJobActionFail += (string arg1) =>
                {

                    if (!IsLogEvent() || !isTutorial) return;

                    var eName = FireBaseName("t_fail_" + arg1);
                    try
                    {
                        FirebaseAnalytics.LogEvent(eName);
                    }
                    catch (Exception e) { Debug.LogError("Send event error " + e.Message); }

                };

                // Only sent when arg2 is positive, as "T_SKIP_..." with arg2 as a string value
                // parameter.
                TutorialPrefabJobAction.TutorialJobActionSuccess += (string arg1, int arg2) =>
                {

                    if (!IsLogEvent() || !isTutorial || arg2 <= 0) return;

                    var eName = FireBaseName("t_skip_" + arg1);
                    try
                    {
                        FirebaseAnalytics.LogEvent(eName,
                            new Parameter(
                                          FirebaseAnalytics.ParameterValue,
                                          arg2.ToString())
                            );
                    }
                    catch (Exception e) { Debug.LogError("Send event error " + e.Message); }

                };

                TutorialPrefabBuyItem.TutorialPurchaseActionFail += (string arg1) =>
                {

                    if (!IsLogEvent() || !isTutorial) return;

                    var eName = FireBaseName("t_fail_" + arg1);
                    try
                    {
                        FirebaseAnalytics.LogEvent(eName);
                    }
                    catch (Exception e) { Debug.LogError("Send event error " + e.Message); }

                };

                // Unlike the tutorial names, this one is not passed through FireBaseName, so pName
                // is used as given.
                Mimenia.SDK.Tutorial.Tutorial.OnGlobalTutorialEnd += (string pName) =>
                {
                    if (!IsLogEvent()) return;

                    var eName = string.Format("end_{0}", pName);
                    try
                    {
                        FirebaseAnalytics.LogEvent(eName);
                    }
                    catch (Exception e) { Debug.LogError("Send event error " + e.Message); }
                };

                QuestActions.OnGlobalQuestActionEnd += (string pName, int pStageNum) =>
                {
                    if (!IsLogEvent()) return;

                    // A negative stage leaves a trailing underscore: ("farm", -1) gives
                    // "end_farm_", and ("farm", 2) gives "end_farm_2".
                    var eName = string.Format("end_{0}_{1}", pName, pStageNum >= 0 ? pStageNum.ToString() : string.Empty);
                    try
                    {
                        FirebaseAnalytics.LogEvent(eName);
                    }
                    catch (Exception e) { Debug.LogError("Send event error " + e.Message); }
                };

                // Runs only for a loaded current player. Bank and basic currency changes go to
                // CurrencyChange with the currency's name; experience changes in the first session
                // drive the quarter events.
                PlayerItems.OnGlobalItemsUpdate += (pId, pCount, pObject, pStatisticTag) =>
                {
                    if (null != Player.Current && Player.Current.Loaded)
                    {
                        if (pId == ItemDatabase.instance.bankCurrencyId)
                        {
                            CurrencyChange(ItemDatabase.instance.bankCurrency.name, pCount, pStatisticTag, pObject);
                        }
                        else if (pId == ItemDatabase.instance.basicCurrencyId)
                        {
                            CurrencyChange(ItemDatabase.instance.basicCurrency.name, pCount, pStatisticTag, pObject);
                        }
                        else if (FirstSession && pId == Player.Current.Items.Experience.id)
                        {
                            // A quarter outside 1–3 is only remembered. A new value within 1–3 is
                            // sent once: at level 4, moving from 1 to 2 sends "quater_4_2_s1".
                            // Passing through a value outside the range lets the next 1 be sent
                            // again.
                            var quater = _PlayerExperience.LevelQuater(Player.Current);
                            if (quater > 3 || quater < 1)
                            {
                                lastQuater = quater;
                            }
                            else if (quater != lastQuater)
                            {
                                lastQuater = quater;
                                var eName = string.Format("quater_{0}_{1}_s1", Player.Current.level, quater);
                                try
                                {
                                    FirebaseAnalytics.LogEvent(eName,
                                         new Parameter(
                                              FirebaseAnalytics.ParameterLevel,
                                              Player.Current.level.ToString()),
                                         new Parameter(
                                              Player.Current.Items.Coins.name,
                                              Player.Current.Items.Coins.Count.ToString()),
                                         new Parameter(
                                              Player.Current.Items.Gems.name,
                                              Player.Current.Items.Gems.Count.ToString())
                                        );
                                }
                                catch (Exception e) { Debug.LogError("Send event error " + e.Message); }
                            }
                        }
                    }
                };

                // Sends "COMPLETE_" plus the entity data name, with the entity's number from
                // Player.Current.Entities.GetEntityNo as the "Number" parameter.
                EntityBuilder.OnGlobalBuilt += (EntityBase pEntity, bool pBool) =>
                {

                    if (!IsLogEvent()) return;

                    var pNumber = Player.Current.Entities.GetEntityNo(pEntity);

                    string eName = string.Format("{0}_{1}", StatisticTag.COMPLETE.ToString(), pEntity.EntityData.name);

                    try
                    {
                        FirebaseAnalytics.LogEvent(eName,
                            new Parameter(
                                  FirebaseAnalytics.ParameterLevel,
                                  Player.Current.level.ToString()),
                             new Parameter(
                                  Player.Current.Items.Coins.name,
                                  Player.Current.Items.Coins.Count.ToString()),
                            new Parameter(
                                  Player.Current.Items.Gems.name,
                                  Player.Current.Items.Gems.Count.ToString()),
                             new Parameter(
                                  "Number",
                                  (long)pNumber)

                            );



                    }
                    catch (Exception e) { Debug.LogError("Send event error " + e.Message); }
                };

                PlayerItems.OnGlobalPurchased += (pGood) =>
                {
                    TrackPurchase(pGood);
                };
            }
            else
            {
                Destroy(gameObject);
            }
        }
    }
}
