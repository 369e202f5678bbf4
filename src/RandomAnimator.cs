/*
 * Fires the Animator's "switch" trigger at jittered intervals, each time with a fresh random value
 * in its "random" float parameter.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Animator))]
public class RandomAnimator : MonoBehaviour {

  Animator animator;

  [SerializeField]
  float triggerInterval = 2;
  /// <summary>
  /// Must be greater then 2
  /// </summary>
  public float TriggerInterval
  {
    get { return triggerInterval; }
    // Values below 2 are stored as 2.
    set { triggerInterval = value < 2 ? 2 : value; }
  }


  void Awake()
  {
    animator = GetComponent<Animator>();
    StartCoroutine(switcher());
  }

  IEnumerator switcher()
  {
    // The first switch waits between one and two intervals, so several instances start out of
    // step. Later waits span 0.85 to 1.15 intervals; with an interval of 2 that is 2–4 seconds
    // first and 1.7–2.3 seconds after.
    yield return new WaitForSeconds(triggerInterval * (1 + Random.value));
    for(;;)
    {
      animator.SetFloat("random", Random.value);
      animator.SetTrigger("switch");
      yield return new WaitForSeconds(triggerInterval * (0.85f + 0.3f * Random.value));
    }
  }
}
