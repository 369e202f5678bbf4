// Stands in for the Cinema Director cutscene plug-in: a cutscene plays for its Duration of simulated time and then raises CutsceneFinished; nothing is shown.
using System;
using System.Collections;
using UnityEngine;

namespace CinemaDirector
{
    public class CutsceneEventArgs : EventArgs { }

    public delegate void CutsceneHandler(object sender, CutsceneEventArgs e);

    public class Cutscene : MonoBehaviour
    {
        /// <summary>Seconds the cutscene plays.</summary>
        public float Duration = 1f;

        public event CutsceneHandler CutsceneFinished;

        Coroutine playing;

        /// <summary>Plays from the start; a cutscene already playing goes on.</summary>
        public void Play()
        {
            if (playing == null)
                playing = StartCoroutine(Run());
        }

        /// <summary>Stops playing, without CutsceneFinished.</summary>
        public void Stop()
        {
            if (playing != null)
                StopCoroutine(playing);
            playing = null;
        }

        IEnumerator Run()
        {
            yield return new WaitForSeconds(Duration);
            playing = null;
            if (CutsceneFinished != null)
                CutsceneFinished(this, new CutsceneEventArgs());
        }
    }
}
