/*
 * Static front for store purchases: Purchase forwards to the registered subclass, or logs an error
 * if none has registered.
 */
using UnityEngine;

public abstract class IAPWrapper : MonoBehaviour
{
	protected static IAPWrapper Instance;
	public abstract void Buy(string pBundle);

	public static void Purchase(string pBundle)
	{
		if (Instance != null) Instance.Buy(pBundle);
		else Debug.LogError("Store not initialized ");
	}
}
