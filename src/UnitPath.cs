/*
 * Describes a walking route as BoxCollider areas joined by serialized transitions, and picks the
 * next area for a walker. GetNext starts from the first transition's From area, then chooses
 * randomly among the areas reachable from the current one. The transition type decides direction:
 * Normal goes both ways, MoveAlong goes both ways but not straight back to the previous area, and
 * OneWay goes only from From to To. Each returned NodeData carries that transition's wait range.
 * UnitPathMono holds a path on a component and draws it as coloured lines when selected.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

public class UnitPathMono : MonoBehaviour
{
	public UnitPath Path = new UnitPath();
	
	void OnDrawGizmosSelected()
	{
		Path.DrawGizmos();
	}
}

[Serializable]
public class UnitPath
{
	private enum TransitionType 
	{
		Normal,
		MoveAlong,
		OneWay,
	}


	public struct NodeData
	{
		public BoxCollider Point;
		public float WaitMin;
		public float WaitMax;

		public NodeData(BoxCollider _point, float _waitMin, float _waitMax)
		{
			Point = _point;
			WaitMax = _waitMax;
			WaitMin = _waitMin;
		}

		public Vector3 GetRandomPoint( Transform _target = null )
		{
			return Point.GetRandomPoint(false, true, _target);
		}
	}
	
	[Serializable]
	private class Transition
	{
		public TransitionType Type;
		public BoxCollider From;
		public BoxCollider To;
		public float WaitMin = 2f;
		public float WaitMax = 4.5f;
	}
	
	[SerializeField]
	private List<Transition> WalkPath = new List<Transition>();
	
	private List<NodeData> GetConnections([NotNull] BoxCollider _currentNode, [CanBeNull] BoxCollider _previousNode )
	{
		List<NodeData> lst = new List<NodeData>();
		
		foreach (Transition tr in WalkPath )
		{
			switch( tr.Type )
			{
				case TransitionType.Normal:
					if( tr.From == _currentNode )
					{
						lst.AddOnce( new NodeData(tr.To, tr.WaitMin, tr.WaitMax) );
					}
				
					if( tr.To == _currentNode )
					{
						lst.AddOnce( new NodeData(tr.From, tr.WaitMin, tr.WaitMax));
					}
					break;
				case TransitionType.MoveAlong:
					// Example: for areas A-B-C joined by MoveAlong transitions, arriving at B from
					// A offers only C.
					if( tr.From == _currentNode && tr.To != _previousNode )
					{
						lst.AddOnce(new NodeData(tr.To, tr.WaitMin, tr.WaitMax));
					}
				
					if( tr.To == _currentNode && tr.From != _previousNode )
					{
						lst.AddOnce(new NodeData(tr.From, tr.WaitMin, tr.WaitMax));
					}
					break;
				// Covers OneWay and any other type.
				default:
					if( tr.From == _currentNode )
					{
						lst.AddOnce(new NodeData(tr.To, tr.WaitMin, tr.WaitMax));
					}
					break;
			}
		}
		
		return lst;
	}
	

	public NodeData GetNext([CanBeNull] BoxCollider _currentNode, [CanBeNull] BoxCollider _previousNode )
	{
		if (_currentNode == null)
		{
			Transition tr = WalkPath.First();

			// With no transitions, this returns a default NodeData whose Point is null.
			return tr != null ? new NodeData(tr.From, tr.WaitMin, tr.WaitMax) : default(NodeData);
		}
		
		List<NodeData> lst = GetConnections(_currentNode, _previousNode);
		
		return lst.GetRandom();
	}

	public NodeData GetRandom()
	{
		Transition tr = WalkPath.GetRandom();

		if (tr == null)
		{
			return default(NodeData);
		}

		// Range(0,2) on ints returns 0 or 1, giving an even pick between the two ends.
		return new NodeData(UnityEngine.Random.Range(0,2) == 0? tr.From: tr.To, tr.WaitMin, tr.WaitMax);
	}
	
	public BoxCollider GetFirst()
	{
		if( WalkPath.Count == 0 )
		{
			return null;
		}
		
		return WalkPath[0].From;
	}
	
	public List<BoxCollider> GetAll()
	{
		// Capacity assumes two ends per transition; an end shared between transitions is added
		// once.
		List<BoxCollider> res = new List<BoxCollider>(WalkPath.Count * 2);
		
		foreach( Transition tr in WalkPath)
		{
			res.AddOnce( tr.From );
			res.AddOnce( tr.To );
		}
		
		return res;
	}


	public BoxCollider GetNearest(Vector3 _position)
	{
		// Measures full 3D distance to each end's GetPoint. Because the test is strict, the
		// earlier end wins on ties.
		float minDist = float.MaxValue;
		BoxCollider result = null;
		
		foreach( Transition tr in WalkPath)
		{
			float d;

			if (tr.From != null)
			{
				d = (tr.From.GetPoint() - _position).magnitude;
				
				if (d < minDist)
				{
					minDist = d;
					result = tr.From;
				}
				
			}

			d = (tr.To.GetPoint() - _position).magnitude;
			
			if (d < minDist)
			{
				minDist = d;
				result = tr.To;
			}
			
		}
		return result;
	}

	/// <summary>
	/// Returns the first end, in WalkPath order, whose box contains the position on X and Z; height
	/// is ignored.
	/// </summary>
	public BoxCollider GetOverlapping(Vector3 _position)
	{
		foreach( Transition tr in WalkPath)
		{
			if ( IsInside(tr.From.GetPoint(), tr.From.size, _position) )
			{
				return tr.From;
			}

			if ( IsInside(tr.To.GetPoint(), tr.To.size, _position) )
			{
				return tr.To;
			}
		}
		return null;
	}

	private bool IsInside(Vector3 _boxPos, Vector3 _boxSize, Vector3 _position)
	{
		// Edges count as inside: a box at x 0 with size 2 accepts x 1 but not x 1.01.
		if (Mathf.Abs(_boxPos.x - _position.x) > _boxSize.x * 0.5f)
		{
			return false;
		}
		
		if (Mathf.Abs(_boxPos.z - _position.z) > _boxSize.z * 0.5f)
		{
			return false;
		}

		return true;
	}
	
	public bool IsEmtpy()
	{
		return (WalkPath.Count == 0);
	}
	
	public void DrawGizmos()
	{
		foreach( Transition tr in WalkPath)
		{
			switch( tr.Type )
			{
				case TransitionType.Normal: Gizmos.color = Color.blue; break;
				case TransitionType.MoveAlong: Gizmos.color = Color.yellow; break;
				case TransitionType.OneWay: Gizmos.color = Color.red; break;
			}

			// A transition with a missing end sets a colour but draws nothing.
			if (tr.From != null && tr.To != null)
			{
				Gizmos.DrawLine(tr.From.GetPoint(), tr.To.GetPoint());
			}

		}
		Gizmos.color = Color.white;
	}
}
