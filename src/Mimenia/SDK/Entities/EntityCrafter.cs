/*
 * A job-queue entity that fires static Start, Ready, Idle and Collect events as its queue changes
 * and plays "start" and "end" animations. Ready and Idle are also raised at Init and whenever the
 * view is enabled, so listeners learn the current state. A click on the entity itself collects
 * drops; items are claimed with their effects delayed, then after a short wait each effect is
 * aimed at the bubble icon showing that item.
 */
using System;
using System.Collections;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    [RequireComponent(typeof(ComponentJobQueue), typeof(ComponentAnimator))]
    public class EntityCrafter : EntityBase
    {
        public ComponentJobQueueData jobs { get; protected set; }

        public static event Action<EntityCrafter> OnReady;
        public static event Action<EntityCrafter> OnCollect;
        public static event Action<EntityCrafter> OnIdle;
        public static event Action<EntityCrafter> OnStart;

        protected override void Init()
        {
            base.Init();

            jobs = GetData<ComponentJobQueueData>();

            if ((this.jobs != null))
            {
                ComponentMapObjectData _selectableComponentData = GetData<ComponentMapObjectData>();

                if (_selectableComponentData != null)
                {
                    // Only a click on the entity itself collects.
                    _selectableComponentData.OnSelectFirst += (_b) => OnClick(jobs, _b);
                }

                ComponentAnimatorData anim = GetData<ComponentAnimatorData>();

                if (anim != null)
                {
                    this.jobs.OnProduceBegin += (_data, _job) =>
                                                {
                                                    anim.SwitchToState("start");
                                                };

                    // "end" plays only when the queue has no job left.
                    this.jobs.OnProduceFinish += (_data, _job) =>
                                                 {
                                                     if (!_data.GotJob())
                                                     {
                                                         anim.SwitchToState("end");
                                                     }
                                                 };
                }

                this.jobs.OnProduceBegin += (_data, _job) =>
                                            {
                                                OnStart.Execute(this);
                                            };

                this.jobs.OnProduceFinish += (_data, _job) =>
                                             {
                                                 OnReady.Execute(this);
                                             };

                // Raised during Init so listeners see a drop or an idle queue that already exists.
                if (jobs.GotDrop())
                {
                    OnReady.Execute(this);
                }

                if (jobs.GetCurrentJob() == null)
                {
                    OnIdle.Execute(this);
                }
            }
        }

        protected override void OnViewEnable()
        {
            base.OnViewEnable();

            if (jobs.GotDrop())
            {
                OnReady.Execute(this);
            }

            if (jobs.GetCurrentJob() == null)
            {
                OnIdle.Execute(this);
            }
        }

        private bool OnClick(ComponentJobQueueData _data, bool _isSelf)
        {
            return _isSelf && TryCollect();
        }

        /// <summary>
        /// With no drop given all drops are claimed, otherwise only that one. On failure the
        /// delayed effects are ended and Collect or Ready is raised before returning false; on
        /// success the effect stack goes to WaitAndDrop and Collect and Idle are raised.
        /// </summary>
        public bool TryCollect(EntityDrop _drop = null)
        {
            if (!jobs.GotDrop())
            {
                return false;
            }

            Player.Items.EffectDelayBegin();

            if (_drop == null)
            {
                if (!jobs.ClaimDropAll(true, null, DisplayType.Drop))
                {
                    Player.Items.EffectDelayEnd();

                    OnCollect.Execute(this);

                    return false;
                }
            }
            else if (!jobs.ClaimDrop(_drop, displayType: DisplayType.Drop))
            {
                Player.Items.EffectDelayEnd();
                OnReady.Execute(this);

                return false;
            }

            var stack = Player.Items.EffectDelayEnd();

            Controller.StartCoroutine(WaitAndDrop(stack));

            OnCollect.Execute(this);
            OnIdle.Execute(this);

            return true;
        }

        /// <summary>
        /// After 0.4 seconds each record is pointed at the bubble icon whose sprite matches its
        /// item, or at the bubble node; unknown item IDs and a missing bubble node leave records
        /// unchanged before the effects run.
        /// </summary>
        private IEnumerator WaitAndDrop(PlayerItems.EffectStack stack)
        {
            yield return new WaitForSeconds(0.4f);

            if (BubbleNode != null)
            {
                var icons = BubbleNode.GetComponentsInChildren<IconBubble>();
                foreach (PlayerItems.OnItemUpdateStack record in stack.Stack)
                {
                    ItemData data = ItemDatabase.instance[record.ID];
                    if (data == null) continue;

                    GameObject target = BubbleNode.gameObject;

                    foreach(IconBubble icon in icons)
                    {
                        if(icon.GetSprite() == data.icon)
                        {
                            target = icon.gameObject;
                            break;
                        }
                    }

                    record.Object = target;
                }
            }

            Player.Current.Items.EffectDelayExecute(stack);
        }
    }
}
