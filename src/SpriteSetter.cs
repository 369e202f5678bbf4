using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows a sprite on a view (a tourist's wish over its head): Set puts it in the sprite renderers
/// and images it names, and shows them while there is a sprite.
/// </summary>
public class SpriteSetter : MonoBehaviour
{
    [SerializeField] private SpriteRenderer[] renderers = new SpriteRenderer[0];
    [SerializeField] private Image[] images = new Image[0];

    /// <summary>
    /// The sprite shown; null while none is.
    /// </summary>
    public Sprite Current { get; private set; }

    public void Set(Sprite _sprite)
    {
        Current = _sprite;
        foreach (SpriteRenderer spriteRenderer in renderers)
        {
            if (spriteRenderer == null)
                continue;
            spriteRenderer.sprite = _sprite;
            spriteRenderer.gameObject.SetActive(_sprite != null);
        }

        foreach (Image image in images)
        {
            if (image == null)
                continue;
            image.sprite = _sprite;
            image.gameObject.SetActive(_sprite != null);
        }
    }
}
