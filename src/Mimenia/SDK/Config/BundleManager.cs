using System;
using UnityEngine;

namespace Mimenia.SDK.Config
{
    /// <summary>
    /// Stores a build can be made for; a mask of them picks the platforms a plug-in runs on.
    /// </summary>
    [Flags]
    public enum PlatformTypes
    {
        ANDROID = 1,
        IOS = 2,
        AMAZON = 4,
        XIAOMI = 8
    }

    /// <summary>
    /// The build's settings (Resources/BundleManager): its store, store key, links and ad ids.
    /// </summary>
    public class BundleManager : ScriptableObject
    {
        [SerializeField] private PlatformTypes bundlePlatform = PlatformTypes.ANDROID;
        [SerializeField] private string marketKey = string.Empty;
        [SerializeField] private string forum = string.Empty;
        [Tooltip("Store page; {0} is the bundle identifier")]
        [SerializeField] private string storeLink = string.Empty;
        [SerializeField] private string googleAdsAppId = string.Empty;
        [SerializeField] private string googleAdsUnitId = string.Empty;
        [SerializeField] private string[] adsKeywords = new string[0];

        private static BundleManager Settings
        {
            get { return Resources.Load<BundleManager>("BundleManager"); }
        }

        public static PlatformTypes platform
        {
            get { return Settings.bundlePlatform; }
        }

        public static string publicMarketKey
        {
            get { return Settings.marketKey; }
        }

        public static string forumLink
        {
            get { return Settings.forum; }
        }

        public static string GoogleAdsID
        {
            get { return Settings.googleAdsAppId; }
        }

        public static string GoogleAdUnitId
        {
            get { return Settings.googleAdsUnitId; }
        }

        public static string[] AdsKeywords
        {
            get { return Settings.adsKeywords; }
        }

        public static string AppLink()
        {
            return string.Format(Settings.storeLink, CurrentBundle.identifier);
        }
    }

    /// <summary>
    /// The running build: its identifier and version.
    /// </summary>
    public static class CurrentBundle
    {
        public static string identifier
        {
            get { return Application.identifier; }
        }

        public static string version
        {
            get { return Application.version; }
        }

        /// <summary>
        /// One line for reports: build, store and device.
        /// </summary>
        public static string fullInfo
        {
            get
            {
                return string.Format("{0} {1} {2}, {3}, {4}", identifier, version, BundleManager.platform,
                    SystemInfo.deviceModel, SystemInfo.operatingSystem);
            }
        }
    }
}
