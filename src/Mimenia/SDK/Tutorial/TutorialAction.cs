using Mimenia.SDK.Entities;
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
    /// <summary>
    /// One step of a tutorial stage, a component on the stage's object. The stage begins its
    /// actions one after another in component order: each next one when the one before completes.
    /// </summary>
    public abstract class TutorialAction : MonoBehaviour
    {
        /// <summary>
        /// The stage running the step, with the entities and UI objects it points at.
        /// </summary>
        public TutorialStage Owner { get; private set; }

        /// <summary>
        /// The tutorial that runs the stage.
        /// </summary>
        public ITutorialStageController Root
        {
            get { return Owner.Root; }
        }

        public bool IsComplete { get; private set; }

        private bool running;

        internal void Run(TutorialStage _owner)
        {
            Owner = _owner;
            IsComplete = false;
            running = true;
            Debug.Log("Tutorial step " + Autoname());
            Begin();
        }

        /// <summary>
        /// Ends the step early, when its stage stops before it completed.
        /// </summary>
        internal void Stop()
        {
            if (!running)
                return;
            running = false;
            End();
        }

        /// <summary>
        /// Starts the step; a step with nothing to wait for completes at once.
        /// </summary>
        protected virtual void Begin()
        {
            Complete();
        }

        /// <summary>
        /// Undoes what Begin subscribed or started; runs once, when the step completes or its
        /// stage stops.
        /// </summary>
        protected virtual void End()
        {
        }

        /// <summary>
        /// Finishes the step: End runs, and the stage goes on. A second call does nothing.
        /// </summary>
        protected void Complete()
        {
            if (!running)
                return;
            running = false;
            IsComplete = true;
            End();
            Owner.OnStepComplete(this);
        }

        protected virtual string Autoname()
        {
            return GetType().Name;
        }

        /// <summary>
        /// How many player's actions the step waits for.
        /// </summary>
        public virtual int GetCost()
        {
            return 0;
        }

        /// <summary>
        /// The first of the stage's target entities that is a T, or null.
        /// </summary>
        public T GetTarget<T>() where T : EntityBase
        {
            return (T) Owner.Targets.Find(_t => _t is T);
        }
    }
}
