/*
 * Switches UI objects between landscape and portrait layouts. While enabled, OrientationModifier
 * subscribes to GUIManager's global dimension-change event. It applies the OrientationSettings
 * array for the current orientation once on enable and again on every event. Each entry names one
 * object and one action, and uses only the field that action needs.
 */
using System;
using System.Collections;
using Mimenia.SDK.GUI;
using UnityEngine;

namespace Mimenia.SDK.Tools
{
    [Serializable]
    public class OrientationSettings
    {
        public GameObject Object;
        public OrientationModifierType actionType;
        public Vector2 moveTo;
        public Vector3 Scale;
        public Vector2 Pivot;
        public float zRotationAngle;
    }

    public class OrientationModifier : MonoBehaviour
    {
        public OrientationSettings[] landscapeSettings;
        public OrientationSettings[] portraitSettings;

        void OnEnable()
        {
            GUIManager.OnDimentionChangeGlobal += OnRectTransformDimensionsChange;
            OnRectTransformDimensionsChange();
        }
        void OnDisable()
        {
            GUIManager.OnDimentionChangeGlobal -= OnRectTransformDimensionsChange;
        }
        /// <summary>
        /// Unity also sends a message by this name when this object's RectTransform dimensions
        /// change, so either trigger reapplies the layout, but only while the component is enabled.
        /// </summary>
        void OnRectTransformDimensionsChange()
        {
            if (enabled)
            {
                SwithOrientation(GUIManager.isLandscape);
            }
        }
        public void SwithOrientation(bool _isLandscape)
        {
            OrientationSettings[] settings = _isLandscape ? landscapeSettings : portraitSettings;

            // Entries run in array order, so a later entry wins when two entries set the same
            // property of one object. Move and MovePivot need a RectTransform on the target.
            foreach (OrientationSettings setting in settings)
            {
                switch (setting.actionType)
                {
                    case OrientationModifierType.On:
                        if (!setting.Object.gameObject.activeSelf)
                           setting.Object.gameObject.SetActive(true);
                        break;
                    case OrientationModifierType.Off:
                        if (setting.Object.gameObject.activeSelf)
                            setting.Object.gameObject.SetActive(false);
                        break;
                    case OrientationModifierType.Move:
                        setting.Object.GetComponent<RectTransform>().anchoredPosition = setting.moveTo;
                        break;
                    case OrientationModifierType.Resize:
                        setting.Object.transform.localScale = setting.Scale;
                        break;
                    case OrientationModifierType.MovePivot:
                        setting.Object.GetComponent<RectTransform>().pivot = setting.Pivot;
                        break;
                    case OrientationModifierType.Rotation:
                        // Replaces the whole local rotation, zeroing any x or y rotation.
                        setting.Object.transform.localRotation = Quaternion.Euler(0, 0, setting.zRotationAngle);
                        break;
                    default:
                        Debug.LogError("Unknown action");
                        break;
                }
            }
        }

        /// <summary>
        /// Waits one frame, then reapplies the current orientation. It only runs when started with
        /// StartCoroutine.
        /// </summary>
        public IEnumerator TestDimention(){
            yield return null;
            OnRectTransformDimensionsChange();
        }
    }
}
