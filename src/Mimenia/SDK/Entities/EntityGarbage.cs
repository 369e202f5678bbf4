/*
 * A collectable that cannot be dragged and picks its idle and harvest animations by remaining
 * lives. During a harvest animation clicks are blocked until shortly before the clip ends. Default
 * garbage at full lives saves nothing, and partly cleared default garbage saves only its ID and
 * lives. OnRemoved is raised when it is destroyed outside a clear.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    public class EntityGarbage : EntityCollectable
    {
        public static event Action<EntityGarbage> OnRemoved;

        protected override void Init()
        {
            base.Init();

            GetData<ComponentMapObjectData>().IsDraggable = false;
        }

        protected override void CollectLivesChange()
        {
            // The animation name carries the lives left, e.g. 2 lives gives "Harvest_2".
            anims.SwitchToState("Harvest_" + Lives);

            // The default animation is added only when no other handler is set.
            if (onCollectAnimation == null)
            {
                onCollectAnimation += DefaultCollectAnimation;
            }

            base.CollectLivesChange();
        }

        protected override void OnViewEnable()
        {
            anims.SwitchToState("Idle_" + Lives);
        }

        public override JsonObject Serialize()
        {
            // Garbage not placed by default is saved in full by the base class.
            if (!IsDefault)
            {
                return base.Serialize();
            }
            
            if (Lives == LivesMax)
            {
                return null;
            }

            return new JsonObject
                   {
                           { "eID",  ID },
                           { "lv", Lives }
                   };
        }

        /// <summary>
        /// Removes itself first, so each harvest adds it again; clicks are blocked, then one frame
        /// passes before waiting until 0.6 seconds before the clip ends.
        /// </summary>
        private IEnumerator DefaultCollectAnimation(EntityCollectable _entityCollectable)
        {
            onCollectAnimation -= DefaultCollectAnimation;

            var map = GetData<ComponentMapObjectData>();

            map.IsClickableSet(this, false, 5);

            yield return null;

            yield return new WaitForSeconds(anims.TimeTillAnimationEnd - 0.6F);

            map.IsClickableReset(this);
        }

        public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
        {
            // Clearing the map does not count as a removal.
            if (!_isClearing)
            {
                OnRemoved.Execute(this);
            }

            base.Destroy(_isClearing, _removeViewObject);
        }
    }
}
