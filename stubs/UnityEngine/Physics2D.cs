// Stand-in for UnityEngine.Rigidbody2D, Joint2D, HingeJoint2D, JointMotor2D, Collider2D and
// Collision2D (Unity engine 2D physics): a body's spin is integrated from the game clock when read
// (a hinge motor drives it, angular drag slows it, the Transform turns with it).
using System;

namespace UnityEngine
{
	public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

	[Serializable]
	public struct JointMotor2D
	{
		[SerializeField] float m_MotorSpeed;
		[SerializeField] float m_MaximumMotorTorque;
		public float motorSpeed { get => m_MotorSpeed; set => m_MotorSpeed = value; }
		public float maxMotorTorque { get => m_MaximumMotorTorque; set => m_MaximumMotorTorque = value; }
	}

	public class Rigidbody2D : Component
	{
		[SerializeField] RigidbodyType2D m_BodyType;
		[SerializeField] float m_AngularDrag = 0.05f;
		[SerializeField] float m_AngularVelocity;
		[NonSerialized] double m_SteppedTo = -1;

		public RigidbodyType2D bodyType { get => m_BodyType; set { Step(); m_BodyType = value; } }
		public bool isKinematic { get => m_BodyType == RigidbodyType2D.Kinematic; set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic; }
		public float angularDrag { get { Step(); return m_AngularDrag; } set { Step(); m_AngularDrag = value; } }
		// degrees per second
		public float angularVelocity { get { Step(); return m_AngularVelocity; } set { Step(); m_AngularVelocity = value; } }
		public float rotation { get { Step(); return transform.eulerAngles.z; } set { Step(); SetAngle(value); } }

		public void MoveRotation(float angle) { Step(); SetAngle(angle); }

		void SetAngle(float angle)
		{
			Vector3 e = transform.eulerAngles;
			transform.rotation = Quaternion.Euler(e.x, e.y, angle);
		}

		// brings the body up to the current game time in fixed physics steps
		internal void Step()
		{
			double now = Time.time;
			if (m_SteppedTo < 0 || now < m_SteppedTo) { m_SteppedTo = now; return; }
			float dt = Time.fixedDeltaTime;
			while (now - m_SteppedTo >= dt)
			{
				m_SteppedTo += dt;
				if (m_BodyType == RigidbodyType2D.Static) { m_AngularVelocity = 0f; continue; }
				HingeJoint2D motor = null;
				foreach (HingeJoint2D j in GetComponents<HingeJoint2D>())
					if (j.isActiveAndEnabled && j.useMotor) { motor = j; break; }
				if (motor != null) m_AngularVelocity = motor.motor.motorSpeed;
				else if (m_BodyType == RigidbodyType2D.Dynamic) m_AngularVelocity *= 1f / (1f + dt * m_AngularDrag);
				if (m_AngularVelocity != 0f) SetAngle(transform.eulerAngles.z + m_AngularVelocity * dt);
			}
		}
	}

	public class Joint2D : Behaviour
	{
		[SerializeField] Rigidbody2D m_ConnectedRigidBody;
		public Rigidbody2D connectedBody { get => m_ConnectedRigidBody; set => m_ConnectedRigidBody = value; }
		public Rigidbody2D attachedRigidbody => GetComponent<Rigidbody2D>();
	}

	public class HingeJoint2D : Joint2D
	{
		[SerializeField] bool m_UseMotor;
		[SerializeField] JointMotor2D m_Motor;

		// changing the motor first brings the body up to now, so the change takes effect from this moment
		public bool useMotor { get => m_UseMotor; set { attachedRigidbody?.Step(); m_UseMotor = value; } }
		public JointMotor2D motor { get => m_Motor; set { attachedRigidbody?.Step(); m_Motor = value; } }
	}

	public class Collider2D : Behaviour
	{
		[SerializeField] bool m_IsTrigger;
		public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
		public Rigidbody2D attachedRigidbody => GetComponentInParent<Rigidbody2D>();
	}

	public class Collision2D
	{
		public Collider2D collider { get; internal set; }
		public Collider2D otherCollider { get; internal set; }
		public Rigidbody2D rigidbody => collider != null ? collider.attachedRigidbody : null;
		public Transform transform => collider != null ? collider.transform : null;
		public GameObject gameObject => collider != null ? collider.gameObject : null;
	}
}
