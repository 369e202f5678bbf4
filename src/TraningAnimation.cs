using System;
using UnityEngine;

/// <summary>
/// The training animations; each name is the animator state played and the key of its title.
/// </summary>
public enum TraningAnimationEnum
{
	sowFields
}

/// <summary>
/// The animator that plays one training animation.
/// </summary>
[Serializable]
public class TraningAnimation
{
	public TraningAnimationEnum State;
	public Animator Animation;
}
