/*
 * Writes one of two fixed counter texts into the storageCount label, one on init and one on
 * increment.
 */
using UnityEngine;
using UnityEngine.UI;

public class SnowSwipeAnimManager : MonoBehaviour
{
    [SerializeField] private Text storageCount;
    public void InitCount()
    {
        storageCount.text = "44/80";
    }

    public void IncrementCount()
    {
        storageCount.text = "45/80";
    }
}
