using UnityEngine;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Networking;
using Mimenia.SDK.Tools;

namespace Mimenia.SDK.BannerRouter
{
    /// <summary>
    /// Base window that shows one banner picked at random from BannerRouter's list, weighted by
    /// each file's PERCENT value. UpdateBanners makes the pick, reports SHOWB with the file's
    /// checksum and fills the banner button. OnOpen shows the install reward amount, and OnClose
    /// detaches UpdateBanners from BannerRouter.Updated.
    /// </summary>
    public class BannerRouterWindow : WindowBase
    {

        protected List<LoadedFile> banners;
        [SerializeField]
        protected BannerButton bannerButton;
        protected LoadedFile myFile;
        [SerializeField]
        protected UnityEngine.UI.Text rewardCont;
        [SerializeField]
        protected int maxBannersCount = 6;

        protected override void Awake()
        {
            base.Awake();
        }

        private LoadedFile RandomFile
        {
            get
            {
                // Weighted pick: with weights 10, 30 and 60 the total is 100. A roll of 35 passes
                // the running sums 10 and 40 and returns the second file. Because the test is >=,
                // a roll of 0 returns the first file even if its weight is 0.
                int totalChance = 0;
                foreach (var item in banners)
                {
                    totalChance += item.GetIntValue(FileParam.PERCENT);
                }
                int rand = Random.Range(0, totalChance);

                int curentChance = 0;
                LoadedFile firstSelected = null;
                foreach (var item in banners)
                {
                    int curVal = item.GetIntValue(FileParam.PERCENT);
                    if (firstSelected == null || curVal > firstSelected.GetIntValue(FileParam.PERCENT))
                        firstSelected = item;
                    curentChance += curVal;
                    if (curentChance >= rand) return item;
                }
                // With an empty list no item is returned in the loop, so the result is null.
                return firstSelected;
            }
        }

        protected void UpdateBanners(bool hasNew)
        {
            banners = BannerRouter.banners;

            // Null when the router has not been created. No banner is picked or reported in that
            // case.
            if (banners == null)
            {
                return;
            }
            myFile = RandomFile;
            if (myFile == null)
            {
                return;
            }
            BannerRouter.SetEvent(RouterEvent.SHOWB, myFile.check);
            bannerButton.init(myFile);
        }


        public override void OnOpen()
        {
            base.OnOpen();
            if (rewardCont != null)
            {
                rewardCont.text = BannerRouter.instance.InstallRewardRubies.ToString();
            }
        }

        public override void OnClose()
        {
            base.OnClose();
            BannerRouter.Updated -= UpdateBanners;
        }
    }
}
