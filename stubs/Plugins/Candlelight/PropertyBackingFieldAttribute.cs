// Stand-in for Candlelight's Property Backing Field asset: the attribute, and the inspector's way of
// setting such a field, which goes through the named property so that its setter runs.
using System;
using System.Reflection;
using UnityEngine;

namespace Candlelight {
    public sealed class PropertyBackingFieldAttribute : PropertyAttribute {
        public string PropertyName { get; private set; }

        public PropertyBackingFieldAttribute(string propertyName) { PropertyName = propertyName; }

        /// <summary>What the inspector does when a value is entered in the field: the property's setter takes it.</summary>
        public static void SetInInspector(UnityEngine.Object target, string fieldName, object value) {
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var field = target.GetType().GetField(fieldName, all);
            var attribute = field.GetCustomAttribute<PropertyBackingFieldAttribute>();
            if (attribute != null) target.GetType().GetProperty(attribute.PropertyName, all).SetValue(target, value);
            else field.SetValue(target, value);
            UnityEngine.StandIn.Engine.Validate(target);
        }
    }
}
