/*
 * ColorChanger steps an image through Colors every timer seconds and plays an animation at random
 * intervals. LookDown keeps its transform unrotated while UIRoulette.rolling is set, in edit mode
 * as well.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorChanger : MonoBehaviour 
{
	public Color[] Colors;
	public int timer;
	private float colorTimeLeft;

	public Image image;
	public Animation animation;
	int colorIndex;

	float animationTimeLeft;
	
	void Update () 
	{
		colorTimeLeft -= Time.deltaTime;
		if (colorTimeLeft < 0)
		{
			colorTimeLeft = timer;
			// Starts at index 1 on the first frame, because both countdowns start at zero, and
			// wraps back to 0 after the last color.
			if (++colorIndex >= Colors.Length) colorIndex = 0;
			image.color = Colors[colorIndex];
		}

		animationTimeLeft -= Time.deltaTime;
		if(animationTimeLeft<0)
		{
			// Integer Random.Range excludes its maximum, so the next animation plays after 5 to 29
			// seconds.
			animationTimeLeft = Random.Range(5, 30);
			animation.Play();
		}
	}
}

[ExecuteInEditMode]
public class LookDown : MonoBehaviour {
	
	void LateUpdate ()
	{
		if (UIRoulette.rolling) transform.rotation = Quaternion.Euler(Vector3.zero);
	}
}
