using System.Collections;
using Mimenia.SDK.Tools;
using UnityEngine;

/// <summary>
/// A vehicle that carries a building's deliveries along its route (path: from its place away, the
/// first node, to its place at the building, the last). Sent, it leaves along the route backwards
/// (IsGoingBack) and waits away until summoned; summoned, it comes along the route and is available
/// again once it has returned. ReturnTime is when it is due back (-1 when it is not away).
/// </summary>
public class Vehicle : MonoBehaviour
{
	public delegate void EventHandler();

	/// <summary>
	/// A route to follow: the points of a curve through its nodes (with a control point before the
	/// first and after the last, as iTween.Interp reads them), the rotation at each point and the
	/// length through the nodes.
	/// </summary>
	public class PathData
	{
		public readonly Vector3[] Path;

		public readonly Quaternion[] Rotation;

		public readonly float Length;

		/// <summary>
		/// The route through the nodes' positions, with their rotations.
		/// </summary>
		public PathData(Transform[] _nodes)
		{
			var points = new Vector3[_nodes.Length];
			var rotations = new Quaternion[_nodes.Length];
			for (var i = 0; i < _nodes.Length; i++)
			{
				points[i] = _nodes[i].position;
				rotations[i] = _nodes[i].rotation;
			}
			Prepare(points, rotations, out Path, out Rotation, out Length);
		}

		/// <summary>
		/// The route through the points; with _orient each point looks to the next one (the last
		/// keeps the look of the one before), else all keep no rotation.
		/// </summary>
		public PathData(Vector3[] _points, bool _orient)
		{
			var rotations = new Quaternion[_points.Length];
			for (var i = 0; i < _points.Length; i++)
			{
				rotations[i] = Quaternion.identity;
				if (!_orient)
					continue;
				var look = i + 1 < _points.Length ? _points[i + 1] - _points[i] : i > 0 ? _points[i] - _points[i - 1] : Vector3.zero;
				look.y = 0;
				if (look.sqrMagnitude > 0.000001f)
					rotations[i] = Quaternion.LookRotation(look, Vector3.up);
				else if (i > 0)
					rotations[i] = rotations[i - 1];
			}
			Prepare(_points, rotations, out Path, out Rotation, out Length);
		}

		private PathData(Vector3[] _path, Quaternion[] _rotation, float _length)
		{
			Path = _path;
			Rotation = _rotation;
			Length = _length;
		}

		/// <summary>
		/// The first node's position (the start of the route).
		/// </summary>
		public Vector3 Start
		{
			get { return Path[1]; }
		}

		/// <summary>
		/// The last node's position (the end of the route).
		/// </summary>
		public Vector3 End
		{
			get { return Path[Path.Length - 2]; }
		}

		/// <summary>
		/// The same route from its end to its start, each rotation turned about.
		/// </summary>
		public PathData Reversed()
		{
			var path = (Vector3[]) Path.Clone();
			var rotation = (Quaternion[]) Rotation.Clone();
			System.Array.Reverse(path);
			System.Array.Reverse(rotation);
			for (var i = rotation.Length - 1; i >= 0; i--)
				rotation[i] = rotation[i] * Quaternion.Euler(0, 180, 0);
			return new PathData(path, rotation, Length);
		}

		/// <summary>
		/// Adds the control points (as iTween.PreparePath does; a single point counts twice) and
		/// sums the length between the points.
		/// </summary>
		private static void Prepare(Vector3[] _points, Quaternion[] _rotations, out Vector3[] _path, out Quaternion[] _rotation, out float _length)
		{
			if (_points.Length == 0)
			{
				_points = new[] { Vector3.zero };
				_rotations = new[] { Quaternion.identity };
			}
			if (_points.Length == 1)
			{
				_points = new[] { _points[0], _points[0] };
				_rotations = new[] { _rotations[0], _rotations[0] };
			}
			var n = _points.Length;
			_path = new Vector3[n + 2];
			_rotation = new Quaternion[n + 2];
			_length = 0;
			for (var i = 0; i < n; i++)
			{
				_path[i + 1] = _points[i];
				_rotation[i + 1] = _rotations[i];
				if (i > 0)
					_length += Vector3.Distance(_points[i - 1], _points[i]);
			}
			_path[0] = _path[1] + (_path[1] - _path[2]);
			_path[n + 1] = _path[n] + (_path[n] - _path[n - 1]);
			_rotation[0] = _rotation[1];
			_rotation[n + 1] = _rotation[n];
		}
	}

	/// <summary>
	/// The vehicle came back and is available.
	/// </summary>
	public event EventHandler onReturn;

	/// <summary>
	/// The route between its place away (first node) and its place at the building (last node).
	/// </summary>
	public BezierPath path;

	/// <summary>
	/// The route of its first arrival; its first node is where it first appears.
	/// </summary>
	public BezierPath pathFirst;

	/// <summary>
	/// Its body, which wiggles while it waits and tilts while it moves; the vehicle itself when
	/// none is set.
	/// </summary>
	public Transform body;

