// Stand-in for UnityEngine.Rigidbody2D, HingeJoint2D, JointMotor2D and Collision2D (Unity engine 2D
// physics): a body's spin is integrated from the game clock when read, in fixed physics steps (a
// hinge motor drives it, angular drag slows it, the Transform turns with it).
using System;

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
		internal void Step()
		{
			double now = Time.time;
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

	// what OnCollisionExit2D receives
	public class Collision2D { }
}
