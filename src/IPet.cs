/*
 * Holds a sprite and a display name that are set in the Unity inspector.
 */
using UnityEngine;

public class IPet : MonoBehaviour
{
    [SerializeField] public Sprite Image;
    [SerializeField] public string Name;
}
