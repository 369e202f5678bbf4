/*
 * Every timeDelay seconds, a coroutine started in Start cross-fades the animator instantly to a
 * state named by a random integer. The int Random.Range excludes maxAnimCount, so the defaults
 * pick "1" to "4".
 */
using System.Collections;
using UnityEngine;

public class RandomAnimatorController : MonoBehaviour
{
    [SerializeField]
    private Animator myAnimator;

	public float timeDelay = 8;
	public int   maxAnimCount = 5;

	private void StartRandomAnimation() {
		var rndState = Random.Range(1, maxAnimCount);
		myAnimator.CrossFade(rndState.ToString(), 0.0f);
	}

	private IEnumerator UpdateAnimation() {
		while(true) {
			StartRandomAnimation();

			yield return new WaitForSeconds(timeDelay);			
		}
	}

	private void Start() {
		StartCoroutine(UpdateAnimation());    
	}
}
