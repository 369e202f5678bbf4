/*
 * Base class for bubbles: it stores the BubbleGroup that owns the bubble and offers a rotation
 * hook that does nothing here.
 */
using UnityEngine;


public class Bubble : MonoBehaviour {

	public BubbleGroup Owner
    {
        get; set;        
    }

	public virtual void SetRotation(float _angleDegrees)
    {        
    }    
}
