/*
 * Shows a tutorial dialog either as a speech bubble over an entity or in the tutorial interface
 * window, and decides when this step completes. Begin finds the speaker from the owner's first
 * target and SpeakerObject. For OverHead it uses a bubble unless a window is open, in which case
 * it falls back to TopLeft and the interface window. The step completes at once when
 * HideNextButton or DoNotWait is set, and otherwise through OnNext. End removes OnNext from the
 * window's close event and withdraws the camera permission.
 */
using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.GUI.Windows;
using UnityEngine;

namespace Mimenia.SDK.Tutorial
{
    /// <summary>
    /// Диалоговое окно
    /// </summary>
    [Serializable]
    public class TutorialStageDialog : TutorialAction
    {
        public const string Name = "Windows/Dialog";

        public const string Description = "Отображает диалоговое окно.";

        public StringLocale Text = new StringLocale(String.Empty);

        /// <summary>
        /// Позиция окна диалога на экране
        /// </summary>
        [Tooltip("Позиция окна диалога на экране")]
        public UITutorialInterface.TutorialPosition Position = UITutorialInterface.TutorialPosition.OverHead;

        [Tooltip("Если задано, то кнопка Продолжить будет скрыта, туториал сразу перейдет к следующему шагу, и окно останется открытым")]
        public bool HideNextButton;

        [Tooltip("Не ждать пока пользователь нажмёт на кнопку - сразу переходить к следующему этапу. Кнопка остается только чтобы закрыть окно.")]
        public bool DoNotWait;

        [Tooltip("Закрывает окно на клик в любое место, а не только кнопку далее")] 
        public bool CloseOnAnyClick;

        [HideInInspector]
        public GameObject SpeakerObject;

        protected override string Autoname()
        {
            return StringLocale.IsAssigned(Text) ? "Dialog: " + Text.Tag : base.Autoname();
        }

        public override int GetCost()
        {
            // 0 for a step that completes without waiting for the player to press next, 1 for a
            // step that waits.
            return HideNextButton || DoNotWait ? 0 : 1;
        }

        protected override void Begin()
        {
            // The result may be null, for example when the owner has no targets and no speaker can
            // be resolved.
            EntityBase entityBase = BubbleDialog.GetTarget(Owner.Targets.First(null), SpeakerObject);
            
            if (Position == UITutorialInterface.TutorialPosition.OverHead)
            {
                UITutorialInterface.Hide(true);
                if (GUIManager.Instance.AnyWindowsOpened(true, true, true, true))
                {
                    // This overwrites the serialized field, so this instance keeps TopLeft on any
                    // later Begin.
                    Position = UITutorialInterface.TutorialPosition.TopLeft;
                }
                else
                {
                    if (entityBase != null)
                    {
                        BubbleDialog dialog;
                        dialog = BubbleDialog.Show(entityBase, Root, Text, CloseOnAnyClick, !HideNextButton, DoNotWait ? null : OnNext);
                        // Lets the camera work with the bubble's object while the step runs; End
                        // revokes this through Disallow.
                        GameCamera.Allow(this, GameCamera.Restrictions.None, null, dialog.gameObject);

                        // Completes right away while the bubble stays on screen.
                        if (DoNotWait || HideNextButton)
                        {
                            Complete();
                        }
                    }
                    else
                    {
                        // With no speaker entity no bubble is shown and the step just completes.
                        Complete();
                    }
                    return;
                }
            }

            // Removes any bubble of this root before switching to the interface window.
            BubbleDialog.Hide(Root);

            if (!HideNextButton)
            {
                // When there is no speaker entity, SpeakerObject is passed instead.
                UITutorialInterface.Show(
                    Text,
                    DoNotWait ? null : OnNext,
                    Position,
                    DoNotWait,
                    (UnityEngine.Object)entityBase ?? SpeakerObject,
                    CloseOnAnyClick);

                if (DoNotWait)
                {
                    Complete();
                }
                else
                {
                    // Closing the window also advances the step, not only the next button.
                    GUIManager.Instance.GetWindow<UITutorialInterface>().OnThisClosed += OnNext;
                    GameCamera.Allow(this, GameCamera.Restrictions.None, null, UITutorialInterface.NextButton.gameObject);
                }
            }
            else
            {
                // The window opens without a callback and stays open while the tutorial moves on.
                UITutorialInterface.Show(Text, null, Position, false, (UnityEngine.Object)entityBase ?? SpeakerObject, false);
                Complete();
            }
        }

        private void OnNext()
        {
            Complete();
        }

        protected override void End()
        {
            GameCamera.Disallow(this);
            // Runs on every path; removing a handler that was never added leaves a C# event
            // unchanged.
            GUIManager.Instance.GetWindow<UITutorialInterface>().OnThisClosed -= OnNext;
        }
    }
}
