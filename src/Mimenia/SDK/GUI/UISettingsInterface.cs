/*
 * Shows one tab per LanguageCode value and marks the current language; a click switches the
 * language and rebuilds the tabs so the mark moves to the new one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Mimenia.SDK.GUI
{
	/// <summary>
	/// The settings window: the language of the game's texts, one tab a language.
	/// </summary>
	public class UISettingsInterface : WindowBase
	{
		[SerializeField] Button closeButton;
		[SerializeField] GroupLayoutPool languages;

		protected override void Awake()
		{
			closeButton.onClick.AddListener(Close);
		}

		public override void OnOpen()
		{
			ShowLanguages();
		}

		void ShowLanguages()
		{
			var codes = (LanguageCode[])Enum.GetValues(typeof(LanguageCode));
			for (int i = 0; i < codes.Length; i++)
			{
				// Tab i shows code i by name and carries its int value, which OnLanguageClick
				// casts back to a LanguageCode.
				languages.getElement(i).GetComponent<TabItem>().Init(null, codes[i].ToString(), codes[i] == Language.CurrentLanguage, (int)codes[i], OnLanguageClick);
			}
		}

		void OnLanguageClick(int _code)
		{
			Language.SwitchLanguage((LanguageCode)_code);
			ShowLanguages();
		}

		public static void Show()
		{
			GUIManager.Instance.OpenWindow<UISettingsInterface>();
		}
	}
}
