/*
 * Plays a cutscene as a tutorial step. When Target is an asset, it first makes an instance and
 * destroys that instance once it finishes. With WaitForComplete the step completes on
 * CutsceneFinished, otherwise immediately. End drops the handler and stops the cutscene.
 */
using CinemaDirector;
using Mimenia.SDK.GUI.Windows;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionPlayCutscene : TutorialAction
{
    public const string Name = "Cutscene/Play";
    public bool WaitForComplete = true;
    public Cutscene Target;

    [HideInInspector] [SerializeField] private bool isAsset = false;

    private Cutscene realTarget;
    
    protected override void Begin()
    {
        // isAsset is hidden and serialized; when true, a scene copy of Target is instantiated and
        // played instead.
        Cutscene cutscene = isAsset ? Instantiate(Target.gameObject).GetComponent<Cutscene>() : Target;
        realTarget = cutscene;
        if (realTarget != Target)
        {
            // Only an instantiated copy is destroyed on finish; a scene target is left in place.
            realTarget.CutsceneFinished += DestroySelf;
        }
        if (WaitForComplete)
        {
            realTarget.CutsceneFinished += OnFinished;
        }
        else
        {
            Complete();
        }
        cutscene.Play();
    }

    protected override void End()
    {
        if (WaitForComplete)
        {
            realTarget.CutsceneFinished -= OnFinished;
        }
        realTarget.Stop();
        realTarget = null;
    }

    private void OnFinished(object _sender, CutsceneEventArgs _cutsceneEventArgs)
    {
        Complete();
    }

    private static void DestroySelf(object _sender, CutsceneEventArgs _cutsceneEventArgs)
    {
        Cutscene cutscene = (Cutscene)_sender;
        // The static handler removes itself so it runs once for this copy.
        cutscene.CutsceneFinished -= DestroySelf;
        Destroy(cutscene.gameObject);
    }
}
