/*
 * Sets this object's z rotation to the landscape or portrait angle, on enable and on each
 * GUIManager dimension-change event. The orientation is read one frame after the trigger.
 */
using System.Collections;
using Mimenia.SDK.GUI;
using UnityEngine;

public class RotateInPortrait : MonoBehaviour {

    public float portraitRotation;
    public float landscapeRotation;

    void OnEnable(){
        GUIManager.OnDimentionChangeGlobal += OnRectTransformDimensionsChange;
        OnRectTransformDimensionsChange ();
    }
    void OnDisable(){
        GUIManager.OnDimentionChangeGlobal -= OnRectTransformDimensionsChange;
    }
    void OnRectTransformDimensionsChange(){
        // StartCoroutine cannot run on an inactive object, so events that arrive while the object
        // is inactive are ignored.
        if(gameObject.activeInHierarchy){
            StartCoroutine(lateRotate());
        }
    }
    IEnumerator lateRotate(){
        yield return null;
        var rot = GUIManager.isLandscape ? landscapeRotation : portraitRotation;

        transform.localRotation = Quaternion.Euler (0, 0, rot);
    }
}
