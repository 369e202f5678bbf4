using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Steps image through Colors every timer seconds and plays the animation at random intervals of 5
/// to 29 seconds.
/// </summary>
public class ColorChanger : MonoBehaviour 
{
	public Color[] Colors;
	public int timer;
	private float tm;

	public Image image;
	public Animation animation;
	int cno;

	float tm2;
	
	void Update () 
	{
		tm -= Time.deltaTime;
		if (tm < 0)
		{
			tm = timer;
			if (++cno >= Colors.Length) cno = 0;
			image.color = Colors[cno];
		}

		tm2 -= Time.deltaTime;
		if(tm2<0)
		{
			// The integer Range overload excludes its upper bound, so this gives whole seconds
			// from 5 to 29.
			tm2 = Random.Range(5, 30);
			animation.Play();
		}
	}
}

[ExecuteInEditMode]
public class LookDown : MonoBehaviour {
	
	void LateUpdate ()
	{
		// While the roulette spins, the rotation is reset every frame after the other updates have
		// run.
		if (UIRoulette.rolling) transform.rotation = Quaternion.Euler(Vector3.zero);
	}
}
