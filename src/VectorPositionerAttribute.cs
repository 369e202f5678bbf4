using System;
using UnityEngine;

/// <summary>
/// Marks a Vector3 field as a position on the map, that the editor lets place with a handle.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class VectorPositionerAttribute : PropertyAttribute
{
}
