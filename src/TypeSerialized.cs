/*
 * Lets Unity serialize a System.Type by storing its assembly-qualified name and resolving it after
 * loading. Implicit conversions make it usable in place of a Type, and equality compares the
 * wrapped types.
 */
using System;
using UnityEngine;

[Serializable]
public class TypeSerialized : ISerializationCallbackReceiver {
	[SerializeField]
	private string typeName;
	private Type type = null;

	private TypeSerialized(Type _type) {
		type = _type;
	}

	public Type Type {
		get { return type; }
	}

	public static implicit operator Type(TypeSerialized d) {
		return GetType(d);
	}

	public static implicit operator TypeSerialized(Type d) {
		return new TypeSerialized(d);
	}

    public override bool Equals(object obj) {
        // A wrapper that holds no type is equal to null.
        if (type == null && obj == null)
            return true;
        TypeSerialized other = obj as TypeSerialized;
        if (other != null)
            return this == other;
        return false;
    }

	public override int GetHashCode() {
		Type type = GetType(this);
		return type != null ? type.GetHashCode() : -1;
	}

	public static Type GetType(TypeSerialized _type) {
		return !ReferenceEquals(_type, null) ? _type.type : null;
	}

	public static bool operator ==(TypeSerialized f1, TypeSerialized f2) {
		if (ReferenceEquals(f1, f2)) {
			return true;
		}
		return GetType(f1) == GetType(f2);
	}

	public static bool operator !=(TypeSerialized f1, TypeSerialized f2) {
		return !(f1 == f2);
	}

	public override string ToString() {
		return Type != null ? Type.Name : string.Empty;
	}

	public virtual void OnAfterDeserialize() {
		// Type.GetType returns null when the name no longer resolves, so the wrapper then holds no
		// type.
		type = typeName != null ? Type.GetType(typeName) : null;
	}

	public virtual void OnBeforeSerialize() {
		// A name is only written while the field is empty; once stored, it is never overwritten
		// here.
		if (typeName == null && type != null)
			typeName = type.AssemblyQualifiedName;
	}
}

/// <summary>
/// Property attribute that carries a base type and a flag for whether that base type itself is
/// included.
/// </summary>
public class TypeSerialisedFilterAttribute : UnityEngine.PropertyAttribute {
	public readonly Type FilterType;
	public readonly bool IncludeBase;

	public TypeSerialisedFilterAttribute(Type _baseType, bool _includeBase = false) {
		FilterType = _baseType;
		IncludeBase = _includeBase;
	}
}
