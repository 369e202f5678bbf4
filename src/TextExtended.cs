/*
 * Text subclass that adds no members.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextExtended : Text
{
}
