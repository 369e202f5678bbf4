using UnityEngine;

/// <summary>
/// A plain behaviour to run coroutines on an object whose own scripts don't (a spawned copy or a
/// temporary object).
/// </summary>
public class MonoBase : MonoBehaviour
{
}
