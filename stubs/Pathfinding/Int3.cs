// Stands in for A* Pathfinding's Int3: an integer point in millimetres (world units × 1000), the
// form node positions are stored in.
using UnityEngine;

namespace Pathfinding
{
	public struct Int3
	{
		public const float FloatPrecision = 1000f;
		public const float PrecisionFactor = 0.001f;

		public int x;
		public int y;
		public int z;

		public Int3(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static explicit operator Int3(Vector3 v)
		{
			return new Int3(Mathf.RoundToInt(v.x * FloatPrecision), Mathf.RoundToInt(v.y * FloatPrecision), Mathf.RoundToInt(v.z * FloatPrecision));
		}

		public static explicit operator Vector3(Int3 i)
		{
			return new Vector3(i.x * PrecisionFactor, i.y * PrecisionFactor, i.z * PrecisionFactor);
		}

		public static bool operator ==(Int3 a, Int3 b)
		{
			return a.x == b.x && a.y == b.y && a.z == b.z;
		}

		public static bool operator !=(Int3 a, Int3 b)
		{
			return !(a == b);
		}

		public override bool Equals(object o)
		{
			return o is Int3 && this == (Int3)o;
		}

		public override int GetHashCode()
		{
			return x * 73856093 ^ y * 19349663 ^ z * 83492791;
		}

		public override string ToString()
		{
			return "( " + x + ", " + y + ", " + z + ")";
		}
	}
}
