using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
    /// <summary>
    /// A tutorial scenario: its stages are the TutorialStage children of its object, run one after
    /// another. When the home player loads, a tutorial it has not played yet starts from the stage
    /// its save reached; each stage reached is saved with the player (Tutorials).
    /// </summary>
    public class Tutorial : MonoBehaviour, ITutorialStageController
    {
        /// <summary>
        /// Every tutorial in the loaded scenes.
        /// </summary>
        public static readonly List<Tutorial> Existing = new List<Tutorial>();

        /// <summary>
        /// (save key of the tutorial) when a tutorial has played to its end.
        /// </summary>
        public static event Action<string> OnGlobalTutorialEnd;

        public event Action<ITutorialStageController> OnStopEvent;

        /// <summary>
        /// The key the player's save keeps the tutorial's progress under.
        /// </summary>
        public string SavegameKey;

        private TutorialStage[] stages;
        private int current = -1;

        private void Awake()
        {
            Existing.Add(this);
            stages = GetComponentsInChildren<TutorialStage>(true);
            Player.OnLoaded += OnPlayerLoaded;
        }

        private void OnDestroy()
        {
            Existing.Remove(this);
            Player.OnLoaded -= OnPlayerLoaded;
            Stop();
        }

        /// <summary>
        /// A load of the home player restarts the tutorial from its saved stage, unless played.
        /// </summary>
        private void OnPlayerLoaded(Player _player, bool _isFirstLoad)
        {
            if (!_player.IsCurrent())
                return;
            Stop();
            if (Tutorials.PlayeCount(this) == 0)
                Play(Tutorials.StageGet(this));
        }

        private void Play(int _stage)
        {
            if (_stage >= stages.Length)
            {
                End();
                return;
            }
            current = _stage;
            Tutorials.StageSet(this, _stage);
            stages[_stage].Begin(this);
        }

        internal void UpdateRestrictions()
        {
            if (current >= 0)
                stages[current].UpdateRestrictions();
        }

        internal void OnStageComplete(TutorialStage _stage)
        {
            if (current >= 0 && stages[current] == _stage)
                Play(current + 1);
        }

        /// <summary>
        /// The last stage is done: the tutorial counts as played once more.
        /// </summary>
        private void End()
        {
            current = -1;
            Tutorials.PlayeCountSet(this, Tutorials.PlayeCount(this) + 1);
            OnStopEvent.Execute(this);
            OnGlobalTutorialEnd.Execute(SavegameKey);
        }

        /// <summary>
        /// Cuts the tutorial short; the save keeps the stage it was on.
        /// </summary>
        private void Stop()
        {
            if (current < 0)
                return;
            TutorialStage stage = stages[current];
            current = -1;
            stage.Stop();
            OnStopEvent.Execute(this);
        }
    }
}
