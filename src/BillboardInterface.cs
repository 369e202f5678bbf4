/*
 * Window with a text field whose OK and close buttons both close it. Listeners are added in OnOpen
 * and cleared in OnClose, so repeated openings do not stack them. Show opens the instance held by
 * GUIManager.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

public class BillboardInterface : WindowBase
{
	[SerializeField] Button closeButton;
	[SerializeField] Button okButton;
	[SerializeField] InputField inputField;

	void RenameCity()
	{
		var cityName = inputField.text;
		Close();
	}

	public override void OnOpen()
	{
		closeButton.onClick.AddListener(Close);
		okButton.onClick.AddListener(RenameCity);

		base.OnOpen();
	}

	public override void OnClose()
	{
		closeButton.onClick.RemoveAllListeners();
		okButton.onClick.RemoveAllListeners();
		base.OnClose();
	}

	internal static void Show()
	{
		GUIManager.Instance.GetWindow<BillboardInterface>().Open();
	}
}
