/*
 * Window that plays one training animation, chosen by _currentState, which PlayAnim sets before
 * opening. The OK button starts disabled, and because TryClose returns its enabled flag, the
 * window cannot close until something enables it. That can be the animation's event passer, a
 * timer near the clip's end, or the skip flag.
 */
using System.Collections;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.UI;

public class UITraningAnimation : WindowBase
{
    public Button OkButton;
    [SerializeField] private Animator okAnimator;
    [SerializeField] private TraningAnimation[] animatorList;
    [SerializeField] private Text titleText;
    
    private TraningAnimationEnum _currentState = TraningAnimationEnum.sowFields;

    private Animator currentAnimator
    {
        get
        {
            // Returns the Animation of the first entry whose State matches, or null if none does.
            foreach (TraningAnimation anim in animatorList)
            {
                if (anim.State.Equals(_currentState))
                {
                    return anim.Animation;
                }
            }

            return null;
        }
    }

    protected override bool TryClose()
    {
        return OkButton.enabled;
    }

    public override void OnClose()
    {
        foreach (var anim in animatorList)
        {
            anim.Animation.gameObject.SetActive(false);
        }
        OkButton.onClick.RemoveAllListeners();
        // Stopping coroutines keeps a pending timed reset from firing after the window closes.
        base.StopAllCoroutines();
        base.OnClose();
    }

    public override void OnOpen()
    {
        OkButton.onClick.AddListener(Close);
        OkButton.enabled = false;
        okAnimator.Play("off");
        Animator curAnim = currentAnimator;
        
        curAnim.gameObject.SetActive(true);        
        curAnim.CrossFade(_currentState.ToString(), 0);

        var passer = curAnim.GetComponent<AnimationEventPasser>();

        if (passer != null)
        {
            passer.OnAnimationEvent = ResetOkButton;
        }
        else
        {
            StartCoroutine(ResetOkButtonTimed(curAnim));
        }
        titleText.text = Language.Get(_currentState.ToString(), new string[0]);

        base.OnOpen();
    }

    private IEnumerator ResetOkButtonTimed(Animator _anim)
    {
        // Waits one frame so the Animator reports the crossfaded state, then waits the clip length
        // minus 1.2 s: a 5 s clip enables OK after 3.8 s.
        yield return null;
        yield return new WaitForSeconds(_anim.GetCurrentAnimatorStateInfo(0).length - 1.2f);
        ResetOkButton();
    }

    private void ResetOkButton()
    {
        // If the button is already enabled, the "on" animation has already played, so a second
        // call is ignored.
        if (OkButton.enabled)
        {
            return;
        }

        OkButton.enabled = true;
        okAnimator.Play("on", 0);
    }

    public void PlayAnim(TraningAnimationEnum anim, bool _canSkip = false)
    {
        _currentState = anim;
        Open();
        if (_canSkip)
        {
            ResetOkButton();
        }
    }
}
