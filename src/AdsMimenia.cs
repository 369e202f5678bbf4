/*
 * Gives game code static calls to check for and show a rewarded video, forwarding both to the one
 * subclass object kept in instance.
 */
using UnityEngine;

public abstract class AdsMimenia : MonoBehaviour
{
	public delegate void onAdsShowComplete(bool isOk);
	protected static AdsMimenia instance;
	protected abstract bool rewardVideoReady();
	protected abstract void showRewardVideo(onAdsShowComplete pOnAdsShowComplete);

	[SerializeField]
	public int CoolDownTime = 14400;
	[SerializeField]
	public int poolSize = 3;

	public static bool RewardVideoReady()
	{
		// False until a subclass has registered itself.
		if (instance == null) return false;
		return instance.rewardVideoReady();
	}
	public static void ShowRewardVideo(onAdsShowComplete pOnAdsShowComplete)
	{
		instance.showRewardVideo(pOnAdsShowComplete);
	}
}
