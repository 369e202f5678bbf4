using System;
using UnityEngine;

/// <summary>
/// An animation name kept with its animator hash; set from a string, read as the name or the hash.
/// </summary>
[Serializable]
public struct StringHashed
{
    [SerializeField] private string value;

    public StringHashed(string _value)
    {
        value = _value;
    }

    public string Value
    {
        get { return value; }
    }

    public int Hash
    {
        get { return Animator.StringToHash(value); }
    }

    public bool IsDefined
    {
        get { return !string.IsNullOrEmpty(value); }
    }

    public static implicit operator StringHashed(string _value)
    {
        return new StringHashed(_value);
    }

    public static implicit operator string(StringHashed _value)
    {
        return _value.value;
    }
}
