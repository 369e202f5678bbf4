/*
 * Adds a TweenColor component to its object on Awake and keeps the reference in tweenColor.
 */
using UnityEngine;

public class PeopleTween : MonoBehaviour
{
    private TweenColor tweenColor;

    private void Awake()
    {
        if (!tweenColor)
        {
            tweenColor = gameObject.AddComponent<TweenColor>();
        }
    }

    public void StartTween(Color color)
    {
    }
}
