/*
 * Shows a single highlight sprite under a map object or an arbitrary area, fading it in and out
 * with a TweenAlpha. A new show first fades out any visible highlight. It waits until the sprite
 * is deactivated by the reverse tween's finish callback, then sizes, places and fades in the
 * sprite. The last Awake instance is exposed as the static instance.
 */
using Mimenia.SDK.Items;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class SelectionHighlight : MonoBehaviour
{

  private delegate void EventHandler();

  public static SelectionHighlight instance;
  public Vector2 Scale = new Vector2(1.0f, 1.0f);
  public Vector3 Offset = new Vector3(0.15f, 0.10f, 0.15f);
  public float Padding = 0.1f;


  [SerializeField]
  private Transform highlight;

  [SerializeField]
  private SpriteRenderer sprite;

  [SerializeField]
  private TweenAlpha alphaTweener;

  private List<EventDelegate> onFinishedDelegate;

  void Awake()
  {
    instance = this;
    sprite.gameObject.SetActive(false);
    // Built once and handed to the tweener only while hiding, so that the sprite is deactivated at
    // the end of a fade-out but not at the end of a fade-in.
    onFinishedDelegate = new List<EventDelegate>() { new EventDelegate(() => { sprite.gameObject.SetActive(false); }) };
  }

  void OnDestroy()
  {
    instance = null;
  }

  private void Start()
  {
    alphaTweener.duration = 0.2f;
  }

  public void ShowHighlight(MapObject mapObject, bool _doFollow = false)
  {
    // Stopping all coroutines also ends any earlier follow loop or pending show before the new one
    // starts.
    StopAllCoroutines();
    StartCoroutine(ShowRoutine(() =>
    {
      if (!mapObject) return;
      sprite.gameObject.SetActive(true);
      alphaTweener.onFinished = null;
      alphaTweener.PlayForward();

      // Map width and depth (x and z) become the sprite's width and height. Example: a 3×2 object
      // with Scale 1 and Padding 0.1 gives a 3.1×2.1 sprite.
      sprite.size = new Vector2(mapObject.MapSize.x * Scale.x + Padding, mapObject.MapSize.z * Scale.y + Padding);
      if (!_doFollow)
      {
        highlight.position = mapObject.transform.position + Offset;
      }
      else
      {
        StartCoroutine(doFollow(mapObject));
      }
    }));
  }

  /// <summary>
  /// Keeps the highlight on the object every frame until the reference becomes null or
  /// ShowHighlight or StopAllCoroutines ends it.
  /// </summary>
  IEnumerator doFollow(MapObject _mapObject)
  {
    while (_mapObject != null)
    {
      highlight.position = _mapObject.transform.position + Offset;
      yield return null;
    }
  }

  public void ShowHighlight(Vector3 position, Vector2 size)
  {
    StopAllCoroutines();
    StartCoroutine(ShowRoutine(() =>
    {
      sprite.gameObject.SetActive(true);
      alphaTweener.onFinished = null;
      alphaTweener.PlayForward();

      sprite.size = new Vector2(size.x * Scale.x + Padding, size.y * Scale.y + Padding);
      highlight.position = position + Offset;
    }));
  }

  IEnumerator ShowRoutine(EventHandler onShow)
  {
    if (sprite.gameObject.activeInHierarchy)
    {
      Hide();
    }

    // Relies on the onFinishedDelegate set by Hide to deactivate the sprite. The extra frame
    // afterwards lets the tween finish its callback before onShow clears onFinished.
    while (sprite.gameObject.activeInHierarchy)
    {
      yield return null;
    }
    yield return null;
    onShow();
  }

  public void Hide()
  {
    // A hidden sprite is not faded again, so the deactivating callback is only attached while
    // something is visible.
    if (!sprite.gameObject.activeInHierarchy) return;
    alphaTweener.onFinished = onFinishedDelegate;
    alphaTweener.PlayReverse();
  }
}
