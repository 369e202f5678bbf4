/*
 * Displays one of three randomly chosen sprites and makes the bubble rise steadily. Reset restarts
 * the climb from the parent's origin, and StopBaloon stops it and destroys this component.
 */
using UnityEngine;
using System.Collections;

public class BalloonBubble : Bubble 
{
	public SpriteRenderer image;
	public Sprite[] sprite = new Sprite[3];

	Coroutine moveRoutine;

	/// <summary>
	/// curPos starts at zero on every run, so each Reset snaps the bubble back to its parent's
	/// origin before it climbs 3 units per second along local y.
	/// </summary>
	IEnumerator MoveUp()
	{
		Transform trans = transform;
		Vector3 curPos = Vector3.zero;
		while (true)
		{
			curPos.x = 0;
			curPos.z = 0;
			curPos.y += 3 * Time.deltaTime;
			trans.localPosition = curPos;
			yield return null;
		}
	}

	public void	Reset()
	{
		image.sprite = sprite[Random.Range(0, 3)];

		if (moveRoutine != null) StopCoroutine(moveRoutine);
		moveRoutine = StartCoroutine(MoveUp());
	}

	public void StopBaloon()
	{
		if (moveRoutine != null) StopCoroutine(moveRoutine);
		moveRoutine = null;
		Destroy(this);
	}
}
