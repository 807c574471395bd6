// Stand-in for UnityEngine.Random (Unity engine random numbers: float Range inclusive, int Range max-exclusive).
using System;

namespace UnityEngine
{
	public static class Random
	{
		static System.Random rnd = new System.Random();
		static int s_Seed;

		public static int seed { get => s_Seed; set => InitState(value); }
		public static void InitState(int seed) { s_Seed = seed; rnd = new System.Random(seed); }

		// [0, 1] both ends inclusive
		public static float value => (float)(rnd.Next(0, 0x1000001) / (double)0x1000000);

		public static float Range(float min, float max) => min + (max - min) * value;
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			if (min < max) return (int)(min + (long)(rnd.NextDouble() * ((long)max - min)));
			return (int)(min - (long)(rnd.NextDouble() * ((long)min - max)));
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				double a = rnd.NextDouble() * Math.PI * 2, r = Math.Sqrt(rnd.NextDouble());
				return new Vector2((float)(Math.Cos(a) * r), (float)(Math.Sin(a) * r));
			}
		}
		public static Vector3 onUnitSphere
		{
			get
			{
				double z = rnd.NextDouble() * 2 - 1, a = rnd.NextDouble() * Math.PI * 2, r = Math.Sqrt(1 - z * z);
				return new Vector3((float)(Math.Cos(a) * r), (float)(Math.Sin(a) * r), (float)z);
			}
		}
		public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(rnd.NextDouble(), 1.0 / 3.0);
		public static Quaternion rotation => rotationUniform;
		public static Quaternion rotationUniform
		{
			get
			{
				double u1 = rnd.NextDouble(), u2 = rnd.NextDouble() * Math.PI * 2, u3 = rnd.NextDouble() * Math.PI * 2;
				double a = Math.Sqrt(1 - u1), b = Math.Sqrt(u1);
				return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)), (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
			}
		}
		public static Color ColorHSV() => ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f);
		public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin = 1f, float alphaMax = 1f)
		{
			Color c = Color.HSVToRGB(Range(hueMin, hueMax), Range(saturationMin, saturationMax), Range(valueMin, valueMax));
			c.a = Range(alphaMin, alphaMax);
			return c;
		}
	}
}
