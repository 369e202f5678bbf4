/*
 * Clicking opens the WindowBase on the assigned object; the override skips Button's own handling,
 * so onClick listeners are not raised.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class QuitButton : Button
{
	public GameObject window;

	public override void OnPointerClick(PointerEventData eventData)
	{
		window.GetComponent<Mimenia.SDK.GUI.WindowBase>().Open();
	}
}
