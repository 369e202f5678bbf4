/*
 * Moves an arrow between two local x positions and shows a "current/capacity" label to reflect how
 * full a storage is. The fill can be set at once through calcProgress or stepped over time by
 * running CalcCorotuineProgress as a coroutine. Both paths write through the progress property,
 * which clamps the value to 0..1 and repositions the arrow.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.Items;

public class StorageProgressBar : MonoBehaviour {
	[SerializeField]
    Text count;
	[SerializeField]
    Transform arrow;
	public float min, max;
	
	float mProgress;
	
	float progressWidth = 0;
	
	void Awake()
	{
		// Width of the arrow's travel, for example min -100 and max 100 give 200.
		progressWidth = max - min;
	}

    /// <summary>
    /// Set fill progress.
    /// </summary>
    /// <param name="current">Current amount of items</param>
    /// <param name="capacity">Max amount of items (storage capacity)</param>
    public void calcProgress(int current, int capacity)
    {
		progress = Mathf.Clamp(0, (float)current / (float)capacity, 1);

        if (count != null)
            count.text = current + "/" + capacity;
	}

    /// <summary>
    /// Animate fill progress.
    /// </summary>
    /// <param name="current">Current amount of items</param>
    /// <param name="capacity">Max amount of items (storage capacity)</param>
    public IEnumerator CalcCorotuineProgress(int current, int capacity)
    {
        if (count != null)
            count.text = current + "/" + capacity;

        float _max = Mathf.Clamp((float)current / (float)capacity, 0, 1);

        // The step shrinks as capacity grows, for example capacity 5 gives 0.02, so moving from 0
        // to 0.4 takes 20 steps of 0.01 seconds each.
        float step = 1f / (10 * capacity);

        if (progress > _max)
        {
            // The loop stops on the first step that reaches or passes the target, and the setter's
            // clamp keeps the value within 0..1.
            while (progress > _max)
            {
                progress -= step;
                yield return new WaitForSeconds(0.01f);
            }

            yield return null;
        }
        else
        {
            while (progress < _max)
            {
                progress += step;
                yield return new WaitForSeconds(0.01f);
            }
            
            yield return null;
        }
    }

	public float progress
	{
		get
		{
			return mProgress;
		}
		set
		{
			// A zero width means Awake has not run yet, so the width is computed here when
			// progress is set earlier; with max equal to min this check repeats on every set.
			if(progressWidth == 0) //not awake
				Awake();
			
			mProgress = value > 1 ? 1 : value < 0 ? 0 : value;

            // The arrow's x is min plus the progress share of the width, for example progress 0.25
            // with min -100 and width 200 gives -50; the new z is 0.
            if (arrow != null)
			    arrow.localPosition = new Vector3(mProgress * progressWidth + min, arrow.localPosition.y);
		}
	}
}
