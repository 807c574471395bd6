// Stand-in for UnityEngine.Random (Unity engine random numbers: float Range inclusive, int Range max-exclusive).
using System;

namespace UnityEngine
{
	public static class Random
	{
		static readonly System.Random rnd = new System.Random();

		// [0, 1] both ends inclusive
		public static float value => (float)(rnd.Next(0, 0x1000001) / (double)0x1000000);

		public static float Range(float min, float max) => min + (max - min) * value;
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			if (min < max) return (int)(min + (long)(rnd.NextDouble() * ((long)max - min)));
			return (int)(min - (long)(rnd.NextDouble() * ((long)min - max)));
		}

		// a uniform point in the unit ball: a uniform direction at radius cbrt(u)
		public static Vector3 insideUnitSphere
		{
			get
			{
				double z = rnd.NextDouble() * 2 - 1, a = rnd.NextDouble() * Math.PI * 2, r = Math.Sqrt(1 - z * z), k = Math.Pow(rnd.NextDouble(), 1.0 / 3.0);
				return new Vector3((float)(Math.Cos(a) * r * k), (float)(Math.Sin(a) * r * k), (float)(z * k));
			}
		}
	}
}
