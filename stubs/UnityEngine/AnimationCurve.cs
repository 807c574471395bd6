// Stand-in for UnityEngine.AnimationCurve and Keyframe (Unity engine curves): keys sorted by time,
// cubic Hermite interpolation by the keys' tangents, held at the end values outside the keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		[SerializeField] float m_Time, m_Value, m_InTangent, m_OutTangent;

		public Keyframe(float time, float value) { m_Time = time; m_Value = value; m_InTangent = 0f; m_OutTangent = 0f; }

		public float time { get => m_Time; set => m_Time = value; }
		public float value { get => m_Value; set => m_Value = value; }
		public float inTangent { get => m_InTangent; set => m_InTangent = value; }
		public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
	}

	[Serializable]
	public class AnimationCurve
	{
		[SerializeField] List<Keyframe> m_Curve = new List<Keyframe>();

		// inserted in time order with a smooth tangent: flat at the ends, the neighbours' mean slope
		// inside; -1 when a key already sits at that time
		public int AddKey(float time, float value)
		{
			int i = 0;
			while (i < m_Curve.Count && m_Curve[i].time < time) i++;
			if (i < m_Curve.Count && m_Curve[i].time == time) return -1;
			float t = 0f;
			if (i > 0 && i < m_Curve.Count)
			{
				Keyframe a = m_Curve[i - 1], b = m_Curve[i];
				float dx1 = time - a.time, dx2 = b.time - time;
				float s1 = (value - a.value) / dx1, s2 = (b.value - value) / dx2;
				t = (s1 * dx2 + s2 * dx1) / (dx1 + dx2);
			}
			m_Curve.Insert(i, new Keyframe(time, value) { inTangent = t, outTangent = t });
			return i;
		}

		public float Evaluate(float time)
		{
			int n = m_Curve.Count;
			if (n == 0) return 0f;
			if (n == 1) return m_Curve[0].value;
			float t0 = m_Curve[0].time, t1 = m_Curve[n - 1].time;
			if (time <= t0) return m_Curve[0].value;
			if (time >= t1) return m_Curve[n - 1].value;
			int i = 1;
			while (m_Curve[i].time < time) i++;
			Keyframe a = m_Curve[i - 1], b = m_Curve[i];
			float dt = b.time - a.time;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
		}
	}
}
