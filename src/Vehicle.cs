using System.Collections;
using UnityEngine;

/// <summary>
/// A vehicle that carries a building's deliveries: sent, it is away for its trip (tripTime
/// seconds there and back) and is available again once it has returned.
/// </summary>
public class Vehicle : MonoBehaviour
{
	public delegate void EventHandler();

	/// <summary>
	/// The vehicle came back and is available.
	/// </summary>
	public event EventHandler onReturn;

	public float tripTime = 10f;

	public bool available = true;

	private Coroutine trip;

	public void Send(EventHandler _onReturn = null)
	{
		Send(transform.position, _onReturn);
	}

	/// <summary>
	/// Leaves for _target; _onReturn hears its return once.
	/// </summary>
	public virtual void Send(Vector3 _target, EventHandler _onReturn = null)
	{
		available = false;
		Travel(tripTime, _onReturn);
	}

	/// <summary>
	/// Brings the vehicle back at once from a trip.
	/// </summary>
	public void Summon(EventHandler _onReturn = null)
	{
		available = false;
		Travel(0f, _onReturn);
	}

	/// <summary>
	/// Its first arrival at its building.
	/// </summary>
	public void PlayFirstAppearance()
	{
		if (!available)
			Summon();
	}

	private void Travel(float _seconds, EventHandler _onReturn)
	{
		if (trip != null)
			StopCoroutine(trip);
		trip = StartCoroutine(Trip(_seconds, _onReturn));
	}

	private IEnumerator Trip(float _seconds, EventHandler _onReturn)
	{
		if (_seconds > 0)
			yield return new WaitForSeconds(_seconds);
		trip = null;
		available = true;
		if (_onReturn != null)
			_onReturn();
		if (onReturn != null)
			onReturn();
	}
}
