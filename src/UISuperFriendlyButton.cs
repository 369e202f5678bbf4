/*
 * Configures a reusable reward button through Init: its labels, its done flag, and an
 * EntityModeSwitcher mode of 1 when rewardCount is positive and 0 otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISuperFriendlyButton : MonoBehaviour
{
    [SerializeField]
    private Text buttonText;
    [SerializeField]
    private Text rewardText;
    [SerializeField]
    private Image doneFlag;
    [SerializeField]
    private Button button;
    [SerializeField]
    private Image buttonBackground;
    [SerializeField] 
    private EntityModeSwitcher mode;


    public void Init(System.Action onClick, string text, int rewardCount, bool complete)
    {
        buttonText.text = text;
        rewardText.text = rewardCount.ToString();

        // Old listeners are cleared so that repeated Init calls do not stack handlers.
        button.onClick.RemoveAllListeners();
        doneFlag.gameObject.SetActive(complete);

        mode.Mode = rewardCount > 0 ? 1 : 0; 

        // A null callback leaves the button without a listener, greys its background and stops it
        // from catching raycasts.
        if (onClick != null)
        {
            button.onClick.AddListener(() => onClick());
            buttonBackground.material = null;
            buttonBackground.raycastTarget = true;
        }
        else
        {
            buttonBackground.material = Materials.Get(MaterialType.Grayscale);
            buttonBackground.raycastTarget = false;
        }
    }
}
