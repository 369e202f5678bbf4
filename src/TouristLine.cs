/*
 * Holds the text and image references for one tourist row: name, status, avatar, and two task
 * images, each with a status image. Init has an empty body.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;
using Mimenia.SDK;

public class TouristLine : MonoBehaviour
{
    [SerializeField]
    private Text touristName;
    [SerializeField]
    private Text touristStatus;
    [SerializeField]
    private Image touristAvatar;
    [SerializeField]
    private Image touristTaskFirst;
    [SerializeField]
    private Image touristTaskFirstStatus;
    [SerializeField]
    private Image touristTaskSecond;
    [SerializeField]
    private Image touristTaskSecondStatus;

	public void Init()
	{

	}
}
