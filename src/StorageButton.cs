/*
 * A MonoBehaviour with an empty constructor and empty Start and Update methods, so it adds no
 * behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK;
using static Mimenia.SDK.Items.PlayerItems;
using Mimenia.SDK.Plugins;

public class StorageButton : MonoBehaviour
{
    public StorageButton()
    {
    }
	void Start ()
    {
	
	}

    void Update()
    {

    }
}
