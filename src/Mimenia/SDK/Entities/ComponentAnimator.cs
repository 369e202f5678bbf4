/*
 * Animator component that gets no per-frame or per-second updates and is named "ANIM" in asset
 * names and "Animator" in full.
 */
using Mimenia.SDK.Serialization;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    [ComponentUpdate( UpdateEvent.Noone )]
    public class ComponentAnimator : ComponentBase<ComponentAnimatorSettings, ComponentAnimatorData>
    {

        public override string NameShort()
        {
            return "ANIM";
        }

        public override string NameFull()
        {
            return "Animator";
        }



    }
}
