using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
    /// <summary>
    /// A stage of a tutorial, a child of the tutorial's object: its steps (TutorialAction) and
    /// conditions (TutorialCondition) are components on it. Conditions begin with the stage,
    /// actions one after another; the stage is done when all of them are complete.
    /// </summary>
    public class TutorialStage : MonoBehaviour
    {
        /// <summary>
        /// The entities the stage's steps point at, shared by its steps.
        /// </summary>
        public List<EntityBase> Targets = new List<EntityBase>();

        /// <summary>
        /// The UI objects the stage's steps point at.
        /// </summary>
        public List<GameObject> UITargets = new List<GameObject>();

        public Tutorial Root { get; private set; }

        private TutorialAction[] steps;
        private int current;
        private bool running;

        internal void Begin(Tutorial _root)
        {
            Root = _root;
            running = true;
            steps = GetComponents<TutorialAction>();
            current = -1;
            foreach (TutorialAction step in steps)
                if (step is TutorialCondition && running)
                    step.Run(this);
            if (running)
                Next();
        }

        /// <summary>
        /// Ends the steps still running, without going on to the next stage.
        /// </summary>
        internal void Stop()
        {
            if (!running)
                return;
            running = false;
            foreach (TutorialAction step in steps)
                step.Stop();
            Targets.Clear();
            UITargets.Clear();
            GameCamera.Disallow(this);
        }

        /// <summary>
        /// While the stage points at targets, the player's input goes only to them (the first
        /// target entity shown on the map, and the UI targets).
        /// </summary>
        internal void UpdateRestrictions()
        {
            if (Targets.Count == 0 && UITargets.Count == 0)
            {
                GameCamera.Disallow(this);
                return;
            }
            EntityBase target = Targets.Find(_t => _t.ViewGameObject != null);
            GameCamera.Allow(this, GameCamera.Restrictions.None, target != null ? target.ViewGameObject : null, UITargets);
        }

        internal void OnStepComplete(TutorialAction _step)
        {
            if (!running)
                return;
            if (!(_step is TutorialCondition))
                Next();
            else if (current >= steps.Length)
                Finish();
        }

        /// <summary>
        /// Begins the next action; after the last, waits for the conditions still open.
        /// </summary>
        private void Next()
        {
            while (++current < steps.Length)
            {
                if (steps[current] is TutorialCondition)
                    continue;
                steps[current].Run(this);
                return;
            }
            Finish();
        }

        private void Finish()
        {
            foreach (TutorialAction step in steps)
                if (!step.IsComplete)
                    return;
            Stop();
            Root.OnStageComplete(this);
        }
    }
}
