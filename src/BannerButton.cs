/*
 * Button that shows a loaded banner file's texture and reports clicks on it to BannerRouter.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Mimenia.SDK.BannerRouter;
using Mimenia.SDK.Networking;

public class BannerButton : Button
{
    LoadedFile myFile;
    public RawImage img;
    public void init(LoadedFile pFile)
    {
        myFile = pFile;
        if (img == null)
        {
            img = GetComponent<RawImage>();
            if (img == null)
            {
                // Falls back to the first RawImage among the children, inactive ones included.
                img = GetComponentsInChildren<RawImage>(true)[0];
            }
        }
        
        img.texture = myFile.asTexture;
    }

    /// <summary>
    /// Skips the base handler, so onClick listeners do not fire from pointer clicks; the click goes
    /// only to ClickAction.
    /// </summary>
    public override void OnPointerClick(PointerEventData eventData)
    {
        ClickAction();
    }
    public void ClickAction()
    {
        BannerRouter.click(myFile);
    }
}
