/*
 * Tutorial step that hands its text and sprite to the festival window, if one is found, and then
 * completes at once.
 */
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionUIFestivalSetText : TutorialAction {

	public const string Name = "FT/UIFestivalSetText";

	public StringLocale Text;
	public Sprite Image;

	protected override void Begin() {
		var uiFestival = GUIManager.Instance.GetWindow<UINewFestivalInterface>();
		if (uiFestival != null)
			uiFestival.SetText(Text, Image);
		Complete();
	}
}
