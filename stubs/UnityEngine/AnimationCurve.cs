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
		public Keyframe(float time, float value, float inTangent, float outTangent) { m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent; }

		public float time { get => m_Time; set => m_Time = value; }
		public float value { get => m_Value; set => m_Value = value; }
		public float inTangent { get => m_InTangent; set => m_InTangent = value; }
		public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
	}

	[Serializable]
	public class AnimationCurve
	{
		[SerializeField] List<Keyframe> m_Curve = new List<Keyframe>();

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get => m_Curve.ToArray();
			set { m_Curve = new List<Keyframe>(value ?? new Keyframe[0]); m_Curve.Sort((a, b) => a.time.CompareTo(b.time)); }
		}
		public int length => m_Curve.Count;
		public Keyframe this[int index] => m_Curve[index];

		// the new key gets a smooth tangent; -1 when a key already sits at that time
		public int AddKey(float time, float value)
		{
			int i = AddKey(new Keyframe(time, value));
			if (i >= 0) SmoothTangents(i, 0f);
			return i;
		}
		public int AddKey(Keyframe key)
		{
			int i = 0;
			while (i < m_Curve.Count && m_Curve[i].time < key.time) i++;
			if (i < m_Curve.Count && m_Curve[i].time == key.time) return -1;
			m_Curve.Insert(i, key);
			return i;
		}
		public int MoveKey(int index, Keyframe key)
		{
			m_Curve.RemoveAt(index);
			int i = AddKey(key);
			return i >= 0 ? i : index;
		}
		public void RemoveKey(int index) => m_Curve.RemoveAt(index);

		// a flat tangent at the ends, the neighbours' mean slope inside (weight 0)
		public void SmoothTangents(int index, float weight)
		{
			Keyframe k = m_Curve[index];
			float t = 0f;
			if (index > 0 && index < m_Curve.Count - 1)
			{
				Keyframe a = m_Curve[index - 1], b = m_Curve[index + 1];
				float dx1 = k.time - a.time, dx2 = b.time - k.time;
				float s1 = (k.value - a.value) / dx1, s2 = (b.value - k.value) / dx2;
				t = (s1 * dx2 + s2 * dx1) / (dx1 + dx2);
				t *= 1f - weight;
			}
			k.inTangent = k.outTangent = t;
			m_Curve[index] = k;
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

		public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => Linear(timeStart, value, timeEnd, value);
		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float s = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, s), new Keyframe(timeEnd, valueEnd, s, 0f));
		}
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
			=> new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
	}
}
