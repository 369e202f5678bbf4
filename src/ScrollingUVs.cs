/*
 * Scrolls one material's texture offset while the renderer is visible, by uvAnimationRate per
 * second.
 */
using UnityEngine;
using System.Collections;

public class ScrollingUVs : MonoBehaviour
{
  public Vector2 uvAnimationRate = new Vector2(1.0f, 0.0f);
  public string textureName = "_MainTex";

  public int materialIndex = 0;

  Vector2 uvOffset = Vector2.zero;
  Renderer renderer;

  void Awake()
  {
    renderer = GetComponent<Renderer>();
  }

  void OnBecameVisible()
  {
    // The coroutine is stopped before it is started, so repeated visibility callbacks never leave
    // two loops adding to the offset. It is started by name so the by-name StopCoroutine calls can
    // find it.
    StopCoroutine("UpdateRoutine");
    StartCoroutine("UpdateRoutine");
  }

  void OnBecameInvisible()
  {
    StopCoroutine("UpdateRoutine");
  }

  IEnumerator UpdateRoutine()
  {
    for (; ; )
    {
      yield return new WaitForEndOfFrame();
      uvOffset += (uvAnimationRate * Time.deltaTime);
      // Wrapping by 2 keeps each component of the offset between -1 and 1. Example: x reaching
      // 1.02 becomes -0.98.
      if (uvOffset.x > 1)
        uvOffset.x -= 2;
      if (uvOffset.y > 1)
        uvOffset.y -= 2;
      renderer.materials[materialIndex].SetTextureOffset(textureName, uvOffset);
    }
  }

}
