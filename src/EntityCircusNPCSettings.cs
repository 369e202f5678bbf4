/*
 * Holds the normal and show walk paths that the circus NPC switches between.
 */
using UnityEngine;

public class EntityCircusNPCSettings : MonoBehaviour
{
    public UnitPathMono NormalPath;
    public UnitPathMono ShowPath;
}
