// Stand-in for UnityEngine.Rigidbody2D, HingeJoint2D, JointMotor2D, Collider2D, CircleCollider2D and
// Collision2D (Unity engine 2D physics): a body's spin is integrated from the game clock, in fixed
// physics steps (a hinge motor drives it, angular drag slows it, the Transform turns with it). Each
// frame (Physics2D.Simulate) the bodies are stepped up to now and, after every step, two colliders of
// different bodies (one may have none) that come to overlap get OnCollisionEnter2D, and ones that part
// OnCollisionExit2D, on their objects and their bodies' objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	[Serializable]
	public struct JointMotor2D
	{
		[SerializeField] float m_MotorSpeed;
		[SerializeField] float m_MaximumMotorTorque;
		// degrees per second
		public float motorSpeed { get => m_MotorSpeed; set => m_MotorSpeed = value; }
	}

	public class Rigidbody2D : Component
	{
		[SerializeField] float m_AngularDrag = 0.05f;
		[SerializeField] float m_AngularVelocity;
		[NonSerialized] double m_SteppedTo = -1;

		// degrees per second
		public float angularVelocity { get { Step(); return m_AngularVelocity; } set { Step(); m_AngularVelocity = value; } }

		public void MoveRotation(float angle) { Step(); SetAngle(angle); }

		void SetAngle(float angle)
		{
			Vector3 e = transform.eulerAngles;
			transform.rotation = Quaternion.Euler(e.x, e.y, angle);
		}

		// brings the body up to the current game time
		internal void Step() { Step(Time.s_Time); }

		internal void Step(double now)
		{
			if (m_SteppedTo < 0 || now < m_SteppedTo) { m_SteppedTo = now; return; }
			float dt = Time.fixedDeltaTime;
			while (now - m_SteppedTo >= dt)
			{
				m_SteppedTo += dt;
				HingeJoint2D motor = null;
				foreach (HingeJoint2D j in GetComponents<HingeJoint2D>())
					if (j.isActiveAndEnabled && j.useMotor) { motor = j; break; }
				if (motor != null) m_AngularVelocity = motor.motor.motorSpeed;
				else m_AngularVelocity *= 1f / (1f + dt * m_AngularDrag);
				if (m_AngularVelocity != 0f) SetAngle(transform.eulerAngles.z + m_AngularVelocity * dt);
			}
		}
	}

	// drives the Rigidbody2D on its own object
	public class HingeJoint2D : Behaviour
	{
		[SerializeField] bool m_UseMotor;
		[SerializeField] JointMotor2D m_Motor;

		// the body is first brought up to now, so a change takes effect from this moment
		public bool useMotor { get => m_UseMotor; set { GetComponent<Rigidbody2D>()?.Step(); m_UseMotor = value; } }
		public JointMotor2D motor { get => m_Motor; set { GetComponent<Rigidbody2D>()?.Step(); m_Motor = value; } }
	}

	// what OnCollisionEnter2D and OnCollisionExit2D receive
	public class Collision2D { }

	// a collider takes the body on its object or its nearest parent's
	public abstract class Collider2D : Behaviour
	{
		[SerializeField] Vector2 m_Offset;

		public Vector2 offset { get => m_Offset; set => m_Offset = value; }
		public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();

		internal abstract bool Overlaps(Collider2D other);
		internal Vector2 Center => transform.TransformPoint(m_Offset);
	}

	public class CircleCollider2D : Collider2D
	{
		[SerializeField] float m_Radius = 0.5f;

		public float radius { get => m_Radius; set => m_Radius = value; }
		internal float WorldRadius { get { Vector3 s = transform.lossyScale; return m_Radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); } }

		internal override bool Overlaps(Collider2D other)
		{
			var c = (CircleCollider2D)other;
			return (Center - c.Center).magnitude < WorldRadius + c.WorldRadius;
		}
	}

	public static class Physics2D
	{
		static readonly HashSet<(Collider2D, Collider2D)> s_Contacts = new HashSet<(Collider2D, Collider2D)>();
		static double s_SteppedTo;

		// one frame of 2D physics, run by the frame loop before Update; contacts of a collider that is
		// gone or inactive end without a message
		internal static void Simulate()
		{
			double now = Time.s_Time;
			if (now < s_SteppedTo) { s_SteppedTo = 0; s_Contacts.Clear(); }
			var colliders = Object.FindObjectsOfType<Collider2D>().Where(c => c.isActiveAndEnabled).ToList();
			s_Contacts.RemoveWhere(p => !colliders.Contains(p.Item1) || !colliders.Contains(p.Item2));
			var bodies = colliders.Select(c => c.attachedRigidbody).Where(b => b != null).Distinct().ToList();
			for (double t = s_SteppedTo + Time.fixedDeltaTime; t <= now + Engine.Eps; t += Time.fixedDeltaTime)
			{
				foreach (var b in bodies) b.Step(t);
				for (int i = 0; i < colliders.Count; i++)
					for (int j = i + 1; j < colliders.Count; j++)
						Contact(colliders[i], colliders[j]);
				s_SteppedTo = t;
			}
		}

		static void Contact(Collider2D a, Collider2D b)
		{
			Rigidbody2D ba = a.attachedRigidbody, bb = b.attachedRigidbody;
			if (ba == bb) return;
			bool touching = a.Overlaps(b);
			if (touching == s_Contacts.Contains((a, b))) return;
			if (touching) s_Contacts.Add((a, b)); else s_Contacts.Remove((a, b));
			string message = touching ? "OnCollisionEnter2D" : "OnCollisionExit2D";
			var receivers = new[] { a.gameObject, b.gameObject, ba?.gameObject, bb?.gameObject }.Where(g => g != null).Distinct();
			foreach (var go in receivers.ToList())
				go.SendMessage(message, new Collision2D(), SendMessageOptions.DontRequireReceiver);
		}
	}
}
