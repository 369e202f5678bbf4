using System;
using UnityEngine;

public class BitMaskAttribute : PropertyAttribute
{
  public System.Type propType;
  public BitMaskAttribute(System.Type aType) { propType = aType; }
}
#if UNITY_EDITOR
[UnityEditor.CustomPropertyDrawer(typeof(BitMaskAttribute))]
public class EnumBitMaskPropertyDrawer : UnityEditor.PropertyDrawer
{
  public override void OnGUI(Rect position,
      UnityEditor.SerializedProperty property,
      GUIContent label)
  {
    UnityEditor.EditorGUI.BeginChangeCheck();
    int newValue = UnityEditor.EditorGUI.MaskField(position, label, property.intValue, property.enumNames);
    if (UnityEditor.EditorGUI.EndChangeCheck() && newValue != property.intValue)
    {
      foreach (string s in Enum.GetNames(((BitMaskAttribute)attribute).propType))
      {
        for (int i = 0; i < property.enumNames.Length; i++)
        {
          if (property.enumNames[i] == s && (newValue & (1 << i)) != 0)
          {
            Debug.Log(property.enumNames[i]);
            newValue = newValue | (1 << i);
            break;
          }
        }
      }
      property.intValue = newValue;
    }
  }
}
#endif