	/// <summary>
	/// Units a second along a route.
	/// </summary>
	public float speed = 5f;

	public bool available = true;

	/// <summary>
	/// The handler of the current trip's return, heard once.
	/// </summary>
	protected EventHandler onReturnOnce;

	/// <summary>
	/// The route coming in (path) and going out (path backwards).
	/// </summary>
	protected PathData pathFwd;

	protected PathData pathBack;

	protected Collider collider;

	private Coroutine moving;

	private bool wiggle;

	private bool tilt;

	private float wiggleTime;

	/// <summary>
	/// The clock's time at which it is due back; -1 while it is not away.
	/// </summary>
	public long ReturnTime { get; set; } = -1;

	/// <summary>
	/// It is on its way out (its arrival leaves it away, unavailable).
	/// </summary>
	public bool IsGoingBack { get; protected set; }

	/// <summary>
	/// It follows its current route backwards.
	/// </summary>
	public bool IsPathReversed { get; protected set; }

	/// <summary>
	/// It may be sent.
	/// </summary>
	public virtual bool unlocked
	{
		get { return true; }
	}

	/// <summary>
	/// It is following a route now.
	/// </summary>
	public bool IsMoving
	{
		get { return moving != null; }
	}

	protected virtual void Awake()
	{
		collider = GetComponent<Collider>();
		if (body == null)
			body = transform;
		if (path != null && path.count > 0)
		{
			pathFwd = new PathData(path.nodes);
			pathBack = pathFwd.Reversed();
			if (UseOrientPath())
			{
				pathFwd = new PathData(Inner(pathFwd.Path), true);
				pathBack = new PathData(Inner(pathBack.Path), true);
			}
		}
	}

	/// <summary>
	/// A vehicle at home waits at the end of its route.
	/// </summary>
	protected virtual void Start()
	{
		if (available && !IsMoving && pathFwd != null)
		{
			transform.position = pathFwd.End;
			ToggleWiggle(true);
		}
	}

	protected virtual void Update()
	{
		if (!wiggle && !tilt)
			return;
		wiggleTime += Time.deltaTime;
		// Wiggling bobs the body a little about its place; tilting leans it forward while it moves.
		var angle = (wiggle ? Mathf.Sin(wiggleTime * 2f) * 2f : 0f) + (tilt ? 8f : 0f);
		if (body != transform)
			body.localRotation = Quaternion.Euler(angle, 0, 0);
	}

	/// <summary>
	/// Leaves along its route backwards and waits away until it is summoned (a vehicle with a way
	/// back of its own, as Car3D, comes back by it); _onReturn hears its return once. Without a
	/// route it is away at once. A due time not yet set is the time of the way there and back.
	/// Refused while it is away.
	/// </summary>
	public void Send(EventHandler _onReturn = null)
	{
		if (!available)
			return;
		available = false;
		AddReturnOnce(_onReturn);
		if (ReturnTime < 0)
			ReturnTime = Clocks.time + TimeInWay(pathBack != null ? pathBack.Length : 0f, 2);
		IsGoingBack = true;
		IsPathReversed = true;
		if (pathBack != null)
			Set(pathBack, false);
		else
			PathDone(null);
	}

	/// <summary>
	/// Leaves for _target: a vehicle on a route goes by it whatever the target (Send); Car3D
	/// drives to the target.
	/// </summary>
	public virtual void Send(Vector3 _target, EventHandler _onReturn = null)
	{
		Send(_onReturn);
	}

	/// <summary>
	/// Brings it in along its route after _delay seconds; _onReturn hears its return once.
	/// </summary>
	public void Summon(EventHandler _onReturn = null, float _delay = 0f)
	{
		available = false;
		AddReturnOnce(_onReturn);
		StopMoving();
		moving = StartCoroutine(SummonRoutine(_delay));
	}

	private IEnumerator SummonRoutine(float _delay)
	{
		if (_delay > 0)
			yield return new WaitForSeconds(_delay);
		moving = null;
		IsGoingBack = false;
		IsPathReversed = false;
		if (pathFwd != null)
			Set(pathFwd, false);
		else
			PathDone(null);
	}

	/// <summary>
	/// Its first arrival at its building: it appears at the start of pathFirst and comes along it
	/// (or along its route when it has no first one).
	/// </summary>
	public virtual void PlayFirstAppearance()
	{
		var first = pathFirst != null && pathFirst.count > 0 ? new PathData(pathFirst.nodes) : pathFwd;
		available = false;
		IsGoingBack = false;
		IsPathReversed = false;
		if (first == null)
		{
			PathDone(null);
			return;
		}
		transform.position = first.Start;
		Set(first, false);
	}

	/// <summary>
	/// Follows the route from where it stands (backwards with _reversed), calling PathBegin, the
	/// prepare routine, OnMove each frame and PathDone at its end.
	/// </summary>
	protected void Set(PathData _data, bool _reversed)
	{
		StopMoving();
		if (_reversed)
		{
			IsPathReversed = !IsPathReversed;
			_data = _data.Reversed();
		}
		moving = StartCoroutine(Move(_data));
	}

