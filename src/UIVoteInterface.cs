/*
 * Window asking the player to rate the app, with close, report and vote buttons. Show opens it
 * through LoadData, which stores a callback run on close: the Vote action, then the app link.
 * Close, report and a tutorial opening clear that callback before closing, so only the vote button
 * leads to it. OnClose removes the listeners and subscription that OnOpen adds on each opening.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Config;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Scenarios;
using Mimenia.SDK.Tools;
using UnityEngine;
using UnityEngine.UI;

public class UIVoteInterface : WindowBase
{
	[SerializeField]
	private Button closeButton;
	[SerializeField]
	private Button reportButton;
	[SerializeField]
	private Button voteButton;
	[SerializeField]
	private string helpEMail;

	public override void OnOpen()
	{
		closeButton.onClick.AddListener(() => { onClose = null; Close(); });
		reportButton.onClick.AddListener(() => { onClose = null; Help(); Close(); });
		voteButton.onClick.AddListener(() => { Close(); });
		UITutorialInterface.onTutorialOpen += OnTutorialOpen;
	}

	void OnTutorialOpen(WindowBase obj)
	{
		onClose = null;
		Close();
	}

	public override void OnClose()
	{
		onClose.Execute();
		onClose = null;

		UITutorialInterface.onTutorialOpen -= OnTutorialOpen;
		closeButton.onClick.RemoveAllListeners();
		reportButton.onClick.RemoveAllListeners();
		voteButton.onClick.RemoveAllListeners();
	}

	event Action onClose;

	public void LoadData(Action Vote)
	{
		Open();
		onClose = () =>
		{
			Vote();
			NativeTools.OpenURL(BundleManager.AppLink());
		};
	}

	public static void Show(Action Vote)
	{
		// During a cutscene no window opens and Vote is not called.
		if (QuestActions.IsCutsceneActive()) return;
		GUIManager.Instance.GetWindow<UIVoteInterface>().LoadData(Vote);
	}

	void Help()
	{
		string emailSubject = StringUtils.EscapeURL("help to " + Player.Current.UserId);
		string saveText = PlayerPrefs.GetString("data_0");
		// The body joins two localized lines, the build info and the string stored under the
		// PlayerPrefs key "data_0", all URL-escaped like the subject.
		string emailBody = StringUtils.EscapeURL(string.Format("{0}\r\n\r\n\r\n{1}\r\n\r\n{2}\r\n\r\n{3}", Language.Get("report_write"), Language.Get("report_not_erase"), CurrentBundle.fullInfo, saveText));
		string url = "mailto:" + helpEMail + "?subject=" + emailSubject + "&body=" + emailBody;
		NativeTools.OpenURL(url);
	}
}
