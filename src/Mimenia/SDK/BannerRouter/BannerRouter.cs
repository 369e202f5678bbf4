/*
 * Singleton that keeps a list of downloaded banner pictures and reports usage events to a server.
 * Events collect in a static dictionary keyed by event type. They are posted after a 10-second
 * delay, or at once for a click and when the component is disabled. A successful reply longer than
 * five characters is parsed as a tab-separated config whose rows become picture entries in the
 * FileLoader. Newly loaded pictures are then appended to the banner list, and Updated fires. The
 * file list is saved to and restored from PlayerPrefs, and a separate countdown queues QuitWindow
 * once the player qualifies.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;

namespace Mimenia.SDK.BannerRouter
{

    public class BannerRouter : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake. Any later copy destroys its own game object.
        /// </summary>
        public static BannerRouter instance;

        //Reward for install banner
        public int InstallRewardRubies;

        FileLoader files;
        LoadedFile config;

        List<LoadedFile> _banners = new List<LoadedFile>();

        static string _serverAddress = null;
        static string serverAddress
        {
            get
            {
                if (string.IsNullOrEmpty(_serverAddress))
                {
                    // Built once from BannerRouterConfig.serverURL, the platform and the bundle
                    // identifier, then cached in the static field.
                    _serverAddress = BannerRouterConfig.serverURL + Config.BundleManager.platform.ToString() + "/" + Config.CurrentBundle.identifier + "/index4.php";
                }
                return _serverAddress;
            }
        }

        /// <summary>
        /// float.MaxValue means stopped. Update subtracts delta time every frame, so a stopped
        /// timer never reaches zero.
        /// </summary>
        static float _timer = float.MaxValue;
        public static void ResetTimer()
        {
            // Arms the timer only when it is stopped (above 1000). A running countdown, whether
            // the 300-second start or the 5-second hold, is left alone, so repeated calls do not
            // postpone the banner.
            if (_timer > 1000)
            {
                _timer = 300;
            }
        }

        static void HoldTimer()
        {
            _timer = 5;
        }

        static void DisableTimer()
        {
            _timer = float.MaxValue;
        }


        void Update()
        {
            _timer -= Time.deltaTime;
            // When the countdown expires, the window is shown only for a current player at level 4
            // or above who is also the active player. Otherwise the check repeats every 5 seconds.
            // After showing, the timer stays stopped until ResetTimer is called.
            if (_timer < 0)
            {
                if (Player.Current != null && Player.Current.level >= 4 && Player.Active.IsCurrent())
                {
                    DisableTimer();
                    ShowBannerQueyed();
                }
                else
                {
                    HoldTimer();
                }
            }
        }

        public void ShowBannerQueyed()
        {
            // The window is shown only while clicks are not restricted. Under restrictions, the
            // 5-second hold makes Update try again. The show is deferred and put in the GUI
            // manager's queue rather than opened directly.
            if ((GameCamera.GetRestrictions() & GameCamera.Restrictions.Clicks) == 0)
            {
                this.CallTimeout(() =>
                 {
                     GUIManager.Instance.CallInQueue(() =>
                     {
                         QuitWindow.Show(false);
                     }, false);
                 }, 0);
            }
            else
            {
                HoldTimer();
            }
        }

        const string GlobalKey = "twist";
        const string SerializeKey = "list";

        void Awake()
        {
            if (instance == null)
            {
                // Survives scene loads, so the timer, events and files persist for the whole
                // session.
                DontDestroyOnLoad(gameObject);
                instance = this;
                // The FileLoader is created here so that Start can restore into it and fetch the
                // config entry.
                files = new FileLoader(GlobalKey, this, serverAddress);
                ResetTimer();
            }
            else
            {
                Destroy(gameObject);
            }

        }

        bool isFirstLoad = true;

        void Start()
        {
            // Deserialize runs first because it fills files and sets isFirstLoad. With no saved
            // data the first event is FIRST, otherwise LOGIN.
            Deserialize();
            config = files.getFile("config", FileType.SETTINGS);
            if (isFirstLoad)
            {
                SetEvent(RouterEvent.FIRST);
            }
            else
            {
                SetEvent(RouterEvent.LOGIN);
            }
        }
        void OnApplicationPause(bool p)
        {
            // Player.Current is checked for null here, as in Update.
            if (Player.Current != null && (Player.Current.level < 5 || Player.Current.IsDateChanged || Player.Current.IsDateChangedNow)) ResetTimer();
            // Resuming (p false) also queues an ASKBANNERS event, which goes out with the next
            // delayed send.
            if (!p)
            {
                SetEvent(RouterEvent.ASKBANNERS);
            }
        }

        void OnDisable()
        {
            SetEvent(RouterEvent.NONE);
        }

        /// <summary>
        /// Turns one config row into a picture entry. Header names are matched after trimming and
        /// lower-casing. A row whose length differs from the header is dropped, and an error is
        /// logged only if one of its cells is non-empty, so blank trailing lines are skipped
        /// silently. Rows missing name, checksum, link or art are also skipped.
        /// </summary>
        void prepareFiled(string[] columns, string[] data)
        {
            string name = string.Empty;
            string checksum = string.Empty;
            string link = string.Empty;
            string art = string.Empty;
            string perc = string.Empty;
            string time = string.Empty;

            if (columns != null && data != null && columns.Length == data.Length)
            {
                for (int i = 0; i < columns.Length; i++)
                {
                    switch (columns[i].Trim().ToLower())
                    {
                        case "name":
                            {
                                name = data[i].Trim();
                                break;
                            }
                        case "checksum":
                            {
                                checksum = data[i].Trim();
                                break;
                            }
                        case "link":
                            {
                                link = data[i].Trim();
                                break;
                            }
                        case "art":
                            {
                                art = data[i].Trim();
                                break;
                            }
                        case "perc":
                            {
                                perc = data[i].Trim();
                                break;
                            }
                        case "time":
                            {
                                time = data[i].Trim();
                                break;
                            }
                        default:
                            break;
                    }
                }

            }
            else
            {
                if (data != null && data.Length > 0)
                {
                    //data can has empty param in the end!
                    string log = string.Empty;
                    bool err = false;
                    foreach (var item in data)
                    {
                        log += item + "|";
                        if (!string.IsNullOrEmpty(item)) err = true;
                    }
                    if (err) Debug.LogError("error parcing " + log);
                    return;
                }
            }
            
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            if (string.IsNullOrEmpty(checksum))
            {
                return;
            }
            if (string.IsNullOrEmpty(link))
            {
                return;
            }
            if (string.IsNullOrEmpty(art))
            {
                return;
            }

            LoadedFile tmp = files.getFile(checksum, FileType.PICTURE);
            // The checksum is the entry's key. When the stored entry has a different check, it is
            // cleared and art becomes its url. An entry with the same checksum keeps its content.
            if (tmp.check != checksum)
            {
                tmp.Clear();
                tmp.url = art;
            }
            tmp.name = checksum; tmp.link = link; tmp.check = checksum;
            tmp.SetValue(FileParam.CAPTION, name);
            if (!string.IsNullOrEmpty(perc))
            {
                tmp.SetValue(FileParam.PERCENT, perc);
            }
            if (!string.IsNullOrEmpty(time))
            {
                tmp.SetValue(FileParam.INSTALL_TIME, time);
            }
            // fileActual is set for every valid row. WhenConfigFileLoaded calls Actualize(false)
            // before parsing and DelNonActual after, so this flag decides which entries remain.
            tmp.fileActual = true;
        }

        void WhenConfigFileLoaded()
        {
            files.Actualize(false);

            // The first line is the header and each later line is one banner, split on tabs. For
            // example, a header "name\tchecksum\tlink\tart" followed by a row with four values.
            string[] lines = config.asString.Split('\n');

            string[] columns = null;

            foreach (var line in lines)
            {
                string[] data = line.Split('\t');

                if (columns == null)
                {
                    columns = data;
                    continue;
                }

                prepareFiled(columns, data);
            }

            // The count returned by DelNonActual sets the reward. Each unit is worth
            // InstallRewardRubies, so 2 with a reward of 50 grants 100.
            int instalCount = files.DelNonActual();
            files.UpdateFiles(CheckChangesWhenLoaded);
            // Called directly as well as via UpdateFiles, so pictures already loaded reach the
            // list without waiting for the callback.
            CheckChangesWhenLoaded(false);

            if (instalCount > 0)
            {
                // The Storage entity's view object, or null if there is none, is passed to
                // AddItem. The gems are added only when the ok button is pressed, and that button
                // also opens UISuperFriendly.
                EntityBase ent = Player.Current.Entities.GetEntity("Storage");
                UIDialog.ShowQueued(Language.Get("gift_default_title"),
                                     Language.Get("Twist_reward", instalCount.ToString()),
                                     new List<Items.Item>()
                                     {
                                        new Items.Item(
                                                   Player.Current.Items.Gems.id,
                                                   instance.InstallRewardRubies * instalCount)
                                     },
                                     new UIDialog.ButtonInfo("ok",
                                                            delegate ()
                                                            {
                                                                Player.Current.Items.AddItem(ItemDatabase.instance.bankCurrencyId,
                                                                                                   instance.InstallRewardRubies * instalCount,
                                                                                                    ent != null ? ent.ViewGameObject : null,
                                                                                                   StatisticTag.GetFromBanners,
                                                                                                   Items.ProcessMethod.NoCheck);
                                                                GUIManager.Instance.OpenWindow<UISuperFriendly>();
                                                            },
                                                            UIDialog.ButtonType.Default,
                                                            true)
                                  );
            }
        }

        /// <summary>
        /// Appends every loaded picture not yet in _banners. Updated(true) fires only if something
        /// was appended, while the file list is saved on every call.
        /// </summary>
        void CheckChangesWhenLoaded(bool isFinished)
        {
            bool hasNew = false;

            foreach (var file in files.files)
            {
                if (file.type == FileType.PICTURE && file.loaded && !_banners.Contains(file))
                {
                    _banners.Add(file); hasNew = true;
                }
            }
            if (hasNew)
            {
                if (Updated != null)
                {
                    Updated(true);
                }
            }

            Serialize();
        }

        void Serialize()
        {
            JsonObject obj = new JsonObject();
            obj[SerializeKey] = files.Serialize();

            // Saved under GlobalKey as a JSON object whose SerializeKey entry holds the
            // FileLoader's own serialization.
            PlayerPrefs.SetString(GlobalKey, obj.ToJson());
            PlayerPrefs.Save();
        }

        void Deserialize()
        {
            try
            {
                // isFirstLoad stays true only when nothing was saved. A failed parse leaves files
                // as they were after Awake.
                string data = !PlayerPrefs.HasKey(GlobalKey) ? string.Empty : PlayerPrefs.GetString(GlobalKey);
                isFirstLoad = string.IsNullOrEmpty(data);

                if (!string.IsNullOrEmpty(data))
                {
                    JsonObject json = JsonObject.FromJson(data);
                    if (json != null && json.ContainsKey(SerializeKey))
                    {
                        files.Deserialize(json[SerializeKey].ToString());
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns null before the singleton exists. An empty list triggers a rescan of loaded
        /// files first, so the result can still be empty.
        /// </summary>
        public static List<LoadedFile> banners
        {
            get
            {
                if (instance == null)
                {
                    return null;
                }
                if (instance._banners == null || instance._banners.Count < 1)
                {
                    instance.CheckChangesWhenLoaded(true);
                }
                return instance._banners;
            }
        }

        public static System.Action<bool> Updated;

        #region EVENTS
        static Coroutine _coroutine;
        static System.Action afs;
        static System.Action aft;


        public static void click(LoadedFile pFile)
        {
            if (pFile == null)
            {
                Debug.Log("Empty file ");
                return;
            }
            // Opens the banner's link and sends a CLICK event with its checksum right away,
            // together with any pending events.
            Debug.Log("click to " + pFile.link);
            NativeTools.OpenURL(pFile.link);
            SetEvent(RouterEvent.CLICK, pFile.check);
        }

        /// <summary>
        /// logged event for BannerRouter
        /// </summary>
        /// <param name="pEvent">const-sources of events</param>
        /// <param name="pValue"></param>
        public static void SetEvent(RouterEvent pEvent, string pValue = "")
        {
            // Events raised before the singleton exists are dropped.
            if (instance == null)
            {
                return;
            }
            // Any pending delayed send is cancelled here, and the new event joins the dictionary,
            // which holds at most one value per event type.
            if (_coroutine != null)
            {
                instance.StopCoroutine(_coroutine);
                _coroutine = null;
            }

            if (pEvent == RouterEvent.NONE)
            {
                // NONE flushes pending events immediately and clears them without waiting for a
                // reply, so no config is parsed from this request.
                if (_events.Count > 0)
                {
                    makeRequest();
                    _events.Clear();
                }
                return;
            }
            
            if (pEvent == RouterEvent.CLICK)
            {
                // CLICK is sent at once with everything pending, and its reply is not parsed
                // either.
                _events.Replace<RouterEvent, string>(pEvent, pValue);
                makeRequest();
                _events.Clear();
                return;
            }

            _events.Replace<RouterEvent, string>(pEvent, pValue);

            // Every other event restarts the 10-second delay, so a burst of events within 10
            // seconds goes out as one request.
            _coroutine = instance.StartCoroutine(send(10f));
            return;
        }

        
        static Dictionary<RouterEvent, string> _events = new Dictionary<RouterEvent, string>();

        const string EventSeparator = "^";

        /// <summary>
        /// event|value^...
        /// </summary>
        static string StringEvents
        {
            get
            {
                string res = string.Empty;
                foreach (var item in _events)
                {
                    // Each entry is written as its byte value, '|', its value and '^'. An event
                    // with value 3 and text "abc" gives "3|abc^".
                    res += ((byte)item.Key).ToString() + "|" + item.Value + EventSeparator;
                }
                return res;
            }
        }

        public static WWW SendRemoteConfigSettings(string pGroup, string pSettings)
        {
            WWWForm form = new WWWForm();
            form.AddField("udid", SystemInfo.deviceUniqueIdentifier);
            form.AddField("imei", NativeTools.IMEI);
            form.AddField("event", ((byte)RouterEvent.CONFIG).ToString());
            form.AddField("grp", pGroup);
            form.AddField("str", pSettings.Replace("\n", " ").Replace("\r", " "));
            form.AddField("lang", Language.CurrentLanguage.ToString().ToLower());
            form.AddField("ver", Config.CurrentBundle.version.ToString());
            form.AddField("ins", NativeTools.InstallerId);
            if (Player.Current != null && Player.Current.Loaded)
            {
                form.AddField("lev", Player.Current.level);
            }
            if (!string.IsNullOrEmpty(SocialPlatforms.SocialManager.id))
            {
                form.AddField("fbid", SocialPlatforms.SocialManager.id);
            }
            WWW www = new WWW(serverAddress, form);
            return www;
        }

        static WWW makeRequest()
        {
            // Posts every pending event in one form. The level is added only when the current
            // player is loaded, and the social id only when it is non-empty.
            WWWForm form = new WWWForm();
            form.AddField("udid", SystemInfo.deviceUniqueIdentifier);
            form.AddField("imei", NativeTools.IMEI);
            form.AddField("event", StringEvents);
            form.AddField("lang", Language.CurrentLanguage.ToString().ToLower());
            form.AddField("ver", Config.CurrentBundle.version.ToString());
            form.AddField("ins", NativeTools.InstallerId);
            if (Player.Current != null && Player.Current.Loaded)
            {
                form.AddField("lev", Player.Current.level);
            }
            if (!string.IsNullOrEmpty(SocialPlatforms.SocialManager.id))
            {
                form.AddField("fbid", SocialPlatforms.SocialManager.id);
            }
            WWW www = new WWW(serverAddress, form);
            return www;
        }
        

        static IEnumerator send(float waitTime)
        {
            if (waitTime > 0) yield return new WaitForSeconds(waitTime);

            ///Make Request to Server
            WWW www = makeRequest();

            yield return www;

            while (!www.isDone && string.IsNullOrEmpty(www.error)) yield return null;

            // Events are cleared only on success, so after an error they stay and go out with the
            // next request.
            if (string.IsNullOrEmpty(www.error))
            {
                _events.Clear();
                // A reply of five characters or fewer is ignored. Longer text replaces the config
                // entry's content and is parsed as the banner list.
                if (!string.IsNullOrEmpty(www.text) && www.text.Length > 5)
                {
                    instance.config.check = "config";
                    instance.config.asString = www.text;
                    instance.WhenConfigFileLoaded();
                }
            }
            www = null;
            // The handle is cleared so SetEvent does not try to stop a coroutine that has already
            // finished.
            _coroutine = null;
        }
        #endregion
    }
}
