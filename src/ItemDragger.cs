/*
 * Shows an item's icon following the pointer during a drag. Init places it at the cursor, builds a
 * single Item for the id and starts OnDrag. OnDrag brings the icon to the front and moves it under
 * the cursor every frame until mouse button 0 is released. OnPointerUp then hides it and passes
 * the event data to OnDragEnd, once per drag.
 */
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemDragger : MonoBehaviour
{
    #region CACHE

    public Item Item { get; set; }
    public System.Action<PointerEventData> OnDragEnd; 
    protected Canvas myCanvas;

    public bool IsDrag { get; set; }
    #endregion
    #region SYSTEM
    protected void Awake()
    {
        // The main interface's canvas must already exist when this object wakes.
        myCanvas = UIMainInterface.MainInterface.myCanvas;
    }
    #endregion

    public void Init(int itemId, PointerEventData pointerEventData)
    {

        gameObject.SetActive(true);



        Vector3 pos;
        RectTransformUtility.ScreenPointToWorldPointInRectangle(myCanvas.transform as RectTransform, Input.mousePosition,
            myCanvas.worldCamera, out pos);
        transform.position = pos;

        Item = new Item(itemId, 1);
        Image tempIcon = gameObject.GetComponent<Image>();
        tempIcon.sprite = this.Item.Data.icon;
        tempIcon.transform.localScale = Vector3.one;
        // IsDrag keeps the loop in OnDrag running until OnPointerUp clears it.
        IsDrag = true;
        StartCoroutine(OnDrag(pointerEventData));

    }


    public virtual IEnumerator OnDrag(PointerEventData eventData)
    {
        while (IsDrag)
        {
            yield return null;

            transform.SetAsLastSibling();

            Vector2 pos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(myCanvas.transform as RectTransform, Input.mousePosition,
                myCanvas.worldCamera, out pos);
            transform.position = myCanvas.transform.TransformPoint(pos);

            // The drag ends once the left mouse button is no longer held; this is checked after
            // each move.
            if (!Input.GetMouseButton(0))
            {
                OnPointerUp(eventData);
            }
        }
        yield break;
    }

    public void OnPointerUp(PointerEventData eventData)

    {
        // The IsDrag check keeps OnDragEnd from firing a second time if this method is called
        // again.
        if (IsDrag)
        {
            IsDrag = false;
            gameObject.SetActive(false);
            OnDragEnd.Execute(eventData);
        }


    }


}