	private void StopMoving()
	{
		if (moving != null)
			StopCoroutine(moving);
		moving = null;
	}

	private IEnumerator Move(PathData _data)
	{
		PathBegin(_data);
		var prepare = StartPathPrepareRoutine(_data);
		while (prepare.MoveNext())
			yield return prepare.Current;

		var trans = transform;
		var sections = _data.Path.Length - 3;
		var pos = 0f;
		var previous = trans.position;
		var rotation = _data.Rotation[1];
		while (pos < 1f)
		{
			pos = _data.Length > 0 ? Mathf.Min(1f, pos + Time.deltaTime * speed / _data.Length) : 1f;
			var current = Mathf.Min(Mathf.FloorToInt(pos * sections), sections - 1);
			var u = pos * sections - current;
			var point = iTween.Interp(_data.Path, pos);
			rotation = Interp(_data.Rotation[current + 1], _data.Rotation[current + 2], u);
			previous = trans.position;
			trans.position = point;
			if (pos < 1f)
			{
				OnMove(trans, previous, point, rotation);
				yield return null;
			}
		}
		moving = null;
		PathDone(trans, previous, trans.position, rotation);
		PathDone(_data);
	}

	/// <summary>
	/// It sets off: it can't be tapped and no longer wiggles until it stops.
	/// </summary>
	protected virtual void PathBegin(PathData _data)
	{
		available = false;
		ToggleWiggle(false);
		if (collider != null)
			collider.enabled = false;
	}

	/// <summary>
	/// Before it moves off along _data; a frame by default.
	/// </summary>
	protected virtual IEnumerator StartPathPrepareRoutine(PathData _data)
	{
		yield return null;
	}

	/// <summary>
	/// A step along the route: it turns as the route turns there.
	/// </summary>
	protected virtual void OnMove(Transform _trans, Vector3 _positionPrevious, Vector3 _positionCurrent, Quaternion _nodeRotation)
	{
		_trans.rotation = _nodeRotation;
	}

	/// <summary>
	/// The last step of a route.
	/// </summary>
	protected virtual void PathDone(Transform _trans, Vector3 _positionPrevious, Vector3 _positionCurrent, Quaternion _nodeRotation)
	{
		OnMove(_trans, _positionPrevious, _positionCurrent, _nodeRotation);
	}

	/// <summary>
	/// The end of a route: on the way out it stays away, unavailable; coming in it is available,
	/// can be tapped and its return is told.
	/// </summary>
	protected virtual void PathDone(PathData _data)
	{
		available = !IsGoingBack;
		if (!available)
		{
			IsGoingBack = false;
			IsPathReversed = false;
		}
		else
		{
			ToggleWiggle(true);
			OnReturn();
			if (collider != null)
				collider.enabled = true;
		}
	}

	/// <summary>
	/// Tells its return: it is no longer due, onReturn is raised and the trip's own handler is
	/// dropped after it.
	/// </summary>
	protected void OnReturn()
	{
		ReturnTime = -1;
		var once = onReturnOnce;
		onReturnOnce = null;
		if (onReturn != null)
			onReturn();
		if (once != null)
			onReturn -= once;
	}

	/// <summary>
	/// _onReturn becomes the trip's own handler; none keeps the one the trip has.
	/// </summary>
	protected void AddReturnOnce(EventHandler _onReturn)
	{
		if (_onReturn == null)
			return;
		if (onReturnOnce != null)
			onReturn -= onReturnOnce;
		onReturnOnce = _onReturn;
		if (onReturnOnce != null)
			onReturn += onReturnOnce;
	}

	/// <summary>
	/// Whole seconds for _legs ways of _length at its speed.
	/// </summary>
	protected long TimeInWay(float _length, int _legs)
	{
		return speed > 0 ? (long) Mathf.Ceil(_length * _legs / speed) : 0;
	}

	/// <summary>
	/// Routes it follows built from its path look along the way rather than take the nodes'
	/// rotations.
	/// </summary>
	protected virtual bool UseOrientPath()
	{
		return false;
	}

	protected void ToggleWiggle(bool _on)
	{
		wiggle = _on;
		ResetBody();
	}

	protected void ToggleTilt(bool _on)
	{
		tilt = _on;
		ResetBody();
	}

	private void ResetBody()
	{
		if (!wiggle && !tilt && body != null && body != transform)
			body.localRotation = Quaternion.identity;
	}

	/// <summary>
	/// The rotation between _from and _to at _u (0 to 1).
	/// </summary>
	public static Quaternion Interp(Quaternion _from, Quaternion _to, float _u)
	{
		return Quaternion.Slerp(_from, _to, _u);
	}

	private static Vector3[] Inner(Vector3[] _prepared)
	{
		var result = new Vector3[_prepared.Length - 2];
		System.Array.Copy(_prepared, 1, result, 0, result.Length);
		return result;
	}
}
