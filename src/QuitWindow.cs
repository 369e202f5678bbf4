/*
 * Banner window used on quitting or as a plain popup. Show saves the player only for a quit
 * request on the player's own map, toggles the quit title and button, and refreshes banners. If no
 * banners loaded, it quits in quit mode and otherwise opens nothing. OnOpen repeats the banner
 * check, quitting or closing, and shows more-apps only when offers are cached.
 */
using Mimenia.SDK;
using Mimenia.SDK.Config;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class QuitWindow : Mimenia.SDK.BannerRouter.BannerRouterWindow
{
	[SerializeField]
	private Button closeButton;

	[SerializeField]
	private Button MoreAppsButton;

	public GameObject QuitTitle;
	public Button QuitButton;

	/// <summary>
	/// True between OnOpen and OnClose.
	/// </summary>
	public static bool opened = false;

	public static void Show(bool pShowQuitButton)
	{
		if (pShowQuitButton && Player.Active.IsCurrent())
			Player.Current.Save(true, false);

		var window = GUIManager.Instance.GetWindow<QuitWindow>();
		window.QuitButton.gameObject.SetActive(pShowQuitButton);
		window.QuitTitle.gameObject.SetActive(pShowQuitButton);
		window.UpdateBanners(true);
		if (window.banners == null || window.myFile == null)
		{
			if (pShowQuitButton)
				NativeTools.QuitApplication();
		}
			
		else
		{
			window.Open();
		}
	}

	protected override void Awake()
	{
		base.Awake();
		closeButton.onClick.AddListener(Close);
		QuitButton.onClick.AddListener(QuitButtonClick);
		MoreAppsButton.onClick.AddListener(MoreAppsButtonClick);
	}

	public override void OnOpen()
	{
		UpdateBanners(true);
		base.OnOpen();

		WindowBackground.Show(true, this);

		MoreAppsButton.gameObject.SetActive(TapjoyMimenia.OffersCached);
		opened = true;

		if (banners == null || myFile == null)
		{
			if (QuitButton.gameObject.activeSelf)
				NativeTools.QuitApplication();
			else
				Close();
		}
	}

	public override void OnClose()
	{
		base.OnClose();
		opened = false;
	}

	private void QuitButtonClick()
	{
		NativeTools.QuitApplication();
	}

	private void MoreAppsButtonClick()
	{
		TapjoyMimenia.ShowOffers();
		Close();
	}
}
