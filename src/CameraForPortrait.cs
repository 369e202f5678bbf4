/*
 * Keeps the GameCamera on this object matched to screen orientation. Once on Awake, and whenever
 * GUIManager raises its global dimension-change event, it loads the landscape or portrait zoom
 * limits, zooms to the Normal level, then sets the Close level value. The subscription lasts from
 * Awake to OnDestroy, so it stays in place while the component is disabled.
 */
using Mimenia.SDK.GUI;
using UnityEngine;
public class CameraForPortrait : MonoBehaviour
{
    [Header("Zoom for portrait")]
    [Tooltip("Максимальный и минимальный зумы для портретного режима")]
    [SerializeField] private float minZoomForPortrait;
    [SerializeField] private float maxZoomForPortrait;

    [Tooltip("зум при входе в производственные здания")]
    [SerializeField] private float ZoomClosePortrait;

    [Tooltip("Максимальный и минимальный зумы для Landscape режима")]
    [Header("Zoom for landscape")] [SerializeField] private float minZoomForLandscape;
    [SerializeField] private float maxZoomForLandscape;

    [Tooltip("зум при входе в производственные здания")] [SerializeField]
    private float ZoomCloselandscape;


    private void Awake()
    {
        GUIManager.OnDimentionChangeGlobal += ChangeResolution;
        ChangeResolution();
    }

    private void OnDestroy()
    {
        GUIManager.OnDimentionChangeGlobal -= ChangeResolution;
    }

    private void ChangeResolution()
    {
        // Only the object's own active flag is checked. An inactive object skips the update and
        // keeps its previous zoom until the next event.
        if (!gameObject.activeSelf)
        {
            return;
        }
        GameCamera gameCamera = GetComponent<GameCamera>();
        if (GUIManager.isLandscape)
        {
            gameCamera.SetZoom(minZoomForLandscape, maxZoomForLandscape);
            gameCamera.Zoom(GameCamera.ZoomLevel.Normal);
            gameCamera.SetZoomValues(GameCamera.ZoomLevel.Close, ZoomCloselandscape);
        }
        else
        {
            gameCamera.SetZoom(minZoomForPortrait, maxZoomForPortrait);
            gameCamera.Zoom(GameCamera.ZoomLevel.Normal);
            gameCamera.SetZoomValues(GameCamera.ZoomLevel.Close, ZoomClosePortrait);
        }
    }
}
