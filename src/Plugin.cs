/*
 * Destroys its GameObject on Awake unless the inspector's platform bitmask shares at least one bit
 * with the current BundleManager platform.
 */
using UnityEngine;
using Mimenia.SDK.Config;

public class Plugin : MonoBehaviour
{
  [BitMask(typeof(PlatformTypes))]
  [SerializeField]
  private PlatformTypes platforms;

  void Awake()
  {
    int platform = (int)platforms;
    int currentPlatform = (int)BundleManager.platform;
    bool active = (platform & currentPlatform) > 0;

    if (!active) Destroy(gameObject);
  }
}
