using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using UnityEngine;

/// <summary>
/// A walker of the town (citizens, tourists). Move takes a world point and walks there along the
/// route the A* seeker finds on the navigation grid, so it goes round buildings; OnStop is raised on
/// arrival, or when no route is found. With MoveAroundWithNavigator the wandering of MoveAround and
/// MoveAroundGlobal is routed the same way. Without a navigation grid it walks straight.
/// </summary>
public class TownUnit : Unit
{
	/// <summary>Arrival distance at each route point, squared.</summary>
	private const float Reach = 0.0025f;

	public bool MoveAroundWithNavigator;

	private Coroutine navRoutine;

	/// <summary>
	/// Like Unit.Move, but _point is a world point reached along a found route. Returns true, as
	/// Unit.Move does: a failed search is reported through OnStop.
	/// </summary>
	public override bool Move(Vector3 _point)
	{
		if (AstarPath.active == null)
		{
			return base.Move(ToLocal(_point));
		}
		StopWalking();
		IsMoving = true;
		if (gameObject.activeInHierarchy)
		{
			navRoutine = StartCoroutine(Navigate(_point));
		}
		return true;
	}

	public override void MoveAround(Vector3 _center, Vector2 _area)
	{
		if (!MoveAroundWithNavigator || AstarPath.active == null)
		{
			base.MoveAround(_center, _area);
			return;
		}
		StopWalking();
		if (gameObject.activeInHierarchy)
		{
			navRoutine = StartCoroutine(Wander(Trans.parent != null ? Trans.parent.TransformPoint(_center) : _center, _area));
		}
	}

	public override void MoveAroundGlobal(Vector3 _center, Vector2 _area)
	{
		if (!MoveAroundWithNavigator || AstarPath.active == null)
		{
			base.MoveAroundGlobal(_center, _area);
			return;
		}
		StopWalking();
		if (gameObject.activeInHierarchy)
		{
			navRoutine = StartCoroutine(Wander(_center, _area));
		}
	}

	public override void StopWalking()
	{
		if (navRoutine != null)
		{
			Coroutine routine = navRoutine;
			navRoutine = null;
			IsMoving = false;
			StopCoroutine(routine);
			MoveStop();
		}
		base.StopWalking();
	}

	/// <summary>
	/// Stops where it is, also when a route is still being searched.
	/// </summary>
	public void Stop()
	{
		StopWalking();
		IsMoving = false;
	}

	private IEnumerator Navigate(Vector3 _target)
	{
		IEnumerator route = Route(_target);
		while (route.MoveNext())
		{
			yield return route.Current;
		}
		navRoutine = null;
		IsMoving = false;
		MoveStop();
	}

	/// <summary>
	/// Walks to random points inside _area (x by z) around the world point _center, waiting
	/// WaitMin..WaitMax between them, until stopped.
	/// </summary>
	private IEnumerator Wander(Vector3 _center, Vector2 _area)
	{
		while (true)
		{
			Vector3 destination = _center + new Vector3(
				Random.Range(-_area.x * 0.5f, _area.x * 0.5f), 0f,
				Random.Range(-_area.y * 0.5f, _area.y * 0.5f));

			IsMoving = true;
			IEnumerator route = Route(destination);
			while (route.MoveNext())
			{
				yield return route.Current;
			}
			IsMoving = false;
			MoveStop();

			yield return new WaitForSeconds(Random.Range(WaitMin, WaitMax));
			while (IsPaused)
			{
				yield return null;
			}
		}
	}

	/// <summary>
	/// Finds the route to _target and walks it, ending exactly on _target. Nothing is walked when no
	/// route is found.
	/// </summary>
	private IEnumerator Route(Vector3 _target)
	{
		Seeker seeker = GetComponent<Seeker>() ?? gameObject.AddComponent<Seeker>();
		Pathfinding.Path found = null;
		seeker.StartPath(Trans.position, _target, p => found = p);
		while (found == null)
		{
			yield return null;
		}
		if (found.error || found.vectorPath.Count == 0)
		{
			yield break;
		}

		var points = new List<Vector3>(found.vectorPath);
		points.Add(_target);
		float speed = GetSpeed();

		MoveStart(ToLocal(points[points.Count - 1]));
		foreach (Vector3 point in points)
		{
			Vector3 destination = ToLocal(point.SetY(Trans.position.y));
			while ((Trans.localPosition - destination).sqrMagnitude > Reach && IsMoving)
			{
				if (!IsPaused)
				{
					MoveStep(Trans, destination, speed);
				}
				yield return null;
			}
			if (!IsMoving)
			{
				yield break;
			}
		}
	}

	private Vector3 ToLocal(Vector3 _world)
	{
		return Trans.parent != null ? Trans.parent.InverseTransformPoint(_world) : _world;
	}
}
